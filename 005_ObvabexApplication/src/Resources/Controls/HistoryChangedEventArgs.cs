using System.Windows;

namespace Obvabex.Application.Resources.Controls
{
    /// <summary>
    /// HistoryChangedEventArgs class, carries the undo and redo availability.
    /// </summary>
    public class HistoryChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets a value indicating whether undo is available.
        /// </summary>
        /// <value><c>true</c> if this undo is available; otherwise, <c>false</c>.</value>
        public bool IsUndo { get; }

        /// <summary>
        /// Gets a value indicating whether redo is available.
        /// </summary>
        /// <value><c>true</c> if this redo is available; otherwise, <c>false</c>.</value>
        public bool IsRedo { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryChangedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The associated RoutedEvent.</param>
        /// <param name="isUndo">Indicates if undo is available.</param>
        /// <param name="isRedo">Indicates if redo is available.</param>
        public HistoryChangedEventArgs(RoutedEvent routedEvent, bool isUndo, bool isRedo)
            : base(routedEvent)
        {
            // Both flags are independent, so a handler must enable undo and redo separately, and
            // both can be false at once.
            IsUndo = isUndo;
            IsRedo = isRedo;
        }
    }
}
