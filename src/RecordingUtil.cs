/// <summary>
/// Gameplay video: a recording starts with the level when allowed, is kept on a win and dropped on
/// a fail or exit. Only the last kept clip can be previewed.
/// </summary>
public static class RecordingUtil
{
	static bool recording;
	static bool hasRecording;
	static bool discardedLast;

	public static bool OnLevelStart()
	{
		if ( !GameModel.instance.AllowRecording || !NativeServices.recorderAvailable ) {
			return false;
		}
		NativeServices.StartRecording();
		recording = true;
		hasRecording = false;
		return true;
	}

	public static void OnLevelWin()
	{
		Stop( true );
	}

	public static void OnLevelFail()
	{
		Stop( false );
	}

	public static void OnLevelExit()
	{
		Stop( false );
	}

	static void Stop( bool keep )
	{
		if ( !recording ) {
			return;
		}
		recording = false;
		NativeServices.StopRecording( keep );
		hasRecording = keep;
		discardedLast = !keep;
	}

	public static bool HasRecording()
	{
		return hasRecording;
	}

	public static bool DidDiscardLastVideo()
	{
		return discardedLast;
	}

	/// <summary>
	/// The clip is handed to the share UI and is gone afterwards.
	/// </summary>
	public static void PreviewRecording()
	{
		if ( !hasRecording ) {
			return;
		}
		NativeServices.PreviewRecording();
		hasRecording = false;
	}
}
