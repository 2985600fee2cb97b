// Stand-in for the Unity engine (UnityEngine.SceneManagement): the game imports this namespace and calls nothing in it.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
