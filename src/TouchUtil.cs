using UnityEngine;

/// <summary>
/// Touches and the mouse as one input: the mouse stands in for the first touch when no finger is down.
/// </summary>
public static class TouchUtil
{
	public static bool TouchDown( int index )
	{
		if ( Input.touchCount > index ) {
			return Input.GetTouch( index ).phase == TouchPhase.Began;
		}
		return index == 0 && Input.touchCount == 0 && Input.GetMouseButtonDown( 0 );
	}

	public static Vector2 TouchPosition( int index )
	{
		if ( Input.touchCount > index ) {
			return Input.GetTouch( index ).position;
		}
		return Input.mousePosition;
	}

	/// <summary>
	/// 0..1 of the device's maximum; 0 for the mouse.
	/// </summary>
	public static float TouchPressure( int index )
	{
		if ( Input.touchCount <= index ) {
			return 0f;
		}
		Touch touch = Input.GetTouch( index );
		return touch.maximumPossiblePressure > 0f ? touch.pressure / touch.maximumPossiblePressure : 0f;
	}
}
