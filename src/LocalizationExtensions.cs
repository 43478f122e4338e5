public static class LocalizationExtensions
{
	/// <summary>
	/// The text for the key in the current language, or the key itself when there is none.
	/// </summary>
	public static string Localize( this string key )
	{
		return LocalizationManager.Get( key );
	}
}
