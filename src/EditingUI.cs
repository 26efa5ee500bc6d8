/*
 * Runs the map editor's side panel: it builds palette entries, wires the tool and layer controls,
 * and passes each choice on to MouseEditor. Start fills the layer dropdown and hooks up the
 * buttons. InitEditItemObjects then builds tile entries, biome prop entries and, through AIDB
 * callbacks, custom sprite entries. Selecting an entry stores it in selectedObj, which the public
 * getters expose. Layer changes switch between the tile and prop containers and remember the last
 * prop layer in prevLayer, so category buttons can return to it.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditingUI : MonoBehaviour
{
    /// <summary>
    /// Static handle set in Awake, so other scripts can reach the panel without a reference.
    /// </summary>
    public static EditingUI getInstance;

    [Header("Tools Panel")]
    [SerializeField]
    private Button selectToolButton;
    [SerializeField]
    private Button eraserToolButton;
    [SerializeField]
    private Button handToolButton;
    [SerializeField]
    private Button areaSelectToolButton;
    [SerializeField]
    private Button cloneStampToolButton;
    [SerializeField] 
    private Button maskSelectToolButton;

    [Header("Action Panel")]
	[SerializeField]
    private Button undoButton;
    [SerializeField]
    private Button redoButton;
    [SerializeField]
    private Button zoomInButton;
    [SerializeField]
    private Button zoomOutButton;
    [SerializeField]
    private Button deleteButton;
    [SerializeField]
    private Button resetButton;

    [Header("Misc")]
    [SerializeField]
    private Color selectedColor;
    [SerializeField]
    private GameObject editItemPrefab;
    [SerializeField]
    private Transform editItemLocationTiles, editItemLocationProps;
    [SerializeField]
    private Toggle tileLayer;
    [SerializeField]
    private Toggle layer1;
    [SerializeField]
    private Toggle layer2;
    [SerializeField]
    private Toggle layer3;
    [SerializeField]
    private Toggle layer4;
    [SerializeField]    
    Sprite[] tileSprites;
    [SerializeField]
    private Toggle addColliderToggle;
    [SerializeField]
    private TMP_InputField searchInput;
    [SerializeField]
    private Button uploader;

    // List of all object locations constantly instantiated because you need to choose which one you want to put it in
    private List<EditItemObject> editItemObjects = new List<EditItemObject>();

    [Header("Categories")]
    [SerializeField]
    private GameObject categoryContent; // where all the object will be in
    [SerializeField]
    private Button categoryPrefab; // button for category

    [SerializeField]
    private Button[] categoryButtons;
    /// <summary>
    /// Holds a category button's GameObject name, which is compared with each entry's category
    /// string.
    /// </summary>
    private string selectedCategory;

    [Header("Dropdown")]
    [SerializeField] private TMPro.TMP_Dropdown dropdown;

    /// <summary>
    /// Last non-Tile layer name shown in the dropdown, such as "Layer 3", and null until one is
    /// chosen.
    /// </summary>
    string prevLayer;

    /// <summary>
    /// prevColor holds the colour prevButton had before it was highlighted, so the tint can be
    /// undone.
    /// </summary>
    Color prevColor;
    Button prevButton;

    /// <summary>
    /// The palette entry last passed to OnSelectEditItem, read by the getters below.
    /// </summary>
    EditItemObject selectedObj;
    private void Awake()
    {
        getInstance = this;
    }
    /// <summary>
    /// Yields (-1, -1) when nothing is selected; custom sprite entries also yield (-1, -1), because
    /// they are built with -1 for both indices.
    /// </summary>
    public (int, int) GetSelectedItemIJ
    {
        get
        {
            if (selectedObj == null)
            {
                return (-1, -1);
            }
            return (selectedObj.poolIndex, selectedObj.objectIndex);
        }
    }
    public bool AddCollider => addColliderToggle.isOn;
    /// <summary>
    /// Uses Unity's object truthiness, so an entry that has been destroyed by Clear also counts as
    /// no selection.
    /// </summary>
    public Sprite GetSelectedSprite
    {
        get
        {
            if (selectedObj)
            {
                return selectedObj.sprite;
            }
            return null;
        }
    }
    /// <summary>
    /// Tile and built-in prop entries are built with an empty spriteId, so only custom entries
    /// return a real id here.
    /// </summary>
    public string GetSpriteId
    {
        get
        {
            if(selectedObj)
            {
                return selectedObj.spriteId;
            }
            return "";
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // The options must exist before any dropdown change reads dropdown.options by index.
        InitDropdownOptions();  // Calling the method to set up the dropdown options
        ChangeEditingLayer("Tile");

        selectToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.SelectTool, selectToolButton);
        });
        eraserToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.EraserTool, eraserToolButton);
        });
        handToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.Hand, handToolButton);
        });
        areaSelectToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.AreaSelect, areaSelectToolButton);
        });
        cloneStampToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.CloneStampTool, cloneStampToolButton);
        });
        maskSelectToolButton.onClick.AddListener(() =>
        {
            ChangeSelectedTool(EditingTool.MaskSelect, maskSelectToolButton);
        });

        undoButton.onClick.AddListener(() =>
        {
        });
        redoButton.onClick.AddListener(() =>
        {
        });
        
        zoomInButton.onClick.AddListener(() =>
        {
        });
        zoomOutButton.onClick.AddListener(() =>
        {
        });
        deleteButton.onClick.AddListener(() =>
        {
        });
        resetButton.onClick.AddListener(() =>
        {
        });

        searchInput.onValueChanged.AddListener(OnSearchChange);

        if (dropdown)
        {
            dropdown.onValueChanged.AddListener(ChangeEditingLayerDropdown);
            
        }

        foreach (var item in categoryButtons)
        {
            // The button's GameObject name is the category key, so it must match entry categories
            // such as "Tile" or "custom"; the copy is what the lambda captures.
            string categoryName = item.gameObject.name;

            item.onClick.AddListener(() => OnCategoryButtonClick(categoryName));
        }

        uploader.onClick.AddListener(() =>
        {
        });
    }
    void OnCategoryButtonClick(string categoryName)
    {
        selectedCategory = categoryName;
        UpdateItemsByCategory(selectedCategory);
        // if it's Tile then editing layer becomes Tile the Tile button will be selected

        if (selectedCategory == "Tile")
        {
            // Index 0 is the "Tile" option added in InitDropdownOptions.
            dropdown.value = 0;
        }
        else
        {
            // Returns to the remembered prop layer: prevLayer "Layer 3" gives index 3, and no
            // remembered layer gives 1, which is "Layer 1".
            int index = prevLayer != null ? dropdown.options.FindIndex(option => option.text == prevLayer) : 1;
            dropdown.value = index;
        }
        
        if (MouseEditor.getInstance)
        {
            // Applies the dropdown's layer again, since setting the dropdown to the value it
            // already shows raises no change, while the mouse editor may be on another layer.
            ChangeEditingLayerDropdown(dropdown.value);
        }
    }
    /// <summary>
    /// Compares exact strings across both containers, so tile entries are hidden by any category
    /// except "Tile".
    /// </summary>
    public void UpdateItemsByCategory(string category)
    {
        foreach (var item in editItemObjects)
        {
            item.gameObject.SetActive(item.category == category);
        }
    }
    private void InitDropdownOptions()
    {
        if (dropdown)
        {
            dropdown.options.Clear();
            dropdown.options.Add(new TMP_Dropdown.OptionData("Tile"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 1"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 2"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 3"));
            dropdown.options.Add(new TMP_Dropdown.OptionData("Layer 4"));

            // RefreshShownValue is needed because the options list was edited directly, so the
            // caption would otherwise stay stale.
            dropdown.value = 0;
            dropdown.RefreshShownValue();
        }
    }
    public void ChangeEditingLayerDropdown(int value)
    {
        // value is the option index, so the option's text is the key that ChangeEditingLayer
        // switches on.
        string layerName = dropdown.options[value].text;
        ChangeEditingLayer(layerName);
    }
    private void ChangeEditingLayer(string layerName)
    {
        // Unrecognised names fall through the default case and are treated as Tile.
        LayerEditing layer = LayerEditing.Tile;
        switch (layerName)
        {
            case "Tile":
                layer = LayerEditing.Tile;
                break;
            case "Layer 1":
                layer = LayerEditing.Layer1;
                break;
            case "Layer 2":
                layer = LayerEditing.Layer2;
                break;
            case "Layer 3":
                layer = LayerEditing.Layer3;
                break;
            case "Layer 4":
                layer = LayerEditing.Layer4;
                break;
            default:
                break;
        }
        if (layer == LayerEditing.Tile)
        {
            // Show tiles
            editItemLocationTiles.gameObject.SetActive(true);
            editItemLocationProps.gameObject.SetActive(false);
        }
        else
        {
            // Show Objects
            editItemLocationTiles.gameObject.SetActive(false);
            editItemLocationProps.gameObject.SetActive(true);

            // Only prop layers are remembered, so choosing Tile keeps the last prop layer
            // available for OnCategoryButtonClick.
            prevLayer = layerName;
        }
        // Guarded because this can run from Start before a MouseEditor exists.
        if(MouseEditor.getInstance)
        {
            MouseEditor.getInstance.SetEditingLayer(layer);
        }
    }
    private void ChangeSelectedTool(EditingTool tool, Button button)
    {
        // Clicking the same tool twice works: its old colour is put back and then captured again,
        // so prevColor never becomes selectedColour.
        if(prevButton)
        {
            prevButton.image.color = prevColor;
        }
        MouseEditor.getInstance.SetEditingTool(tool);
        prevButton = button;
        prevColor = button.image.color;
        button.image.color = selectedColor;
    }
    void Clear()
    {
        // Destroy takes effect at the end of the frame; clearing the list here stops search and
        // selection from touching those entries.
        for (int i = 0; i < editItemObjects.Count; i++)
        {
            Destroy(editItemObjects[i].gameObject);
        }
        editItemObjects.Clear();
    }
    public void InitEditItemObjects()
    {
        Clear();
        for (int i = 0; i < tileSprites.Length; i++)
        {
            GameObject newObj = Instantiate(editItemPrefab, editItemLocationTiles);
            EditItemObject item = newObj.GetComponent<EditItemObject>();
            // Index 0 is named "grass", 1 is "dirt" and every later index is "water". Both indices
            // are i, and SelectTile later receives that as the tile index.
            item.Init(this, i == 0 ? "grass" : i == 1 ? "dirt" : "water", false, i, i, tileSprites[i], "", "Tile");
            editItemObjects.Add(item);
        }
        List<EditObjectData> objects = MouseEditor.getInstance.getBiomeObjects;
        for (int i = 0; i < objects.Count; i++) // pick from objects that are allowed
        {
            GameObject newObj = Instantiate(editItemPrefab, editItemLocationProps);
            EditItemObject item = newObj.GetComponent<EditItemObject>();
            item.Init(this, objects[i].name, true, objects[i].poolIndex, objects[i].objectindex, objects[i].sprite, "", objects[i].category);
            editItemObjects.Add(item);
        }
        // Custom sprites arrive through callbacks, so they are appended after the built-in
        // entries, in whatever order the data returns.
        AIDB.getInstance.GetSpriteIDs((List<SpriteId> ids) =>
        {
            if (ids != null)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    // The for variable is shared by all iterations, so each callback needs its own
                    // copy to read the matching id.
                    int bufferIndex = i;
                    AIDB.getInstance.GetSpriteData(ids[i].id, (SpriteData data) =>
                    {
                        string temp = data.data;
                        // Drops the leading ConstantVars.B64_COUNT characters before Base64
                        // decoding. LoadImage then resizes the texture to the encoded image.
                        temp = temp.Substring(ConstantVars.B64_COUNT);
                        byte[] readBytes = System.Convert.FromBase64String(temp);
                        Texture2D texture = new Texture2D(data.width, data.height);

                        texture.LoadImage(readBytes);

                        GameObject newObj = Instantiate(editItemPrefab, editItemLocationProps);
                        EditItemObject item = newObj.GetComponent<EditItemObject>();
                        item.Init(this, ids[bufferIndex].id, true, -1, -1, Sprite.Create(texture, new Rect(0, 0, data.width, data.height), new Vector2(0.5f, 0.5f)), ids[bufferIndex].id, "custom");
                        editItemObjects.Add(item);
                    });
                }
            }
        });
    }
    public void OnSelectEditItem(EditItemObject obj)
    {
        // Clicking the entry that is already selected does nothing further.
        if (selectedObj == obj)
        {
            return;
        }
        selectedObj = obj;
        for (int i = 0; i < editItemObjects.Count; i++)
        {
            // Only entries of the same kind are reset, so one tile and one prop can stay
            // highlighted at the same time.
            if (editItemObjects[i] != obj && editItemObjects[i].isProp == obj.isProp)
                editItemObjects[i].OnDeselect();
        }
        MouseEditor.getInstance.SelectObject(obj.poolIndex, obj.objectIndex);
        // Props are picked by pool and object index, while tiles are picked by poolIndex alone.
        if (obj.isProp)
        {
            MouseEditor.getInstance.SelectObject(obj.poolIndex, obj.objectIndex);
        }
        else
        {
            MouseEditor.getInstance.SelectTile(obj.poolIndex);
        }
    }
    private void OnSearchChange(string val)
    {
        // Only entries of the kind the current layer uses are filtered; entries of the other kind
        // keep their active state.
        List<EditItemObject> filteredItemObjects = new List<EditItemObject>();
        for (int i = 0; i < editItemObjects.Count; i++)
        {
            if ((editItemObjects[i].isProp && MouseEditor.getInstance.currentLayer != LayerEditing.Tile) 
                || (!editItemObjects[i].isProp && MouseEditor.getInstance.currentLayer == LayerEditing.Tile))
            {
                filteredItemObjects.Add(editItemObjects[i]);
            }
        }
        // An empty query reactivates every matching-kind entry, including those that a category
        // button had hidden.
        if (string.IsNullOrEmpty(val))
        {
            for (int i = 0; i < filteredItemObjects.Count; i++)
            {
                filteredItemObjects[i].gameObject.SetActive(true);
            }
            return;
        }
        for (int i = 0; i < filteredItemObjects.Count; i++)
        {
            // Matching is a case-insensitive substring test, so "GR" keeps "grass" and hides
            // "dirt".
            if (!filteredItemObjects[i]._name.ToLower().Contains(val.ToLower()))
            {
                filteredItemObjects[i].gameObject.SetActive(false);
            }
            else
            {
                filteredItemObjects[i].gameObject.SetActive(true);
            }
        }
    }
}
