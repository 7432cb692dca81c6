/*
 * Tracks whether files are being dragged over the empty drop area or over the file list, and
 * exposes a combined IsDragged flag for the view. The drag-over methods set their flag and accept
 * only file-drop data. DragLeave and Drop clear both flags, and Drop returns the dropped paths for
 * the caller to add.
 */
using System.Windows;
using GalaSoft.MvvmLight;

namespace Obvabex.Application.Modules.BatchTools;

public class DragDropViewModel : ViewModelBase
{
    private bool _isDraggingToEmpty;
    private bool _isDraggingToList;

    public bool IsDraggingToEmpty
    {
        get => _isDraggingToEmpty;
        set
        {
            Set(ref _isDraggingToEmpty, value);
            // IsDragged has no setter, so each flag setter raises its change notification by hand.
            RaisePropertyChanged(nameof(IsDragged));
        }
    }

    public bool IsDraggingToList
    {
        get => _isDraggingToList;
        set
        {
            Set(ref _isDraggingToList, value);
            RaisePropertyChanged(nameof(IsDragged));
        }
    }
    public bool IsDragged => _isDraggingToList || IsDraggingToEmpty;

    public void DragLeave()
    {
        IsDraggingToEmpty = false;
        IsDraggingToList = false;
    }

    public void DragToEmpty(DragEventArgs dragEvent)
    {
        IsDraggingToEmpty = true;
        
        if (dragEvent.Data.GetDataPresent(DataFormats.FileDrop, false))
        {
            // Only a list of files is accepted; any other data shows the no-drop cursor.
            dragEvent.Effects = DragDropEffects.Scroll | DragDropEffects.Move | DragDropEffects.Copy;
        }
        else
        {
            dragEvent.Effects = DragDropEffects.None;
        }
    }

    public void DragToList(DragEventArgs dragEvent)
    {
        IsDraggingToList = true;
        
        if (dragEvent.Data.GetDataPresent(DataFormats.FileDrop, false))
        {
            dragEvent.Effects = DragDropEffects.Scroll | DragDropEffects.Move | DragDropEffects.Copy;
        }
        else
        {
            dragEvent.Effects = DragDropEffects.None;
        }
    }

    public string[] Drop(IDataObject dataObject)
    {
        IsDraggingToEmpty = false;
        IsDraggingToList = false;

        // GetData returns null when the data holds no file list, so the result can be null.
        return (string[])dataObject.GetData(DataFormats.FileDrop);
    }
}
