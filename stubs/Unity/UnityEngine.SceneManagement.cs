// Stand-in for UnityEngine.SceneManagement: LoadScene asks the engine stand-in to replace the
// scene at the end of the frame with the one that the host registered under that name.
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
