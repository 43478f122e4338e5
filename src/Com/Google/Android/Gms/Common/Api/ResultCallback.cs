/*
 * Declares a callback that receives a completed Google API result.
 */
namespace Com.Google.Android.Gms.Common.Api
{
    public partial interface ResultCallback<R> where R : Result
    {
        void onResult(R arg_Result_1);
    }
}
