/*
 * A binding converter that looks up an application resource whose key is the bound string; as a
 * markup extension it gives XAML one shared instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obvabex.Application.Helpers;

public class StringToResourceConverter : MarkupExtension, IValueConverter
{
    private static StringToResourceConverter? _converter;

    public object? Convert(object? value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Null, non-string and empty values give null, while a non-empty key with no matching
        // resource makes FindResource throw.
        if (value != null && value is string { Length: > 0 })
        {
            return System.Windows.Application.Current.FindResource(value);
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return _converter ??= new StringToResourceConverter();
    }
}
