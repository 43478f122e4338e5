/// <summary>
/// Sign-in to the achievements and cloud save service from the title screen.
/// </summary>
public static class SocialUtil
{
	/// <summary>
	/// On success the planet progress is reported again and the cloud save is merged in.
	/// </summary>
	public static void TitleLogin()
	{
		GameModel.instance.SignedOut = false;
		NativeServices.SignIn( delegate( bool success ) {
			if ( success ) {
				GameModel.instance.CheckAllAchievements();
				GPSavedGameUtil.LoadAndMerge();
			}
		} );
	}
}
