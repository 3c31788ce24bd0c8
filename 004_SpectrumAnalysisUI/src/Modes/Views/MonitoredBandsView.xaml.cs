/*
 * Code-behind that only loads the control's XAML.
 */
using System.Windows.Controls;

namespace SpectrumAnalysis.UI.Modes.Views
{
    public partial class MonitoredBandsView : UserControl
    {
        public MonitoredBandsView()
        {
            InitializeComponent();
        }
    }
}
