/*
 * Describes one transfer as a raw byte buffer pointer, its buffer and valid lengths, and device
 * and context handles.
 */
using System;

namespace SpectrumAnalysis.Devices.HackRF
{
    public struct hackrf_transfer
    {
        public IntPtr device;
        public unsafe byte* buffer;
        public int buffer_length;
        public int valid_length;
        public IntPtr rx_ctx;
        public IntPtr tx_ctx;
    }
}
