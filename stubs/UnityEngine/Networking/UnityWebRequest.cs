// Stand-in for the Unity engine (UnityEngine.Networking): the game imports this namespace and calls nothing in it.
namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
    }
}
