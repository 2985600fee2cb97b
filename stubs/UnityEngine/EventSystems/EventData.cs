// Stand-in for the Unity engine (UnityEngine.EventSystems): the data handed to UI event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }
}
