using GalaSoft.MvvmLight;

namespace Obvabex.Application.Models
{
    /// <summary>
    /// One page of the thumbnail panel and the page grid.
    /// </summary>
    public class ThumbnailItem : ObservableObject
    {
        private bool _isSelected;
        private bool _isSplitSelected;
        private bool _isInsert;

        public int PageNumber { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        public bool IsSplitSelected
        {
            get => _isSplitSelected;
            set => Set(ref _isSplitSelected, value);
        }

        public bool IsInsert
        {
            get => _isInsert;
            set => Set(ref _isInsert, value);
        }
    }
}
