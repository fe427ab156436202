using System.Windows;
using System.Windows.Controls;
using Zensaro.Rules;
using Zensaro.Rules.UIElements;
using Zensaro.AnalysisApplication.Dialogs;
using Zensaro.AnalysisApplication.Utilities;
using Zensaro.GeneChip.WorkflowData;
using Zensaro.GeneChip.Export;
using Zensaro.GeneChip.Interfaces;
using Zensaro.Rules.ChPLUtils.Rules;
using Zensaro.Rules.UIElements.Controls;
using Zensaro.Rules.Context;
using Zensaro.GeneChip.Interface;
using Microsoft.Win32;
using Zensaro.GeneChip.Interface.Utilities;
using Zensaro.GeneChip.Interface.Database;
using Zensaro.Rules.UIElements.Controls.Widget;

namespace Zensaro.AnalysisApplication.ChASAnalysis
{
    /// <summary>
    /// Interaction logic for TrioView.xaml
    /// </summary>
    public partial class TrioView : UserControl
    {
        public TrioView()
        {
            // InitializeComponent builds the elements declared in TrioView.xaml; named fields such
            // as textChildFile and btnChildSelect stay null until it returns, so any code using
            // them must run after this call.
            InitializeComponent();
        }
    }
}
