/// <summary>
/// The store's rate-this-app prompt.
/// </summary>
public static class ReviewTool
{
	public static void AskForReview()
	{
		NativeServices.RequestReview();
	}
}
