using System.Windows.Media;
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
        private bool _isCurrentPage;
        private ImageSource _picture;

        public int PageNumber { get; set; }

        /// <summary>
        /// The page's picture that the viewer generated; null until it arrives.
        /// </summary>
        public ImageSource Picture
        {
            get => _picture;
            set => Set(ref _picture, value);
        }

        public bool IsCurrentPage
        {
            get => _isCurrentPage;
            set => Set(ref _isCurrentPage, value);
        }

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
