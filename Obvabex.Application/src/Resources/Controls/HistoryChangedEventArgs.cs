using System.Windows;

namespace Obvabex.Application.Resources.Controls
{
    /// <summary>
    /// HistoryChangedEventArgs class, carries whether the change was an undo or a redo; handlers
    /// ask the viewer's CanUndo and CanRedo for availability.
    /// </summary>
    public class HistoryChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets a value indicating whether the change was an undo.
        /// </summary>
        /// <value><c>true</c> if the change was an undo; otherwise, <c>false</c>.</value>
        public bool IsUndo { get; }

        /// <summary>
        /// Gets a value indicating whether the change was a redo.
        /// </summary>
        /// <value><c>true</c> if the change was a redo; otherwise, <c>false</c>.</value>
        public bool IsRedo { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryChangedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The associated RoutedEvent.</param>
        /// <param name="isUndo">Indicates if the change was an undo.</param>
        /// <param name="isRedo">Indicates if the change was a redo.</param>
        public HistoryChangedEventArgs(RoutedEvent routedEvent, bool isUndo, bool isRedo)
            : base(routedEvent)
        {
            // Both are false for a snapshot or a newly set document.
            IsUndo = isUndo;
            IsRedo = isRedo;
        }
    }
}
