/*
 * Runs RtlSdrDevice through three cases: a scan that sends partial traces before each full one, a
 * retune while scanning that ends the scan, and settings that survive a reconnect. ReadSweepAsync
 * pulls traces from the channel until a full trace follows partial ones.
 */
using System.Collections.Generic;
using System.Threading.Channels;
using System.Threading.Tasks;
using SpectrumAnalysis.Core.Data.Scanning;
using SpectrumAnalysis.Devices.RtlSdr;
using Xunit;

namespace SpectrumAnalysis.Tests
{
    /// <summary>
    /// RtlSdrDevice through the bindings on the stand-in dongle (stubs/nanrtl), which sweeps in
    /// tunes of 2 MHz with a carrier at 100 MHz.
    /// </summary>
    public class RtlSdrTests : DeviceTestBase
    {
        private readonly RtlSdrDevice _analyzer = new RtlSdrDevice();

        public override void Dispose()
        {
            // The device is disposed before the base class deletes the settings folder.
            _analyzer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Reads traces until a full one follows at least one partial one.
        /// </summary>
        private static async Task<(List<SpectrumTrace> partial, SpectrumTrace full)> ReadSweepAsync(ChannelReader<SpectrumTrace> reader)
        {
            var partial = new List<SpectrumTrace>();
            // Gives up after 100 traces, so a scan that never sends partial traces fails instead
            // of hanging.
            for (var i = 0; i < 100; i++)
            {
                var trace = await reader.ReadAsync();
                // A full trace seen before any partial one is skipped, so the returned full trace
                // closes a sweep whose partial traces were all read.
                if (trace.IsPartialTrace)
                {
                    partial.Add(trace);
                }
                else if (partial.Count > 0)
                {
                    return (partial, trace);
                }
            }

            throw new Xunit.Sdk.XunitException("no sweep with partial traces");
        }

        [Fact]
        public async Task ScansTheStandInsSweepsAndRetunesWhileScanning()
        {
            Assert.True(_analyzer.TryConnect());
            Assert.Equal((98_000_000, 20_000_000, 25_000), (_analyzer.Settings.CenterFreqHz, _analyzer.Settings.SpanHz, _analyzer.Settings.RbwHz));
            // 20 MHz at 25 kHz gives 20_000_000 / 25_000 = 800 points, with the stop frequency
            // left out.
            Assert.Equal(800, _analyzer.FrequenciesHz.Length);

            var channel = Channel.CreateBounded<SpectrumTrace>(1);
            var scan = _analyzer.ScanAsync(channel.Writer);
            var (partial, full) = await ReadSweepAsync(channel.Reader);

            // Every partial trace starts at the grid's first frequency, 88 MHz, and holds part of
            // the 800 points.
            Assert.All(partial, trace => Assert.Equal(88_000_000, trace.FrequenciesHz[0]));
            Assert.All(partial, trace => Assert.InRange(trace.FrequenciesHz.Length, 80, 800));
            Assert.Equal(_analyzer.FrequenciesHz.ToArray(), full.FrequenciesHz.ToArray());
            Assert.Equal(25_000, full.FrequenciesHz[1] - full.FrequenciesHz[0]);
            var carrier = PeakIndex(full.AmplitudesDbm);
            Assert.Equal(100_000_000, full.FrequenciesHz[carrier]);
            Assert.InRange(full.AmplitudesDbm[carrier], -43, -37);
            // The carrier at 100 MHz reads about -40 dBm and the edge about -90 dBm.
            Assert.InRange(full.AmplitudesDbm[0], -93, -87);

            // Changing the center while scanning ends the running scan, and the grid is laid
            // around 200 MHz.
            _analyzer.Settings.CenterFreqHz = 200_000_000;
            await scan;
            Assert.Equal(190_000_000, _analyzer.FrequenciesHz[0]);

            channel = Channel.CreateBounded<SpectrumTrace>(1);
            scan = _analyzer.ScanAsync(channel.Writer);
            (_, full) = await ReadSweepAsync(channel.Reader);
            Assert.Equal(_analyzer.FrequenciesHz.ToArray(), full.FrequenciesHz.ToArray());
            // The 100 MHz carrier lies outside 190 to 210 MHz, so every bin reads noise.
            Assert.All(full.AmplitudesDbm.ToArray(), amplitude => Assert.InRange(amplitude, -93, -87));
            await _analyzer.StopAsync();
            await scan;
        }

        [Fact]
        public void DisconnectSavesTheSettings()
        {
            Assert.True(_analyzer.TryConnect());
            _analyzer.Settings.CenterFreqHz = 433_000_000;
            _analyzer.Disconnect();

            using var next = new RtlSdrDevice();
            Assert.True(next.TryConnect());
            // The saved 433 MHz center is back on connect, so the grid starts 10 MHz below it.
            Assert.Equal(423_000_000, next.FrequenciesHz[0]);

            next.Settings.CenterFreqHz = 433_500_000;
            Assert.Equal((423_500_000, 443_500_000), (next.FrequenciesHz[0], next.FrequenciesHz[^1]));
        }
    }
}
