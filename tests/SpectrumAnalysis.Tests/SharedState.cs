using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Channels;
using System.Threading.Tasks;
using SpectrumAnalysis.Core.Data.Scanning;
using SpectrumAnalysis.Devices;
using Xunit;

namespace SpectrumAnalysis.Tests
{
    /// <summary>
    /// The bindings keep their sweep state in statics and saved settings follow a process-wide
    /// variable, so every test that touches either runs in this one collection.
    /// </summary>
    [CollectionDefinition(Name)]
    public class SharedState
    {
        public const string Name = "Native state and saved settings";
    }

    /// <summary>
    /// Saved settings go to LocalApplicationData, which follows XDG_DATA_HOME here: each test gets a
    /// fresh folder, out of the real profile.
    /// </summary>
    [Collection(SharedState.Name)]
    public abstract class DeviceTestBase : IDisposable
    {
        private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "SpectrumAnalysis.Tests", Guid.NewGuid().ToString("N"));

        protected DeviceTestBase()
        {
            Directory.CreateDirectory(_dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        }

        public virtual void Dispose()
        {
            Directory.Delete(_dataHome, true);
        }

        /// <summary>
        /// Scans as a mode does, through a channel, and stops after the given number of traces.
        /// </summary>
        protected static async Task<List<SpectrumTrace>> ScanAsync(SpectrumAnalyzer analyzer, int count)
        {
            var channel = Channel.CreateBounded<SpectrumTrace>(1);
            var scan = analyzer.ScanAsync(channel.Writer);
            var traces = new List<SpectrumTrace>();
            while (traces.Count < count)
            {
                traces.Add(await channel.Reader.ReadAsync());
            }

            await analyzer.StopAsync();
            await scan;
            return traces;
        }

        protected static int PeakIndex(ReadOnlySpan<double> amplitudes)
        {
            var peak = 0;
            for (var i = 1; i < amplitudes.Length; i++)
            {
                if (amplitudes[i] > amplitudes[peak])
                {
                    peak = i;
                }
            }

            return peak;
        }
    }

    /// <summary>
    /// Each test starts with the analyzer connected, and it is disposed after the test.
    /// </summary>
    public abstract class ConnectedDeviceTestBase<T> : DeviceTestBase where T : SpectrumAnalyzer, new()
    {
        protected ConnectedDeviceTestBase()
        {
            Assert.True(Analyzer.TryConnect());
        }

        protected T Analyzer { get; } = new T();

        public override void Dispose()
        {
            Analyzer.Dispose();
            base.Dispose();
        }
    }
}
