// Stand-in for the Unity engine (UnityEngine): Canvas and the immediate-mode GUI, with nothing drawn (a click still presses a button).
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
        /// <summary>Nothing is drawn; a button is pressed when the mouse is released over its place (GUI y runs down from the top).</summary>
        public static bool Button(Rect position, string text) =>
            Input.GetMouseButtonUp(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
    }
}
