using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SpectrumAnalysis.UI.Charts.ViewModels;

namespace SpectrumAnalysis.UI.Modes.Views
{
    public partial class SpectrumAnalysisView : UserControl
    {
        /// <summary>
        /// Code-behind loads the XAML and hands the chart surfaces' mouse events to their charts.
        /// </summary>
        public SpectrumAnalysisView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands a surface's MouseUp, with its MouseButtonEventArgs, to its chart's MouseUpCommand:
        /// the primary chart adds a marker where the mouse is released, the others do nothing.
        /// </summary>
        private void Surface_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ((ChartViewModel)((FrameworkElement)sender).DataContext).MouseUpCommand.Execute(e);
        }
    }
}
