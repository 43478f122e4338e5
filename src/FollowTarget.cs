using UnityEngine;

/// <summary>
/// Eases its own transform toward the target each frame; z stays put unless followZ.
/// </summary>
public class FollowTarget : MonoBehaviour
{
	public Transform target;
	public float speed = 1f;
	public bool followZ;

	public float Speed {
		get { return speed; }
		set { speed = value; }
	}

	public void SetTarget (Transform t) {
		target = t;
	}

	void LateUpdate () {
		if (target == null) return;
		Vector3 pos = transform.position;
		Vector3 goal = target.position;
		if (!followZ) goal.z = pos.z;
		transform.position = Vector3.Lerp(pos, goal, Mathf.Clamp01(speed * Time.deltaTime));
	}
}
