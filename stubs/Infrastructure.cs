// Stand-in for the host's infrastructure library: the base of the setup screens, the events and
// data classes they exchange with the host, and the service interfaces the host implements.
// The host's own implementations of those interfaces stand in Host.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    /// <summary>
    /// Base of a setup screen. The host sets CurrentAnalysisType, reads CanSubmit and calls
    /// Submit; it publishes the events below to reach the screen's hooks.
    /// </summary>
    public abstract class WorkflowViewModel : INotifyPropertyChanged
    {
        private AnalysisType _currentAnalysisType;

        protected WorkflowViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            Container = container;
            EventAggregator = eventAggregator;
            eventAggregator.GetEvent<KeepPairListEvent>().Subscribe(OnKeepPairListEvent);
            eventAggregator.GetEvent<SystemConfigurationChangeEvent>().Subscribe(OnSystemConfigurationChanged);
            eventAggregator.GetEvent<ConfigurationCheckEvent>().Subscribe(OnConfigurationCheck);
            eventAggregator.GetEvent<RefModelFileRefreshEvent>().Subscribe(OnRefModelFileRefreshed);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract object View { get; }

        protected IUnityContainer Container { get; private set; }

        protected IEventAggregator EventAggregator { get; private set; }

        public AnalysisType CurrentAnalysisType
        {
            get { return _currentAnalysisType; }
            set
            {
                _currentAnalysisType = value;
                OnAnalysisTypeChanged();
            }
        }

        public bool HasChanged { get; set; }

        public bool CanSubmit { get; private set; }

        public bool Submit(string workflowName, IAnalysisInfo analysisInfo, out string message)
        {
            return OnSubmit(workflowName, analysisInfo, out message);
        }

        protected void SetCanSubmit(bool canSubmit, string message = "")
        {
            CanSubmit = canSubmit;
            OnPropertyChanged("CanSubmit");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected abstract bool OnSubmit(string workflowName, IAnalysisInfo analysisInfo, out string message);

        protected abstract void OnAnalysisTypeChanged();

        protected abstract void OnKeepPairListEvent(TransferEventArgs transArgs);

        protected virtual void OnRefModelFileRefreshed(string refModelFilePath)
        {
        }

        protected virtual void OnSystemConfigurationChanged(TransferEventArgs transArgs)
        {
        }

        protected virtual void OnConfigurationCheck(TransferEventArgs transArgs)
        {
        }
    }

    public enum CustomDialogIcons
    {
        Question,
        Information,
        Warning
    }

    public enum DialogState
    {
        Ok,
        Cancel,
        No,
        Canceled = Cancel
    }

    public static class UtilityHelper
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }

    public interface IMessageBoxService
    {
        DialogState DialogState { get; }

        IMessageBoxService New();

        void ShowError(string message);

        void ShowWarning(string message);

        void ShowYesNo(string message, CustomDialogIcons icon);

        void ShowOkCancel(string message, CustomDialogIcons icon);
    }

    public interface IValidatorMessageBoxService
    {
        Tuple<string, string> ColumnNames { set; }

        List<Tuple<string, string>> ColumnValues { get; set; }

        DialogState DialogState { get; }

        IValidatorMessageBoxService ValidatorNew();

        void ShowValidatorOkCancel(string message, CustomDialogIcons icon);
    }

    public enum TransferType
    {
        ClickNavLink,
        Select,
        Send,
        Response,
        Keep,
        Close,
        Trans,
        PairList,
        Entirety,
        PairAltereds,
        Verify,
        Message,
        Request,
        Clear,
        CommandTransfer,
        AnalysisInfo,
        WorkflowInputParameters
    }

    public class TransferEventArgs : EventArgs
    {
        public string ModuleName { get; set; }

        public TransferType TransType { get; set; }

        public object SendContent { get; set; }
    }

    public class ResponseEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    public class KeepPairListEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    public class UserSettingChangeEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>The host's notice that the system configuration changed.</summary>
    public class SystemConfigurationChangeEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>The host's request that the screens check their configuration.</summary>
    public class ConfigurationCheckEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>The host's notice that a reference model file was written; carries its path.</summary>
    public class RefModelFileRefreshEvent : CompositePresentationEvent<string>
    {
    }

    public class PairParameter
    {
        public string ArrayType { get; set; }

        public object Table { get; set; }

        public string OutputFolder { get; set; }

        public string AnalysisSuffix { get; set; }
    }

    /// <summary>What the host shows and runs for one queued analysis.</summary>
    public class ModuleInfo
    {
        public object WorkflowInputParameters { get; set; }

        public string WorkflowDisplayName { get; set; }

        public string CelFileCount { get; set; }

        public string WorkflowToolTip { get; set; }

        public List<string> CheckCellWithArr { get; set; }
    }

    public interface IAnalysisInfo
    {
        ModuleInfo ModuleInfo { get; }
    }

    public interface IAnalysisInfoCollections
    {
        bool AppendAnalysisInfo(IAnalysisInfo analysisInfo);
    }

    public interface IAnalysisData
    {
        string DefaultArrayType { get; set; }

        string DefaultWorkflowScript { get; set; }

        string DefaultNAVersion { get; set; }

        string DefaultAnalysisType { get; set; }

        IEnumerable<AnnotationDatabase> AnnotationDatabaseCollection();

        IEnumerable<RefModelFile> RefModelFileCollection();

        ObservableCollection<RefModelFile> RefModelFileCollection(string arrayType, string naVersion);
    }

    public class AnalysisType
    {
        public string ArrayType { get; set; }

        /// <summary>The workflow database (file) of the analysis.</summary>
        public string DbName { get; set; }

        public string NAVersion { get; set; }

        public string Value { get; set; }
    }

    public class AnnotationDatabase
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Category { get; set; }

        public string NAVersion { get; set; }

        public string HGVersion { get; set; }
    }

    public class RefModelFile
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string ArrayType { get; set; }

        public string NAVersion { get; set; }
    }

    public class CelEntity
    {
        public string FileNameWithoutExtension { get; set; }

        public string FileName { get; set; }

        public string Extension { get; set; }

        public string FullPath { get; set; }

        public string ReferencedArrayFileFullPath { get; set; }
    }

    public class AssayType
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>Shows a file's properties in the host's file dialog; the stand-in dialog keeps it unused.</summary>
    public abstract class PropertyHandler
    {
    }

    public class ArrPropertyHandler : PropertyHandler
    {
    }

    public class CelPropertyHandler : PropertyHandler
    {
        public CelPropertyHandler(bool option)
        {
        }
    }

    public enum CustomFilterMode
    {
        DisableHandleClosing,
        AllowFileCaseInsensitive,
        Exclude,
        Custom
    }

    /// <summary>Filters the files in the host's file dialog; the stand-in dialog keeps it unused.</summary>
    public abstract class CustomFilter
    {
        public CustomFilterMode FilterMode { get; set; }
    }

    public class ArrayTypeFilter : CustomFilter
    {
        public ArrayTypeFilter(string arrayType, string extension)
        {
        }
    }
}
