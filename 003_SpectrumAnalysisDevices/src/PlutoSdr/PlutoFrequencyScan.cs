/*
 * Builds a frequency grid of overlapping hardware subscans that covers a requested span, then
 * merges per-subscan amplitude readings into one trace. WithOverlappingSubscans picks a
 * power-of-two point count per subscan and lays out the subscan centers. It keeps only the middle
 * points of each subscan and records which slice of the grid falls inside the requested span.
 * UpdateAmplitudes fills each subscan's block of the shared amplitude array, copying on the first
 * full pass and averaging afterwards. LatestSpectrumTrace and FrequenciesHz expose only the
 * requested slice.
 */
using System;
using System.Collections.Generic;
using SpectrumAnalysis.Core.Data.Scanning;

namespace SpectrumAnalysis.Devices.PlutoSdr
{
    internal class PlutoFrequencyScan
    {
        private readonly double[] _amplitudesDbm;
        private readonly int _firstIndexInScanToUse;
        private readonly int _firstIndexInSubscanToUse;
        private readonly double[] _frequenciesHz;
        private readonly int _pointsPerScanToUse;

        private readonly int _pointsPerSubscanToUse;

        /// <summary>
        /// Stays true until the last subscan index has been written once, so the first pass
        /// replaces the -1000 placeholders instead of averaging toward them.
        /// </summary>
        private bool _isFirstScan = true;
        private volatile int _videoAverage = 5;

        private PlutoFrequencyScan(double[] subscanCentersHz, double[] frequenciesHz, double subscanSpanHz,
            int pointsPerSubscan, int pointsPerSubscanToUse, int firstIndexInSubscanToUse, int pointsPerScanToUse,
            int firstIndexInScanToUse)
        {
            SubscanCentersHz = subscanCentersHz;
            _frequenciesHz = frequenciesHz;
            _amplitudesDbm = new double[_frequenciesHz.Length];
            // -1000 dBm marks slots that no subscan has filled yet.
            for (var i = 0; i < _amplitudesDbm.Length; i++)
                _amplitudesDbm[i] = -1000;
            SubscanSpanHz = subscanSpanHz;
            PointsPerSubscan = pointsPerSubscan;
            _pointsPerSubscanToUse = pointsPerSubscanToUse;
            _firstIndexInSubscanToUse = firstIndexInSubscanToUse;
            _pointsPerScanToUse = pointsPerScanToUse;
            _firstIndexInScanToUse = firstIndexInScanToUse;
        }

        internal IReadOnlyList<double> SubscanCentersHz { get; }

        internal double SubscanSpanHz { get; }

        internal int PointsPerSubscan { get; }

        /// <summary>
        /// Covers only the points from the first one at or above the requested start to the last
        /// one at or below the requested end.
        /// </summary>
        internal ReadOnlySpan<double> FrequenciesHz =>
            new ReadOnlySpan<double>(_frequenciesHz, _firstIndexInScanToUse, _pointsPerScanToUse);

        internal int VideoAverage
        {
            get => _videoAverage;
            set => _videoAverage = value;
        }

