/*
 * Adds a bounds check for list indexes and an in-place Fisher–Yates shuffle.
 */
using System.Collections.Generic;
using UnityEngine;

public static class IListExtension
{
    public static bool IsIndexValid<T>(this IList<T> collection, int index)
    {
        if (collection == null || collection.Count == 0)
            return false;
        return index >= 0 && index < collection.Count;
    }
    
    public static void Shuffle<T> (this IList<T> list)
    {
        var n = list.Count;
        while (n > 1){
            n--;
            // k lies in 0..n because the int Range excludes its maximum, so position n may keep
            // its own item.
            var k = Random.Range(0, n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
