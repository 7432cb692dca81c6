/*
 * Adds the chosen CompressionType and a FileSizeText string to the shared tool fields; each setter
 * goes through Set, which raises a change notice only when the value differs.
 */
using Obvabex.Application.Helpers;

namespace Obvabex.Application.Modules.EditingTools
{
    public class CompressionModel : ToolModelBase
    {
        private CompressionType _compressionType;
        private string _fileSizeText;

        public CompressionType CompressionType
        {
            get => _compressionType;
            set => Set(() => CompressionType, ref _compressionType, value);
        }

        public string FileSizeText
        {
            get => _fileSizeText;
            set => Set(() => FileSizeText, ref _fileSizeText, value);
        }
    }
}
