/*
 * Extends the PDF viewer control so annotation tools and annotation styles can be driven through
 * two bindable properties, and so every annotation change can be undone with a targeted redraw.
 * Setting CurrentTool runs SetTool, which configures the ToolManager. When the ToolManager reports
 * a new selection, the viewer builds a fresh CurrentAnnotation describing it, and later changes to
 * CurrentAnnotation are written back to that annotation through the EditAnnotation methods. Each
 * change takes an undo snapshot and records the affected page in _undoStates, keyed by document
 * state hash, and UndoRedo reads that record to choose between a single-page update and a full
 * layout refresh.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using pdftron.PDF;
using pdftron.PDF.Tools;
using pdftron.SDF;
using Obvabex.Application.Messenger;
using Obvabex.Application.Modules.LightEditing;

namespace Obvabex.Application.Resources.Controls;

public class ObvabexViewer : PDFViewWPF
{
    /// <summary>
    /// Binds two-way by default, so when the viewer switches tools itself (after a selection or on
    /// a new document) the bound source receives the new value; every change, including those made
    /// here, goes through OnSelectedToolChanged.
    /// </summary>
    public static readonly DependencyProperty CurrentToolProperty = DependencyProperty.Register(nameof(CurrentTool), typeof(AnnotationModel),
        typeof(ObvabexViewer),
        new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnSelectedToolChanged));

    /// <summary>
    /// Describes the style of the current selection; the viewer writes it when the selection
    /// changes, and OnSelectedAnnotationEdited reacts whenever anyone, including the viewer itself,
    /// assigns a new instance.
    /// </summary>
    public static readonly DependencyProperty CurrentAnnotationProperty = DependencyProperty.Register(nameof(CurrentAnnotation), typeof(AnnotationModel),
        typeof(ObvabexViewer),
        new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnSelectedAnnotationEdited));

    /// <summary>
    /// Zero-based indexes of pages whose thumbnails count as current; removing an index is what
    /// lets that single thumbnail be produced again.
    /// </summary>
    public List<int> VisibleThumbnailIndexes { get; } = [];

    /// <summary>
    /// All four routed events bubble, so handlers on any ancestor element receive them.
    /// </summary>
    public static readonly RoutedEvent AnnotationAddedEvent = EventManager.RegisterRoutedEvent(nameof(AnnotationAdded),
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObvabexViewer));

    public static readonly RoutedEvent AnnotationsChangedEvent = EventManager.RegisterRoutedEvent(nameof(AnnotationsChanged),
        RoutingStrategy.Bubble, typeof(AnnotationsChangedEventHandler), typeof(ObvabexViewer));

    public static readonly RoutedEvent ThumbnailsChangedEvent = EventManager.RegisterRoutedEvent(nameof(ThumbnailsChangedEvent), RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(ObvabexViewer));

    public static readonly RoutedEvent HistoryChangedEvent = EventManager.RegisterRoutedEvent(nameof(HistoryChangedEvent),
        RoutingStrategy.Bubble, typeof(HistoryChangedEventHandler), typeof(ObvabexViewer));

    /// <summary>
    /// Holds all interactive tool state; it is created once per viewer and disposed in OnUnloaded.
    /// </summary>
    private readonly ToolManager _editingToolManager;
    /// <summary>
    /// Set just before the viewer forces the Select tool itself, so SetSelectTool leaves the
    /// ToolManager alone; SetTool clears it after every tool change.
    /// </summary>
    private bool _isAutoDefaultTool;
    /// <summary>
    /// True while more than one annotation is selected, in which case style edits made through
    /// CurrentAnnotation are ignored.
    /// </summary>
    private bool _isMultipleAnnotationsSelected;
    /// <summary>
    /// The single selected annotation that CurrentAnnotation edits are applied to; it is null when
    /// nothing or several items are selected, or after a drawing tool is chosen.
    /// </summary>
    private SelectionHelper _selectedAnnotation;

    /// <summary>
    /// Both are replaced for each new document and are null until the first one is set.
    /// </summary>
    private UndoManager _undoManager;
    /// <summary>
    /// Maps a document state hash to the page and refresh mode of the change recorded under it.
    /// </summary>
    private ConcurrentDictionary<int, UndoState> _undoStates;

    public ObvabexViewer()
    {
        // Basic viewer
        SetHighlightFields(true);

        // Each subscription made here is undone one-for-one in OnUnloaded.
        _editingToolManager = new ToolManager(this);
        _editingToolManager.AnnotationAdded += OnAnnotationAdded;
        _editingToolManager.AnnotationEdited += OnAnnotationsChanged;
        _editingToolManager.AnnotationRemoved += OnAnnotationsRemoved;
        _editingToolManager.SelectedAnnotationsChanged += OnSelectedAnnotationsChanged;

        OnSetDoc += ObvabexViewer_OnSetDoc;

        GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification>(this, NotificationMessageReceived);

        UpdateDpi(VisualTreeHelper.GetDpi(this));

        // Thumbnails
        SetupThumbnails(false, true, true, 500, 200 * 1024 * 1024, 0.2); // 200 MB
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Reverses every subscription made in the constructor, disposes the tool manager, and finally
    /// disposes the viewer itself.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _editingToolManager.AnnotationAdded -= OnAnnotationAdded;
        _editingToolManager.AnnotationEdited -= OnAnnotationsChanged;
        _editingToolManager.AnnotationRemoved -= OnAnnotationsRemoved;
        _editingToolManager.SelectedAnnotationsChanged -= OnSelectedAnnotationsChanged;
        _editingToolManager.Dispose();

        // Clean-up event handlers
        OnSetDoc -= ObvabexViewer_OnSetDoc;
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
        Dispose();
    }

    /// <summary>
    /// Forgets every thumbnail marked as current so that all of them can be regenerated; passing
    /// cancel=false keeps pending requests running. UndoRedo calls this after each step.
    /// </summary>
    public void ClearVisibleThumbnails(bool cancel = true)
    {
        VisibleThumbnailIndexes.Clear();
        if (cancel)
        {
            CancelAllThumbRequests();
        }

        RaiseThumbnailsChangedEvent();
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        UpdateDpi(newDpi);
        base.OnDpiChanged(oldDpi, newDpi);
    }

    private void UpdateDpi(DpiScale dpi)
    {
        // Uses the larger of the two axis scales, so a DPI scale of 1.25 by 1.5 yields 1.5.
        PixelsPerUnitWidth = Math.Max(dpi.DpiScaleX, dpi.DpiScaleY);
    }

    #region Properties

    public AnnotationModel CurrentTool
    {
        get => (AnnotationModel)GetValue(CurrentToolProperty);
        set => SetValue(CurrentToolProperty, value);
    }

    public AnnotationModel CurrentAnnotation
    {
        get => (AnnotationModel)GetValue(CurrentAnnotationProperty);
        set => SetValue(CurrentAnnotationProperty, value);
    }

    #endregion

    #region Events

    public event RoutedEventHandler AnnotationAdded
    {
        add => AddHandler(AnnotationAddedEvent, value);
        remove => RemoveHandler(AnnotationAddedEvent, value);
    }

    public event AnnotationsChangedEventHandler AnnotationsChanged
    {
        add => AddHandler(AnnotationsChangedEvent, value);
        remove => RemoveHandler(AnnotationsChangedEvent, value);
    }

    public event RoutedEventHandler ThumbnailsChanged
    {
        add => AddHandler(ThumbnailsChangedEvent, value);
        remove => RemoveHandler(ThumbnailsChangedEvent, value);
    }

    public event HistoryChangedEventHandler HistoryChanged
    {
        add => AddHandler(HistoryChangedEvent, value);
        remove => RemoveHandler(HistoryChangedEvent, value);
    }

    #endregion

    #region Annotation Tools

    /// <summary>
    /// Raises AnnotationAdded first, then the general change event, which also takes the undo
    /// snapshot.
    /// </summary>
    private void OnAnnotationAdded(Annot annotation)
    {
        RaiseAnnotationAddedEvent();
        RaiseAnnotationsChangedEvent(annotation.GetPage().GetIndex());
    }

    private void OnAnnotationsChanged(Annot annotation)
    {
        RaiseAnnotationsChangedEvent(annotation.GetPage().GetIndex());
    }

    /// <summary>
    /// A removal arrives with a page number rather than an annotation, but it goes through the same
    /// snapshot and event path.
    /// </summary>
    private void OnAnnotationsRemoved(int pageNumber)
    {
        RaiseAnnotationsChangedEvent(pageNumber);
    }

    private void RaiseAnnotationAddedEvent()
    {
        var newEvent = new RoutedEventArgs(AnnotationAddedEvent);
        RaiseEvent(newEvent);
    }

    /// <summary>
    /// Shared path for additions, edits and removals: it takes an undo snapshot for the page,
    /// invalidates that page's thumbnail and raises AnnotationsChanged. The page number is treated
    /// as one-based and thumbnail indexes as zero-based, so page 3 removes index 2 and is reported
    /// as 2.
    /// </summary>
    private void RaiseAnnotationsChangedEvent(int pageNumber)
    {
        // Even though this is an event for annotations,
        // it is necessary to store the document state to track both edits and annotation changes
        TakeSnapshot(false, pageNumber);

        // Allow regeneration of thumbnail at only this index
        VisibleThumbnailIndexes.Remove(pageNumber - 1);

        RoutedEventArgs newEvent = new AnnotationsChangedEventArgs(AnnotationsChangedEvent, pageNumber - 1);
        RaiseEvent(newEvent);
    }

    private void RaiseThumbnailsChangedEvent()
    {
        var newEvent = new RoutedEventArgs(ThumbnailsChangedEvent);
        RaiseEvent(newEvent);
    }

    /// <summary>
    /// The undo and redo flags tell listeners which step just ran; both are false after a snapshot
    /// or a new document.
    /// </summary>
    private void RaiseHistoryChangedEvent(bool undo, bool redo)
    {
        RoutedEventArgs newEvent = new HistoryChangedEventArgs(HistoryChangedEvent, undo, redo);
        RaiseEvent(newEvent);
    }

    #endregion

    #region Tool Property Change Methods

    /// <summary>
    /// Turns the ToolManager's selection into a CurrentAnnotation. Each branch sets
    /// _selectedAnnotation and _isMultipleAnnotationsSelected before assigning CurrentAnnotation,
    /// because that assignment immediately runs OnSelectedAnnotationEdited, which reads those
    /// fields. With the fields already in place, the edit methods find the copied values equal and
    /// return without touching the annotation.
    /// </summary>
    private void OnSelectedAnnotationsChanged(List<SelectionHelper> selectedAnnotations)
    {
        if (selectedAnnotations.Count == 0)
        {
            _isMultipleAnnotationsSelected = false;
            _selectedAnnotation = null;

            CurrentAnnotation =
                new AnnotationModel
                {
                    AnnotationType = LightEditingAnnotationType.Select
                };
        }
        else
        {
            // Selecting something while a drawing tool is active switches to Select; the flag
            // keeps SetSelectTool from reconfiguring the ToolManager while it holds the new
            // selection.
            if (CurrentTool?.AnnotationType != LightEditingAnnotationType.Select)
            {
                _isAutoDefaultTool = true;
                CurrentTool = new AnnotationModel(){AnnotationType = LightEditingAnnotationType.Select};
            }

            if (selectedAnnotations.Count == 1)
            {
                var annotation = selectedAnnotations[0];
                _selectedAnnotation = annotation;
                _isMultipleAnnotationsSelected = false;
                // Ink covers both pen tools: any opacity below 1, for example 0.5, is read back as
                // FreeHighlighter, and full opacity as Pencil.
                if (annotation.Annot.GetType() == Annot.Type.e_Ink)
                {
                    CurrentAnnotation = new AnnotationModel
                    {
                        AnnotationType = annotation.Opacity < 1 ? LightEditingAnnotationType.FreeHighlighter : LightEditingAnnotationType.Pencil,
                        StrokeColor = annotation.LineColor,
                        StrokeThickness = annotation.LineThickness
                    };
                }
                else if (annotation.Annot.GetType() == Annot.Type.e_Highlight)
                {
                    CurrentAnnotation = new AnnotationModel
                    {
                        AnnotationType = LightEditingAnnotationType.TextHighlighter,
                        StrokeColor = annotation.LineColor
                    };
                }
                else if (annotation.Annot.GetType() == Annot.Type.e_Square)
                {
                    CurrentAnnotation = new AnnotationModel
                    {
                        AnnotationType = LightEditingAnnotationType.Rectangle,
                        StrokeColor = annotation.LineColor,
                        StrokeThickness = annotation.LineThickness,
                        FillColor = annotation.FillColor
                    };
                }
                else if (annotation.Annot.GetType() == Annot.Type.e_Circle)
                {
                    CurrentAnnotation = new AnnotationModel
                    {
                        AnnotationType = LightEditingAnnotationType.Ellipse,
                        StrokeColor = annotation.LineColor,
                        StrokeThickness = annotation.LineThickness,
                        FillColor = annotation.FillColor
                    };
                }
                else if (annotation.Annot.GetType() == Annot.Type.e_Line)
                {
                    CurrentAnnotation = new AnnotationModel
                    {
                        AnnotationType = LightEditingAnnotationType.Line,
                        StrokeColor = annotation.LineColor,
                        StrokeThickness = annotation.LineThickness
                    };
                }
                else if (annotation.Annot.GetType() == Annot.Type.e_FreeText)
                {
                    // Free text keeps its font size in StrokeThickness, matching
                    // EditAnnotationText and SetTextTool.
                    CurrentAnnotation = new AnnotationModel
                    {
                        AnnotationType = LightEditingAnnotationType.Text,
                        StrokeColor = annotation.LineColor,
                        StrokeThickness = annotation.FontSize
                    };
                }
                else if (annotation.Annot.GetType() == Annot.Type.e_Stamp)
                {
                    // Stamps get only a type; OnSelectedAnnotationEdited has no stamp branch, so
                    // edits to this model change nothing.
                    CurrentAnnotation = new AnnotationModel
                    {
                        AnnotationType = LightEditingAnnotationType.Image
                    };
                }
            }
            else if (selectedAnnotations.Count > 1)
            {
                // With several items selected, the model carries only the flag, and style edits
                // are ignored until the selection narrows to one.
                _isMultipleAnnotationsSelected = true;
                _selectedAnnotation = null;
                CurrentAnnotation = new AnnotationModel
                {
                    IsMultipleAnnotation = true
                };
            }
        }
    }

    #endregion

    #region Editing Annotation Methods

    /// <summary>
    /// Writes stroke color and thickness back only if they differ. Thickness is compared to two
    /// decimals by truncation: 2.004 and 2.009 both become 200 and count as equal, so no update or
    /// snapshot follows.
    /// </summary>
    private void EditAnnotationPencil(SelectionHelper annotation)
    {
        if (annotation.LineColor.Color == CurrentAnnotation.StrokeColor.Color && (int)(annotation.LineThickness * 100) == (int)(CurrentAnnotation.StrokeThickness * 100))
            return;

        annotation.LineColor = CurrentAnnotation.StrokeColor;
        annotation.LineThickness = CurrentAnnotation.StrokeThickness;
        UpdateAnnotation(annotation);
    }

    /// <summary>
    /// Highlights are compared and edited by color only.
    /// </summary>
    private void EditAnnotationTextHighlighter(SelectionHelper annotation)
    {
        if (annotation.LineColor.Color == CurrentAnnotation.StrokeColor.Color)
            return;

        annotation.LineColor = CurrentAnnotation.StrokeColor;
        UpdateAnnotation(annotation);
    }

    /// <summary>
    /// Serves rectangles and ellipses: a difference in stroke color, thickness (two-decimal
    /// truncation) or fill color rewrites all three values.
    /// </summary>
    private void EditAnnotationFilledShape(SelectionHelper annotation)
    {
        if (annotation.LineColor.Color == CurrentAnnotation.StrokeColor.Color
            && (int)(annotation.LineThickness * 100) == (int)(CurrentAnnotation.StrokeThickness * 100)
            && annotation.FillColor.Color == CurrentAnnotation.FillColor.Color)
            return;

        annotation.LineColor = CurrentAnnotation.StrokeColor;
        annotation.LineThickness = CurrentAnnotation.StrokeThickness;
        annotation.FillColor = CurrentAnnotation.FillColor;
        UpdateAnnotation(annotation);
    }

    private void EditAnnotationLinedShape(SelectionHelper annotation)
    {
        if (annotation.LineColor.Color == CurrentAnnotation.StrokeColor.Color && (int)(annotation.LineThickness * 100) == (int)(CurrentAnnotation.StrokeThickness * 100))
            return;

        annotation.LineColor = CurrentAnnotation.StrokeColor;
        annotation.LineThickness = CurrentAnnotation.StrokeThickness;
        UpdateAnnotation(annotation);
    }

    /// <summary>
    /// Compares FontSize with StrokeThickness, the field that carries the font size for text
    /// models.
    /// </summary>
    private void EditAnnotationText(SelectionHelper annotation)
    {
        if (annotation.LineColor.Color == CurrentAnnotation.StrokeColor.Color && (int)(annotation.FontSize * 100) == (int)(CurrentAnnotation.StrokeThickness * 100))
            return;

        annotation.LineColor = CurrentAnnotation.StrokeColor;
        annotation.FontSize = CurrentAnnotation.StrokeThickness;
        UpdateAnnotation(annotation);
    }

    /// <summary>
    /// Regenerates the annotation's appearance, refreshes its date and redraws it, then records the
    /// change; the snapshot uses the annotation's own page, while the redraw passes
    /// CurrentPageNumber.
    /// </summary>
    private void UpdateAnnotation(SelectionHelper annotation)
    {
        annotation.Annot.RefreshAppearance();
        annotation.UpdateDate();
        Update(annotation.Annot, CurrentPageNumber);
        RaiseAnnotationsChangedEvent(annotation.Annot.GetPage().GetIndex());
    }

    #endregion

    #region Tool Property Change Methods

    /// <summary>
    /// Fires on every change of CurrentTool, including assignments made inside this class; a null
    /// value configures nothing but still clears _isAutoDefaultTool in SetTool.
    /// </summary>
    private static void OnSelectedToolChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
    {
        var viewer = depObj as ObvabexViewer;
        if (viewer == null)
        {
            return;
        }

        viewer.SetTool((AnnotationModel)eventArgs.NewValue);
    }

    /// <summary>
    /// Applies a new CurrentAnnotation to the single selected annotation. Types without a branch,
    /// such as stamps, are left unchanged, and since the type is a single value, at most one branch
    /// runs.
    /// </summary>
    private static void OnSelectedAnnotationEdited(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var viewer = d as ObvabexViewer;
        if (viewer == null)
        {
            return;
        }

        if (viewer._isMultipleAnnotationsSelected)
            return;

        var type = viewer._selectedAnnotation?.Annot.GetType();
        if (type == null)
        {
            return;
        }

        if (type == Annot.Type.e_Ink)
        {
            viewer.EditAnnotationPencil(viewer._selectedAnnotation);
        }

        if (type == Annot.Type.e_Highlight)
        {
            viewer.EditAnnotationTextHighlighter(viewer._selectedAnnotation);
        }

        if (type == Annot.Type.e_Square || type == Annot.Type.e_Circle)
        {
            viewer.EditAnnotationFilledShape(viewer._selectedAnnotation);
        }

        if (type == Annot.Type.e_Line)
        {
            viewer.EditAnnotationLinedShape(viewer._selectedAnnotation);
        }

        if (type == Annot.Type.e_FreeText)
        {
            viewer.EditAnnotationText(viewer._selectedAnnotation);
        }
    }

    /// <summary>
    /// Maps the model's type to the matching ToolManager setup, and types with no case configure
    /// nothing. _isAutoDefaultTool is cleared after the switch so that it suppresses only the one
    /// change it was set for.
    /// </summary>
    private void SetTool(AnnotationModel tool)
    {
        var toolType = tool?.AnnotationType;
        if (toolType != null)
        {
            switch (toolType.Value)
            {
                case LightEditingAnnotationType.Pan:
                    SetPanTool();
                    break;
                case LightEditingAnnotationType.Select:
                    SetSelectTool();
                    break;
                case LightEditingAnnotationType.Pencil:
                    SetPencilTool(tool);
                    break;
                case LightEditingAnnotationType.FreeHighlighter:
                    SetFreeHighlighterTool(tool);
                    break;
                case LightEditingAnnotationType.TextHighlighter:
                    SetTextHighlighterTool(tool);
                    break;
                case LightEditingAnnotationType.Rectangle:
                    SetRectangleTool(tool);
                    break;
                case LightEditingAnnotationType.Ellipse:
                    SetEllipseTool(tool);
                    break;
                case LightEditingAnnotationType.Line:
                    SetLineTool(tool);
                    break;
                case LightEditingAnnotationType.Arrow:
                    SetArrowTool(tool);
                    break;
                case LightEditingAnnotationType.Text:
                    SetTextTool(tool);
                    break;
                case LightEditingAnnotationType.Image:
                    SetImageTool(tool);
                    break;
            }
        }

        _isAutoDefaultTool = false;
    }

    private void SetPanTool()
    {
        // Pan and Select both skip setup while the flag is set, although only Select is ever
        // forced that way in this class.
        if (_isAutoDefaultTool) {
            return;
        }
        _editingToolManager.SetPan(_editingToolManager.CurrentTool);
    }

    private void SetSelectTool()
    {
        if (_isAutoDefaultTool)
        {
            return;
        }

        _editingToolManager.SetSelect(_editingToolManager.CurrentTool);
    }

    /// <summary>
    /// Each drawing-tool setter drops the selection reference first, so a later CurrentAnnotation
    /// change cannot restyle an annotation that was selected before the tool changed.
    /// </summary>
    private void SetPencilTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetPencil(_editingToolManager.CurrentTool, tool.StrokeColor, tool.StrokeThickness);
    }

    /// <summary>
    /// Uses the same ToolManager pencil as SetPencilTool; the two differ only through the color and
    /// thickness in the model, and on selection an opacity below 1 is what marks ink as a
    /// highlighter.
    /// </summary>
    private void SetFreeHighlighterTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetPencil(_editingToolManager.CurrentTool, tool.StrokeColor, tool.StrokeThickness);
    }

    private void SetTextHighlighterTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetTextHighlighter(_editingToolManager.CurrentTool, tool.StrokeColor);
    }

    private void SetRectangleTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetRectangle(_editingToolManager.CurrentTool, tool.StrokeColor, tool.StrokeThickness, tool.FillColor);
    }

    private void SetEllipseTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetEllipse(_editingToolManager.CurrentTool, tool.StrokeColor, tool.StrokeThickness, tool.FillColor);
    }

    private void SetLineTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetLine(_editingToolManager.CurrentTool, tool.StrokeColor, tool.StrokeThickness);
    }

    private void SetArrowTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetArrow(_editingToolManager.CurrentTool, tool.StrokeColor, tool.StrokeThickness);
    }

    /// <summary>
    /// Passes StrokeThickness as the text size, the same field used for free text elsewhere in this
    /// class.
    /// </summary>
    private void SetTextTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetText(_editingToolManager.CurrentTool,
            tool.StrokeColor,
            tool.StrokeThickness);
    }

    /// <summary>
    /// The image to place comes from the model's AttachmentFilePath.
    /// </summary>
    private void SetImageTool(AnnotationModel tool)
    {
        _selectedAnnotation = null;
        _isMultipleAnnotationsSelected = false;
        _editingToolManager.SetStamp(_editingToolManager.CurrentTool, tool.AttachmentFilePath);
    }

    #endregion

    #region Annotation Methods

    /// <summary>
    /// Runs when a document is attached: it binds the new document's undo manager, discards hash
    /// records from the previous document, resets the tool manager's last annotation and returns to
    /// the Select tool. History listeners then receive false and false.
    /// </summary>
    private void ObvabexViewer_OnSetDoc(PDFViewWPF viewer)
    {
        _undoManager = viewer.CurrentDocument.GetUndoManager();
        _undoStates = new();

        _editingToolManager.ClearLastAnnotation();

        CurrentTool =
            new AnnotationModel
            {
                AnnotationType = LightEditingAnnotationType.Select
            };

        RaiseHistoryChangedEvent(false, false);
    }

    /// <summary>
    /// Every registered viewer receives each message; the reference check against CurrentDocument
    /// makes only the viewer showing the sender's document act on it.
    /// </summary>
    private void NotificationMessageReceived(MessengerNotification notificationMessage)
    {
        // If the message wasn't intended for this workspace, ignore it...
        if (notificationMessage.Sender != CurrentDocument) return;

        if (notificationMessage.Type is MessengerEnum.DeleteSelectedAnnotations)
        {
            DeleteSelectedAnnotations();
        }
    }

    private void DeleteSelectedAnnotations()
    {
        _editingToolManager.DeleteSelectedAnnotations();
    }

    #endregion

    #region Undo Redo Methods

    /// <summary>
    /// Returns false while no document has been set, because the undo manager is still null.
    /// </summary>
    public bool CanUndo()
    {
        return _undoManager?.CanUndo() ?? false;
    }

    public void Undo()
    {
        UndoRedo(_undoManager.CanUndo, _undoManager.Undo);
    }

    public bool CanRedo()
    {
        return _undoManager?.CanRedo() ?? false;
    }

    public void Redo()
    {
        UndoRedo(_undoManager.CanRedo, _undoManager.Redo);
    }

    /// <summary>
    /// Shared by Undo and Redo and run under the document write lock. After a step, the record
    /// stored under the hash of the state now current is moved to the hash of the state just left,
    /// so the opposite step finds it again: after undoing from B to A, a record keyed by A is
    /// re-keyed to B, and redoing from A to B moves it back to A. If no record matches, the whole
    /// layout is refreshed.
    /// </summary>
    private void UndoRedo(Func<bool> canExecute, Func<ResultSnapshot> execute)
    {
        DocLock(true);

        if (_undoManager != null && canExecute())
        {
            var snapshot = execute();
            var hash = snapshot.CurrentState().GetHash();
            if (_undoStates.TryRemove(hash, out var undoState))
            {
                _undoStates[snapshot.PreviousState().GetHash()] = undoState;
                // Refreshes the full layout when the record asks for it or when the change was on
                // a page other than the current one; otherwise redrawing the current view is
                // enough.
                if (undoState.UpdatePageLayout || undoState.PageNumber != CurrentPageNumber)
                {
                    // Update other page if any, ensuring that the page layout get completely updated
                    UpdatePageLayout();
                }
                else
                {
                    Update();
                }
            }
            else
            {
                UpdatePageLayout();
            }

            // Selection handles and all thumbnails are refreshed because the restored state may
            // differ on any page.
            _editingToolManager.UpdateSelectedAnnotations();
            ClearVisibleThumbnails();
        }

        DocUnlock();
        // Delegate equality matches the same method on the same instance, so Undo reports true and
        // false, and Redo reports false and true.
        RaiseHistoryChangedEvent(execute == _undoManager.Undo, execute == _undoManager.Redo);
    }

    /// <summary>
    /// Adds the current document state to the undo history and stores the page and refresh mode
    /// under the hash that PreviousState returns, which UndoRedo later matches. Without a document
    /// nothing is recorded, but HistoryChanged is still raised.
    /// </summary>
    public void TakeSnapshot(bool updatePageLayout, int pageNumber = 0)
    {
        DocLock(true);

        if (_undoManager != null)
        {
            var hash = _undoManager.TakeSnapshot().PreviousState().GetHash();
            _undoStates[hash] = new(pageNumber, updatePageLayout);
        }

        DocUnlock();
        RaiseHistoryChangedEvent(false, false);
    }

    #endregion

    /// <summary>
    /// Record kept per snapshot: the page the change touched, and whether stepping over it needs a
    /// full layout refresh.
    /// </summary>
    private readonly struct UndoState(int pageNumber, bool updatePageLayout)
    {
        public readonly int PageNumber = pageNumber;
        public readonly bool UpdatePageLayout = updatePageLayout;
    }
}
