/*
 * Backs one palette entry in the editor: Init stores the item's data, shows its sprite and records
 * the image's starting colour, and a button click tints the entry and reports it to the EditingUI.
 * The EditingUI calls OnDeselect on the other entries, which restores that colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditItemObject : MonoBehaviour
{
    [SerializeField]
    private Button selectButton;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Color selectedColour;

    private EditingUI eui;
    public string _name { get; private set; }
    public bool isProp { get; private set; }
    public int poolIndex { get; private set; }
    public int objectIndex { get; private set; }
    public Sprite sprite { get; private set; }
    public string spriteId { get; private set; }
    public string category { get; private set; }
    private Color defaultColour;


    /// <summary>
    /// Called once, right after the prefab is instantiated; each call adds another click listener,
    /// so calling it again would report each click more than once.
    /// </summary>
    public void Init(EditingUI eui, string _name, bool isProp, int poolIndex, int objectIndex, Sprite sprite, string spriteId, string category)
    {
        this.eui = eui;
        this._name = _name;
        this.isProp = isProp;
        this.poolIndex = poolIndex;
        this.objectIndex = objectIndex;
        this.sprite = sprite;
        this.spriteId = spriteId;

        this.category = category;

        image.sprite = sprite;
        // Taken after the sprite is assigned, so OnDeselect returns to the prefab's own tint
        // rather than to selectedColour.
        this.defaultColour = image.color;
        selectButton.onClick.AddListener(() =>
        {
            OnSelect();
        });
    }

    void OnSelect()
    {
        image.color = selectedColour;
        // Tints before reporting, and the EditingUI then resets only the other entries, so this
        // one keeps the highlight.
        eui.OnSelectEditItem(this);
    }
    public void OnDeselect()
    {
        image.color = defaultColour;
    }
}
