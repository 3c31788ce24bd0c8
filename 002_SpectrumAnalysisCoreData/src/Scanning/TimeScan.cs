using System;
using System.Collections.Generic;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace SpectrumAnalysis.Core.Data.Scanning
{
    public class TimeScan
    {
        private readonly double[] _frequencyDomainAmplitudes;
        private readonly Complex[] _iqData;
        private readonly double[] _iSamples;
        private readonly double[] _qSamples;

        /// <summary>
        /// All four buffers and the window get sampleCount entries. A window of another size set
        /// later is skipped by Window.Apply, which then leaves the samples unscaled.
        /// </summary>
        public TimeScan(int sampleCount, double maxIqValue, WindowName windowName = WindowName.None)
        {
            _iqData = new Complex[sampleCount];
            _iSamples = new double[sampleCount];
            _qSamples = new double[sampleCount];
            _frequencyDomainAmplitudes = new double[sampleCount];
            MaxIqValue = maxIqValue;
            SampleCount = sampleCount;
            WindowFunction = Window.FromName(windowName, sampleCount);
        }

        public int SampleCount { get; }

        public double MaxIqValue { get; }

        public Window WindowFunction { get; set; }

        /// <summary>
        /// Expects two bytes per 16-bit value and SampleCount values in each array. On a size
        /// mismatch it returns the previous buffer unchanged. Each value is divided by MaxIqValue,
        /// so 16384 with a MaxIqValue of 32768 becomes 0.5.
        /// </summary>
        public IReadOnlyList<Complex> Update(byte[] iBytes, byte[] qBytes)
        {
            if (iBytes.Length < SampleCount * 2 || qBytes.Length != SampleCount * 2)
            {
                return _iqData;
            }

            for (var i = 0; i < SampleCount; i++)
            {
                _iSamples[i] = BitConverter.ToInt16(iBytes, i * 2) / MaxIqValue;
                _qSamples[i] = BitConverter.ToInt16(qBytes, i * 2) / MaxIqValue;
            }
            WindowFunction?.Apply(_iSamples, _qSamples);

            for (var i = 0; i < SampleCount; i++)
            {
                _iqData[i] = new Complex(_iSamples[i], _qSamples[i]);
            }

            return _iqData;
        }

        public IReadOnlyList<Complex> Update(byte[] iqBytes)
        {
            if (iqBytes.Length != SampleCount * 4)
            {
                return _iqData;
            }

            for (var i = 0; i < SampleCount; i++)
            {
                _iSamples[i] = BitConverter.ToInt16(iqBytes, i * 4) / MaxIqValue;
                _qSamples[i] = BitConverter.ToInt16(iqBytes, i * 4 + 2) / MaxIqValue;
            }
            WindowFunction?.Apply(_iSamples, _qSamples);

            for (var i = 0; i < SampleCount; i++)
            {
                _iqData[i] = new Complex(_iSamples[i], _qSamples[i]);
            }

            return _iqData;
        }

        public IReadOnlyList<Complex> UpdateRtlSdr(byte[] bytes)
        {
            var iq = new double[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                iq[i] = (bytes[i] - 127.4d) / 128.0d;
            }

            RemoveDc1(iq);
            RemoveDc2(iq);

            for (var i = 0; i < SampleCount; i++)
            {
                _iSamples[i] = iq[i * 2 + 0];
                _qSamples[i] = iq[i * 2 + 1];
            }
            WindowFunction?.Apply(_iSamples, _qSamples);

            for (var i = 0; i < SampleCount; i++)
            {
                _iqData[i] = new Complex(_iSamples[i], _qSamples[i]);
            }

            return _iqData;
        }
        
        /// <summary>
        /// Copies the first SampleCount samples as given, with no scaling or windowing.
        /// </summary>
        public IReadOnlyList<Complex> UpdateHackRf(Complex[] iqData)
        {
            for (var i = 0; i < SampleCount; i++)
            {
                _iqData[i] = iqData[i];
            }

            return _iqData;
        }

        private static void RemoveDc1(IList<double> data)
        {
            var dc = 0d;
            for (var i = 0; i < data.Count; i += 2)
            {
                dc += data[i];
            }

            // The mean of the I values at the even indices.
            dc /= (data.Count + 1) / 2;
            if (dc == 0)
            {
                return;
            }

            for (var i = 0; i < data.Count; i += 2)
            {
                data[i] -= dc;
            }
        }

        /// <summary>
        /// Works on the odd-indexed entries, which hold Q. The divisor counts them, so five entries
        /// give two.
        /// </summary>
        private static void RemoveDc2(IList<double> data)
        {
            var dc = 0d;
            for (var i = 1; i < data.Count; i += 2)
            {
                dc += data[i];
            }

            // The mean of the Q values at the odd indices.
            dc /= data.Count / 2;
            if (dc == 0)
            {
                return;
            }

            for (var i = 1; i < data.Count; i += 2)
            {
                data[i] -= dc;
            }
        }

        /// <summary>
        /// Fourier.Forward works in place, so afterwards the buffer holds the spectrum rather than
        /// samples. Output i reads bin i + N/2 in the first half and i - N/2 in the second, putting
        /// negative frequencies first: for N = 8, i = 0 reads bin 4 and i = 4 reads bin 0. Each
        /// value is 20·log10 of the bin magnitude divided by N.
        /// </summary>
        public double[] CalculateFrequencyDomainAmplitudes()
        {
            Fourier.Forward(_iqData);

            for (var i = 0; i < _iqData.Length; i++)
            {
                var j = i < _iqData.Length / 2 ? i + _iqData.Length / 2 : i - _iqData.Length / 2;
                _frequencyDomainAmplitudes[i] = 20 * Math.Log10(_iqData[j].Magnitude / _iqData.Length);
            }

            return _frequencyDomainAmplitudes;
        }

        /// <summary>
        /// Copies the first length samples, removes the complex mean, applies a Blackman-Harris
        /// window, then transforms. The shift matches CalculateFrequencyDomainAmplitudes. The log
        /// expression 10·log2(p)/log2(10) equals 10·log10(p) for each scaled bin's power p, which
        /// is the same scale as 20·log10 of its magnitude.
        /// </summary>
        public static double[] CalculateAmplitudes(Complex[] iqData, int length)
        {
            var iqDataVar = new Complex[length];
            var amplitude = new double[length];
            var win = Window.FromName(WindowName.Blackman_Harris, length);

            Array.Copy(iqData, iqDataVar, length);
            RemoveDc(iqDataVar);
            win.Apply(iqDataVar);
            Fourier.Forward(iqDataVar);
            for (var i = 0; i < length; i++)
            {
                var j = i < length / 2 ? i + length / 2 : i - length / 2;
                var real = iqDataVar[j].Real / length;
                var imaginary = iqDataVar[j].Imaginary / length;
                var amplitudeDbm = Math.Log(real * real + imaginary * imaginary, 2) * 10 / Math.Log(10, 2);

                amplitude[i] = amplitudeDbm;
            }

            return amplitude;
        }

        private static void RemoveDc(IList<Complex> iqData)
        {
            if (iqData.Count == 0)
            {
                return;
            }

            var reals = 0d;
            var imags = 0d;
            foreach (var c in iqData)
            {
                reals += c.Real;
                imags += c.Imaginary;
            }

            var realOffset = reals / iqData.Count;
            var imagOffset = imags / iqData.Count;

            for (var i = 0; i < iqData.Count; i++)
            {
                iqData[i] = new Complex(iqData[i].Real - realOffset, iqData[i].Imaginary - imagOffset);
            }
        }

        public IList<Complex> DoFft()
        {
            var fftData = new Complex[_iqData.Length];
            Array.Copy(_iqData, fftData, _iqData.Length);

            Fourier.Forward(fftData);

            return fftData;
        }

        /// <summary>
        /// Returns a shifted copy with the second half of the bins moved ahead of the first. DoFft
        /// works on its own copy, so the internal buffer is left as it was.
        /// </summary>
        public IList<Complex> DoFftAndShift()
        {
            var fftData = DoFft();

            var fftDataShifted = new Complex[fftData.Count];
            for (var i = 0; i < fftDataShifted.Length; i++)
            {
                var j = i < fftData.Count / 2 ? i + fftData.Count / 2 : i - fftData.Count / 2;
                fftDataShifted[i] = fftData[j];
            }

            return fftDataShifted;
        }
    }
}
