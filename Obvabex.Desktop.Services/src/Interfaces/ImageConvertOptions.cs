/*
 * A plain option holder for turning images into PDF: page size, orientation, margin, and whether
 * each image becomes its own PDF.
 */
namespace Obvabex.Desktop.Services.Interfaces
{
    public class ImageConvertOptions
    {
        /// <summary>
        /// empty constructor, so that serializing/deserializing works
        /// </summary>
        public ImageConvertOptions()
        {
        }

        /// <summary>
        /// Copies the four arguments unchecked; deserializers use the empty constructor and the
        /// public setters instead.
        /// </summary>
        public ImageConvertOptions(PageSize pageSize, PageOrientation pageOrientation, bool eachImageAsSeparatePdf, MarginSize margin)
        {
            PageSize = pageSize;
            PageOrientation = pageOrientation;
            EachImageAsSeparatePdf = eachImageAsSeparatePdf;
            Margin = margin;
        }
        public PageSize PageSize { get; set; }

        public PageOrientation PageOrientation { get; set; }

        public bool EachImageAsSeparatePdf { get; set; }

        public MarginSize Margin { get; set; }
    }
}
