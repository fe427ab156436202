// The host's part, and no more: a Unity container and an event aggregator, the host-side
// stand-ins of stubs/ registered, the system configuration set, and one window with the module's
// four screens, each with its analysis type and a Submit button that lists what was queued.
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
            application.Run(new Window { Title = "ChASAnalysis example", Content = screens, Width = 800, Height = 760 });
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
