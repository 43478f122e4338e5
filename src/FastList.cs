/*
 * Implements a growable array list whose backing array and length are public, so hot loops can
 * index the array directly and skip the interface calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// A list with its backing array and length open for hot loops.
public class FastList<T> : IList<T> {
	/// <summary>
	/// Only the first length entries are items; slots past length can hold leftovers.
	/// </summary>
	public T[] array;
	public int length;

	public FastList (int capacity) {
		array = new T[capacity];
	}

	/// <summary>
	/// Wraps the caller's array without copying, so both share it until Add grows it.
	/// </summary>
	public FastList (ref T[] array) {
		this.array = array;
		length = array.Length;
	}

	public int Count { get { return length; } }
	public int Capacity { get { return array.Length; } }
	public bool IsReadOnly { get { return false; } }

	public T this[int i] {
		get { return array[i]; }
		set { array[i] = value; }
	}

	public void Add (T item) {
		// Doubles the capacity with a minimum of 4, so capacities run 0 → 4 → 8 → 16.
		if (length == array.Length) Array.Resize(ref array, Math.Max(4, length * 2));
		array[length++] = item;
	}

	public void AddRange (IEnumerable<T> items) {
		foreach (var item in items) Add(item);
	}

	public void Insert (int index, T item) {
		// Example: [a,b,c] inserting x at 1. Add gives [a,b,c,x], the copy shifts to [a,b,b,c],
		// and the store gives [a,x,b,c].
		Add(item);
		Array.Copy(array, index, array, index + 1, length - 1 - index);
		array[index] = item;
	}

	public int IndexOf (T item) {
		return Array.IndexOf(array, item, 0, length);
	}

	public bool Contains (T item) {
		return IndexOf(item) >= 0;
	}

	public bool Remove (T item) {
		int i = IndexOf(item);
		if (i < 0) return false;
		RemoveAt(i);
		return true;
	}

	public void RemoveAt (int index) {
		length--;
		Array.Copy(array, index + 1, array, index, length - index);
		// Clears the vacated slot so it keeps no reference.
		array[length] = default(T);
	}

	public T Pop () {
		// Unlike RemoveAt, this leaves the popped value in its slot.
		return array[--length];
	}

	public void Clear () {
		Array.Clear(array, 0, length);
		length = 0;
	}

	public void CopyTo (T[] target, int index) {
		Array.Copy(array, 0, target, index, length);
	}

	public IEnumerator<T> GetEnumerator () {
		for (int i = 0; i < length; i++) yield return array[i];
	}

	IEnumerator IEnumerable.GetEnumerator () {
		return GetEnumerator();
	}
}
