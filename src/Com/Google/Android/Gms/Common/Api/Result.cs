/*
 * Declares the Google API result type, whose only member returns a Status.
 */
namespace Com.Google.Android.Gms.Common.Api
{
    public partial interface Result
    {
        Status getStatus();
    }
}
