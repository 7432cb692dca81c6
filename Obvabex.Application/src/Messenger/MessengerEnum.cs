/*
 * Message kinds for the Messenger namespace, covering document, page, authentication, tab and
 * window events. Values are implicit, from DocLoaded at 0 to CloseWindow at 23, so inserting a
 * member renumbers all that follow.
 */
namespace Obvabex.Application.Messenger
{
    public enum MessengerEnum
    {
        DocLoaded,
        DocClosed,
        DocChanged,
        DocPagesNumbered,
        DocSaved,
        CurrentPageNumberChanged,
        TotalPageNumberChanged,
        AuthenticationChanged,
        TabSelectionChanged,
        ReloadRecentFiles,
        CloseRightSideWindow,
        AskCes,
        DeleteSelectedAnnotations,
        UpdateThumbnails,
        SaveAndReopenDoc,
        SaveProtectedDoc,
        OpenChildWindow,
        OpenToastWindow,
        CloseToastWindow,
        OpenProtectedDocumentWindow,
        OpenNpsWindow,
        OpenQuickModalTwoActionWindow,
        CloseChildWindow,
        CloseWindow,
    }
}
