// Stand-in for Unity's engine (not Unity's code): named scenes, the build settings' list, and loading them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A load runs the scene's registered builder while the player loop is suspended, so new
    /// objects join that scene and wake together once it is built. The async calls queue the same
    /// work for the next Frame.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    internal class SceneRecord
    {
        public string name;
        public int buildIndex = -1;
        public bool isLoaded = true;
    }

    public struct Scene
    {
        internal readonly SceneRecord record;

        internal Scene(SceneRecord record) => this.record = record;

        public string name => record?.name;
        public bool isLoaded => record != null && record.isLoaded;

        public bool IsValid() => isLoaded;

        public GameObject[] GetRootGameObjects()
        {
            var self = record;
            return PlayerLoop.AllGameObjects(true).Where(x => x.transform.parent == null && x.sceneRecord == self).ToArray();
        }
    }

    public static class SceneManager
    {
        private static readonly List<(string name, Action build)> buildSettings = new List<(string, Action)>();
        private static readonly List<SceneRecord> loaded = new List<SceneRecord>();
        private static SceneRecord active;
        private static SceneRecord building;

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => buildSettings.Count;

        /// <summary>
        /// Stand-in only: lists a scene in the build settings; its builder creates the scene's objects when it loads.
        /// </summary>
        public static void AddToBuildSettings(string name, Action build = null) => buildSettings.Add((name, build));

        internal static SceneRecord SceneForNewObjects() => building ?? GetActiveScene().record;

        internal static void ResetScenes()
        {
            buildSettings.Clear();
            loaded.Clear();
            active = null;
            building = null;
        }

        public static Scene GetActiveScene()
        {
            if (active == null)
            {
                active = new SceneRecord { name = "Untitled" };
                loaded.Add(active);
            }
            return new Scene(active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene.record;
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(x => x.name == name));

        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(loaded.FirstOrDefault(x => x.buildIndex == buildIndex));

        public static Scene CreateScene(string sceneName)
        {
            var record = new SceneRecord { name = sceneName };
            loaded.Add(record);
            return new Scene(record);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent == null && scene.isLoaded) go.sceneRecord = scene.record;
        }

        /// <summary>
        /// The scene is built and awoken before this returns, unlike Unity, where LoadScene
        /// completes on the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = buildSettings.FindIndex(x => x.name == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (var record in loaded.ToList()) Unload(record);
            }
            var scene = new SceneRecord { name = sceneName, buildIndex = index };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || active == null) active = scene;
            building = scene;
            PlayerLoop.Suspend(true);
            try
            {
                buildSettings[index].build?.Invoke();
            }
            finally
            {
                PlayerLoop.Suspend(false);
                building = null;
            }
            PlayerLoop.AwakeScene(scene);
        }

        /// <summary>Loads the scene on the next frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!buildSettings.Any(x => x.name == sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var operation = new AsyncOperation();
            PlayerLoop.NextFrame(() =>
            {
                LoadScene(sceneName, mode);
                operation.isDone = true;
            });
            return operation;
        }

        /// <summary>Unloads the scene on the next frame.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            PlayerLoop.NextFrame(() =>
            {
                UnloadScene(GetSceneByName(sceneName));
                operation.isDone = true;
            });
            return operation;
        }

        public static bool UnloadScene(Scene scene)
        {
            if (!scene.isLoaded || loaded.Count == 1) return false;
            Unload(scene.record);
            return true;
        }

        private static void Unload(SceneRecord record)
        {
            foreach (var go in new Scene(record).GetRootGameObjects()) Object.DestroyImmediate(go);
            record.isLoaded = false;
            loaded.Remove(record);
            if (active == record) active = loaded.FirstOrDefault();
        }
    }
}
