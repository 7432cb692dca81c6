/*
 * Holds one output piece of a split: its number, its first and last page, display strings, and
 * whether the row may be removed. Settable values raise change notifications through Set.
 */
using System.IO;

namespace Obvabex.Application.Modules.GridView
{
    public class SplitModel : GalaSoft.MvvmLight.ObservableObject
    {
        private int _documentNumber;
        private int _startPage;
        private int _endPage;
        private bool _canBeRemoved;

        public string DocumentName { get; set; }

        public int DocumentNumber
        {
            get => _documentNumber;

            set => Set(ref _documentNumber, value);
        }

        /// <summary>
        /// FileName and PageRange are computed on each read, and no setter raises a change for
        /// them, so a bound view does not refresh them on its own.
        /// </summary>
        public string FileName => $"{DocumentName}-{_documentNumber}";

        public int StartPage
        {
            get => _startPage;
            set => Set(ref _startPage, value);
        }

        public int EndPage
        {
            get => _endPage;
            set => Set(ref _endPage, value);
        }

        public string PageRange => string.Format(Translations.Resource.Split_PageRange, _startPage, _endPage);

        public bool CanBeRemoved
        {
            get => _canBeRemoved;
            set => Set(ref _canBeRemoved, value);
        }
    }
}
