/*
 * Presents several collections as one. MultipleList indexes across its lists in order using
 * running totals of their counts, and MultipleIterator walks several collections back to back.
 * MultipleIterator reuses its internal enumerator lists through a static pool, so each instance
 * must be disposed after use and not touched afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultipleList<T>
{
    private List<T>[] lists;
    /// <summary>
    /// Example: for lists with counts 2 and 3 and index 3, the first list covers 0..1, so
    /// prevListIndex becomes 2 and the second list returns its element 1. Reading past the combined
    /// count throws IndexOutOfRangeException.
    /// </summary>
    public T this[int index] {
        get {
            var prevListIndex = 0;
            for(int i = 0; i < lists.Length; i++)
            {
                if(prevListIndex + lists[i].Count > index)
                {
                    return lists[i][index - prevListIndex];
                }
                prevListIndex += lists[i].Count;
            }
            throw new System.IndexOutOfRangeException();
        }
        // Unlike the getter, a write past the combined count returns without changing anything.
        set {
            var prevListIndex = 0;
            for(int i = 0; i < lists.Length; i++)
            {
                if(prevListIndex + lists[i].Count > index)
                {
                    lists[i][index - prevListIndex] = value;
                    return;
                }
                prevListIndex += lists[i].Count;
            }
        }
    }
    /// <summary>
    /// Summed on each read, so it follows later changes to the wrapped lists.
    /// </summary>
    public int Count {
        get {
            var count = 0;
            for(int i = 0; i < lists.Length; i++)
            {
                count += lists[i].Count;
            }
            return count;
        }
    }
    public MultipleList(params List<T>[] lists)
    {
        // The List objects are referenced, not copied, so adding or removing items changes the
        // indexing at once.
        this.lists = lists;
    }
}
internal class MultipleIterator<T> : IEnumerator<T>
{
    /// <summary>
    /// Shared by every MultipleIterator with the same T; Dispose returns lists here emptied, and
    /// the constructor takes back the most recently returned one.
    /// </summary>
    private static List<List<IEnumerator<T>>> enumeratorsPool = new List<List<IEnumerator<T>>>();
    private List<IEnumerator<T>> enumerators;
    private int curIndex;
    
    public T Current => enumerators[curIndex].Current;
    object  IEnumerator.Current => enumerators[curIndex].Current;
    public MultipleIterator(params IEnumerable<T>[] collections)
    {
        if(enumeratorsPool.Count > 0)
        {
            enumerators = enumeratorsPool[enumeratorsPool.Count - 1];
            enumeratorsPool.RemoveAt(enumeratorsPool.Count - 1);
        }
        else
        {
            enumerators = new List<IEnumerator<T>>(collections.Length);
        }
        foreach(var collection in collections)
        {
            if(collection != null)
            {
                enumerators.Add(collection.GetEnumerator());
            }
            else
            {
                // A null collection is logged and skipped, and iteration covers the remaining
                // ones.
                Debug.LogError("Have null collection");
            }
        }
    }
    /// <summary>
    /// Leaves enumerators null, so any later call on this instance throws, and the returned list
    /// may already belong to a newer iterator.
    /// </summary>
    public void Dispose()
    {
        foreach(var enumerator in enumerators)
        {
            enumerator.Dispose();
        }
        enumeratorsPool.Add(enumerators);
        enumerators.Clear();
        enumerators = null;
    }
    /// <summary>
    /// The inner loop returns on its first success, so it acts as an if. When the current
    /// enumerator is exhausted curIndex moves on, and once it reaches the enumerator count every
    /// later call returns false.
    /// </summary>
    public bool MoveNext()
    {
        while(!AllElementsPassed())
        {
            while(enumerators[curIndex].MoveNext())
            {
                return true;
            }
            curIndex++;
        }
        return false;
        
        
        bool AllElementsPassed() => curIndex >= enumerators.Count;
    }
    /// <summary>
    /// Works only where every underlying enumerator supports Reset.
    /// </summary>
    public void Reset()
    {
        curIndex = 0;
        foreach(var enumerator in enumerators)
        {
            enumerator.Reset();
        }
    }
}
