/*
 * Code-behind for the batch file list that forwards drag-and-drop events to the view model's
 * DragDrop helper and adds dropped files to the list. The _reorder flag separates a drag started
 * by pressing inside the list from files dragged in from outside: a press in the list sets it, and
 * a drag carrying file-drop data clears it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.EditingTools;

namespace Obvabex.Application.Modules.BatchTools
{
    public partial class BatchProcessView : UserControl
    {
        private bool _reorder;
        public BatchProcessViewModel ViewModel
        {
            get { return DataContext as BatchProcessViewModel; }
        }
        public BatchProcessView()
        {
            InitializeComponent();
        }

        private void UIElement_OnDragEnter(object sender, DragEventArgs e)
        {
            ViewModel?.DragDrop.DragToEmpty(e);
        }

        private void BatchFilesListbox_OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                _reorder = false;
            }

            if (_reorder)
            {
                return;
            }

            // A null view model also takes this branch, because null differs from IsDefault.
            if (ViewModel?.EditingToolStatusType != EditingToolStatusType.IsDefault)
            {
                return;
            }

            ViewModel?.DragDrop.DragToList(e);
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            ViewModel?.DragDrop.DragLeave();
        }

        private async void OnDrop(object sender, DragEventArgs e)
        {
            // Drop runs before the status check, so the helper handles every drop even when the
            // files are then ignored. Past the check, ViewModel is not null.
            var files = ViewModel?.DragDrop.Drop(e.Data);
            if (ViewModel?.EditingToolStatusType != EditingToolStatusType.IsDefault)
            {
                return;
            }
            if (files != null)
            {
                await ViewModel?.AddFilesToListAsync(files);
            }
        }

        private void BatchFilesListbox_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _reorder = true;
        }
    }
}
