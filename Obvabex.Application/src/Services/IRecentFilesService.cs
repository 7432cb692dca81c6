/*
 * Records a file path as recent. It also lists recent files for a maxFiles limit, with an optional
 * forced reload.
 */
using Obvabex.Application.Models;
using System.Collections.Generic;

namespace Obvabex.Application.Services
{
    public interface IRecentFilesService
    {
        void Add(string fullPath);
        IList<RecentFile> GetRecent(int maxFiles, bool forceReload = false);
    }
}
