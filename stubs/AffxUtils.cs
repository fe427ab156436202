// Stand-in for the host's AffxUtils library: the character checks, the host paths (transmiss),
// the file dialog interfaces and the reader of result file headers. A result file header here is
// a text file of key=value lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zensaro.AnalysisApplication.Infrastructure;

namespace AffxUtils
{
    /// <summary>
    /// Each check returns true when the text has none of the characters it looks for, and
    /// otherwise names the characters found in its message.
    /// </summary>
    public class AffxValidCharCheck
    {
        public string InvalidCharactersMsg { get; private set; }

        public string InvalidCharactersAPTMsg { get; private set; }

        /// <summary>The analysis tools take no invalid path character, no '+' and no space.</summary>
        public bool CheckValidCharactersForAPT1(string text)
        {
            InvalidCharactersAPTMsg = Describe(text, c => Path.GetInvalidPathChars().Contains(c) || c == '+' || c == ' ');
            return InvalidCharactersAPTMsg.Length == 0;
        }

        public bool CheckValidAndWideCharacters(string text)
        {
            InvalidCharactersMsg = Describe(text, c => Path.GetInvalidFileNameChars().Contains(c) || c > 0x7F);
            return InvalidCharactersMsg.Length == 0;
        }

        public bool CheckValidCharactersForPath(string text)
        {
            InvalidCharactersMsg = Describe(text, c => Path.GetInvalidPathChars().Contains(c));
            return InvalidCharactersMsg.Length == 0;
        }

        public bool CheckForWideCharacters(string text)
        {
            InvalidCharactersMsg = Describe(text, c => c > 0x7F);
            return InvalidCharactersMsg.Length == 0;
        }

        private static string Describe(string text, Func<char, bool> isInvalid)
        {
            char[] found = (text ?? string.Empty).Where(isInvalid).Distinct().ToArray();
            if (found.Length == 0)
            {
                return string.Empty;
            }
            return "The following characters cannot be used: " + string.Join(" ", found.Select(c => "'" + c + "'"));
        }
    }

    /// <summary>The paths the host hands to the analysis screens.</summary>
    public interface IAffxTransmiss
    {
        string LibraryPath { get; }

        string AWConfigurationFullName { get; }

        string SystemConfigurationFullName { get; }

        string AWUserSettingFullName { get; }

        string UserSettingsFilePath { get; }
    }

    public interface IAffxAnalysisOpenFileServiceAddSourceDialog
    {
        List<PropertyHandler> PropertyHandlers { get; }

        List<CustomFilter> CustomFilters { get; }

        bool Multiselect { set; }

        string DefaultFilter { get; set; }

        string CurrentSelectedFilter { set; }

        string ArrayTypeFilter { set; }

        bool ShowEnableOtherLocations { set; }

        string InitialDirectory { set; }

        bool ArrRequired { set; }

        string[] FileNames { get; }

        string FileName { get; }

        IAffxAnalysisOpenFileServiceAddSourceDialog New();

        void AddExtension(string name, params string[] extensions);

        bool? ShowModalDialog(List<string> specialFolders);
    }

    public interface IAffxSaveFileDialogService
    {
        string DefaultFilter { set; }

        string DefaultFileName { set; }

        List<string> SpecialFolders { set; }

        bool ShowTypeColumn { set; }

        bool Multiselect { set; }

        string OKButtonText { set; }

        string InitialDirectory { set; }

        bool CheckPathExists { set; }

        string FileName { get; }

        IAffxSaveFileDialogService New();

        void AddExtension(string name, string[] extensions);

        bool? ShowModalDialog(List<string> specialFolders);
    }

    public static class CalvinFileReader
    {
        public static Dictionary<string, string> GetAllHeaderParameters(string file)
        {
            return KeyValueFile.Read(file);
        }
    }
}
