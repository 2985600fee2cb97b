// Stand-in for the Unity engine (UnityEngine): the attributes, interfaces and enums the game's scripts carry.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    /// <summary>Marks a presentation component: asked for and absent, a blank one is added (the art is not here).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)] public sealed class BlankPlaceholderAttribute : Attribute { }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }
}
