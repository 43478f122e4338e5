// Stand-in for the Unity engine: Time (simulated clock advanced by EngineHost.Frame), Screen, Application.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The clock moves only by Advance's dt, so realtimeSinceStartup tracks simulated frames, not
    /// the wall clock as in Unity.
    /// </summary>
    public static class Time
    {
        internal static double t, ut, rt, fixedAcc;
        public static float time => (float)t;
        public static float deltaTime { get; internal set; }
        public static float unscaledTime => (float)ut;
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup => (float)rt;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            ut += dt;
            rt += dt;
            deltaTime = dt * timeScale;
            t += deltaTime;
            fixedAcc += deltaTime;
        }

        internal static void Reset()
        {
            t = ut = rt = fixedAcc = 0;
            deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed here, unlike Unity's actual screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Portuguese = 28, Spanish = 34, Unknown = 42 }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        /// <summary>
        /// Only logs here; Unity opens the URL.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static event Action quitting;
        public static void Quit()
        {
            EngineHost.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
        }
    }
}
