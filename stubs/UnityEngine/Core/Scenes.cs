// Stand-in for Unity's UnityEngine.SceneManagement (the engine can't be had here). No scene files exist, so a scene
// loads empty: at the start of the next frame (once allowSceneActivation is true) a Single load destroys every root
// object not kept by DontDestroyOnLoad, makes the new scene active, fires sceneLoaded and completes the operation.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex, int handle)
        {
            this.name = name;
            this.buildIndex = buildIndex;
            this.handle = handle;
        }

        public string name { get; }
        public int buildIndex { get; }
        public int handle { get; }
        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        private static readonly List<(AsyncOperation op, string name, int index, LoadSceneMode mode)> pending =
            new List<(AsyncOperation, string, int, LoadSceneMode)>();
        private static Scene active;
        private static int handles;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// A load by name gets build index -1, and a load by index gets the index's digits as its
        /// name; in Unity both the name and the build index come from the scene in the build
        /// settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneName, -1, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
            => Queue(sceneBuildIndex.ToString(), sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneName, -1, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
            => Queue(sceneBuildIndex.ToString(), sceneBuildIndex, mode);

        private static AsyncOperation Queue(string name, int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((op, name, index, mode));
            return op;
        }

        internal static void Process()
        {
            foreach (var p in pending.ToArray())
            {
                if (!p.op.allowSceneActivation)
                {
                    p.op.Progress(0.9f);
                    continue;
                }
                pending.Remove(p);
                if (p.mode == LoadSceneMode.Single)
                {
                    foreach (var go in Engine.objects.ToArray())
                    {
                        if (!go.destroyed && go.transform.parentT == null && !go.keep && !go.asset) Engine.DestroyNow(go);
                    }
                }
                var scene = new Scene(p.name, p.index, ++handles);
                if (p.mode == LoadSceneMode.Single) active = scene;
                sceneLoaded?.Invoke(scene, p.mode);
                p.op.Finish();
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            active = default;
            sceneLoaded = null;
        }
    }
}
