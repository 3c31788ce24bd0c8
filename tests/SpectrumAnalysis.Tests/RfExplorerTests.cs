/*
 * Tests RfExplorerDevice on its two radio boards and the RfExplorerScan grids behind it. Tuning
 * with subscans lays one grid point per RBW step, while without subscans a single sweep of 112
 * readings covers the span. A scan with several subscans sends a partial trace after each subscan
 * and then the full trace. Each board keeps its own tuning across board switches, and readings are
 * averaged into the trace until Reset.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RFExplorerCommunicator;
using SpectrumAnalysis.Devices.RFExplorer;
using Xunit;

namespace SpectrumAnalysis.Tests
{
    public class RfExplorerTests : ConnectedDeviceTestBase<RfExplorerDevice>
    {
        private RfExplorerSettings Settings => (RfExplorerSettings)Analyzer.Settings;

        [Fact]
        public void ConnectTakesTheActiveBoardAndItsRange()
        {
            // FriendlyModelName uses spaces, while ModelName, checked further down, uses
            // underscores.
            Assert.Equal("RF Explorer WSUB1G PLUS", Analyzer.FriendlyModelName);
            Assert.Equal((50_000, 960_000_000, 300_000_000), (Analyzer.MinimumFrequencyHz, Analyzer.MaximumFrequencyHz, Analyzer.MaximumBandwidthHz));
            // The tuning after connect spans 100 MHz around 50.05 MHz, so it starts at 50 kHz, the
            // minimum frequency.
            Assert.Equal((50_050_000, 100_000_000), (Settings.CenterFreqHz, Settings.SpanHz));
            Assert.Equal(2, Settings.RadioModules.Count());
            Assert.True(Settings.CanSwitchActiveBoard);
            Assert.Equal(Settings.MainBoard, Settings.ActiveBoard);
        }

        [Fact]
        public void TuneLaysAGridWithAndWithoutSubscans()
        {
            Assert.True(Analyzer.TryTune(100_000_000, 20_000_000, 100_000, false));
            // With subscans, a 20 MHz span at 100 kHz gives 20_000_000 / 100_000 + 1 = 201 points,
            // both ends included.
            Assert.Equal(201, Analyzer.FrequenciesHz.Length);
            Assert.Equal((90_000_000, 110_000_000), (Analyzer.FrequenciesHz[0], Analyzer.FrequenciesHz[200]));
            Assert.Equal(100_000, Settings.RbwHz);

            Settings.IsSubscanningEnabled = false;
            Assert.True(Analyzer.TryTune(100_000_000, 20_000_000, 100_000, false));
            // Without subscans, one sweep of 112 points covers the span and the RBW becomes
            // 20_000_000 / 111 = 180_180.18..., truncated to 180_180.
            Assert.Equal(112, Analyzer.FrequenciesHz.Length);
            Assert.Equal(180_180, Settings.RbwHz);
        }

        [Fact]
        public async Task AMultiSubscanScanGivesPartialTracesThenAFullOne()
        {
            Assert.True(Analyzer.TryTune(434_000_000, 20_000_000, 0, true));
            var fullLength = Analyzer.FrequenciesHz.Length;

            var traces = await ScanAsync(Analyzer, 7);

            Assert.All(traces.Take(6), trace => Assert.True(trace.IsPartialTrace));
            // Each partial trace adds 112 points, so the sixth holds 672, and the seventh trace is
            // the whole grid.
            Assert.True(traces.Select(trace => trace.FrequenciesHz.Length).Take(6).SequenceEqual(new[] { 112, 224, 336, 448, 560, 672 }));
            var full = traces[6];
            Assert.False(full.IsPartialTrace);
            Assert.Equal(fullLength, full.FrequenciesHz.Length);
            var carrierHz = full.FrequenciesHz[PeakIndex(full.AmplitudesDbm)];
            // The carrier at 433.92 MHz must land within 27 kHz of the peak bin.
            Assert.InRange(carrierHz, 433_920_000 - 27_000, 433_920_000 + 27_000);
            Assert.All(full.AmplitudesDbm.ToArray(), amplitude => Assert.InRange(amplitude, -110, -30));
        }

        [Fact]
        public void SwitchingBoardsReloadsThatBoardsSettings()
        {
            Assert.True(Analyzer.TryTune(433_000_000, 10_000_000, 0, true));
            var changed = new List<string>();
            Analyzer.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            // Switching the board raises PropertyChanged for Settings and loads the other board's
            // model, range and tuning.
            Settings.ActiveBoard = Settings.ExpansionBoard;
            Assert.Contains(nameof(Analyzer.Settings), changed);
            Assert.Equal("RF_Explorer_2400_PLUS", Analyzer.ModelName);
            Assert.Equal(2_350_000_000, Analyzer.MinimumFrequencyHz);
            Assert.Equal(2_400_000_000, Settings.CenterFreqHz);
            Assert.True(Analyzer.TryTune(2_437_000_000, 20_000_000, 0, true));

            // Back on the main board, the 433 MHz tuning from before the switch returns and the
            // grid is laid around it again; the expansion board likewise keeps its 2.437 GHz
            // tuning.
            Settings.ActiveBoard = Settings.MainBoard;
            Assert.Equal("RF_Explorer_WSUB1G_PLUS", Analyzer.ModelName);
            Assert.Equal((433_000_000, 10_000_000), (Settings.CenterFreqHz, Settings.SpanHz));
            Assert.Equal(433_000_000, Analyzer.FrequenciesHz[Analyzer.FrequenciesHz.Length / 2], 200_000.0);

            Settings.ActiveBoard = Settings.ExpansionBoard;
            Assert.Equal(2_437_000_000, Settings.CenterFreqHz);
        }

        [Fact]
        public void ReadingsAreAveragedByTraceAverages()
        {
            var scan = RfExplorerScan.WithoutSubscans(100_000_000, 20_000_000);
            scan.MovingAverage = 4;
            // A sweep with the same reading in each of the 112 points that a scan without subscans
            // expects.
            RFESweepData Sweep(double dbm) => new RFESweepData(Enumerable.Repeat(dbm, 112).ToArray());

            scan.UpdateAmplitudes(Sweep(-80), 0);
            Assert.Equal(-80, scan.LatestSpectrumTrace(0).AmplitudesDbm[5]);
            scan.UpdateAmplitudes(Sweep(-40), 0);
            // The first reading is taken as it is; the next moves a quarter of the way toward the
            // new one: -80 + (-40 - -80) / 4 = -70.
            Assert.Equal(-70, scan.LatestSpectrumTrace(0).AmplitudesDbm[5]);
            // A sweep of 111 readings does not match the grid, so the trace keeps -70.
            scan.UpdateAmplitudes(new RFESweepData(new double[111]), 0);
            Assert.Equal(-70, scan.LatestSpectrumTrace(0).AmplitudesDbm[5]);

            // After Reset, the next reading starts the average again and is taken as it is.
            scan.Reset();
            scan.UpdateAmplitudes(Sweep(-40), 0);
            Assert.Equal(-40, scan.LatestSpectrumTrace(0).AmplitudesDbm[5]);
        }

        [Fact]
        public void GridsRunUpFromTheStartDownFromTheStopOrStretchToFit()
        {
            var up = RfExplorerScan.WithSubscans(100_000_000, 20_000_000, 100_000, 0, 1_000_000_000);
            Assert.Equal((90_000_000, 110_000_000, 201), (up.FrequenciesHz[0], up.FrequenciesHz[^1], up.FrequenciesHz.Length));
            Assert.Equal(2, up.SubscanCount);
            // Two subscans of 112 points, 100 kHz apart, cover 90 MHz to 112.3 MHz, and the second
            // starts one step after the first ends; after the last subscan the index returns to 0.
            Assert.Equal((90_000_000L, 101_100_000L, 0), up.NextStartStopMhz());
            Assert.Equal((101_200_000L, 112_300_000L, 1), up.NextStartStopMhz());
            Assert.Equal((90_000_000L, 101_100_000L, 0), up.NextStartStopMhz());

            // With a top limit of 111 MHz, the second subscan, ending at 112.3 MHz, does not fit,
            // so the subscans are laid down from 110 MHz and the first starts at 87.7 MHz.
            var down = RfExplorerScan.WithSubscans(100_000_000, 20_000_000, 100_000, 0, 111_000_000);
            Assert.Equal((90_000_000, 110_000_000, 201), (down.FrequenciesHz[0], down.FrequenciesHz[^1], down.FrequenciesHz.Length));
            Assert.Equal((87_700_000L, 98_800_000L, 0), down.NextStartStopMhz());

            // 112.25 MHz is still below 112.3 MHz, so this grid also runs down from the stop.
            var belowTheTop = RfExplorerScan.WithSubscans(100_000_000, 20_000_000, 100_000, 0, 112_250_000);
            Assert.Equal((87_700_000L, 98_800_000L, 0), belowTheTop.NextStartStopMhz());

            // Neither direction fits between 89 and 111 MHz, so the two subscans' 224 points are
            // stretched over the span itself.
            var stretched = RfExplorerScan.WithSubscans(100_000_000, 20_000_000, 100_000, 89_000_000, 111_000_000);
            Assert.Equal((90_000_000, 110_000_000, 224), (stretched.FrequenciesHz[0], stretched.FrequenciesHz[^1], stretched.FrequenciesHz.Length));

            var single = RfExplorerScan.WithoutSubscans(100_000_000, 20_000_000);
            // One 112-point sweep steps 180_180 Hz, and 111 steps end at 90_000_000 + 19_999_980 =
            // 109_999_980 Hz, while the sweep asked of the device runs to the full 110 MHz.
            Assert.Equal((90_000_000, 109_999_980, 112), (single.FrequenciesHz[0], single.FrequenciesHz[^1], single.FrequenciesHz.Length));
            Assert.Equal((90_000_000L, 110_000_000L, 0), single.NextStartStopMhz());
        }
    }
}
