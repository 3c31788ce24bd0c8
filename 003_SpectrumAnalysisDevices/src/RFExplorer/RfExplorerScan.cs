using System;
using System.Collections.Generic;
using RFExplorerCommunicator;

namespace SpectrumAnalysis.Devices.RFExplorer
{
    /// <summary>
    /// Holds the fixed frequency grid for one RF Explorer scan, the readings collected into it, and
    /// the list of sub-sweeps that cover it in order.
    /// </summary>
    public class RfExplorerScan
    {
        /// <summary>
        /// Each sweep from the device is accepted only when it returns exactly this many points.
        /// </summary>
        private const int PointsPerSweep = 112;

        private readonly double[] _amplitudesDbm;
        private readonly long[] _frequenciesHz;
        private readonly int _length;
        private readonly int _startIndex;
        private readonly IList<(long, long)> _subscanStartStops;
        private int _subscanIndex;

        /// <summary>
        /// The number of points to use for the moving average
        ///
        /// Default: 1
        /// </summary>
        public int MovingAverage { get; set; } = 1;

        /// <summary>
        /// Initializes a new <see cref="RfExplorerScan"/> instance.
        /// </summary>
        public RfExplorerScan(long[] frequenciesHz, int startIndex, int length, IList<(long, long)> subscanStartStops)
        {
            _frequenciesHz = frequenciesHz;
            _startIndex = startIndex;
            _length = length;
            // A null frequency array leaves no amplitude slots, so every later reading is dropped.
            _amplitudesDbm = new double[_frequenciesHz?.Length ?? 0];
            // -1000 dBm marks a point that no sweep has filled yet, so it sits below any real
            // reading.
            for (var i = 0; i < _amplitudesDbm.Length; i++)
                _amplitudesDbm[i] = -1000;
            _subscanStartStops = subscanStartStops;
        }

        public ReadOnlySpan<long> FrequenciesHz => new ReadOnlySpan<long>(_frequenciesHz, _startIndex, _length);

        /// <summary>
        /// The number of subscans in this scan
        /// </summary>
        public int SubscanCount => _subscanStartStops.Count;

        /// <summary>
        /// Returns the next start and stop frequencies in MHz for the next subscan
        /// </summary>
        /// <returns>Tuple containing start and stop frequencies in MHz and the index of the subscan</returns>
        public (long, long, int) NextStartStopMhz()
        {
            // Wraps back to the first subscan once the last one has been handed out, so callers
            // can loop forever.
            if (_subscanIndex >= _subscanStartStops.Count)
                _subscanIndex = 0;
            var (freqStartMhz, freqEndMhz) = _subscanStartStops[_subscanIndex++];
            // Returns the index that was just used, not the one after it.
            return (freqStartMhz, freqEndMhz, _subscanIndex - 1);
        }

        /// <summary>
        /// Resets all current state and configured values
        /// </summary>
        public void Reset()
        {
            _subscanIndex = 0;
            for (var i = 0; i < _amplitudesDbm.Length; i++)
                _amplitudesDbm[i] = -1000;
        }

