using System.Collections.Generic;

// A list of values with its backing array and length open for hot loops.
public class FastValueList<T> : FastList<T> where T : struct {
	public FastValueList (int capacity) : base(capacity) {
	}

	public FastValueList (List<T> items) : base(items.Count) {
		AddRange(items);
	}
}
