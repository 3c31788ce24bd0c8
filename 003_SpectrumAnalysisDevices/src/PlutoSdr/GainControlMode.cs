/*
 * Lists gain control modes. Only the three AGC modes carry Description display text; None and
 * Manual have none.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace SpectrumAnalysis.Devices.PlutoSdr
{
    public enum GainControlMode
    {
        None,
        Manual,
        [Description("Slow Attack (AGC)")]
        Slow_Attack,
        [Description("Fast Attack (AGC)")]
        Fast_Attack,
        [Description("Hybrid (AGC)")]
        Hybrid
    }
}
