/*
 * Random pick and shuffle helpers that draw from UnityEngine.Random, so their results follow
 * Unity's random state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CollectionExtensions
{
    public static T GetRandom<T>(this IEnumerable<T> source)
    {
        // A null or empty source returns default, which cannot be told apart from a stored default
        // element.
        if (source == null) return default;

        // Nếu đã là list, đỡ phải ToList
        IList<T> list = source as IList<T> ?? source.ToList();

        if (list.Count == 0) return default;

        int index = UnityEngine.Random.Range(0, list.Count);
        return list[index];
    }

    public static List<T> Shuffle<T>(this IEnumerable<T> source)
    {
        // Works on a copy and returns it, leaving the source unchanged. A null source gives null.
        if (source == null) return null;

        // khởi tạo bản copy
        var list = source.ToList();

        int n = list.Count;
        while (n > 1)
        {
            // Range excludes its upper bound and n is decreased after it is read, so k runs from 0
            // to the new n inclusive. With 3 elements, index 2 swaps with 0 to 2, then index 1
            // swaps with 0 to 1.
            int k = UnityEngine.Random.Range(0, n--);
            (list[n], list[k]) = (list[k], list[n]);
        }

        return list;
    }

    /// <summary>
    /// Trộn ngay trên list gốc (Fisher–Yates)
    /// </summary>
    public static void ShuffleInPlace<T>(this IList<T> list)
    {
        if (list == null || list.Count <= 1) return;

        int n = list.Count;
        while (n > 1)
        {
            int k = UnityEngine.Random.Range(0, n--);
            (list[n], list[k]) = (list[k], list[n]);
        }
    }
}
