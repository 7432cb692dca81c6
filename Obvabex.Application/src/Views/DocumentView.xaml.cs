/*
 * The code-behind for a document view that connects the PDF viewer to a DocumentViewModel. When
 * the data context changes, it hands the view model the viewer and the thumbnail data. After that,
 * viewer events flow back to the view model: zoom changes are clamped into the floating panel's
 * range, clicks off a page close the preview, and annotation and history changes run the
 * document's commands.
 */
using System.Windows;
using System.Windows.Controls;
using Obvabex.Application.ViewModels;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DataGridTemplateColumn = System.Windows.Controls.DataGridTemplateColumn;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
using FileFormatConverter = Obvabex.Application.Helpers.FileFormatConverter;
using Grid = System.Windows.Controls.Grid;
using Point = System.Windows.Point;
using SearchMode = pdftron.PDF.PDFViewWPF.SearchModes;
using TextBox = System.Windows.Controls.TextBox;

namespace Obvabex.Application.Views;

public partial class DocumentView : UserControl
{
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the DocumentView class.
    /// </summary>
    public DocumentView()
    {
        InitializeComponent();
    }

    #endregion

    #region Event Handlers

    private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
    {
        // A DataContext that is not a DocumentViewModel, including null, is ignored.
        if (e.NewValue is not DocumentViewModel doc)
            return;
            
        // The cast assumes the Thumbnails content is a Grid and throws otherwise.
        doc.PDFViewControl = MainPdfView;
        ((Grid)Thumbnails.Content).DataContext = doc.Thumbnails;
    }

    private void PdfViewContainer_OnLoaded(Object sender, RoutedEventArgs e)
    {
        // Detaching the handler means later Loaded events no longer reach it.
        PdfViewContainer.Loaded -= PdfViewContainer_OnLoaded;
    }

    private void MainPdfView_PreviewMouseDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Only acts when the preview is open, and it runs in the tunneling phase before the viewer
        // sees the click.
        if (DataContext is not DocumentViewModel {IsPreviewOpen: true} document)
            return;
        
        var screenPt = e.GetPosition(MainPdfView);
        var pageNumber = MainPdfView.GetPageNumberFromScreenPt(screenPt.X, screenPt.Y);

        // A negative page number means the click missed every page, so the preview closes, and
        // marking the event handled stops the viewer from acting on the click.
        if (pageNumber < 0)
        {
            document.IsPreviewOpen = false;
            e.Handled = true;
        }
    }

    private void MainPdfView_CurrentZoomChanged(pdftron.PDF.PDFViewWPF viewer)
    {
        if (DataContext is not DocumentViewModel doc)
            return;

        // The zoom is clamped to the floating panel's range: a value above Max is stored as Max,
        // one below Min as Min, and anything else passes through.
        if (viewer.GetZoom() > FloatingPanelViewModel.FloatingPanelZoomValues.Max)
        {
            doc.FloatingPanel.Zoom = FloatingPanelViewModel.FloatingPanelZoomValues.Max;
        } else if (viewer.GetZoom() < FloatingPanelViewModel.FloatingPanelZoomValues.Min)
        {
            doc.FloatingPanel.Zoom = FloatingPanelViewModel.FloatingPanelZoomValues.Min;
        }
        else
        {
            doc.FloatingPanel.Zoom = viewer.GetZoom();
        }
    }

    // The viewer's routed events are handed to the document's commands.
    private void MainPdfView_AnnotationAdded(Object sender, RoutedEventArgs e)
    {
        (DataContext as DocumentViewModel)?.SetAnnotationAddedCommand.Execute(null);
    }

    private void MainPdfView_AnnotationsChanged(Object sender, Obvabex.Application.Resources.Controls.AnnotationsChangedEventArgs e)
    {
        (DataContext as DocumentViewModel)?.SetDocumentChangedCommand.Execute(null);
    }

    /// <summary>
    /// The event args are passed on as the command parameter, unlike the other two handlers, which
    /// pass null.
    /// </summary>
    private void MainPdfView_HistoryChanged(Object sender, Obvabex.Application.Resources.Controls.HistoryChangedEventArgs e)
    {
        (DataContext as DocumentViewModel)?.HistoryChangedCommand.Execute(e);
    }
    #endregion
}
