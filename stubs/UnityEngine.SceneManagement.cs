// A stand-in for the Unity engine's scene manager, not the engine: the scenes are the builders
// that the host registers in Host.Scenes by build index.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Host.scene };

        /// <summary>As in Unity, the scene is loaded at the end of the current frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Host.pending = sceneBuildIndex;
    }
}
