using UnityEngine;

/// <summary>
/// Quits where the platform lets an app quit itself (not iOS).
/// </summary>
public static class QuitUtil
{
	public static void TryQuit()
	{
		if ( NativeServices.isIOS ) {
			return;
		}
		Application.Quit();
	}
}
