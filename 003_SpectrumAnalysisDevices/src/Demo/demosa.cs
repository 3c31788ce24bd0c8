/*
 * Declares the demo signal patterns, each with a display Description, and an internal saDeviceType
 * enumeration numbered from zero.
 */
using System;
using System.ComponentModel;
using System.Threading.Channels;
using SpectrumAnalysis.Core.Data;

internal enum saDeviceType
{
    saDeviceTypeNone = 0,
    saDeviceTypeSA44,
    saDeviceTypeSA44B,
    saDeviceTypeSA124A,
    saDeviceTypeSA124B
}

namespace SpectrumAnalysis.Devices.Demo
{
    public enum Pattern
    {
        [Description("No Signal")]
        None,
        [Description("Single Peak")]
        SinglePeak,
        [Description("Wi-Fi Channel")]
        WiFi,
        [Description("FM Stations")]
        FM,
        [Description("Digital TV Channel")]
        DTV,
    }
}
