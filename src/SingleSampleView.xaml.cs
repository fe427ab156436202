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
        }
    }
}
