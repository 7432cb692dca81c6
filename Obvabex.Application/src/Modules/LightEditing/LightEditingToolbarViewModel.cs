/*
 * Drives the annotation toolbar of a document view. A set of tool flags, grouped under
 * ToolGroupName, decides which tool is current. Pan and Select set CurrentTool directly; the other
 * tools rebuild their property panel, and the panel reports back through UpdateTool. The
 * annotation panels are created once and report through UpdateAnnotation, which sets
 * CurrentAnnotation. Setting CurrentAnnotation copies the selected annotation's properties into
 * the matching annotation panel and marks Select without replacing CurrentTool. Opening a preview
 * parks the tool on Pan, and closing it restores the parked tool through ReselectLastTool.
 */
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Tracking;
using static ObvaBex.Desktop.Tracking.Event;

namespace Obvabex.Application.Modules.LightEditing;

public class LightEditingToolbarViewModel : ContextViewModelBase
{
    private readonly DocumentViewModel _parent;
    private readonly ILightEditingServices _lightEditingServices;
    private AnnotationModel _currentTool;
    /// <summary>
    /// The tool saved by ResetToolOnPreview(true), which ReselectLastTool puts back.
    /// </summary>
    private AnnotationModel _lastSelectedTool;
    private bool _isPanToolSelected;
    private bool _isSelectToolSelected;
    private bool _isPencilToolSelected;
    private bool _isHighlighterToolSelected;
    private bool _isShapeToolSelected;
    private bool _isTextToolSelected;
    private bool _isImageToolSelected;
    private PencilPropertiesToolViewModel _pencilPropertiesTool;
    private HighlighterPropertiesToolViewModel _highlighterPropertiesTool;
    private ShapePropertiesToolViewModel _shapePropertiesTool;
    private TextPropertiesToolViewModel _textPropertiesTool;
    /// <summary>
    /// Starts as a Select model, so IsAnnotationSelected is false until a real annotation is
    /// reported.
    /// </summary>
    private AnnotationModel _currentAnnotation = new()
    { 
        AnnotationType = LightEditingAnnotationType.Select
    };
    public LightEditingToolbarViewModel(DocumentViewModel parent, 
                                        ILightEditingServices lightEditingServices,
                                        ISessionService sessionService,
                                        ITrackingService trackingService,
                                        IModalService modalService) : base(sessionService, trackingService, modalService)
    {
        _parent = parent;
        _lightEditingServices = lightEditingServices;

        // The annotation panels are built once and all share UpdateAnnotation, so any edit made in
        // them sets CurrentAnnotation.
        PencilPropertiesAnnotation = new PencilPropertiesAnnotationViewModel(lightEditingServices.PencilService, UpdateAnnotation);
        HighlighterPropertiesAnnotation = new HighlighterPropertiesAnnotationViewModel(lightEditingServices.HighlighterService, UpdateAnnotation);
        ShapePropertiesAnnotation = new ShapePropertiesAnnotationViewModel(lightEditingServices.ShapeService, UpdateAnnotation);
        TextPropertiesAnnotation = new TextPropertiesAnnotationViewModel(lightEditingServices.TextService, UpdateAnnotation);

        DeleteCurrentAnnotationCommand = new RelayCommand(DeleteCurrentAnnotation);

        // Goes through the property so CurrentTool gets a Select model. _currentTool is still null
        // here, so no switch event is tracked.
        IsSelectToolSelected = true;
    }

    /// <summary>
    /// Built from GetHashCode so that each toolbar instance can have a group name of its own.
    /// </summary>
    public string ToolGroupName => $"ToolSelection{GetHashCode()}";
    public RelayCommand DeleteCurrentAnnotationCommand { get; }

    public PencilPropertiesToolViewModel PencilPropertiesTool
    {
        get => _pencilPropertiesTool;
        set => Set(ref _pencilPropertiesTool, value);
    }

    public PencilPropertiesAnnotationViewModel PencilPropertiesAnnotation { get; set; }

    public HighlighterPropertiesToolViewModel HighlighterPropertiesTool
    {
        get => _highlighterPropertiesTool;
        set => Set(ref _highlighterPropertiesTool, value);
    }

    public HighlighterPropertiesAnnotationViewModel HighlighterPropertiesAnnotation { get; set; }

