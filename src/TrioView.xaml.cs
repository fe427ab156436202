/*
 * User control that builds its XAML content, then hands itself to ViewBindings.RebindWhenLoaded.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Interaction logic for TrioView.xaml
    /// </summary>
    public partial class TrioView : UserControl
    {
        public TrioView()
        {
            InitializeComponent();
            // Comes after InitializeComponent, so the XAML-built elements already exist when the
            // control is passed on.
            ViewBindings.RebindWhenLoaded(this);
        }
    }
}
