using System.Collections.Generic;

namespace Obvabex.Desktop.Services
{
    public enum MarginSize
    {
        /// <summary>
        /// Each value is the margin size itself, so casting to int yields 0, 15 or 30.
        /// </summary>
        NoMargin = 0,
        SmallMargin = 15,
        BigMargin = 30
    }

    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public enum PageSize
    {
        A4,
        Letter
    }

    /// <summary>
    /// Canceled covers only the user closing the print dialog, not a device or stream failure.
    /// </summary>
    public enum PrintResult
    {
        /// <summary>
        /// The printer device is currently not available
        /// </summary>
        PrinterUnavailable,

        /// <summary>
        /// The document's stream is not available
        /// </summary>
        DocumentUnavailable,

        /// <summary>
        /// The print dialog was canceled by the user
        /// </summary>
        Canceled,

        /// <summary>
        /// Printing was completed
        /// </summary>
        Completed,

        /// <summary>
        /// Printing failed for another reason
        /// </summary>
        Failed
    }

    public interface IPrintService
    {
        /// <summary>
        /// currentPage is nullable and selectedPages may choose a subset, letting callers print one
        /// page, a selection or all.
        /// </summary>
        PrintResult Print(string fileName, string password, string displayName, int? currentPage, IList<int> selectedPages);
    }
}