    public ShapePropertiesToolViewModel ShapePropertiesTool
    {
        get => _shapePropertiesTool;
        set => Set(ref _shapePropertiesTool, value);
    }

    public ShapePropertiesAnnotationViewModel ShapePropertiesAnnotation { get; set; }

    public TextPropertiesToolViewModel TextPropertiesTool
    {
        get => _textPropertiesTool;
        set => Set(ref _textPropertiesTool, value);
    }

    public TextPropertiesAnnotationViewModel TextPropertiesAnnotation { get; set; }

    public bool IsPanToolSelected
    {
        get => _isPanToolSelected;
        set
        {
            Set(ref _isPanToolSelected, value);
            if (value)
            {
                // Pan and Select have no property panel, so they set CurrentTool themselves.
                CurrentTool = new AnnotationModel { AnnotationType = LightEditingAnnotationType.Pan };
            }
        }
    }

    public bool IsSelectToolSelected
    {
        get => _isSelectToolSelected;
        set
        {
            Set(ref _isSelectToolSelected, value);
            if (value)
            {
                CurrentTool = new AnnotationModel { AnnotationType = LightEditingAnnotationType.Select };
            }
        }
    }

    public bool IsPencilToolSelected
    {
        get => _isPencilToolSelected;
        set
        {
            Set(ref _isPencilToolSelected, value);
            if (value)
            {
                // A fresh panel is built every time the flag turns on. It is given UpdateTool as
                // its way to change CurrentTool.
                PencilPropertiesTool = new PencilPropertiesToolViewModel(_lightEditingServices.PencilService, UpdateTool);
            }
        }
    }

    public bool IsHighlighterToolSelected
    {
        get => _isHighlighterToolSelected;
        set
        {
            Set(ref _isHighlighterToolSelected, value);
            if (value)
            {
                // The highlighter panel's constructor loads the saved or default tool and calls
                // UpdateTool at once, so CurrentTool becomes a highlighter during this assignment.
                HighlighterPropertiesTool = new HighlighterPropertiesToolViewModel(_lightEditingServices.HighlighterService, UpdateTool);
            }
        }
    }

    public bool IsShapeToolSelected
    {
        get => _isShapeToolSelected;
        set
        {
            Set(ref _isShapeToolSelected, value);
            if (value)
            {
                ShapePropertiesTool = new ShapePropertiesToolViewModel(_lightEditingServices.ShapeService, UpdateTool);
            }
        }
    }

    public bool IsTextToolSelected
    {
        get => _isTextToolSelected;
        set
        {
            Set(ref _isTextToolSelected, value);
            if (value)
            {
                TextPropertiesTool = new TextPropertiesToolViewModel(_lightEditingServices.TextService, UpdateTool);
            }
        }
    }

    public bool IsImageToolSelected
    {
        get => _isImageToolSelected;
        // The flag changes only through SetImageTool, which can refuse the change.
        set => SetImageTool(value);
    }

