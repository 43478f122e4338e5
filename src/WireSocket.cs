/*
 * Marks a wire attachment point with a direction type and an anchor transform.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WireSocket : MonoBehaviour
{
	public enum Type
	{
		InOut,
		In,
		Out
	}

	public Type type;

	public Transform anchor;
}
