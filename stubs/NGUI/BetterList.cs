// Stand-in for NGUI's BetterList: a growable list whose size field the scripts read.
using System.Collections.Generic;

public class BetterList<T>
{
    readonly List<T> items = new List<T>();

    public int size;

    public T this[int i]
    {
        get { return items[i]; }
        set { items[i] = value; }
    }

    public void Add(T item)
    {
        items.Add(item);
        size = items.Count;
    }

    public bool Remove(T item)
    {
        bool removed = items.Remove(item);
        size = items.Count;
        return removed;
    }

    public void RemoveAt(int index)
    {
        items.RemoveAt(index);
        size = items.Count;
    }

    public bool Contains(T item)
    {
        return items.Contains(item);
    }

    public void Clear()
    {
        items.Clear();
        size = 0;
    }

    /// <summary>By index up to the current size, as NGUI's does, so the list may change meanwhile.</summary>
    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; i++)
            yield return items[i];
    }
}