        public static PlutoFrequencyScan WithOverlappingSubscans(
            long centerFreqHz,
            long spanHz,
            long rbwHz,
            (long, long) frequencyLimitsHz,
            (long, long) spanLimitsHz,
            double fractionOfSubscansToUse
        )
        {
            var subscanSpanHz = (double)spanLimitsHz.Item2; // the max scan width the hardware can do
            // With fractionOfSubscansToUse = 0.8 and a 20 MHz subscan, this is 4 MHz. It also sets
            // the overlap when stepping the centers below.
            var assumedCenterSpanHz = subscanSpanHz * (1 - fractionOfSubscansToUse);
            var leftmostSubscanCenterHz = centerFreqHz - spanHz / 2d - assumedCenterSpanHz / 2;
            // Example: a 20 MHz subscan at 100 kHz RBW needs 201 points, which rounds up to 256,
            // giving subscanRbw = 20e6 / 255, about 78.4 kHz.
            var pointsPerSubscanMinimal = (long)(subscanSpanHz / rbwHz) + 1;

            // the hardware FFT size is the next power of 2 of the minimal point count
            var firstPowerOfTwo = 1;
            while (firstPowerOfTwo < pointsPerSubscanMinimal)
                firstPowerOfTwo <<= 1;

            var pointsPerSubscan = firstPowerOfTwo;
            var subscanRbw = subscanSpanHz / (pointsPerSubscan - 1); // always smaller or equal to rbw
            var rightmostSubscanCenterHz = leftmostSubscanCenterHz + subscanSpanHz / 2;
            var subscanCenters = new List<double>(new[] { rightmostSubscanCenterHz });
            // Adds centers one step apart until the latest subscan's left edge plus
            // assumedCenterSpanHz reaches the end of the requested span. The list always holds at
            // least the first center.
            while (rightmostSubscanCenterHz - subscanSpanHz / 2 + assumedCenterSpanHz <
                   centerFreqHz + spanHz / 2)
            {
                rightmostSubscanCenterHz += subscanSpanHz - assumedCenterSpanHz + subscanRbw;
                subscanCenters.Add(rightmostSubscanCenterHz);
            }

            var frequencies = new List<double>(subscanCenters.Count * pointsPerSubscan);
            // fraction is the number of points trimmed from each edge of a subscan. With 256
            // points and 0.5 used, 64 are trimmed on each side and 128 are kept, starting at index
            // 64.
            var fraction = pointsPerSubscan * ((1.0 - fractionOfSubscansToUse) / 2.0);
            var pointsPerSubscanToUse = (int)Math.Ceiling((double)pointsPerSubscan - fraction - fraction);
            foreach (var subscanCenterHz in subscanCenters)
            {
                var subscanStartHz = subscanCenterHz - subscanSpanHz / 2;
                for (var i = 0; i < pointsPerSubscanToUse; i++)
                {
                    var freqHz = subscanStartHz + (i + fraction) * subscanRbw;
                    frequencies.Add(freqHz);
                }
            }

            // BinarySearch returns the complement of the insertion point when the value is absent,
            // so the start rounds up to the next grid point and the end rounds down to the
            // previous one.
            var firstIndex = frequencies.BinarySearch(centerFreqHz - spanHz / 2);
            firstIndex = firstIndex < 0 ? ~firstIndex : firstIndex;
            var lastIndex = frequencies.BinarySearch(centerFreqHz + spanHz / 2);
            lastIndex = lastIndex < 0 ? ~lastIndex - 1 : lastIndex;
            var firstIndexToUse = (int)Math.Ceiling(fraction);
            return new PlutoFrequencyScan(subscanCenters.ToArray(), frequencies.ToArray(), subscanSpanHz,
                pointsPerSubscan,
                pointsPerSubscanToUse, firstIndexToUse, lastIndex - firstIndex + 1, firstIndex);
        }

        /// <summary>
        /// Returns the largest span rbwHz * (points - 1), with points a power of two, that stays
        /// strictly below the maximum span, together with that point count. Example: rbw 1 MHz and
        /// max 20 MHz tries 0, 1, 3, 7, 15 and 31 MHz, and returns (15 MHz, 16).
        /// </summary>
        public static (long, int) SpanForRbw(long rbwHz, (long, long) spanLimitsHz)
        {
            (long, int) best = (0, 0);
            var pow = 1;
            for (long span = 0; span < spanLimitsHz.Item2; span = rbwHz * (pow - 1))
            {
                best = (span, pow);
                pow <<= 1;
            }

            return best;
        }

        public void UpdateAmplitudes(double[] subscanAmplitudesDbm, int subscanIndex)
        {
            // Readings of the wrong length, or for an unknown subscan, are ignored without error.
            if (subscanAmplitudesDbm.Length != PointsPerSubscan)
                return;

            if (subscanIndex < 0 || subscanIndex >= SubscanCentersHz.Count)
                return;

            for (var i = _firstIndexInSubscanToUse;
                 i < _firstIndexInSubscanToUse + _pointsPerSubscanToUse;
                 i++)
            {
                // Maps the kept window of subscan k onto its own block: i starts at the trimmed
                // start, and k * _pointsPerSubscanToUse is the block offset. Slots past the array
                // end are skipped.
                var index = i - _firstIndexInSubscanToUse + _pointsPerSubscanToUse * subscanIndex;
                if (index < 0 || index >= _amplitudesDbm.Length)
                    continue;
                if (_isFirstScan)
                {
                    _amplitudesDbm[index] = subscanAmplitudesDbm[i];
                }
                else
                {
                    // Exponential average: an old value of -80, a new reading of -70 and
                    // _videoAverage 5 give -78.
                    _amplitudesDbm[index] += (subscanAmplitudesDbm[i] - _amplitudesDbm[index]) / _videoAverage;
                }
            }

            if (_isFirstScan && subscanIndex == SubscanCentersHz.Count - 1)
                _isFirstScan = false;
        }

        internal SpectrumTrace LatestSpectrumTrace()
        {
            return new SpectrumTrace(_frequenciesHz, _amplitudesDbm, _firstIndexInScanToUse, _pointsPerScanToUse,
                false);
        }
    }
}
