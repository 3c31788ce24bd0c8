/*
 * Shows a double frequency as invariant-culture text, with zero shown as an empty box. When
 * converting back, empty text gives 0, and partly typed decimals are held back so the bound source
 * is not updated in the middle of an edit.
 */
using System;
using System.Globalization;
using System.Windows.Data;

// ReSharper disable once CheckNamespace

namespace SpectrumAnalysis.UI.Utils;

[ValueConversion(typeof(double), typeof(String))]
public class FrequencyToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not a double returns Binding.DoNothing, so the target keeps whatever
        // it already shows.
        return (value is not double frequency)
            ? Binding.DoNothing
            : frequency is 0
                ? string.Empty
                : frequency.ToString(CultureInfo.InvariantCulture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var stringValue = value as string;
        if (string.IsNullOrEmpty(stringValue))
        {
            return 0d;
        }

        // Text that holds the decimal separator and ends with that separator or with "0" (such as
        // "12." or "2.50") is treated as still being typed. "12.5" gets through to parsing, and so
        // does "10", because it has no separator.
        if (stringValue.Contains(culture?.NumberFormat.NumberDecimalSeparator ??
                                 CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator)
            && (stringValue.EndsWith(culture?.NumberFormat.NumberDecimalSeparator ??
                                     CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator,
                StringComparison.Ordinal) ||
                stringValue.EndsWith("0", StringComparison.Ordinal)))
        {
            return Binding.DoNothing;
        }

        // Parses with the invariant culture that Convert writes with, and input that fails to parse
        // leaves the source unchanged.
        return double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : Binding.DoNothing;
    }
}
