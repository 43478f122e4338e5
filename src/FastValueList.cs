using System;
using System.Collections;
using System.Collections.Generic;

// A list of values with its backing array and length open for hot loops.
public class FastValueList<T> : IEnumerable<T> where T : struct {
	public T[] array;
	public int length;

	public FastValueList (int capacity) {
		array = new T[capacity];
	}

	public FastValueList (List<T> items) {
		array = items.ToArray();
		length = array.Length;
	}

	public int Count { get { return length; } }

	public T this[int i] {
		get { return array[i]; }
		set { array[i] = value; }
	}

	public void Add (T item) {
		if (length == array.Length) Array.Resize(ref array, Math.Max(4, length * 2));
		array[length++] = item;
	}

	public void RemoveAt (int index) {
		length--;
		Array.Copy(array, index + 1, array, index, length - index);
	}

	public void Clear () {
		length = 0;
	}

	public IEnumerator<T> GetEnumerator () {
		for (int i = 0; i < length; i++) yield return array[i];
	}

	IEnumerator IEnumerable.GetEnumerator () {
		return GetEnumerator();
	}
}
