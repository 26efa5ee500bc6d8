// Stand-in for Unity's built-in components (UnityEngine): rendering, cameras, 2D physics, animation,
// the immediate-mode GUI and grids. Nothing is drawn; each keeps the state the game reads back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;

        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.tag == "MainCamera");

        /// <summary>Screen points are world units here, so the screen point maps onto the world plane it names.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, transform.position.z + position.z);
    }

    public class Rigidbody2D : Component
    {
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector2 target) => transform.position = new Vector3(target.x, target.y, transform.position.z);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal virtual bool Contains(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override bool Contains(Vector2 point)
        {
            Vector2 center = transform.position;
            return Mathf.Abs(point.x - center.x) <= size.x / 2 && Mathf.Abs(point.y - center.y) <= size.y / 2;
        }
    }

    [System.Serializable]
    public struct ContactFilter2D { }

    public static class Physics2D
    {
        /// <summary>The first enabled collider on an active object that covers the point.</summary>
        public static Collider2D OverlapPoint(Vector2 point) =>
            Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c.isActiveAndEnabled && c.Contains(point));
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetBool(string name, bool value) => bools[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    }

    public class Grid : Behaviour
    {
        public Vector3 cellSize = Vector3.one;
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUIStyle
    {
        public FontStyle fontStyle;
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();
        /// <summary>Nothing is drawn; the text is kept as the drawing object's label for this frame.</summary>
        public static void Label(Rect position, string text) => EngineLoop.Labels[EngineLoop.current.gameObject] = text;
    }
}
