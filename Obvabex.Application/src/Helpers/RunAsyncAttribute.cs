/*
 * A marker attribute for fields only, which carries no data.
 */
using System;

namespace Obvabex.Application.Helpers;

[AttributeUsage(AttributeTargets.Field)]
public class RunAsyncAttribute : Attribute
{
}
