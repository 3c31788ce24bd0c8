using System;
using System.Text;

using System.Runtime.InteropServices;

namespace Bindings_NAN_RTLSDRLIB
{
    // Route P/Invoke calls to:
    // nan-rtl-lib-v2.dll

    public class PInvoke_NanRtlLib
    {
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

        // uint32_t nanrtl_StartDaqThread(const int32_t iScanMode, const int32_t iStartFreqMHz, const int32_t iEndFreqMHz, const int32_t iStepHZ, const int32_t iGain, const int32_t iIntervalSec, const int32_t iSingleScan);
        [DllImport(c_strInterfaceDLL, CharSet = CharSet.Ansi)]
        public static extern uint nanrtl_StartDaqThread(int iScanMode, int iStartFreqMHz, int iEndFreqMHz, int iStepHZ, int iGain, int iIntervalSec, int iSingleScan);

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
