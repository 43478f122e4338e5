/*
 * Holds an animation curve for rope width, with no logic of its own.
 */
using UnityEngine;

public class RopeWidthCurve : MonoBehaviour
{
	public AnimationCurve widthCurve;
}
