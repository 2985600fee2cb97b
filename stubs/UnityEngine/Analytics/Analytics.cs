// Stand-in for the Unity engine (UnityEngine.Analytics): the game imports this namespace and calls nothing in it.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
    }
}
