// Stand-in for the Unity engine (UnityEngine.Monetization): the game imports this namespace and calls nothing in it.
namespace UnityEngine.Monetization
{
    public static class Monetization
    {
    }
}
