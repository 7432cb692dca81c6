/*
 * Adds a single IsNextRelease flag to the shared tool fields and raises a change notice when it
 * flips.
 */
using GalaSoft.MvvmLight;

namespace Obvabex.Application.Modules.EditingTools
{
    public class NumberPageModel : ToolModelBase
    {
        private bool _isNextRelease;

        public bool IsNextRelease
        {
            get => _isNextRelease;
            set => Set(() => IsNextRelease, ref _isNextRelease, value);
        }
    }
}
