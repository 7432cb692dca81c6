/*
 * Builds the AnalyticsEvent objects the tracking code sends, with one static factory per event,
 * grouped into nested static classes by area. Each factory sets a fixed event name and copies its
 * arguments into the generic slots custom_string1 to 3, custom_int1 to 3 and custom_boolean1, so
 * the same slot means different things in different events and only the event name tells them
 * apart. Most factories put a trigger in custom_string2, a failure flag in custom_boolean1 and
 * error text in custom_string3, often cut to a cap first. The factories only build objects:
 * TrackingService later adds the local token and country and posts them, and TrackingLogger builds
 * App.Crashed from error log entries.
 */
using System.Text;
using ObvaBex.Desktop.Extensions;

namespace ObvaBex.Desktop.Tracking;

/// <summary>
/// Factories for every analytics event; each maps its arguments onto the generic custom_* slots of
/// AnalyticsEvent.
/// </summary>
public static class Event
{
    /// <summary>
    /// Character cap for error text in most events; longer errors are cut to their first 32 chars.
    /// </summary>
    private const int maxLength = 32;
    /// <summary>
    /// Byte cap for the document-open error, measured in UTF-8 rather than chars.
    /// </summary>
    private const int maxOpenErrorBytes = 128;

    /// <summary>
    /// Null stays null and strings of 32 chars or fewer pass unchanged; a 40-char message keeps
    /// chars 0 to 31.
    /// </summary>
    private static string GetTruncatedError(string error)
    {
        // Length counts UTF-16 code units, so the cap is 32 code units rather than 32 visible
        // characters, and a character outside the basic plane counts as two. The default empty
        // string has length 0 and is returned as is.
        return error?.Length > maxLength ? error?[..maxLength] : error;
    }

    /// <summary>
    /// Shortens value to the longest prefix whose UTF-8 encoding fits in maxBytes; null, empty or
    /// already-fitting input is returned as is.
    /// </summary>
    private static string TruncateToUtf8Bytes(string value, int maxBytes)
    {
        // The early return skips the trimming loop in the common case. For example, 100 ASCII
        // chars are 100 bytes and pass unchanged, while 70 copies of "é" are 140 bytes and go on
        // to the loop.
        if (string.IsNullOrEmpty(value) || Encoding.UTF8.GetByteCount(value) <= maxBytes)
            return value;

        // Drops one char per step from the end, re-counting the prefix bytes each time, so the
        // cost grows with the amount trimmed.
        var end = value.Length;
        // Tracing 70 copies of "é" at 2 bytes each with a cap of 128: the prefix is re-counted at
        // 70, 69 and so on, and the loop stops at end 64, where the prefix is exactly 128 bytes.
        while (end > 0 && Encoding.UTF8.GetByteCount(value, 0, end) > maxBytes)
        {
            // The end > 0 guard stops the loop at an empty prefix. With a cap of 128 and non-empty
            // input, the loop ends as soon as the prefix fits.
            end--;
        }

        // A prefix ending on a high surrogate would hold half a surrogate pair, so that char is
        // dropped too; e.g. 126 ASCII chars plus an emoji trim to the 126 chars.
        if (end > 0 && char.IsHighSurrogate(value[end - 1]))
        {
            // With Encoding.UTF8, a trailing lone high surrogate is counted as a 3-byte
            // replacement character. So 125 ASCII chars plus an emoji (129 bytes) stop the loop at
            // end 126 (125 + 3 = 128 bytes), and this step then drops the dangling surrogate,
            // leaving 125 chars.
            end--;
        }

        // The range slice returns the prefix [0, end). This can be an empty string when even the
        // first char does not fit the cap.
        return value[..end];
    }

