using System;
using Microsoft.Extensions.DependencyInjection;

namespace Obvabex.Application.Helpers;

public static class InjectionExtensions
{
    /// <summary>
    /// Builds a T that is not registered itself: args fill the parameters they match, the
    /// container fills the rest.
    /// </summary>
    public static T CreateInstance<T>(this IServiceProvider provider, params object[] args)
    {
        return ActivatorUtilities.CreateInstance<T>(provider, args);
    }
}
