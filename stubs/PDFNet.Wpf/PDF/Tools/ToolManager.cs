// Stands in for pdftron.PDF.Tools.ToolManager, the WPF Tools layer (as customised for this
// program). No annotation is drawn here: the manager keeps the current tool and the selected
// annotations, reports their changes, and pans the viewer while the pan tool is on.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace pdftron.PDF.Tools;

/// <summary>
/// Keeps the tool the viewer's mouse works with and the annotations selected with it.
/// </summary>
public class ToolManager : IDisposable
{
    private readonly PDFViewWPF _view;
    private readonly List<SelectionHelper> _selected = [];
    private Point? _panStart;

    public ToolManager(PDFViewWPF view)
    {
        _view = view;
        CurrentTool = new Tool(ToolType.e_pan);
        _view.PreviewMouseLeftButtonDown += OnMouseDown;
        _view.PreviewMouseMove += OnMouseMove;
        _view.PreviewMouseLeftButtonUp += OnMouseUp;
    }

    public enum ToolType
    {
        e_pan,
        e_select,
        e_ink_create,
        e_text_highlighter,
        e_rect_create,
        e_oval_create,
        e_line_create,
        e_arrow_create,
        e_text_annot_create,
        e_stamper
    }

#pragma warning disable CS0067 // raised by annotation tools drawing on pages, which this stand-in does not rebuild
    public event Action<Annot> AnnotationAdded;

    public event Action<Annot> AnnotationEdited;
#pragma warning restore CS0067

    /// <summary>
    /// Raised with the 1-based page an annotation was removed from.
    /// </summary>
    public event Action<int> AnnotationRemoved;

    public event Action<List<SelectionHelper>> SelectedAnnotationsChanged;

    public Tool CurrentTool { get; private set; }

    #region Tools

    public void SetPan(Tool current)
    {
        SetTool(new Tool(ToolType.e_pan));
    }

    public void SetSelect(Tool current)
    {
        SetTool(new Tool(ToolType.e_select));
    }

    /// <summary>
    /// Free-hand ink; a see-through colour gives see-through ink (the free highlighter).
    /// </summary>
    public void SetPencil(Tool current, SolidColorBrush color, double thickness)
    {
        SetTool(new Tool(ToolType.e_ink_create, color, thickness));
    }

    public void SetTextHighlighter(Tool current, SolidColorBrush color)
    {
        SetTool(new Tool(ToolType.e_text_highlighter, color));
    }

    public void SetRectangle(Tool current, SolidColorBrush stroke, double thickness, SolidColorBrush fill)
    {
        SetTool(new Tool(ToolType.e_rect_create, stroke, thickness, fill));
    }

    public void SetEllipse(Tool current, SolidColorBrush stroke, double thickness, SolidColorBrush fill)
    {
        SetTool(new Tool(ToolType.e_oval_create, stroke, thickness, fill));
    }

    public void SetLine(Tool current, SolidColorBrush color, double thickness)
    {
        SetTool(new Tool(ToolType.e_line_create, color, thickness));
    }

    public void SetArrow(Tool current, SolidColorBrush color, double thickness)
    {
        SetTool(new Tool(ToolType.e_arrow_create, color, thickness));
    }

    public void SetText(Tool current, SolidColorBrush color, double fontSize)
    {
        SetTool(new Tool(ToolType.e_text_annot_create, color, fontSize: fontSize));
    }

    public void SetStamp(Tool current, string imagePath)
    {
        SetTool(new Tool(ToolType.e_stamper));
    }

    /// <summary>
    /// A new tool ends the current selection.
    /// </summary>
    private void SetTool(Tool tool)
    {
        CurrentTool = tool;
        ClearSelection();
    }

    #endregion

    #region Selected annotations

    /// <summary>
    /// Forgets the selection made in the previous document.
    /// </summary>
    public void ClearLastAnnotation()
    {
        ClearSelection();
    }

    /// <summary>
    /// Drops the selected annotations and reports the page each was on.
    /// </summary>
    public void DeleteSelectedAnnotations()
    {
        var removed = _selected.ToList();
        ClearSelection();
        foreach (var selection in removed)
        {
            AnnotationRemoved?.Invoke(selection.Annot.GetPage().GetIndex());
        }
    }

    /// <summary>
    /// After undo or redo the selected annotations may be gone, so the selection is dropped.
    /// </summary>
    public void UpdateSelectedAnnotations()
    {
        ClearSelection();
    }

    private void ClearSelection()
    {
        if (_selected.Count == 0)
        {
            return;
        }

        _selected.Clear();
        SelectedAnnotationsChanged?.Invoke([]);
    }

    #endregion

    #region Pan

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (CurrentTool.Type != ToolType.e_pan)
        {
            return;
        }

        _panStart = e.GetPosition(_view);
        _view.CaptureMouse();
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (_panStart is not { } start)
        {
            return;
        }

        var position = e.GetPosition(_view);
        _view.SetHScrollPos(_view.GetHScrollPos() - (position.X - start.X));
        _view.SetVScrollPos(_view.GetVScrollPos() - (position.Y - start.Y));
        _panStart = position;
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_panStart == null)
        {
            return;
        }

        _panStart = null;
        _view.ReleaseMouseCapture();
    }

    #endregion

    public void Dispose()
    {
        _view.PreviewMouseLeftButtonDown -= OnMouseDown;
        _view.PreviewMouseMove -= OnMouseMove;
        _view.PreviewMouseLeftButtonUp -= OnMouseUp;
        _selected.Clear();
    }
}
