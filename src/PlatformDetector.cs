/// <summary>
/// Answers whether the game runs on desktop, as NativeServices reports.
/// </summary>
public static class PlatformDetector
{
	public static bool IsDesktop()
	{
		return NativeServices.isDesktop;
	}
}
