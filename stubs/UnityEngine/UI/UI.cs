// Stand-in for the Unity engine (UnityEngine.UI): UI components as plain data; nothing is drawn.
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [BlankPlaceholder]
    public class Image : MonoBehaviour
    {
        Material ownMaterial;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        float fill = 1f;

        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public Material material { get => ownMaterial ??= new Material(); set => ownMaterial = value; }
        public bool IsActive() => isActiveAndEnabled;
    }

    [BlankPlaceholder]
    public class Button : MonoBehaviour
    {
        // Kept outside the component's fields, so a copy made by Instantiate starts with no listeners of its own,
        // as with listeners added at run time in the engine.
        static readonly ConditionalWeakTable<Button, UnityEvent> clicks = new ConditionalWeakTable<Button, UnityEvent>();

        public UnityEvent onClick => clicks.GetValue(this, _ => new UnityEvent());
        public bool IsActive() => isActiveAndEnabled;
    }

    [BlankPlaceholder]
    public class ScrollRect : MonoBehaviour
    {
        public bool horizontal { get; set; } = true;
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }
}
