namespace GooglePlayGames
{
    using System;

    /// <summary>   The token client interface </summary>
    internal interface TokenClient
    {
        /// <summary>   Gets the email address for the account </summary>
        /// <returns>   The email. </returns>
        string GetEmail();

        /// <summary>   Gets the authorization code </summary>
        /// <returns>   The authorization code. </returns>
        string GetAuthCode();

        /// <summary>   Gets an identifier token. </summary>
        /// <returns>   The identifier token. </returns>
        string GetIdToken();

        /// <summary>   Gets another server authorization code. </summary>
        /// <param name="reAuthenticateIfNeeded">
        /// True to re authenticate the user if needed and call the callback
        /// with the new auth code.
        /// </param>
        /// <param name="callback">
        /// The callback method to call with the result of the auth flow
        /// or null if the user did not need to authenticate.
        /// </param>
        void GetAnotherServerAuthCode(bool reAuthenticateIfNeeded, Action<string> callback);

        /// <summary>   Signs the user out. </summary>
        void Signout();

        /// <summary>   Sets a value indicating whether request auth code. </summary>
        /// <param name="flag">             True to flag. </param>
        /// <param name="forceRefresh">     True to force refresh. </param>
        void SetRequestAuthCode(bool flag, bool forceRefresh);

        /// <summary>   Sets a value indicating whether request email address. </summary>
        /// <param name="flag">   True to flag. </param>
        void SetRequestEmail(bool flag);

        /// <summary>   Sets a value indicating whether request identifier token. </summary>
        /// <param name="flag">   True to flag. </param>
        void SetRequestIdToken(bool flag);

        /// <summary>   Sets the web client identifier. </summary>
        /// <param name="webClientId">  Client identifier for the web. </param>
        void SetWebClientId(string webClientId);

        /// <summary>   Sets the name of the account. </summary>
        /// <param name="accountName">  Name of the account. </param>
        void SetAccountName(string accountName);

        /// <summary>   Sets additional oauth scopes to request. </summary>
        /// <param name="scopes">   List of the scopes. </param>
        void AddOauthScopes(string[] scopes);

        /// <summary>   Sets the hide popups. </summary>
        /// <param name="flag">   True to flag. </param>
        void SetHidePopups(bool flag);

        /// <summary>   Query if this object needs to run. </summary>
        /// <returns>   True if it needs to run, false if not. </returns>
        bool NeedsToRun();

        /// <summary>   Fetches the tokens. </summary>
        /// <param name="callback">   The callback. </param>
        void FetchTokens(Action<int> callback);

    }
}
