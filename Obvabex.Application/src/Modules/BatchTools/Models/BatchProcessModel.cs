/*
 * Observable holder for a collection of converted documents. Set raises PropertyChanged only when
 * the collection reference is replaced, while changes to the items are reported by
 * ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using Obvabex.Application.Services.Conversion;

namespace Obvabex.Application.Modules.BatchTools.Models
{
    public class BatchProcessModel : ObservableObject
    {
        private ObservableCollection<ConvertedDocument> _convertedDocument;

        public ObservableCollection<ConvertedDocument> ConvertedDocument
        {
            get => _convertedDocument;
            set => Set(ref _convertedDocument, value);
        }
    }
}
