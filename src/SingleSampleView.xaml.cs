using System.Windows.Controls;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Interaction logic for SingleSampleView.xaml
    /// </summary>
    public partial class SingleSampleView : UserControl
    {
        public SingleSampleView()
        {
            // Creates the named XAML controls; fields like listCELFiles stay null until this runs.
            InitializeComponent();
            ViewBindings.RebindWhenLoaded(this);
        }

        /// <summary>Runs the view model's RefModelFileSelectionChangedCommand with the chosen item.</summary>
        private void OnRefModelFileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SingleSampleViewModel)?.RefModelFileSelectionChangedCommand.Execute(comboCalibrationFile.SelectedItem);
        }
    }
}
