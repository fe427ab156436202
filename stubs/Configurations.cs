// Stand-in for the host's configuration library: the system configuration the host sets, and the
// user settings file, read as plain XML:
// <UserSettings><UserSetting ArrayType=".." WorkflowScript="workflow file name" AnalysisType="..">
//   <Setting Key=".." Value=".."/></UserSetting>...</UserSettings>
// The last UserSetting element is the latest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zensaro.Common.Data.Configurations
{
    public static class SystemConfiguration
    {
        static SystemConfiguration()
        {
            InputSamplePaths = new List<string>();
        }

        public static string OutputResultsPath { get; set; }

        public static IEnumerable<string> InputSamplePaths { get; set; }
    }

    public class UserSetting
    {
        public string ArrayType { get; set; }

        public string WorkflowScript { get; set; }

        public string AnalysisType { get; set; }

        public Dictionary<string, string> Settings { get; set; }
    }

    public interface IUserSettingIO : IDisposable
    {
        string ConfigurationFile { set; }

        UserSetting GetLatestUserSettingData();

        List<UserSetting> GetUserSettingData();

        UserSetting GetSettingsForArrayAndWorkflow(string arrayType, string workflowFileName);
    }

    public class UserSettingSupportXML : IUserSettingIO
    {
        public string ConfigurationFile { private get; set; }

        /// <summary>Every user setting in file order; null when the file does not exist.</summary>
        public List<UserSetting> GetUserSettingData()
        {
            if (!File.Exists(ConfigurationFile))
            {
                return null;
            }
            return XDocument.Load(ConfigurationFile).Root.Elements("UserSetting").Select(setting => new UserSetting
            {
                ArrayType = (string)setting.Attribute("ArrayType"),
                WorkflowScript = (string)setting.Attribute("WorkflowScript"),
                AnalysisType = (string)setting.Attribute("AnalysisType"),
                Settings = setting.Elements("Setting").ToDictionary(s => (string)s.Attribute("Key"), s => (string)s.Attribute("Value"))
            }).ToList();
        }

        public UserSetting GetLatestUserSettingData()
        {
            return (GetUserSettingData() ?? new List<UserSetting>()).LastOrDefault();
        }

        public UserSetting GetSettingsForArrayAndWorkflow(string arrayType, string workflowFileName)
        {
            return (GetUserSettingData() ?? new List<UserSetting>()).LastOrDefault(s =>
                s.ArrayType == arrayType && Path.GetFileName(s.WorkflowScript) == workflowFileName);
        }

        public void Dispose()
        {
        }
    }
}
