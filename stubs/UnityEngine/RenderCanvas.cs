// Stand-in for the Unity engine (UnityEngine): Canvas and the immediate-mode GUI, with nothing drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [BlankPlaceholder]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    public static class GUI
    {
        /// <summary>Nothing is drawn, so no button is ever pressed.</summary>
        public static bool Button(Rect position, string text) => false;
    }
}
