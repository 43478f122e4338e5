using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of one prefab: GetObject activates a stored instance or makes a new one,
/// PutObject deactivates it and keeps it for later.
/// </summary>
public class ObjectPool : MonoBehaviour {
	public GameObject prefab;

	private Stack<GameObject> pooled = new Stack<GameObject>();

	public T GetObject<T> () where T : Component {
		GameObject obj = null;
		// Objects destroyed with their scene are skipped.
		while(obj == null && pooled.Count > 0) obj = pooled.Pop();
		if(obj == null) {
			obj = Instantiate(prefab);
			obj.transform.parent = transform;
		}
		obj.SetActive(true);
		return obj.GetComponent<T>();
	}

	public void PutObject (GameObject obj) {
		obj.SetActive(false);
		pooled.Push(obj);
	}

	public void PutObject (Component c) {
		PutObject(c.gameObject);
	}
}
