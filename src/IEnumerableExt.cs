/*
 * Extension helpers that pick items from sequences: a weighted random item or index, a uniform
 * random item, and the minimum or maximum by a float selector with an optional filter. The
 * weighted methods enumerate the sequence several times and call the chance callback on each pass,
 * so the sequence and callback must give the same items and values every time. Randomness comes
 * from UnityEngine.Random unless a System.Random is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public static class IEnumerableExt
{
    /// <summary>
    /// Sums the chances, draws a value in 0..sum, then walks the cumulative ranges and returns the
    /// first item whose range holds the value; negative chances count as zero. E.g. chances 1 and 3
    /// give sum 4, and a draw of 2.5 misses 0..1 and lands in 1..4, picking the second item. A
    /// value on a boundary goes to the earlier item.
    /// </summary>
    public static T Random<T>(this IEnumerable<T> collection, Func<T, float> getItemChanceCallback, Random random = null)
    {
        if (collection == null) return default;
        if (collection.Count() == 0) return default;

        float summaryChance = 0;
        
        foreach (T item in collection)
        {
            float itemChance = getItemChanceCallback(item);

            if (itemChance < 0)
                itemChance = 0;
            
            summaryChance += itemChance;
        }

        var randomValue = random == null ? UnityEngine.Random.Range(0, summaryChance) : (float)(random.NextDouble() * summaryChance);
        var currentRaising = 0f;
        var nextPhasedRaising = 0f;
        foreach (T item in collection)
        {
            currentRaising = nextPhasedRaising;
            
            float itemChance = getItemChanceCallback(item);

            if (itemChance < 0)
                itemChance = 0;
            
            nextPhasedRaising += itemChance;

            if (randomValue >= currentRaising && randomValue <= nextPhasedRaising)
            {
                return item;
            }
        }

        // Reached only when no range holds the draw. With all chances zero the draw is 0, and the
        // first item's 0..0 range already holds it.
        return default;
    }
    
    /// <summary>
    /// Uses the same cumulative walk as the weighted Random but returns the position; chances are
    /// summed exactly as returned. It returns 0 for a null sequence or when no range holds the
    /// draw.
    /// </summary>
    public static int RandomIndex<T>(this IEnumerable<T> collection, Func<T, float> getItemChanceCallback, Random random = null)
    {
        if (collection == null) 
            return 0;
        
        var count = collection.Count();

        float summaryChance = 0;
        
        foreach (T item in collection)
        {
            float itemChance = getItemChanceCallback(item);

            summaryChance += itemChance;
        }

        var randomValue = random == null ? UnityEngine.Random.Range(0, summaryChance) : (float)(random.NextDouble() * summaryChance);
        var currentRaising = 0f;
        var nextPhasedRaising = 0f;
        for (int i = 0; i < count; i++)
        {
            currentRaising = nextPhasedRaising;

            var item = collection.ElementAt(i);

            float itemChance = getItemChanceCallback(item);

            nextPhasedRaising += itemChance;

            if (randomValue >= currentRaising && randomValue <= nextPhasedRaising)
            {
                return i;
            }
        }

        return 0;
    }
    
    /// <summary>
    /// The int overload of UnityEngine.Random.Range excludes its maximum, so the index lies in
    /// 0..count-1.
    /// </summary>
    public static T Random<T>(this IEnumerable<T> collection)
    {
        var collectionCount = collection?.Count() ?? 0;
        if (collection == null || collectionCount == 0)
        {
            return default(T);
        }

        int randomIndex = UnityEngine.Random.Range(0, collectionCount);
        
        return collection.ElementAt(randomIndex);
    }

    /// <summary>
    /// Returns the item with the smallest selector value among those passing the predicate, or
    /// default if none pass. A single-item sequence returns that item without calling the selector.
    /// On ties the earlier item stays, because only a strictly smaller value replaces it.
    /// </summary>
    public static T Min<T>(this IEnumerable<T> collection, Func<T, float> selector, Predicate<T> predicate = null)
    {
        var collectionCount = collection?.Count() ?? 0;
        if (collection == null || collectionCount == 0)
        {
            return default(T);
        }

        if (collectionCount == 1)
        {
            var item = collection.ElementAt(0);
            
            if (predicate == null || predicate(item))
                return item;
            
            return default;
        }

        T result = default;
        
        float resultValue = Single.MaxValue;
        
        foreach (var item in collection)
        {
            if (predicate == null || predicate(item))
            {
                var currentValue = selector(item);
            
                if (currentValue < resultValue || result.Equals(null))
                {
                    result = item;
                    resultValue = currentValue;
                }
            }
        }

        // When no item passed, result is still default, so the predicate is checked again before
        // returning it; a null result passed nothing and is not handed to the predicate.
        if (predicate != null)
        {
            if (result != null && predicate(result))
                return result;

            return default;
        }

        return result;
    }
    
    /// <summary>
    /// Mirrors Min and keeps the first item with the largest selector value among those passing the
    /// predicate.
    /// </summary>
    public static T Max<T>(this IEnumerable<T> collection, Func<T, float> selector, Predicate<T> predicate = null)
    {
        var collectionCount = collection?.Count() ?? 0;
        if (collection == null || collectionCount == 0)
        {
            return default(T);
        }

        if (collectionCount == 1)
        {
            var item = collection.ElementAt(0);
            
            if (predicate == null || predicate(item))
                return item;
            
            return default;
        }

        T result = default;

        // Starts at float.MinValue so the first accepted item always replaces the initial default.
        float resultValue = Single.MinValue;
        foreach (var item in collection)
        {
            if (predicate == null || predicate(item))
            {
                var currentValue = selector(item);
            
                if (currentValue > resultValue || result.Equals(null))
                {
                    result = item;
                    resultValue = currentValue;
                }
            }
        }
        
        if (predicate != null)
        {
            if (result != null && predicate(result))
                return result;

            return default;
        }

        return result;
    }
}
