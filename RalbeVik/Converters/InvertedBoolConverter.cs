/*
 * Value converter that flips a bool both when reading from the source and when writing back, so a
 * view can bind to the opposite of a boolean property.
 */
using System.Globalization;

namespace RalbeVik.Converters;

public class InvertedBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool valueResult)
        {
            return !valueResult;
        }

        // Null or any non-bool value gives false instead of throwing.
        return false;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool valueResult)
        {
            return !valueResult;
        }

        return false;
    }
}
