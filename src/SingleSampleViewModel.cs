/*
 * Drives the WPF setup panel for a single-sample analysis. The user picks a reference model, which
 * selects its annotation database, then adds CEL files of the current array type and sets an
 * output folder and an optional suffix. The selected model, the selected annotation database and
 * the CEL collection are shared state. The command handlers, the notification overrides and
 * CanEnableSubmit all read them, and most handlers that change them re-run CanEnableSubmit. The
 * constructor resolves the data and transfer objects before any handler can run. OnSubmit checks
 * the selections, builds one input row per CEL file and appends the analysis, then resets the
 * panel.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using IxmelorUtils;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Zensaro.Data.Hdf5;
using Zensaro.Core.Common;
using Microsoft.Win32;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using Utilities;
using Zensaro.WorkflowFramework;


namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// ViewModel that presents root view.
    /// The view is only responsible for holding child view regions that will be filled by commands within this ViewModel.
    /// </summary>
    public class SingleSampleViewModel : WorkflowViewModel
    {
        #region Class Variable

        // <summary>
        // This is the constant variable for the mutiple chips setup
        // </summary>
        private readonly string[] _outputFiles = new[] { Utilities.IxmelorResource.ARRSearchPattern };

        // <summary>
        // This is the constant variable for the number of cel files showed in the tooltip 
        // </summary>
        private const int CelFileForTooltipCount = 10;

        /// <summary>
        /// Key of the reference model parameter that holds the annotation file.
        /// RefModelFileSelectionChangedCommandFunction passes it to GetParameterValue and uses only
        /// the file-name part of the result to find the matching annotation database.
        /// </summary>
        private const string state_annotation_file = "zensaro-algorithm-param-apt-state-annotation-file";

        // <summary>
        // This is the single sample view object
        // </summary>
        private readonly SingleSampleView _view;

        // This is the list of available reference model files
        private ObservableCollection<RefModelFile> _refModelFileList = new ObservableCollection<RefModelFile>();

        // Class variable for AnalysisData class (object of type IAnalysisData) 
        private IAnalysisData _analysisData;

        // The current reference model file
        private RefModelFile _currentRefModelFile;

        // Data Transfer objects for data sharing between the ViewModel \ chasanalysis.cs\Main Control(AnalysisSetupViewModel.cs) and the View(xaml.cs) 
        private IIxmelorTransmiss _transmiss;

        // The current annotation
        private AnnotationDatabase _currentAnnotationDatabase;


        // the collection listview's cel file
        private ObservableCollection<CelEntity> _celFileCollectionSingle = new ObservableCollection<CelEntity>();
        // The Observable Available Reference Model file Collection
        private ICollectionView availableObservableRefModelView;
        // The list of available annotation files
        private ObservableCollection<AnnotationDatabase> _annotationFileList;

        // This is the dirty bit .
        public bool IsDirty { set; get; }


        /// <summary>
        /// Names of CEL files that go to the analysis as CheckCellWithArr.
        /// RemoveCelFileCommandFunction removes a removed file's name from it, and OnSubmit hands
        /// this same list instance to the module info.
        /// </summary>
        public List<string> _checkCellWithArr = new List<string>();

        #endregion

        #region Public Properties
        /// <summary>
        /// This is the view of the user control 
        /// </summary>
        public override object View
        {
            // Returns the view built in the constructor, whose DataContext is this instance.
            get { return _view; } 
        }

        // The RefModelFile List
        public ObservableCollection<RefModelFile> RefModelFileList
        {
            get
            {
                return _refModelFileList;
            }
            set
            {
                // A default collection view belongs to one collection instance. Callers that
                // replace this list therefore also rebuild availableObservableRefModelView, as
                // OnRefModelFileRefreshed does.
                _refModelFileList = value;
                OnPropertyChanged("RefModelFileList");
            }
        }

        // The Annotation database List
        public ObservableCollection<AnnotationDatabase> AnnotationFileList
        {
            get
            {
                return _annotationFileList;
            }
            set
            {
                // RefModelFileSelectionChangedCommandFunction edits the backing collection in
                // place and raises this notification itself, so this setter runs only when the
                // whole collection is swapped.
                _annotationFileList = value;
                OnPropertyChanged("AnnotationFileList");
            }
        }

        // Expose the name of the current annotation database to be bound to ucSingleSample.xaml.cs
        public string AnnotationFile
        {
            get
            {
                // Returns an empty string when no annotation database is selected, so the bound
                // text clears. The property has no setter, so code that changes
                // _currentAnnotationDatabase raises the AnnotationFile notification by hand.
                if (_currentAnnotationDatabase != null)
                {
                    return _currentAnnotationDatabase.Name;
                }

                return string.Empty;
            }
        }

        private bool _singleSampleViewEnabled;
        // Expose boolean SingleSampleViewEnabled to be bound to ucSingleSample.xaml.cs when the user selects ANY AnalysisType
        public bool SingleSampleViewEnabled
        {
            get
            {
                return _singleSampleViewEnabled;
            }

            set
            {
                // OnAnalysisTypeChanged sets this to true on every type change, even when the new
                // type is null. No code in this class sets it back to false.
                _singleSampleViewEnabled = value;
                OnPropertyChanged("SingleSampleViewEnabled");
            }
        }

        // Expose Int32 CelCount to be bound to ucSingleSample.xaml.cs
        //   which is the count of cel files added to the list.
        public Int32 CelCount
        {
            get
            {
                // The count is read from the collection each time, so it can't drift from the list
                // contents.
                return _celFileCollectionSingle.Count;
            }
            // The assigned value is discarded. Assigning any number only raises the CelCount
            // notification, so the view re-reads the live count. CanEnableSubmit reads that same
            // live count.
            set { OnPropertyChanged("CelCount"); }
        }

        // The array type filter
        public string ArrayTypeFilter { protected get; set; }
        // Expose a CEL File List to be bound to ucSingleSample.xaml.cs
        public ObservableCollection<CelEntity> CelFileCollectionSingle
        {
            get
            {
                return _celFileCollectionSingle;
            }
            set
            {
                // Swapping the instance here does not move the CollectionChanged subscription made
                // in the constructor. SelectFilesRecords keeps following the instance that was
                // subscribed.
                _celFileCollectionSingle = value;
                OnPropertyChanged("CelFileCollectionSingle");
            }
        }

        private string _outputFolder;
        // Expose a string OutputFolder to be bound to ucSingleSample.xaml.cs
        public string OutputFolder
        {
            get { return _outputFolder; }
            set
            {
                // An equal value returns early, so there is no notification and no submit
                // re-evaluation for a no-op assignment.
                if (value == _outputFolder)
                {
                    return;
                }

                _outputFolder = value;
                OnPropertyChanged("OutputFolder");
                // The output folder is one of the submit conditions, so every real change
                // re-evaluates the submit state. An empty string, such as the one set by
                // VerifyNewOutputFolder, disables submit.
                CanEnableSubmit();
            }
        }

        private string _analysisSuffix;
        // Expose a string AnalysisSuffix to be bound to ucSingleSample.xaml.cs
        public string AnalysisSuffix
        {
            get { return _analysisSuffix; }
            set
            {
                // The suffix is not part of CanEnableSubmit. It is checked only at submit, by
                // SuffixIsValid, and an empty suffix is accepted there.
                if (value == _analysisSuffix)
                {
                    return;
                }

                _analysisSuffix = value;
                OnPropertyChanged("AnalysisSuffix");
            }
        }

        private bool _removeEnable;
        // Expose boolean RemoveEnable to be bound to ucSingleSample.xaml.cs
        //   It is used to determine if the Remove button is enabled that removes the selected items from the list.
        public bool RemoveEnable
        {
            get { return _removeEnable; }
            set
            {
                // Raises the notification only on an actual change. Add and restore paths turn it
                // on; remove, reset and type-clear paths turn it off.
                if (value == _removeEnable)
                {
                    return;
                }

                _removeEnable = value;
                OnPropertyChanged("RemoveEnable");
            }
        }

        private bool _refModelEnabled;
        // Expose boolean RefModelEnabled to be bound to ucSingleSample.xaml.cs
        //   which is used to indicate whether the Reference Model string should be enabled
        public bool RefModelEnabled
        {
            get { return _refModelEnabled; }
            set
            {
                // Becomes true only after an analysis type with its filtered model list has been
                // loaded, and false when the type is cleared.
                if (value == _refModelEnabled)
                {
                    return;
                }

                _refModelEnabled = value;
                OnPropertyChanged("RefModelEnabled");
            }
        }
        
        private bool _annotationEnabled;
        //  Expose boolean AnnotationEnabled to be bound to ucSingleSample.xaml.cs
        //   which is used to indicate whether the Annotation string should be enabled
        public bool AnnotationEnabled
        {
            get { return _annotationEnabled; }
            set
            {
                // Set by RefModelFileSelectionChangedCommandFunction once a single matching
                // annotation database is found.
                if (value == _annotationEnabled)
                {
                    return;
                }

                _annotationEnabled = value;
                OnPropertyChanged("AnnotationEnabled");
            }
        }

        private bool _addEnabled;
        // Expose boolean AddEnabled to be bound to ucSingleSample.xaml.cs
        //   which is used to indicate whether the Add button which adds the CEL files to the list should be enabled
        public bool AddEnabled
        {
            get { return _addEnabled; }
            set
            {
                // Follows the selections: it is set from the current reference model in
                // OnAnalysisTypeChanged and LoadUserSettings, and from the annotation in the
                // selection commands.
                if (value == _addEnabled)
                {
                    return;
                }

                _addEnabled = value;
                OnPropertyChanged("AddEnabled");
            }
        }

        /// <summary>
        /// Starts as the TotalRecords text formatted with zero. After that, only the
        /// collection-changed handler updates it.
        /// </summary>
        private string _selectFilesRecords = String.Format(IxmelorResource.TotalRecords, 0);
        // Expose the summary of the selected files to be bound to ucSingleSample.xaml.cs
        public string SelectFilesRecords
        {
            get { return _selectFilesRecords; }
            // The setter is private because the text is always derived from the list count, never
            // from the view.
            private set
            {
                _selectFilesRecords = value;
                OnPropertyChanged("SelectFilesRecords");
            }
        }

        #endregion

        #region Constructors


        /// <summary>
        /// Constructor for Single Sample view model
        /// </summary>
        public SingleSampleViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            // The view receives this instance as its DataContext. InitializeCommands then writes
            // the command backing fields directly, so no command-property notification is raised
            // here.
            _view = new SingleSampleView { DataContext = this };
            InitializeCommands();
            // Resolves _transmiss and _analysisData. The analysis-type, settings and submit paths
            // all use them, so this step must come before any of those handlers can run.
            InitializeDataContent();
            // All editing controls start disabled until an analysis type is chosen.
            InitializeControlStatus();
            // Subscribes after initialization, so SelectFilesRecords tracks this collection
            // instance from now on.
            _celFileCollectionSingle.CollectionChanged += _celFileCollectionSingle_CollectionChanged;
            // With no analysis type, annotation or files yet, this first evaluation disables
            // submit.
            CanEnableSubmit();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// When the file with annotation and Ref model selections have been made, submit button is enabled. 
        /// Or submit is disabled
        /// </summary>
        private void CanEnableSubmit()
        {
            // Submit needs every one of these: an analysis type with an array type, an annotation
            // database with a non-blank Value, at least one CEL file, a non-empty output folder
            // and a reference model with a non-empty name. For example, three files with a model
            // and an annotation selected still give false if VerifyNewOutputFolder has just
            // emptied OutputFolder.
            var enableSubmitButton = true;
            if (CurrentAnalysisType == null ||
                string.IsNullOrEmpty(CurrentAnalysisType.ArrayType) ||
                _currentAnnotationDatabase == null ||
                String.IsNullOrWhiteSpace(_currentAnnotationDatabase.Value) ||
                CelCount < 1 ||
                string.IsNullOrEmpty(_outputFolder) ||
                _currentRefModelFile == null ||
                String.IsNullOrEmpty(_currentRefModelFile.Name))
            {
                enableSubmitButton = false;
            }

            // The computed flag goes to SetCanSubmit. This method is the single place where the
            // submit state is decided.
            SetCanSubmit(enableSubmitButton);
        }

        private void _celFileCollectionSingle_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds the record summary from the count after every add, remove or clear.
            if (_celFileCollectionSingle != null)
            {
                SelectFilesRecords = string.Format(IxmelorResource.TotalRecords, _celFileCollectionSingle.Count);
            }
        }

        /// <summary>
        /// When the reference model file info changes, refresh in the right panel the file list
        /// </summary>
        /// <param name="refModelFilePath">The reference model file path</param>
        protected override void OnRefModelFileRefreshed(string refModelFilePath)
        {
            // Does nothing until both the data source and an analysis type exist, for example
            // before the first type selection.
            if (_analysisData == null || CurrentAnalysisType == null)
            {
                return;
            }

            try
            {
                // Keeps the selected model's name before the list is replaced, so the selection
                // can be restored by name afterwards.
                var currentRefModelFileName = _currentRefModelFile == null ? null : _currentRefModelFile.Name;
                // Get the ref models of current array
                RefModelFileList = _analysisData.RefModelFileCollection(CurrentAnalysisType.ArrayType, CurrentAnalysisType.NAVersion);
                // A new default view is needed because RefModelFileList now points at a different
                // collection.
                availableObservableRefModelView = CollectionViewSource.GetDefaultView(_refModelFileList);
                if (currentRefModelFileName != null)
                {
                    // The match ignores case. If the model is gone from the refreshed list,
                    // FirstOrDefault gives null and the view selection is cleared.
                    _currentRefModelFile =
                        _refModelFileList.FirstOrDefault(
                            r => r.Name.Equals(currentRefModelFileName, StringComparison.OrdinalIgnoreCase));
                    availableObservableRefModelView.MoveCurrentTo(_currentRefModelFile);
                }
                else
                {
                    _currentRefModelFile = null;
                    availableObservableRefModelView.MoveCurrentTo(_currentRefModelFile);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// system configuration update notification handler
        /// </summary>
        /// <param name="transArgs">Object containing the transmit information from ChAS controller.</param>
        protected override void OnSystemConfigurationChanged(TransferEventArgs transArgs)
        {
            // Any system configuration change resets the output folder to the configured results
            // path, replacing a folder the user picked.
            OutputFolder = SystemConfiguration.OutputResultsPath;
        }
        /// <summary>
        /// analysis type changed notification handler
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            try
            {
                // Set for every type change, including the null branch below.
                SingleSampleViewEnabled = true;

                if (CurrentAnalysisType != null)
                {
                    // The filter limits the CEL file dialog to this array type. An empty filter
                    // makes AddCelFileCommandFunction refuse with a warning.
                    ArrayTypeFilter = CurrentAnalysisType.ArrayType;

                    // Refills the existing collection in place from the unfiltered model list,
                    // keeping only models with the same array type and NA version. Bindings
                    // therefore keep the same instance.
                    _refModelFileList.Clear();
                    foreach (var refModel in _analysisData.RefModelFileCollection())
                    {
                        if (refModel.ArrayType == CurrentAnalysisType.ArrayType &&
                            refModel.NAVersion == CurrentAnalysisType.NAVersion)
                        {
                            _refModelFileList.Add(refModel);
                        }
                    }

                    availableObservableRefModelView = CollectionViewSource.GetDefaultView(_refModelFileList);

                    RefModelEnabled = true;
                    // _currentRefModelFile is not reset here, so a model chosen earlier still
                    // decides AddEnabled. LoadUserSettings may then replace that selection.
                    AddEnabled = _currentRefModelFile != null;

                    OutputFolder = SystemConfiguration.OutputResultsPath;
                    AnalysisSuffix = string.Empty;

                    // Load the user setting
                    LoadUserSettings();
                }
                else
                {
                    // With no type, everything built for a type is cleared: the filter, the model
                    // selection, the flags and the CEL list.
                    ArrayTypeFilter = string.Empty;

                    if (availableObservableRefModelView != null)
                        availableObservableRefModelView.MoveCurrentTo(null);
                    RefModelEnabled = false;
                    AddEnabled = false;
                    // Clearing raises CollectionChanged, which resets SelectFilesRecords to zero
                    // records.
                    _celFileCollectionSingle.Clear();
                    CelCount = 0;
                    RemoveEnable = false;
                    OutputFolder = SystemConfiguration.OutputResultsPath;
                    AnalysisSuffix = string.Empty;
                }

                // Runs for both branches. The AnnotationFile notification refreshes the bound
                // name, although the annotation selection itself is not reset here.
                CanEnableSubmit();
                OnPropertyChanged("AnnotationFile");
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the method name, message, source and stack trace.
                // They are neither rethrown nor shown to the user.
                var message = string.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(message, Category.Exception, Severity.Error);
            }
        }

        private void LoadUserSettings()
        {
            // Pauses through UtilityHelper.Sleep with the value 50 before the settings file is
            // read.
            Infrastructure.UtilityHelper.Sleep(50);
            // Resolves the transfer object again here for the settings file path. The library path
            // used below comes from the _transmiss field resolved at construction.
            var transmiss = Container.Resolve<IIxmelorTransmiss>();
            // The settings reader is disposable, and the using block closes it on every exit,
            // including the early return.
            using (IUserSettingIO settingIO = new UserSettingSupportXML())
            {
                settingIO.ConfigurationFile = transmiss.UserSettingsFilePath;
                var userSettings = settingIO.GetUserSettingData();
                if (userSettings != null)
                {
                    // Settings are keyed by array type plus only the file-name part of the
                    // analysis type's DbName.
                    var setting = settingIO.GetSettingsForArrayAndWorkflow(CurrentAnalysisType.ArrayType,
                        Path.GetFileName(CurrentAnalysisType.DbName));
                    if (setting == null)
                    {
                        // With no saved entry for this array type and workflow, no model is
                        // preselected and the earlier selection stays.
                        return;
                    }

                    var refModelFile = string.Empty;
                    // Takes the first entry with the reference-model key and joins its value to
                    // the library path. For example, a stored name m1 becomes LibraryPath combined
                    // with m1.
                    foreach (
                        var entry in
                            setting.Settings.Where(
                                entry => entry.Key == IxmelorResource.UserSettingReferenceModelFileKey))
                    {
                        refModelFile = Path.Combine(_transmiss.LibraryPath, entry.Value);
                        break;
                    }

                    // Without a saved model, the first model of the filtered list becomes the
                    // candidate. With an empty list, refModelFile stays empty and nothing is
                    // selected.
                    if (string.IsNullOrEmpty(refModelFile))
                    {
                        var refModel = RefModelFileList.FirstOrDefault();
                        if (refModel != null)
                        {
                            refModelFile = Path.Combine(_transmiss.LibraryPath, refModel.Name);
                        }
                    }

                    if (!string.IsNullOrEmpty(refModelFile) && !string.IsNullOrEmpty(CurrentAnalysisType.DbName))
                    {
                        // The model is selected only if both the model path and the workflow
                        // database file exist on disk. Otherwise the selection and AddEnabled are
                        // left unchanged.
                        if (File.Exists(refModelFile) && File.Exists(CurrentAnalysisType.DbName))
                        {
                            // Matches by exact, case-sensitive equality between the built path and
                            // each model's Value.
                            _currentRefModelFile = RefModelFileList.Where(a => a.Value == refModelFile).FirstOrDefault();
                            availableObservableRefModelView.MoveCurrentTo(_currentRefModelFile);
                            AddEnabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// configuration check notification handler
        /// </summary>
        /// <param name="transArgs">Object containing the transmit information from ChAS controller.</param>
        protected override void OnConfigurationCheck(TransferEventArgs transArgs)
        {
            // Only a SendContent whose text is exactly Clear starts the check, and SendContent
            // must not be null.
            if (transArgs.SendContent.ToString().Equals("Clear"))
            {
                // Runs the folder check on a separate thread, so disk and permission work does not
                // run on the UI thread.
                var thread = new Thread(VerifyNewOutputFolder) { Priority = ThreadPriority.Normal };
                thread.Start();
            }
        }

        private void VerifyNewOutputFolder()
        {
            // The cursor belongs to the UI thread, so this worker thread changes it through
            // Dispatcher.Invoke.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => _view.Cursor = System.Windows.Input.Cursors.Wait));

            // OutputFolder is read on the worker thread. A folder that no longer exists is emptied
            // on the UI thread, and the setter then disables submit.
            if (!Directory.Exists(OutputFolder))
            {
                Application.Current.Dispatcher.Invoke(() => OutputFolder = string.Empty);  
            }
            else
            {
                // An existing folder is kept only if AddUserDirectoryReadWriteOnlyAccess returns
                // true. A false result empties it the same way.
                if (!Zensaro.WorkflowFramework.UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(OutputFolder))
                {
                    Application.Current.Dispatcher.Invoke(() => OutputFolder = string.Empty);                
                }
            }

            // Restores the normal cursor after either outcome.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => _view.Cursor = System.Windows.Input.Cursors.Arrow));
        }

        private bool VerifyDirectory(string dir)
        {
            // Tests the parent directory of the path, not the path itself. For data\run\a.cel it
            // checks whether data\run exists. Empty input gives false, and so does any exception,
            // such as an invalid path or a root path whose Directory is null.
            if (!String.IsNullOrEmpty(dir))
            {
                try
                {
                    DirectoryInfo info = new DirectoryInfo(new FileInfo(dir).Directory.FullName);
                    return (info.Exists);
                }
                catch
                {
                }
            }

            return false;
        }
      
        /// <summary>
        /// Checks the selections, builds one table row per CEL file and lets the user accept or
        /// cancel renamed result files. It then packs the parameters into analysisInfo and appends
        /// it to the analysis collection. Every rejection and every exception returns false with
        /// HasChanged set back to false.
        /// </summary>
        protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            message = null;
            try
            {
                // HasChanged stays true while submission runs, and each exit path below sets it
                // back to false.
                HasChanged = true;
                var messenger = Container.Resolve<IMessageBoxService>().New();

                // The model and annotation are checked again here, independently of the
                // submit-button state. Each failure is logged as an error and shown as a warning.
                if (_currentRefModelFile == null)
                {
                    var logMessage = string.Format(IxmelorResource.LogFormat2, MethodBase.GetCurrentMethod().Name, Properties.Resources.MessageNoCalibrationFile);
                    Logger.Write(logMessage, Category.Exception, Severity.Error);
                    messenger.ShowWarning(Properties.Resources.MessageNoCalibrationFile);
                    HasChanged = false;
                    return false;
                }

                if (_currentAnnotationDatabase == null)
                {
                    var logMessage = string.Format(IxmelorResource.LogFormat2, MethodBase.GetCurrentMethod().Name, Properties.Resources.MessageNoAnnotationFile);
                    Logger.Write(logMessage, Category.Exception, Severity.Error);
                    messenger.ShowWarning(Properties.Resources.MessageNoAnnotationFile);
                    HasChanged = false;
                    return false;
                }

                // The annotation database file must still exist on disk at submit time. The
                // warning names it together with the reference model.
                if (!File.Exists(_currentAnnotationDatabase.Value))
                {
                    messenger.ShowWarning(string.Format(Properties.Resources.LackingAnnotationNew, Path.GetFileName(_currentAnnotationDatabase.Value), _currentRefModelFile.Name));
                    HasChanged = false;
                    return false;
                }

                // SuffixIsValid puts the invalid-character text into message for the dialog.
                // Message is then emptied, so the caller receives an empty string rather than
                // null.
                if (!SuffixIsValid(out message))
                {
                    messenger.ShowError(string.Format("The text entered for the suffix is not valid. \n\r{0}", message));
                    message = string.Empty;
                    HasChanged = false;
                    return false;
                }

                // Entries without a full path are skipped, so this list can be shorter than the
                // CEL collection. The indexes in replacementList refer to this filtered list.
                List<InputFileInfomation> listInputFileInfomation = new List<InputFileInfomation>();
                foreach (CelEntity currCelEntity in _celFileCollectionSingle)
                {
                    if (currCelEntity.FullPath != null)
                    {
                        listInputFileInfomation.Add(new InputFileInfomation()
                        {
                            CelFileName = currCelEntity.FullPath,
                            ArrFileName = currCelEntity.ReferencedArrayFileFullPath
                        });
                    }
                }

                var access = new Zensaro.WorkflowFramework.DBWorkflowDataAccess();
                // The column definitions come from the workflow database of the current analysis
                // type. Input columns receive file paths and output columns receive result names.
                var dataColumns = access.GetDataSourceColumns(CurrentAnalysisType.DbName);
                var table = new InputTable(dataColumns);
                var rows = new List<InputRow>(listInputFileInfomation.Count);
                foreach (var info in listInputFileInfomation)
                {
                    var row = new InputRow();
                    // An input column is filled by the CEL or the array file whose extension
                    // appears in the column's extension list. The cell holds that path without its
                    // extension.
                    foreach (var column in dataColumns.Where(c => c.ColumnType == ColumnType.Input))
                    {
                        if (column.ColumnName == null)
                        {
                            continue;
                        }
                        var arrExt = Path.GetExtension(info.ArrFileName);
                        var celExt = Path.GetExtension(info.CelFileName);

                        foreach (var ext in column.Extensions)
                        {
                            // The extension comparison ignores case. For example, CelFileName
                            // data\run\s1.CEL with a column accepting .cel stores data\run\s1. If
                            // a column lists both extensions, the later match in its list
                            // overwrites the cell.
                            if (ext.Equals(celExt, StringComparison.OrdinalIgnoreCase))
                            {
                                var dir = Path.GetDirectoryName(info.CelFileName);
                                var file = Path.GetFileNameWithoutExtension(info.CelFileName);
                                // Paths without a directory part, such as a bare file name, leave
                                // the cell unset.
                                if (!string.IsNullOrWhiteSpace(dir) && !string.IsNullOrWhiteSpace(file))
                                {
                                    row[column] = Path.Combine(dir, file);
                                }
                            }
                            else if (ext.Equals(arrExt, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(info.ArrFileName))
                            {
                                var dir = Path.GetDirectoryName(info.ArrFileName);
                                var file = Path.GetFileNameWithoutExtension(info.ArrFileName);
                                if (!string.IsNullOrWhiteSpace(dir) && !string.IsNullOrWhiteSpace(file))
                                {
                                    row[column] = Path.Combine(dir, file);
                                }
                            }
                        }
                    }

                    // Each output column gets the CEL base name, plus WFDot and the suffix when a
                    // suffix is set. For example, s1 with suffix v2 becomes s1, then WFDot, then
                    // v2.
                    foreach (var column in dataColumns.Where(c => c.ColumnType == ColumnType.Output))
                    {
                        row[column] = Path.GetFileNameWithoutExtension(info.CelFileName) +
                            (string.IsNullOrEmpty(_analysisSuffix) ? string.Empty : (IxmelorResource.WFDot + _analysisSuffix));
                    }

                    rows.Add(row);
                }

                table.Rows = rows.ToArray();

                // First throws when no output column is primary and required. The catch below then
                // reports that to the user like any other failure.
                var primaryResultColumn = table.Columns.First(c => c.ColumnType == ColumnType.Output && c.IsPrimaryResult && !c.IsOptional);
                // Pairs each row's proposed primary result name with the column's extensions, for
                // checking against the output folder.
                var files = table.Rows.Select(r => new Tuple<string, string[]>(r[primaryResultColumn], primaryResultColumn.Extensions)).ToList();
                List<KeyValuePair<int, string>> replacementList;
                // When VerifyResultFileNames returns true, replacementList maps row indexes to new
                // names. The user sees each CEL name beside its new result name and may cancel.
                if (WorkflowUtilities.VerifyResultFileNames(files, out replacementList, OutputFolder, Container))
                {
                    var validator = Container.Resolve<IValidatorMessageBoxService>().ValidatorNew();
                    validator.ColumnNames = new Tuple<string, string>("CEL File Name", "New Result File Name");
                    // pair.Key indexes both listInputFileInfomation and table.Rows, because both
                    // are built in the same loop order.
                    validator.ColumnValues = replacementList.Select(pair => new Tuple<string, string>(Path.GetFileName(listInputFileInfomation[pair.Key].CelFileName), pair.Value)).ToList();
                    if (validator.ColumnValues.Count > 0)
                    {
                        validator.ShowValidatorOkCancel(Properties.Resources.MessageAnalyzedBefore, CustomDialogIcons.Information);
                        if (validator.DialogState == DialogState.Canceled)
                        {
                            HasChanged = false;
                            return false;
                        }

                        // Accepted replacements overwrite the primary result cell of the matching
                        // row before the table is packed.
                        foreach (var pair in replacementList)
                        {
                            table.Rows[pair.Key][primaryResultColumn] = pair.Value;
                        }
                    }
                }

                var transmiss = Container.Resolve<IIxmelorTransmiss>();

                // Packs the array type, workflow, library and configuration paths, annotation
                // database, input table, output folder and suffix for the workflow. The reference
                // model is attached just below.
                CytoInputParameters parameters = new CytoInputParameters(CurrentAnalysisType.ArrayType, CurrentAnalysisType.Value, workflowName,
                    transmiss.LibraryPath, CurrentAnalysisType.DbName, transmiss.AWConfigurationFullName, transmiss.SystemConfigurationFullName, transmiss.AWUserSettingFullName,
                    _currentAnnotationDatabase.Value, table, _outputFolder, _analysisSuffix)
                          {
                              UserSettingsFile = transmiss.UserSettingsFilePath
                          };

                if (_currentRefModelFile != null)
                {
                    parameters.RefModelFile = _currentRefModelFile.Value;
                }

                analysisInfo.ModuleInfo.WorkflowInputParameters = parameters;
                analysisInfo.ModuleInfo.CelFileCount = string.Format(Properties.Resources.UISampleInfo, _celFileCollectionSingle.Count);

                var fileNames = string.Empty;
                // The tooltip lists at most CelFileForTooltipCount names. For example, 14 files
                // give ten names followed by a line holding an ellipsis.
                var count = _celFileCollectionSingle.Count > CelFileForTooltipCount ? CelFileForTooltipCount : _celFileCollectionSingle.Count;
                for (var i = 0; i < count; i++)
                {
                    var entity = _celFileCollectionSingle[i];
                    fileNames = fileNames + entity.FileName + "\r\n";
                }

                // Removes the trailing line break left after the last name.
                analysisInfo.ModuleInfo.WorkflowToolTip = (fileNames.TrimEnd('\n')).TrimEnd('\r');
                if (_celFileCollectionSingle.Count > CelFileForTooltipCount)
                {
                    analysisInfo.ModuleInfo.WorkflowToolTip += "\r\n...";
                }

                analysisInfo.ModuleInfo.CheckCellWithArr = _checkCellWithArr;

                var analysisCollection = Container.Resolve<IAnalysisInfoCollections>();
                // The panel is reset, the latest settings are reloaded and a Close for this module
                // is published only when the collection accepts the entry. Both outcomes return
                // true.
                if (analysisCollection.AppendAnalysisInfo(analysisInfo))
                {
                    ResetAnalysisContent();
                    // Refreshes the default array type, workflow script and NA version in
                    // _analysisData from the most recently saved user setting.
                    GettingLatestUserSetting(transmiss.UserSettingsFilePath);
                    EventAggregator.GetEvent<ResponseEvent>().Publish(new TransferEventArgs
                    {
                        ModuleName = "AnalysisSetupModule",
                        TransType = TransferType.Close,
                        SendContent = "WorkflowDashboardModule"
                    });
                }
                
                HasChanged = false;
                return true;
            }
            catch (Exception ex)
            {
                var logMessage = string.Format(Utilities.IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(logMessage, Category.Exception, Severity.Error);
                // Shows the SubmitEventHandler text through the dispatcher. Invoke blocks until
                // ExecuteCallBack returns.
                Application.Current.Dispatcher.Invoke(new InvokeDelegate(ExecuteCallBack), string.Format(Properties.Resources.SubmitEventHandler, ex.Message));
                HasChanged = false;
                return false;
            }
        }


        private bool SuffixIsValid(out string message)
        {
            // An empty or null suffix is valid. Otherwise CheckValidAndWideCharacters decides, and
            // its InvalidCharactersMsg becomes the message.
            message = null;
            if (string.IsNullOrEmpty(_analysisSuffix))
            {
                return true;
            }

            var valid = new IxmelorValidCharCheck();
            if (!valid.CheckValidAndWideCharacters(_analysisSuffix))
            {
                message = valid.InvalidCharactersMsg;
                return false;
            }

            return true;
        }

        private void GettingLatestUserSetting(string userSettingsFilePath)
        {
            var workflowFilePath = string.Empty;
            using (IUserSettingIO settingIO = new UserSettingSupportXML())
            {
                settingIO.ConfigurationFile = userSettingsFilePath;
                var userSetting = settingIO.GetLatestUserSettingData();
                // Without a latest setting, _analysisData is left unchanged.
                if (userSetting != null)
                {
                    _analysisData.DefaultArrayType = userSetting.ArrayType;
                    _analysisData.DefaultWorkflowScript = userSetting.WorkflowScript;
                    workflowFilePath = Path.Combine(_transmiss.LibraryPath, _analysisData.DefaultWorkflowScript);
                    // The NA version is read from the workflow script file, resolved under the
                    // library path.
                    _analysisData.DefaultNAVersion = Zensaro.WorkflowFramework.UtilitiesHelper.GetNAVersion(workflowFilePath);
                }
            }
        }

        /// <summary>
        /// Delegate type used to pass ExecuteCallBack, which takes one string, to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void InvokeDelegate(string callBackStatus);

        private void ExecuteCallBack(string callBackStatus)
        {
            // Runs on the UI thread through the dispatcher and shows the given text as a warning.
            IMessageBoxService messenger = Container.Resolve<IMessageBoxService>().New();
            messenger.ShowWarning(callBackStatus);
        }

        private void ResetAnalysisContent()
        {
            // Clears only when there are files, so an empty list raises no CollectionChanged. The
            // output folder and suffix are reset in every case, and with no files left the submit
            // state becomes disabled.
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

        #region command implementation


        // <summary>
        // Backing field for OutputFolderCommand
        // </summary>
        private ICommand _OutputFolderCommand;

        // <summary>
        // Backing field for AddCelFileCommand
        // </summary>
        private ICommand _AddCelFileCommand;

        // <summary>
        // Backing field for RemoveCelFileCommand
        // </summary>
        private ICommand _RemoveCelFileCommand;

        // <summary>
        // Backing field for RefModelFileSelectionChangedCommand
        // </summary>
        private ICommand _RefModelFileSelectionChangedCommand;

        // <summary>
        // Backing field for AnnotationSelectionChangedCommand
        // </summary>
        private ICommand _AnnotationSelectionChangedCommand;
        /// <summary>
        /// Initialize command varibles for binding command property to it so that view can trigger commmand in view model
        /// </summary>
        public void InitializeCommands()
        {
            // The CanExecute function of every command returns true, so none of these commands
            // ever reports itself disabled.
            _OutputFolderCommand = new DelegateCommand<object>(OutputFolderCommandFunction, CanOutputFolderCommandFunction);
            _AddCelFileCommand = new DelegateCommand<object>(AddCelFileCommandFunction, CanAddCelFileCommandFunction);
            _RemoveCelFileCommand = new DelegateCommand<object>(RemoveCelFileCommandFunction, CanRemoveCelFileCommandFunction);
            _RefModelFileSelectionChangedCommand = new DelegateCommand<object>(RefModelFileSelectionChangedCommandFunction, CanRefModelFileSelectionChangedCommandFunction);
            _AnnotationSelectionChangedCommand = new DelegateCommand<object>(AnnotationSelectionChangedCommandFunction, CanAnnotationSelectionChangedCommandFunction);
        }

        //Intializes the data, when the singleatplate is loadedd 
        public void InitializeDataContent()
        {
            // Assigns the field directly, so neither a notification nor CanEnableSubmit runs at
            // this point.
            _outputFolder = SystemConfiguration.OutputResultsPath;
            // The shared transfer object supplies the library path that is later used to resolve
            // reference model and workflow script files.
            _transmiss = Container.Resolve<IIxmelorTransmiss>();
            _analysisData = Container.Resolve<IAnalysisData>();
        }

        // <summary>
        // This method initializes the in page UI staus
        // </summary>
        public void InitializeControlStatus()
        {
            // The setters raise notifications only on a change. All four fields start out false,
            // so these assignments raise none.
            RefModelEnabled = false;
            AnnotationEnabled = false;
            AddEnabled = false;
            RemoveEnable = false;
        }

        // <summary>
        // Gets or sets AnnotationSelectionChangedCommand.
        // </summary>
        public ICommand AnnotationSelectionChangedCommand
        {
            get
            {
                return _AnnotationSelectionChangedCommand;
            }

            // Replacing a command through this setter raises a notification, while
            // InitializeCommands writes the backing fields directly.
            set
            {
                _AnnotationSelectionChangedCommand = value;
                OnPropertyChanged("AnnotationSelectionChangedCommand");
            }
        }

        // <summary>
        // Gets or sets RefModelFileSelectionChangedCommand.
        // </summary>
        public ICommand RefModelFileSelectionChangedCommand
        {
            get
            {
                return _RefModelFileSelectionChangedCommand;
            }

            set
            {
                _RefModelFileSelectionChangedCommand = value;
                OnPropertyChanged("RefModelFileSelectionChangedCommand");
            }
        }

        // <summary>
        // Gets or sets OutputFolderCommand.
        // </summary>
        public ICommand OutputFolderCommand
        {
            get
            {
                return _OutputFolderCommand;
            }

            set
            {
                _OutputFolderCommand = value;
                OnPropertyChanged("OutputFolderCommand");
            }
        }

        // <summary>
        // Gets or sets AddCelFileCommand.
        // </summary>
        public ICommand AddCelFileCommand
        {
            get
            {
                return _AddCelFileCommand;
            }

            set
            {
                _AddCelFileCommand = value;
                OnPropertyChanged("AddCelFileCommand");
            }
        }

        // <summary>
        // Gets or sets RemoveCelFileCommand.
        // </summary>
        public ICommand RemoveCelFileCommand
        {
            get
            {
                return _RemoveCelFileCommand;
            }

            set
            {
                _RemoveCelFileCommand = value;
                OnPropertyChanged("RemoveCelFileCommand");
            }
        }

        /// <summary>
        /// Lets the user pick the output folder. A folder containing wide characters is rejected
        /// with a warning; otherwise it becomes the output folder and the dirty bit is set.
        /// </summary>
        /// <param name="sender"></param>
        private void OutputFolderCommandFunction(object sender)
        {
            // Opens the location dialog at the current output folder, with that folder as its only
            // special folder and with other locations and the input box disabled.
            var selectLocationService = Container.Resolve<IIxmelorAnalysisSelectLocationService>().New();
            selectLocationService.ShowEnableOtherLocations = false;
            selectLocationService.EnableInputBox = false;
            selectLocationService.InitialDirectory = _outputFolder;
            selectLocationService.SpecialFolders = new List<string> { _outputFolder };
            selectLocationService.ShowModalDialog(null);
            var dir = selectLocationService.FileName;

            // A cancelled dialog yields an empty FileName and leaves the folder unchanged.
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            var fileNameCheck = new IxmelorValidCharCheck();
            // A false result from CheckForWideCharacters shows its InvalidCharactersMsg, and the
            // folder stays as it was.
            if (!fileNameCheck.CheckForWideCharacters(dir))
            {
                var warningMsg = Container.Resolve<IMessageBoxService>().New();
                warningMsg.ShowWarning(fileNameCheck.InvalidCharactersMsg);
            }
            else
            {
                // Assigning through the property re-evaluates submit. IsDirty marks a user change.
                OutputFolder = dir;
                IsDirty = true;
            }
        }



        /// <summary>
        /// This function sets the action for determining the membership of the variable _outputFolderCommand 
        /// ( the set of CanExecute commands) Currently the function just returns a  "True" value.
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private bool CanOutputFolderCommandFunction(object sender)
        {
                return true;
        }

        /// <summary>
        /// Lets the user pick CEL files of the current array type and adds them to the list.
        /// Files already in the list are skipped and reported as duplicates.
        /// </summary>
        /// <param name="sender"></param>
        private void AddCelFileCommandFunction(object sender)
        {
            var messenger = Container.Resolve<IMessageBoxService>().New();
            // Without an analysis type there is no array filter, so adding is refused with a
            // warning.
            if (string.IsNullOrEmpty(ArrayTypeFilter))
            {
                messenger.ShowWarning(Properties.Resources.MessageSelectArrayType);
                return;
            }

            var duplicateFiles = string.Empty;
            // Sets up the dialog for multi-select CEL files restricted to the current array type,
            // matched case-insensitively. An array file is not required.
            var fileOpenSvc = Container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>().New();
            fileOpenSvc.AddExtension(Properties.Resources.FilterForCel, new[] { IxmelorResource.CelFileExt });
            fileOpenSvc.PropertyHandlers.Add(new ArrPropertyHandler());
            fileOpenSvc.PropertyHandlers.Add(new CelPropertyHandler(false));
            fileOpenSvc.CustomFilters.Add(new ArrayTypeFilter(ArrayTypeFilter, IxmelorResource.CelFileExt) { FilterMode = CustomFilterMode.AllowFileCaseInsensitive });
            fileOpenSvc.Multiselect = true;
            fileOpenSvc.DefaultFilter = Properties.Resources.FilterForCel;
            fileOpenSvc.CurrentSelectedFilter = fileOpenSvc.DefaultFilter;
            fileOpenSvc.ArrayTypeFilter = ArrayTypeFilter;
            fileOpenSvc.ShowEnableOtherLocations = false;
            var inputSampleLocations = new List<string>();
            inputSampleLocations.AddRange(SystemConfiguration.InputSamplePaths);
            // FirstOrDefault gives null when no input sample paths are configured.
            fileOpenSvc.InitialDirectory = inputSampleLocations.FirstOrDefault();
            fileOpenSvc.ArrRequired = false;

            var result = fileOpenSvc.ShowModalDialog(inputSampleLocations);
            // Files are handled only when the dialog returned true and at least one file was
            // chosen.
            if (fileOpenSvc.FileNames != null && fileOpenSvc.FileNames.Any() && result == true)
            {
                var selectedFiles = fileOpenSvc.FileNames;
                for (var i = 0; i < selectedFiles.Length; i++)
                {
                    var filePath = selectedFiles[i];
                    var isDuplicate = false;
                    var fileName = Path.GetFileName(filePath);
                    if (_celFileCollectionSingle != null)
                    {
                        foreach (var cel in _celFileCollectionSingle)
                        {
                            // Duplicates are judged by file name alone, ignoring case, so
                            // data1\s1.CEL and data2\s1.cel count as the same sample. Files added
                            // earlier in this loop are checked too, so a name chosen twice is
                            // added once.
                            if (cel.FileName.ToLower().Equals(fileName.ToLower()))
                            {
                                isDuplicate = true;
                                // Each duplicate is appended as a newline, then the name, then a
                                // semicolon, and all of them go into one message after the loop.
                                duplicateFiles = string.Format("{0}\n{1};", duplicateFiles, fileName);
                                break;
                            }
                        }
                    }

                    if (!isDuplicate)
                    {
                        if (_celFileCollectionSingle == null)
                        {
                            _celFileCollectionSingle = new ObservableCollection<CelEntity>();
                        }

                        // ArrFileNames is read with the same index as FileNames, so the dialog
                        // must return the two arrays aligned. Each Add raises CollectionChanged
                        // and updates SelectFilesRecords.
                        _celFileCollectionSingle.Add(new CelEntity
                        {
                            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath),
                            FileName = Path.GetFileName(filePath),
                            Extension = Path.GetExtension(filePath),
                            FullPath = Path.GetFullPath(filePath),
                            ReferencedArrayFileFullPath = fileOpenSvc.ArrFileNames[i]
                        });
                    }
                }
            }

            if (!string.IsNullOrEmpty(duplicateFiles))
            {
                messenger.ShowError(string.Format(Properties.Resources.DuplicateCELFilesErr, duplicateFiles));
            }

            if (_celFileCollectionSingle != null)
            {
                // This assignment only raises the CelCount notification, and the value comes from
                // the collection.
                CelCount = _celFileCollectionSingle.Count;
            }

            if (CelCount > 0)
            {
                // Turned on here. Only the remove, reset and type-clear paths turn it off again.
                RemoveEnable = true;
            }

            // Raises the collection notification so the view rebinds even when the instance has
            // not changed.
            OnPropertyChanged("CelFileCollectionSingle");
            CanEnableSubmit();
        }

        /// <summary>
        /// Loads the annotation database referenced by the selected reference model file.
        /// </summary>
        /// <param name="sender"></param>
        private void RefModelFileSelectionChangedCommandFunction(object sender)
        {
            try
            {
                // The first call creates the annotation list. Later calls first clear the previous
                // annotation and list, so a newly chosen model never keeps an annotation from the
                // old one.
                if (_annotationFileList == null)
                {
                    _annotationFileList = new ObservableCollection<AnnotationDatabase>();
                }
                else
                {
                    _currentAnnotationDatabase = null;
                    _annotationFileList.Clear();
                    OnPropertyChanged("AnnotationFile");
                    CanEnableSubmit();
                }

                // The sender is the selected item. Anything that is not a RefModelFile, including
                // null, clears the model selection and ends processing here.
                _currentRefModelFile = sender as RefModelFile;

                if (_currentRefModelFile != null)
                {
                    // Reads the annotation parameter from the model file given by Value.
                    // GetParameterValue returns null when the file can't be opened, and then no
                    // annotation is loaded.
                    var annotationFile = GetParameterValue(_currentRefModelFile.Value, state_annotation_file);
                    if (!string.IsNullOrEmpty(annotationFile))
                    {
                        // Only the file name is compared with database names, so the folder stored
                        // in the model parameter does not matter.
                        var database = Path.GetFileName(annotationFile);
                        if (!string.IsNullOrEmpty(database))
                        {
                            var annotations =
                                _analysisData.AnnotationDatabaseCollection()
                                    .Where(
                                        a =>
                                            a.Name == database && a.Category == _currentRefModelFile.ArrayType &&
                                            a.NAVersion == _currentRefModelFile.NAVersion).ToArray();
                            // The database must match by name, array type and NA version with
                            // exactly one result; none or several throws, and the error is logged
                            // and shown without a selection.
                            if (annotations.Count() != 1)
                            {
                                throw new Exception(Properties.Resources.MessageGetAnnotation);
                            }
                            var annotation = annotations.FirstOrDefault();

                            _annotationFileList.Add(annotation);
                            OnPropertyChanged("AnnotationFileList");
                            // Exactly one match exists at this point, so annotation is non-null
                            // and annotations become enabled.
                            AnnotationEnabled = annotation != null;
                            if (annotation != null)
                            {
                                _currentAnnotationDatabase = annotation;

                                OnPropertyChanged("AnnotationFile");
                                AddEnabled = _currentAnnotationDatabase != null;
                                if (CelFileCollectionSingle.Count > 0)
                                {
                                    RemoveEnable = true;
                                }

                                // Re-evaluated now that both the model and the annotation are set.
                                CanEnableSubmit();
                                if (_currentAnnotationDatabase == null)
                                {
                                    var messenger = Container.Resolve<IMessageBoxService>().New();
                                    messenger.ShowWarning(string.Format(Properties.Resources.LackingAnnotationNew, AnnotationFile, Path.GetFileName(_currentRefModelFile.Name)));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown; the annotation field is left empty.
                var message = string.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(message, Category.Exception, Severity.Error);
                var messenger = Container.Resolve<IMessageBoxService>().New();
                messenger.ShowError(ex.Message);
            }
        }

        private bool CanRefModelFileSelectionChangedCommandFunction(object sender)
        {
            // Always allowed. Validation happens inside the command itself.
            return true;
        }

        private void AnnotationSelectionChangedCommandFunction(object sender)
        {
            // A sender that is not an AnnotationDatabase clears the selection and disables Add.
            _currentAnnotationDatabase = sender as AnnotationDatabase;
            AddEnabled = _currentAnnotationDatabase != null;
            CanEnableSubmit();
        }

        private bool CanAnnotationSelectionChangedCommandFunction(object sender)
        {
            // Always allowed. The handler itself copes with a null or foreign sender.
            return true;
        }

        #endregion

        #region event handler


        // <summary>
        // Process the Events from Global event hub, the sample and test is from other view model
        // </summary>
        /// <param name="transArgs"></param>
        protected override void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
            // Handles two event shapes. A Trans event with KeepPair publishes a snapshot of this
            // panel, and an Entirety event restores such a snapshot. Both branches read
            // CurrentAnalysisType, which must be non-null.
            if (transArgs.TransType.Equals(TransferType.Trans) && transArgs.SendContent.ToString().Equals("KeepPair"))
            {
                PairParameter backup = new PairParameter();
                backup.OutputFolder = OutputFolder;
                backup.ArrayType = CurrentAnalysisType.ArrayType;
                backup.AnalysisSuffix = AnalysisSuffix;
                // The snapshot holds a new list containing the same CelEntity objects, not copies
                // of them.
                backup.Table = CelFileCollectionSingle.ToList();

                EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                {
                    TransType = TransferType.PairList,
                    SendContent = backup
                });
            }
            else if (transArgs.TransType.Equals(TransferType.Entirety))
            {
                // Ignored unless SendContent is a PairParameter whose Table is a List of
                // CelEntity.
                PairParameter backup = transArgs.SendContent as PairParameter;
                if ((backup != null) && (backup.Table is List<CelEntity>))
                {
                    List<CelEntity> table = backup.Table as List<CelEntity>;
                    // Restores only when the snapshot's array type equals the current one. An
                    // empty OutputFolder in the snapshot keeps the current folder.
                    if (backup.ArrayType.Equals(CurrentAnalysisType.ArrayType))
                    {
                        AnalysisSuffix = backup.AnalysisSuffix;
                        if (!string.IsNullOrEmpty(backup.OutputFolder))
                        {
                            OutputFolder = backup.OutputFolder;
                        }

                        // Snapshot entries are appended to the existing list without the
                        // duplicate-name check that the add command applies.
                        foreach (CelEntity cell in table)
                        {
                            CelFileCollectionSingle.Add(cell);
                        }
                        CelCount = CelFileCollectionSingle.Count;
                        RemoveEnable = CelCount > 0;
                        CanEnableSubmit();
                        // Publishes PairAltereds to signal that the restore was applied.
                        EventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs
                        {
                            TransType = TransferType.PairAltereds
                        });
                    }
                }
            }
        }

        #endregion
        #endregion

        #region Private Members
        /// <summary>
        /// For each selected CEL path and each output pattern other than ARRSearchPattern, builds
        /// the expected file path by replacing the pattern's star-dot part with the CEL path cut at
        /// its extension. Returns true when no file is missing. missingCollection maps each CEL
        /// path to its comma list of missing patterns.
        /// </summary>
        private bool CheckASMOutputFilesPresent(IEnumerable<string> selectedFiles, string[] outputFileExtension, out NameValueCollection missingCollection, out string messageASM)
        {
            missingCollection = new NameValueCollection();
            messageASM = string.Empty;
            foreach (var item in selectedFiles)
            {
                var missedFilesInfo = string.Empty;
                foreach (var outputFile in outputFileExtension)
                {
                    if(IxmelorResource.ARRSearchPattern == outputFile)
                        continue;
                    // Each item must contain CelFileExt in some letter case. Otherwise LastIndexOf
                    // returns -1 and Substring throws.
                    var path = outputFile.Replace(@"*.", 
                                                  item.Substring(0, 
                                                                 item.ToLower().LastIndexOf(IxmelorResource.CelFileExt.ToLower())));
                    if (!File.Exists(path))
                    {
                        missedFilesInfo += String.Format(" {0},", outputFile);
                    }
                }
                
                if (!String.IsNullOrEmpty(missedFilesInfo))
                {
                    if (String.IsNullOrEmpty(messageASM))
                    {
                        // The header line is added once, before the first file that has missing
                        // outputs.
                        messageASM = Properties.Resources.MissingASMFilesMessage + "\n\r";
                    }

                    // Each entry names the CEL file and its missing patterns, with the trailing
                    // comma trimmed.
                    messageASM += String.Format(Properties.Resources.MissingASMFile, Path.GetFileName(item),
                                                 missedFilesInfo.Trim(new[] {','}), "\r");
                    missingCollection.Add(item, missedFilesInfo);
                }
            }

            return String.IsNullOrEmpty(messageASM);        
    }
        #endregion


        #region  Command Methods

        /// <summary>
        /// Determines whether CEL files can be added; always true.
        /// </summary>
        /// <returns>valid/invalid</returns>

        private bool CanAddCelFileCommandFunction(object sender)
        {

            return true;

        }

        /// <summary>
        /// Removes the CEL files selected in the list view from the collection and from the
        /// list of files checked against array files. Warns the user when nothing is selected.
        /// </summary>
        /// <param name="sender"></param>
        private void RemoveCelFileCommandFunction(object sender)
        {
            // Copies the selection out of the view's list control first, because removing items
            // from the bound collection would change SelectedItems while it is being enumerated.
            IList<CelEntity> selectedCelFiles = _view.listCELFiles.SelectedItems.Cast<CelEntity>().ToList();
            int countBefore = CelCount;
            if (selectedCelFiles.Count > 0)
            {
                foreach (CelEntity file in selectedCelFiles)
                {
                    _celFileCollectionSingle.Remove(file);
                    // Keeps _checkCellWithArr in step by file name. Remove drops only the first
                    // occurrence.
                    if (_checkCellWithArr.Contains(file.FileName))
                    {
                        _checkCellWithArr.Remove(file.FileName);
                    }
                }

                IsDirty = true;
                OnPropertyChanged("CelFileCollectionSingle");
            }
            else
            {

                // An empty selection warns and returns before the counts, the flags or the submit
                // state are touched.
                var warningMsg = Container.Resolve<IMessageBoxService>().New();
                warningMsg.ShowWarning(Properties.Resources.MessageNoChosen);
                return;
            }

            if (CelFileCollectionSingle != null)
            {
                // If the count did not change nothing was actually removed, so the dirty bit set
                // above is cleared.
                if (countBefore == CelFileCollectionSingle.Count)
                {
                    IsDirty = false;
                }
                // Refreshes the count notification. Remove is disabled once the list is empty,
                // which also leaves submit disabled below.
                CelCount = CelFileCollectionSingle.Count;
                if (CelCount < 1)
                {
                    RemoveEnable = false;
                }
            }

            CanEnableSubmit();
        }

        /// <summary>
        /// Determines whether CEL files can be removed; always true.
        /// </summary> 
        private bool CanRemoveCelFileCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// Reads a parameter value from a reference model file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetParameterValue(string file, string key)
        {
            // The reader is disposed on both paths. An opened file yields the parameter value,
            // passing string.Empty as the second argument, and a failed Open yields null.
            using (Hdf5RefModelReader reader = new Hdf5RefModelReader())
            {
                if (reader.Open(file))
                {
                    return reader.GetParameterValue(key, string.Empty);
                }
            }

            return null;
        }
        
        #endregion

    }
}
