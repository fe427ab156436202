using System.Windows;
using System.Windows.Controls;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Interaction logic for RefModelGenerationView.xaml
    /// </summary>
    public partial class ReferenceModelGenerationView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Parameterless constructor lets the XAML loader and view containers create this view.
        /// </summary>
        public ReferenceModelGenerationView()
        {
            // Builds the named controls from the XAML; fields stay null until this call returns.
            InitializeComponent();
            ViewBindings.RebindWhenLoaded(this);
        }

        /// <summary>Runs the view model's AssayTypeSelectionChangedCommand with the chosen item.</summary>
        private void OnAssayTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ReferenceModelGenerationViewModel)?.AssayTypeSelectionChangedCommand.Execute(comboPreparationType.SelectedItem);
        }

        /// <summary>Runs the view model's AnnotationSelectionChangedCommand with the chosen item.</summary>
        private void OnAnnotationSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ReferenceModelGenerationViewModel)?.AnnotationSelectionChangedCommand.Execute(comboAnnotationFile.SelectedItem);
        }
    }
}
