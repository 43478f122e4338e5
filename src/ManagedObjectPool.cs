using System;

// A free list of plain objects that are made on demand (by the factory, or a parameterless
// constructor) and never destroyed.
public class ManagedObjectPool<T> where T : class {
	public int numCreated;

	readonly FastList<T> free;
	readonly Func<T> factory;

	public ManagedObjectPool (int capacity, Func<T> factory, bool prefill) {
		free = new FastList<T>(capacity);
		this.factory = factory;
		if (prefill) {
			for (int i = 0; i < capacity; i++) free.Add(Create());
		}
	}

	public int Capacity { get { return free.Capacity; } }

	public T GetObject () {
		return free.length > 0 ? free.Pop() : Create();
	}

	public void PutObject (T obj) {
		free.Add(obj);
	}

	T Create () {
		numCreated++;
		return factory != null ? factory() : Activator.CreateInstance<T>();
	}
}
