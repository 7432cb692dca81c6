using System;
using System.ComponentModel;
using System.Reflection;

namespace Obvabex.Application.Helpers;

public static class EnumExtensions
{
    /// <summary>
    /// The [Description] of the enum value, or null when it has none.
    /// </summary>
    public static string EnumDescription(this Enum value)
    {
        return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description;
    }
}
