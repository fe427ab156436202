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
        }
    }
}
