using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

using System;
using System.Collections;

namespace Com.Galnobex.Common.Converters;

/// <summary>
/// Enhanced version of BoolToVisibilityConverter for use with a variety of other types besides Boolean.
/// </summary>
public class BoolToVisibilityConverterEx : IValueConverter
{
    /// <summary>
    /// Invert state if true.
    /// </summary>
    public bool Invert
    {
        get; set;
    }

    /// <summary>
    /// Standard check where paramter state if passed for an object being converted to Visibility.
    /// </summary>
    /// <param name="value">Value to test</param>
    /// <param name="invert">Invert test if true</param>
    /// <param name="parameter">optional parameter argument.  Used for enum conversions.</param>
    /// <returns>True if "on", false otherise</returns>
    public static bool StandardCheck(object value, bool invert, object? parameter = null)
    {
        bool onState;
        if (value?.GetType().IsEnum == true)
        {
            // An enum matches when it equals the parameter value or when its name equals a string
            // parameter, as in a XAML "Normal".
            onState = value.Equals(parameter) || value.ToString()!.Equals(parameter);
        }
        else if (value is bool boolean)
        {
            onState = boolean;
        }
        else if (value is string str)
        {
            onState = str.Length > 0;
        }
        else if (value is int numeric)
        {
            onState = numeric != 0;
        }
        else if (value is decimal amount)
        {
            onState = amount != decimal.Zero;
        }
        else if (value is DateTime dt)
        {
            onState = dt != DateTime.MinValue;
        }
        else if (value is ICollection list)
        {
            onState = list.Count > 0;
        }
        else
        {
            onState = value != null;
        }
        // This inequality inverts the result only when invert is true.
        return onState != invert;
    }

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // The result of this call is discarded; the expression below computes the state again.
        StandardCheck(value, Invert, parameter);

        // Like StandardCheck, a DateTime is on unless it is the minimum value.
        var state = ((value != null) && value.GetType().IsEnum)
            ? (value.Equals(parameter) || value.ToString()!.Equals(parameter))
            : ((value is bool b)
                ? b
                : ((value is string str)
                    ? str.Length > 0
                    : ((value is int n)
                        ? n != 0
                        : ((value is decimal d)
                            ? d != decimal.Zero
                            : ((value is DateTime dt)
                                ? dt != DateTime.MinValue
                                : ((value is ICollection ic)
                                    ? (ic.Count > 0)
                                    : (value != null)))))));
        // The state is visible when it differs from Invert.
        return (state == Invert) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        var newValue = Visibility.Visible;
        if (value is bool)
        {
            newValue = ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }
        else if (value is Visibility visibility)
        {
            newValue = visibility;
        }
        // Any other value counts as Visible, and the Invert flag is applied to the result.
        return (newValue == Visibility.Visible) ? !Invert : Invert;
    }
}
