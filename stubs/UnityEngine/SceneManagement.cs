// Stand-in for the Unity engine: scenes that the host registers by build index and builds when loaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
        public int buildIndex { get; }
        public string name { get; }
        /// <summary>
        /// Any Scene value gives every live root that is not marked DontDestroyOnLoad, unlike
        /// Unity, which returns only the roots of that one scene.
        /// </summary>
        public GameObject[] GetRootGameObjects()
            => Host.objects.FindAll(g => !g.destroyed && !g.asset && !g.ddol && g.transform.parentT == null).ToArray();
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static Scene active = new Scene(-1, "");
        static int pending = -1;
        static AsyncOperation pendingOp;

        // Host only: build makes the scene's objects; their Awake/OnEnable run after it returns.
        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex) => Request(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Request(sceneBuildIndex);

        // Loading happens at the start of the next frame.
        static AsyncOperation Request(int index)
        {
            if (!scenes.ContainsKey(index))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            pending = index;
            return pendingOp = new AsyncOperation();
        }

        internal static void LoadPending()
        {
            if (pending < 0) return;
            int index = pending;
            var op = pendingOp;
            pending = -1;
            pendingOp = null;
            foreach (var go in active.GetRootGameObjects())
                if (!go.destroyed) Host.Teardown(go);
            var (name, build) = scenes[index];
            active = new Scene(index, name);
            Host.suspend++;
            try { build?.Invoke(); }
            catch (Exception e) { Host.Report(e); }
            finally { Host.suspend--; }
            foreach (var go in Host.objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null) Host.SyncTree(go);
            op.progress = 1f;
            op.isDone = true;
        }

        internal static void Clear()
        {
            scenes.Clear();
            active = new Scene(-1, "");
            pending = -1;
            pendingOp = null;
        }
    }
}
