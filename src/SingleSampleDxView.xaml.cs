using System.Windows.Controls;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Interaction logic for SingleSampleDxView.xaml
    /// </summary>
    public partial class SingleSampleDxView : UserControl
    {
        /// <summary>
        /// Layout and behaviour live in the XAML; this code-behind only loads it.
        /// </summary>
        public SingleSampleDxView()
        {
            // Creates the named controls; touching them before this call fails.
            InitializeComponent();
            ViewBindings.RebindWhenLoaded(this);
        }

        /// <summary>Runs the view model's RefModelFileSelectionChangedCommand with the chosen item.</summary>
        private void OnRefModelFileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SingleSampleDxViewModel)?.RefModelFileSelectionChangedCommand.Execute(comboCalibrationFile.SelectedItem);
        }
    }
}
