/*
 * Extension helpers for arrays, lists and linked lists: index lookups that clamp or wrap instead
 * of failing on out-of-range indices, uniform random picks and in-place Fisher–Yates shuffles,
 * last-element access, and predicate-based removal from a LinkedList. Random helpers use either
 * Unity's global generator or a caller-supplied System.Random.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;


public static class ArrayExtensions
{
    public enum ERandomAccessType
    {
        Clamp,
        Repeat
    }

    public static T SafeRandomAccess<T>(this T[] array, int idx, ERandomAccessType type = ERandomAccessType.Clamp)
    {
        // Negative indices become 0 in both modes, so Repeat never wraps backwards; idx -4 yields
        // element 0. An empty array still throws, since both branches index into it.
        if (idx < 0)
        {
            idx = 0;
        }

        if (type == ERandomAccessType.Repeat)
        {
            // With length 3, idx 7 gives 7 % 3 = 1; in Clamp mode the same index would return
            // element 2.
            return array[idx % array.Length];
        }
        
        if (idx >= array.Length)
        {
            return array[array.Length - 1];
        }
        return array[idx];
    }

    public static T SafeRandomAccess<T>(this List<T> array, int idx, ERandomAccessType type = ERandomAccessType.Clamp)
    {
        if (idx < 0)
        {
            idx = 0;
        }

        if (type == ERandomAccessType.Repeat)
        {
            return array[idx % array.Count];
        }

        if (idx >= array.Count)
        {
            return array[array.Count - 1];
        }
        return array[idx];
    }

    public static T GetRandom<T>(this T[] array)
    {
	    return array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static T GetRandom<T>(this T[] array, System.Random sysRand)
    {
	    return array[sysRand.Next(0, array.Length)];
    }

    /// <summary>
    /// Draws only from indices 0 to max-1, since Range's int overload excludes its upper bound.
    /// </summary>
    public static T GetRandom<T>(this T[] array, int max)
    {
	    return array[UnityEngine.Random.Range(0, max)];
    }

    public static T GetRandom<T>(this T[] array, int max, System.Random sysRand)
    {
	    return array[sysRand.Next(0, max)];
    }

    public static T GetRandom<T>(this List<T> list)
    {
	    return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static T GetRandom<T>(this List<T> list, System.Random sysRand)
    {
	    return list[sysRand.Next(0, list.Count)];
    }

    public static void Shuffle<T>(this List<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            // Range with ints excludes its max, so k covers 0 to n and an element may stay in
            // place; each pass fixes slot n, walking down from the end.
            int k = UnityEngine.Random.Range(0,n+1); 
            (list[k], list[n]) = (list[n], list[k]);
        }
    }

    public static void Shuffle<T>(this List<T> list, System.Random sysRand)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = sysRand.Next(0,n+1); 
            (list[k], list[n]) = (list[n], list[k]);
        }
    }

	public static T GetLast<T>(this T[] array)
	{
		return array[array.Length - 1];
	}
	
	public static int RemoveAll<T>(this LinkedList<T> list, Predicate<T> match)
	{
		if (list == null)
		{
			throw new ArgumentNullException("리스트가 없습니다.");
		}

		if (match == null)
		{
			throw new ArgumentNullException("조건이 없습니다.");
		}

		int count = 0;
		LinkedListNode<T> node = list.First;
		while (node != null)
		{
			// Next is read before Remove, because a removed node is detached and its Next no
			// longer leads into the list.
			LinkedListNode<T> next = node.Next;
			if (match(node.Value))
			{
				list.Remove(node);
				count++;
			}
			node = next;
		}
		return count;
	}
}
