// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes by build index; a scene's content is not written.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single loads are ever reported here; no additive loading is offered.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly int index;
        internal Scene(int index) { this.index = index; }

        public int buildIndex { get { return index; } }
        public int rootCount
        {
            get
            {
                int n = 0;
                foreach (GameObject g in Engine.GameObjects())
                    if (!g.destroyed && g.transform.parent == null && g.sceneIndex == index) n++;
                return n;
            }
        }
    }

    public static class SceneManager
    {
        internal static int activeIndex;
        static readonly List<KeyValuePair<int, AsyncOperation>> pending = new List<KeyValuePair<int, AsyncOperation>>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene(activeIndex); }

        // Loads at the end of the current frame, as Unity does.
        public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(sceneBuildIndex); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation op = new AsyncOperation();
            // Progress reads 0.9 at once, unlike Unity, where it climbs while the scene's content
            // loads.
            op.progressValue = 0.9f;
            pending.Add(new KeyValuePair<int, AsyncOperation>(sceneBuildIndex, op));
            return op;
        }

        internal static void FinishLoads()
        {
            while (pending.Count > 0 && pending[0].Value.allowSceneActivation)
            {
                KeyValuePair<int, AsyncOperation> load = pending[0];
                pending.RemoveAt(0);
                Engine.UnloadScene(false);
                activeIndex = load.Key;
                load.Value.done = true;
                UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
                if (handler != null)
                {
                    try { handler(new Scene(activeIndex), LoadSceneMode.Single); }
                    catch (Exception e) { EngineLoop.Report(e); }
                }
            }
        }

        internal static void Reset()
        {
            activeIndex = 0;
            pending.Clear();
            sceneLoaded = null;
        }
    }
}
