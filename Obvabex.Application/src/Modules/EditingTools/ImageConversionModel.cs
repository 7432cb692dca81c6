/*
 * Adds the page margins used for image conversion to the shared tool fields, with change notices.
 */
using Obvabex.Desktop.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public class ImageConversionModel : ToolModelBase
    {
        private MarginSize _margins;

        public MarginSize Margins
        {
            get => _margins;
            set => Set(() => Margins, ref _margins, value);
        }
    }
}
