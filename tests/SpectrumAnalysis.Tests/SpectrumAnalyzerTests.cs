/*
 * Checks the settings arithmetic that ties center, span, start, stop, data points and display
 * units together, along with the editing locks. It then checks the base analyzer's tune
 * validation, channel scanning, stop and settings persistence through a connected
 * SignalHoundBbDevice. TryTune marks each out-of-range field invalid on the settings, ScanAsync
 * writes traces into the channel until StopAsync, and Disconnect saves settings that the next
 * connect reads back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Channels;
using System.Threading.Tasks;
using SpectrumAnalysis.Core.Data.Scanning;
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.Devices.SignalHound.BB;
using Xunit;
using static SpectrumAnalysis.Devices.SpectrumAnalyzerSettings;

namespace SpectrumAnalysis.Tests
{
    public class SpectrumAnalyzerSettingsTests
    {
        [Fact]
        public void CenterAndSpanAndStartAndStopFollowEachOther()
        {
            var settings = new SpectrumAnalyzerSettings(100_000_000, 20_000_000, 10_000, false);
            // Start and stop are the center minus and plus half the span, and DataPoints is
            // 20_000_000 / 10_000 + 1 = 2001.
            Assert.Equal((90_000_000, 110_000_000), (settings.StartFreqHz, settings.StopFreqHz));
            Assert.Equal(2001, settings.DataPoints);

            // Moving the start keeps the stop at 110 MHz, so the span becomes 15 MHz and the
            // center 102.5 MHz.
            settings.StartFreqHz = 95_000_000;
            Assert.Equal((102_500_000, 15_000_000), (settings.CenterFreqHz, settings.SpanHz));

            // Moving the stop keeps the start at 95 MHz, giving a 20 MHz span and a 105 MHz
            // center.
            settings.StopFreqHz = 115_000_000;
            Assert.Equal((105_000_000, 20_000_000), (settings.CenterFreqHz, settings.SpanHz));
        }

        [Fact]
        public void DisplayValuesFollowTheirUnits()
        {
            var settings = new SpectrumAnalyzerSettings(100_000_000, 20_000_000, 10_000, false);
            // The center shows in MHz and the RBW in kHz by default.
            Assert.Equal(100, settings.CenterFreqDisplay);
            Assert.Equal(10, settings.RbwDisplay);

            settings.CenterFreqDisplayUnit = FrequencyUnit.Khz;
            Assert.Equal(100_000, settings.CenterFreqDisplay);
            // 90_000.5 kHz becomes 90_000_500 Hz, so the display value is not rounded to whole
            // kHz.
            settings.CenterFreqDisplay = 90_000.5;
            Assert.Equal(90_000_500, settings.CenterFreqHz);

            settings.SpanDisplayUnit = FrequencyUnit.Ghz;
            settings.SpanDisplay = 0.01;
            Assert.Equal(10_000_000, settings.SpanHz);
            // The start is 90_000_500 - 5_000_000 = 85_000_500 Hz, shown in its own unit, still
            // MHz, as 85.0005.
            Assert.Equal(85.0005, settings.StartFreqDisplay);
        }

        [Fact]
        public void EditsAreRefusedWhileEditingIsOff()
        {
            var settings = new SpectrumAnalyzerSettings(100_000_000, 20_000_000, 10_000, false);

            // With scan parameters locked, center, span, start and stop edits are ignored, but the
            // RBW edit to 20 kHz still goes through.
            settings.CanEditScanParameters = false;
            settings.CenterFreqDisplay = 50;
            settings.SpanDisplay = 1;
            settings.StartFreqDisplay = 1;
            settings.StopFreqDisplay = 1;
            settings.RbwDisplay = 20;
            Assert.Equal((100_000_000, 20_000_000, 20_000), (settings.CenterFreqHz, settings.SpanHz, settings.RbwHz));

            // The step size lock refuses RBW edits.
            settings.CanEditStepSize = false;
            settings.RbwDisplay = 30;
            Assert.Equal(20_000, settings.RbwHz);
        }

        [Fact]
        public void UpdateScanParametersDisplayShowsValuesWithoutAskingForATune()
        {
            var settings = new SpectrumAnalyzerSettings(100_000_000, 20_000_000, 10_000, false);
            var changed = new List<string>();
            settings.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            // The grid follows the new values, but only the display properties raise
            // PropertyChanged, not the Hz properties.
            settings.UpdateScanParametersDisplay(200_000_000, 10_000_000, 5_000);

            Assert.Equal((195_000_000, 205_000_000, 2001L), (settings.StartFreqHz, settings.StopFreqHz, settings.DataPoints));
            Assert.Contains(nameof(settings.CenterFreqDisplay), changed);
            Assert.DoesNotContain(nameof(settings.CenterFreqHz), changed);
            Assert.DoesNotContain(nameof(settings.SpanHz), changed);
            Assert.DoesNotContain(nameof(settings.RbwHz), changed);
        }
    }

    /// <summary>
    /// The base class's rules, through the BB60 on its stand-in.
    /// </summary>
    public class SpectrumAnalyzerTests : ConnectedDeviceTestBase<SignalHoundBbDevice>
    {
        [Fact]
        public void TryTuneMarksEachOutOfRangeField()
        {
            var settings = Analyzer.Settings;

            // 7 GHz is out of range, and the start and stop are marked invalid with it, while the
            // 20 MHz span and the RBW stay valid.
            Assert.False(Analyzer.TryTune(7_000_000_000, 20_000_000, 0, true));
            Assert.Equal((false, true, false, false, true),
                (settings.IsCenterFreqValid, settings.IsSpanValid, settings.IsStartFreqValid, settings.IsStopFreqValid, settings.IsRbwValid));

            // This overload takes start and stop. The 5 kHz start, the 6.01 GHz stop and the span
            // are out of range, while their center, about 3.005 GHz, is valid.
            Assert.False(Analyzer.TryTune((5_000, 6_010_000_000), 0, true));
            Assert.Equal((true, false, false, false),
                (settings.IsCenterFreqValid, settings.IsSpanValid, settings.IsStartFreqValid, settings.IsStopFreqValid));

            // An RBW of 20 MHz over a 20 MHz span is refused.
            Assert.False(Analyzer.TryTune(100_000_000, 20_000_000, 20_000_000, false));
            Assert.False(settings.IsRbwValid);

            // A valid tune leaves every field valid and lays the grid from 90 MHz.
            Assert.True(Analyzer.TryTune(100_000_000, 20_000_000, 0, true));
            Assert.True(settings.AreScanParametersValid);
            Assert.Equal(90_000_000, Analyzer.FrequenciesHz[0]);
        }

        [Fact]
        public void RbwTooSmallFromTheDeviceLeavesTheRbwInvalidAndADeviceErrorMarksNothing()
        {
            var settings = Analyzer.Settings;

            // The device refuses 10 Hz on a 40 MHz span, and only the RBW is marked invalid.
            Assert.False(Analyzer.TryTune(100_000_000, 40_000_000, 10, false));
            Assert.False(settings.IsRbwValid);
            Assert.True(settings.IsCenterFreqValid && settings.IsSpanValid);

            // A 5 Hz request also fails, yet every field stays valid.
            Assert.False(Analyzer.TryTune(100_000_000, 40_000_000, 5, false));
            Assert.True(settings.AreScanParametersValid);
        }

        [Fact]
        public async Task TracesFlowThroughTheChannelUntilStopEndsItWithTheCancellation()
        {
            // With capacity 2, the scan can run up to two traces ahead of the reader before its
            // writes wait.
            var channel = Channel.CreateBounded<SpectrumTrace>(2);
            var scan = Analyzer.ScanAsync(channel.Writer);

            for (var i = 0; i < 3; i++)
            {
                var trace = await channel.Reader.ReadAsync();
                Assert.Equal(Analyzer.FrequenciesHz.ToArray(), trace.FrequenciesHz.ToArray());
            }
            Assert.True(Analyzer.IsScanning);

            // StopAsync ends the scan, and the scan task then completes.
            await Analyzer.StopAsync();
            await scan;

            Assert.False(Analyzer.IsScanning);
            // The channel is completed with the cancellation, so reading it to the end throws
            // OperationCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(async () =>
            {
                await foreach (var _ in channel.Reader.ReadAllAsync())
                {
                }
            });
        }

        [Fact]
        public async Task AScanWithoutAConnectionEndsAtOnce()
        {
            Analyzer.Disconnect();
            var channel = Channel.CreateBounded<SpectrumTrace>(2);

            // Without a connection the scan returns at once and completes the channel without an
            // error, so awaiting Completion does not throw.
            await Analyzer.ScanAsync(channel.Writer);

            await channel.Reader.Completion;
            Assert.False(Analyzer.IsScanning);
        }

        [Fact]
        public void SettingsSavedOnDisconnectComeBackOnTheNextConnect()
        {
            ((SignalHoundBbSettings)Analyzer.Settings).ReferenceLevelDbm = -25;
            // The device-specific reference level and the common center are both saved on
            // Disconnect and read back by a new instance on connect.
            Analyzer.Settings.CenterFreqHz = 200_000_000;
            Analyzer.Disconnect();

            using var next = new SignalHoundBbDevice();
            Assert.True(next.TryConnect());

            Assert.Equal(200_000_000, next.Settings.CenterFreqHz);
            Assert.Equal(-25, ((SignalHoundBbSettings)next.Settings).ReferenceLevelDbm);
        }
    }
}
