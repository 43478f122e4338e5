/// <summary>
/// Device class checks.
/// </summary>
public static class DeviceUtil
{
	/// <summary>
	/// Few cores or little memory: the battery saver is on by default.
	/// </summary>
	public static bool IsLowPerfDevice {
		get { return NativeServices.processorCount < 4 || NativeServices.systemMemoryMB < 2048; }
	}
}
