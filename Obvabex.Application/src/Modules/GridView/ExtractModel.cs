/*
 * Represents one output file of the extract tool: either one page in SelectedPage or a set of
 * pages in SelectedPages, with text for its name and for the pages it covers. PageRange uses
 * SelectedPages when it is set and falls back to SelectedPage.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obvabex.Application.Modules.GridView
{
    public class ExtractModel : GalaSoft.MvvmLight.ObservableObject
    {
        private int _selectedPage;

        public string DocumentName { get; set; }

        /// <summary>
        /// Uses SelectedPage even for a combined row, where it stays 0, so the name ends in -0.
        /// </summary>
        public string FileName => $"{DocumentName}-{_selectedPage}";

        public string PageRange
        {
            get
            {
                if (SelectedPages != null)
                {
                    var stringBuilder = new StringBuilder();
                    // True while the current run holds only its first page; false once a run is
                    // open and its end still has to be appended.
                    var firstIteration = true;

                    // Collapses runs of consecutive numbers in list order: [1,2,3,5,7,8] gives
                    // "1-3, 5, 7-8". The list is not sorted first, and an empty list yields an
                    // empty string.
                    for (int i = 0; i < SelectedPages.Count; i++)
                    {
                        if (i > 0 && (SelectedPages[i] == (SelectedPages[i - 1] + 1)))
                        {
                            firstIteration = false;
                        }
                        else
                        {
                            if (!firstIteration)
                            {
                                stringBuilder.Append("-" + SelectedPages[i - 1]);
                            }

                            if (stringBuilder.Length > 0)
                            {
                                stringBuilder.Append(", ");
                            }

                            stringBuilder.Append(SelectedPages[i].ToString());
                            firstIteration = true;
                        }
                    }

                    if (!firstIteration)
                    {
                        stringBuilder.Append("-" + SelectedPages[SelectedPages.Count - 1]);
                    }

                    return string.Format(Translations.Resource.Split_PageSingle, stringBuilder.ToString());
                }

                return string.Format(Translations.Resource.Split_PageSingle, SelectedPage);
            }
        }

        public int SelectedPage
        {
            get => _selectedPage;
            set => Set(ref _selectedPage, value);
        }

        /// <summary>
        /// Setting this raises no change notification; ExtractDiffHandler raises PageRange itself
        /// after assigning it.
        /// </summary>
        public IList<int> SelectedPages { get; set; }
    }
}
