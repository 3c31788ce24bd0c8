/*
 * A read-only view over parallel arrays of frequencies in Hz and amplitudes in dBm. A start index
 * and length select the part exposed by FrequenciesHz and AmplitudesDbm, while the All properties
 * expose the whole arrays. The range methods turn a frequency pair into array indices through
 * IndexOfFrequency and turn any failure into an empty span.
 */
using System;

namespace SpectrumAnalysis.Core.Data.Scanning
{
    public readonly struct SpectrumTrace
    {
        private readonly long[] _frequenciesHz;
        private readonly double[] _amplitudesDbm;
        private readonly int _startIndex;
        private readonly int _length;

        /// <summary>
        /// The whole frequency array becomes the window, so the amplitude array must be at least as
        /// long or building the AmplitudesDbm span throws.
        /// </summary>
        public SpectrumTrace(long[] frequenciesHz, double[] amplitudes)
        {
            _frequenciesHz = frequenciesHz;
            _amplitudesDbm = amplitudes;
            _startIndex = 0;
            _length = frequenciesHz.Length;
            IsPartialTrace = false;
        }

        public SpectrumTrace(long[] frequenciesHz, double[] amplitudes, int startIndex, int length, bool isPartialTrace = false)
        {
            _frequenciesHz = frequenciesHz;
            _amplitudesDbm = amplitudes;
            _startIndex = startIndex;
            _length = length;
            IsPartialTrace = isPartialTrace;
        }

        /// <summary>
        /// Frequencies given as doubles are copied into a new long array, each truncated toward
        /// zero, while the amplitude array is stored as passed.
        /// </summary>
        public SpectrumTrace(double[] frequenciesHz, double[] amplitudes, int startIndex, int length, bool isPartialTrace = false)
        {
            _frequenciesHz = new long[frequenciesHz.Length];
            for (int i = 0; i < _frequenciesHz.Length; i++)
            {
                _frequenciesHz[i] = (long)frequenciesHz[i];
            }
            _amplitudesDbm = amplitudes;
            _startIndex = startIndex;
            _length = length;
            IsPartialTrace = isPartialTrace;
        }

        public ReadOnlySpan<long> FrequenciesHz => new ReadOnlySpan<long>(_frequenciesHz, _startIndex, _length);

        public ReadOnlySpan<long> AllFrequenciesHz => _frequenciesHz;

        public ReadOnlySpan<double> AmplitudesDbm => new ReadOnlySpan<double>(_amplitudesDbm, _startIndex, _length);

        public ReadOnlySpan<double> AllAmplitudesDbm => _amplitudesDbm;

        public bool IsPartialTrace { get; }

        /// <summary>
        /// The span is cut from the full array, from the start frequency's index up to but not
        /// including the stop frequency's index. A reversed, equal or out-of-range pair yields an
        /// empty span instead of an exception.
        /// </summary>
        public ReadOnlySpan<long> FrequenciesHzFromRange(long startFrequencyHz, long stopFrequencyHz)
        {
            try
            {
                var (startIndex, stopIndex) = IndicesOfFrequencyRange(startFrequencyHz, stopFrequencyHz);
                return new ReadOnlySpan<long>(_frequenciesHz, startIndex, stopIndex - startIndex);
            }
            catch
            {
                return ReadOnlySpan<long>.Empty;
            }
        }

        public ReadOnlySpan<double> AmplitudesDbmFromRange(long startFrequencyHz, long stopFrequencyHz)
        {
            try
            {
                var (startIndex, stopIndex) = IndicesOfFrequencyRange(startFrequencyHz, stopFrequencyHz);
                return new ReadOnlySpan<double>(_amplitudesDbm, startIndex, stopIndex - startIndex);
            }
            catch
            {
                return ReadOnlySpan<double>.Empty;
            }
        }

        private Tuple<int, int> IndicesOfFrequencyRange(long startFrequencyHz, long stopFrequencyHz)
        {
            if (startFrequencyHz >= stopFrequencyHz)
            {
                throw new ArgumentException();
            }

            if (startFrequencyHz < _frequenciesHz[0] || stopFrequencyHz > _frequenciesHz[_frequenciesHz.Length - 1])
            {
                throw new ArgumentOutOfRangeException();
            }

            return new Tuple<int, int>(IndexOfFrequency(startFrequencyHz), IndexOfFrequency(stopFrequencyHz));
        }

        /// <summary>
        /// Assumes evenly spaced frequencies and uses the step between the first two. The division
        /// truncates, so with 100, 110, 120, ... Hz a frequency of 125 Hz maps to index 2.
        /// </summary>
        private int IndexOfFrequency(long frequencyHz)
        {
            var frequencyHzDiff = _frequenciesHz[1] - _frequenciesHz[0];
            return (int)((frequencyHz - _frequenciesHz[0]) / frequencyHzDiff);
        }
    }
}
