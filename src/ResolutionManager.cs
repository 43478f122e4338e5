/*
 * Initialize keeps the fixed 16:9 sizes that fit inside the display, then selects the one that
 * matches the current window, falling back to the largest. Setting the index or the fullscreen
 * flag calls NativeServices.SetWindow right away with the selected size. Initialize has to run
 * before either setter is used.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Desktop window sizes: the usual 16:9 sizes that fit the display, largest last.
/// </summary>
public static class ResolutionManager
{
	static readonly Vector2[] sizes = { new Vector2( 1280, 720 ), new Vector2( 1366, 768 ), new Vector2( 1600, 900 ), new Vector2( 1920, 1080 ), new Vector2( 2560, 1440 ), new Vector2( 3840, 2160 ) };

	public static Vector2[] resolutionList;

	static int currentIndex;

	public static void Initialize()
	{
		List< Vector2 > list = new List< Vector2 >();
		foreach ( Vector2 size in sizes ) {
			if ( size.x <= NativeServices.displayWidth && size.y <= NativeServices.displayHeight ) {
				list.Add( size );
			}
		}
		resolutionList = list.ToArray();

		// The fallback when the window matches no entry; an empty list leaves the index at -1.
		currentIndex = resolutionList.Length - 1;
		for ( int i = 0; i < resolutionList.Length; ++i ) {
			if ( resolutionList[i].x == NativeServices.windowWidth && resolutionList[i].y == NativeServices.windowHeight ) {
				currentIndex = i;
			}
		}
	}

	public static string GetResolutionString( Vector2 res )
	{
		// For example, (1920, 1080) gives "1920 x 1080".
		return res.x + " x " + res.y;
	}

	public static int CurrentResolutionIndex {
		get { return currentIndex; }
		set {
			// The index is not range-checked and must lie within resolutionList.
			currentIndex = value;
			Apply();
		}
	}

	public static bool IsFullscreen {
		get { return NativeServices.fullscreen; }
		set {
			// The flag is stored before Apply because Apply reads it back from NativeServices.
			NativeServices.fullscreen = value;
			Apply();
		}
	}

	static void Apply()
	{
		Vector2 res = resolutionList[ currentIndex ];
		NativeServices.SetWindow( (int)res.x, (int)res.y, NativeServices.fullscreen );
	}
}
