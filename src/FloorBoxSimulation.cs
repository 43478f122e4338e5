using UnityEngine;

// Physics stand-in for the AR box on the floor: drops a box of the AR target's size onto this object's floor and reports when it has settled.
public class FloorBoxSimulation : MonoBehaviour {
	public Rigidbody cube;
	public Transform boxAnchor;
	public Collider cameraCollider;
	public Rigidbody cameraBody;
	public float simScale = 10f;
	public float dropHeight = 1f;
	public float settleSpeed = 0.05f;
	public float settleTime = 0.5f;
	[System.NonSerialized] public bool isDropping;

	float stillTime;

	// size is in AR units; the box starts dropHeight (simulation units) above the floor at this object's origin.
	public void Drop (Vector3 size) {
		gameObject.SetActive(true);
		cube.transform.localScale = size * simScale;
		cube.transform.localPosition = Vector3.up * (dropHeight + size.y * simScale * 0.5f);
		cube.transform.localRotation = Quaternion.identity;
		cube.MovePosition(cube.transform.position);
		cube.MoveRotation(cube.transform.rotation);
		cube.velocity = Vector3.zero;
		cube.angularVelocity = Vector3.zero;
		stillTime = 0f;
		isDropping = true;
	}

	void FixedUpdate () {
		if(!isDropping)
			return;
		bool still = cube.velocity.magnitude < settleSpeed && cube.angularVelocity.magnitude < settleSpeed;
		stillTime = still ? stillTime + Time.fixedDeltaTime : 0f;
		if(stillTime >= settleTime)
			isDropping = false;
	}
}
