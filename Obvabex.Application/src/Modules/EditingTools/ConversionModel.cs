/*
 * Extends the shared tool fields with the chosen ConversionType and a Filter string; both setters
 * notify bindings through Set only when the value changes.
 */
using GalaSoft.MvvmLight;

namespace Obvabex.Application.Modules.EditingTools
{
    public class ConversionModel : ToolModelBase
    {
        private ConversionType _conversionType;
        private string _filter;

        public ConversionType ConversionType
        {
            get => _conversionType;
            set => Set(() => ConversionType, ref _conversionType, value);
        }

        public string Filter
        {
            get => _filter;
            set => Set(() => Filter, ref _filter, value);
        }
    }
}
