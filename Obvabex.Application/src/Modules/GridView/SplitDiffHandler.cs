/*
 * Decides when two split parts count as the same item: start page, end page and document number
 * must all match. Name and removability are ignored, and UpdateItem copies nothing across.
 */
using Rg.DiffUtils;

namespace Obvabex.Application.Modules.GridView;

public class SplitDiffHandler : IDiffHandler<SplitModel>
{
    public bool CompareItems(SplitModel oldItem, SplitModel newItem) =>
        oldItem.StartPage == newItem.StartPage &&
        oldItem.EndPage == newItem.EndPage &&
        oldItem.DocumentNumber == newItem.DocumentNumber;

    // Intentionally empty
    public void UpdateItem(SplitModel oldItem, SplitModel newItem)
    {
    }
}