    private void SetImageTool(bool value)
    {
        if (value)
        {
            var openFileDialog = new OpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "All files (*.jpg;*.jpeg;*.png;*.gif;*.tiff;*.bmp;*.emf;*.wmf)|*.jpg;*.jpeg;*.png;*.gif;*.tiff;*.bmp;*.emf;*.wmf",
                DefaultExt = ".jpg",
            };

            var result = openFileDialog.ShowDialog();
            // The flag is set only when a file was chosen. Cancelling leaves _isImageToolSelected
            // and CurrentTool as they were.
            if (result == true)
            {
                Set(ref _isImageToolSelected, true, propertyName: nameof(IsImageToolSelected));
                // The chosen path travels inside the tool model as AttachmentFilePath.
                UpdateTool(new AnnotationModel()
                {
                    AnnotationType = LightEditingAnnotationType.Image,
                    AttachmentFilePath = openFileDialog.FileName
                });
            }
        }
        else
        {
            Set(ref _isImageToolSelected, false, propertyName: nameof(IsImageToolSelected));
        }
    }

    public AnnotationModel CurrentTool
    {
        get => _currentTool;
        set
        {
            var previousTool = _currentTool;
            // Nothing is tracked when Set finds the same reference.
            if (Set(ref _currentTool, value))
            {
                // Tracks a switch only when both the old and new tools exist and their types
                // differ. A change from Select to Pencil sends the text "Pencil", but a change
                // from null, or to null, sends nothing.
                if (previousTool != null && value != null && previousTool.AnnotationType != value?.AnnotationType)
                {
                    TrackEventAsyncCommand.Execute(Document.SwitchedTool(value.AnnotationType.ToString()));
                }
            }
        }
    }

    public AnnotationModel CurrentAnnotation
    {
        get => _currentAnnotation;
        set
        {
            Set(ref _currentAnnotation, value);
            // Runs after the field is set, because the handlers read _currentAnnotation.
            HandleSelectedAnnotation();
            RaisePropertyChanged("IsAnnotationSelected");
        }
    }

    public bool IsAnnotationSelected
    {
        get
        {
            if (CurrentAnnotation == null)
            {
                return false;
            }

            // A multiple selection counts as selected whatever its AnnotationType is.
            if (CurrentAnnotation.IsMultipleAnnotation)
            {
                return true;
            }

            return CurrentAnnotation.AnnotationType != LightEditingAnnotationType.None &&
                   CurrentAnnotation.AnnotationType != LightEditingAnnotationType.Pan &&
                   CurrentAnnotation.AnnotationType != LightEditingAnnotationType.Select;
        }
    }

    private void HandleSelectedAnnotation()
    {
        if (_currentAnnotation == null)
        {
            return;
        }

        // Pan, Select, None and any unlisted type skip the panel update but still mark the Select
        // tool below.
        switch (_currentAnnotation.AnnotationType)
        {
            case LightEditingAnnotationType.Pencil: SetPencilProperties(); break;
            case LightEditingAnnotationType.FreeHighlighter: SetFreeHighlighterProperties(); break;
            case LightEditingAnnotationType.TextHighlighter: SetTextHighlighterProperties(); break;
            case LightEditingAnnotationType.Rectangle: SetRectangleProperties(); break;
            case LightEditingAnnotationType.Ellipse: SetEllipseProperties(); break;
            case LightEditingAnnotationType.Line: SetLineProperties(); break;
            case LightEditingAnnotationType.Arrow: SetArrowProperties(); break;
            case LightEditingAnnotationType.Text: SetTextProperties(); break;
            case LightEditingAnnotationType.Image: SetImageProperties(); break;
        }

        // Writes the field and notifies, instead of using the setter, so CurrentTool is not
        // replaced by a new Select model.
        Set(ref _isSelectToolSelected, true, propertyName: nameof(IsSelectToolSelected));
    }

    /// <summary>
    /// All callers here use the default, so the pencil tool flag is always cleared when a pencil
    /// annotation is selected.
    /// </summary>
    private void SetPencilProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsPencilToolSelected = false;
        }

        PencilPropertiesAnnotation.AnnotationTool = new PencilModel()
        {
            StrokeColor = _currentAnnotation.StrokeColor,
            StrokeThickness = _currentAnnotation.StrokeThickness
        };
    }

    private void SetFreeHighlighterProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsHighlighterToolSelected = false;
        }

        // The selected stroke color goes through GetHighlighterTransparentColor before it reaches
        // the highlighter panel.
        HighlighterPropertiesAnnotation.AnnotationTool = new HighlighterModel()
        {
            HighlighterType = HighlighterType.Free,
            StrokeColor = HighlighterService.GetHighlighterTransparentColor(_currentAnnotation.StrokeColor),
            StrokeThickness = _currentAnnotation.StrokeThickness
        };
    }

    private void SetTextHighlighterProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsHighlighterToolSelected = false;
        }

        HighlighterPropertiesAnnotation.AnnotationTool = new HighlighterModel()
        {
            HighlighterType = HighlighterType.Text,
            StrokeColor = HighlighterService.GetHighlighterTransparentColor(_currentAnnotation.StrokeColor),
        };
    }

    private void SetRectangleProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsShapeToolSelected = false;
        }

        ShapePropertiesAnnotation.AnnotationTool = new ShapeModel()
        {
            ShapeType = ShapeType.Rectangle,
            FillColor = _currentAnnotation.FillColor,
            StrokeColor = _currentAnnotation.StrokeColor,
            StrokeThickness = _currentAnnotation.StrokeThickness,
        };
    }

    private void SetEllipseProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsShapeToolSelected = false;
        }

        ShapePropertiesAnnotation.AnnotationTool = new ShapeModel()
        {
            ShapeType = ShapeType.Ellipse,
            FillColor = _currentAnnotation.FillColor,
            StrokeColor = _currentAnnotation.StrokeColor,
            StrokeThickness = _currentAnnotation.StrokeThickness,
        };
    }

    private void SetLineProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsShapeToolSelected = false;
        }

        ShapePropertiesAnnotation.AnnotationTool = new ShapeModel()
        {
            ShapeType = ShapeType.Line,
            StrokeColor = _currentAnnotation.StrokeColor,
            StrokeThickness = _currentAnnotation.StrokeThickness,
        };
    }

    private void SetArrowProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsShapeToolSelected = false;
        }

        ShapePropertiesAnnotation.AnnotationTool = new ShapeModel()
        {
            ShapeType = ShapeType.Arrow,
            StrokeColor = _currentAnnotation.StrokeColor,
            StrokeThickness = _currentAnnotation.StrokeThickness,
        };
    }

    private void SetTextProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsTextToolSelected = false;
        }

        // Text annotations keep their color in StrokeColor and their font size in StrokeThickness,
        // so both are mapped across here.
        TextPropertiesAnnotation.AnnotationTool = new TextModel()
        {
            ForegroundColor = _currentAnnotation.StrokeColor,
            FontSize = _currentAnnotation.StrokeThickness,
        };
    }

    /// <summary>
    /// Images have no annotation panel, so only the tool flag is cleared.
    /// </summary>
    private void SetImageProperties(bool unselect = true)
    {
        if (unselect)
        {
            IsImageToolSelected = false;
        }
    }

    private void UpdateTool(AnnotationModel tool)
    {
        CurrentTool = tool;
    }

    private void UpdateAnnotation(AnnotationModel annotation)
    {
        CurrentAnnotation = annotation;
    }

    private void DeleteCurrentAnnotation()
    {
        // Deletion is sent as a message for the parent's current document, not carried out here.
        MessengerInstance.Send(new MessengerNotification(_parent.CurrentDocument, MessengerEnum.DeleteSelectedAnnotations));
    }

    public void ResetToolOnPreview(bool isPreviewOpen)
    {
        if (isPreviewOpen)
        {
            // The tool is parked and CurrentTool cleared before Pan is set, so the Pan setter sees
            // a null previous tool and tracks no switch.
            _lastSelectedTool = CurrentTool;
            CurrentTool = null;
            IsPanToolSelected = true;
        }
        else
        {
            ReselectLastTool();
        }
    }

    private void ReselectLastTool()
    {
        // Restores the tool through fields, so no panel is rebuilt and no switch event is tracked.
        Set(ref _currentTool, _lastSelectedTool, propertyName: nameof(CurrentTool));
        // Image has no case, so restoring an image tool sets no flag.
        switch (_lastSelectedTool.AnnotationType)
        {
            case LightEditingAnnotationType.Pan:
                Set(ref _isPanToolSelected, true, propertyName: nameof(IsPanToolSelected));
                break;
            case LightEditingAnnotationType.Select:
                Set(ref _isSelectToolSelected, true, propertyName: nameof(IsSelectToolSelected));
                break;
            case LightEditingAnnotationType.Pencil:
                Set(ref _isPencilToolSelected, true, propertyName: nameof(IsPencilToolSelected));
                break;
            case LightEditingAnnotationType.FreeHighlighter:
            case LightEditingAnnotationType.TextHighlighter:
                Set(ref _isHighlighterToolSelected, true, propertyName: nameof(IsHighlighterToolSelected));
                break;
            case LightEditingAnnotationType.Rectangle:
            case LightEditingAnnotationType.Ellipse:
            case LightEditingAnnotationType.Line:
            case LightEditingAnnotationType.Arrow:
                Set(ref _isShapeToolSelected, true, propertyName: nameof(IsShapeToolSelected));
                break;
            case LightEditingAnnotationType.Text:
                Set(ref _isTextToolSelected, true, propertyName: nameof(IsTextToolSelected));
                break;
        }
    }
}
