// Part of the stand-in for the Signal Hound API (see bb_api.cs and sa_api.cs): the simulated
// analyzers, what they were configured with, and what they measure, computed from frequency and
// the reference level.
using System;
using System.Collections.Generic;

internal class SimulatedAnalyzer
{
    private const double CarrierHz = 100e6;
    private const double CarrierDbm = -30;

    public double Center, Span, Rbw, ReferenceLevel = -20;
    public bool Initiated;

    /// <summary>
    /// One bin an RBW wide.
    /// </summary>
    public int SweepLength => (int)(Span / Rbw) + 1;

    public double Start => Center - Span / 2;

    /// <summary>
    /// A noise floor 70 dB below the reference level with a ripple, and a -30 dBm carrier at
    /// 100 MHz as wide as a bin (at least 100 kHz). The min trace lies 3 dB below the max.
    /// </summary>
    public void Sweep(double[] min, double[] max)
    {
        for (var i = 0; i < max.Length; i++)
        {
            var frequencyHz = Start + i * Rbw;
            var offset = (frequencyHz - CarrierHz) / Math.Max(Rbw, 100e3);
            var noiseDbm = ReferenceLevel - 70 + 2 * Math.Sin(frequencyHz / 1e6 * 7);
            max[i] = Math.Max(noiseDbm, CarrierDbm - 20 * offset * offset);
            min[i] = max[i] - 3;
        }
    }
}

/// <summary>
/// The open analyzers of one API by id; every call answers notOpen for an id that isn't open.
/// </summary>
internal class SimulatedAnalyzers<TStatus>
{
    private readonly Dictionary<int, SimulatedAnalyzer> _analyzers = new();
    private readonly TStatus _notOpen;
    private int _nextId;

    public SimulatedAnalyzers(TStatus notOpen)
    {
        _notOpen = notOpen;
    }

    public int Open()
    {
        lock (_analyzers)
        {
            _analyzers[_nextId] = new SimulatedAnalyzer();
            return _nextId++;
        }
    }

    public bool Close(int id)
    {
        lock (_analyzers)
        {
            return _analyzers.Remove(id);
        }
    }

    public TStatus With(int id, Func<SimulatedAnalyzer, TStatus> action)
    {
        lock (_analyzers)
        {
            return _analyzers.TryGetValue(id, out var analyzer) ? action(analyzer) : _notOpen;
        }
    }
}
