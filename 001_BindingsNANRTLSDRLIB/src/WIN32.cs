namespace Bindings_NAN_RTLSDRLIB
{
    /// <summary>
    /// The window-message ids, above WM_USER (0x0400), that nan-rtl-lib-v2 calls back with.
    /// </summary>
    public static class WIN32
    {
        public const uint WM_NAN_SUBSCAN_COMPLETED = 0x0400 + 1;
        public const uint WM_NAN_SCANDATA_COMPLETED = 0x0400 + 2;
        public const uint WM_NAN_DEVICEUNHEALTHY = 0x0400 + 3;
        public const uint WM_NAN_NONFATALERROR = 0x0400 + 4;
        public const uint WM_NAN_RETUNEFAILED = 0x0400 + 5;
    }
}
