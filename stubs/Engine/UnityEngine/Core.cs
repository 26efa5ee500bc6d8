// Stand-in for Unity's core object model (UnityEngine): objects, game objects, components, the
// script lifecycle and coroutines, run by EngineLoop in place of the engine's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name;
        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, null);
        /// <summary>
        /// The rotation argument is ignored in this stub, so the copy keeps its source's angle,
        /// unlike Unity, which applies the given rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, position);

        static T Instantiate<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            // A scriptable object is copied shallowly and keeps its name in this stub, so its
            // lists and referenced objects are shared with the original; Unity makes a full
            // serialized copy with "(Clone)" added to the name.
            if (original is ScriptableObject so) return (T)(Object)so.Clone();
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject clone = Cloner.Clone(source, parent, position, out Dictionary<object, object> map);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj) EngineLoop.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // A child object marks its root as kept in this stub, while Unity accepts only root
            // objects and just warns for any other.
            if (go) go.transform.root.gameObject.keep = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Where(c => c).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep, asset;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            asset = EngineLoop.buildingAsset;
            if (!asset) EngineLoop.objects.Add(this);
            AddComponent(typeof(Transform));
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool live => !asset && !destroyed;

        /// <summary>
        /// No OnEnable or OnDisable is ever sent in this stub, neither from SetActive nor from
        /// enabled, while Unity sends them on each change.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = Behaviours().Where(b => b.isActiveAndEnabled).ToList();
            active = value;
            if (value) EngineLoop.Wake(Behaviours());
            else foreach (var b in before) b.coroutines.Clear();
        }

        internal IEnumerable<MonoBehaviour> Behaviours() =>
            transform.SelfAndDescendants().SelectMany(t => t.gameObject.components).OfType<MonoBehaviour>().ToList();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                if (transform != null)
                {
                    t.CopyFrom(transform);
                    components.Remove(transform);
                }
                transform = t;
                components.Insert(0, t);
                return t;
            }
            components.Add(c);
            if (c is MonoBehaviour b && live && activeInHierarchy) EngineLoop.Wake(new[] { b });
            return c;
        }

        public T GetComponent<T>() => components.Where(c => c).OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components).Where(c => c).OfType<T>().ToArray();

        /// <summary>
        /// Inactive parents are searched too in this stub, unlike Unity, whose default skips
        /// components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.live && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// A coroutine starts here even on an inactive or disabled behaviour, while Unity refuses
        /// that and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(routine);
            if (!co.Step()) coroutines.Add(co);
            return co;
        }

    }

    public class ScriptableObject : Object
    {
        internal ScriptableObject Clone() => (ScriptableObject)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public float angle;

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition;
            if (t._parent != null) { SetParent(t._parent, false); t._parent.children.Remove(t); }
            foreach (Transform child in t.children.ToList()) child.SetParent(this, true);
        }

        public Vector3 position
        {
            // Positions only add up the parents' local positions, with no parent rotation or scale
            // as Unity applies.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent => _parent;
        public Transform root => _parent == null ? this : _parent.root;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>
        /// Only the z part of the axis counts, turning one angle in degrees, where Unity rotates in
        /// three dimensions.
        /// </summary>
        public void Rotate(Vector3 axis, float degrees) => angle = (angle + degrees * axis.z) % 360f;

        internal IEnumerable<Transform> SelfAndDescendants() =>
            new[] { this }.Concat(children.ToList().SelectMany(c => c.SelfAndDescendants()));

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform { }

    public class YieldInstruction { internal virtual bool ready => true; }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
        internal override bool ready => isDone;
    }

    public sealed class Coroutine
    {
        readonly IEnumerator routine;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        // Runs until the next yield; true when the routine has finished.
        internal bool Step()
        {
            // Only yield instructions are waited on: a yielded Coroutine resumes next frame here,
            // while Unity waits for it to finish.
            if (routine.Current is YieldInstruction y && !y.ready) return false;
            try { return !routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); return true; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { public string fileName; public string menuName; public int order; }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// A fixed step of one sixtieth of a second, where Unity measures each frame's real time.
        /// </summary>
        public static float deltaTime { get; } = 1f / 60f;
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static bool mouseDown;
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>
        /// Only button 0 can report a press, so any other button always gives false.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    }

    public static class Debug
    {
        public static void Log(object message) => EngineLoop.Write("" + message);
        public static void LogError(object message) => EngineLoop.Write("Error: " + message);
        public static void LogException(Exception e)
        {
            EngineLoop.exceptions.Add(e);
            EngineLoop.Write("Exception: " + e);
        }
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType =>
            EngineLoop.noGraphics ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.OpenGLCore;
    }

    // Copies a game object hierarchy; references inside the copy are pointed at the copy's own
    // objects, as Unity does when it instantiates a prefab.
    static class Cloner
    {
        internal static GameObject Clone(GameObject source, Transform parent, Vector3? position, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasBuilding = EngineLoop.buildingAsset;
            EngineLoop.buildingAsset = false;
            GameObject root = Copy(source, map);
            EngineLoop.buildingAsset = wasBuilding;
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            EngineLoop.Wake(root.Behaviours());
            return root;
        }

        static GameObject Copy(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            map[source] = go;
            Transform t = go.transform;
            if (source.transform is RectTransform) t = go.AddComponent<RectTransform>();
            t.localPosition = source.transform.localPosition;
            map[source.transform] = t;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, map).transform.SetParent(t, false);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            // Every instance field is copied, private and unserialized ones included, while
            // Unity's cloning copies only serialized fields.
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "coroutines" || f.Name == "awoken" || f.Name == "started") continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            // Events come back empty and lose their listeners, where Unity keeps persistent
            // listeners in the copy.
            if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, OpenGLCore = 17 }
}
