// Stand-in for the Unity engine (UnityEngine): objects, their destruction and their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;
        static int nextId;
        readonly int instanceId = ++nextId;

        public virtual string name { get => objectName; set => objectName = value; }

        internal bool IsAlive => !destroyed;
        internal static void DestroyAllButDontDestroyOnLoad() => EngineLoop.DestroySceneObjects();

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!(obj is null) && !obj.destroyed) EngineLoop.ScheduleDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity applies this only to root GameObjects and warns otherwise; this stub instead
            // marks the root of whatever hierarchy the target belongs to.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && c) found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, false, null, null);

        static Object Copy(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object plain = (Object)CloneStubState(original);
                plain.name = original.name + "(Clone)";
                return plain;
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(sourceGo, map);
            copy.name = sourceGo.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            Transform t = copy.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            copy.Activated();
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, holdsAllChildren = src.holdsAllChildren };
            go.selfActive = src.activeSelf;
            map[src] = go;
            Transform st = src.transform;
            ((RectTransform)go.transform).CopyRect((RectTransform)st);
            Transform gt = go.transform;
            gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
            map[st] = gt;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var nc = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                ConstructorInfo ctor = c.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                ctor?.Invoke(nc, null);
                if (c is Behaviour b) ((Behaviour)nc).isEnabled = b.isEnabled;
                go.Attach(nc, false);
                map[c] = nc;
            }
            foreach (Transform child in st.children.ToArray())
            {
                GameObject cc = CopyHierarchy(child.gameObject, map);
                cc.transform.SetParentRaw(gt);
            }
            return go;
        }

        internal static bool IsStubType(Type t) => t.Assembly == typeof(Object).Assembly;

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // The game's own components keep what the engine serializes (public or [SerializeField] fields); the stand-ins'
        // components keep all their state. References into the copied hierarchy point at the copies.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            bool stub = IsStubType(src.GetType());
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Behaviour) || f.DeclaringType == typeof(MonoBehaviour)) continue;
                if (!stub && !Serialized(f)) continue;
                f.SetValue(dst, CloneValue(f.GetValue(src), map, stub, 0));
            }
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static object CloneValue(object v, Dictionary<Object, Object> map, bool stub, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, stub, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(CloneValue(e, map, stub, depth + 1));
                return nl;
            }
            if (stub) return v;
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false))
            {
                if (!t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace == "UnityEngine") return v;
                object n = t.IsValueType ? v : RuntimeHelpers.GetUninitializedObject(t);
                if (t.IsValueType && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(n, CloneValue(f.GetValue(v), map, stub, depth + 1));
                return n;
            }
            // Other reference types, such as a Dictionary in a public field, are returned as the
            // same instance, so the copy shares it with the original; Unity does not serialize
            // them and leaves the copy with the value its constructor sets.
            return v;
        }

        static object CloneStubState(Object original)
        {
            // Objects that are not GameObjects or components get every instance field copied
            // shallowly, private and nonserialized ones included, whereas Unity copies only
            // serialized fields.
            var n = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            foreach (FieldInfo f in Fields(original.GetType()))
                f.SetValue(n, f.GetValue(original));
            typeof(Object).GetField("instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(n, ++nextId);
            return n;
        }
    }
}
