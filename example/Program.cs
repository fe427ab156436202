// The host's part, and no more: a Unity container and an event aggregator, the host-side
// stand-ins of stubs/ registered, the system configuration set, and one window with the module's
// four screens, each with its analysis type and a Submit button that lists what was queued. The
// host's events reach the screens: an output folder button, a watcher on the library's reference
// models, and the keep pair of the sample list on a tab change.
// Usage: Example.exe [library folder, default example/library] [output folder, default a temporary one];
// the sample files are those of the folder "samples" beside the library folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using AffxUtils;
using IxmelorUtils;
using Microsoft.Practices.Prism.Events;
using Unity;
using Zensaro.AnalysisApplication.ChASAnalysis;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Zensaro.WorkflowFramework;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new Application();
            string library = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("example", "library"));
            string output = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "ChASAnalysisExample");
            Directory.CreateDirectory(output);
            SystemConfiguration.OutputResultsPath = output;
            SystemConfiguration.InputSamplePaths = new List<string> { Path.GetFullPath(Path.Combine(library, "..", "samples")) };

            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            var transmiss = new Transmiss
            {
                LibraryPath = library,
                UserSettingsFilePath = Path.Combine(library, "UserSettings.xml"),
                AWConfigurationFullName = string.Empty,
                SystemConfigurationFullName = string.Empty,
                AWUserSettingFullName = string.Empty
            };
            container.RegisterInstance<IAffxTransmiss>(transmiss);
            container.RegisterInstance<IIxmelorTransmiss>(transmiss);
            var messageBoxes = new MessageBoxService();
            container.RegisterInstance<IMessageBoxService>(messageBoxes);
            container.RegisterInstance<IValidatorMessageBoxService>(messageBoxes);
            var openFileDialogs = new OpenFileService();
            container.RegisterInstance<IAffxAnalysisOpenFileServiceAddSourceDialog>(openFileDialogs);
            container.RegisterInstance<IIxmelorAnalysisOpenFileServiceAddSourceDialog>(openFileDialogs);
            container.RegisterInstance<IAffxSaveFileDialogService>(new SaveFileService());
            container.RegisterInstance<IIxmelorAnalysisSelectLocationService>(new FolderPicker());
            container.RegisterInstance<IAnalysisData>(new LibraryAnalysisData(library));
            var queue = new AnalysisQueue();
            container.RegisterInstance<IAnalysisInfoCollections>(queue);

            var screens = new TabControl();
            screens.Items.Add(Screen("Reference model generation", container.Resolve<ReferenceModelGenerationViewModel>(), Path.Combine(library, "RefModelGeneration.xml"), queue));
            screens.Items.Add(Screen("Single sample", container.Resolve<SingleSampleViewModel>(), Path.Combine(library, "SingleSample.xml"), queue));
            screens.Items.Add(Screen("Single sample Dx", container.Resolve<SingleSampleDxViewModel>(), Path.Combine(library, "SingleSampleDx.xml"), queue));
            screens.Items.Add(Screen("Trio", container.Resolve<TrioViewModel>(), Path.Combine(library, "Trio.xml"), queue));
            var events = container.Resolve<IEventAggregator>();
            KeepPairOnTabChange(screens, events);

            // The host's system configuration: a new output folder reaches the screens, which check it.
            var outputFolder = new Button { Content = "Output folder…", Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Left };
            outputFolder.Click += (sender, e) =>
            {
                var picker = container.Resolve<IIxmelorAnalysisSelectLocationService>().New();
                picker.InitialDirectory = SystemConfiguration.OutputResultsPath;
                if (picker.ShowModalDialog(null) == true)
                {
                    SystemConfiguration.OutputResultsPath = picker.FileName;
                    var clear = new TransferEventArgs { SendContent = "Clear" };
                    events.GetEvent<SystemConfigurationChangeEvent>().Publish(clear);
                    events.GetEvent<ConfigurationCheckEvent>().Publish(clear);
                }
            };
            var content = new DockPanel();
            DockPanel.SetDock(outputFolder, Dock.Top);
            content.Children.Add(outputFolder);
            content.Children.Add(screens);
            var window = new Window { Title = "ChASAnalysis example", Content = content, Width = 800, Height = 790 };

            // The host's reference model refresh: a model added to or removed from the library.
            using (var watcher = new FileSystemWatcher(library, "*.REF_MODEL"))
            {
                FileSystemEventHandler refresh = (sender, e) => window.Dispatcher.BeginInvoke(new Action(() => events.GetEvent<RefModelFileRefreshEvent>().Publish(e.FullPath)));
                watcher.Created += refresh;
                watcher.Deleted += refresh;
                watcher.Renamed += (sender, e) => refresh(sender, e);
                watcher.EnableRaisingEvents = true;
                application.Run(window);
            }
        }

        /// <summary>
        /// The host's keep pair: on a tab change the screen left is asked for its sample list under
        /// its request name, and its reply is handed to the screen entered under its restore name.
        /// </summary>
        private static void KeepPairOnTabChange(TabControl screens, IEventAggregator events)
        {
            // Per tab, in order: the request, reply and restore names that its view model handles.
            TransferType?[][] names =
            {
                new TransferType?[] { TransferType.Select, TransferType.Send, TransferType.Response },
                new TransferType?[] { TransferType.Trans, TransferType.PairList, TransferType.Entirety },
                new TransferType?[] { TransferType.Message, TransferType.Response, TransferType.Request },
                new TransferType?[] { TransferType.AnalysisInfo, TransferType.WorkflowInputParameters, null }
            };
            var keepPair = events.GetEvent<KeepPairListEvent>();
            TransferType? awaited = null;
            object reply = null;
            keepPair.Subscribe(e => { if (e.TransType == awaited) reply = e.SendContent; });
            screens.SelectionChanged += (sender, e) =>
            {
                // SelectionChanged also bubbles up from the screens' combo boxes and lists.
                if (e.OriginalSource != screens || e.RemovedItems.Count == 0)
                {
                    return;
                }
                TransferType?[] left = names[screens.Items.IndexOf(e.RemovedItems[0])], entered = names[screens.SelectedIndex];
                awaited = left[1];
                keepPair.Publish(new TransferEventArgs { TransType = left[0].Value, SendContent = "KeepPair" });
                awaited = null;
                // A reply published under the entered screen's restore name has already reached it.
                if (entered[2] != null && entered[2] != left[1])
                {
                    keepPair.Publish(new TransferEventArgs { TransType = entered[2].Value, SendContent = reply });
                }
            };
        }

        /// <summary>A screen with the analysis type of its workflow file, and the host's Submit button.</summary>
        private static TabItem Screen(string name, WorkflowViewModel viewModel, string workflowFile, AnalysisQueue queue)
        {
            viewModel.CurrentAnalysisType = new AnalysisType
            {
                ArrayType = (string)XDocument.Load(workflowFile).Root.Attribute("ArrayType"),
                NAVersion = UtilitiesHelper.GetNAVersion(workflowFile),
                DbName = workflowFile,
                Value = name
            };
            var queued = new TextBox { IsReadOnly = true, Height = 150, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var submit = new Button { Content = "Submit", Margin = new Thickness(5), DataContext = viewModel };
            submit.SetBinding(UIElement.IsEnabledProperty, "CanSubmit");
            submit.Click += (sender, e) =>
            {
                var analysis = new AnalysisInfo();
                string message;
                viewModel.Submit(name, analysis, out message);
                queued.Text = queue.Analyses.Contains(analysis) ? Describe(analysis) : "Not queued. " + message;
            };
            var page = new DockPanel();
            DockPanel.SetDock(queued, Dock.Bottom);
            DockPanel.SetDock(submit, Dock.Bottom);
            page.Children.Add(queued);
            page.Children.Add(submit);
            page.Children.Add((UIElement)viewModel.View);
            return new TabItem { Header = name, Content = page };
        }

        /// <summary>The workflow input parameters and table rows that the queue received.</summary>
        private static string Describe(IAnalysisInfo analysis)
        {
            var parameters = (CytoInputParameters)analysis.ModuleInfo.WorkflowInputParameters;
            var text = new StringBuilder();
            foreach (PropertyInfo property in typeof(CytoInputParameters).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                text.AppendLine(property.Name + " = " + property.GetValue(parameters));
            }
            foreach (KeyValuePair<string, string> setting in parameters.Settings ?? new Dictionary<string, string>())
            {
                text.AppendLine(setting.Key + " = " + setting.Value);
            }
            foreach (InputRow row in parameters.Table.Rows)
            {
                text.AppendLine("Row: " + string.Join("; ", parameters.Table.Columns.Select(column => column.ColumnName + " = " + row[column])));
            }
            return text.ToString();
        }
    }
}
