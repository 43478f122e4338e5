/*
 * Tracks which objects of type T are inside the area by comparing each new test with the
 * membership recorded from earlier calls. The caller must call TrackObject or TrackCircularObject
 * for every object on each update; this class never polls. Membership changes raise ObjectEntered
 * or ObjectExited, and ObjectInside fires on every call where the object is inside.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * BaseAreaTracker
 * 
 * A class that makes it easier to track when objects enter and leave the area
 * 
 */

public class BaseTrackedArea<T> : BaseArea {
	[System.NonSerialized]
	public int numOccupants;
	[System.NonSerialized]
	public Dictionary<T, bool> occupants = new Dictionary<T, bool>();
	[System.NonSerialized]
	public List<T> occupantList = new List<T>();

	/// <summary>
	/// wasInside comes from earlier calls and isInside from the current polygon test.
	/// </summary>
	public void TrackObject( Vector3 pos, T obj ) {
		bool wasInside = occupants.ContainsKey( obj );
		bool isInside = IsPointInside( pos );
		HandleObject( wasInside, isInside, obj );
	}

	public void TrackCircularObject( Vector3 pos, float radius, T obj ) {
		bool wasInside = occupants.ContainsKey( obj );
		bool isInside = IsCircleTouching( pos, radius );
		HandleObject( wasInside, isInside, obj );
	}

	protected void AddObject( T obj ) {
		occupants[ obj ] = true;
		occupantList.Add( obj );
		numOccupants++;
		ObjectEntered( obj );
	}

	/// <summary>
	/// Removes the object before ObjectExited runs, so the callback already sees the reduced
	/// occupantList.
	/// </summary>
	protected void RemoveObject( T obj ) {
		occupants.Remove( obj );
		occupantList.Remove( obj );
		ObjectExited( obj );
		numOccupants--;
	}

	/// <summary>
	/// An invalid object is never added. An object that was added still leaves normally.
	/// ObjectInside fires for any inside object, whether valid or not.
	/// </summary>
	protected void HandleObject( bool wasInside, bool isInside, T obj ) {
		if( wasInside == false && isInside == true && IsObjectValid( obj ) ) {
			AddObject( obj );
		}
		else if( wasInside == true && isInside == false ) {
			RemoveObject( obj );
		}
			
		if( isInside ) {
			ObjectInside( obj );
		}

	}

	// overrideable to check if this object is allowed to count.
	protected virtual bool IsObjectValid( T obj ) {
		return true;
	}

	protected virtual void ObjectEntered( T obj ) {

	}

	protected virtual void ObjectExited( T obj ) {

	}

	protected virtual void ObjectInside( T obj ) {

	}
}
