// Stand-ins for the host program's own implementations of the services the screens resolve from
// the container: the host paths, the library listing, message boxes on System.Windows.MessageBox,
// file and folder dialogs on the system dialogs, and an analysis queue that keeps what it is given.
// The host registers one instance of each (see example/Program.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using AffxUtils;
using IxmelorUtils;
using Microsoft.Win32;
using Utilities;
using Zensaro.Data.Hdf5;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    public class Transmiss : IIxmelorTransmiss
    {
        public string LibraryPath { get; set; }

        public string AWConfigurationFullName { get; set; }

        public string SystemConfigurationFullName { get; set; }

        public string AWUserSettingFullName { get; set; }

        public string UserSettingsFilePath { get; set; }
    }

    /// <summary>
    /// The annotation databases (&lt;ArrayType&gt;.&lt;NAVersion&gt;.&lt;HGVersion&gt;.annot.db) and
    /// reference models (&lt;name&gt;.&lt;ArrayType&gt;.REF_MODEL) of the library folder.
    /// </summary>
    public class LibraryAnalysisData : IAnalysisData
    {
        private const string NAVersionParameter = "zensaro-algorithm-param-netaffx-build";
        private readonly string _libraryPath;

        public LibraryAnalysisData(string libraryPath)
        {
            _libraryPath = libraryPath;
        }

        public string DefaultArrayType { get; set; }

        public string DefaultWorkflowScript { get; set; }

        public string DefaultNAVersion { get; set; }

        public string DefaultAnalysisType { get; set; }

        public IEnumerable<AnnotationDatabase> AnnotationDatabaseCollection()
        {
            return (from file in Directory.GetFiles(_libraryPath, "*.annot.db")
                    let parts = Path.GetFileName(file).Split('.')
                    where parts.Length == 5
                    select new AnnotationDatabase
                    {
                        Name = Path.GetFileName(file),
                        Value = file,
                        Category = parts[0],
                        NAVersion = parts[1],
                        HGVersion = parts[2]
                    }).ToList();
        }

        public IEnumerable<RefModelFile> RefModelFileCollection()
        {
            var models = new List<RefModelFile>();
            foreach (string file in Directory.GetFiles(_libraryPath, "*" + AffxResource.RefModelExt))
            {
                using (var reader = new Hdf5RefModelReader())
                {
                    reader.Open(file);
                    models.Add(new RefModelFile
                    {
                        Name = Path.GetFileName(file),
                        Value = file,
                        ArrayType = Path.GetExtension(Path.GetFileNameWithoutExtension(file)).TrimStart('.'),
                        NAVersion = reader.GetParameterValue(NAVersionParameter, null)
                    });
                }
            }
            return models;
        }

        public ObservableCollection<RefModelFile> RefModelFileCollection(string arrayType, string naVersion)
        {
            return new ObservableCollection<RefModelFile>(RefModelFileCollection().Where(r => r.ArrayType == arrayType && r.NAVersion == naVersion));
        }
    }

    public class MessageBoxService : IMessageBoxService, IValidatorMessageBoxService
    {
        public DialogState DialogState { get; private set; }

        public Tuple<string, string> ColumnNames { private get; set; }

        public List<Tuple<string, string>> ColumnValues { get; set; }

        public IMessageBoxService New()
        {
            return new MessageBoxService();
        }

        public IValidatorMessageBoxService ValidatorNew()
        {
            return new MessageBoxService();
        }

        public void ShowError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>Yes is answered as Ok.</summary>
        public void ShowYesNo(string message, CustomDialogIcons icon)
        {
            DialogState = Show(message, MessageBoxButton.YesNo, icon) == MessageBoxResult.Yes ? DialogState.Ok : DialogState.No;
        }

        public void ShowOkCancel(string message, CustomDialogIcons icon)
        {
            DialogState = Show(message, MessageBoxButton.OKCancel, icon) == MessageBoxResult.OK ? DialogState.Ok : DialogState.Cancel;
        }

        /// <summary>Shows the message above the column names and the rows of values.</summary>
        public void ShowValidatorOkCancel(string message, CustomDialogIcons icon)
        {
            IEnumerable<Tuple<string, string>> rows = new[] { ColumnNames }.Concat(ColumnValues);
            ShowOkCancel(message + "\n\n" + string.Join("\n", rows.Select(row => row.Item1 + "\t" + row.Item2)), icon);
        }

        private static MessageBoxResult Show(string message, MessageBoxButton buttons, CustomDialogIcons icon)
        {
            return MessageBox.Show(message, icon.ToString(), buttons, (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), icon.ToString()));
        }
    }

    /// <summary>The filters, start folder and answer that the open and save dialogs share.</summary>
    public abstract class FileDialogService
    {
        private readonly List<string> _filters = new List<string>();

        public string DefaultFilter { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public string[] FileNames { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Adds the filter "name|*.ext;..."; an extension may come with or without "*." and "."
        /// stands for every file. A name that already holds a whole filter keeps its name part.
        /// </summary>
        public void AddExtension(string name, params string[] extensions)
        {
            IEnumerable<string> patterns = extensions.Select(extension => extension.Trim('*', '.')).Select(bare => "*." + (bare.Length == 0 ? "*" : bare));
            _filters.Add(name.Split('|')[0] + "|" + string.Join(";", patterns));
        }

        protected bool? Show(FileDialog dialog, List<string> specialFolders)
        {
            dialog.Filter = string.Join("|", _filters);
            dialog.InitialDirectory = InitialDirectory;
            foreach (string folder in specialFolders ?? new List<string>())
            {
                dialog.CustomPlaces.Add(new FileDialogCustomPlace(folder));
            }
            bool? result = dialog.ShowDialog();
            FileNames = dialog.FileNames;
            FileName = dialog.FileName;
            return result;
        }
    }

    /// <summary>Property handlers and custom filters are kept but not applied.</summary>
    public class OpenFileService : FileDialogService, IIxmelorAnalysisOpenFileServiceAddSourceDialog
    {
        public OpenFileService()
        {
            PropertyHandlers = new List<PropertyHandler>();
            CustomFilters = new List<CustomFilter>();
            WindowTitle = "Open";
        }

        public List<PropertyHandler> PropertyHandlers { get; private set; }

        public List<CustomFilter> CustomFilters { get; private set; }

        public string CurrentSelectedFilter { get; set; }

        public string ArrayTypeFilter { get; set; }

        public bool ShowEnableOtherLocations { get; set; }

        public bool ArrRequired { get; set; }

        public string WindowTitle { get; set; }

        public string[] ArrFileNames { get; private set; }

        public IIxmelorAnalysisOpenFileServiceAddSourceDialog New()
        {
            return new OpenFileService();
        }

        IAffxAnalysisOpenFileServiceAddSourceDialog IAffxAnalysisOpenFileServiceAddSourceDialog.New()
        {
            return New();
        }

        public bool? ShowModalDialog(List<string> specialFolders)
        {
            bool? result = Show(new OpenFileDialog { Multiselect = Multiselect, Title = WindowTitle }, specialFolders);
            ArrFileNames = FileNames.Select(file => Path.ChangeExtension(file, ".ARR")).Select(arr => File.Exists(arr) ? arr : null).ToArray();
            return result;
        }
    }

    public class SaveFileService : FileDialogService, IAffxSaveFileDialogService
    {
        public string DefaultFileName { get; set; }

        public List<string> SpecialFolders { get; set; }

        public bool ShowTypeColumn { get; set; }

        public string OKButtonText { get; set; }

        public bool CheckPathExists { get; set; }

        public IAffxSaveFileDialogService New()
        {
            return new SaveFileService();
        }

        public bool? ShowModalDialog(List<string> specialFolders)
        {
            return Show(new SaveFileDialog { FileName = DefaultFileName, CheckPathExists = CheckPathExists }, specialFolders);
        }
    }

    public class FolderPicker : IIxmelorAnalysisSelectLocationService
    {
        public bool ShowEnableOtherLocations { get; set; }

        public bool EnableInputBox { get; set; }

        public string InitialDirectory { get; set; }

        public List<string> SpecialFolders { get; set; }

        public string FileName { get; private set; }

        public IIxmelorAnalysisSelectLocationService New()
        {
            return new FolderPicker();
        }

        /// <summary>FileName is the chosen folder, or null when the user cancels.</summary>
        public bool? ShowModalDialog(List<string> specialFolders)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = InitialDirectory })
            {
                bool chosen = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                FileName = chosen ? dialog.SelectedPath : null;
                return chosen;
            }
        }
    }

    public class AnalysisInfo : IAnalysisInfo
    {
        public AnalysisInfo()
        {
            ModuleInfo = new ModuleInfo();
        }

        public ModuleInfo ModuleInfo { get; private set; }
    }

    /// <summary>Keeps every analysis appended to it, in order.</summary>
    public class AnalysisQueue : IAnalysisInfoCollections
    {
        public AnalysisQueue()
        {
            Analyses = new List<IAnalysisInfo>();
        }

        public List<IAnalysisInfo> Analyses { get; private set; }

        public bool AppendAnalysisInfo(IAnalysisInfo analysisInfo)
        {
            Analyses.Add(analysisInfo);
            return true;
        }
    }
}
