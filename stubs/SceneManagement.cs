// Stand-in for Unity (not Unity): scenes load at the end of the frame from the host's builders.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool IsValid() => data != null && data.valid;
        public bool isLoaded => data != null && data.loaded;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(World.Current.activeScene);

        public static void LoadScene(string sceneName)
        {
            if (!World.Current.sceneBuilders.ContainsKey(sceneName ?? ""))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            World.Current.pendingLoad = sceneName;
        }

        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
