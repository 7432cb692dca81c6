/*
 * Stamps each page's number onto a PDF at one of six positions. The chosen position is stored in
 * user settings. DataLoading reads the stored position, and SetPositionCommand changes it.
 * ProcessSingleFile stamps every page with the chosen position and then sends the parent a message
 * with the position, a trigger and the page count. SaveToolSettings then writes the position back
 * and counts the run through the base class.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using pdftron.PDF;
using ObvaBex.Desktop.Tracking;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Properties;
using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;
using System.IO;
using System.Reflection;
using Obvabex.Translations;

namespace Obvabex.Application.Modules.EditingTools;

public class NumberPagesViewModel : EditingToolViewModelBase
{
    private readonly INumberPageService _numberPageService;
    /// <summary>
    /// The list holds one preselected entry for all pages, and no other page range is offered here.
    /// </summary>
    private ObservableCollection<NumberPageModel> _numberPageList = new()
    {
        new NumberPageModel { Header = Resource.NumberPageItem_AllPages, Trigger = "side-panel", IsSelected = true },
    };
    private PageNumberPositionType _selectedPosition;

    public NumberPagesViewModel(INumberPageService numberPageService, ITrackingService trackingService, IDocumentStorageService documentStorageService, DocumentViewModel parent)
        : base(SidePanelType.NumberPage, numberPageService.SessionService, numberPageService.NotificationService, trackingService, numberPageService.ModalService, documentStorageService, parent)
    {
        _numberPageService = numberPageService;
        SetPositionCommand = new RelayCommand<PageNumberPositionType>(SetPosition);
    }

    public ObservableCollection<NumberPageModel> NumberPageList
    {
        get => _numberPageList;
        set => Set(ref _numberPageList, value);
    }

    public PageNumberPositionType SelectedPosition
    {
        get => _selectedPosition;
        set => Set(ref _selectedPosition, value);
    }

    public RelayCommand<PageNumberPositionType> SetPositionCommand { get; set; }

    protected override void DataLoading()
    {
        GetSelectedPageNumberPosition();
    }

    private void GetSelectedPageNumberPosition()
    {
        // The setting is stored as an int and cast back to the enum, so it round-trips with the
        // cast in SaveToolSettings.
        SelectedPosition = (PageNumberPositionType)Settings.Default.SelectedNumberPagePosition;
    }

    private void SetPosition(PageNumberPositionType pageNumberPositionType)
    {
        SelectedPosition = pageNumberPositionType;
    }

    protected override void ProcessSingleFile(PDFDoc doc, object state)
    {
        // Copied once so every page and the final message use the same position, even if the
        // property changes during processing.
        var selectedPosition = SelectedPosition;

        // Relative scale 0.025 sizes the stamp to that share of the page.
        using var stamper = new Stamper(Stamper.SizeType.e_relative_scale, 0.025, 0.025);

        // The font file is looked up in a Resources folder next to the entry assembly. When that
        // location is unavailable, no font is set and the stamper keeps its default.
        var assemblyLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);

        if(assemblyLocation != null)
        {
            var myFont = Path.Combine(assemblyLocation, "Resources\\SourceSansPro.ttf");
            var font = Font.CreateTrueTypeFont(doc, myFont);
            stamper.SetFont(font);
        }

        stamper.SetFontColor(new ColorPt((double)0 / 255, (double)0 / 255, (double)0 / 255, (double)0 / 255));
        stamper.SetTextAlignment(Stamper.TextAlignment.e_align_center);
        // False places the number over the page content rather than behind it.
        stamper.SetAsBackground(false);

        using var itr = doc.GetPageIterator();
        while (itr.HasNext())
        {
            // Get the page number
            var pageNum = itr.GetPageNumber();
            // The same branch is chosen on every page. Centered positions use a horizontal offset
            // of 0 and left or right positions use 20, while each position is 20 from the top or
            // bottom edge.
            if (selectedPosition == PageNumberPositionType.TopLeft)
            {
                stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_top);
                stamper.SetPosition(20, 20);
            }
            else if (selectedPosition == PageNumberPositionType.TopCenter)
            {
                stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_top);
                stamper.SetPosition(0, 20);
            }
            else if (selectedPosition == PageNumberPositionType.TopRight)
            {
                stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_right, Stamper.VerticalAlignment.e_vertical_top);
                stamper.SetPosition(20, 20);
            }
            else if (selectedPosition == PageNumberPositionType.BottomLeft)
            {
                stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_bottom);
                stamper.SetPosition(20, 20);
            }
            else if (selectedPosition == PageNumberPositionType.BottomCenter)
            {
                stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_bottom);
                stamper.SetPosition(0, 20);
            }
            else if (selectedPosition == PageNumberPositionType.BottomRight)
            {
                stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_right, Stamper.VerticalAlignment.e_vertical_bottom);
                stamper.SetPosition(20, 20);
            }

            // The page set is limited to this one page, so each page gets its own number. For
            // example, page 3 is stamped with "3".
            stamper.StampText(doc, $@"{pageNum}", new PageSet(pageNum));

            // Increment the page iterator so that the stamper can be applied to the
            // next page in the PDF.
            itr.Next();
        }

        // The tuple carries the position, the trigger "toolbar" and the document's page count
        // after stamping.
        MessengerInstance.Send(new MessengerNotification<ValueTuple<PageNumberPositionType, string, int>>(Parent, new ValueTuple<PageNumberPositionType, string, int>(selectedPosition, "toolbar", doc.GetPageCount()), MessengerEnum.DocPagesNumbered));
    }

    protected override void SaveToolSettings(object state)
    {
        // Stored before the base call so that the Save in base.SaveToolSettings also persists the
        // position.
        Settings.Default.SelectedNumberPagePosition = (int)SelectedPosition;

        base.SaveToolSettings(state);
    }
}