    /// <summary>
    /// Installed and Opened add AppModelManager.TrackingIdentifier in custom_string3, while Closed,
    /// Crashed and SetDefault do not. Crashed is the event TrackingLogger builds for each enabled
    /// log entry it reports.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// TrackingIdentifier is read when the event object is built, not when TrackingService
        /// posts it. A value that changes in between is not reflected in the event.
        /// </summary>
        public static AnalyticsEvent Installed(string osBuild, string oldAppVersion) =>
            new("desktop.app.installed")
            {
                custom_string1 = osBuild,
                custom_string2 = oldAppVersion,
                custom_string3 = AppModelManager.TrackingIdentifier
            };
            
        /// <summary>
        /// The language goes in custom_string1, the same slot Closed uses, so opened and closed
        /// events can be compared on it.
        /// </summary>
        public static AnalyticsEvent Opened(string language) =>
            new("desktop.app.opened")
            {
                custom_string1 = language,
                custom_string3 = AppModelManager.TrackingIdentifier
            };
            
        /// <summary>
        /// Only the language is set here, and no identifier is added, unlike Opened.
        /// </summary>
        public static AnalyticsEvent Closed(string language) =>
            new("desktop.app.closed")
            {
                custom_string1 = language
            };

        /// <summary>
        /// Same 32-char cut as GetTruncatedError, written inline. The event name must match
        /// CRASHED_EVENT_ID in TrackingService or debouncing stops applying.
        /// </summary>
        public static AnalyticsEvent Crashed(string error) =>
            new("desktop.app.crashed")
            {
                custom_string3 = error?.Length > maxLength ? error?[..maxLength] : error
            };

