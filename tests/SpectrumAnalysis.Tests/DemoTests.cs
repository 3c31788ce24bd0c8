/*
 * Exercises the demo analyzer, connected by the base class, for each pattern: the default single
 * peak, retuning when another pattern is chosen, the flat noise floor of None, the pattern kept
 * over a reconnect, and the interpolator that stretches a pattern's stored trace over the
 * requested number of readings.
 */
using System.Linq;
using System.Threading.Tasks;
using SpectrumAnalysis.Devices.Demo;
using Xunit;

namespace SpectrumAnalysis.Tests
{
    public class DemoTests : ConnectedDeviceTestBase<DemoSpectrumAnalyzer>
    {
        private DemoSettings Settings => (DemoSettings)Analyzer.Settings;

        [Fact]
        public async Task AScanShowsTheSelectedPatternAtItsFrequencies()
        {
            Assert.Equal(Pattern.SinglePeak, Settings.SelectedPattern);
            // The default tuning is 100 MHz center, 10 MHz span and 10 kHz RBW, and the frequency
            // grid has one entry per data point.
            Assert.Equal((100_000_000, 10_000_000, 10_000), (Settings.CenterFreqHz, Settings.SpanHz, Settings.RbwHz));
            Assert.Equal(Settings.DataPoints, Analyzer.FrequenciesHz.Length);

            var trace = (await ScanAsync(Analyzer, 2))[1];

            var peak = PeakIndex(trace.AmplitudesDbm);
            // The peak must lie within 50 kHz of the 100 MHz center at about -30 dBm, and the
            // first bin sits near -95 dBm of noise.
            Assert.InRange(trace.FrequenciesHz[peak], 99_950_000, 100_050_000);
            Assert.Equal(-30, trace.AmplitudesDbm[peak], 1.5);
            Assert.InRange(trace.AmplitudesDbm[0], -98, -92);
        }

        [Fact]
        public void ChoosingAnotherPatternRetunesToIt()
        {
            Settings.SelectedPattern = Pattern.FM;

            Assert.Equal((98_000_000, 20_000_000), (Settings.CenterFreqHz, Settings.SpanHz));
            // The FM pattern retunes to 98 MHz with a 20 MHz span, so the grid starts at 98 - 10 =
            // 88 MHz.
            Assert.Equal(88_000_000, Analyzer.FrequenciesHz[0]);
            var trace = Analyzer.NextSpectrumTrace();
            Assert.Equal(98_000_000, trace.FrequenciesHz[PeakIndex(trace.AmplitudesDbm)], 100_000.0);
        }

        [Fact]
        public void NoneGivesTheNoiseFloor()
        {
            Settings.SelectedPattern = Pattern.None;

            Assert.Equal(100_000_000, Settings.CenterFreqHz);
            Assert.All(Analyzer.NextSpectrumTrace().AmplitudesDbm.ToArray(), amplitude => Assert.InRange(amplitude, -101, -99));
        }

        [Fact]
        public void TheChosenPatternComesBackOnTheNextConnect()
        {
            Settings.SelectedPattern = Pattern.DTV;
            // Disconnect stores the chosen pattern, and a new instance reads it back on connect
            // along with the pattern's 473 MHz center.
            Analyzer.Disconnect();

            using var next = new DemoSpectrumAnalyzer();
            Assert.True(next.TryConnect());

            Assert.Equal(Pattern.DTV, ((DemoSettings)next.Settings).SelectedPattern);
            Assert.Equal(473_000_000, next.Settings.CenterFreqHz);
            var trace = next.NextSpectrumTrace();
            Assert.Equal(470_250_000, trace.FrequenciesHz[PeakIndex(trace.AmplitudesDbm)], 100_000.0);
        }

        [Fact]
        public void TheInterpolatorSpreadsAShortTraceOverTheReadings()
        {
            var singlePeak = TraceInterpolator.FromPattern(Pattern.SinglePeak);

            Assert.Equal((100_000_000, 10_000_000), (singlePeak.OriginalTraceCenterHz, singlePeak.OriginalTraceSpanHz));
            // Asked for three readings, the single-peak trace gives -95.5, -30 and -93.5 dBm, with
            // its peak in the middle reading; None has no stored trace and gives null.
            Assert.Equal(new[] { -95.5, -30.0, -93.5 }, singlePeak.InterpolatedTrace(3).Select(a => System.Math.Round(a, 1)));
            Assert.Null(TraceInterpolator.FromPattern(Pattern.None));
        }
    }
}
