// Stand-in for Unity's UI, TextMeshPro, events, event system and tilemaps (UnityEngine.UI, TMPro,
// UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.Tilemaps). Widgets keep their values
// and raise their events when changed; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    /// <summary>
    /// Widgets keep plain values and draw nothing. Toggle, TMP_InputField and TMP_Dropdown raise
    /// onValueChanged from their setters, and only when the value changes. Listeners run from a
    /// copy of the list.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        readonly List<UnityAction<T>> listeners = new List<UnityAction<T>>();
        public void AddListener(UnityAction<T> call) => listeners.Add(call);
        public void Invoke(T arg) { foreach (UnityAction<T> a in listeners.ToArray()) a(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        internal static bool pointerOverUI;
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        void Awake() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        /// <summary>Whether the pointer is over a UI element (set by the host's input).</summary>
        public bool IsPointerOverGameObject() => pointerOverUI;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public Image image;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// A plain field in this stub. Unlike Unity's Slider, setting it is not clamped to a range
        /// and fires no onValueChanged.
        /// </summary>
        public float value;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [UnityEngine.SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEngine.Events.UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        [UnityEngine.SerializeField] private int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                value = options.Count == 0 ? 0 : UnityEngine.Mathf.Clamp(value, 0, options.Count - 1);
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void AddOptions(List<OptionData> newOptions) => options.AddRange(newOptions);
        /// <summary>
        /// Empty in this stub, whereas TMP_Dropdown updates its caption to the selected option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase { }

    public class Tilemap : Behaviour
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile) tiles[position] = tile;
            else tiles.Remove(position);
        }

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out TileBase t) ? t : null;

        /// <summary>The cell holding a world point, on the cells of the parent Grid.</summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 size = GetComponentInParent<Grid>()?.cellSize ?? Vector3.one;
            Vector3 local = worldPosition - transform.position;
            // Unlike Unity, which maps through the Grid's transform (rotation and scale included)
            // and also gives a cell z, this stub only subtracts the position and always gives z 0.
            return new Vector3Int(Mathf.FloorToInt(local.x / size.x), Mathf.FloorToInt(local.y / size.y), 0);
        }
    }

    public class TilemapRenderer : Renderer { }
}
