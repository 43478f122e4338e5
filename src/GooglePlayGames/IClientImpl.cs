using System;

namespace GooglePlayGames
{
    using System;
    using GooglePlayGames.BasicApi;

    /// <summary>   Interface for client implementations. Each platform will provide it's own. </summary>
    internal interface IClientImpl
    {

        /// <summary>   Creates a platform configuration. </summary>
        /// <param name="clientConfig"> The client configuration. </param>
        /// <returns>   A GooglePlayGames.Native.PInvoke.PlatformConfiguration. </returns>
        GooglePlayGames.Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration(
                GooglePlayGames.BasicApi.PlayGamesClientConfiguration clientConfig);

        /// <summary>   Creates a token client. </summary>
        /// <param name="reset">    True to reset. </param>
        /// <returns>   The new token client. </returns>
        GooglePlayGames.TokenClient CreateTokenClient(bool reset);

        /// <summary>   Gets player stats. </summary>
        /// <param name="apiClientPtr"> The API client pointer. </param>
        /// <param name="callback">     The callback to activate upon completion. </param>
        void GetPlayerStats(
                System.IntPtr apiClientPtr,
                Action<CommonStatusCodes, PlayerStats> callback);

        /// <summary>   Sets a gravity for popups. </summary>
        /// <param name="apiClient">    The API client. </param>
        /// <param name="gravity">      The gravity. </param>
        void SetGravityForPopups(IntPtr apiClient, Gravity gravity);
     }
}
