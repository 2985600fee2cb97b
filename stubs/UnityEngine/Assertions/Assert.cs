// Stand-in for the Unity engine (UnityEngine.Assertions): the game imports this namespace and calls nothing in it.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
