/*
 * Backs the setup screen for a single-sample analysis. The user picks a reference model, and that
 * choice fixes one annotation database, read from a parameter stored in the model file. The user
 * then adds CEL files, optional region files and an output folder. The current reference model and
 * annotation fields hold the selection state, and each change that affects readiness calls
 * CanEnableSubmit to recompute whether submission is allowed. OnSubmit validates everything,
 * builds an input table from the workflow database's column definitions, lets the user accept new
 * names for results that already exist, and appends the analysis before resetting the form.
 * Base-class hooks react to changes of analysis type, configuration and reference model list, and
 * a pair of event messages lets another view take or restore the CEL list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using Utilities;
using IxmelorUtils;
using Zensaro.Data.Hdf5;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// The view model creates its own view in the constructor and sets itself as that view's data
    /// context. RemoveCelFileCommandFunction reads the selected rows directly from that view.
    /// </summary>
    public class SingleSampleDxViewModel : WorkflowViewModel
    {
        /// <summary>
        /// Caps how many CEL file names appear in the submitted analysis's tooltip. With 12 files,
        /// the first 10 names are listed and a final "..." line is added.
        /// </summary>
        private const int CelFileForTooltipCount = 10;
        private readonly SingleSampleDxView _view;

        /// <summary>
        /// Resolved from the container in InitializeDataContent. It supplies the reference model
        /// and annotation database lists, and after a successful submit it receives the default
        /// array type, workflow script and NA version.
        /// </summary>
        private IAnalysisData _analysisData;
        /// <summary>
        /// Resolved once in InitializeDataContent. Its LibraryPath is the base folder for reference
        /// model names read from user settings and for the workflow script path rebuilt after a
        /// submit.
        /// </summary>
        private IIxmelorTransmiss _transmiss;
        /// <summary>
        /// The reference model currently chosen, or null when none is chosen. Submission stays
        /// disabled while it is null or has an empty Name, and its Value is passed to the workflow
        /// as the model path.
        /// </summary>
        private RefModelFile _currentRefModelFile;
        /// <summary>
        /// The annotation database derived from the chosen reference model. At submit, its Value
        /// must name an existing file, and its HGVersion is compared with the version found in each
        /// region file.
        /// </summary>
        private AnnotationDatabase _currentAnnotationDatabase;
        /// <summary>
        /// Default collection view over the reference model list, used to move the list's current
        /// item so that it matches _currentRefModelFile. It is fetched again whenever the list is
        /// replaced or refilled.
        /// </summary>
        private ICollectionView availableObservableRefModelView;

        /// <summary>
        /// Filled by RefModelFileSelectionChangedCommandFunction, which clears it and then adds at
        /// most one database.
        /// </summary>
        private ObservableCollection<AnnotationDatabase> _annotationFileList;
        /// <summary>
        /// Key of the parameter, read from the reference model file, whose value holds the
        /// annotation file name that the model refers to.
        /// </summary>
        private const string state_annotation_file = "zensaro-algorithm-param-apt-state-annotation-file";

        private bool _singleSampleViewEnabled;
        private string _outputFolder;
        private string _analysisSuffix;
        private bool _removeEnable;
        private bool _refModelEnabled;
        private bool _annotationEnabled;
        private bool _addEnabled;
        private string _cytoRegionsFile;
        private string _overlapMapFile;

        public override object View { get { return _view; } }

        /// <summary>
        /// Set true when an output folder is picked or CEL files are removed. The remove handler
        /// sets it back to false when removal left the count unchanged.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// OnRefModelFileRefreshed replaces the whole list through this setter, which notifies the
        /// binding. OnAnalysisTypeChanged instead clears and refills the existing instance.
        /// </summary>
        public ObservableCollection<RefModelFile> RefModelFileList
        {
            get { return _refModelFileList; }
            set
            {
                _refModelFileList = value;
                OnPropertyChanged("RefModelFileList");
            }
        }

        public ObservableCollection<AnnotationDatabase> AnnotationFileList
        {
            get { return _annotationFileList; }
            set
            {
                _annotationFileList = value;
                OnPropertyChanged("AnnotationFileList");
            }
        }

        /// <summary>
        /// Read-only, so code that changes _currentAnnotationDatabase raises "AnnotationFile" by
        /// hand to make the view refresh this text. It is empty when no database is chosen.
        /// </summary>
        public string AnnotationFile
        {
            get
            {
                if (_currentAnnotationDatabase != null)
                {
                    return _currentAnnotationDatabase.Name;
                }
                return string.Empty;
            }
        }

        public bool SingleSampleViewEnabled
        {
            get { return _singleSampleViewEnabled; }
            set
            {
                _singleSampleViewEnabled = value;
                OnPropertyChanged("SingleSampleViewEnabled");
            }
        }

        /// <summary>
        /// The count is always read live from the collection. The setter stores nothing: assigning
        /// any value, such as CelCount = 0 after a Clear, only raises the change notification so
        /// that bindings read the count again.
        /// </summary>
        public int CelCount
        {
            get { return _celFileCollectionSingle.Count; }
            set
            {
                OnPropertyChanged("CelCount");
            }
        }

        /// <summary>
        /// Holds the array type of the current analysis type, or an empty string when there is
        /// none. AddCelFileCommandFunction refuses to open its dialog while this is empty and
        /// otherwise filters the CEL files by it.
        /// </summary>
        public string ArrayTypeFilter { protected get; set; }

        /// <summary>
        /// The constructor attaches a CollectionChanged handler to this initial instance, which
        /// keeps SelectFilesRecords in step with the count.
        /// </summary>
        private ObservableCollection<CelEntity> _celFileCollectionSingle = new ObservableCollection<CelEntity>();

        public ObservableCollection<CelEntity> CelFileCollectionSingle
        {
            get { return _celFileCollectionSingle; }
            set
            {
                _celFileCollectionSingle = value;
                OnPropertyChanged("CelFileCollectionSingle");
            }
        }

        /// <summary>
        /// Only a real change notifies the view and re-runs CanEnableSubmit, because an empty
        /// output folder is one of the conditions that block submission.
        /// </summary>
        public string OutputFolder
        {
            get { return _outputFolder; }
            set
            {
                if (value != _outputFolder)
                {
                    _outputFolder = value;
                    OnPropertyChanged("OutputFolder");
                    CanEnableSubmit();
                }
            }
        }

        /// <summary>
        /// When non-empty, OnSubmit appends it to every output name after the WFDot resource
        /// separator, after SuffixIsValid has accepted its characters.
        /// </summary>
        public string AnalysisSuffix
        {
            get { return _analysisSuffix; }
            set
            {
                if (value != _analysisSuffix)
                {
                    _analysisSuffix = value;
                    OnPropertyChanged("AnalysisSuffix");
                }
            }
        }

        public bool RemoveEnable
        {
            get { return _removeEnable; }
            set
            {
                if (value != _removeEnable)
                {
                    _removeEnable = value;
                    OnPropertyChanged("RemoveEnable");
                }
            }
        }

        public bool RefModelEnabled
        {
            get { return _refModelEnabled; }
            set
            {
                if (value != _refModelEnabled)
                {
                    _refModelEnabled = value;
                    OnPropertyChanged("RefModelEnabled");
                }
            }
        }

        public bool AnnotationEnabled
        {
            get { return _annotationEnabled; }
            set
            {
                if (value != _annotationEnabled)
                {
                    _annotationEnabled = value;
                    OnPropertyChanged("AnnotationEnabled");
                }
            }
        }

        public bool AddEnabled
        {
            get { return _addEnabled; }
            set
            {
                if (value != _addEnabled)
                {
                    _addEnabled = value;
                    OnPropertyChanged("AddEnabled");
                }
            }
        }

        /// <summary>
        /// Built from the TotalRecords resource format and the current CEL count. It starts at a
        /// count of 0, and the CollectionChanged handler rewrites it on every change.
        /// </summary>
        private string _selectFilesRecords = string.Format(IxmelorResource.TotalRecords, 0);
        public string SelectFilesRecords
        {
            get { return _selectFilesRecords; }
            private set
            {
                _selectFilesRecords = value;
                OnPropertyChanged("SelectFilesRecords");
            }
        }

        /// <summary>
        /// Optional. When it is empty, VerifyRegionsFiles skips every check for this file.
        /// </summary>
        public string CytoRegionsFile
        {
            get { return _cytoRegionsFile; }
            set
            {
                if (value != _cytoRegionsFile)
                {
                    _cytoRegionsFile = value;
                    OnPropertyChanged("CytoRegionsFile");
                }
            }
        }

        public string OverlapMapFile
        {
            get { return _overlapMapFile; }
            set
            {
                if (value != _overlapMapFile)
                {
                    _overlapMapFile = value;
                    OnPropertyChanged("OverlapMapFile");
                }
            }
        }

        private readonly string[] _outputFiles = new string[]{IxmelorResource.ARRSearchPattern};
        /// <summary>
        /// Genome versions read from each region file, either by GetRegionFile when the file is
        /// picked or again by CheckRegionsFile at submit. An empty value means no version was
        /// found.
        /// </summary>
        private string _cytoRegionsHgVersion = string.Empty;
        private string _overlapMapHgVersion = string.Empty;

        /// <summary>
        /// Region files loaded from the saved user settings. The clear commands fall back to these
        /// values, so clearing a different file restores the saved one, while clearing the saved
        /// file forgets it.
        /// </summary>
        private string _userCytoRegionsFile = string.Empty;
        private string _userOverlapMap = string.Empty;

        /// <summary>
        /// Services are resolved and control flags set before the collection handler is attached.
        /// With no analysis type, model or CEL files yet, the closing CanEnableSubmit call leaves
        /// submission disabled.
        /// </summary>
        public SingleSampleDxViewModel(IUnityContainer container, IEventAggregator eventAggregator):base(container, eventAggregator)
        {
            _view = new SingleSampleDxView();

            _view.DataContext = this;
            InitializeCommands();
            InitializeDataContent();
            InitializeControlStatus();

            _celFileCollectionSingle.CollectionChanged += _celFileCollectionSingle_CollectionChanged;
            CanEnableSubmit();
        }

        /// <summary>
        /// Recomputes whether Submit may be used, and passes an empty message with the result. The
        /// region files are deliberately left out of this check.
        /// </summary>
        private void CanEnableSubmit()
        {
            // CytoRegionsFile and OverlapMapFile are optional
            var success = true;
            // Every required input must be present. For example, with an array type, an annotation
            // database with a file path, one CEL file and an output folder but no reference model,
            // success becomes false.
            if (CurrentAnalysisType == null ||
                string.IsNullOrEmpty(CurrentAnalysisType.ArrayType) ||
                _currentAnnotationDatabase == null ||
                string.IsNullOrWhiteSpace(_currentAnnotationDatabase.Value) ||
                CelCount < 1 ||
                string.IsNullOrEmpty(_outputFolder) ||
                _currentRefModelFile == null ||
                string.IsNullOrEmpty(_currentRefModelFile.Name))
            {
                success = false;
            }
            SetCanSubmit(success, "");
        }

        /// <summary>
        /// Rewrites the record count text after every add, remove or clear on the CEL collection.
        /// </summary>
        private void _celFileCollectionSingle_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_celFileCollectionSingle != null)
            {
                SelectFilesRecords = string.Format(IxmelorResource.TotalRecords, _celFileCollectionSingle.Count);
            }
        }

        /// <summary>
        /// Reloads the reference model list for the current array type and NA version. It then
        /// tries to keep the earlier selection by matching the name case-insensitively. If that
        /// name is gone from the new list, FirstOrDefault yields null and the view's current item
        /// is cleared.
        /// </summary>
        protected override void OnRefModelFileRefreshed(String refModelFilePath)
        {
            // This hook can arrive before the data service is resolved or before an analysis type
            // is chosen, and in both cases there is nothing to reload.
            if (_analysisData == null || CurrentAnalysisType == null)
                return;

            try
            {
                // The name is captured before the list is replaced, because the old RefModelFile
                // object will not be an element of the new list.
                String currentRefModelFileName = _currentRefModelFile == null ? null : _currentRefModelFile.Name;
                RefModelFileList = _analysisData.RefModelFileCollection(CurrentAnalysisType.ArrayType, CurrentAnalysisType.NAVersion);
                // A new default view is needed because the list instance has just been replaced.
                availableObservableRefModelView = CollectionViewSource.GetDefaultView(_refModelFileList);
                if (currentRefModelFileName != null)
                {
                    _currentRefModelFile = _refModelFileList.Where(r => r.Name.Equals(currentRefModelFileName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    availableObservableRefModelView.MoveCurrentTo(_currentRefModelFile);
                }
                else availableObservableRefModelView.MoveCurrentTo(_currentRefModelFile = null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Any folder the user picked is discarded in favour of the configured results path. The
        /// OutputFolder setter then re-evaluates whether Submit is allowed.
        /// </summary>
        protected override void OnSystemConfigurationChanged(TransferEventArgs transArgs)
        {
            OutputFolder = SystemConfiguration.OutputResultsPath;
        }

        /// <summary>
        /// With an analysis type, this reloads the matching reference models, resets the folder and
        /// suffix, and applies saved user settings. Without one, it clears the selection, the CEL
        /// files and the flags. Errors are only logged, so the view is left in whatever state was
        /// reached.
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            try
            {
                SingleSampleViewEnabled = true;
                if (CurrentAnalysisType != null)
                {
                    ArrayTypeFilter = CurrentAnalysisType.ArrayType;
                    // The existing collection is cleared and refilled, so the bound list keeps the
                    // same instance. Only models whose array type and NA version both equal the
                    // analysis type's values are kept.
                    _refModelFileList.Clear();
                    foreach (RefModelFile r in _analysisData.RefModelFileCollection())
                    {
                        if (r.ArrayType == CurrentAnalysisType.ArrayType && r.NAVersion == CurrentAnalysisType.NAVersion)
                        {
                            _refModelFileList.Add(r);
                        }
                    }
                    availableObservableRefModelView = CollectionViewSource.GetDefaultView(_refModelFileList);
                    RefModelEnabled = true;
                    // Adding CEL files stays enabled only if a reference model is still selected
                    // from before. LoadUserSettings may then select one and enable adding.
                    AddEnabled = _currentRefModelFile != null;
                    OutputFolder = SystemConfiguration.OutputResultsPath;
                    AnalysisSuffix = string.Empty;
                    LoadUserSettings();
                }
                else
                {
                    ArrayTypeFilter = string.Empty;
                    // The view is null until an analysis type has been handled at least once.
                    if (availableObservableRefModelView != null)
                        availableObservableRefModelView.MoveCurrentTo(null);
                    RefModelEnabled = false;
                    AddEnabled = false;
                    // CelCount = 0 only notifies bindings, since the count itself is already 0
                    // after the Clear.
                    _celFileCollectionSingle.Clear();
                    CelCount = 0;
                    RemoveEnable = false;
                    OutputFolder = SystemConfiguration.OutputResultsPath;
                    AnalysisSuffix = string.Empty;
                }
                // Both branches change inputs that Submit depends on, so readiness and the
                // annotation name are refreshed at the end.
                CanEnableSubmit();
                OnPropertyChanged("AnnotationFile");
            }
            catch (Exception e)
            {
                var logMessage = string.Format(IxmelorResource.LogFormat, MethodInfo.GetCurrentMethod().Name, e.Message, e.Source, e.StackTrace);
                Logger.Write(logMessage, Category.Exception, Severity.Error);
            }
        }

        /// <summary>
        /// Applies the saved user setting for the current array type and workflow file name. It
        /// loads the region files, and it selects a reference model taken from the setting, or the
        /// first listed model when the setting has none. The model is selected only when both it
        /// and the workflow database file exist. It sets _currentRefModelFile and moves the view,
        /// but it does not itself fill the annotation list.
        /// </summary>
        private void LoadUserSettings()
        {
            UtilityHelper.Sleep(50);
            // A locally resolved instance supplies the settings file path, while model paths below
            // use the _transmiss field.
            IIxmelorTransmiss transmiss = Container.Resolve<IIxmelorTransmiss>();
            using (IUserSettingIO io = new UserSettingSupportXML())
            {
                io.ConfigurationFile = transmiss.UserSettingsFilePath;
                List<UserSetting> userSettings = io.GetUserSettingData();
                if (userSettings != null)
                {
                    // Settings are matched on the array type and on the file name only, not the
                    // full path, of the workflow database.
                    UserSetting userSetting = io.GetSettingsForArrayAndWorkflow(CurrentAnalysisType.ArrayType, Path.GetFileName(CurrentAnalysisType.DbName));
                    if (userSetting == null) return;

                    string refModelFile = string.Empty;
                    // Keys not listed here are ignored. The reference model entry holds a name
                    // that is joined to LibraryPath, so a value "m1" becomes LibraryPath\m1. Each
                    // region file is stored both as the saved default and as the current value.
                    foreach (KeyValuePair<string, string> s in userSetting.Settings)
                    {
                        if (s.Key == IxmelorResource.UserSettingReferenceModelFileKey)
                            refModelFile = Path.Combine(_transmiss.LibraryPath, s.Value);
                        else if (s.Key == IxmelorResource.UserSettingCytoRegionsFileKey)
                        {
                            _userCytoRegionsFile = s.Value;
                            CytoRegionsFile = _userCytoRegionsFile;
                        }
                        else if (s.Key == IxmelorResource.UserSettingOverlapMapFileKey)
                        {
                            _userOverlapMap = s.Value;
                            OverlapMapFile = _userOverlapMap;
                        }
                    }

                    // When no saved reference model exists, the first model in the filtered list
                    // is used, if there is one.
                    if (String.IsNullOrEmpty(refModelFile))
                    {
                        // The user setting may not exist if the Ixmelor ChAS ModelResults directory has been cleared.
                        RefModelFile refModelFileObj = RefModelFileList.FirstOrDefault();
                        if (refModelFileObj != null)
                            refModelFile = Path.Combine(_transmiss.LibraryPath, refModelFileObj.Name);
                    }

                    if (!String.IsNullOrEmpty(refModelFile) && !String.IsNullOrEmpty(CurrentAnalysisType.DbName) &&
                        File.Exists(refModelFile) && File.Exists(CurrentAnalysisType.DbName))
                    {
                        // Each entry's Value is compared to the built path exactly, including
                        // case. With no match, the selection becomes null.
                        _currentRefModelFile = RefModelFileList.Where(a => a.Value == refModelFile).FirstOrDefault();
                        availableObservableRefModelView.MoveCurrentTo(_currentRefModelFile);
                        AddEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Only the content "Clear" starts the check, and it runs on a new thread so that the
        /// directory test does not hold up the caller.
        /// </summary>
        protected override void OnConfigurationCheck(TransferEventArgs transArgs)
        {
            var check = transArgs.SendContent.ToString();
            if (check.Equals("Clear"))
            {
                var t =
                    new System.Threading.Thread(VerifyNewOutputFolder) { Priority = System.Threading.ThreadPriority.Normal };
                t.Start();
            }
        }

        /// <summary>
        /// Runs on a worker thread. Each change to the cursor or to OutputFolder goes through
        /// Dispatcher.Invoke, which runs it on the UI thread and waits for it. The folder is
        /// emptied when it no longer exists or when granting user read/write access fails, and the
        /// empty folder then disables Submit through the setter.
        /// </summary>
        private void VerifyNewOutputFolder()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _view.Cursor = System.Windows.Input.Cursors.Wait;
            }));
            
            if (!Directory.Exists(OutputFolder))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    OutputFolder = string.Empty;
                }));
            }
            else if (! WorkflowFramework.UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(OutputFolder))
            {
                // The directory exists but access could not be granted, so it is treated the same
                // as a missing folder.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    OutputFolder = string.Empty;
                }));
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _view.Cursor = System.Windows.Input.Cursors.Arrow;
            }));
        }

        private bool VerifyDirectory(string dir)
        {
            if (!string.IsNullOrEmpty(dir))
            {
                try
                {
                    var dinfo = new DirectoryInfo(new FileInfo(dir).Directory.FullName);
                    return dinfo.Exists;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Checks each non-empty region file in turn: the cyto regions file, then the overlap map.
        /// A missing, badly named or invalid file fails. A file with no version needs the user's
        /// OK. A version different from the annotation database's HGVersion fails with a warning.
        /// The caller must make sure _currentAnnotationDatabase is not null.
        /// </summary>
        protected bool VerifyRegionsFiles(IMessageBoxService messageBox)
        {
            if (!string.IsNullOrEmpty(_cytoRegionsFile))
            {
                // CheckRegionsFile overwrites _cytoRegionsHgVersion through ref, so the version
                // read from the file now replaces the one read when the file was picked.
                if (!CheckRegionsFile(_cytoRegionsFile, ref _cytoRegionsHgVersion, "CytoRegions"))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(_cytoRegionsHgVersion))
                {
                    // No Version Found
                    if (!UseGenomeFileWithoutHGVersion(messageBox, _cytoRegionsFile)) return false;
                }
                else if (_cytoRegionsHgVersion != _currentAnnotationDatabase.HGVersion)
                {
                    // The comparison is an exact string match, so two version strings that differ
                    // only in letter case still count as a mismatch.
                    ShowMismatchHGVersions(messageBox, _cytoRegionsFile, _cytoRegionsHgVersion);
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(_overlapMapFile))
            {
                if (!CheckRegionsFile(_overlapMapFile, ref _overlapMapHgVersion, "Overlap Map"))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(_overlapMapHgVersion))
                {
                    // No Version Found
                    if (!UseGenomeFileWithoutHGVersion(messageBox,_overlapMapFile)) return false;
                }
                else if (_overlapMapHgVersion != _currentAnnotationDatabase.HGVersion)
                {
                    ShowMismatchHGVersions(messageBox, _overlapMapFile, _overlapMapHgVersion);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The warning names the file and both versions, so the user can see which side differs.
        /// </summary>
        private void ShowMismatchHGVersions(IMessageBoxService messageBox, string genomeFile, string genomeFileHgVersion)
        {
            messageBox.ShowWarning("The file " + genomeFile + " cannot be used because the hg version is different than the hg version of the annotation file." +
                                   "  The hg version of " + genomeFile + " is " + genomeFileHgVersion + 
                                   ",  The hg version of the annotation file is " + _currentAnnotationDatabase.HGVersion +
                                   ".  Please select a different file.");
        }

        /// <summary>
        /// Returns true only when the dialog ends in the Ok state. Cancel, or any other state,
        /// returns false and stops the submit.
        /// </summary>
        private bool UseGenomeFileWithoutHGVersion(IMessageBoxService messageBox, string genomeFile)
        {
            messageBox.ShowOkCancel(
                "The UCSC Genome version could not be found in the file " + genomeFile +
                ".  The UCSC version of the annotataion file required for analysis is version " +
                _currentAnnotationDatabase.HGVersion + ". " + "\n\rPress OK to use the currently selected file.  " +
                "Press Cancel to return to the Analysis Setup.", Zensaro.AnalysisApplication.Infrastructure.CustomDialogIcons.Warning);
            if (messageBox.DialogState != DialogState.Ok)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets hgVersion first, so every failure path leaves it empty. The extension test is
        /// case-insensitive, so ".BED" is handled as a BED file. A failed content check gets the
        /// file type appended to the checker's message before the error is shown.
        /// </summary>
        private bool CheckRegionsFile(string fileName, ref string hgVersion, string fileType)
        {
            hgVersion = string.Empty;
            var messageBox = Container.Resolve<IMessageBoxService>().New();
            string message = string.Empty;
            if (!File.Exists(fileName))
            {
                messageBox.ShowWarning("The file " + fileName + " could not be found.  Please select a different file for the " + fileType + ".");
                return false;
            }
            GenomeFileUtilities genomeFileUtil = new GenomeFileUtilities();
            bool success = true;
            var selectedFileExt = Path.GetExtension(fileName);
            if (selectedFileExt.ToLower() == ".aed")
            {
                success = genomeFileUtil.CheckAEDFile(fileName, ref hgVersion, ref message);
            }
            else if (selectedFileExt.ToLower() == ".bed")
            {
                success = genomeFileUtil.CheckBedFile(fileName, ref hgVersion, ref message);
            }
            else
            {
                messageBox.ShowError("The file " + fileName + " cannot be used as the " + fileType +
                                     " because it does not have the correct extension.  Please select a file with a .bed or .aed extension.");
                hgVersion = string.Empty;
                return false;
            }

            if (!success)
            {
                message += " Please select a different file for " + fileType;
                messageBox.ShowError(message);
                hgVersion = string.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the open dialog's filter list by looking for the "*.aed", "*.bed" and "*.txt"
        /// patterns in filter. GetRegionFile passes "aed,bed", which contains none of these
        /// patterns, so that dialog gets only the "Any File (*.*)" entry.
        /// </summary>
        private bool GetUserFileSelection(string filter, ref string userSelection, string dialogTitle, string libraryPath, IIxmelorAnalysisOpenFileServiceAddSourceDialog _openFileDialog)
        {
            // Cleared first, so any false return leaves the caller with an empty selection.
            userSelection = string.Empty;
            IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog = _openFileDialog.New();
            if (filter.Contains("*.aed"))
            {
                if (filter.Contains("*.bed"))
                {
                    openFileDialog.AddExtension(filter,".aed",".bed");
                    openFileDialog.AddExtension("AED File (*.aed)",".aed");
                    openFileDialog.AddExtension("BED File (*.bed)",".bed");
                }
                else
                {
                     openFileDialog.AddExtension(filter,".aed");
                }
            }
            else if (filter.Contains("*.bed"))
            {
                openFileDialog.AddExtension("BED File (*.bed)",".bed");
            }
            else if (filter.Contains("*.txt"))
            {
                openFileDialog.AddExtension("Text File (*.txt)",".txt");
            }
            else
            {
                openFileDialog.AddExtension("Any File (*.*)","*.*");
            }

            openFileDialog.Multiselect = false;
            openFileDialog.DefaultFilter = filter;
            openFileDialog.CurrentSelectedFilter = filter;
            openFileDialog.ArrayTypeFilter = null;
            openFileDialog.ShowEnableOtherLocations = false;
            openFileDialog.InitialDirectory = libraryPath;
            List<string> specialFolders = new List<string>();
            if (!string.IsNullOrEmpty(dialogTitle))
            {
                // The title is appended to the dialog's existing WindowTitle after a colon.
                openFileDialog.WindowTitle += ": " + dialogTitle;
            }
            // A blank library path is left out of the special folders passed to the dialog.
            if (!string.IsNullOrWhiteSpace(libraryPath))
            {
                specialFolders.Add(libraryPath);
            }

            bool? userResult = openFileDialog.ShowModalDialog(specialFolders);
            // A selection counts only when the dialog returns true and yields at least one file
            // name and a non-null FileName.
            if (userResult == true && openFileDialog.FileNames != null && openFileDialog.FileNames.Length > 0 &&
                openFileDialog.FileName != null)
            {
                userSelection = openFileDialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs its checks in a fixed order: reference model, annotation database, annotation file
        /// on disk, suffix, ARR files, then region files. Each failure shows a message, resets
        /// HasChanged and returns false. Once the table is built and the user has not cancelled,
        /// the method returns true. The form is reset and the dashboard notified only when
        /// AppendAnalysisInfo reports success.
        /// </summary>
        protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            message = null;
            try
            {
                // HasChanged stays true while the submit runs, and every exit path sets it back to
                // false.
                HasChanged = true;
                var messageBox = Container.Resolve<IMessageBoxService>().New();

                if (_currentRefModelFile == null)
                {
                    string logMessage = string.Format(IxmelorResource.LogFormat2, MethodInfo.GetCurrentMethod().Name,
                                                     Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageNoCalibrationFile);
                    Logger.Write(logMessage, Category.Exception, Severity.Error);
                    messageBox.ShowWarning(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageNoCalibrationFile);
                    HasChanged = false;
                    return false;
                }

                if (_currentAnnotationDatabase == null)
                {
                    string logMessage = string.Format(IxmelorResource.LogFormat2, MethodInfo.GetCurrentMethod().Name,
                                                     Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageNoAnnotationFile);
                    Logger.Write(logMessage, Category.Exception, Severity.Error);
                    messageBox.ShowWarning(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageNoAnnotationFile);
                    HasChanged = false;
                    return false;
                }

                // The database entry can exist while its file is missing on disk, so the file
                // itself is checked here.
                if (!File.Exists(_currentAnnotationDatabase.Value))
                {
                    messageBox.ShowWarning(
                        string.Format(
                            Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources
                                    .LackingAnnotationNew,
                            Path.GetFileName(_currentAnnotationDatabase.Value), _currentRefModelFile.Name));

                    HasChanged = false;
                    return false;
                }

                // The suffix validator's text is shown to the user, and then message is emptied so
                // that the caller receives an empty out value.
                if (!SuffixIsValid(out message))
                {
                    messageBox.ShowError(
                        string.Format(
                            "The text entered for the suffix is not valid. \n\r{0}", message));
                    message = string.Empty;
                    HasChanged = false;
                    return false;
                }

                // Splits the CEL entries into those that have an ARR path and those that lack one.
                // Entries with a null FullPath are skipped without any message.
                var listInputFileInfomation = new List<InputFileInfomation>();
                var listMissingArrFileFullPath = new List<string>();
                foreach (var single in _celFileCollectionSingle)
                {
                    if (single.FullPath != null)
                    {
                        if (!string.IsNullOrEmpty(single.ReferencedArrayFileFullPath))
                        {
                            listInputFileInfomation.Add(new InputFileInfomation
                                {CelFileName = single.FullPath, ArrFileName = single.ReferencedArrayFileFullPath});
                        }
                        else
                        {
                            listMissingArrFileFullPath.Add(single.FullPath);
                        }
                    }
                }

                // A single CEL file without an ARR file stops the whole submission, and every such
                // path is listed on its own line.
                if (listMissingArrFileFullPath.Count > 0)
                {
                    var errorMsg = string.Format(
                        "The analysis cannot be run because ARR files for the following selected CEL file(s) could not be found: " +
                        "\n\n{0}\n\n", string.Join("\n", listMissingArrFileFullPath));
                    messageBox.ShowError(errorMsg);
                    HasChanged = false;
                    return false;
                }

                // Region files are checked after the CEL files, and this check may ask the user to
                // confirm files that have no version.
                if (!VerifyRegionsFiles(messageBox))
                {
                    HasChanged = false;
                    return false;
                }

                // The column layout comes from the workflow database. Each CEL/ARR pair becomes
                // one row of that table.
                var dbDataAccess = new DBWorkflowDataAccess();
                var columns = dbDataAccess.GetDataSourceColumns(CurrentAnalysisType.DbName);
                var table = new InputTable(columns);
                var rows = new List<InputRow>(listInputFileInfomation.Count);
                var listInputColumnUpdatedForExtension = new List<InputColumn>();
                foreach (var element in listInputFileInfomation)
                {
                    var row = new InputRow();
                    // For each input column, its extensions are compared case-insensitively with
                    // the CEL and ARR extensions, and the matching file's path without its
                    // extension is stored. For example, C:\data\s1.CEL under a column listing
                    // ".cel" stores "C:\data\s1". If more than one extension matches, the last
                    // match wins.
                    foreach (var column in columns.Where(c => c.ColumnType == ColumnType.Input))
                    {
                        if (column.ColumnName != null)
                        {
                            var arrExt = Path.GetExtension(element.ArrFileName);
                            var celExt = Path.GetExtension(element.CelFileName);
                            foreach (var e in column.Extensions)
                            {
                                if (e.Equals(celExt, StringComparison.OrdinalIgnoreCase))
                                {
                                    var folder = Path.GetDirectoryName(element.CelFileName);
                                    var baseName = Path.GetFileNameWithoutExtension(element.CelFileName);
                                    if (!string.IsNullOrWhiteSpace(folder) && !string.IsNullOrWhiteSpace(baseName))
                                    {
                                        row[column] = Path.Combine(folder, baseName);
                                    }
                                }
                                else if (e.Equals(arrExt, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(element.ArrFileName))
                                {
                                    var folder = Path.GetDirectoryName(element.ArrFileName);
                                    var baseName = Path.GetFileNameWithoutExtension(element.ArrFileName);
                                    if (!string.IsNullOrWhiteSpace(folder) && !string.IsNullOrWhiteSpace(baseName))
                                    {
                                        row[column] = Path.Combine(folder, baseName);
                                    }
                                }
                            }
                        }
                    }
                    // Each output column gets the CEL base name, plus the WFDot separator and the
                    // suffix when a suffix is set. So s1.CEL with suffix "run2" gives "s1", WFDot
                    // and "run2" joined together. The column is recorded so that a later rename
                    // can overwrite it.
                    foreach (var column in columns.Where(c => c.ColumnType == ColumnType.Output))
                    {
                        row[column] = string.Format("{0}{1}",
                                                    Path.GetFileNameWithoutExtension(element.CelFileName),
                                                    string.IsNullOrEmpty(_analysisSuffix)
                                                        ? string.Empty
                                                        : IxmelorResource.WFDot + _analysisSuffix);                    
                        listInputColumnUpdatedForExtension.Add(column);
                    }
                    rows.Add(row);
                }

                table.Rows = rows.ToArray();

                /*
                 * Avoid overriding previously result files.
                 */
                var primaryResultColumn =
                    table.Columns.First(
                        c =>
                        c.ColumnType == ColumnType.Output && c.IsPrimaryResult &&
                        !c.IsOptional);

                // One entry per row, in row order, so a list index equals the matching row index
                // in table.Rows.
                var fileNameWithExtensions =
                    table.Rows.Select(r => new Tuple<string, string[]>(r[primaryResultColumn], primaryResultColumn.Extensions))
                         .ToList();

                List<KeyValuePair<int, string>> existingResultFiles;
                // When this returns true, existingResultFiles pairs row indexes with replacement
                // names. These names are shown beside the CEL file names, and if the user accepts
                // they are written into the rows.
                if (WorkflowUtilities.VerifyResultFileNames(fileNameWithExtensions, out existingResultFiles, OutputFolder, Container))
                {
                    var validatorMessageBox = Container.Resolve<IValidatorMessageBoxService>().ValidatorNew();
                    validatorMessageBox.ColumnNames = new Tuple<string, string>("CEL File Name", "New Result File Name");
                    validatorMessageBox.ColumnValues =
                        existingResultFiles.Select(
                                pair => new Tuple<string, string>(Path.GetFileName(listInputFileInfomation[pair.Key].CelFileName), pair.Value))
                                           .ToList();
                    if (validatorMessageBox.ColumnValues.Count > 0)
                    {
                        validatorMessageBox.ShowValidatorOkCancel(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageAnalyzedBefore, CustomDialogIcons.Warning);
                        // Only Cancel stops the submit. Any other dialog state goes ahead with the
                        // replacement names.
                        if (validatorMessageBox.DialogState == DialogState.Cancel)
                        {
                            HasChanged = false;
                            return false;
                        }
                        foreach (var pair in existingResultFiles)
                        {
                            foreach (var column in listInputColumnUpdatedForExtension)
                            {
                                // Every output column of the affected row takes the same new name.
                                // For example, if row 2 is reported, all of row 2's output columns
                                // get that pair's Value.
                                table.Rows[pair.Key][column] = pair.Value;
                            }
                        }
                    }
                }

                // Both region file entries are passed on even when they are empty, because the
                // files are optional.
                var settings = new Dictionary<string, string>();
                settings.Add(IxmelorResource.UserSettingCytoRegionsFileKey, _cytoRegionsFile);
                settings.Add(IxmelorResource.UserSettingOverlapMapFileKey, _overlapMapFile);

                var transmiss = Container.Resolve<IIxmelorTransmiss>();
                // Gathers the array type, workflow, library and configuration paths, the
                // annotation file, the input table, the output folder and the suffix into one
                // parameter object for the workflow.
                CytoInputParameters inputParams = new CytoInputParameters(CurrentAnalysisType.ArrayType, CurrentAnalysisType.Value, workflowName, transmiss.LibraryPath, CurrentAnalysisType.DbName,
                    transmiss.AWConfigurationFullName, transmiss.SystemConfigurationFullName, transmiss.AWUserSettingFullName, _currentAnnotationDatabase.Value, table, _outputFolder, _analysisSuffix,
                    settings);
                inputParams.UserSettingsFile = transmiss.UserSettingsFilePath;

                if (_currentRefModelFile != null)
                    inputParams.RefModelFile = _currentRefModelFile.Value;
                analysisInfo.ModuleInfo.WorkflowInputParameters = inputParams;

                // The sample count shown for the queued analysis comes from the UISampleInfo
                // resource format.
                analysisInfo.ModuleInfo.CelFileCount = string.Format(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.UISampleInfo, _celFileCollectionSingle.Count);

                string tmpToolTip = string.Empty;
                // Uses the first min(count, 10) names, each followed by "\r\n". The trailing '\n'
                // and then the '\r' are trimmed. For example, 3 files give "a\r\nb\r\nc", and 12
                // files give ten names followed by "\r\n...".
                var celCount = _celFileCollectionSingle.Count > CelFileForTooltipCount ? CelFileForTooltipCount : _celFileCollectionSingle.Count;

                for (int i = 0; i < celCount; i++)
                {
                    CelEntity element = _celFileCollectionSingle[i];
                    tmpToolTip += element.FileName + "\r\n";
                }
                tmpToolTip = tmpToolTip.TrimEnd('\n');
                tmpToolTip = tmpToolTip.TrimEnd('\r');

                if (_celFileCollectionSingle.Count > CelFileForTooltipCount)
                {
                    tmpToolTip += "\r\n...";
                }

                analysisInfo.ModuleInfo.WorkflowToolTip = tmpToolTip;
                
                analysisInfo.ModuleInfo.CheckCellWithArr = _checkCellWithArr;

                var analysisCollection = Container.Resolve<IAnalysisInfoCollections>();
                // The form is reset only when the analysis was added.
                var success = analysisCollection.AppendAnalysisInfo(analysisInfo);

                if (success)
                {
                    // Clears the CEL files, folder and suffix, but keeps the chosen reference
                    // model and annotation database for the next analysis.
                    ResetAnalysisContent();
                    // Refreshes the default array type, workflow script and NA version from the
                    // newest saved user setting.
                    GettingLatestUserSetting(transmiss.UserSettingsFilePath);

                    // Sends a Verify response to the analysis setup module, naming the dashboard
                    // module as its content.
                    EventAggregator.GetEvent<ResponseEvent>()
                        .Publish(new TransferEventArgs
                            {
                                ModuleName = "AnalysisSetupModule",
                                TransType = TransferType.Verify,
                                SendContent = "WorkflowDashboardModule"
                            });
                }
                HasChanged = false; 
                return true;
            }
            catch (Exception ex)
            {
                // Any unexpected error is logged with its method name, source and stack trace. It
                // is then shown through ExecuteCallBack, which is dispatched on the application's
                // UI dispatcher.
                string logMessage = string.Format(IxmelorResource.LogFormat, MethodInfo.GetCurrentMethod().Name,
                                                 ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(logMessage, Category.Exception, Severity.Error);
                Application.Current.Dispatcher.Invoke(new InvokeDelegate(ExecuteCallBack),
                    string.Format(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.SubmitEventHandler, ex.Message));
                HasChanged = false;
                return false;
            }
        }

        public List<string> _checkCellWithArr = new List<string>();

        /// <summary>
        /// An empty or null suffix is accepted. Any other suffix must pass the valid and wide
        /// character check, and on failure message carries the checker's explanation.
        /// </summary>
        private bool SuffixIsValid(out string message)
        {
            message = null;
            if (string.IsNullOrEmpty(_analysisSuffix))
            {
                return true;
            }
            IxmelorValidCharCheck validCharCheck = new IxmelorValidCharCheck();
            if (!validCharCheck.CheckValidAndWideCharacters(_analysisSuffix))
            {
                message = validCharCheck.InvalidCharactersMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the newest user setting's array type and workflow script into the analysis data
        /// defaults. The NA version is then read from the script file found under LibraryPath. If
        /// no setting exists, nothing changes.
        /// </summary>
        private void GettingLatestUserSetting(string userSettingsFilePath)
        {
            string workflowFilePath = string.Empty;
            using (IUserSettingIO io = new UserSettingSupportXML())
            {
                io.ConfigurationFile = userSettingsFilePath;
                UserSetting newestSetting = io.GetLatestUserSettingData();
                if (newestSetting != null)
                {
                    _analysisData.DefaultArrayType = newestSetting.ArrayType;
                    _analysisData.DefaultWorkflowScript = newestSetting.WorkflowScript;
                    workflowFilePath = Path.Combine(_transmiss.LibraryPath, _analysisData.DefaultWorkflowScript);
                    _analysisData.DefaultNAVersion = WorkflowFramework.UtilitiesHelper.GetNAVersion(workflowFilePath);
                }
            }
        }

        /// <summary>
        /// Matches the InvokeDelegate signature so that OnSubmit can show a warning through
        /// Dispatcher.Invoke.
        /// </summary>
        private void ExecuteCallBack(string callBackStatus)
        {
            var messageBox = Container.Resolve<IMessageBoxService>().New();
            messageBox.ShowWarning(callBackStatus);
        }
        

        private delegate void InvokeDelegate(string callBackStatus);

        /// <summary>
        /// Called after a successful submit. It clears the CEL list only when it has entries,
        /// restores the configured output folder, empties the suffix, and recomputes readiness,
        /// which leaves Submit disabled because the list is now empty.
        /// </summary>
        private void ResetAnalysisContent()
        {
            if (_celFileCollectionSingle.Count > 0)
            {
                _celFileCollectionSingle.Clear();
                CelCount = 0;
                RemoveEnable = false;
            }
            OutputFolder = SystemConfiguration.OutputResultsPath;
            AnalysisSuffix = string.Empty;
            CanEnableSubmit();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list exists before any hook
        /// fills or clears it.
        /// </summary>
        private ObservableCollection<RefModelFile> _refModelFileList = new ObservableCollection<RefModelFile>();

        #region Command Initialization

        /// <summary>
        /// Each command's CanExecute callback returns true, so whether a control is enabled is
        /// driven by the separate Enabled properties rather than by the commands.
        /// </summary>
        public void InitializeCommands()
        {
            _OutputFolderCommand = new DelegateCommand<object>(OutputFolderCommandFunction, CanOutputFolderCommandFunction);
            _AddCelFileCommand = new DelegateCommand<object>(AddCelFileCommandFunction, CanAddCelFileCommandFunction);
            _RemoveCelFileCommand = new DelegateCommand<object>(RemoveCelFileCommandFunction, CanRemoveCelFileCommandFunction);
            _RefModelFileSelectionChangedCommand = new DelegateCommand<object>(RefModelFileSelectionChangedCommandFunction, CanRefModelFileSelectionChangedCommandFunction);
            _AnnotationSelectionChangedCommand = new DelegateCommand<object>(AnnotationSelectionChangedCommandFunction, CanAnnotationSelectionChangedCommandFunction);
            _cytoRegionsFileCommand = new DelegateCommand<object>(CytoRegionsFileCommandFunction, CanCytoRegionsFileCommandFunction);
            _overlapMapFileCommand = new DelegateCommand<object>(OverlapMapFileCommandFunction, CanOverlapMapFileCommandFunction);
            _cytoRegionsClearCommand = new DelegateCommand<object>(CytoRegionsClearCommandFunction, CanCytoRegionsClearCommandFunction);
            _overlapMapClearCommand = new DelegateCommand<object>(OverlapMapClearCommandFunction, CanOverlapMapClearCommandFunction);

        }

        /// <summary>
        /// Sets the backing field directly, so no change notification or readiness check runs here.
        /// The constructor's final CanEnableSubmit covers the readiness check.
        /// </summary>
        public void InitializeDataContent()
        {
            _outputFolder = SystemConfiguration.OutputResultsPath;
            _transmiss = Container.Resolve<IIxmelorTransmiss>();
            _analysisData = Container.Resolve<IAnalysisData>();
        }
        /// <summary>
        /// Every input control starts disabled. Choosing an analysis type and then a reference
        /// model enables them step by step.
        /// </summary>
        public void InitializeControlStatus()
        {
            RefModelEnabled = false;
            AnnotationEnabled = false;
            AddEnabled = false;
            RemoveEnable = false;
        }

        ICommand _AnnotationSelectionChangedCommand;
        public ICommand AnnotationSelectionChangedCommand
        {
            get { return _AnnotationSelectionChangedCommand; }
            set
            {
                _AnnotationSelectionChangedCommand = value;
                OnPropertyChanged("AnnotationSelectionChangedCommand");
            }
        }

        ICommand _RefModelFileSelectionChangedCommand;
        public ICommand RefModelFileSelectionChangedCommand
        {
            get { return _RefModelFileSelectionChangedCommand; }
            set
            {
                _RefModelFileSelectionChangedCommand = value;
                OnPropertyChanged("RefModelFileSelectionChangedCommand");
            }
        }

        private ICommand _OutputFolderCommand;

        public ICommand OutputFolderCommand
        {
            get { return _OutputFolderCommand; }
            set
            {
                _OutputFolderCommand = value;
                OnPropertyChanged("OutputFolderCommand");
            }
        }
        private ICommand _AddCelFileCommand;

        public ICommand AddCelFileCommand
        {
            get { return _AddCelFileCommand; }
            set
            {
                _AddCelFileCommand = value;
                OnPropertyChanged("AddCelFileCommand");
            }
        }
        ICommand _RemoveCelFileCommand;
        public ICommand RemoveCelFileCommand
        {
            get { return _RemoveCelFileCommand; }
            set
            {
                _RemoveCelFileCommand = value;
                OnPropertyChanged("RemoveCelFileCommand");
            }
        }

        ICommand _cytoRegionsFileCommand;
        public ICommand CytoRegionsFileCommand
        {
            get { return _cytoRegionsFileCommand; }
            set
            {
                _cytoRegionsFileCommand = value;
                OnPropertyChanged("CytoRegionsFileCommand");
            }
        }

        ICommand _overlapMapFileCommand;
        public ICommand OverlapMapFileCommand
        {
            get { return _overlapMapFileCommand; }
            set
            {
                _overlapMapFileCommand = value;
                OnPropertyChanged("OverlapMapFileCommand");
            }
        }

        ICommand _cytoRegionsClearCommand;
        public ICommand CytoRegionsClearCommand
        {
            get { return _cytoRegionsClearCommand; }
            set
            {
                _cytoRegionsClearCommand = value;
                OnPropertyChanged("CytoRegionsClearCommand");
            }
        }

        ICommand _overlapMapClearCommand;
        public ICommand OverlapMapClearCommand
        {
            get { return _overlapMapClearCommand; }
            set
            {
                _overlapMapClearCommand = value;
                OnPropertyChanged("OverlapMapClearCommand");
            }
        }
        #endregion

        /// <summary>
        /// Keeps the previous file when the user cancels or the file fails validation. On success,
        /// it stores the file together with the version read from it.
        /// </summary>
        private void CytoRegionsFileCommandFunction(object sender)
        {
            string file = string.Empty;
            string fileHGVersion = string.Empty;
            if (GetRegionFile(ref file, ref fileHGVersion, "to be used as the Cytoregions file for the PDF report"))
            {
                CytoRegionsFile = file;
                _cytoRegionsHgVersion = fileHGVersion;
            }
        }
        private bool CanCytoRegionsFileCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// If the file being cleared is the saved default, the default is forgotten. Either way,
        /// the field ends on the remaining default. For example, with "a.bed" saved and "b.bed"
        /// picked, one clear restores "a.bed" and a second clear leaves it empty.
        /// </summary>
        private void CytoRegionsClearCommandFunction(object sender)
        {

            if (CytoRegionsFile == _userCytoRegionsFile)
            {
                _userCytoRegionsFile = string.Empty;
            }
            CytoRegionsFile = string.Empty;
            _cytoRegionsHgVersion = string.Empty;
            CytoRegionsFile = _userCytoRegionsFile;

        }
        private bool CanCytoRegionsClearCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// Works like the cyto regions picker, but fills OverlapMapFile and its version.
        /// </summary>
        private void OverlapMapFileCommandFunction(object sender)
        {
            string file = string.Empty;
            string fileHGVersion = string.Empty;
            if (GetRegionFile(ref file, ref fileHGVersion, "to be used as the Overlap map for the PDF report"))
            {
                OverlapMapFile = file;
                _overlapMapHgVersion = fileHGVersion;
            }
        }

        /// <summary>
        /// Opens the file dialog at the C:\ root, then validates the chosen file and reads its
        /// genome version. Any error message that lacks "Please select" gets a closing request to
        /// choose another file before it is shown. Returns false on cancel or when validation
        /// fails.
        /// </summary>
        private bool GetRegionFile(ref string file, ref string fileHgVersion, string title)
        {
            GenomeFileUtilities genomeFileUtil = new GenomeFileUtilities();
            var messageBox = Container.Resolve<IMessageBoxService>().New();
            var openFileDialog = Container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>();

            string filter = "aed,bed";
            if (!GetUserFileSelection(filter, ref file, title,
                                             "C:\\", openFileDialog))
            {
                return false;
            }

            string message = string.Empty;
            if (!genomeFileUtil.ValidateGenomeFile(file, ref fileHgVersion, ref message))
            {
                if (!message.Contains("Please select"))
                {
                    message += " Please select a different file.";
                }
                messageBox.ShowError(message);
                return false;
            }
            return true;
        }

        private bool CanOverlapMapFileCommandFunction(object sender)
        {
            return true;
        }

        private void OverlapMapClearCommandFunction(object sender)
        {
            if (OverlapMapFile == _userOverlapMap)
            {
                _userOverlapMap = string.Empty;
            }
            OverlapMapFile = string.Empty;
            _overlapMapHgVersion = string.Empty;
            OverlapMapFile = _userOverlapMap;
        }
        private bool CanOverlapMapClearCommandFunction(object sender)
        {
            return true;
        }

        #region Command Functions

        /// <summary>
        /// Opens a location picker at the current folder. An empty result is treated as a cancel. A
        /// folder name that fails the wide character check is rejected with a warning. Otherwise
        /// the new folder is applied, and the setter re-evaluates readiness.
        /// </summary>
        private void OutputFolderCommandFunction(object sender)
        {
            var selectLocationService = Container.Resolve<IIxmelorAnalysisSelectLocationService>().New();
            selectLocationService.ShowEnableOtherLocations = false;
            selectLocationService.EnableInputBox = false;
            selectLocationService.InitialDirectory = _outputFolder;
            List<string> specialFolders = new List<string>();
            specialFolders.Add(_outputFolder);
            selectLocationService.SpecialFolders = specialFolders;
            selectLocationService.ShowModalDialog(null);
            string folderName = selectLocationService.FileName;
            if (string.IsNullOrEmpty(folderName))
            {
                return;
            }
            IxmelorValidCharCheck validCharCheck = new IxmelorValidCharCheck();
            if (! validCharCheck.CheckForWideCharacters(folderName))
            {
                var msg = Container.Resolve<IMessageBoxService>().New();
                msg.ShowWarning(validCharCheck.InvalidCharactersMsg);
                return;
            }

            OutputFolder = folderName;
            IsDirty = true;
        }

        private bool CanOutputFolderCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// Requires an array type before it opens a multi-select CEL dialog filtered by that type,
        /// starting at the first input sample path. Each chosen file whose name matches an existing
        /// entry, ignoring case, is skipped and reported. Because ARR files are not required here,
        /// entries may lack an ARR path, and OnSubmit rejects those.
        /// </summary>
        private void AddCelFileCommandFunction(object sender)
        {
            var messageBox = Container.Resolve<IMessageBoxService>().New();
            if (string.IsNullOrEmpty(ArrayTypeFilter))
            {
                messageBox.ShowWarning(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageSelectArrayType);
                return;
            }

            string duplicateFiles = string.Empty;
            string message = string.Empty;

            var openFileDialog = Container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>().New();
            openFileDialog.AddExtension(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.FilterForCel, IxmelorResource.CelFileExt);
            openFileDialog.PropertyHandlers.Add(new ArrPropertyHandler());
            openFileDialog.PropertyHandlers.Add(new CelPropertyHandler(false));
            openFileDialog.CustomFilters.Add(new ArrayTypeFilter(ArrayTypeFilter, IxmelorResource.CelFileExt) { FilterMode = CustomFilterMode.Exclude });
            openFileDialog.Multiselect = true;
            openFileDialog.DefaultFilter = Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.FilterForCel;
            openFileDialog.CurrentSelectedFilter = openFileDialog.DefaultFilter;
            openFileDialog.ArrayTypeFilter = ArrayTypeFilter;
            openFileDialog.ShowEnableOtherLocations = false;
            List<string> specialFolders = new List<string>();
            specialFolders.AddRange(SystemConfiguration.InputSamplePaths);
            openFileDialog.InitialDirectory = specialFolders.FirstOrDefault();
            openFileDialog.ArrRequired = false;
            bool? userResult = openFileDialog.ShowModalDialog(specialFolders);
            if (openFileDialog.FileNames != null && openFileDialog.FileNames.Any() && userResult.Equals(true))
            {
                string[] celNames = openFileDialog.FileNames;
                bool duplicate = false;
                // Files are added one by one, so a second file with the same name in the same
                // selection is caught against the first.
                for (int i = 0; i < celNames.Length; i++)
                {
                    string celName = celNames[i];
                    duplicate = false;
                    string shortCelName = Path.GetFileName(celName);
                    if (_celFileCollectionSingle != null)
                    {
                        for (int j = 0; j < _celFileCollectionSingle.Count; j++)
                        {
                            CelEntity celFile = _celFileCollectionSingle[j];
                            if (celFile.FileName.ToLower().Equals(shortCelName.ToLower()))
                            {
                                duplicate = true;
                                // Each duplicate adds a "\nname;" line to the list shown in the
                                // error message.
                                duplicateFiles = string.Format("{0}\n{1};", duplicateFiles, shortCelName);
                                break;
                            }
                        }
                    }
                    if (!duplicate)
                    {
                        if (_celFileCollectionSingle == null)
                        {
                            _celFileCollectionSingle = new ObservableCollection<CelEntity>();
                        }
                        // The ARR path is taken from ArrFileNames at the same index i as the CEL
                        // file, so the two arrays must stay aligned.
                        _celFileCollectionSingle.Add(new CelEntity
                        {
                            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(celName),
                            FileName = Path.GetFileName(celName),
                            Extension = Path.GetExtension(celName),
                            FullPath = Path.GetFullPath(celName),
                            ReferencedArrayFileFullPath = openFileDialog.ArrFileNames[i]
                        });
                    }
                }
            }

            {
                // Runs whatever the dialog result: it reports any duplicates, then refreshes the
                // count, the remove button and the submit state.
                if (!string.IsNullOrEmpty(duplicateFiles))
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        message += "\r\n\r\n";
                    }
                    message += string.Format(
                        Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.DuplicateCELFilesErr,
                        duplicateFiles);
                    messageBox.ShowError(message);
                }

                if (_celFileCollectionSingle != null)
                {
                    CelCount = _celFileCollectionSingle.Count;
                }
                if (CelCount > 0)
                {
                    RemoveEnable = true;
                }
                OnPropertyChanged("CelFileCollectionSingle");
                CanEnableSubmit();
            }
        }

        bool CheckASMOutputFilesPresent(IEnumerable<string> selectedFiles, string[] outputFileExtension, out NameValueCollection missingCollection, out string messageASM)
        {
            missingCollection = new NameValueCollection();
            messageASM = string.Empty;
            string missedFilesInfo;
            foreach (var item in selectedFiles)
            {
                missedFilesInfo = string.Empty;
                foreach (var outputItem in outputFileExtension)
                {
                    if (IxmelorResource.ARRSearchPattern == outputItem)
                    {
                        continue;
                    }
                    var outputFile = outputItem.Replace("*.",
                                                        item.Substring(0, item.ToLower()
                                                                              .LastIndexOf(
                                                                                  IxmelorResource.
                                                                                      CelFileExt.
                                                                                      ToLower())));
                    if (!File.Exists(outputFile))
                    {
                        missedFilesInfo += string.Format(" {0},", outputItem);
                    }
                }

                if (!string.IsNullOrEmpty(missedFilesInfo))
                {
                    if (string.IsNullOrEmpty(messageASM))
                    {
                        messageASM = Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources
                                              .MissingASMFilesMessage + "\n\r";
                    }
                    var missingFilesMessage = string.Format(
                                Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MissingASMFile,
                                Path.GetFileName(item), missedFilesInfo.Trim(','), "\r");

                    messageASM += missingFilesMessage;
                    missingCollection.Add(item, missedFilesInfo);
                }
            }

            return string.IsNullOrEmpty(messageASM);
        }

        private bool CanAddCelFileCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// Removes the rows selected in the view. The selection is copied to a list first because
        /// removing items changes SelectedItems during the loop. An empty selection shows a warning
        /// and changes nothing. Each removed file name is also taken out of _checkCellWithArr.
        /// </summary>
        private void RemoveCelFileCommandFunction(object sender)
        {
            // remove a cel file
            IList<CelEntity> selectedCelFiles = _view.listCELFiles.SelectedItems.Cast<CelEntity>().ToList();
            int countBefore = CelCount;
            if (selectedCelFiles.Count > 0)
            {
                foreach (CelEntity ent in selectedCelFiles)
                {
                    _celFileCollectionSingle.Remove(ent);
                    if (_checkCellWithArr.Contains(ent.FileName))
                    {
                        _checkCellWithArr.Remove(ent.FileName);
                    }
                }
                IsDirty = true;
                OnPropertyChanged("CelFileCollectionSingle");
            }
            else
            {
                var messageBox = Container.Resolve<IMessageBoxService>().New();
                messageBox.ShowWarning(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageNoChosen);
                return;
            }

            if (CelFileCollectionSingle != null)
            {
                // If nothing was actually removed, the dirty flag set above is cleared again.
                if (countBefore == CelFileCollectionSingle.Count)
                {
                    IsDirty = false;
                }
                CelCount = CelFileCollectionSingle.Count;
                if (CelCount < 1)
                {
                    RemoveEnable = false;
                }
            }
            CanEnableSubmit();
        }

        private bool CanRemoveCelFileCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// Opens the HDF5 reference model and reads the value for key, with "" as the fallback.
        /// Returns null when the file cannot be opened. The using block disposes the reader on
        /// every path.
        /// </summary>
        private string GetParameterValue(string file, String key)
        {
            using (Hdf5RefModelReader reader = new Hdf5RefModelReader())
                if (reader.Open(file))
                    return reader.GetParameterValue(key, "");
            return null;
        }

        /// <summary>
        /// Clears any earlier annotation choice, then reads the annotation file name stored in the
        /// newly selected model. It looks for a database with that name, whose category equals the
        /// model's array type and whose NA version matches. Exactly one match must exist; otherwise
        /// an exception is caught here, logged and shown, and the annotation stays empty so that
        /// Submit remains disabled.
        /// </summary>
        void RefModelFileSelectionChangedCommandFunction(object sender)
        {
            try
            {
                if (_annotationFileList == null)
                {
                    // On the first selection there is no earlier choice to clear, so the list is
                    // only created.
                    _annotationFileList = new ObservableCollection<AnnotationDatabase>();
                }
                else
                {
                    _currentAnnotationDatabase = null;
                    _annotationFileList.Clear();
                    OnPropertyChanged("AnnotationFile");
                    CanEnableSubmit();
                }
                // A sender that is not a RefModelFile leaves the selection null, and then no
                // annotation database is looked up.
                _currentRefModelFile = sender as RefModelFile;
                if (_currentRefModelFile != null)
                {
                    string state_annotation_file_value = GetParameterValue(_currentRefModelFile.Value, state_annotation_file);
                    if (!string.IsNullOrEmpty(state_annotation_file_value))
                    {
                        // Only the file name part is kept, so a stored path such as C:\lib\name
                        // matches a database called "name".
                        string database = Path.GetFileName(state_annotation_file_value);
                        if (!string.IsNullOrEmpty(database))
                        {
                            var annotationDatabases =
                                _analysisData.AnnotationDatabaseCollection().Where(
                                    a => a.Name == database && a.Category == _currentRefModelFile.ArrayType && a.NAVersion == _currentRefModelFile.NAVersion).ToArray();
                            // Both zero matches and several matches stop the selection with the
                            // MessageGetAnnotation error.
                            if (annotationDatabases.Count() != 1)
                            {
                                throw new Exception(Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources.MessageGetAnnotation);
                            }
                            AnnotationDatabase annotationDatabase = annotationDatabases.FirstOrDefault();
                            _annotationFileList.Add(annotationDatabase);
                            OnPropertyChanged("AnnotationFileList");

                            AnnotationEnabled = annotationDatabase != null;

                            if (annotationDatabase != null)
                            {
                                _currentAnnotationDatabase = annotationDatabase;
                                OnPropertyChanged("AnnotationFile");
                                AddEnabled = _currentAnnotationDatabase != null;
                                if (CelFileCollectionSingle.Count > 0)
                                {
                                    RemoveEnable = true;
                                }
                                CanEnableSubmit();
                                if (_currentAnnotationDatabase == null)
                                {
                                    var messageBox = Container.Resolve<IMessageBoxService>().New();
                                    messageBox.ShowWarning(
                                        string.Format(
                                            Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources
                                                    .LackingAnnotationNew,
                                            AnnotationFile, Path.GetFileName(_currentRefModelFile.Name)));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string logMessage = string.Format(IxmelorResource.LogFormat, MethodInfo.GetCurrentMethod().Name,
                                                 e.Message, e.Source, e.StackTrace);
                Logger.Write(logMessage, Category.Exception, Severity.Error);
                var messageBox = Container.Resolve<IMessageBoxService>().New();
                messageBox.ShowError(e.Message);
            }
        }

        private bool CanRefModelFileSelectionChangedCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// A sender that is not an AnnotationDatabase clears the choice, which also disables adding
        /// CEL files and submitting.
        /// </summary>
        private void AnnotationSelectionChangedCommandFunction(object sender)
        {
            _currentAnnotationDatabase = sender as AnnotationDatabase;
            AddEnabled = _currentAnnotationDatabase != null;
            CanEnableSubmit();
        }

        private bool CanAnnotationSelectionChangedCommandFunction(object sender)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Handles both sides of a hand-off. A "KeepPair" message sends the folder, array type,
        /// suffix and CEL list out as a Response. A Request restores them when the array type
        /// matches this view's, and then publishes Clear.
        /// </summary>
        protected override void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
            if (transArgs.TransType.Equals(TransferType.Message) && transArgs.SendContent.ToString().Equals("KeepPair"))
            {
                PairParameter pairParameter = new PairParameter();
                pairParameter.OutputFolder = OutputFolder;
                pairParameter.ArrayType = CurrentAnalysisType.ArrayType;
                pairParameter.AnalysisSuffix = AnalysisSuffix;
                // ToList makes a separate list, so later adds or removes here do not change the
                // list that was sent. The CelEntity objects inside it are still shared.
                pairParameter.Table = CelFileCollectionSingle.ToList();
                EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                                                                          {
                                                                              TransType = TransferType.Response,
                                                                              SendContent = pairParameter
                                                                          });

            }
            else if (transArgs.TransType.Equals(TransferType.Request))
            {
                PairParameter pairParameter = transArgs.SendContent as PairParameter;
                if (pairParameter == null)
                    return;
                // A Table that is not a List<CelEntity> is ignored without any message.
                List<CelEntity> celEntities = pairParameter.Table as List<CelEntity>;
                if (celEntities == null)
                    return;
                if (pairParameter.ArrayType.Equals(CurrentAnalysisType.ArrayType))
                {
                    AnalysisSuffix = pairParameter.AnalysisSuffix;
                    if (!string.IsNullOrEmpty(pairParameter.OutputFolder))
                        OutputFolder = pairParameter.OutputFolder;
                    // Incoming entries are appended to the current list exactly as received.
                    foreach (CelEntity celEntity in celEntities)
                    {
                        CelFileCollectionSingle.Add(celEntity);
                    }
                    CelCount = CelFileCollectionSingle.Count;
                    RemoveEnable = CelCount > 0;
                    CanEnableSubmit();
                    EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                    { TransType = TransferType.Clear });
                }
            }
        }
    }
}
