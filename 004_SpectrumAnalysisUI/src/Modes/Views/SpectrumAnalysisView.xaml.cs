using System.Windows.Controls;

namespace SpectrumAnalysis.UI.Modes.Views
{
    public partial class SpectrumAnalysisView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the view holds no logic.
        /// </summary>
        public SpectrumAnalysisView()
        {
            InitializeComponent();
        }
    }
}
