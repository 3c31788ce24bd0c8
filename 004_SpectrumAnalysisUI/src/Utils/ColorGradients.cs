/*
 * Provides fixed colour maps as static properties; each read builds and returns a fresh
 * ObservableCollection of GradientStop objects, so a caller may change the stops it gets without
 * affecting any other user of the same property. The multi-stop maps open with a Transparent stop
 * at offset 0 and put their first opaque colour just above it, at 0.0001 or 1/63, so a value of
 * exactly zero renders see-through and anything above it picks up the map. In BlueToWhite and
 * BlackToWhite the channels rise by 25.5 per 0.1 of offset, rounded down: 0.3 × 255 = 76.5 becomes
 * 76. In BlueToWhite, blue climbs from 112 to 255 (112 + 143 × 0.1 = 126.3, so 126).
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace SpectrumAnalysis.UI.Utils;

// ReSharper disable once CheckNamespace
internal class ColorGradients
{
    /// <summary>
    ///     Gradient from blue to white
    /// </summary>
    public static ObservableCollection<GradientStop> BlueToWhite => new()
        {
            new GradientStop(Colors.Transparent, 0.000),
            new GradientStop(Color.FromRgb(0, 0, 112), 0.0001), // #000070,
            new GradientStop(Color.FromRgb(25, 25, 126), 0.100), // #19197E,
            new GradientStop(Color.FromRgb(51, 51, 140), 0.200), // #33338C,
            new GradientStop(Color.FromRgb(76, 76, 154), 0.300), // #4C4C9A,
            new GradientStop(Color.FromRgb(102, 102, 169), 0.400), // #6666A9,
            new GradientStop(Color.FromRgb(127, 127, 183), 0.500), // #7F7FB7,
            new GradientStop(Color.FromRgb(153, 153, 197), 0.600), // #9999C5,
            new GradientStop(Color.FromRgb(178, 178, 212), 0.700), // #B2B2D4,
            new GradientStop(Color.FromRgb(204, 204, 226), 0.800), // #CCCCE2,
            new GradientStop(Color.FromRgb(229, 229, 240), 0.900), // #E5E5F0,
            new GradientStop(Colors.White, 1.000)
        };

    /// <summary>
    ///     Gradient from blue to yellow
    /// </summary>
    public static ObservableCollection<GradientStop> BlueToYellow => new()
        {
            new GradientStop(Colors.Transparent, 0.000)
        };

    /// <summary>
    ///     Gradient from black to white, for grayscale
    /// </summary>
    public static ObservableCollection<GradientStop> BlackToWhite => new()
        {
            new GradientStop(Colors.Transparent, 0.000),
            new GradientStop(Colors.Black, 0.0001),
            new GradientStop(Color.FromRgb(25, 25, 25), 0.100),
            new GradientStop(Color.FromRgb(51, 51, 51), 0.200),
            new GradientStop(Color.FromRgb(76, 76, 76), 0.300),
            new GradientStop(Color.FromRgb(102, 102, 102), 0.400),
            new GradientStop(Color.FromRgb(127, 127, 127), 0.500),
            new GradientStop(Color.FromRgb(153, 153, 153), 0.600),
            new GradientStop(Color.FromRgb(178, 178, 178), 0.700),
            new GradientStop(Color.FromRgb(204, 204, 204), 0.800),
            new GradientStop(Color.FromRgb(229, 229, 229), 0.900),
            new GradientStop(Colors.White, 1.000)
        };

    /// <summary>
    /// Holds 64 stops: the Transparent stop at 0, then 63 colours at offsets k/63 for k = 1 to 63,
    /// so 0.015873… is 1/63 and the last stop is 63/63 = 1.0. The colours run from dark blue
    /// (0,0,87) through teal (0,123,127) at 16/63, pure green (0,171,0) at 32/63 and yellow
    /// (204,211,0) at 47/63, ending at red (255,0,0). Offsets between 0 and 1/63 blend from
    /// transparent into the first blue, which is a wider band than the 0.0001 used by the other
    /// maps.
    /// </summary>
    public static ObservableCollection<GradientStop> BlueToGreenToYellowToRed => new()
        {
            new GradientStop(Colors.Transparent, 0.000),
            new GradientStop(Color.FromRgb(0, 0, 87), 0.015873015873015872),
            new GradientStop(Color.FromRgb(0, 5, 89), 0.031746031746031744),
            new GradientStop(Color.FromRgb(0, 11, 92), 0.047619047619047616),
            new GradientStop(Color.FromRgb(0, 18, 95), 0.06349206349206349),
            new GradientStop(Color.FromRgb(0, 25, 97), 0.07936507936507936),
            new GradientStop(Color.FromRgb(0, 32, 100), 0.09523809523809523),
            new GradientStop(Color.FromRgb(0, 39, 103), 0.1111111111111111),
            new GradientStop(Color.FromRgb(0, 47, 105), 0.12698412698412698),
            new GradientStop(Color.FromRgb(0, 56, 108), 0.14285714285714285),
            new GradientStop(Color.FromRgb(0, 64, 111), 0.15873015873015872),
            new GradientStop(Color.FromRgb(0, 73, 114), 0.1746031746031746),
            new GradientStop(Color.FromRgb(0, 82, 116), 0.19047619047619047),
            new GradientStop(Color.FromRgb(0, 92, 119), 0.20634920634920634),
            new GradientStop(Color.FromRgb(0, 102, 122), 0.2222222222222222),
            new GradientStop(Color.FromRgb(0, 112, 124), 0.23809523809523808),
            new GradientStop(Color.FromRgb(0, 123, 127), 0.25396825396825395),
            new GradientStop(Color.FromRgb(0, 130, 126), 0.2698412698412698),
            new GradientStop(Color.FromRgb(0, 133, 120), 0.2857142857142857),
            new GradientStop(Color.FromRgb(0, 135, 113), 0.30158730158730157),
            new GradientStop(Color.FromRgb(0, 138, 107), 0.31746031746031744),
            new GradientStop(Color.FromRgb(0, 141, 100), 0.3333333333333333),
            new GradientStop(Color.FromRgb(0, 143, 92), 0.3492063492063492),
            new GradientStop(Color.FromRgb(0, 146, 85), 0.36507936507936506),
            new GradientStop(Color.FromRgb(0, 149, 77), 0.38095238095238093),
            new GradientStop(Color.FromRgb(0, 152, 68), 0.3968253968253968),
            new GradientStop(Color.FromRgb(0, 154, 59), 0.4126984126984127),
            new GradientStop(Color.FromRgb(0, 157, 50), 0.42857142857142855),
            new GradientStop(Color.FromRgb(0, 160, 41), 0.4444444444444444),
            new GradientStop(Color.FromRgb(0, 162, 31), 0.4603174603174603),
            new GradientStop(Color.FromRgb(0, 165, 21), 0.47619047619047616),
            new GradientStop(Color.FromRgb(0, 168, 10), 0.49206349206349204),
            new GradientStop(Color.FromRgb(0, 171, 0), 0.5079365079365079),
            new GradientStop(Color.FromRgb(11, 173, 0), 0.5238095238095238),
            new GradientStop(Color.FromRgb(22, 176, 0), 0.5396825396825397),
            new GradientStop(Color.FromRgb(34, 179, 0), 0.5555555555555556),
            new GradientStop(Color.FromRgb(46, 181, 0), 0.5714285714285714),
            new GradientStop(Color.FromRgb(59, 184, 0), 0.5873015873015873),
            new GradientStop(Color.FromRgb(72, 187, 0), 0.6031746031746031),
            new GradientStop(Color.FromRgb(85, 189, 0), 0.6190476190476191),
            new GradientStop(Color.FromRgb(99, 192, 0), 0.6349206349206349),
            new GradientStop(Color.FromRgb(113, 195, 0), 0.6507936507936508),
            new GradientStop(Color.FromRgb(127, 198, 0), 0.6666666666666666),
            new GradientStop(Color.FromRgb(142, 200, 0), 0.6825396825396826),
            new GradientStop(Color.FromRgb(157, 203, 0), 0.6984126984126984),
            new GradientStop(Color.FromRgb(172, 206, 0), 0.7142857142857143),
            new GradientStop(Color.FromRgb(188, 208, 0), 0.7301587301587301),
            new GradientStop(Color.FromRgb(204, 211, 0), 0.746031746031746),
            new GradientStop(Color.FromRgb(214, 207, 0), 0.7619047619047619),
            new GradientStop(Color.FromRgb(217, 196, 0), 0.7777777777777778),
            new GradientStop(Color.FromRgb(219, 184, 0), 0.7936507936507936),
            new GradientStop(Color.FromRgb(222, 172, 0), 0.8095238095238095),
            new GradientStop(Color.FromRgb(225, 159, 0), 0.8253968253968254),
            new GradientStop(Color.FromRgb(227, 147, 0), 0.8412698412698413),
            new GradientStop(Color.FromRgb(230, 133, 0), 0.8571428571428571),
            new GradientStop(Color.FromRgb(233, 120, 0), 0.873015873015873),
            new GradientStop(Color.FromRgb(236, 106, 0), 0.8888888888888888),
            new GradientStop(Color.FromRgb(238, 92, 0), 0.9047619047619048),
            new GradientStop(Color.FromRgb(241, 77, 0), 0.9206349206349206),
            new GradientStop(Color.FromRgb(244, 63, 0), 0.9365079365079365),
            new GradientStop(Color.FromRgb(246, 47, 0), 0.9523809523809523),
            new GradientStop(Color.FromRgb(249, 32, 0), 0.9682539682539683),
            new GradientStop(Color.FromRgb(252, 16, 0), 0.9841269841269841),
            new GradientStop(Color.FromRgb(255, 0, 0), 1.0)
        };

    /// <summary>
    /// Green stays at 0 throughout. Red climbs by 25.5 per 0.1 of offset, rounded down, while blue
    /// falls from 112 toward 0. At 0.1, blue is 112 × 0.9 = 100.8, so 100, and red is 25. At 0.5,
    /// blue is 56 and red is 127. The map ends at Colors.Red, which is (255,0,0).
    /// </summary>
    public static ObservableCollection<GradientStop> BlueToPurpleToRed => new()
        {
            new GradientStop(Colors.Transparent, 0.000),
            new GradientStop(Color.FromRgb(0, 0, 112), 0.0001), // #000070,
            new GradientStop(Color.FromRgb(25, 0, 100), 0.100), // #190064,
            new GradientStop(Color.FromRgb(51, 0, 89), 0.200), // #330059,
            new GradientStop(Color.FromRgb(76, 0, 78), 0.300), // #4C004E,
            new GradientStop(Color.FromRgb(102, 0, 67), 0.400), // #660043,
            new GradientStop(Color.FromRgb(127, 0, 56), 0.500), // #7F0038,
            new GradientStop(Color.FromRgb(153, 0, 44), 0.600), // #99002C,
            new GradientStop(Color.FromRgb(178, 0, 33), 0.700), // #B20021,
            new GradientStop(Color.FromRgb(204, 0, 22), 0.800), // #CC0016,
            new GradientStop(Color.FromRgb(229, 0, 11), 0.900), // #E5000B,
            new GradientStop(Colors.Red, 1.000)
        };
}