        /// <summary>
        /// The trigger goes into custom_string2, the slot every other factory here uses for a
        /// trigger, so custom_string1 is left unset.
        /// </summary>
        public static AnalyticsEvent SetDefault(string trigger) =>
            new("desktop.app.set_default")
            {
                custom_string2 = trigger
            };
    }

    /// <summary>
    /// SignedUp and LoggedIn share the isFailed and error pattern, with the error cut to 32 chars
    /// by GetTruncatedError before it is stored.
    /// </summary>
    public static class User
    {
        /// <summary>
        /// Error defaults to an empty string, not null, so with NullValueHandling.Ignore the field
        /// is still sent, as an empty value.
        /// </summary>
        public static AnalyticsEvent SignedUp(bool isFailed = false, string error = "") =>
            new("desktop.user.signed_up")
            {
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// The strategy goes in custom_string1. A failed login with a 50-char error message sends
        /// only its first 32 chars in custom_string3.
        /// </summary>
        public static AnalyticsEvent LoggedIn(string strategy, bool isFailed = false, string error = "") =>
            new("desktop.user.logged_in")
            {
                custom_string1 = strategy,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
        
        /// <summary>
        /// The int is sent as passed, with 0 when the caller omits it. No range check is made.
        /// </summary>
        public static AnalyticsEvent LoggedOut(int logoutType = 0) =>
            new("desktop.user.logged_out")
            {
                custom_int1 = logoutType
            };

        /// <summary>
        /// custom_boolean1 holds loggedIn here, although most other events use that slot for
        /// isFailed. Readers of the data must therefore key on the event name.
        /// </summary>
        public static AnalyticsEvent Upgrade(bool loggedIn) =>
            new("desktop.user.upgrade")
            {
                custom_boolean1 = loggedIn
            };
    }

    /// <summary>
    /// The only factory here carries no failure flag or error text.
    /// </summary>
    public static class Modal
    {
        /// <summary>
        /// The modal name goes in custom_string1 and the trigger in custom_string2.
        /// </summary>
        public static AnalyticsEvent Opened(string modal, string trigger) =>
            new("desktop.modal.opened")
            {
                custom_string1 = modal,
                custom_string2 = trigger
            };
    }

    /// <summary>
    /// Page events use custom_string3 for tab details rather than error text.
    /// </summary>
    public static class Page
    {
        /// <summary>
        /// tabInfo defaults to an empty string and is stored without any length cap, unlike the
        /// error text other events put in the same slot.
        /// </summary>
        public static AnalyticsEvent Opened(string page, string trigger, string tabInfo = "") =>
            new("desktop.page.opened")
            {
                custom_string1 = page,
                custom_string2 = trigger,
                custom_string3 = tabInfo
            };
    }
    
    /// <summary>
    /// Scores are stored in custom_int1 exactly as passed, without any range check.
    /// </summary>
    public static class Metrics
    {
        /// <summary>
        /// Only the score is sent, and no tool or trigger is attached.
        /// </summary>
        public static AnalyticsEvent NPSSent(int score) =>
            new("desktop.metrics.nps_sent")
            {
                custom_int1 = score
            };
            
        /// <summary>
        /// The tool goes in custom_string1 and the score in custom_int1, the same int slot NPSSent
        /// uses.
        /// </summary>
        public static AnalyticsEvent CESSent(string tool, int score) =>
            new("desktop.metrics.ces_sent")
            {
                custom_string1 = tool,
                custom_int1 = score
            };
    }
    
    /// <summary>
    /// Opened caps error text at 128 UTF-8 bytes, while Saved, SavedAs and Printed cap it at 32
    /// chars. Protected and Unprotected take no error text at all.
    /// </summary>
    public static class Document
    {
        /// <summary>
        /// duration is cast to int, which drops the fraction; 2.9 is sent as 2. The error uses the
        /// 128-byte UTF-8 cap instead of the 32-char cap.
        /// </summary>
        public static AnalyticsEvent Opened(string security,
            string trigger,
            int pdfSize,
            int pages,
            double duration,
            bool isFailed = false,
            string error = "") =>
            new("desktop.document.opened")
            {
                custom_string1 = security,
                custom_string2 = trigger,
                custom_int1 = pdfSize,
                custom_int2 = pages,
                custom_int3 = (int)duration,
                custom_boolean1 = isFailed,
                custom_string3 = TruncateToUtf8Bytes(error, maxOpenErrorBytes)
            };

        /// <summary>
        /// custom_string1 is a fixed label and properties goes in custom_int3.
        /// </summary>
        public static AnalyticsEvent Protected(string trigger, int properties, bool isFailed = false) =>
            new("desktop.document.protected")
            {
                custom_string1 = "protect",
                custom_string2 = trigger,
                custom_int3 = properties,
                custom_boolean1 = isFailed
            };

        /// <summary>
        /// Mirrors Protected with the label "unlock" and its own event name. The same int3 and
        /// boolean1 layout keeps the two events comparable.
        /// </summary>
        public static AnalyticsEvent Unprotected(string trigger, int properties, bool isFailed = false) =>
            new("desktop.document.unprotected")
            {
                custom_string1 = "unlock",
                custom_string2 = trigger,
                custom_int3 = properties,
                custom_boolean1 = isFailed
            };

        /// <summary>
        /// The trigger goes in custom_string2 and custom_string1 stays unset. Any error over 32
        /// chars is cut.
        /// </summary>
        public static AnalyticsEvent Saved(string trigger, bool isFailed = false, string error = "") =>
            new("desktop.document.saved")
            {
                custom_string2 = trigger,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// Same slot layout as Saved; only the event name differs.
        /// </summary>
        public static AnalyticsEvent SavedAs(string trigger, bool isFailed = false, string error = "") =>
            new("desktop.document.saved_as")
            {
                custom_string2 = trigger,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// The page count goes in custom_int2, the slot Opened uses for pages.
        /// </summary>
        public static AnalyticsEvent Printed(string trigger, int pages, bool isFailed = false, string error = "") =>
            new("desktop.document.printed")
            {
                custom_string2 = trigger,
                custom_int2 = pages,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// The tool name goes in custom_string1, the same slot Metrics.CESSent uses for its tool.
        /// </summary>
        public static AnalyticsEvent SwitchedTool(string tool) =>
            new("desktop.document.switched_tool")
            {
                custom_string1 = tool
            };
    }

    /// <summary>
    /// Each factory here puts annotationType in custom_string1 and the trigger in custom_string2.
    /// Colour options and sizes go in the int slots, with a layout that varies per method.
    /// </summary>
    public static class Annotation
    {
        /// <summary>
        /// The error is passed through uncut for all annotation events, unlike the document and
        /// tool events.
        /// </summary>
        public static AnalyticsEvent PenUsed(string annotationType,
            string trigger,
            int colorOption,
            int thickness,
            bool isFailed = false,
            string error = "") =>
            new("desktop.annotation.pen_used")
            {
                custom_string1 = annotationType,
                custom_string2 = trigger,
                custom_int1 = colorOption,
                custom_int2 = thickness,
                custom_boolean1 = isFailed,
                custom_string3 = error
            };

        /// <summary>
        /// Same slot layout as PenUsed; only the event name differs.
        /// </summary>
        public static AnalyticsEvent HighlighterUsed(string annotationType,
            string trigger,
            int colorOption,
            int thickness,
            bool isFailed = false,
            string error = "") =>
            new("desktop.annotation.highlighter_used")
        {
            custom_string1 = annotationType,
            custom_string2 = trigger,
            custom_int1 = colorOption,
            custom_int2 = thickness,
            custom_boolean1 = isFailed,
            custom_string3 = error
        };

        /// <summary>
        /// The fill colour goes in custom_int1 and the stroke colour in custom_int3, with thickness
        /// between them in custom_int2.
        /// </summary>
        public static AnalyticsEvent ShapeUsed(string annotationType,
            string trigger,
            int fillColorOption,
            int thickness,
            int strokeColorOption,
            bool isFailed = false,
            string error = "") => 
            new("desktop.annotation.shape_used")
        {
            custom_string1 = annotationType,
            custom_string2 = trigger,
            custom_int1 = fillColorOption,
            custom_int2 = thickness,
            custom_int3 = strokeColorOption,
            custom_boolean1 = isFailed,
            custom_string3 = error
        };

        /// <summary>
        /// The font size takes custom_int2, the slot that Pen, Highlighter and Shape use for
        /// thickness.
        /// </summary>
        public static AnalyticsEvent TextUsed(string annotationType,
            string trigger,
            int colorOption,
            int fontSize,
            bool isFailed = false,
            string error = "") =>
            new("desktop.annotation.text_used")
        {
            custom_string1 = annotationType,
            custom_string2 = trigger,
            custom_int1 = colorOption,
            custom_int2 = fontSize,
            custom_boolean1 = isFailed,
            custom_string3 = error
        };

        /// <summary>
        /// No int slots are set, since an image carries no colour or size option here.
        /// </summary>
        public static AnalyticsEvent ImageUsed(string annotationType,
            string trigger,
            bool isFailed = false,
            string error = "") =>
            new("desktop.annotation.image_used")
        {
            custom_string1 = annotationType,
            custom_string2 = trigger,
            custom_boolean1 = isFailed,
            custom_string3 = error
        };
    }

    /// <summary>
    /// In most page tools, custom_int1 holds the pages acted on and custom_int2 the total pages,
    /// while conversions and compression put the file size in custom_int1. Batch tools move the
    /// duration into custom_int2. Error text is always cut to 32 chars.
    /// </summary>
    public static class Tool
    {
        /// <summary>
        /// Duration is truncated toward zero by the int cast, so 0.7 is sent as 0 and 12.99 as 12.
        /// </summary>
        public static AnalyticsEvent PdfConverted(string toType,
            string trigger,
            int pdfSize,
            int pages,
            double duration,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pdf_converted")
            {
                custom_string1 = toType,
                custom_string2 = trigger,
                custom_int1 = pdfSize,
                custom_int2 = pages,
                custom_int3 = (int)duration,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// Same layout as PdfConverted, except that custom_string1 holds the source type rather
        /// than the target type.
        /// </summary>
        public static AnalyticsEvent OfficeConverted(string fromType,
            string trigger,
            int pdfSize,
            int pages,
            double duration,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.office_converted")
            {
                custom_string1 = fromType,
                custom_string2 = trigger,
                custom_int1 = pdfSize,
                custom_int2 = pages,
                custom_int3 = (int)duration,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// The compression type goes in custom_string1, and the size, pages and duration use the
        /// same slots as the converters.
        /// </summary>
        public static AnalyticsEvent PdfCompressed(string compressionType,
            string trigger,
            int pdfSize,
            int pages,
            double duration,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pdf_compressed")
            {
                custom_string1 = compressionType,
                custom_string2 = trigger,
                custom_int1 = pdfSize,
                custom_int2 = pages,
                custom_int3 = (int)duration,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// custom_int1 is left unset, and the page count sits in custom_int2 as the total.
        /// </summary>
        public static AnalyticsEvent PagesNumbered(string position,
            string trigger,
            int pages,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_numbered")
            {
                custom_string1 = position,
                custom_string2 = trigger,
                custom_int2 = pages,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// Moving 3 of 10 pages sends 3 in custom_int1 and 10 in custom_int2.
        /// </summary>
        public static AnalyticsEvent PagesMoved(string trigger,
            int selectedPagesCount,
            int totalPagesCount,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_moved")
            {
                custom_string2 = trigger,
                custom_int1 = selectedPagesCount,
                custom_int2 = totalPagesCount,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// Same layout as PagesMoved under its own event name.
        /// </summary>
        public static AnalyticsEvent PagesDeleted(string trigger,
            int selectedPagesCount,
            int totalPagesCount,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_deleted")
            {
                custom_string2 = trigger,
                custom_int1 = selectedPagesCount,
                custom_int2 = totalPagesCount,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// Same layout as PagesMoved under its own event name.
        /// </summary>
        public static AnalyticsEvent PagesDuplicated(string trigger,
            int selectedPagesCount,
            int totalPagesCount,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_duplicated")
            {
                custom_string2 = trigger,
                custom_int1 = selectedPagesCount,
                custom_int2 = totalPagesCount,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// Adds the rotation direction in custom_string1 to the selected and total counts.
        /// </summary>
        public static AnalyticsEvent PagesRotated(string direction,
            string trigger,
            int selectedPagesCount,
            int totalPagesCount,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_rotated")
            {
                custom_string1 = direction,
                custom_string2 = trigger,
                custom_int1 = selectedPagesCount,
                custom_int2 = totalPagesCount,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// custom_int1 holds the number of blank pages added, not a selection count.
        /// </summary>
        public static AnalyticsEvent PagesInsertedBlank(string position,
            string trigger,
            int insertedPagesCount,
            int totalPagesCount,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_inserted_blank")
            {
                custom_string1 = position,
                custom_string2 = trigger,
                custom_int1 = insertedPagesCount,
                custom_int2 = totalPagesCount,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// The target type goes in custom_string1, and the exported and total page counts take int1
        /// and int2.
        /// </summary>
        public static AnalyticsEvent PagesExported(string toType,
            string trigger,
            int pagesExported,
            int totalPages,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_exported")
            {
                custom_string1 = toType,
                custom_string2 = trigger,
                custom_int1 = pagesExported,
                custom_int2 = totalPages,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// The number of source documents goes in custom_int3, the only place where it appears
        /// among page tools.
        /// </summary>
        public static AnalyticsEvent PagesInsertedFromPdf(string position,
            string trigger,
            int pagesInserted,
            int totalPages,
            int documentsInserted,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.pages_inserted_pdf")
            {
                custom_string1 = position,
                custom_string2 = trigger,
                custom_int1 = pagesInserted,
                custom_int2 = totalPages,
                custom_int3 = documentsInserted,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// The bool is sent as 1 or 0 in custom_int3 because custom_boolean1 already holds
        /// isFailed.
        /// </summary>
        public static AnalyticsEvent Split(int newDocuments,
            int totalPages,
            bool isSplittedAfterEveryPage,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.split")
            {
                custom_int1 = newDocuments,
                custom_int2 = totalPages,
                custom_int3 = isSplittedAfterEveryPage ? 1 : 0,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// The separate-files flag becomes 1 or 0 in custom_int3, as in Split, because
        /// custom_boolean1 holds isFailed.
        /// </summary>
        public static AnalyticsEvent Extract(int selectedPages,
            int totalPages,
            bool isSeparateFiles,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.extract")
            {
                custom_int1 = selectedPages,
                custom_int2 = totalPages,
                custom_int3 = isSeparateFiles ? 1 : 0,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// In batch events custom_int2 holds the truncated duration rather than a page count.
        /// </summary>
        public static AnalyticsEvent BatchCompressed(string compressionType,
            string trigger,
            int documents,
            double duration,
            int properties,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.batch_compressed")
            {
                custom_string1 = compressionType,
                custom_string2 = trigger,
                custom_int1 = documents,
                custom_int2 = (int)duration,
                custom_int3 = properties,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// Same layout as BatchCompressed, with the target type in custom_string1.
        /// </summary>
        public static AnalyticsEvent BatchConverted(string toType,
            string trigger,
            int documents,
            double duration,
            int properties,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.batch_converted")
            {
                custom_string1 = toType,
                custom_string2 = trigger,
                custom_int1 = documents,
                custom_int2 = (int)duration,
                custom_int3 = properties,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// The event name says batch_office_converted rather than the method name. isOffline is
        /// sent as 1 or 0 in custom_int3.
        /// </summary>
        public static AnalyticsEvent BatchOfficeToPdfConverted(string processInformation,
            string trigger,
            int documents,
            double duration,
            bool isOffline,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.batch_office_converted")
            {
                custom_string1 = processInformation,
                custom_string2 = trigger,
                custom_int1 = documents,
                custom_int2 = (int)duration,
                custom_int3 = isOffline ? 1 : 0,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// custom_int3 is left unset, because this batch event takes no properties value.
        /// </summary>
        public static AnalyticsEvent BatchProtected(string trigger,
            int documents,
            double duration,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.batch_protected")
            {
                custom_string2 = trigger,
                custom_int1 = documents,
                custom_int2 = (int)duration,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// Same layout as BatchProtected under its own event name.
        /// </summary>
        public static AnalyticsEvent BatchUnprotected(string trigger,
            int documents,
            double duration,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.batch_unprotected")
            {
                custom_string2 = trigger,
                custom_int1 = documents,
                custom_int2 = (int)duration,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
            
        /// <summary>
        /// Sets no custom_string1, but keeps properties in custom_int3 like the other batch tools.
        /// </summary>
        public static AnalyticsEvent BatchMerged(string trigger,
            int documents,
            double duration,
            int properties,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.batch_merged")
            {
                custom_string2 = trigger,
                custom_int1 = documents,
                custom_int2 = (int)duration,
                custom_int3 = properties,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };

        /// <summary>
        /// The separate-PDF flag becomes 1 or 0 in custom_int3, and a duration of 3.6 is sent as 3
        /// in custom_int2.
        /// </summary>
        public static AnalyticsEvent BatchImageToPdfConverted(string options,
            string trigger,
            int documents,
            double duration,
            bool isEachImageAsSeparatePDF,
            bool isFailed = false,
            string error = "") =>
            new("desktop.tool.batch_image_to_pdf_converted")
            {
                custom_string1 = options,
                custom_string2 = trigger,
                custom_int1 = documents,
                custom_int2 = (int)duration,
                custom_int3 = isEachImageAsSeparatePDF ? 1 : 0,
                custom_boolean1 = isFailed,
                custom_string3 = GetTruncatedError(error)
            };
    }
}
