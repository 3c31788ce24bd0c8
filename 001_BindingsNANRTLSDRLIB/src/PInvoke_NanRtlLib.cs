/*
 * Declares the native entry points of a spectrum-scanning library as static extern methods, so
 * managed code calls them directly on PInvoke_NanRtlLib. Each method matches the C prototype
 * written above it. Status and counts come back as a uint, and data comes back through buffers the
 * caller allocates. The int64 and int32 arrays of GetScanData and GetSubscanData are blittable, so
 * the native side writes into the managed arrays in place, and each array must hold at least the
 * size the caller passes. The StringBuilder parameters are marshaled as ANSI character buffers
 * sized by the builder's capacity, so the caller must give each builder room for the string the
 * library writes. The WM_NAN_* functions take a window message ID and return nothing.
 */
using System;
using System.Text;

using System.Runtime.InteropServices;

namespace Bindings_NAN_RTLSDRLIB
{
    // Route P/Invoke calls to:
    // nan-rtl-lib-v2.dll

    public class PInvoke_NanRtlLib
    {
        /// <summary>
        /// Every DllImport here names this file. The runtime looks for it through the normal DLL
        /// search on the first call to any of these methods, so a missing DLL or entry point shows
        /// up then, as DllNotFoundException or EntryPointNotFoundException, and not at startup.
        /// Calling nanrtl_ForceDllToLoad early makes that load happen at a moment the caller
        /// chooses.
        /// </summary>
        const string c_strInterfaceDLL = "nan-rtl-lib-v2.dll";

        #region Interface Functions

        // uint32_t nanrtl_ForceDllToLoad();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_ForceDllToLoad();

        // uint32_t nanrtl_SetIsGuiReady(const int32_t bTrueFalse);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_SetIsGuiReady(int iTrueFalse);

        // uint32_t nanrtl_Open(HWND hwndMainForm);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_Open(IntPtr hwndMainForm);

        // uint32_t nanrtl_Close();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_Close();

        // uint32_t nanrtl_IsAvailable();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_IsAvailable();

        // uint32_t nanrtl_IsScanning();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_IsScanning();

        // uint32_t nanrtl_GetErrorCode();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetErrorCode();

        // uint32_t nanrtl_GetCurrentTune();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetCurrentTune();

        // uint32_t nanrtl_GetTuneCount();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetTuneCount();

        // uint32_t nanrtl_StopDaqThread();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_StopDaqThread();

        // uint32_t nanrtl_StartDaqThread(const int32_t gain_index, const int32_t start_mhz, const int32_t stop_mhz, const int32_t tune_step_hz, const int32_t real_time_persistence_time_ms, const int32_t real_time_persistence_alpha, const int32_t dc_suppress);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_StartDaqThread(int gain_index, int start_mhz, int stop_mhz, int tune_step_hz, int real_time_persistence_time_ms, int real_time_persistence_alpha, int dc_suppress);

        // uint32_t nanrtl_GetScanData(int64_t ai64FreqsHz[], int32_t aiSignalStrengthsDbm[], const uint32_t uiMaxSize);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetScanData(Int64[] ai64FreqsHz, int[] aiSignalStrengthsDbm, int iMaxSize);

        // uint32_t nanrtl_GetSubscanData(int64_t ai64FreqsHz[], int32_t aiSignalStrengthsDbm[], const uint32_t uiMaxSize);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetSubscanData(Int64[] ai64FreqsHz, int[] aiSignalStrengthsDbm, int iMaxSize);

        // uint32_t nanrtl_CheckDongle();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_CheckDongle();

        // uint32_t nanrtl_GetDeviceCount();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetDeviceCount();

        // uint32_t nanrtl_GetCanBeOpened();
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetCanBeOpened();

        // uint32_t nanrtl_GetVendor(char* acVendor);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetVendor(StringBuilder acVendor);

        // uint32_t nanrtl_GetProduct(char* acProduct);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetProduct(StringBuilder acProduct);

        // uint32_t nanrtl_GetSerialNumber(char* acSerialNumber);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetSerialNumber(StringBuilder acSerialNumber);

        // uint32_t nanrtl_GetDeviceName(char* acDeviceName);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_GetDeviceName(StringBuilder acDeviceName);

        // void nanrtl_WM_NAN_SUBSCAN_COMPLETED(UINT uiMessageID);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern void nanrtl_WM_NAN_SUBSCAN_COMPLETED(uint uiMessageID);

        // void nanrtl_WM_NAN_SCANDATA_COMPLETED(UINT uiMessageID);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern void nanrtl_WM_NAN_SCANDATA_COMPLETED(uint uiMessageID);

        // void nanrtl_WM_NAN_DEVICEUNHEALTHY(UINT uiMessageID);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern void nanrtl_WM_NAN_DEVICEUNHEALTHY(uint uiMessageID);

        // void nanrtl_WM_NAN_NONFATALERROR(UINT uiMessageID);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern void nanrtl_WM_NAN_NONFATALERROR(uint uiMessageID);

        // void nanrtl_WM_NAN_RETUNEFAILED(UINT uiMessageID);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern void nanrtl_WM_NAN_RETUNEFAILED(uint uiMessageID);


        #endregion
    }
}
