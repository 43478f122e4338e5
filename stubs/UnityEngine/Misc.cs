// Stand-in for the Unity engine: Debug, Gizmos, Resources, TextAsset, Social (signed in with the sign-in service, keeps the reported progress), UnityWebRequest.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// The context argument is ignored here; Unity uses it to select that object in the editor
        /// when the logged message is clicked, and the same holds for the warning and error
        /// overloads.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        /// <summary>
        /// Both bodies are empty here; in Unity DrawLine draws a line in the Scene view and Break
        /// pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Gizmo drawing does nothing here, while Unity draws these shapes in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class Resources
    {
        public static Object Load(string path) => EngineHost.LoadResource(path);
        /// <summary>
        /// Returns an operation that is already done and frees nothing, whereas Unity unloads
        /// unused assets in the background and completes the operation later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();
        // The progress the platform recorded, by achievement id; only a signed-in player's reports are kept.
        public static readonly Dictionary<string, double> reported = new Dictionary<string, double>();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (NativeServices.signedIn) reported[achievementID] = progress;
            callback?.Invoke(NativeServices.signedIn);
        }

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated => NativeServices.signedIn;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequest
    {
        static readonly HttpClient http = new HttpClient();
        string url;

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public AsyncOperation Send()
        {
            var op = new AsyncOperation();
            _ = Fetch(op);
            return op;
        }

        /// <summary>
        /// A failed request here only logs an error and leaves downloadHandler.text empty, while
        /// Unity reports the failure through the request's own error fields.
        /// </summary>
        async Task Fetch(AsyncOperation op)
        {
            try
            {
                using var response = await http.GetAsync(url);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e) { Debug.LogError("UnityWebRequest " + url + ": " + e.Message); }
            finally { op.done = true; }
        }
    }
}
