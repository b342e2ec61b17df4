// Stand-in for the Unity engine's scene loading: the scenes are registered by the host
// (Engine.RegisterScene) and loaded at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
