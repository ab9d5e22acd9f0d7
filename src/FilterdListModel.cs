/*
 * Mirrors a source ListModel through a predicate. setFilter rebuilds this list from the source's
 * current data, and handlers attached to the source keep it in step afterwards. Removals in the
 * source are passed straight on, while additions are copied only when they pass the filter. With
 * no filter, no source or no source data, the list is emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FilterdListModel<T> : ListModel<T>
{
    private Func<T, bool> filter = null;
    private ListModel<T> source;
    private ListModel<T>.RemoveItem sourceRemove;
    private ListModel<T>.AddItem sourceAdd;

    public void setSourceData(ListModel<T> _source)
    {
        if (source != null)
        {
            source.onRemove -= sourceRemove;
            source.onAdd -= sourceAdd;
        }
        source = _source;
        if (source != null)
        {
            // The handlers are taken off the previous source above, so each source has them once.
            source.onRemove += sourceRemove = (ListModel<T> sender, T item) =>{
                // remove raises onRemove only when the item was actually present here, so items
                // the filter had excluded need no check.
                remove(item);
            };
            source.onAdd += sourceAdd = (ListModel<T> sender, T item) => {
                if (filter != null && filter(item))  { add(item); } };

        }
        // Re-applying the current filter rebuilds this list from the new source; with a null
        // source the list becomes empty.
        setFilter(filter);
    }

    public void setFilter(Func<T, bool> _filter)
    {
        filter = _filter;
        if (filter != null && source != null && source.data != null)
        {
            Debug.Log("setFilter!=null");
            // The lambda calls the _filter argument, which is the same delegate just stored in
            // filter.
            setData(source.data.Where(r => _filter(r)).ToList());
        } else
        {
            setData(new List<T>());
        }
    }
}
