// Stand-in for the Unity engine (not Unity's code): scenes. A scene here is only a name: loading one
// destroys every object and raises sceneLoaded, whose handlers build what the scene holds.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        private static string pendingScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            pendingScene = sceneName;
        }

        internal static void LoadPending()
        {
            if (pendingScene == null)
            {
                return;
            }

            string sceneName = pendingScene;
            pendingScene = null;
            foreach (GameObject gameObject in Engine.objects.ToArray())
            {
                Engine.DestroyNow(gameObject);
            }

            Engine.Report("scene " + sceneName + " loaded");
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            pendingScene = null;
            sceneLoaded = null;
        }
    }
}
