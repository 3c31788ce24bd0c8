/*
 * P/Invoke bindings to the native "rtlsdr" library, all declared with the cdecl calling
 * convention. rtlsdr_open yields the device handle that every other call takes, and rtlsdr_close
 * releases it. Only the device-name lookup is wrapped, turning the native string pointer into a
 * managed string.
 */
using System;
using System.Runtime.InteropServices;

namespace SpectrumAnalysis.Devices.RtlSdr;

internal class NativeMethods
{
    /// <summary>
    /// Every import resolves against this one library name through the runtime's normal
    /// native-library probing.
    /// </summary>
    private const string RtlSdrLibrary = "rtlsdr";
        
    /// <summary>
    /// The raw import is private and renamed so the public wrapper further down can keep the native
    /// name while returning a string instead of a pointer.
    /// </summary>
    [DllImport(RtlSdrLibrary, EntryPoint = "rtlsdr_get_device_name", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr _rtlsdr_get_device_name(uint index);
    
    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint rtlsdr_get_device_count();
    
    /// <summary>
    /// On success the out parameter receives the handle that the other calls expect.
    /// </summary>
    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_open(out IntPtr dev, uint index);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_close(IntPtr dev);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint rtlsdr_set_center_freq(IntPtr dev, uint freq);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint rtlsdr_get_center_freq(IntPtr dev);

    /// <summary>
    /// [In, Out] makes the marshaler copy back the gain values the native code writes into the
    /// array.
    /// </summary>
    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_get_tuner_gains(IntPtr dev, [In, Out] int[] gains);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_set_tuner_gain_mode(IntPtr dev, bool manual);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_set_tuner_gain(IntPtr dev, int gain);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_get_tuner_gain(IntPtr dev);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_set_sample_rate(IntPtr dev, uint rate);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint rtlsdr_get_sample_rate(IntPtr dev);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_set_agc_mode(IntPtr dev, bool enabled);

    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_reset_buffer(IntPtr dev);

    /// <summary>
    /// The buffer is unmanaged memory of at least len bytes, and nRead reports how many bytes were
    /// filled.
    /// </summary>
    [DllImport(RtlSdrLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int rtlsdr_read_sync(IntPtr dev, IntPtr buf, int len, out int nRead);

    /// <summary>
    /// Marshal.PtrToStringAnsi copies the native string into a new managed string and returns null
    /// when the pointer is IntPtr.Zero.
    /// </summary>
    public static string rtlsdr_get_device_name(uint index)
    {
        var str = _rtlsdr_get_device_name(index);
        string managedString = Marshal.PtrToStringAnsi(str);
        return managedString;
    }
}
