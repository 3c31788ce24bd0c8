using System;

namespace Bindings_NAN_RTLSDRLIB
{
    /// <summary>
    /// The one dongle behind nan-rtl-lib-v2: its sweep limits and the results of the last
    /// completed sweep. All state is static, like WorkerThread's.
    /// </summary>
    public static class DeviceRTLSDR
    {
        /// <summary>
        /// The most entries nanrtl_GetScanData may write; UnManagedInterop's buffers hold as many.
        /// </summary>
        public const int MAX_NUM_SWEEP_BUCKETS = 72000;

        /// <summary>
        /// The size that ResetSpectrumAmplitudes allocates. It is not below 12,000, a 300 MHz sweep
        /// at 25 kHz, so such a sweep reaches RtlSdrDevice's grid without being condensed.
        /// </summary>
        public const int NUM_SWEEP_BUCKETS_Display = 42000;

        public static long NBucketsThisTrace = 0;
        public static int ScanBaselineValue_dBm = 0;
        public static int Counter_CompletedScans = 0;
        public static int[] RawSignalStrengths = null;
        public static SimpleBucketResults SimpleBucketResults_Current = new SimpleBucketResults();

        /// <summary>
        /// The median of the current display amplitudes; the last baseline while there are none.
        /// </summary>
        public static int GetScanBaselineValue()
        {
            if (NBucketsThisTrace < 1 || WorkerThread.s_aiAmplitudeValues_dBm == null)
            {
                return ScanBaselineValue_dBm;
            }

            return WorkerThread.ComputeMedian(WorkerThread.s_aiAmplitudeValues_dBm, (int)NBucketsThisTrace);
        }

        /// <summary>
        /// Registers the message ids the library calls back with, opens it and launches the worker
        /// thread, which stays alive for as long as the program runs.
        /// </summary>
        public static void Open()
        {
            PInvoke_NanRtlLib.nanrtl_WM_NAN_SUBSCAN_COMPLETED(WIN32.WM_NAN_SUBSCAN_COMPLETED);
            PInvoke_NanRtlLib.nanrtl_WM_NAN_SCANDATA_COMPLETED(WIN32.WM_NAN_SCANDATA_COMPLETED);
            PInvoke_NanRtlLib.nanrtl_WM_NAN_DEVICEUNHEALTHY(WIN32.WM_NAN_DEVICEUNHEALTHY);
            PInvoke_NanRtlLib.nanrtl_WM_NAN_NONFATALERROR(WIN32.WM_NAN_NONFATALERROR);
            PInvoke_NanRtlLib.nanrtl_WM_NAN_RETUNEFAILED(WIN32.WM_NAN_RETUNEFAILED);

            PInvoke_NanRtlLib.nanrtl_Open(IntPtr.Zero);

            WorkerThread.Launch_AlwaysRunningThreadProc("", 0);
        }
    }
}
