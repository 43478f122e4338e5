/*
 * Take pops a free instance or creates one, then activates it. Return deactivates the instance and
 * pushes it back on the free stack. Take creates the host the first time it is needed, and the
 * host is kept across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

// Keeps the pooled TatInstances (one AudioSource each) under one object that survives scene loads.
public class TatPoolHostController : MonoBehaviour {
	static TatPoolHostController instance;

	readonly Stack<TatInstance> free = new Stack<TatInstance>();
	int created;

	public static void EnsureSetup () {
		if (instance != null) return;
		var go = new GameObject("TatPoolHost");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<TatPoolHostController>();
	}

	public static TatInstance Take () {
		EnsureSetup();
		var pool = instance.free;
		TatInstance inst = pool.Count > 0 ? pool.Pop() : instance.Create();
		inst.gameObject.SetActive(true);
		return inst;
	}

	public static void Return (TatInstance inst) {
		inst.gameObject.SetActive(false);
		// If the host is gone, the instance is only deactivated and is not pooled.
		if (instance != null) instance.free.Push(inst);
	}

	TatInstance Create () {
		var go = new GameObject("TatInstance" + (created++));
		go.transform.parent = transform;
		var inst = go.AddComponent<TatInstance>();
		inst.instanceChildren.Add(new TatInstance.Child { source = go.AddComponent<AudioSource>() });
		return inst;
	}
}
