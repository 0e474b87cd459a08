// Stand-in for Unity's scene management (UnityEngine.SceneManagement): the host's build list, loading and unloading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }

        public string name => m_data?.name;
        public bool isLoaded => m_data != null && m_data.isLoaded;
        public bool IsValid() { return m_data != null; }
        public GameObject[] GetRootGameObjects() { return m_data?.m_roots.ToArray() ?? new GameObject[0]; }
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.s_scenes.Count(s => s != Engine.s_dontDestroy);
        public static int sceneCountInBuildSettings => Engine.s_buildList.Count;

        private static IEnumerable<SceneData> Loaded => Engine.s_scenes.Where(s => s != Engine.s_dontDestroy);

        public static Scene GetActiveScene() { return new Scene(Engine.s_activeScene); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            Engine.s_activeScene = scene.m_data;
            return true;
        }

        public static Scene GetSceneAt(int index) { return new Scene(Loaded.ElementAt(index)); }
        public static Scene GetSceneByName(string name) { return new Scene(Loaded.FirstOrDefault(s => s.name == name || s.path == name)); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(Loaded.FirstOrDefault(s => s.buildIndex == buildIndex)); }

        /// <summary>A build index from a scene name or path, or -1.</summary>
        internal static int IndexOf(string sceneName)
        {
            for (int i = 0; i < Engine.s_buildList.Count; i++)
            {
                string path = Engine.s_buildList[i].path;
                if (path == sceneName || Path.GetFileNameWithoutExtension(path) == sceneName) return i;
            }
            return -1;
        }

        private static int Checked(string sceneName)
        {
            int index = IndexOf(sceneName);
            if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return index;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int index = Checked(sceneName);
            if (index >= 0) LoadScene(index, mode);
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        /// <summary>The scene loads at the start of the next frame, as in Unity.</summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.s_buildList.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.QueueSceneOp(() => Engine.LoadNow(sceneBuildIndex, mode == LoadSceneMode.Additive));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = Checked(sceneName);
            return index < 0 ? null : LoadSceneAsync(index, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            // Unity's AsyncOperation also has progress and allowSceneActivation. This one has
            // neither, and isDone turns true only after the queued load has run.
            AsyncOperation op = new AsyncOperation();
            op.m_onActivate = () => Engine.LoadNow(sceneBuildIndex, mode == LoadSceneMode.Additive);
            Engine.QueueSceneOp(op.Activate);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (!scene.isLoaded) throw new ArgumentException("Scene to unload is invalid");
            return UnloadSceneAsync(scene);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            op.m_onActivate = () => Engine.UnloadNow(scene.m_data);
            Engine.QueueSceneOp(op.Activate);
            return op;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < Engine.s_buildList.Count ? Engine.s_buildList[buildIndex].path : "";
        }

        public static int GetBuildIndexByScenePath(string scenePath) { return SceneManager.IndexOf(scenePath); }
    }
}
