using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Mirror of a source list keeping only items that pass the filter; with no filter it stays empty.
/// </summary>
public class FilterdListModel<T> : ListModel<T>
{
    private Func<T, bool> filter = null;
    private ListModel<T> source;

    public void setSourceData(ListModel<T> _source)
    {
        source = _source;
        if (source != null)
        {
            // Handlers are attached on every call and never removed, so setting a source twice
            // doubles them.
            source.onRemove += (ListModel<T> sender, T item) =>{
                remove(item);
            };
            source.onAdd += (ListModel<T> sender, T item) => {
                if (filter != null && filter(item))  { add(item); } };

        }
        setFilter(filter);
    }

    public void setFilter(Func<T, bool> _filter)
    {
        filter = _filter;
        if (filter != null && source != null && source.data != null)
        {
            Debug.Log("setFilter!=null");
            // Rebuilds from scratch, replacing the list and raising onRefresh once rather than per
            // item.
            setData(source.data.Where(r => _filter(r)).ToList());
        } else
        {
            setData(new List<T>());
        }
    }
}
