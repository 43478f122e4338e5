/*
 * Registers itself with ObjectRegistry while enabled and reports whether trackers should follow
 * it, based on an optional power or switch target.
 */
using UnityEngine;

public class CritterTrackerTarget : MonoBehaviour {

	public Powered conditionalPowerTarget;
	public Switchable conditionalSwitchTarget;

	[System.NonSerialized()]
	public Transform xform;
	void Awake() {
		xform = transform;
	}


	public bool ShouldTrack() {
		// The power target takes precedence; if both are set, the switch target is ignored.
		if( conditionalPowerTarget != null ) {
			return conditionalPowerTarget.IsPowered;
		}
		if( conditionalSwitchTarget != null ) {
			return conditionalSwitchTarget.IsActive;
		}
		return true;
	}

	public Vector3 Position {
		get {
			return xform.position;
		}
	}

	void OnEnable() {
		ObjectRegistry.trackerTargets.Add( this );
	}
	void OnDisable() {
		ObjectRegistry.trackerTargets.Remove( this );
	}
}
