/*
 * Runs SignalHoundBbDevice and SignalHoundSaDevice through one shared check of default settings,
 * span change, carrier detection and trace averaging. It then checks how the SA device's accepted
 * and default RBW depend on span and start frequency.
 */
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.Devices.SignalHound.BB;
using SpectrumAnalysis.Devices.SignalHound.SA;
using Xunit;

namespace SpectrumAnalysis.Tests
{
    public class SignalHoundTests : DeviceTestBase
    {
        /// <summary>
        /// Connects with the default settings (98 MHz, 20 MHz span, auto RBW, reference -40 dBm,
        /// averages 2), sees the carrier, and averages a sweep taken after the reference level
        /// rose by 20 dB halfway toward it.
        /// </summary>
        private static void ConnectTuneAndAverage(SpectrumAnalyzer analyzer, string modelName)
        {
            Assert.True(analyzer.TryConnect());
            Assert.Equal(modelName, analyzer.ModelName);
            Assert.Equal((98_000_000, 20_000_000, 10_005), (analyzer.Settings.CenterFreqHz, analyzer.Settings.SpanHz, analyzer.Settings.RbwHz));
            Assert.Equal(2000, analyzer.FrequenciesHz.Length);
            Assert.Equal(88_000_000, analyzer.FrequenciesHz[0]);

            analyzer.Settings.SpanDisplay = 10;
            Assert.Equal(93_000_000, analyzer.FrequenciesHz[0]);
            // Halving the span to 10 MHz moves the start to 93 MHz and the automatic RBW from
            // 10_005 to 5_002 Hz.
            Assert.Equal(5_002, analyzer.Settings.RbwHz);

            var first = analyzer.NextSpectrumTrace().AmplitudesDbm.ToArray();
            Assert.InRange(analyzer.FrequenciesHz[PeakIndex(first)], 100_000_000 - 5_002, 100_000_000 + 5_002);
            Assert.Equal(-30, first[PeakIndex(first)], 0.5);

            // The reference level lives on each device's own settings type, so the settings are
            // matched by type.
            switch (analyzer.Settings)
            {
                case SignalHoundBbSettings bb: bb.ReferenceLevelDbm = -20; break;
                case SignalHoundSaSettings sa: sa.ReferenceLevelDbm = -20; break;
            }
            var second = analyzer.NextSpectrumTrace().AmplitudesDbm.ToArray();

            // Bin 0 holds noise and moves by only half of the 20 dB rise, 10 dB, with averages of
            // 2, while the carrier bin reads the same as before.
            Assert.Equal(first[0] + 10, second[0], 6);
            Assert.Equal(first[PeakIndex(first)], second[PeakIndex(first)], 6);
        }

        [Fact]
        public void Bb60ConnectsWithItsDefaultSettingsTunesAndAverages()
        {
            using var analyzer = new SignalHoundBbDevice();
            ConnectTuneAndAverage(analyzer, "SignalHound_BB60");
        }

        [Fact]
        public void SaConnectsWithItsDefaultSettingsTunesAndAverages()
        {
            using var analyzer = new SignalHoundSaDevice();
            ConnectTuneAndAverage(analyzer, "SignalHound_SA124");
        }

        [Fact]
        public void SaRbwFollowsSpanAndStartFrequency()
        {
            using var analyzer = new SignalHoundSaDevice();
            Assert.True(analyzer.TryConnect());

            // 1 kHz is refused for a 100 MHz span at 1 GHz and for a 1 MHz span starting near 9.5
            // MHz, but accepted for a 1 MHz span at 1 GHz.
            Assert.False(analyzer.TryTune(1_000_000_000, 100_000_000, 1_000, false));
            Assert.False(analyzer.Settings.IsRbwValid);
            Assert.False(analyzer.TryTune(10_000_000, 1_000_000, 1_000, false));
            Assert.False(analyzer.Settings.IsRbwValid);
            Assert.True(analyzer.TryTune(1_000_000_000, 1_000_000, 1_000, false));
            // A 200 kHz RBW over the same 1 MHz span is refused.
            Assert.False(analyzer.TryTune(1_000_000_000, 1_000_000, 200_000, false));
            Assert.False(analyzer.Settings.IsRbwValid);

            // The default RBW, in Hz, is 6_500 for 1 MHz around 10 MHz, 5_002 for 10 MHz around 1
            // GHz and 100_000 for 400 MHz around 1 GHz.
            Assert.Equal(6_500, analyzer.DefaultResolutionBandwidthHz(10_000_000, 1_000_000));
            Assert.Equal(5_002, analyzer.DefaultResolutionBandwidthHz(1_000_000_000, 10_000_000));
            Assert.Equal(100_000, analyzer.DefaultResolutionBandwidthHz(1_000_000_000, 400_000_000));
        }
    }
}
