/*
 * Value converters for XAML bindings: bool to application colour, long count to bool, and server
 * time to local time. Each is its own markup extension, returning itself from ProvideValue. All
 * are one-way, because ConvertBack throws NotSupportedException.
 */
using System.Globalization;

namespace RalbeVik.Converters;

/// <summary>
/// Maps a bool to one of two application colours (a missing key gives Transparent).
/// </summary>
public abstract class BoolToColorConverter : IValueConverter, IMarkupExtension
{
    /// <summary>
    /// Subclasses name resource keys, not colours; the colour is looked up in the application
    /// resources on each Convert call.
    /// </summary>
    protected abstract string TrueColor { get; }
    protected abstract string FalseColor { get; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed true picks TrueColor; false, null or a non-bool value picks FalseColor.
        var key = value is true ? TrueColor : FalseColor;
        // Returns whatever is stored under the key. With no current Application the comparison is
        // null == true, which is false, so the result is Transparent.
        return Application.Current?.Resources.TryGetValue(key, out var color) == true ? color : Colors.Transparent;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

    public object ProvideValue(IServiceProvider serviceProvider) => this;
}

public class BoolToPrimarySecondaryColorConverter : BoolToColorConverter
{
    protected override string TrueColor => "Primary";
    protected override string FalseColor => "Secondary";
}

public class BoolToPrimaryTransparentColorConverter : BoolToColorConverter
{
    protected override string TrueColor => "Primary";
    protected override string FalseColor => "Transparent";
}

public class BoolToWhiteDefaultTextColorConverter : BoolToColorConverter
{
    protected override string TrueColor => "White";
    protected override string FalseColor => "DefaultText";
}

public class BoolToHallOfShameBackColorConverter : BoolToColorConverter
{
    protected override string TrueColor => "Error";
    protected override string FalseColor => "Transparent";
}

/// <summary>
/// True for any count but 0.
/// </summary>
public class LongToBoolConverter : IValueConverter, IMarkupExtension
{
    /// <summary>
    /// Only a boxed long is tested: 3L gives true, 0L gives false, and null or a value of another
    /// type gives false.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is long count && count != 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

    public object ProvideValue(IServiceProvider serviceProvider) => this;
}

/// <summary>
/// A server time shown in the device's time zone.
/// </summary>
public class DateTimeToLocalConverter : IValueConverter, IMarkupExtension
{
    /// <summary>
    /// A DateTimeOffset is shifted to the device offset and returned as a plain DateTime. A
    /// DateTime goes through ToLocalTime, which treats an Unspecified kind as UTC. Any other value
    /// passes through unchanged.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        DateTimeOffset offset => offset.ToLocalTime().DateTime,
        DateTime time => time.ToLocalTime(),
        _ => value,
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

    public object ProvideValue(IServiceProvider serviceProvider) => this;
}
