// Stands in for Rg.DiffUtils.DiffObservableCollection<T> (package not served here).
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Rg.DiffUtils;

/// <summary>
/// An observable collection that takes a new list of items, keeping the items that the handler
/// matches (updated in place) and inserting, moving or removing the rest.
/// </summary>
public class DiffObservableCollection<T> : ObservableCollection<T>
{
    private readonly IDiffHandler<T> _handler;
    private readonly DiffOptions _options;

    public DiffObservableCollection(IDiffHandler<T> handler, DiffOptions options = null)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        _options = options ?? new DiffOptions();
    }

    public void ReplaceDiff(IEnumerable<T> newItems)
    {
        var items = newItems.ToList();
        if (_options.AllowBatching)
        {
            CheckReentrancy();
            Apply(items, Items.Insert, (from, to) =>
            {
                var item = Items[from];
                Items.RemoveAt(from);
                Items.Insert(to, item);
            }, Items.RemoveAt);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        else
        {
            Apply(items, InsertItem, MoveItem, RemoveItem);
        }
    }

    private void Apply(List<T> items, Action<int, T> insert, Action<int, int> move, Action<int> remove)
    {
        for (var i = 0; i < items.Count; i++)
        {
            var match = -1;
            for (var j = i; j < Items.Count; j++)
            {
                if (_handler.CompareItems(Items[j], items[i]))
                {
                    match = j;
                    break;
                }
            }

            if (match < 0)
            {
                insert(i, items[i]);
                continue;
            }

            if (match != i)
            {
                move(match, i);
            }

            _handler.UpdateItem(Items[i], items[i]);
        }

        while (Items.Count > items.Count)
        {
            remove(Items.Count - 1);
        }
    }
}
