namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Data source used to retrieve game data from the server.
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// Specifies to try cache first and then the server.
        /// </summary>
        ReadCacheOrNetwork,

        /// <summary>
        /// Specifies to go the server only. Fails if not connected.
        /// </summary>
        ReadNetworkOnly,
    }
}
