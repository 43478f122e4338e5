// Stand-in for the Unity engine: SceneManager (scenes are the layouts registered with EngineHost.RegisterScene).
using System;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Loads only queue a request with EngineHost and happen later, as in Unity, where LoadScene
    /// finishes on the next frame.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        public string name { get; }
        public int buildIndex { get; }
        internal Scene(string name, int buildIndex, int handle) { this.name = name; this.buildIndex = buildIndex; this.handle = handle; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void OnLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);

        public static Scene GetActiveScene() => EngineHost.active;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineHost.QueueLoad(sceneName, -1, mode, false);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => EngineHost.QueueLoad(null, sceneBuildIndex, mode, false);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => EngineHost.QueueLoad(sceneName, -1, mode, true);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => EngineHost.QueueLoad(null, sceneBuildIndex, mode, true);
    }
}
