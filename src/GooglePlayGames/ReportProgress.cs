namespace GooglePlayGames
{
    using System;

    /// <summary>
    /// Class that reports progress on achievements.  Call the Report method with
    /// a callback
    /// </summary>
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
