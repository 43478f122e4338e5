using UnityEngine;
using System.Collections.Generic;

// Utility to cache and convert arrays from different types to avoid
// unnecessary allocations.
// HACK: Files in Resources folders and/or files with native method signatures
// cannot be moved from the default assemblies.
public class ArrayConversionUtil {
	const int NUM_CACHE_ENTRIES = 128;
	static List<Vector2[]> arrayCache;

	// DO NOT CALL this except from application entry code! Can cause a big
	// allocation spike.
	public static void InitCache() {
		if (arrayCache == null) {
			arrayCache = new List<Vector2[]>(NUM_CACHE_ENTRIES);
			for (int i = 0; i < NUM_CACHE_ENTRIES; ++i) {
				arrayCache.Add(new Vector2[i]);
			}
		}
	}

	/// <summary>
	/// The array returned comes from a shared cache, so its contents are overwritten by the next
	/// call with the same count.
	/// </summary>
	public static Vector2[] ListToArrayTEMP(List<Vector2> list) {
		int count = list.Count;
		if (count < NUM_CACHE_ENTRIES) {
			// Slot i holds an array of length i, so the list fills it exactly.
			Vector2[] array = arrayCache[list.Count];
			list.CopyTo(array, 0);
			return array;
		}
		return list.ToArray();
	}

	public static Vector2[] FastListToArrayTEMP(FastValueList<Vector2> list) {
		int count = list.length;
		if (count < NUM_CACHE_ENTRIES) {
			Vector2[] array = arrayCache[list.Count];
			System.Array.Copy(list.array, array, count);
			return array;
		}

		// Inefficient, only for rare cases.
		Vector2[] retVal = new Vector2[count];
		list.CopyTo(retVal, 0);
		return retVal;
	}
}
