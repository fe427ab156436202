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
        }
    }
}
