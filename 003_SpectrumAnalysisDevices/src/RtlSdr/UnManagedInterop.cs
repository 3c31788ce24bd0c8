/*
 * Bridges a native RTL-SDR library's callback into flags that managed code can poll. The
 * constructor registers Handler with the library. When a subscan completes, Handler copies its
 * data into the shared static buffers and sets ReceivedSubscan; when a full scan completes, it
 * prepares the data, sets ReceivedFullScan and tells the library it may start the next scan. A
 * consumer waits on those flags, reads the data and clears them. The buffers, delegate and
 * reentrancy flag are static, so a second instance replaces the first one's registration.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Bindings_NAN_RTLSDRLIB;

namespace SpectrumAnalysis.Devices.RtlSdr
{
    public class UnManagedInterop
    {
        private delegate int Callback(int iMsgID, int iParam);

        // Declare a global variable to store the delegate instance
        private static Callback mInstance;

        [DllImport("nan-rtl-lib-v2.dll", EntryPoint = "nanrtl_SetCallback")]
        private static extern void nanrtl_SetCallback(Callback fn);

        /// <summary>
        /// Shared buffers the subscan handler fills; 72000 is also the capacity passed to the
        /// native copy, and g_iCount_RealTimeScanResults holds how many entries it wrote.
        /// </summary>
        public static long[] g_ai64RealTimeFreqsHz = new long[72000];
        public static int[] g_aiRealTimeSignalStrengthsDbm = new int[72000];
        public static int[] g_aiRealTimeParams = new int[10];
        public static int g_iCount_RealTimeScanResults = 0;

        private static volatile bool s_bDoUpdateTextData = false;
        public static bool DoUpdateTextData { get => s_bDoUpdateTextData; set => s_bDoUpdateTextData = value; }
        private static bool s_bIsHandlerCurrentlyExecuting = false;
        /// <summary>
        /// Marked volatile so a thread polling these flags sees the handler's writes.
        /// </summary>
        volatile bool _receivedSubscan = false;
        public bool ReceivedSubscan { get => _receivedSubscan; set => _receivedSubscan = value; }

        volatile bool _receivedFullScan = false;
        public bool ReceivedFullScan { get => _receivedFullScan; set => _receivedFullScan = value; }

        public UnManagedInterop()
        {
            // Holding the delegate in a static field keeps it from being garbage-collected while
            // native code holds a pointer to it.
            mInstance = Handler;
            nanrtl_SetCallback(mInstance);
        }

        private int Handler(int iMsgID, int iParam)
        {
            int r = 0;

            try
            {
                // A message that arrives while another is being handled is dropped and answered
                // with 0.
                if (s_bIsHandlerCurrentlyExecuting)
                {
                    r = 0;
                    return r;
                }
                s_bIsHandlerCurrentlyExecuting = true;

                if (iMsgID == (int) Bindings_NAN_RTLSDRLIB.WIN32.WM_NAN_SUBSCAN_COMPLETED)
                {
                    try
                    {

                        int iCount_TunesInThisScan; int idx_CurrentTune;
                        iCount_TunesInThisScan = (int)PInvoke_NanRtlLib.nanrtl_GetTuneCount();
                        idx_CurrentTune = (int)PInvoke_NanRtlLib.nanrtl_GetCurrentTune();

                        g_iCount_RealTimeScanResults = (int)PInvoke_NanRtlLib.nanrtl_GetSubscanData(g_ai64RealTimeFreqsHz, g_aiRealTimeSignalStrengthsDbm, 72000);
                        // The arrays and count are passed by ref, so the helper may replace or
                        // adjust them before the flag is raised.
                        WorkerThread.data_rtlsdr_FixGaps(ref g_ai64RealTimeFreqsHz,
                                                         ref g_aiRealTimeSignalStrengthsDbm,
                                                         ref g_iCount_RealTimeScanResults);


                        // Raised only after the buffers are filled, so a reader that sees the flag
                        // gets the finished data.
                        _receivedSubscan = true;
                    }
                    catch (Exception ex)
                    {
                        Trace.Assert(false);
                        r = 0;
                        return r;  // ABORT on error...
                    }

                    r = 0;
                    return r;
                }

                // Unhealthy-device, retune-failure and nonfatal-error messages are acknowledged
                // and otherwise ignored.
                if (iMsgID == (int) Bindings_NAN_RTLSDRLIB.WIN32.WM_NAN_DEVICEUNHEALTHY)
                {
                    r = 0;
                    return r;
                }

                if (iMsgID == (int) Bindings_NAN_RTLSDRLIB.WIN32.WM_NAN_RETUNEFAILED)
                {
                    r = 0;
                    return r;
                }

                if (iMsgID == (int) Bindings_NAN_RTLSDRLIB.WIN32.WM_NAN_NONFATALERROR)
                {
                    r = 0;
                    return r;
                }

                if (iMsgID == (int) Bindings_NAN_RTLSDRLIB.WIN32.WM_NAN_SCANDATA_COMPLETED)
                {
                    try
                    {
                        Bindings_NAN_RTLSDRLIB.WorkerThread.PrepData(false);

                        // Marks the prepared full scan as ready; only after that is the library
                        // allowed to start the next scan.
                        _receivedFullScan = true;

                        // we NOW can start a new scan into our buffer
                        PInvoke_NanRtlLib.nanrtl_SetIsGuiReady(1);

                        Bindings_NAN_RTLSDRLIB.DeviceRTLSDR.Counter_CompletedScans++;
                    }
                    catch (Exception ex)
                    {
                        Trace.Assert(false);
                        r = 0;
                        return r; // ABORT on error...
                    }
                    r = 0;
                    return r;
                }

                // drop thru default
                r = 0;
                return r;
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Runs on every exit, including the early returns and exceptions, so the guard
                // never stays set; every path returns 0.
                s_bIsHandlerCurrentlyExecuting = false;
            }


            return r;
        }

    }

}
