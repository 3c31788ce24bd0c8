using System.Windows;

namespace SpectrumAnalysis.UI
{
    public partial class App : Application
    {
    }
}
