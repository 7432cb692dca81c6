/*
 * Declares opening a URI and returning the Process started for it.
 */
using System;
using System.Diagnostics;

namespace Obvabex.Desktop.Services.Interfaces;

public interface IUtilitiesService
{
    Process OpenLink(Uri uri);
}
