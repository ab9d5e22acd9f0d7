/*
 * A list with change events. setData swaps in a whole list and raises onCountChange and then
 * onRefresh. add and remove change single items and raise onAdd or onRemove, followed by
 * onCountChange. FilterdListModel subscribes to these events on its source to follow its changes.
 * Count treats a null list as zero, and add and remove do nothing while the list is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ListModel<T>
{
    public delegate void RefreshData(ListModel<T> sender);
    public event RefreshData onRefresh;
    public delegate void CountChange(ListModel<T> sender, int count);
    public event CountChange onCountChange;
    public delegate void AddItem(ListModel<T> sender, T item);
    public event AddItem onAdd;
    public delegate void RemoveItem(ListModel<T> sender, T item);
    public event RemoveItem onRemove;

    /// <summary>
    /// Public and directly writable; changes made through this field raise no events.
    /// </summary>
    public List<T> data = new List<T>();

    public T get(int i)
    {
        return data[i];
    }
    public void setData(List<T> _data)
    {
        Debug.Log("dataModel.setData ");

        // The list is kept by reference, not copied; null is accepted and counts as empty.
        data = _data;
        if (data != null)
        {
            Debug.Log("dataModel.setData " + data.Count);

        }
        if (onCountChange != null)
            this.onCountChange(this, Count);

        if (onRefresh != null)
            this.onRefresh(this);

    }
  
    
    public int Count
    {
        get
        {
            if (data == null)
                return 0;

            return data.Count;
        }
    }

    internal void remove(T t)
    {
        Debug.Log("remove T ");
        if (data == null)
            return;
        Debug.Log("remove T 2");
        // onRemove fires only when an item was actually removed, but onCountChange fires on every
        // call with a list, even when t was absent.
        if (data.Remove(t))
        {
            if (onRemove != null)
                onRemove(this, t);
        }
        if (onCountChange != null)
            this.onCountChange(this, data.Count);
    }

    internal void add(T t)
    {
        if (data == null)
            return;
        // Duplicates by default equality are rejected, so adding an item already present raises no
        // events.
        if (data.Contains(t))
            return;

        data.Add(t);
        onAdd?.Invoke(this, t);
        onCountChange?.Invoke(this, data.Count);
    }


}
