// Stand-in for the Signal Hound SA44/SA124 API wrapper and an SA124B, which can't be had here.
// It holds only the constants and calls that SignalHoundSaDevice makes, and uses the
// saDeviceType that demosa.cs holds. The configure calls keep the center, span, RBW and reference
// level and answer errors where an SA124B can't do it (100 kHz - 12.4 GHz, RBW 0.1 Hz - 250 kHz);
// their other arguments are not kept, and saConfigAcquisition, saConfigRBWShape and
// saConfigGainAtten ignore theirs. A sweep measures SimulatedAnalyzer over the configured points,
// one RBW apart.
using System;

internal enum saStatus
{
    saInvalidParameterErr = -2,
    saDeviceNotOpenErr = -1,
    saNoError = 0
}

internal static class sa_api
{
    public const int SA_AVERAGE = 1;
    public const int SA_LOG_SCALE = 0;
    public const int SA_RBW_SHAPE_FLATTOP = 1;
    public const int SA_AUTO_ATTEN = -1;
    public const int SA_AUTO_GAIN = -1;
    public const int SA_SWEEPING = 0;

    private const double MinFrequencyHz = 100e3;
    private const double MaxFrequencyHz = 12.4e9;
    private const double MinRbw = 0.1;
    private const double MaxRbw = 250e3;

    private static readonly SimulatedAnalyzers<saStatus> Analyzers = new(saStatus.saDeviceNotOpenErr);

    private static saStatus With(int device, Func<SimulatedAnalyzer, saStatus> action) => Analyzers.With(device, action);

    public static saStatus saOpenDevice(ref int device)
    {
        device = Analyzers.Open();
        return saStatus.saNoError;
    }

    public static saStatus saCloseDevice(int device) => Analyzers.Close(device) ? saStatus.saNoError : saStatus.saDeviceNotOpenErr;

    public static saStatus saGetDeviceType(int device, ref saDeviceType type)
    {
        var status = With(device, d => saStatus.saNoError);
        type = status == saStatus.saNoError ? saDeviceType.saDeviceTypeSA124B : saDeviceType.saDeviceTypeNone;
        return status;
    }

    public static saStatus saAbort(int device) => With(device, d =>
    {
        d.Initiated = false;
        return saStatus.saNoError;
    });

    public static saStatus saConfigAcquisition(int device, int detector, int scale) => With(device, d => saStatus.saNoError);

    public static saStatus saConfigCenterSpan(int device, double center, double span) => With(device, d =>
    {
        if (span <= 0 || center - span / 2 < MinFrequencyHz || center + span / 2 > MaxFrequencyHz)
        {
            return saStatus.saInvalidParameterErr;
        }

        (d.Center, d.Span) = (center, span);
        return saStatus.saNoError;
    });

    public static saStatus saConfigSweepCoupling(int device, double rbw, double vbw, bool reject) => With(device, d =>
    {
        if (rbw < MinRbw || rbw > MaxRbw || vbw > rbw)
        {
            return saStatus.saInvalidParameterErr;
        }

        d.Rbw = rbw;
        return saStatus.saNoError;
    });

    public static saStatus saConfigRBWShape(int device, int rbwShape) => With(device, d => saStatus.saNoError);

    public static saStatus saConfigLevel(int device, double refLevel) => With(device, d =>
    {
        d.ReferenceLevel = refLevel;
        return saStatus.saNoError;
    });

    public static saStatus saConfigGainAtten(int device, int atten, int gain, bool preAmp) => With(device, d => saStatus.saNoError);

    public static saStatus saInitiate(int device, int mode, int flag) => With(device, d =>
    {
        if (d.Rbw <= 0 || d.Span <= 0)
        {
            return saStatus.saInvalidParameterErr;
        }

        d.Initiated = true;
        return saStatus.saNoError;
    });

    public static saStatus saQuerySweepInfo(int device, ref int sweepLength, ref double startFreq, ref double binSize)
    {
        int length = 0;
        double first = 0, size = 0;
        var status = With(device, d =>
        {
            if (!d.Initiated)
            {
                return saStatus.saInvalidParameterErr;
            }

            (length, first, size) = (d.SweepLength, d.Start, d.Rbw);
            return saStatus.saNoError;
        });
        (sweepLength, startFreq, binSize) = (length, first, size);
        return status;
    }

    public static saStatus saGetSweep_64f(int device, double[] min, double[] max) => With(device, d =>
    {
        if (!d.Initiated || max.Length != d.SweepLength || min.Length != max.Length)
        {
            return saStatus.saInvalidParameterErr;
        }

        d.Sweep(min, max);
        return saStatus.saNoError;
    });
}
