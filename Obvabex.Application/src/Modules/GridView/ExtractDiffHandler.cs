/*
 * Lets a diffing collection match extract rows by page and refresh a kept row's page list.
 */
using Rg.DiffUtils;

namespace Obvabex.Application.Modules.GridView
{
    public class ExtractDiffHandler : IDiffHandler<ExtractModel>, IDiffEqualityComparer<ExtractModel>
    {
        /// <summary>
        /// In combined mode both rows have SelectedPage 0, so the single row is kept and updated
        /// instead of replaced.
        /// </summary>
        public bool CompareItems(ExtractModel oldItem, ExtractModel newItem)
        {
            return oldItem.SelectedPage == newItem.SelectedPage;
        }

        public void UpdateItem(ExtractModel oldItem, ExtractModel newItem)
        {
            oldItem.SelectedPages = newItem.SelectedPages;
            oldItem.RaisePropertyChanged(nameof(ExtractModel.PageRange));
        }
    }
}
