/*
 * Holds the state of a WPF form where the user picks an assay type, an annotation database, a set
 * of CEL files and a reference model file name, and then submits them as one workflow job. The
 * constructor builds the view and commands, and the base class's OnAnalysisTypeChanged hook fills
 * the annotation list and recommendation label or clears the form. Selection commands record the
 * chosen assay type and annotation, and the add and remove commands edit the CEL collection. After
 * each such change, CanEnableSubmit recomputes whether submitting is allowed. OnSubmit validates
 * the input, derives the output file name, builds the input table and parameters, appends the
 * analysis, then resets the form and publishes user-setting and navigation events, while keep-pair
 * events swap the CEL list with another module.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using AffxUtils;
using Zensaro.AnalysisApplication.ChASAnalysis.Properties;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;
using Utilities;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Relies on the base class for CurrentAnalysisType, SetCanSubmit, HasChanged, Container and
    /// EventAggregator; every edit that can affect submission ends by calling CanEnableSubmit so
    /// the base class's submit state stays in step with the form.
    /// </summary>
    public class ReferenceModelGenerationViewModel : AnalysisApplication.Infrastructure.WorkflowViewModel
    {
        #region constructor
        #region Private constants and private fields
        /// <summary>
        /// Caps how many CEL file names go into the workflow tooltip; when more files are present
        /// the tooltip ends with a line holding "..." instead of the rest.
        /// </summary>
        private const int CelFileForTooltipCount = 10;
        private const string state_annotation_file = "zensaro-algorithm-param-apt-state-annotation-file";

        /// <summary>
        /// Built in the constructor and returned by View; the remove command also reads the
        /// selected rows of its listCELFiles list directly.
        /// </summary>
        private readonly ReferenceModelGenerationView _view;
        /// <summary>
        /// Resolved once in InitializeDataContent; it supplies the annotation databases for the
        /// combo box and receives the default array type, script, analysis type and NA version
        /// after a successful submit.
        /// </summary>
        private IAnalysisData _analysisData;

        /// <summary>
        /// Written only by the assay selection command; the submit check needs its Value to be
        /// non-empty, and that Value becomes the AssayType of the workflow parameters.
        /// </summary>
        private AssayType _currentAssayType;
        

        /// <summary>
        /// Default collection view of AssayTypeList, assigned only when a non-null analysis type
        /// arrives; moving its current item to null clears the assay selection shown by bound
        /// controls.
        /// </summary>
        private ICollectionView availableObservableAssayView;

        /// <summary>
        /// Default collection view of AnnotationList, assigned alongside the assay view and used
        /// the same way to select the first annotation or clear the selection.
        /// </summary>
        private ICollectionView availableObservableAnnotationView;

        /// <summary>
        /// Its Value is used as a file path: the submit check needs it non-blank, OnSubmit requires
        /// the file to exist, and it is passed to the workflow parameters.
        /// </summary>
        private AnnotationDatabase _currentAnnotationDatabase;
        private ObservableCollection<AssayType> _assayTypeList;
        private ObservableCollection<AnnotationDatabase> _annotationList;

        /// <summary>
        /// Holds the name as typed after trimming; OnSubmit turns it into the full reference model
        /// file name by adding the array type and extension.
        /// </summary>
        private string _refModelFileName;

        private bool _removeEnable;
        private bool _addEnabled;

        private string _selectorLabelContent;

        /// <summary>
        /// The constructor subscribes to this instance's CollectionChanged so the record count text
        /// follows every add, remove and clear.
        /// </summary>
        private ObservableCollection<CelEntity> _celFileCollectionRef = new ObservableCollection<CelEntity>();

        private ICommand _OutputFolderCommand;
        private ICommand _AddCelFileCommand;
        private ICommand _RemoveCelFileCommand;
        private ICommand _AssayTypeSelectionChangedCommand;
        private ICommand _AnnotationSelectionChangedCommand;

        /// <summary>
        /// File names that are dropped from this list when the CEL entry with the same name is
        /// removed, and handed to ModuleInfo.CheckCellWithArr on submit.
        /// </summary>
        public List<string> _checkCellWithArr = new List<string>();

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: the view gets this object as DataContext, commands are created, the
        /// analysis data is resolved before any annotation lookup can need it, Add and Remove start
        /// disabled and the fixed assay types are built. Because the CEL list is still empty at
        /// that point, the final CanEnableSubmit call reports that submitting is not allowed.
        /// </summary>
        public ReferenceModelGenerationViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            // Create UI view.
           _view = new ReferenceModelGenerationView();
			_view.DataContext = this;

			InitializeCommands();
            InitializeDataContent();
            InitializeControlStatus();

            // Initializing Combo Box Items
            InitializeAssayTypes();

            _celFileCollectionRef.CollectionChanged += _celFileCollectionRef_CollectionChanged;
            CanEnableSubmit();
        }

        /// <summary>
        /// Submitting is allowed only when an analysis type is set, the annotation has a non-blank
        /// Value, at least one CEL file is listed, the reference model name is non-blank and the
        /// assay type has a non-empty Value; otherwise false is reported, in both cases with an
        /// empty message.
        /// </summary>
        private void CanEnableSubmit()
        {
            bool canSubmit = true;
            if (this.CurrentAnalysisType == null ||
                _currentAnnotationDatabase == null || String.IsNullOrWhiteSpace(_currentAnnotationDatabase.Value)||
                CelCount < 1 ||
                RefModelFileName == null || String.IsNullOrWhiteSpace(RefModelFileName) ||
                _currentAssayType == null || String.IsNullOrEmpty(_currentAssayType.Value)) 
            {
                canSubmit = false;
            }
            SetCanSubmit(canSubmit, string.Empty);
        }
        /// <summary>
        /// Rebuilds the record count text from the TotalRecords format and the current count, so
        /// adding three files to an empty list shows the text formatted with 3.
        /// </summary>
        void _celFileCollectionRef_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_celFileCollectionRef != null)
            {
                SelectFilesRecords = string.Format(AffxResource.TotalRecords, _celFileCollectionRef.Count);
            }
        }

        /// <summary>
        /// Builds the three assay choices only on the first call, so later calls keep the existing
        /// collection that the combo box is bound to; each entry uses the same resource text for
        /// Name and Value.
        /// </summary>
        private void InitializeAssayTypes()
        {
            if (_assayTypeList == null)
            {
                _assayTypeList = new ObservableCollection<AssayType>();
                _assayTypeList.Clear();
                _assayTypeList.Add(new AssayType { Name = Resources.AssayTypeManual, Value = Resources.AssayTypeManual });
                _assayTypeList.Add(new AssayType { Name = Resources.AssayTypeAuto, Value = Resources.AssayTypeAuto });
                _assayTypeList.Add(new AssayType { Name = Resources.AssayTypeAutoManual, Value = Resources.AssayTypeAutoManual });
            }
        }

        #endregion
        #endregion

        #region Prism Commands

        /// <summary>
        /// Returns the one view instance created in the constructor, whose DataContext is this
        /// object.
        /// </summary>
        public override object View { get { return _view; } }

        /// <summary>
        /// The setter raises PropertyChanged under the name "Name", the same name raised after
        /// annotation changes elsewhere, not under this property's own name.
        /// </summary>
        public AnnotationDatabase CurrentAnnotationDatabase
        {
            get
            {
				if(_currentAnnotationDatabase != null)
                return this._currentAnnotationDatabase;
				return null;
            }
            set
            {
                this._currentAnnotationDatabase = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Set to true after files are added or removed; a remove that leaves the count unchanged
        /// sets it back to false.
        /// </summary>
        public bool IsDirty { get; set; }

        public ObservableCollection<AssayType> AssayTypeList
        {
            get
            {
                return this._assayTypeList;
            }
            set
            {
                this._assayTypeList = value;
                OnPropertyChanged("AssayTypeList");
            }
        }

        public ObservableCollection<AnnotationDatabase> AnnotationList
        {
            get
            {
                return this._annotationList;
            }
            set
            {
                this._annotationList = value;
                OnPropertyChanged("AnnotationList");
            }
        }

        /// <summary>
        /// The getter reads the live collection count, and the setter ignores the value given and
        /// only raises a change notification, so assignments such as CelCount = 0 serve to refresh
        /// bindings.
        /// </summary>
        public int CelCount
        {
            get
            {
                return this._celFileCollectionRef.Count;
            }
            set
            {
                OnPropertyChanged("CelCount");
            }
        }

        /// <summary>
        /// Copied from the analysis type's ArrayType and cleared when no analysis type is set;
        /// while it is empty the add command shows a warning and opens no file dialog.
        /// </summary>
        public string ArrayTypeFilter
        {
            protected get;
            set;
        }

        public ObservableCollection<CelEntity> CelFileCollectionRef { get { return _celFileCollectionRef; } set { _celFileCollectionRef = value; OnPropertyChanged("CelFileCollectionRef"); } }

        /// <summary>
        /// The incoming value is compared with the stored trimmed text, so assigning "run " while
        /// "run" is stored still counts as a change: "run" is stored again, the notification fires
        /// and submission is rechecked.
        /// </summary>
        public string RefModelFileName
        {
            get { return _refModelFileName; }
            set
            {
                if (value != _refModelFileName)
                {
                    _refModelFileName = value;
                    _refModelFileName = _refModelFileName.Trim();
                    OnPropertyChanged("RefModelFileName");
                    CanEnableSubmit();
                }
            }
        }

        /// <summary>
        /// Raises a notification only when the value actually changes; the same holds for
        /// AddEnabled below.
        /// </summary>
        public bool RemoveEnable { get { return _removeEnable; } set { if (value != _removeEnable) { _removeEnable = value; OnPropertyChanged("RemoveEnable"); } } }

        public bool AddEnabled { get { return _addEnabled; } set { if (value != _addEnabled) { _addEnabled = value; OnPropertyChanged("AddEnabled"); } } }

        public string SelectorLabelContent { get { return _selectorLabelContent; } set { _selectorLabelContent = value; OnPropertyChanged("SelectorLabelContent"); } }

        /// <summary>
        /// Starts with the record count text for zero files, matching the empty CEL list.
        /// </summary>
        private string _selectFilesRecords = string.Format(AffxResource.TotalRecords, 0);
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
        /// A non-null analysis type refreshes the recommendation label, file filter and annotation
        /// list, clears the assay choice and selects the first annotation; a null type clears the
        /// filter, both selections, the CEL list and the file name. Any exception is logged and
        /// shown in a message box instead of propagating.
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            try{
            if (this.CurrentAnalysisType != null)
            {
                SetSelectorLabelContent(this.CurrentAnalysisType.DbName);
                ArrayTypeFilter = CurrentAnalysisType.ArrayType;
                PopulateComboAnnotationFile(this.CurrentAnalysisType);
                // GetDefaultView hands back the shared default view of the collection, so moving
                // its current item changes what the bound combo box shows.
                this.availableObservableAssayView = CollectionViewSource.GetDefaultView(this.AssayTypeList);
                availableObservableAssayView.MoveCurrentTo(null);

                this.availableObservableAnnotationView = CollectionViewSource.GetDefaultView(this.AnnotationList);
                availableObservableAnnotationView.MoveCurrentToFirst();

                CanEnableSubmit();
                }
            else
            {
                    ArrayTypeFilter = string.Empty;
                    availableObservableAssayView.MoveCurrentTo(null);

                    // Assigned directly, so no property notification is raised for this reset.
                    _currentAnnotationDatabase = null;
                    availableObservableAnnotationView.MoveCurrentTo(null);

                    // Clearing fires CollectionChanged, which resets the record count text to zero
                    // files.
                    _celFileCollectionRef.Clear();
                    CelCount = 0;
                    RemoveEnable = false;
                    // Going through the property setter also reruns CanEnableSubmit when the name
                    // was non-empty.
                    RefModelFileName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                string exceptionMes = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name,
                    ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(exceptionMes, Category.Exception, Severity.Error);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the pre-workflow job items of the analysis type's DbName and, when exactly one
        /// is found, reads its parameter file under LibraryPath to show minimum file, male and
        /// female counts in the label. Every other outcome, including an exception, leaves the
        /// no-recommendation text; exceptions are also logged and shown in an error dialog.
        /// </summary>
        private void SetSelectorLabelContent(string DbName)
        {
            try
            {
                var dataAccess = new DBWorkflowDataAccess();
                var transmiss = Container.Resolve<IAffxTransmiss>();
                NameValueCollection criteria = new NameValueCollection();
                criteria.Add(DBWorkflowResource.DBNVColumnName, DbName);
                dataAccess.Initialize(criteria);
                List<JobItem> items;
                SelectorLabelContent = string.Empty;
                // The count test runs only after GetPreWorkflowJobItems returns true, so items is
                // read only when filled; zero or several items give no recommendation.
                if (dataAccess.GetPreWorkflowJobItems(out items) && items.Count == 1)
                {
                    string check_cel_gender_param_file = Path.Combine(transmiss.LibraryPath, items[0].JobParams);
                    CytoCheckCELGender check_cel_gender_param = new CytoCheckCELGender();
                    if (check_cel_gender_param.ReadParamFile(check_cel_gender_param_file))
                    {
                        if (check_cel_gender_param.GetWfStepParmeters())
                        {
                            SelectorLabelContent = string.Format(Resources.SelectorLabel, check_cel_gender_param.m_minFiles, check_cel_gender_param.m_minMales, check_cel_gender_param.m_minFemales);
                        }
                    }
                }
                // The label was emptied above, so limits of an earlier analysis type are not kept.
                if (string.IsNullOrEmpty(SelectorLabelContent))
                {
                    SelectorLabelContent = Resources.SelectorLabelNoRecommended;
                }
            }
            catch (Exception ex)
            {
                SelectorLabelContent = Resources.SelectorLabelNoRecommended;
                string exceptionMes = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name,
                   ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(exceptionMes, Category.Exception, Severity.Error);
                IMessageBoxService msgDlg = Container.Resolve<IMessageBoxService>().New();
                msgDlg.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Lets the exception handler in OnSubmit call ExecuteCallBack through the dispatcher.
        /// </summary>
        private delegate void InvokeDelegate(string callBackStatus);

        /// <summary>
        /// Overide onSubmit function from WorkflowViewModel
        /// </summary>
        /// <param name="workflowName"></param>
        /// <param name="analysisInfo"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            // The out message is set to null on every path, including failures; failure reasons
            // reach the user through dialogs, not through this parameter.
            message = null;

            try
            {
                IMessageBoxService msgDlg = Container.Resolve<IMessageBoxService>().New();
                AffxValidCharCheck check = new AffxValidCharCheck();

                // Initialize a new operation
                HasChanged = true;

                // The annotation file must exist on disk; each early return below also sets
                // HasChanged back to false before returning false.
                if (!File.Exists(_currentAnnotationDatabase.Value))
                {
                    msgDlg.ShowWarning(string.Format(Resources.LackingAnnotation, Path.GetFileName(_currentAnnotationDatabase.Value)));
                    HasChanged = false;
                    return false;
                }
                // An empty list is logged and reported as an error, and submission stops.
                if (_celFileCollectionRef == null || _celFileCollectionRef.Count < 1)
                {
                    string exceptionMes = string.Format(AffxResource.LogFormat2, MethodBase.GetCurrentMethod().Name,
                        Resources.MessageNoCelFile);
                    Logger.Write(exceptionMes, Category.Exception, Severity.Error);
                    msgDlg.ShowError(string.Format(Resources.CelFileEmptyErr));
                    HasChanged = false;
                    return false;
                }

                // Only the file name part of each path is checked, entries without a path are
                // skipped, and all offending full paths are gathered so one dialog lists them
                // together with the rules for valid characters.
                List<String> lstCelFilesWithInvalidChars = new List<string>();
                string celFileName = string.Empty;
                foreach (CelEntity cel in this._celFileCollectionRef)
                {
                    if (cel.FullPath != null)
                    {
                        celFileName = Path.GetFileName(cel.FullPath);
                        if (!check.CheckValidCharactersForAPT1(celFileName))
                        {
                            lstCelFilesWithInvalidChars.Add(cel.FullPath);
                        }
                    }
                }
                if (lstCelFilesWithInvalidChars.Count > 0)
                {
                    msgDlg.ShowError(string.Format(Resources.CELFilesHaveInvalidChars + "\n\n{0}\n{1}", string.Join("\n\n", lstCelFilesWithInvalidChars), check.InvalidCharactersAPTMsg));
                    HasChanged = false;
                    return false;
                }

                // The trimmed name must pass the valid and wide character check; on failure the
                // reason is logged and shown as a warning, and nothing is submitted.
                _refModelFileName = _refModelFileName.Trim();
                string name = _refModelFileName ?? string.Empty;
                if (!check.CheckValidAndWideCharacters(name))
                {
                    string chkValidCharMsg = string.Format(AffxResource.LogFormat2, MethodBase.GetCurrentMethod().Name,
                        check.InvalidCharactersMsg);
                    Logger.Write(chkValidCharMsg, Category.Exception, Severity.Error);
                    msgDlg.ShowWarning("The following problem has been detected with the name entered for the reference model file:" + "\n\n" + check.InvalidCharactersMsg);
                    HasChanged = false;
                    return false;
                }

                // The full name stays empty when no name was typed. The suffix joins the array
                // type and the reference model extension, so array type "T" with extension ".ref"
                // gives "T.ref".
                string refModelFullName = string.Empty;
                string fileSuffix = string.Format("{0}{1}", this.CurrentAnalysisType.ArrayType, AffxResource.RefModelExt);
                if (!string.IsNullOrEmpty(_refModelFileName))
                {
                    // if user enter the array type in the edit box, we need to trim it
                    if (_refModelFileName.ToLower().EndsWith(CurrentAnalysisType.ArrayType.ToLower()))
                    {
                        // The typed name already ends with the array type (case-insensitive), so
                        // that ending and a dot before it are removed before a dot and the suffix
                        // are added. For example, with array type "T" and extension ".ref",
                        // "runT", "run.T" and "run.t" all become "run.T.ref".
                        refModelFullName = string.Format("{0}.{1}", _refModelFileName.Substring(0, _refModelFileName.Length - CurrentAnalysisType.ArrayType.Length).TrimEnd('.'), fileSuffix);
                    }
                    else if (!_refModelFileName.EndsWith(fileSuffix))
                    {
                        // A name that does not end with the suffix gets a dot and the suffix
                        // appended, so "run" becomes "run.T.ref" with the example values above.
                        refModelFullName = string.Format("{0}.{1}", _refModelFileName, fileSuffix);
                    }
                    else if (_refModelFileName.EndsWith(AffxResource.RefModelExt))
                    {
                        // Reached only when the name already ends with the full suffix. The
                        // whole suffix is removed before it is appended again, so it is not
                        // doubled.
                        refModelFullName = string.Format("{0}{1}", _refModelFileName.Replace(fileSuffix, ""), fileSuffix);
                    }
                    else
                    {
                        refModelFullName = string.Format("{0}.{1}{2}", _refModelFileName, this.CurrentAnalysisType.ArrayType, AffxResource.RefModelExt);
                    }
                }

                // LibraryPath is the folder where an existing reference model of the same name is
                // looked for, and it is also passed to the workflow parameters.
                var transmiss = Container.Resolve<IAffxTransmiss>();

                // When a file with the derived name already exists the user is asked; answering No
                // cancels, and any other answer lets submission go on with that name.
                if (File.Exists(Path.Combine(transmiss.LibraryPath, refModelFullName)))
                {
                    msgDlg.ShowYesNo(string.Format(Resources.MessageRefModelFileExist, refModelFullName), CustomDialogIcons.Question);
                    if (msgDlg.DialogState == DialogState.No)
                    {
                        HasChanged = false;
                        return false;
                    }
                }

                // Builds one input row per CEL entry that has a path. For each data-source column
                // whose accepted extensions include the file's extension (case-insensitive), the
                // cell holds the path without that extension, so "D:\in\s1.CEL" with ".cel"
                // accepted gives "D:\in\s1"; columns with no match stay unset in that row.
                DBWorkflowDataAccess dataAccess = new DBWorkflowDataAccess();
                List<InputColumn> columns = dataAccess.GetDataSourceColumns(this.CurrentAnalysisType.DbName);
                InputTable inputCelTable = new InputTable(columns);
                List<InputRow> dataRows = new List<InputRow>(_celFileCollectionRef.Count);
                InputRow newRow;
                foreach (CelEntity cel in _celFileCollectionRef)
                {
                    if (cel.FullPath != null)
                    {
                        newRow = new InputRow();
                        foreach (InputColumn column in columns)
                        {
                            string extension = Path.GetExtension(cel.FullPath);
                            foreach (string acceptableExtension in column.Extensions)
                            {
                                if (acceptableExtension.Equals(extension, StringComparison.OrdinalIgnoreCase))
                                {
                                    newRow[column] = cel.FullPath.Substring(0, cel.FullPath.Length - acceptableExtension.Length);
                                }
                            }
                        }
                        dataRows.Add(newRow);
                     }
                  }
             
                
                // The table takes the rows as an array, in the same order as the CEL list.
                inputCelTable.Rows = dataRows.ToArray();

                // Gathers the analysis type, the library path, the configuration and user setting
                // files from the transmiss service, the annotation file and the input table; the
                // assay type, the derived file name and the user settings path are set through the
                // initializer.
                CytoInputParameters workflowInputParameters = new CytoInputParameters(
                    this.CurrentAnalysisType.ArrayType,
                    this.CurrentAnalysisType.Value,
                    workflowName,
                    transmiss.LibraryPath,
                    this.CurrentAnalysisType.DbName,
                    transmiss.AWConfigurationFullName,
                    transmiss.SystemConfigurationFullName,
                    transmiss.AWUserSettingFullName,
                    _currentAnnotationDatabase.Value,
                    inputCelTable,
                    transmiss.LibraryPath,
                    "",
                    null)
                {
                    AssayType = _currentAssayType.Value,
                    RefModelFile = refModelFullName,
                    UserSettingsFile = transmiss.UserSettingsFilePath
                };
     

                // The analysis info carries these parameters into the analysis info collection
                // when it is appended below.
                analysisInfo.ModuleInfo.WorkflowInputParameters = workflowInputParameters;

                // The display name adds the current local time down to milliseconds to the
                // workflow name, so repeated submissions of one workflow get different labels.
                analysisInfo.ModuleInfo.WorkflowDisplayName = string.Format("{0} {1}", workflowName, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss fff"));

                analysisInfo.ModuleInfo.CelFileCount = string.Format(Resources.UISampleInfo, _celFileCollectionRef.Count);

                // Joins up to the first ten file names, each followed by CRLF, then removes the
                // trailing line break; with twelve files the tooltip holds ten names and then a
                // line with "...".
                string tempCelInfo = string.Empty;
                for (int index = 0; index < ((_celFileCollectionRef.Count > CelFileForTooltipCount) ? CelFileForTooltipCount : _celFileCollectionRef.Count); index++)
                {
                    CelEntity celFile = _celFileCollectionRef[index];
                    tempCelInfo = tempCelInfo + celFile.FileName + "\r\n";
                }
                tempCelInfo = tempCelInfo.TrimEnd(new char[] { '\n' });
                tempCelInfo = tempCelInfo.TrimEnd(new char[] { '\r' });
                if (_celFileCollectionRef.Count > CelFileForTooltipCount)
                {
                    tempCelInfo += "\r\n...";
                }
                analysisInfo.ModuleInfo.WorkflowToolTip = tempCelInfo;
                // The list goes to the module info as the same instance, not as a copy.
                analysisInfo.ModuleInfo.CheckCellWithArr = _checkCellWithArr;
                var analysisInfoCollections = Container.Resolve<IAnalysisInfoCollections>();
                // Only a successful append resets the form, refreshes the default user settings
                // and publishes the two events; if the append fails the method still returns true
                // and keeps the form as it was.
                if (analysisInfoCollections.AppendAnalysisInfo(analysisInfo))
                {
                    // Runs before the settings refresh, so the form is empty when the dashboard
                    // navigation event goes out.
                    ResetAnalysisContent();
                    GettingLatestUserSetting();                   

                    // Announces that user settings changed for the reference model generation
                    // module.
                    EventAggregator.GetEvent<UserSettingChangeEvent>().Publish(new
                    TransferEventArgs
                    {
                        ModuleName = "CytoRefModelGeneration",
                        SendContent = true
                    });

                    // Asks the analysis setup module to navigate to the workflow dashboard.
                    EventAggregator.GetEvent<ResponseEvent>().Publish(new
                     TransferEventArgs
                     {
                         ModuleName = "AnalysisSetupModule",
                         TransType = TransferType.ClickNavLink,
                         SendContent = "WorkflowDashboardModule"
                     });
                }

                // After a reset the count is zero, so Remove is disabled; after a failed append
                // the files remain and Remove stays enabled if any are listed.
                RemoveEnable = CelCount > 0;
                HasChanged = false;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack trace, shown as a warning on the UI
                // thread through the dispatcher, and turned into a false result with HasChanged
                // cleared.
                string exceptionMes = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name,
                        ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(exceptionMes, Category.Exception, Severity.Error);
                Application.Current.Dispatcher.Invoke(new InvokeDelegate(ExecuteCallBack), string.Format(Resources.SubmitEventHandler, ex.Message));
                HasChanged = false;
                return false;
            }
        }
        /// <summary>
        /// Reads the latest user setting from the XML file at UserSettingsFilePath and copies its
        /// array type, workflow script and analysis type into the shared analysis data defaults.
        /// The NA version is taken from that script under LibraryPath. With no service, no path or
        /// no setting found, the defaults are left unchanged; the using block disposes the reader
        /// either way.
        /// </summary>
        private void GettingLatestUserSetting()
        {
            var transmiss = Container.Resolve<IAffxTransmiss>();
            if (transmiss != null)
            {
                string userSettingPath = transmiss.UserSettingsFilePath;
                if (!String.IsNullOrEmpty(userSettingPath))
                {
                    String scriptPath = String.Empty;                        
                    using (IUserSettingIO userSettingIO = new UserSettingSupportXML())
                    {
                        userSettingIO.ConfigurationFile = userSettingPath;
                        UserSetting tmpUserSettings = userSettingIO.GetLatestUserSettingData();
                        if (tmpUserSettings != null)
                        {
                            _analysisData.DefaultArrayType = tmpUserSettings.ArrayType;
                            _analysisData.DefaultWorkflowScript = tmpUserSettings.WorkflowScript;
                            _analysisData.DefaultAnalysisType = tmpUserSettings.AnalysisType;
                            scriptPath = Path.Combine(transmiss.LibraryPath, tmpUserSettings.WorkflowScript);
                            _analysisData.DefaultNAVersion = UtilitiesHelper.GetNAVersion(scriptPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Target of the dispatcher call in OnSubmit; shows the formatted failure text as a
        /// warning.
        /// </summary>
        private void ExecuteCallBack(string callBackStatus)
        {
            IMessageBoxService msgDlg = Container.Resolve<IMessageBoxService>().New();
            msgDlg.ShowWarning(callBackStatus);
        }
        /// <summary>
        /// Clears both combo selections, empties the CEL list only when it holds entries, clears
        /// the name and rechecks submission, which then reports false because no files remain.
        /// </summary>
        private void ResetAnalysisContent()
        {
            availableObservableAssayView.MoveCurrentTo(null);
            availableObservableAnnotationView.MoveCurrentTo(null);

            if (_celFileCollectionRef.Count > 0)
            {
                _celFileCollectionRef.Clear();
                OnPropertyChanged("CelFileCollectionRef");
                CelCount = 0;
                RemoveEnable = false;
            }
            
            RefModelFileName = string.Empty;
            CanEnableSubmit();
        }

        #endregion

        #region Initialize commands and properties
        /// <summary>
        /// All four commands report that they can execute at any time; whether Add is usable is
        /// driven by the AddEnabled property instead.
        /// </summary>
        public void InitializeCommands()
        {
            _AddCelFileCommand = new DelegateCommand<object>(AddCelFileCommandFunction, CanAddCelFileCommandFunction);
            _RemoveCelFileCommand = new DelegateCommand<object>(RemoveCelFileCommandFunction, CanRemoveCelFileCommandFunction);
            _AssayTypeSelectionChangedCommand = new DelegateCommand<object>(AssayTypeSelectionChangedCommandFunction, CanAssayTypeSelectionChangedCommandFunction);
            _AnnotationSelectionChangedCommand = new DelegateCommand<object>(AnnotationSelectionChangedCommandFunction, CanAnnotationSelectionChangedCommandFunction);
        }

        /// <summary>
        /// Must run before any analysis type change, since PopulateComboAnnotationFile reads the
        /// annotation databases from this object.
        /// </summary>
        public void InitializeDataContent()
        {
            _analysisData = Container.Resolve<IAnalysisData>();
        }

        /// <summary>
        /// Add stays disabled until both an assay type and an annotation are chosen.
        /// </summary>
        public void InitializeControlStatus()
        {
            RemoveEnable = false;
            AddEnabled = false;
        }

        public ICommand AssayTypeSelectionChangedCommand { get { return _AssayTypeSelectionChangedCommand; } set { _AssayTypeSelectionChangedCommand = value; OnPropertyChanged("AssayTypeSelectionChangedCommand"); } }

        public ICommand AnnotationSelectionChangedCommand { get { return _AnnotationSelectionChangedCommand; } set { _AnnotationSelectionChangedCommand = value; OnPropertyChanged("AnnotationSelectionChangedCommand"); } }

        public ICommand OutputFolderCommand { get { return _OutputFolderCommand; } set { _OutputFolderCommand = value; OnPropertyChanged("OutputFolderCommand"); } }
        public ICommand AddCelFileCommand { get { return _AddCelFileCommand; } set { _AddCelFileCommand = value; OnPropertyChanged("AddCelFileCommand"); } }
        public ICommand RemoveCelFileCommand { get { return _RemoveCelFileCommand; } set { _RemoveCelFileCommand = value; OnPropertyChanged("RemoveCelFileCommand"); } }

        /// <summary>
        /// Requires an array type filter, then opens a multi-select dialog limited to CEL files of
        /// that array type, starting in the first configured input sample folder. The count, Remove
        /// state and submit state are refreshed afterwards even when the dialog is cancelled.
        /// </summary>
        private void AddCelFileCommandFunction(object sender)
        {
            IMessageBoxService msgDlg = Container.Resolve<IMessageBoxService>().New();
            if (string.IsNullOrEmpty(ArrayTypeFilter))
            {
                msgDlg.ShowWarning(Resources.MessageSelectArrayType);
                return;
            }
            

            string existingCels = string.Empty;
            string invalidCels = string.Empty;

            
             var openFileService = Container.Resolve<IAffxAnalysisOpenFileServiceAddSourceDialog>().New();
            // Bind dialog events
            openFileService.AddExtension(Resources.FilterForCel, AffxResource.CelFileExt);
            openFileService.PropertyHandlers.Add(new ArrPropertyHandler());
            openFileService.PropertyHandlers.Add(new CelPropertyHandler(false));
            openFileService.CustomFilters.Add(new ArrayTypeFilter(ArrayTypeFilter, AffxResource.CelFileExt) { FilterMode = CustomFilterMode.DisableHandleClosing });
            openFileService.Multiselect = true;
            openFileService.DefaultFilter = Resources.FilterForCel;
            openFileService.CurrentSelectedFilter = openFileService.DefaultFilter;
            openFileService.ArrayTypeFilter = ArrayTypeFilter;

            // Set interface for UltraOpenFileService.
            openFileService.ShowEnableOtherLocations = false;
            List<String> inputSamplePathList = new List<String>();
            inputSamplePathList.AddRange(SystemConfiguration.InputSamplePaths);
            openFileService.InitialDirectory = inputSamplePathList.FirstOrDefault();
            openFileService.ArrRequired = false;
            Nullable<bool> dialogResult = openFileService.ShowModalDialog(inputSamplePathList);
            // Files are taken only when the dialog returned true and at least one name was picked.
            if (openFileService.FileNames != null && openFileService.FileNames.Any() && dialogResult.Equals(true))
            {
                string[] newPickFiles = openFileService.FileNames;
                bool hasDuplicate = false;

                // Each picked file is compared by file name, ignoring case, with the live
                // collection, which already holds files added earlier in this loop; picking
                // "A.cel" from two folders keeps the first and reports the second as a duplicate.
                for (int i = 0; i < newPickFiles.Length; i++)
                {
                    string file = newPickFiles[i];
                    hasDuplicate = false;

                    if (_celFileCollectionRef != null)
                    {
                        for (int index = 0; index < _celFileCollectionRef.Count; index++)
                        {
                            CelEntity celFile = _celFileCollectionRef[index];
                            if (celFile.FileName.ToLower().Equals(Path.GetFileName(file).ToLower()))
                            {
                                hasDuplicate = true;
                                // Duplicates are gathered into one text so a single error dialog
                                // lists them all.
                                existingCels = string.Format("{0}\r\n   {1};", existingCels, Path.GetFileName(file));
                                break;
                            }
                        }
                    }

                    if (!hasDuplicate)
                    {
                        if (_celFileCollectionRef == null)
                        {
                            _celFileCollectionRef = new ObservableCollection<CelEntity>();
                        }
                        // The stored path is made absolute with GetFullPath, and the name parts
                        // are split out for display and for duplicate checks.
                        this._celFileCollectionRef.Add(new CelEntity
                        {
                            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(file),
                            FileName = Path.GetFileName(file),
                            Extension = Path.GetExtension(file),
                            FullPath = Path.GetFullPath(file),
                        });
                    }
                }

                
                // The error dialog appears only when duplicates were found; the read-failure part
                // is added in front when its text is non-empty.
                string exceptionMes = string.IsNullOrEmpty(invalidCels) ? string.Empty :
                     string.Format(Resources.FailedReadFileError, invalidCels);
                if (!string.IsNullOrEmpty(existingCels))
                {
                    if (!string.IsNullOrEmpty(exceptionMes))
                    {
                        exceptionMes += "\r\n\r\n";
                    }
                    exceptionMes += string.Format(Resources.DuplicateCELFilesErr, existingCels);
                    msgDlg.ShowError(exceptionMes);
                }

                IsDirty = true;
            }

            if (_celFileCollectionRef != null)
            {
                CelCount = _celFileCollectionRef.Count;
                RemoveEnable = CelCount > 0;
            }

            OnPropertyChanged("CelFileCollectionRef");
            CanEnableSubmit();
        }

        private bool CanAddCelFileCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// The selected rows are copied into a list first so the loop does not enumerate
        /// SelectedItems while removals change it. With nothing selected a warning is shown and no
        /// state changes.
        /// </summary>
        private void RemoveCelFileCommandFunction(object sender)
        {
            IList<CelEntity> selectItems = _view.listCELFiles.SelectedItems.Cast<CelEntity>().ToList();
            int countBefore = CelCount;
            if (selectItems.Count > 0)
            {
                foreach (CelEntity item in selectItems)
                {
                    _celFileCollectionRef.Remove(item);
                    // List.Remove drops only the first matching name, so a name listed twice keeps
                    // one entry.
                    if (_checkCellWithArr.Contains(item.FileName))
                    {
                        _checkCellWithArr.Remove(item.FileName);
                    }
                }
                IsDirty = true;

                OnPropertyChanged("CelFileCollectionRef");
            }
            else
            {
                IMessageBoxService msgDlg = Container.Resolve<IMessageBoxService>().New();
                msgDlg.ShowWarning(Resources.MessageNoChosen);
                return;
            }

            if (CelFileCollectionRef != null)
            {
                // If no selected item was actually in the collection, the count is unchanged and
                // IsDirty is set back to false.
                if (countBefore == CelFileCollectionRef.Count)
                {
                    IsDirty = false;
                }
                CelCount = CelFileCollectionRef.Count;
                RemoveEnable = CelCount > 0;
            }

            CanEnableSubmit();
        }

        private bool CanRemoveCelFileCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// The command parameter is the selected item; anything that is not an AssayType becomes
        /// null, which disables Add and blocks submission.
        /// </summary>
        private void AssayTypeSelectionChangedCommandFunction(object sender)
        {
            this._currentAssayType = sender as AssayType;
            AddEnabled = CurrentAnnotationDatabase != null && this._currentAssayType != null;
            CanEnableSubmit();
        }

        private bool CanAssayTypeSelectionChangedCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// Records the chosen annotation the same way; Remove is switched on when files are listed
        /// but is not switched off here.
        /// </summary>
        private void AnnotationSelectionChangedCommandFunction(object sender)
        {
            this._currentAnnotationDatabase = sender as AnnotationDatabase;
            AddEnabled = this.CurrentAnnotationDatabase != null && this._currentAssayType != null;
            if (this.CelFileCollectionRef.Count > 0)
            {
                this.RemoveEnable = true;
            }
            CanEnableSubmit();
            this.OnPropertyChanged("Name");
        }

        private bool CanAnnotationSelectionChangedCommandFunction(object sender)
        {
            return true;
        }

        /// <summary>
        /// Keeps annotations whose Category equals the array type ignoring case and whose NAVersion
        /// matches exactly, then selects the first match, or null when none match. After the first
        /// call the same collection is cleared and refilled, so bindings keep pointing at one
        /// instance.
        /// </summary>
        private void PopulateComboAnnotationFile(AnalysisType current)
        {
            if (current != null)
            {
                if (_annotationList == null)
                {
                    _annotationList = new ObservableCollection<AnnotationDatabase>();
                }
                else
                {
                    _annotationList.Clear();
                }
                foreach (AnnotationDatabase annotation in _analysisData.AnnotationDatabaseCollection())
                {
                    if (annotation.Category.ToLower() == current.ArrayType.ToLower() && annotation.NAVersion == current.NAVersion)
                    {
                        _annotationList.Add(annotation);
                    }
                }
                this.OnPropertyChanged("AnnotationList");
                _currentAnnotationDatabase = _annotationList.FirstOrDefault();
                CurrentAnnotationDatabase = _annotationList.FirstOrDefault();
                OnPropertyChanged("Name");
            }
        }
        #endregion

        #region keep pair

        /// <summary>
        /// A Select event carrying "KeepPair" sends the array type and a copy of the CEL list; a
        /// Response carrying a PairParameter with a List&lt;CelEntity&gt; and the same array type
        /// appends those entries and publishes a Keep event. Other events are ignored.
        /// </summary>
        protected override void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
            if(transArgs.TransType.Equals(TransferType.Select) && transArgs.SendContent.ToString().Equals("KeepPair"))
            {
                PairParameter pairParameter = new PairParameter();
                pairParameter.ArrayType = CurrentAnalysisType.ArrayType;
                pairParameter.Table = CelFileCollectionRef.ToList();
                EventAggregator.GetEvent<KeepPairListEvent>().Publish
                    (new TransferEventArgs { TransType = TransferType.Send, SendContent = pairParameter });
            }
            else if (transArgs.TransType.Equals(TransferType.Response))
            {
                var data = transArgs.SendContent as PairParameter;
                if (data != null)
                {
                    if (data.Table is List<CelEntity>)
                    {
                        var results = data.Table as List<CelEntity>;
                        // A response for a different array type is dropped without adding files or
                        // publishing the Keep event.
                        if (data.ArrayType.Equals(CurrentAnalysisType.ArrayType))
                        {
                            // The returned entries are appended as given, with no duplicate check,
                            // then the count, RemoveEnable and the submit state are recomputed.
                            foreach (var item in results)
                            {
                                CelFileCollectionRef.Add(item);
                            }
                            CelCount = CelFileCollectionRef.Count;
                            RemoveEnable = CelCount > 0;
                            CanEnableSubmit();
                            // Publishes the Keep event only after the count, Remove state and
                            // submit state have been updated.
                            EventAggregator.GetEvent<KeepPairListEvent>().Publish
                                  (new TransferEventArgs { TransType = TransferType.Keep });//Send keep pair list event
                        }
                    }
                }
            }
        }
        #endregion
    }
}
