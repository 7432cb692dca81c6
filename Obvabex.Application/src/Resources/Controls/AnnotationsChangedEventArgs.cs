using System.Windows;

namespace Obvabex.Application.Resources.Controls
{
    /// <summary>
    /// AnnotationsChangedEventArgs class, carries the page index affected by an annotations change.
    /// </summary>
    public class AnnotationsChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets PageIndex the page index of the annotations change affects.
        /// </summary>
        public int PageIndex { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The associated RoutedEvent.</param>
        /// <param name="pageIndex">The page index that the annotation change affects.</param>
        public AnnotationsChangedEventArgs(RoutedEvent routedEvent, int pageIndex) : base(routedEvent)
        {
            // The index is stored as given; no range check is made against the document's page
            // count.
            PageIndex = pageIndex;
        }
    }
}
