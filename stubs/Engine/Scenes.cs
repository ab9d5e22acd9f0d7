// Stand-in for UnityEngine.SceneManagement: there are no scene files; loading a scene records it as active,
// destroys every object not kept with DontDestroyOnLoad (at the end of the frame, as Unity does) and raises
// sceneLoaded, where the host (or a test) creates what that scene would hold.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "initScene" };
        static readonly List<(string name, AsyncOperation op)> pending = new List<(string, AsyncOperation)>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, op));
            return op;
        }

        internal static void EndOfFrame()
        {
            while (pending.Count > 0)
            {
                var (name, op) = pending[0];
                pending.RemoveAt(0);
                foreach (var go in GameObject.all.Where(g => g.transform.parent == null && !g.dontDestroy).ToArray()) go.DestroyNow();
                active = new Scene { name = name };
                sceneLoaded?.Invoke(active, LoadSceneMode.Single);
                op.Complete();
            }
        }
    }
}
