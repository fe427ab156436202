// Stand-in for the host's workflow framework: the workflow database, the input table handed to
// the workflow engine and its parameters, the gender-check parameter file and the helpers that
// check folders and result names. The workflow database is a plain XML file:
// <Workflow ArrayType=".." NAVersion="..">
//   <Column Name=".." Type="Input|Output|Infile|Outfile" Extensions=".CEL;.ARR" PrimaryResult="true" Optional="false"/>...
//   <PreWorkflowJob Params="file name in the library"/></Workflow>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Unity;

namespace Zensaro.WorkflowFramework
{
    public static class UtilitiesHelper
    {
        /// <summary>The NetAffx version that a workflow file names.</summary>
        public static string GetNAVersion(string scriptPath)
        {
            return (string)XDocument.Load(scriptPath).Root.Attribute("NAVersion");
        }

        /// <summary>True when the folder exists and a file can be created and deleted in it.</summary>
        public static bool AddUserDirectoryReadWriteOnlyAccess(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return false;
            }
            try
            {
                string probe = Path.Combine(dir, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class DBWorkflowResource
    {
        /// <summary>The criteria key under which the workflow database is named.</summary>
        public const string DBNVColumnName = "DBName";
    }

    public class JobItem
    {
        public string JobParams { get; set; }
    }

    public enum ColumnType
    {
        Input,
        Output,
        Infile = Input,
        Outfile = Output
    }

    public class InputColumn
    {
        public string ColumnName { get; set; }

        public ColumnType ColumnType { get; set; }

        public string[] Extensions { get; set; }

        public bool IsPrimaryResult { get; set; }

        public bool IsOptional { get; set; }
    }

    public class InputRow
    {
        private readonly Dictionary<InputColumn, string> _cells = new Dictionary<InputColumn, string>();

        public string this[InputColumn column]
        {
            get
            {
                string value;
                _cells.TryGetValue(column, out value);
                return value;
            }
            set { _cells[column] = value; }
        }
    }

    public class InputTable
    {
        public InputTable(List<InputColumn> columns)
        {
            Columns = columns;
        }

        public List<InputColumn> Columns { get; private set; }

        public InputRow[] Rows { get; set; }
    }

    public class InputFileInfomation
    {
        public string CelFileName { get; set; }

        public string ArrFileName { get; set; }
    }

    public class DBWorkflowDataAccess
    {
        private string _dbName;

        public void Initialize(NameValueCollection criteria)
        {
            _dbName = criteria[DBWorkflowResource.DBNVColumnName];
        }

        public bool GetPreWorkflowJobItems(out List<JobItem> items)
        {
            items = XDocument.Load(_dbName).Root.Elements("PreWorkflowJob")
                .Select(job => new JobItem { JobParams = (string)job.Attribute("Params") }).ToList();
            return items.Count > 0;
        }

        public List<InputColumn> GetDataSourceColumns(string dbName)
        {
            return XDocument.Load(dbName).Root.Elements("Column").Select(column => new InputColumn
            {
                ColumnName = (string)column.Attribute("Name"),
                ColumnType = (ColumnType)Enum.Parse(typeof(ColumnType), (string)column.Attribute("Type")),
                Extensions = ((string)column.Attribute("Extensions") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                IsPrimaryResult = (bool?)column.Attribute("PrimaryResult") ?? false,
                IsOptional = (bool?)column.Attribute("Optional") ?? false
            }).ToList();
        }

        /// <summary>Each input column's name and its first extension.</summary>
        public Dictionary<string, string> GetInputFileExtensions()
        {
            return GetDataSourceColumns(_dbName).Where(c => c.ColumnType == ColumnType.Input && c.Extensions.Length > 0)
                .ToDictionary(c => c.ColumnName, c => c.Extensions[0]);
        }
    }

    /// <summary>The gender check's parameter file: key=value lines naming the minimum sample counts.</summary>
    public class CytoCheckCELGender
    {
        private Dictionary<string, string> _parameters;

        public int m_minFiles;
        public int m_minMales;
        public int m_minFemales;

        public bool ReadParamFile(string paramFile)
        {
            if (!File.Exists(paramFile))
            {
                return false;
            }
            _parameters = KeyValueFile.Read(paramFile);
            return true;
        }

        /// <summary>Reads the three minimums; false when one is missing or not a whole number.</summary>
        public bool GetWfStepParmeters()
        {
            return TryGet("min-files", out m_minFiles) && TryGet("min-males", out m_minMales) && TryGet("min-females", out m_minFemales);
        }

        private bool TryGet(string key, out int value)
        {
            string text;
            value = 0;
            return _parameters.TryGetValue(key, out text) && int.TryParse(text, out value);
        }
    }

    public class CytoInputParameters
    {
        public CytoInputParameters(string arrayType, string analysisTypeValue, string workflowName, string libraryPath,
            string dbName, string awConfigFullName, string sysConfigFullName, string awUserSettingFullName,
            string annotationFile, InputTable table, string outputFolder, string suffix, Dictionary<string, string> settings = null)
        {
            ArrayType = arrayType;
            AnalysisTypeValue = analysisTypeValue;
            WorkflowName = workflowName;
            LibraryPath = libraryPath;
            DbName = dbName;
            AWConfigFullName = awConfigFullName;
            SysConfigFullName = sysConfigFullName;
            AWUserSettingFullName = awUserSettingFullName;
            AnnotationFile = annotationFile;
            Table = table;
            OutputFolder = outputFolder;
            Suffix = suffix;
            Settings = settings;
        }

        public string ArrayType { get; private set; }

        public string AnalysisTypeValue { get; private set; }

        public string WorkflowName { get; private set; }

        public string LibraryPath { get; private set; }

        public string DbName { get; private set; }

        public string AWConfigFullName { get; private set; }

        public string SysConfigFullName { get; private set; }

        public string AWUserSettingFullName { get; private set; }

        public string AnnotationFile { get; private set; }

        public InputTable Table { get; private set; }

        public string OutputFolder { get; private set; }

        public string Suffix { get; private set; }

        public Dictionary<string, string> Settings { get; private set; }

        public string AssayType { get; set; }

        public string RefModelFile { get; set; }

        public string UserSettingsFile { get; set; }
    }

    public static class WorkflowUtilities
    {
        /// <summary>
        /// For each row whose result (its name with one of its extensions) already stands in the
        /// output folder, proposes the name "name_N" with the lowest N free for every extension.
        /// </summary>
        public static bool VerifyResultFileNames(List<Tuple<string, string[]>> files, out List<KeyValuePair<int, string>> replacements,
            string outputFolder, IUnityContainer container)
        {
            replacements = new List<KeyValuePair<int, string>>();
            for (int row = 0; row < files.Count; row++)
            {
                string name = files[row].Item1;
                string[] extensions = files[row].Item2;
                if (!ResultExists(outputFolder, name, extensions))
                {
                    continue;
                }
                int number = 1;
                while (ResultExists(outputFolder, name + "_" + number, extensions))
                {
                    number++;
                }
                replacements.Add(new KeyValuePair<int, string>(row, name + "_" + number));
            }
            return replacements.Count > 0;
        }

        private static bool ResultExists(string folder, string name, string[] extensions)
        {
            return extensions.Any(extension => File.Exists(Path.Combine(folder, name + extension)));
        }
    }
}
