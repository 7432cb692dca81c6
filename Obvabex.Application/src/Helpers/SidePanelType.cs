/*
 * Lists the side-panel tools, and every member carries a Description text key. Compress, Convert
 * and PdfToImage also carry a RunAsync attribute. Nothing is 0, so it is the default of an unset
 * SidePanelType. Some keys mix camel case with hyphens, such as batch-imageToPdf.
 */
using System;
using System.ComponentModel;

namespace Obvabex.Application.Helpers
{
    public enum SidePanelType 
    { 
        
        [Description("nothing")]
        Nothing,
        [RunAsync]
        [Description("compress")]
        Compress,
        [Description("batch-compress")]
        BatchCompress,
        [RunAsync]
        [Description("convert")]
        Convert,
        [Description("batch-convert")]
        BatchConvert,
        [Description("batch-convert-office-to-pdf")]
        BatchConvertOfficeToPdf,
        [Description("lock")]
        Lock,
        [Description("batch-lock")]
        BatchLock,
        [Description("unlock")]
        Unlock,
        [Description("batch-unlock")]
        BatchUnlock,
        [Description("number-pages")]
        NumberPage,
        [Description("batch-merge")]
        BatchMerge,
        [Description("ces")]
        Ces, 
        [Description("split")]
        Split,
        [Description("extract")]
        Extract,
        [Description("insert")]
        Insert,
        [Description("batch-imageToPdf")]
        BatchImageToPdf,
        [Description("batch-pdfToImage")]
        BatchPdfToImage,
        /// <summary>
        /// Values are implicit and follow declaration order, from Nothing at 0 to PdfToImage at 18,
        /// so inserting a member shifts every later number.
        /// </summary>
        [RunAsync]
        [Description("pdfToImage")]
        PdfToImage,
    }
}
