/*
 * Converts a value to true unless it is a boxed int zero, through a shared instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obvabex.Application.Helpers;

public class ZeroBooleanConverter : MarkupExtension, IValueConverter
{
    private static ZeroBooleanConverter? _converter;
        
    public object Convert(object value, Type targetType, object parameter, CultureInfo language)
    {
        // For example, 0 gives false, while 5 and null give true. 0L and 0.0 also give true,
        // because a boxed value of another type never equals an int.
        return !object.Equals(value, 0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return _converter ??= new ZeroBooleanConverter();
    }
}
