// Stand-in for the Signal Hound BB60 API wrapper and a BB60C, which can't be had here. It holds
// only the constants and calls that SignalHoundBbDevice makes. The configure calls keep the
// center, span, RBW and reference level and answer errors where a BB60C can't do it (9 kHz - 6 GHz,
// RBW 10 Hz - 10 MHz, at most MaxSweepBins bins a sweep); their other arguments are not kept, and
// bbConfigureAcquisition, bbConfigureGain and bbConfigureProcUnits ignore theirs. A fetch measures
// SimulatedAnalyzer over the configured bins.
using System;

internal enum bbStatus
{
    bbInvalidParameterErr = -4,
    bbFrequencyRangeErr = -3,
    bbAllocationLimitErr = -2,
    bbDeviceNotOpenErr = -1,
    bbNoError = 0,
    bbADCOverflow = 1,
    bbUncalSweep = 2
}

internal static class bb_api
{
    public const double BB60_MIN_FREQ = 9.0e3;
    public const double BB60_MAX_FREQ = 6.0e9;
    public const double BB60_MAX_SPAN = BB60_MAX_FREQ - BB60_MIN_FREQ;
    public const double BB_MAX_BW = 10.0e6;
    public const double BB_MIN_SWEEP_TIME = 0.00001;
    public const double BB_AUTO_ATTEN = -1.0;
    public const int BB_AUTO_GAIN = -1;
    public const uint BB_AVERAGE = 1;
    public const uint BB_LOG_SCALE = 0;
    public const uint BB_RBW_SHAPE_FLATTOP = 1;
    public const uint BB_SPUR_REJECT = 1;
    public const uint BB_LOG = 0;
    public const uint BB_SWEEPING = 0;

    private const double MinRbw = 10.0;
    private const uint MaxSweepBins = 1 << 20;

    private static readonly SimulatedAnalyzers<bbStatus> Analyzers = new(bbStatus.bbDeviceNotOpenErr);

    private static bbStatus With(int device, Func<SimulatedAnalyzer, bbStatus> action) => Analyzers.With(device, action);

    public static bbStatus bbOpenDevice(ref int device)
    {
        device = Analyzers.Open();
        return bbStatus.bbNoError;
    }

    public static bbStatus bbCloseDevice(int device) => Analyzers.Close(device) ? bbStatus.bbNoError : bbStatus.bbDeviceNotOpenErr;

    public static bbStatus bbAbort(int device) => With(device, d =>
    {
        d.Initiated = false;
        return bbStatus.bbNoError;
    });

    public static bbStatus bbConfigureAcquisition(int device, uint detector, uint scale) => With(device, d => bbStatus.bbNoError);

    public static bbStatus bbConfigureCenterSpan(int device, double center, double span) => With(device, d =>
    {
        if (span <= 0 || center - span / 2 < BB60_MIN_FREQ || center + span / 2 > BB60_MAX_FREQ)
        {
            return bbStatus.bbFrequencyRangeErr;
        }

        (d.Center, d.Span) = (center, span);
        return bbStatus.bbNoError;
    });

    public static bbStatus bbConfigureSweepCoupling(int device, double rbw, double vbw, double sweepTime, uint rbwShape, uint rejection) => With(device, d =>
    {
        if (rbw < MinRbw || rbw > BB_MAX_BW || vbw > rbw)
        {
            return bbStatus.bbInvalidParameterErr;
        }

        d.Rbw = rbw;
        return bbStatus.bbNoError;
    });

    public static bbStatus bbConfigureLevel(int device, double refLevel, double atten) => With(device, d =>
    {
        d.ReferenceLevel = refLevel;
        return bbStatus.bbNoError;
    });

    public static bbStatus bbConfigureGain(int device, int gain) => With(device, d => bbStatus.bbNoError);

    public static bbStatus bbConfigureProcUnits(int device, uint units) => With(device, d => bbStatus.bbNoError);

    /// <summary>
    /// Starts sweeping with the configured center, span and RBW, one bin an RBW wide.
    /// </summary>
    public static bbStatus bbInitiate(int device, uint mode, uint flag) => With(device, d =>
    {
        if (d.Rbw <= 0 || d.Span <= 0)
        {
            return bbStatus.bbInvalidParameterErr;
        }

        if (d.SweepLength > MaxSweepBins)
        {
            return bbStatus.bbAllocationLimitErr;
        }

        d.Initiated = true;
        return bbStatus.bbNoError;
    });

    public static bbStatus bbQueryTraceInfo(int device, ref uint traceLen, ref double binSize, ref double start)
    {
        uint length = 0;
        double size = 0, first = 0;
        var status = With(device, d =>
        {
            if (!d.Initiated)
            {
                return bbStatus.bbInvalidParameterErr;
            }

            (length, size, first) = ((uint)(d.Span / d.Rbw) + 1, d.Rbw, d.Start);
            return bbStatus.bbNoError;
        });
        (traceLen, binSize, start) = (length, size, first);
        return status;
    }

    public static bbStatus bbFetchTrace(int device, int arraySize, double[] min, double[] max) => With(device, d =>
    {
        if (!d.Initiated || arraySize != d.SweepLength || min.Length < arraySize || max.Length < arraySize)
        {
            return bbStatus.bbInvalidParameterErr;
        }

        d.Sweep(min, max);
        return bbStatus.bbNoError;
    });
}
