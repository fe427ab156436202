/*
 * Backs a trio-analysis setup screen where the user picks a child results file, at least one
 * parent results file, an allele frequency text file and an output file path. Browse commands open
 * file dialogs and write the chosen paths into bindable properties, whose setters call
 * CanEnableSubmit to switch submission on or off. On submit, OnSubmit gathers validation errors
 * into the shared messages list and shows them. Checked are file existence, path characters,
 * header values read from each results file, parent genders and the allele file's array type.
 * Otherwise it builds an InputTable and workflow parameters, appends the analysis info to the
 * shared collection, resets the form and publishes a navigation event. Base-class hooks react to
 * analysis type and configuration changes by restoring the default output name and reloading the
 * saved allele frequency file.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Unity;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using AffxUtils;
using Zensaro.AnalysisApplication.Infrastructure;
using AppResources = Zensaro.AnalysisApplication.ChASAnalysis.Properties.Resources;
using Zensaro.WorkflowFramework;
using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;
using Utilities;
using System.Threading;
using System.Collections.Specialized;
using System.Reflection;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Class TrioViewModel.
    /// The ViewModel class for the trio analysis setup view.
    /// </summary>

    public class TrioViewModel : WorkflowViewModel
    {
        #region Private Members
        /// <summary>
        /// Created in the constructor with this view model as its DataContext; the worker thread in
        /// VerifyNewOutputFolder only touches it through the dispatcher.
        /// </summary>
        private readonly TrioView _view;
        private IAnalysisData _analysisData;
        /// <summary>
        /// Resolved in InitializeDataContent and read by SetHeader, by OnSubmit for the user
        /// settings path and by GettingLatestUserSetting for the library path.
        /// </summary>
        private IAffxTransmiss _transmiss;
        private readonly IAffxSaveFileDialogService _saveFileDialog;

        /// <summary>
        /// Shows the errors found by OnSubmit and the browse commands, and the overwrite prompt
        /// whose DialogState OnSubmit reads back.
        /// </summary>
        private IMessageBoxService _messageBox;
        /// <summary>
        /// Appended to the initial output folder by SetDefaultOutputFileName, and used as the save
        /// dialog's suggested name while no child file is chosen.
        /// </summary>
        private readonly string _defaultOutputFileName = "MendelianErrorCheckResults.txt";
        private bool _trioViewEnabled;

        private string _outputFile;

        private string _groupBox1Header;


        private string _childFile;

        private string _motherFile;

        private string _fatherFile;

        private string _alleleFreqFile;

        private bool _removeEnable;
        /// <summary>
        /// Shared error list: the validators append one entry per problem and return false, and
        /// callers show the text and then clear the list. Entries added by the OutputFile setter
        /// stay here until OnSubmit or a browse error clears them.
        /// </summary>
        private List<string> messages = new List<string>();
        /// <summary>
        /// Cached results file extension without its leading dot; GetResultFileName asks the
        /// database for it only while this is still empty.
        /// </summary>
        private string resultsFileExt = string.Empty;
        /// <summary>
        /// Folder of the last results file picked in GetResultFileName, offered again as a special
        /// folder in later browse dialogs.
        /// </summary>
        private string sourceFolderSelected = string.Empty;

        private ICommand _outputFileCommand;
        private ICommand _ChildFileCommand;
        private ICommand _MotherFileCommand;
        private ICommand _FatherFileCommand;
        private ICommand _ChildFileClearCommand;
        private ICommand _MotherFileClearCommand;
        private ICommand _FatherFileClearCommand;
        private ICommand _AlleleFreqFileCommand;

        #endregion // Private Members
        #region Constructor

        /// <summary>
        /// Header keys that GetCalvinData requires in every results file; a file lacking any one of
        /// them is rejected.
        /// </summary>
        internal const string NAVersionParamKey = "zensaro-algorithm-param-netaffx-build";
        internal const string GenderParamKey = "zensaro-chipsummary-Y-gender-call";
        internal const string AnnotationParamKey = "zensaro-algorithm-param-option-annotation-file";
        /// <summary>
        /// Appended to the annotation-mismatch messages built in VerifyResultsFileSelections.
        /// </summary>
        internal const string AnnotMismatchInstruction = "Please generate results files using this version of the software and try the analysis again.";
        internal const string SourceFileExtensionKey = "source_file_extension";
        /// <summary>
        /// Shared by ValidOutputPath and ValidEntryForAPT1; AlleleFreqFileIsValid makes its own
        /// local instance.
        /// </summary>
        AffxValidCharCheck validCharCheck = new AffxValidCharCheck();

        /// <summary>
        /// Initializes a new instance of the <see cref="TrioViewModel" /> class.
        /// </summary>
        /// <param name="container">The unity container.</param>
        /// <param name="eventAggregator">The composite presentation event aggregator instance.</param>
        public TrioViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base(container, eventAggregator)
        {
            // The view is built and bound before the Initialize calls, so the property change
            // notifications they raise already reach its bindings.
            _view = new TrioView();
            _view.DataContext = this;

            // InitializeDataContent resolves _transmiss and _analysisData, which SetHeader and the
            // submit path rely on. The OutputFile assignment made inside it only adds to messages
            // and shows nothing, so the dialog services below can be resolved after it.
            InitializeCommands();
            InitializeDataContent();
            InitializeControlStatus();

            // Each browse of the output file calls New on this service to get a fresh dialog
            // instance.
            _saveFileDialog = container.Resolve<IAffxSaveFileDialogService>();
            _messageBox = Container.Resolve<IMessageBoxService>().New();


            //Set the submit
            CanEnableSubmit();
        }

        #endregion // Constructors



        /// <summary>
        /// Gets the view associated with the view model
        /// </summary>
        /// <value>The view.</value>
        public override object View
        {
            // The view created in the constructor; the same instance is returned every time.
            get { return _view; }
        }

        /// <summary>
        /// Set to true by every browse and clear command handler and by a successful output file
        /// browse.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Copied from CurrentAnalysisType in OnAnalysisTypeChanged. GetResultFileName refuses to
        /// open its dialog while this is empty and passes it on as the dialog's array type filter.
        /// </summary>
        public string ArrayTypeFilter { protected get; set; }

        #region Public Properties

        /// <summary>
        /// Set to true on every analysis type change.
        /// </summary>
        public bool TrioViewEnabled
        {
            get { return _trioViewEnabled; }
            set
            {
                _trioViewEnabled = value;
                this.OnPropertyChanged("TrioViewEnabled");


            }
        }

        public string OutputFile
        {

            get
            {
                return _outputFile;
            }
            set
            {
                // Null, empty and unchanged values are ignored entirely. Otherwise the value is
                // stored and announced only when ValidOutputPath accepts it; a rejected value
                // leaves the old path and one entry in messages. Callers such as
                // SetDefaultOutputFileName write _outputFile first and then assign the same value
                // here, so that path skips both validation and notification, and they raise
                // OutputFile themselves where needed.
                if ((value != _outputFile) && (!string.IsNullOrEmpty(value)))
                {

                    if (ValidOutputPath(value))
                    {
                        _outputFile = value;
                        OnPropertyChanged("OutputFile");
                    }
                    // Runs whether or not the new path was accepted, so the submit state always
                    // reflects the current field values.
                    CanEnableSubmit();
                }

            }
        }

        public string GroupBox1Header
        {
            get
            {
                return _groupBox1Header;
            }
            set
            {
                _groupBox1Header = value;
                this.OnPropertyChanged("GroupBox1Header");
            }
        }


        /// <summary>
        /// Null and empty count as different values, so clearing a never-set path still raises the
        /// change and re-evaluates submission.
        /// </summary>
        public string ChildFile
        {
            get { return _childFile; }
            set
            {
                if (value != _childFile)
                {
                    _childFile = value;
                    base.OnPropertyChanged("ChildFile");
                    CanEnableSubmit();
                }
            }
        }

        public string MotherFile
        {
            get { return _motherFile; }
            set
            {
                if (value != _motherFile)
                {
                    _motherFile = value;
                    base.OnPropertyChanged("MotherFile");
                    CanEnableSubmit();
                }
            }
        }

        public string FatherFile
        {
            get { return _fatherFile; }
            set
            {
                if (value != _fatherFile)
                {
                    _fatherFile = value;
                    base.OnPropertyChanged("FatherFile");
                    CanEnableSubmit();
                }
            }
        }
        /// <summary>
        /// Changes re-run CanEnableSubmit because an allele frequency file is required for
        /// submission.
        /// </summary>
        public string AlleleFreqFile
        {
            get { return _alleleFreqFile; }
            set
            {
                if (value != _alleleFreqFile)
                {
                    _alleleFreqFile = value;
                    base.OnPropertyChanged("AlleleFreqFile");
                    CanEnableSubmit();
                }
            }
        }

        /// <summary>
        /// Only InitializeControlStatus sets this, to false.
        /// </summary>
        public bool RemoveEnable
        {
            get { return _removeEnable; }
            set
            {
                if (value != _removeEnable)
                {
                    _removeEnable = value;
                    base.OnPropertyChanged("RemoveEnable");

                }
            }
        }
        #endregion

        /// <summary>
        /// Stops at the first failing check, so each call adds at most one message; the callers
        /// that show messages[0] rely on this. For "C:\Out\Res\a.txt", the folder is "C:\Out\Res",
        /// characters are checked on that folder, access is checked on its parent "C:\Out", and the
        /// name "a.txt" is checked last.
        /// </summary>
        private bool ValidOutputPath(string fullPath)
        {
            string folder = Path.GetDirectoryName(fullPath);


            // The folder characters are checked before any access call is made on the path.
            if (!validCharCheck.CheckValidCharactersForPath(folder))
            {
                messages.Add(validCharCheck.InvalidCharactersMsg);
                return false;
            }
            // The access helper is given the parent of the output folder.
            if (!UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(Path.GetDirectoryName(folder)))
            {
                messages.Add(string.Format("The user logged into this computer does not have the required access rights to use {0} as the output path.  Please select a different folder.", folder));
                return false;
            }
            //If the output path is good, check the file name
            string fileName = Path.GetFileName(fullPath);
            // A path ending in a separator has an empty file name and is rejected here.
            if (string.IsNullOrEmpty(fileName))
            {
                messages.Add("Please select a name for the output file.");
                return false;
            }
            // The file name must also pass the stricter APT1 character check, separate from the
            // folder check above.
            if (!validCharCheck.CheckValidCharactersForAPT1(fileName))
            {
                messages.Add(validCharCheck.InvalidCharactersAPTMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Existence is checked before characters, so a missing file reports only the existence
        /// error.
        /// </summary>
        private bool ValidateCHPFileSelection(string name)
        {
            if (!SelectedFileExists(name))
                return false;

            return ValidEntryForAPT1(Path.GetFileName(name));

        }

        /// <summary>
        /// Adds the APT1 invalid-character message and returns false when the name fails the check.
        /// </summary>
        private bool ValidEntryForAPT1(string fileName)
        {
            if (!validCharCheck.CheckValidCharactersForAPT1(Path.GetFileName(fileName)))
            {
                messages.Add(String.Format(validCharCheck.InvalidCharactersAPTMsg));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The message embeds the full path so the user can tell which of the trio files is
        /// missing.
        /// </summary>
        private bool SelectedFileExists(string file)
        {
            if (!File.Exists(file))
            {
                messages.Add(string.Format("The file {0} does not exist.  Please select a different file", file));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The checks run in stages: unique paths, then existence and characters of every chosen
        /// file, then header values compared against the child's. Each stage returns false when it
        /// adds messages. It relies on messages being empty on entry, which OnSubmit ensures. Paths
        /// are compared by exact string equality.
        /// </summary>
        private bool VerifyResultsFileSelections()
        {
            if ((_childFile == _motherFile) || (_childFile == _fatherFile) || (_motherFile == _fatherFile))
            {
                messages.Add("Duplicate results files were selected.  Please select unique files.");
                return false;
            }
            // The return values are ignored because failures are detected through messages.Count
            // below, so problems with all chosen files are gathered and shown together.
            ValidateCHPFileSelection(_childFile);
            if (!string.IsNullOrEmpty(_motherFile))
                ValidateCHPFileSelection(_motherFile);
            if (!string.IsNullOrEmpty(_fatherFile))
                ValidateCHPFileSelection(_fatherFile);
            if (messages.Count > 0)
                return false;


            // fileNA, fileGender and fileAnnot are reused for the mother and then the father; the
            // child's values stay in separate variables as the reference.
            string fileNA = string.Empty, fileGender = string.Empty, childNA = string.Empty, childGender = string.Empty;
            string childAnnot = string.Empty, fileAnnot = string.Empty;
            // An unreadable child header ends verification at once, because the parent checks have
            // nothing to compare against.
            if (!GetCalvinData(_childFile, ref childNA, ref childGender, ref childAnnot))
                return false;

            if (!string.IsNullOrEmpty(_motherFile))
            {
                if (!GetCalvinData(MotherFile, ref fileNA, ref fileGender, ref fileAnnot))
                    return false;
                // A version mismatch takes precedence; annotation files are compared only when the
                // versions agree, so each parent gets at most one of these two messages. The
                // gender check below runs either way.
                if (fileNA != childNA)
                    messages.Add(string.Format("The files {0} and {1} were generated with different NetAffx Annotation versions and, hence, cannot be analyzed together", _childFile, _motherFile));
                else if (fileAnnot != childAnnot)
                    messages.Add(string.Format("The files {0} and {1} may have been generated with different annotation files and, hence, cannot be analyzed together. {2}", _childFile, _motherFile, AnnotMismatchInstruction));

                // The gender header value must be exactly "female"; the comparison is
                // case-sensitive.
                if (fileGender != "female")
                    messages.Add(string.Format("The gender of the file selected for the mother is not correct {0}", _motherFile));
            }
            if (!string.IsNullOrEmpty(_fatherFile))
            {
                if (!GetCalvinData(_fatherFile, ref fileNA, ref fileGender, ref fileAnnot))
                    return false;
                if (fileNA != childNA)
                    messages.Add(string.Format("The files {0} and {1} were generated with different NetAffx Annotation versions and, hence, cannot be analyzed together", _childFile, _fatherFile));
                else if (fileAnnot != childAnnot)
                    messages.Add(string.Format("The files {0} and {1} may have been generated with different annotation files and, hence, cannot be analyzed together. {2}", _childFile, _fatherFile, AnnotMismatchInstruction));

                // The father's gender header value must be exactly "male"; the comparison is
                // case-sensitive.
                if (fileGender != "male")
                    messages.Add(string.Format("The gender of the file selected for the father is not correct {0}", _fatherFile));
            }
            // True only when none of the mismatch or gender checks added a message.
            return (messages.Count == 0);
        }









        /// <summary>
        /// Runs on the worker thread started by OnConfigurationCheck. The cursor changes go through
        /// Dispatcher.Invoke because _view belongs to the UI thread.
        /// </summary>
        private void VerifyNewOutputFolder()
        {
            string outputFolder = SystemConfiguration.OutputResultsPath;

            Application.Current.Dispatcher.Invoke(() => _view.Cursor = Cursors.Wait);

            // A folder that does not exist is handled like one the user cannot access.
            if (!Directory.Exists(outputFolder))
            {
                Application.Current.Dispatcher.Invoke(() => outputFolder = string.Empty);
            }
            else
            {
                if (!UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(outputFolder))
                {
                    Application.Current.Dispatcher.Invoke(() => outputFolder = string.Empty);
                }
            }
            Application.Current.Dispatcher.Invoke(() => _view.Cursor = Cursors.Arrow);
        }

        /// <summary>
        /// Submission needs a child, an allele frequency file, an output path and at least one
        /// parent. For example, child, father, allele file and output give true, while child,
        /// allele file and output with neither parent give false. The result goes to SetCanSubmit
        /// with an empty message.
        /// </summary>
        private void CanEnableSubmit()
        {
            bool isEnableSubmit = false;
            if (!string.IsNullOrEmpty(_childFile) && !string.IsNullOrEmpty(_alleleFreqFile)
                && !string.IsNullOrEmpty(_outputFile))
            {
                if (!string.IsNullOrEmpty(_motherFile) || !string.IsNullOrEmpty(_fatherFile))
                {
                    isEnableSubmit = true;
                }
            }
            SetCanSubmit(isEnableSubmit, "");
        }

        /// <summary>
        /// A system configuration change moves the output file back to the default name in the
        /// initial output folder.
        /// </summary>
        protected override void OnSystemConfigurationChanged(TransferEventArgs transArgs)
        {
            SetDefaultOutputFileName();
        }

        /// <summary>
        /// Also called by OnSubmit after a successful append, to rebuild the form for the next
        /// analysis. Exceptions are logged here and never passed back to the caller.
        /// </summary>
        protected override void OnAnalysisTypeChanged()
        {
            try
            {
                TrioViewEnabled = true;

                if (CurrentAnalysisType != null)
                {
                    // ArrayTypeFilter is set before LoadUserSettings, and LoadUserSettings reads
                    // CurrentAnalysisType, which is known to be non-null in this branch.
                    ArrayTypeFilter = CurrentAnalysisType.ArrayType;
                    SetDefaultOutputFileName();
                    LoadUserSettings();
                }
                else
                {
                    // Without an analysis type, GetResultFileName refuses to browse until one is
                    // chosen, because this filter is empty.
                    ArrayTypeFilter = String.Empty; 
                    SetDefaultOutputFileName();
                } 
                CanEnableSubmit();

                // Raised without changing the child file, so the bindings on ChildFile refresh
                // after the type change.
                OnPropertyChanged("ChildFile");
            }
            catch (Exception ex)
            {
                // The log entry holds the method name, message, source and stack trace in
                // AffxResource.LogFormat.
                string msg = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(msg, Category.Exception, Severity.High);
            }
        }

        /// <summary>
        /// Looks up the saved settings for the current array type and workflow database file name.
        /// Only the allele frequency key is applied, and only when that file still exists, so a
        /// moved or deleted file leaves AlleleFreqFile as it was.
        /// </summary>
        private void LoadUserSettings()
        {
            UtilityHelper.Sleep(50);
            using (IUserSettingIO userParamXML = new UserSettingSupportXML())
            {
                IAffxTransmiss affxTransmiss = Container.Resolve<IAffxTransmiss>();
                userParamXML.ConfigurationFile = affxTransmiss.UserSettingsFilePath;
                UserSetting userSetting =
                    userParamXML.GetSettingsForArrayAndWorkflow(CurrentAnalysisType.ArrayType,
                                                                Path.GetFileName(CurrentAnalysisType.DbName));
                // No saved setting for this array and workflow pair leaves the current values
                // untouched.
                if (userSetting == null)
                    return;
                if (userSetting != null && userSetting.Settings != null)
                {
                    foreach (KeyValuePair<string, string> kvp in userSetting.Settings)
                    {
                        // Assigning through the property raises the change and re-runs
                        // CanEnableSubmit.
                        if (kvp.Key == AffxResource.UserSettingsAlleleFreqFileKey && File.Exists(kvp.Value))
                        {
                            AlleleFreqFile = kvp.Value;
                        }

                    }
                }

            }
        }



        /// <summary>
        /// Acts only when the content is "Clear". The folder check runs on a new thread that is
        /// started and never joined, so this handler returns at once.
        /// </summary>
        protected override void OnConfigurationCheck(TransferEventArgs transArgs)
        {
            if (transArgs.SendContent.ToString().Equals("Clear"))
            {
                //Add method call to launch the thread to check the permissions
                Thread verifyFolder = new Thread(VerifyNewOutputFolder) { Priority = ThreadPriority.Normal };
                verifyFolder.Start();
            }
        }

        /// <summary>
        /// Checks run in order: results files, allele file, output path, then the overwrite prompt.
        /// Each validation failure shows its error, clears messages, sets HasChanged to false and
        /// returns false. The out message stays empty on every path, because errors are shown here
        /// and not handed back to the caller.
        /// </summary>
        protected override bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            try
            {

                message = string.Empty;
                // Clears errors left by earlier OutputFile assignments, since
                // VerifyResultsFileSelections treats any entry as a failure.
                messages.Clear();

                //Verify the selections for the files
                if (!VerifyResultsFileSelections())
                {
                    // All gathered problems are shown together, one per line.
                    _messageBox.ShowError("The following issues were detected with the files selected for analysis: \n\r" + String.Join("\n", messages));
                    messages.Clear();
                    HasChanged = false;
                    return false;
                }
                //Check allele frequency file
                if (!AlleleFreqFileIsValid(_alleleFreqFile, out message))
                {
                    // The error is shown here, then the out message is reset so the caller
                    // receives nothing to show again.
                    _messageBox.ShowError(message);
                    message = string.Empty;
                    HasChanged = false;
                    return false;
                }






                //Check the output file
                if (!ValidOutputPath(OutputFile))
                {
                    // messages is empty after a successful verification and ValidOutputPath adds
                    // at most one entry, so messages[0] is that single error.
                    _messageBox.ShowError(messages[0]);
                    messages.Clear();
                    HasChanged = false;
                    return false;
                }
                //The file exists, prompt for the overwrite
                if (File.Exists(OutputFile))
                {
                    // Answering No returns false and leaves HasChanged and messages as they are.
                    _messageBox.ShowYesNo(string.Format("The output file {0} exists.  Do you want to overwrite it?\n\n", OutputFile), CustomDialogIcons.Question);
                    if (_messageBox.DialogState == DialogState.No)
                        return false;
                }









                //build the inputs
                InputTable table = AddSelectionsToTable();


                // The allele frequency path is stored under the same key that LoadUserSettings
                // looks for when the analysis type changes.
                IAffxTransmiss affxTransmiss = Container.Resolve<IAffxTransmiss>();
                Dictionary<string, string> settings = new Dictionary<string, string>();
                settings.Add(AffxResource.UserSettingsAlleleFreqFileKey, AlleleFreqFile);

                // Create template workflow parameters.
                CytoInputParameters inputParameters = new CytoInputParameters(
                    CurrentAnalysisType.ArrayType, CurrentAnalysisType.Value, workflowName,
                    affxTransmiss.LibraryPath,
                    CurrentAnalysisType.DbName,
                    affxTransmiss.AWConfigurationFullName,
                    affxTransmiss.SystemConfigurationFullName,
                    affxTransmiss.AWUserSettingFullName,
                    string.Empty,
                    table,
                    Path.GetDirectoryName(OutputFile),
                    string.Empty,
                    settings);

                //set the user setting
                inputParameters.UserSettingsFile = affxTransmiss.UserSettingsFilePath;


                // setup analysis info and save to analysis info collection
                analysisInfo.ModuleInfo.WorkflowInputParameters = inputParameters;

                // The display name is the workflow name plus a timestamp in month/day/year
                // hours:minutes:seconds milliseconds form, so repeated submissions of one workflow
                // get distinct names.
                analysisInfo.ModuleInfo.WorkflowDisplayName = string.Format("{0} {1}", workflowName, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss fff"));

                //create the analysis info display info... SAMPLE(1)
                int numFiles = 1;
                // Counts the child plus each non-empty parent and joins their paths with CRLF for
                // the tooltip. With a child and a mother, numFiles is 2 and the text is the two
                // paths on separate lines.
                string fileNames = string.Empty;
                fileNames += _childFile + "\r\n";

                if (!string.IsNullOrEmpty(_motherFile))
                {
                    numFiles++;
                    fileNames += _motherFile + "\r\n";
                }

                if (!string.IsNullOrEmpty(_fatherFile))
                {
                    numFiles++;
                    fileNames += _fatherFile + "\r\n";
                }
                // Removes only the final line break added by the loop above.
                fileNames = fileNames.TrimEnd('\n').TrimEnd('\r');

                // The sample count text is filled from the AppResources.UISampleInfo format with
                // numFiles.
                analysisInfo.ModuleInfo.CelFileCount = string.Format(AppResources.UISampleInfo, numFiles);
                analysisInfo.ModuleInfo.WorkflowToolTip = fileNames;

                // One "false;" entry per input file, matching numFiles.
                var checkCellWithArr = new List<string>(numFiles);
                for (int i = 0; i < numFiles; i++)
                {
                    checkCellWithArr.Add("false;");
                }
                analysisInfo.ModuleInfo.CheckCellWithArr = checkCellWithArr;


                // AppendAnalysisInfo decides whether the analysis is accepted; a false result
                // returns false without showing a message.
                var analysisCollection = Container.Resolve<IAnalysisInfoCollections>();

                //Add to the analysis info
                if (analysisCollection.AppendAnalysisInfo(analysisInfo))
                {
                    // Analysis info append succeed. Then reset control content.
                    ResetAnalysisContent();
                    // Get user setting

                    GettingLatestUserSetting(_transmiss.UserSettingsFilePath);
                    // Runs after the reset and settings reload, so the allele frequency file saved
                    // for this array and workflow is restored in the emptied form.
                    OnAnalysisTypeChanged();
                    // The published event sends the application to the workflow dashboard once the
                    // analysis has been queued.
                    EventAggregator.GetEvent<ResponseEvent>().Publish(new TransferEventArgs
                    {
                        ModuleName = "AnalysisSetupModule",
                        TransType = TransferType.CommandTransfer,
                        SendContent = "WorkflowDashboardModule"
                    });
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Any exception, including one from building the table or parameters, ends here:
                // it is logged and a warning is shown on the UI thread through ExecuteCallBack.
                message = string.Empty;
                string msg = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name, e.Message, e.Source, e.StackTrace);
                Logger.Write(msg, Category.Exception, Severity.High);
                Application.Current.Dispatcher.Invoke(new InvokeDelegate(ExecuteCallBack),
                                new object[] { string.Format(AppResources.SubmitEventHandler, e.Message) });
                HasChanged = false;
                return false;
            }
        }

        /// <summary>
        /// Builds a single-row table from the database columns of the current workflow. Infile
        /// columns are matched to the trio by the substrings "Child", "Mother" and "Father" in
        /// their names, and Outfile columns get the output path. Each value is the path with as
        /// many trailing characters removed as the column's first extension has.
        /// </summary>
        private InputTable AddSelectionsToTable()
        {
            DBWorkflowDataAccess dataAccess = new DBWorkflowDataAccess();
            var columns = dataAccess.GetDataSourceColumns(CurrentAnalysisType.DbName);
            InputTable table = new InputTable(columns);

            List<InputRow> rows = new List<InputRow>(1);
            InputRow row = new InputRow();

            //set the inputs
            foreach (InputColumn col in columns.Where(c => c.ColumnType == ColumnType.Infile))
            {
                // "Child" is tested first. A parent column stays unset when that parent was not
                // chosen.
                if (col.ColumnName.Contains("Child"))
                {
                    // The extension is cut off by length alone. For "C:\data\kid.cychp" with first
                    // extension ".cychp", 6 characters are removed, giving "C:\data\kid". An
                    // extension longer than the path throws, and OnSubmit's catch handles that.
                    row[col] = _childFile.Substring(0, _childFile.Length - col.Extensions[0].Length);
                }
                else if ((col.ColumnName.Contains("Mother")) && (!string.IsNullOrEmpty(MotherFile)))
                {
                    row[col] = _motherFile.Substring(0, _motherFile.Length - col.Extensions[0].Length);
                }
                else if ((col.ColumnName.Contains("Father")) && (!string.IsNullOrEmpty(FatherFile)))
                {
                    row[col] = _fatherFile.Substring(0, _fatherFile.Length - col.Extensions[0].Length);
                }
            }

            foreach (InputColumn col in columns.Where(c => c.ColumnType == ColumnType.Outfile))
            {
                // For "C:\out\trio.txt" and extension ".txt", the value is "C:\out\trio".
                row[col] = OutputFile.Substring(0, OutputFile.Length - col.Extensions[0].Length);
            }
            //add the row
            rows.Add(row);
            table.Rows = rows.ToArray();
            return table;
        }

        /// <summary>
        /// Reads every header parameter of the file and requires the version, gender and annotation
        /// keys. A missing key adds a read-problem message and returns false. Because TryGetValue
        /// sets its out argument to null on a miss, the caller's ref variable is overwritten even
        /// on failure. Exceptions are logged and reported as a file that cannot be included.
        /// </summary>
        private bool GetCalvinData(string file, ref string NAVersion, ref string gender, ref string annotationFile)
        {
            Dictionary<string, string> header;
            try
            {
                header = CalvinFileReader.GetAllHeaderParameters(file);
                if (!header.TryGetValue(NAVersionParamKey, out NAVersion))
                {
                    messages.Add(string.Format("Problems were detected with reading the file {0}", file));
                    return false;
                }
                if (!header.TryGetValue(GenderParamKey, out gender))
                {
                    messages.Add(string.Format("Problems were detected with reading the file {0}", file));
                    return false;
                }
                if (!header.TryGetValue(AnnotationParamKey, out annotationFile))
                {
                    messages.Add(string.Format("Problems were detected with reading the file {0}", file));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                string msg = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
                Logger.Write(msg, Category.Exception, Severity.High);
                messages.Add(string.Format("A problem was detected with reading the file {0}.  This file cannot be incldued in the analysis", file));
                return false;
            }
        }

        /// <summary>
        /// Copies the most recent saved setting into the shared _analysisData defaults. The version
        /// value comes from the workflow script path under the library path. A null setting leaves
        /// the defaults unchanged.
        /// </summary>
        private void GettingLatestUserSetting(string userSettingsFilePath)
        {
            using (IUserSettingIO userParamXML = new UserSettingSupportXML())
            {
                userParamXML.ConfigurationFile = userSettingsFilePath;
                UserSetting userSetting = userParamXML.GetLatestUserSettingData();
                if (userSetting != null)
                {
                    _analysisData.DefaultArrayType = userSetting.ArrayType;
                    _analysisData.DefaultWorkflowScript = userSetting.WorkflowScript;
                    // Add NA Version here.
                    _analysisData.DefaultNAVersion = UtilitiesHelper.GetNAVersion(
                        Path.Combine(_transmiss.LibraryPath, userSetting.WorkflowScript));
                    _analysisData.DefaultAnalysisType = userSetting.AnalysisType;
                }
            }
        }

        /// <summary>
        /// Matches ExecuteCallBack so it can be passed to Dispatcher.Invoke with a single string
        /// argument.
        /// </summary>
        private delegate void InvokeDelegate(string callBackStatus);

        /// <summary>
        /// A fresh message box instance is resolved on every call instead of reusing _messageBox.
        /// </summary>
        private void ExecuteCallBack(string callBackStatus)
        {
            IMessageBoxService messageBox = Container.Resolve<IMessageBoxService>().New();
            messageBox.ShowWarning(callBackStatus);
        }

        /// <summary>
        /// Clears the parents before the child; clearing the child also restores the default output
        /// name. The allele frequency file is left as it is, and OnAnalysisTypeChanged may replace
        /// it right afterwards.
        /// </summary>
        private void ResetAnalysisContent()
        {
            MotherFileClearCommandFunction(this);
            FatherFileClearCommandFunction(this);
            ChildFileClearCommandFunction(this);
            SetDefaultOutputFileName();
            OutputFile = _outputFile;
            CanEnableSubmit();
        }



        #region  Interaction Logic



        #region Public Members
        /// <summary>
        /// Initialize Commands
        /// </summary>
        public void InitializeCommands()
        {
            // Every can-execute delegate below returns true, so none of these commands is ever
            // disabled; the clear commands reuse their browse command's can-execute function.
            _outputFileCommand = new DelegateCommand<Object>(OutputFileCommandFunction, CanOutputFileCommandFunction);

            _ChildFileCommand = new DelegateCommand<Object>(ChildFileCommandFunction, CanChildFileCommandFunction);
            _MotherFileCommand = new DelegateCommand<Object>(MotherFileCommandFunction, CanMotherFileCommandFunction);
            _FatherFileCommand = new DelegateCommand<Object>(FatherFileCommandFunction, CanFatherFileCommandFunction);

            _ChildFileClearCommand = new DelegateCommand<Object>(ChildFileClearCommandFunction, CanChildFileCommandFunction);
            _MotherFileClearCommand = new DelegateCommand<Object>(MotherFileClearCommandFunction, CanMotherFileCommandFunction);
            _FatherFileClearCommand = new DelegateCommand<Object>(FatherFileClearCommandFunction, CanFatherFileCommandFunction);

            _AlleleFreqFileCommand =
                new DelegateCommand<Object>(AlleleFreqFileCommandFunction, CanAlleleFreqFileCommandFunction);

        }

        /// <summary>
        /// Initialize data content, such as data binding objects, models, etc.
        /// </summary>
        public void InitializeDataContent()
        {

            // SetDefaultOutputFileName needs neither resolved service, while SetHeader reads
            // _transmiss, so SetHeader has to run after the Resolve calls.
            SetDefaultOutputFileName();
            _transmiss = Container.Resolve<IAffxTransmiss>();
            _analysisData = Container.Resolve<IAnalysisData>();
            SetHeader();
        }

        /// <summary>
        /// Asks the workflow database for the input file extensions of the current analysis type.
        /// It keeps a value ending in "CHP" in any case, without its leading dot; ".cychp" becomes
        /// "cychp". When several values match, the last one wins. Returns whether an extension is
        /// now cached. CurrentAnalysisType must be set.
        /// </summary>
        private bool GetResultsFileExtension()
        {
            DBWorkflowDataAccess data = new DBWorkflowDataAccess();
           NameValueCollection nameValueCollection = new NameValueCollection();
            nameValueCollection.Add(DBWorkflowResource.DBNVColumnName, CurrentAnalysisType.DbName);
            data.Initialize(nameValueCollection);
            Dictionary<string, string> sampleExtensions = data.GetInputFileExtensions();
            if (sampleExtensions != null)
            {
                foreach (KeyValuePair<string, string> pair in sampleExtensions)
                {
                    if (pair.Value.ToUpper().EndsWith("CHP"))
                    {
                        if (pair.Value[0] == '.')
                            resultsFileExt = pair.Value.Substring(1);
                        else
                            resultsFileExt = pair.Value;
                    }
                }
            }
            return (!string.IsNullOrEmpty(resultsFileExt));
        }

        /// <summary>
        /// Initialize control status, such as enable or disable
        /// </summary>
        public void InitializeControlStatus()
        {
            // The only place RemoveEnable is assigned.
            RemoveEnable = false;
        }

        #endregion // Public Members

        #region Command related

        #region OutputFileCommand

        /// <summary>
        /// Gets/sets command to browse output file.
        /// </summary>
        public ICommand OutputFileCommand
        {
            get { return _outputFileCommand; }
            set
            {
                _outputFileCommand = value;
                OnPropertyChanged("OutputFileCommand");
            }
        }

        /// <summary>
        /// Browse output file set.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void OutputFileCommandFunction(Object sender)
        {
            // Each browse gets a new dialog instance from the injected service.
            IAffxSaveFileDialogService saveFileDialog = _saveFileDialog.New();
            saveFileDialog.AddExtension("Tab Delimited File(s)", new string[] { "txt" });
            saveFileDialog.DefaultFilter = "Tab Delimited File(s)";
            if (string.IsNullOrEmpty(ChildFile))
            {
                saveFileDialog.DefaultFileName = _defaultOutputFileName;
            }
            else
            {
                // With a child chosen, the suggested name is the child's file name without its
                // extension.
                saveFileDialog.DefaultFileName = Path.GetFileNameWithoutExtension(ChildFile);
            }
            saveFileDialog.AddExtension("All files (*.*)", new[] { "." });

            var outputFolderList = new List<string>();
            if (!string.IsNullOrEmpty(SystemConfiguration.OutputResultsPath))
            {
                outputFolderList.Add(SystemConfiguration.OutputResultsPath);
            }
            saveFileDialog.SpecialFolders = outputFolderList;

            saveFileDialog.ShowTypeColumn = true;
            saveFileDialog.Multiselect = false;

            saveFileDialog.OKButtonText = "Save";
            // Starts in the folder of the current output file when one is set, otherwise in
            // GetInitialOutputPath.
            saveFileDialog.InitialDirectory = !string.IsNullOrEmpty(this.OutputFile) ? Path.GetDirectoryName(_outputFile) : GetInitialOutputPath();
            saveFileDialog.CheckPathExists = true;

            bool? result = saveFileDialog.ShowModalDialog(outputFolderList);

            // A null dialog result is treated as a cancel.
            if (result ?? false)
            {
                // Validated here so the error can be shown; the OutputFile setter then validates
                // the same path a second time before storing it.
                if (ValidOutputPath(saveFileDialog.FileName))
                {
                    OutputFile = saveFileDialog.FileName;
                    IsDirty = true;
                }
                else
                {
                    // Only the first message is shown, and the list is cleared so later submits
                    // start clean.
                    _messageBox.ShowError(messages[0]);
                    messages.Clear();
                }
            }

        }

        /// <summary>
        /// Determines whether this instance [can output file command function] the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can output file command function] the specified
        ///   sender; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOutputFileCommandFunction(Object sender)
        {
            // Always true, so the output file browse command is never disabled.
            return true;
        }
        #endregion // OutputFileCommand
        #region ChildFileCommand

        /// <summary>
        /// Gets/sets command to browse Child file.
        /// </summary>
        public ICommand ChildFileCommand
        {
            get { return _ChildFileCommand; }
            set
            {
                _ChildFileCommand = value;
                OnPropertyChanged("ChildFileCommand");
            }
        }

        /// <summary>
        /// Gets/sets command to clear Child file.
        /// </summary>
        public ICommand ChildFileClearCommand
        {
            get { return _ChildFileClearCommand; }
            set
            {
                _ChildFileClearCommand = value;
                OnPropertyChanged("ChildFileClearCommand");
            }
        }

        /// <summary>
        /// Browse ChildFile file set.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void ChildFileCommandFunction(Object sender)
        {
            // A picked child file also renames the output after the child, keeping the current
            // output folder. A cancelled or rejected pick changes nothing but still marks the view
            // dirty.
            string file = string.Empty;

            if (GetResultFileName(ref file))
            {
                ChildFile = file;
                OnPropertyChanged("ChildFile");
                SetOutputFileNameWithChildFile(ChildFile);
                OnPropertyChanged("OutputFile");
            }
            CanEnableSubmit();
            IsDirty = true;
        }

        /// <summary>
        /// Clears the child file command function.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void ChildFileClearCommandFunction(Object sender)
        {
            // Clearing the child sends the output back to the default name, because the output is
            // only named after a child while one is chosen.
            ChildFile = string.Empty;
            _childFile = string.Empty;
            OnPropertyChanged("ChildFile");
            SetDefaultOutputFileName();
            OnPropertyChanged("OutputFile");
            CanEnableSubmit();
            IsDirty = true;
        }


        /// <summary>
        /// Keeps the folder of the current output and replaces the name with the child's base name
        /// plus ".txt". Output "C:\res\MendelianErrorCheckResults.txt" with child "D:\in\kid.cychp"
        /// becomes "C:\res\kid.txt". The field is written first, so the setter below sees no change
        /// and the new path is neither validated nor announced there.
        /// </summary>
        private void SetOutputFileNameWithChildFile(string childFile)
        {
            string folderPath = string.Empty;

            //if the output file exists, get the folder name of the output file
            if (!string.IsNullOrEmpty(this.OutputFile))
            {
                folderPath = Path.GetDirectoryName(_outputFile);
            }
            else
            {
                folderPath = GetInitialOutputPath();
            }
            _outputFile = Path.Combine(folderPath, Path.GetFileNameWithoutExtension(childFile)) + ".txt";
            OutputFile = _outputFile;


        }

        /// <summary>
        /// Sets the path to the initial folder, the separator and the default name, for example the
        /// desktop folder followed by MendelianErrorCheckResults.txt. The setter call below sees an
        /// unchanged value and does nothing.
        /// </summary>
        private void SetDefaultOutputFileName()
        {
            _outputFile = GetInitialOutputPath();
            _outputFile = _outputFile + Path.DirectorySeparatorChar + _defaultOutputFileName;
            OutputFile = _outputFile;
        }

        /// <summary>
        /// The header reads DXCHP when the lowercased system configuration full name contains "dx",
        /// otherwise CYCHP.
        /// </summary>
        private void SetHeader()
        {
            string file = string.Empty;

            if (_transmiss.SystemConfigurationFullName.ToLower().Contains("dx"))
            {
                file = "DXCHP";
            }
            else
            {

                file = "CYCHP";
            }
            _groupBox1Header = string.Format("Results Files ({0}) to analyze", file);
            GroupBox1Header = _groupBox1Header;

        }

        /// <summary>
        /// Falls back from the desktop folder to the configured output results path, then to "C:\"
        /// when both are empty.
        /// </summary>
        private string GetInitialOutputPath()
        {
            string outputFilename = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (string.IsNullOrEmpty(outputFilename))
            {
                if (!string.IsNullOrEmpty(SystemConfiguration.OutputResultsPath))
                {
                    outputFilename = SystemConfiguration.OutputResultsPath;

                }
                else
                {
                    outputFilename = "C:\\";
                }
            }
            return outputFilename;
        }

        #endregion // ChildFileCommand

        #region MotherFileCommand

        /// <summary>
        /// Gets/sets command to browse Mother file.
        /// </summary>
        public ICommand MotherFileCommand
        {
            get { return _MotherFileCommand; }
            set
            {
                _MotherFileCommand = value;
                OnPropertyChanged("MotherFileCommand");
            }
        }

        /// <summary>
        /// Gets/sets command to clear Mother file.
        /// </summary>
        public ICommand MotherFileClearCommand
        {
            get { return _MotherFileClearCommand; }
            set
            {
                _MotherFileClearCommand = value;
                OnPropertyChanged("MotherFileClearCommand");
            }
        }

        /// <summary>
        /// Browse MotherFile file set.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void MotherFileCommandFunction(Object sender)
        {
            // Unlike the child browse, a picked parent file does not touch the output file name.
            string file = string.Empty;

            if (GetResultFileName(ref file))
            {
                MotherFile = file;
                OnPropertyChanged("MotherFile");
            }
            CanEnableSubmit();
            IsDirty = true;
        }
        /// <summary>
        /// Clears the mother file command function.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void MotherFileClearCommandFunction(Object sender)
        {
            // The setter raises the change and re-runs CanEnableSubmit; the explicit calls below
            // raise and run them once more.
            MotherFile = string.Empty;
            OnPropertyChanged("MotherFile");
            CanEnableSubmit();
            IsDirty = true;
        }
        #endregion // MotherFileCommand

        #region FatherFileCommand

        /// <summary>
        /// Gets/sets command to browse Father file.
        /// </summary>
        public ICommand FatherFileCommand
        {
            get { return _FatherFileCommand; }
            set
            {
                _FatherFileCommand = value;
                OnPropertyChanged("FatherFileCommand");
            }
        }

        /// <summary>
        /// Gets/sets command to clear Father file.
        /// </summary>
        public ICommand FatherFileClearCommand
        {
            get { return _FatherFileClearCommand; }
            set
            {
                _FatherFileClearCommand = value;
                OnPropertyChanged("FatherFileClearCommand");
            }
        }

        /// <summary>
        /// Browse FatherFile file set.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void FatherFileCommandFunction(Object sender)
        {
            // Behaves like the mother browse, but stores the pick in FatherFile.
            string file = string.Empty;

            if (GetResultFileName(ref file))
            {
                FatherFile = file;
                OnPropertyChanged("FatherFile");
            }
            CanEnableSubmit();
            IsDirty = true;
        }
        /// <summary>
        /// Clears the father file command function.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void FatherFileClearCommandFunction(Object sender)
        {
            // Clears the father path; submission then needs a mother file.
            FatherFile = string.Empty;
            OnPropertyChanged("FatherFile");
            CanEnableSubmit();
            IsDirty = true;
        }
        #endregion // FatherFileCommand
        #region AlleleFreqFileCommand


        /// <summary>
        /// Gets/sets command to browse Allele Frequency file.
        /// </summary>
        public ICommand AlleleFreqFileCommand
        {
            get { return _AlleleFreqFileCommand; }
            set
            {
                _AlleleFreqFileCommand = value;
                OnPropertyChanged("AlleleFreqFileCommand");
            }
        }

        /// <summary>
        /// Browse Allele Frequency file set.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void AlleleFreqFileCommandFunction(Object sender)
        {
            // The path is cleared before the dialog opens, so a cancelled or rejected pick leaves
            // no allele file and submission disabled. filterFmt has no format placeholders, so
            // fileFilter is ".txt" as well.
            string filterFmt = ".txt";

            string error = null;

            AlleleFreqFile = string.Empty;
            IAffxAnalysisOpenFileServiceAddSourceDialog openFileService = Container.Resolve<IAffxAnalysisOpenFileServiceAddSourceDialog>().New();
            string fileFilter = string.Format(filterFmt, string.Empty);

            openFileService.AddExtension(fileFilter, new string[] { filterFmt });
            openFileService.Multiselect = false;
            openFileService.DefaultFilter = fileFilter;
            openFileService.CurrentSelectedFilter = filterFmt;
            openFileService.ArrayTypeFilter = null;
            openFileService.ShowEnableOtherLocations = false;

            // The dialog starts in the library path and lists it as a special folder when it is
            // not blank.
            string dir = Container.Resolve<IAffxTransmiss>().LibraryPath;

            openFileService.InitialDirectory = dir;

            List<string> specialFolder = new List<string>();
            if (!string.IsNullOrWhiteSpace(dir))
                specialFolder.Add(dir);

            bool? result = openFileService.ShowModalDialog(specialFolder);

            // Requires an OK result and a selected name before validating.
            if (result == true && openFileService.FileNames != null && openFileService.FileNames.Length > 0 && openFileService.FileName != null)
            {
                if (AlleleFreqFileIsValid(openFileService.FileName, out error))
                {
                    AlleleFreqFile = openFileService.FileName;
                }
                else
                {
                    _messageBox.ShowError(error);
                }
            }
        }

        /// <summary>
        /// Checks that the file exists and that the full path passes the APT1 character check, then
        /// scans the leading "#" header lines. The first "#key=value" line whose key ends in
        /// "array_name" in any case decides the outcome: its value must exactly equal the current
        /// array type. For lines "#%a=1" and "#%array_name=ABC" with type ABC, the result is true;
        /// "#%array_name=XYZ" gives the wrong-array-type error.
        /// </summary>
        private bool AlleleFreqFileIsValid(string fileName, out string errorMessage)
        {
            if (!File.Exists(fileName))
            {
                errorMessage = String.Format(AppResources.FileErrNotFound, fileName);
                return false;
            }

            //check for invalid apt1
            AffxValidCharCheck validCharCheck = new AffxValidCharCheck();
            // The full path is checked here, not just the file name.
            if (!validCharCheck.CheckValidCharactersForAPT1(fileName))
            {
                errorMessage = validCharCheck.InvalidCharactersAPTMsg;
                return false;
            }


            string s = String.Empty;
            StreamReader file = null;

            errorMessage = null;
            try
            {
                // Read with the system default encoding.
                using (file = new StreamReader(fileName, System.Text.Encoding.Default))
                {
                    // Header lines without exactly one "=" or without the array_name key are
                    // skipped.
                    while ((s = file.ReadLine()) != null)
                    {
                        string[] tokens;
                        if (s.StartsWith("#"))
                        {
                            tokens = s.Split('=');
                            if (tokens.Length == 2 && tokens[0].ToLower().EndsWith("array_name"))
                            {
                                // The comparison is exact, so a differing case or trailing
                                // whitespace in the header value counts as a different array type.
                                if (tokens[1] != CurrentAnalysisType.ArrayType)
                                {
                                    errorMessage = String.Format(
                                        AppResources.FileErrWrongArrayType,
                                        Path.GetFileName(fileName), tokens[1],
                                        CurrentAnalysisType.ArrayType);
                                    return false;
                                }
                                return true;
                            }
                        }
                        else
                        {
                            // A non-comment line reached before any array_name entry means the
                            // header lacks the array type.
                            errorMessage = String.Format(
                               AppResources.FileErrMissingArrayType, Path.GetFileName(fileName));
                            return false;
                        }
                    }
                }
                // Reached when the file has only comment lines and none of them names the array,
                // including an empty file.
                errorMessage = String.Format(AppResources.FileErrFailedOpen, Path.GetFileName(fileName));
                return false;
            }
            catch
            {
                // Any read exception is reported with the same failed-to-open message.
                errorMessage = String.Format(AppResources.FileErrFailedOpen, Path.GetFileName(fileName));
                return false;
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                    file = null; // make null and doesn't worry about when destructor is called
                }
            }
        }



        /// <summary>
        /// Determines whether this instance [can ChildFile file command function] the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can ChildFile file command function] the specified
        ///   sender; otherwise, <c>false</c>.
        /// </returns>
        private bool CanChildFileCommandFunction(Object sender)
        {
            // Always true; both child commands use it, so neither is ever disabled.
            return true;
        }

        /// <summary>
        /// Determines whether this instance [can Mother file command function] the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can Mother file command function] the specified
        ///   sender; otherwise, <c>false</c>.
        /// </returns>
        private bool CanMotherFileCommandFunction(Object sender)
        {
            // Always true; both mother commands use it.
            return true;
        }


        /// <summary>
        /// Determines whether this instance [can Father file command function] the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can Father file command function] the specified
        ///   sender; otherwise, <c>false</c>.
        /// </returns>
        private bool CanFatherFileCommandFunction(Object sender)
        {
            // Always true; both father commands use it.
            return true;
        }

        /// <summary>
        /// Determines whether this instance [can allele frequency file command function] the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can allele frequency file command function] the specified
        ///   sender; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAlleleFreqFileCommandFunction(Object sender)
        {
            // Always true, so the allele frequency browse is never disabled.
            return true;
        }



        /// <summary>
        /// Gets the results file name.
        /// </summary>
        /// <param name="file">The output result file.</param>
        /// <returns>True if a result is inputed.</returns>
        private bool GetResultFileName(ref string file)
        {
            // Needs a results file extension, fetched and cached on the first call, and a
            // non-empty ArrayTypeFilter; otherwise it shows a message and returns false. The
            // dialog shows only files with that extension, filtered by array type, and offers the
            // last source folder and the output results path. The ref argument is written only
            // when a pick is accepted.
            var messageBoxService = Container.Resolve<IMessageBoxService>().New();

            if (string.IsNullOrEmpty(resultsFileExt) && (!GetResultsFileExtension()))
            {
                messageBoxService.ShowError("Unable to determine the extension of the results files that can be used for this analysis.  Please call Zensaro Support for assistance.");
                return false;
            }

            if (string.IsNullOrEmpty(ArrayTypeFilter))
            {
                messageBoxService.ShowWarning(AppResources.MessageSelectArrayType);
                return false;
            }

            IAffxAnalysisOpenFileServiceAddSourceDialog openFileService = Container.Resolve<IAffxAnalysisOpenFileServiceAddSourceDialog>().New();
            openFileService.AddExtension("Results (" + resultsFileExt + ") file(s)", new string[] { resultsFileExt });
            openFileService.PropertyHandlers.Add(new ArrPropertyHandler());
            openFileService.PropertyHandlers.Add(new CelPropertyHandler(false));
            openFileService.CustomFilters.Add(new ArrayTypeFilter(ArrayTypeFilter, resultsFileExt) { FilterMode = CustomFilterMode.Custom });
            openFileService.Multiselect = false;
            openFileService.DefaultFilter = "Results (" + resultsFileExt + ") file(s)";
            openFileService.CurrentSelectedFilter = openFileService.DefaultFilter;
            openFileService.ArrayTypeFilter = ArrayTypeFilter;
            openFileService.ShowEnableOtherLocations = false;

            var outputFolderList = new List<string>();
            if (!string.IsNullOrEmpty(sourceFolderSelected))
            {
                outputFolderList.Add(sourceFolderSelected);
            }

            if (!string.IsNullOrEmpty(SystemConfiguration.OutputResultsPath))
            {
                outputFolderList.Add(SystemConfiguration.OutputResultsPath);
            }

            // Starts in the configured output results path when set, otherwise in
            // GetInitialOutputPath.
            openFileService.InitialDirectory = string.IsNullOrEmpty(SystemConfiguration.OutputResultsPath) ?
                GetInitialOutputPath() : SystemConfiguration.OutputResultsPath;

            openFileService.ArrRequired = false;
            bool? result = openFileService.ShowModalDialog(outputFolderList);

            // result.Equals(true) is false for a null result, so a dialog that returns null counts
            // as cancelled.
            if (openFileService.FileName != null && result.Equals(true))
            {
                //copy the file path
                sourceFolderSelected = Path.GetDirectoryName(openFileService.FileName);
                var valid = new AffxValidCharCheck();

                // Names with wide characters are rejected with a warning, and the ref argument
                // keeps its old value.
                if (!valid.CheckForWideCharacters(openFileService.FileNames[0]))
                {
                    var messageService = Container.Resolve<IMessageBoxService>().New();
                    messageService.ShowWarning(valid.InvalidCharactersMsg);
                    return false;
                }

                file = openFileService.FileName;

                return true;
            }
            return false;
        }



        #endregion // AlleleFreqFileCommand
        #endregion // Command related
        #endregion // Interaction Logic




        /// <summary>
        /// Answers a "KeepPair" request by publishing pair parameters with the configured output
        /// folder, the current array type, no suffix and no table. CurrentAnalysisType must be set
        /// when this event arrives.
        /// </summary>
        protected override void OnKeepPairListEvent(TransferEventArgs transArgs)
        {
            if (transArgs.TransType.Equals(TransferType.AnalysisInfo) && transArgs.SendContent.ToString().Equals("KeepPair"))
            {
                PairParameter parameter = new PairParameter();
                parameter.OutputFolder = SystemConfiguration.OutputResultsPath;
                parameter.ArrayType = CurrentAnalysisType.ArrayType;
                parameter.AnalysisSuffix = string.Empty;
                parameter.Table = null;

                EventAggregator.GetEvent<KeepPairListEvent>().Publish(
                    new TransferEventArgs
                    {
                        TransType = TransferType.WorkflowInputParameters,
                        SendContent = parameter
                    });
            }
        }

    }



}