        /// <summary>
        /// Builds a grid of whole sweeps of PointsPerSweep points each, spaced stepHz apart, and
        /// lays it out so it stays within the device frequency limits.
        /// </summary>
        public static RfExplorerScan WithSubscans(long centerFreqHz, long spanHz, long stepHz, long minFreqHz,
            long maxFreqHz)
        {
            // Get the start and end frequencies
            var startHz = centerFreqHz - spanHz / 2;
            var endHz = centerFreqHz + spanHz / 2;
            // One sweep covers 111 steps, since its first and last points both lie on the grid.
            var subscanStepHz = stepHz * (PointsPerSweep - 1);
            // Example: a 20 MHz span with stepHz 100 kHz covers 11.1 MHz per sweep, so 2 sweeps
            // give 224 points.
            var steps = (int)Math.Ceiling((double)spanHz / subscanStepHz);
            var fixedFrequencies = new long[steps * PointsPerSweep];
            // Each block starts one step after the previous one ends, so the grid spans
            // Length - 1 steps from whichever end it runs from.
            var firstScan = startHz + (fixedFrequencies.Length - 1) * stepHz;
            var lastScan = endHz - (fixedFrequencies.Length - 1) * stepHz;
            // The grid normally runs upward from startHz. If that would pass maxFreqHz, it runs
            // downward from endHz instead. If that would fall below minFreqHz too, the step is
            // stretched so the grid fits exactly from startHz to endHz.
            if (firstScan <= maxFreqHz)
            {
                for (var i = 0; i < fixedFrequencies.Length; i++)
                    fixedFrequencies[i] = startHz + i * stepHz;
            }
            else if (lastScan >= minFreqHz)
            {
                for (var i = fixedFrequencies.Length - 1; i >= 0; i--)
                    fixedFrequencies[i] = endHz - ((fixedFrequencies.Length - 1) - i) * stepHz;
            }
            else
            {
                for (var i = 0; i < fixedFrequencies.Length; i++)
                    fixedFrequencies[i] = startHz + i * spanHz / (fixedFrequencies.Length - 1);
            }

            // Determine start and end indexes for user requested data
            var subscanStartStops = new List<(long, long)>();
            // Each subscan's start and stop come from the first and last grid points of its block.
            for (var i = 0; i < steps; i++)
                subscanStartStops.Add((fixedFrequencies[i * PointsPerSweep],
                    fixedFrequencies[i * PointsPerSweep + PointsPerSweep - 1]));
            var startIndex = Array.BinarySearch(fixedFrequencies, startHz);
            // If startHz is not on the grid, this takes the point just below it, so the range
            // includes startHz.
            startIndex = startIndex < 0 ? ~startIndex - 1 : startIndex;
            var endIndex = Array.BinarySearch(fixedFrequencies, endHz);
            // If endHz is not on the grid, this takes the point just above it, so the range
            // includes endHz.
            endIndex = endIndex < 0 ? ~endIndex : endIndex;
            return new RfExplorerScan(fixedFrequencies, startIndex, endIndex - startIndex + 1,
                subscanStartStops);
        }

        /// <summary>
        /// One sweep covering the span. Integer division can make the last point fall a little
        /// below endHz.
        /// </summary>
        public static RfExplorerScan WithoutSubscans(long centerFreqHz, long spanHz)
        {
            var startHz = centerFreqHz - spanHz / 2;
            var endHz = centerFreqHz + spanHz / 2;
            var stepHz = spanHz / (PointsPerSweep - 1);
            var frequencies = new long[PointsPerSweep];
            for (var i = 0; i < frequencies.Length; i++)
                frequencies[i] = startHz + stepHz * i;
            return new RfExplorerScan(frequencies, 0, frequencies.Length,
                new List<(long, long)> { (startHz, endHz) });
        }

        /// <summary>
        /// Accepts and incorporates the latest sweep data from an RF Explorer device
        /// </summary>
        /// <param name="sweepData"></param>
        public void UpdateAmplitudes(RFESweepData sweepData, int subscanIndex)
        {
            // Partial or missing sweeps are ignored, so the stored readings keep their place in
            // the grid.
            if (sweepData == null || sweepData.TotalDataPoints != PointsPerSweep)
                return;
            for (ushort i = 0; i < sweepData.TotalDataPoints; i++)
            {
                // Each subscan fills its own block of PointsPerSweep slots. Points past the end of
                // the grid are dropped. A slot that already holds a reading moves 1/MovingAverage
                // of the way toward the new one.
                var index = i + PointsPerSweep * subscanIndex;
                if (index < _amplitudesDbm.Length)
                    _amplitudesDbm[index] = _amplitudesDbm[index] == -1000
                        ? sweepData.GetAmplitudeDBM(i)
                        : _amplitudesDbm[index] + (sweepData.GetAmplitudeDBM(i) - _amplitudesDbm[index]) / MovingAverage;
            }
        }

        internal SpectrumAnalysis.Core.Data.Scanning.SpectrumTrace LatestSpectrumTrace(int subscanIndex)
        {
            // The trace is flagged as in progress while a multi-subscan scan has not yet reached
            // its last subscan.
            var showProgress = _subscanStartStops.Count > 1 && subscanIndex < _subscanStartStops.Count - 1;
            // This is the number of points filled so far from the start of the requested range,
            // capped at the range length.
            var count = PointsPerSweep + PointsPerSweep * subscanIndex - _startIndex;
            if (count > _length)
                count = _length;
            return new SpectrumAnalysis.Core.Data.Scanning.SpectrumTrace(_frequenciesHz,
                (double[])_amplitudesDbm.Clone(), _startIndex, count, showProgress);
        }
    }
}
