using TapticPlugin;

/// <summary>
/// Taptic feedback, only on devices with a haptics engine and while the player has haptics on.
/// </summary>
public static class Haptics
{
	static bool supported;

	public static void Init()
	{
		supported = NativeServices.hapticsSupported;
	}

	static bool Enabled {
		get { return supported && GameModel.instance.EnableHaptics; }
	}

	public static void Impact( ImpactFeedback kind )
	{
		if ( Enabled ) {
			TapticManager.Impact( kind );
		}
	}

	public static void Notification( NotificationFeedback kind )
	{
		if ( Enabled ) {
			TapticManager.Notification( kind );
		}
	}
}
