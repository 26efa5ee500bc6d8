/*
 * Drives the in-game map editor from the mouse: each frame in edit mode it either hilights and
 * clicks tiles on the scene's tilemap or handles clicks on props, depending on the current layer.
 * A preview object follows the cursor while the clone stamp tool is on a prop layer; it is built
 * from a pool object in forest scenes and from a random dungeon prefab otherwise. Clicks are
 * forwarded to the local player's SyncEditing component as spawn or delete requests. Update and
 * the public setters share the layer, tool, preview and hilight state, reached through the static
 * getInstance set in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.Rendering;
using Mirror;
using UnityEngine.EventSystems;

public class MouseEditor : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awoken instance; null until then.
    /// </summary>
    public static MouseEditor getInstance;
        
    [SerializeField]
    private TileBase hilightTile;
    public bool editorEnabled = true;
    public LayerEditing currentLayer = LayerEditing.Tile;
    /// <summary>
    /// Mask picked by SetEditingLayer for the current layer; None and any unlisted value get
    /// noEditingLayer.
    /// </summary>
    public LayerMask editingLayer { get; private set; }

    public LayerMask tileLayer;
    public LayerMask layer1;
    public LayerMask layer2;
    public LayerMask layer3;
    public LayerMask layer4;
    public LayerMask noEditingLayer;


    public EditingTool currentEditingTool { get; private set; } = EditingTool.CloneStampTool;


    /// <summary>
    /// used for Spawner object placers
    /// </summary>
    [SerializeField]
    private Transform placerParent;
    //active transform with a sprite renderer that will follow the mouse position
    private GameObject tempPlacer;
    //reference to tempPlacer's sprite renderer
    private SpriteRenderer tempPlacerRend;
    /// <summary>
    /// Cell that holds, or last held, the hilight tile; starts at (0,0,0), which
    /// RestoreHilightedTile only touches if that cell shows the hilight.
    /// </summary>
    private Vector3Int previousTileCoordinate;
    //current object to be placed
    private ObjPoolData.ObjectToPool toBePlaced = null;
    /// <summary>
    /// Real tile hidden under the hilight, written back by RestoreHilightedTile; SetPrevTile
    /// replaces it, so a restore then writes the given tile instead.
    /// </summary>
    private TileBase prevTile = null;
    /// <summary>
    /// Tile index sent with SpawnTile; set by SelectTile.
    /// </summary>
    private int selectedTile = 0;
    //whether the last frame was in edit mode
    private bool wasEditMode = false;
    /// <summary>
    /// Read live from Raycaster on each access, so it is the renderer last hit by that raycaster.
    /// </summary>
    private SpriteRenderer lastRend { get { return Raycaster.getInstance.lastRend; } }
    private bool addCollider { get { return EditingUI.getInstance.AddCollider; } }
    //prefabs placed in dungeon scenes
    [SerializeField]
    private GameObject[] dungeonPrefabs;

    /// <summary>
    /// Re-evaluated on every access: the current biome's base map in forest scenes, the dungeon
    /// generator's tilemap in all other scenes.
    /// </summary>
    public Tilemap tilemap
    {
        get
        {
            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                return WorldBuilder.getInstance.currentBiome.baseMap;
            else
                return DungeonProcGen.DungeonMapGenerator.getInstance.getTilemap;
        }
    }
    /// <summary>
    /// Empty outside forest scenes, which leaves PropsEditing with the UI's own selection there.
    /// </summary>
    public List<EditObjectData> getBiomeObjects
    {
        get
        {
            List<EditObjectData> list = new List<EditObjectData>();
            if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                list = PipelineRequester.getInstance.GetAllObjects;
            return list;

        }
    }
    void Awake()
    {
        getInstance = this;
    }
    void Start()
    {
        // Applies the inspector's starting layer so editingLayer matches it and, on a prop layer
        // with the clone stamp, a preview is built.
        SetEditingLayer(currentLayer);
    }

    void Update()
    {
        // Headless builds have no mouse or camera, and outside edit mode the preview and the
        // hilight tile must not linger, so they are removed before returning; the preview is
        // built again on the return to edit mode.
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null || !ModeSwitcher.Instance.isEditMode)
        {
            if (tempPlacer)
                Destroy(tempPlacer);
            if (wasEditMode)
                RestoreHilightedTile();
            wasEditMode = false;
            return;
        }
        // On the first frame back in edit mode the layer is applied again, which rebuilds the
        // preview destroyed above when a prop layer and the clone stamp are active.
        if (!wasEditMode)
            SetEditingLayer(currentLayer);
        wasEditMode = true;
        // editorEnabled only gates hovering and clicking; the N key and the preview's mouse
        // following below still run when it is false.
        if(editorEnabled)
        {
            if(currentLayer != LayerEditing.None)
            {
                if (currentLayer == LayerEditing.Tile)
                    TilemapRaycaster();
                else
                    PropsEditing();
            }
        }

        //object pool test
        if (Input.GetKeyDown(KeyCode.N))
        {
            // N only swaps an existing preview: it is destroyed and replaced by the UI's selected
            // pool object, a random pool object when nothing is selected, or a random dungeon
            // prefab when no PipelineRequester exists. If a selection is set but resolves to null,
            // no replacement is made.
            if (tempPlacer)
            {
                Destroy(tempPlacer);
                if (PipelineRequester.getInstance)
                {
                    (int, int) ij = EditingUI.getInstance.GetSelectedItemIJ;
                    if (ij.Item1 >= 0 && ij.Item2 >= 0)
                    {
                        var _toBePlaced = PipelineRequester.getInstance.GetSelectedObject(ij.Item1, ij.Item2);
                        if (_toBePlaced != null)
                        {
                            Destroy(tempPlacer);

                            toBePlaced = _toBePlaced;

                            tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                            tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                            // A prefab without a sprite shows the UI's selected sprite instead.
                            if (!tempPlacerRend.sprite)
                                tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                            // The preview's collider is turned off so it takes no part in physics
                            // or hit tests while following the cursor.
                            if (tempPlacer.GetComponent<Collider2D>())
                                tempPlacer.GetComponent<Collider2D>().enabled = false;

                        }
                    }
                    else
                    {
                        toBePlaced = PipelineRequester.getInstance.GetRandomObject;
                        tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        if (!tempPlacerRend.sprite)
                            tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                        if (tempPlacer.GetComponent<Collider2D>())
                            tempPlacer.GetComponent<Collider2D>().enabled = false;
                    }
                }
                else
                {//must be a dungeon scene
                    // Random.Range with int bounds excludes the upper bound, so any prefab index
                    // from 0 to Length - 1 can be picked.
                    toBePlaced = new ObjPoolData.ObjectToPool { obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)], offset = new Vector2(0, 0) };
                    tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    if (!tempPlacerRend.sprite)
                        tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                    if (tempPlacer.GetComponent<Collider2D>())
                        tempPlacer.GetComponent<Collider2D>().enabled = false;
                }
            }
        }
        //below is the logic for the tempPlacer to follow the mouse

        if(tempPlacer)//what matters is if object placer is there
        {
            //set the placer on the mouse position
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            // Mouse z is 0, so the point lies on the camera's own plane; it is moved to the near
            // clip plane, e.g. camera z -10 with near 0.3 gives -9.7.
            worldPoint.z = Camera.main.transform.position.z + Camera.main.nearClipPlane;
            // Pool objects carry their own offset; dungeon prefabs use zero.
            worldPoint += new Vector3(toBePlaced.offset.x, toBePlaced.offset.y, 0); //offset
            // In forest scenes the sorting order then follows the preview's tile row counted from
            // the top, maxY - floor(y / TILE_SIZE) + 1, clamped to at least 3: with maxY 20 and
            // TILE_SIZE 1, y 5.4 gives 16 and y 19.5 gives 2, raised to 3, so lower previews draw
            // over higher ones.
            tempPlacer.transform.position = worldPoint;

            //update sorting layer if it's a forest scene
            if (WorldBuilder.getInstance.currentBiome != null)
                tempPlacerRend.sortingOrder = (WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / ConstantVars.TILE_SIZE) + 1) < 3 ? 3 : (WorldBuilder.getInstance.currentBiome.maxY - Mathf.FloorToInt(tempPlacer.transform.position.y / ConstantVars.TILE_SIZE) + 1);

        }
    }

    public void SetEditingLayer(LayerEditing l)
    {
        // Kept to detect a switch away from Tile below, which must put the real tile back under
        // the hilight.
        var prevLayer = currentLayer;
        currentLayer = l;

        editingLayer = l switch
        {
            LayerEditing.Tile => tileLayer,
            LayerEditing.Layer1 => layer1,
            LayerEditing.Layer2 => layer2,
            LayerEditing.Layer3 => layer3,
            LayerEditing.Layer4 => layer4,
            _ => noEditingLayer,
        };

        if(currentLayer == LayerEditing.Tile || currentLayer == LayerEditing.None)
        {
            if (tempPlacer)
                Destroy(tempPlacer); // disattiva l'oggetto posizionatore in modo che non ostacoli il click sul tile
        }

        //if we're leaving tile placement, put the actual tile for that position back from the hilight tile
        if (prevLayer == LayerEditing.Tile && currentLayer != LayerEditing.Tile)
            RestoreHilightedTile();

        // Entering a prop layer with the clone stamp builds a preview when none exists; in forest
        // scenes it is the UI's selected pool object or a random one, elsewhere a random dungeon
        // prefab.
        if (currentLayer != LayerEditing.Tile && currentLayer != LayerEditing.None && currentEditingTool == EditingTool.CloneStampTool)
        {
            if (!tempPlacer)
            {
                if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                {//forest scene
                    (int, int) ij = EditingUI.getInstance.GetSelectedItemIJ;
                    // Both indices must be non-negative for a selection; a selection that resolves
                    // to null leaves no preview.
                    if (ij.Item1 >= 0 && ij.Item2 >= 0)
                    {
                        var _toBePlaced = PipelineRequester.getInstance.GetSelectedObject(ij.Item1, ij.Item2);
                        if (_toBePlaced != null)
                        {
                            Destroy(tempPlacer);

                            toBePlaced = _toBePlaced;

                            tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                            tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                            if (!tempPlacerRend.sprite)
                                tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                            if (tempPlacer.GetComponent<Collider2D>())
                                tempPlacer.GetComponent<Collider2D>().enabled = false;
                        }
                    }
                    else
                    {
                        toBePlaced = PipelineRequester.getInstance.GetRandomObject;
                        tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        if (!tempPlacerRend.sprite)
                            tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                        if (tempPlacer.GetComponent<Collider2D>())
                            tempPlacer.GetComponent<Collider2D>().enabled = false;
                    }
                }
                else
                {//dungeon scene
                    toBePlaced = new ObjPoolData.ObjectToPool { obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)], offset = new Vector2(0, 0) };
                    tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    if (tempPlacer.GetComponent<Collider2D>())
                        tempPlacer.GetComponent<Collider2D>().enabled = false;
                }
            }

        }

    }

    /// <summary>
    /// Hovers and clicks tiles: the hilight tile follows the cursor cell and a left click sends a
    /// spawn or erase request for that cell.
    /// </summary>
    private void TilemapRaycaster()
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
        if (tilemap)
        {
            //disable the temporary placer if it's visible
            if (tempPlacer)
                Destroy(tempPlacer);

            // No main camera means no cursor position to convert, so hover and clicks are skipped.
            if (!Camera.main)
                return;


            //Compute raycast position
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // z is zeroed so the cell compares equal to previousTileCoordinate regardless of the
            // world point's depth.
            Vector3Int coordinates = tilemap.WorldToCell(worldPoint);
            coordinates.z = 0;

            //if we're hovering a different tile, update the hilight
            if (coordinates != previousTileCoordinate)
            {
                // Order matters: the old cell is restored first, then the real tile is read before
                // the hilight overwrites it; reading after SetTile would save the hilight as the
                // real tile.
                RestoreHilightedTile();
                prevTile = tilemap.GetTile(coordinates);
                previousTileCoordinate = coordinates;
                tilemap.SetTile(coordinates, hilightTile);
            }

            // Over UI the hilight is removed and clicks ignored; because previousTileCoordinate is
            // unchanged, the hilight returns only once the cursor moves to another cell.
            bool hovering = EventSystem.current.IsPointerOverGameObject();
            if (hovering)
            {
                RestoreHilightedTile();
                return;
            }


            //finally check if we pressed the mouse button, making a 'click' on a tile
            //and forward it to main editing system accordingly
            if (Input.GetMouseButtonDown(0))
            {
                // Tiles change through the local player's SyncEditing, not directly here; the
                // spawn carries selectedTile and the UI's collider flag.
                if (currentEditingTool == EditingTool.CloneStampTool)
                {
                    NetworkClient.localPlayer.GetComponent<SyncEditing>().SpawnTile(selectedTile, coordinates.x, coordinates.y, addCollider);
                }
                else if (currentEditingTool == EditingTool.EraserTool)
                {
                    NetworkClient.localPlayer.GetComponent<SyncEditing>().DeleteTile(coordinates.x, coordinates.y);
                }
            }

        }
    }
    public void SetPrevTile(TileBase prev)
    {
        prevTile = prev;
    }

    /// <summary>
    /// Puts the real tile back where the hilight shows; a cell without it (none shown yet) is left
    /// as it is.
    /// </summary>
    private void RestoreHilightedTile()
    {
        if (tilemap.GetTile(previousTileCoordinate) == hilightTile)
            tilemap.SetTile(previousTileCoordinate, prevTile);
    }

    /// <summary>
    /// Handles left clicks on prop layers: the eraser deletes whatever Raycaster last hit, the
    /// clone stamp places the preview's object at the preview's position.
    /// </summary>
    private void PropsEditing()
    {
        //respond only on a mouse click
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
        if (Input.GetMouseButtonDown(0))
        {
            if (currentEditingTool == EditingTool.EraserTool)
            {
                if (!lastRend) return;

                var instance = lastRend.gameObject;
                Prop prop = instance.GetComponent<Prop>();
                Debug.Log("deleting dada");
                // The delete request names the object and its position; prop.transform is the hit
                // object's own transform.
                NetworkClient.localPlayer.GetComponent<SyncEditing>().DeleteProp(instance.name, prop.transform.position.x, prop.transform.position.y);
            }
            else if (currentEditingTool == EditingTool.CloneStampTool)
            {
                bool hovering = EventSystem.current.IsPointerOverGameObject();
                if (hovering)
                {
                    RestoreHilightedTile();
                    return;
                }

                if (tempPlacer)
                {
                    (int, int) ij = EditingUI.getInstance.GetSelectedItemIJ;
                    // The previewed pool object is the one sent; it is a random one when the UI
                    // has no pool object selected.
                    List<EditObjectData> objects = getBiomeObjects;
                    // Scans the biome objects for the entry whose pool object matches toBePlaced
                    // and takes its indices, the last match winning; with no match, as in dungeon
                    // scenes where the list is empty, the UI's indices are kept.
                    for (int i = 0; i < objects.Count; i++)
                        if (PipelineRequester.getInstance.GetSelectedObject(objects[i].poolIndex, objects[i].objectindex) == toBePlaced)
                            ij = (objects[i].poolIndex, objects[i].objectindex);
                    // A negative pool index means the object is not a pool entry, so the UI's
                    // sprite id is sent in its place; otherwise an empty id is sent.
                    NetworkClient.localPlayer.GetComponent<SyncEditing>().SpawnProp(ij.Item1, ij.Item2, tempPlacer.transform.position.x, tempPlacer.transform.position.y, ij.Item1 < 0 ? EditingUI.getInstance.GetSpriteId : "", addCollider);
                }
            }
        }

    }

    /// <summary>
    /// Switching away from the clone stamp removes the preview; switching to it builds one if none
    /// exists, whatever the layer, so on the Tile layer TilemapRaycaster destroys it again on its
    /// next run.
    /// </summary>
    public void SetEditingTool(EditingTool tool)
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
        currentEditingTool = tool;
        if (tool != EditingTool.CloneStampTool)
        {
            //if there's a placer instance disable it
            if (tempPlacer)
                Destroy(tempPlacer);
        }
        else if (tool == EditingTool.CloneStampTool)
        {
            if (!tempPlacer)
            {
                if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
                {//forest scene
                    (int, int) ij = EditingUI.getInstance.GetSelectedItemIJ;
                    if (ij.Item1 >= 0 && ij.Item2 >= 0)
                    {
                        var _toBePlaced = PipelineRequester.getInstance.GetSelectedObject(ij.Item1, ij.Item2);
                        if (_toBePlaced != null)
                        {
                            Destroy(tempPlacer);

                            toBePlaced = _toBePlaced;

                            tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                            tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                            if (!tempPlacerRend.sprite)
                                tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                            if (tempPlacer.GetComponent<Collider2D>())
                                tempPlacer.GetComponent<Collider2D>().enabled = false;
                        }
                    }
                    else
                    {
                        toBePlaced = PipelineRequester.getInstance.GetRandomObject;
                        tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                        tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                        if (!tempPlacerRend.sprite)
                            tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                        if (tempPlacer.GetComponent<Collider2D>())
                            tempPlacer.GetComponent<Collider2D>().enabled = false;
                    }
                }
                else
                {//dungeon scene
                    toBePlaced = new ObjPoolData.ObjectToPool { obj = dungeonPrefabs[UnityEngine.Random.Range(0, dungeonPrefabs.Length)], offset = new Vector2(0, 0) };
                    tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                    tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                    if (!tempPlacerRend.sprite)
                        tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                    if (tempPlacer.GetComponent<Collider2D>())
                        tempPlacer.GetComponent<Collider2D>().enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Forest scenes only: a selection that resolves to a pool object moves editing to Layer1, then
    /// the preview is rebuilt for that object; a null result leaves everything unchanged.
    /// </summary>
    public void SelectObject(int poolIndex, int objectIndex)
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
        if (currentEditingTool != EditingTool.CloneStampTool) return;
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
        {
            var _toBePlaced = PipelineRequester.getInstance.GetSelectedObject(poolIndex, objectIndex);
            if (_toBePlaced != null)
            {//not null is clicked on an object
                SetEditingLayer(LayerEditing.Layer1);
                // SetEditingLayer above may already have built a preview from the UI selection; it
                // is destroyed here and replaced by the chosen object.
                Destroy(tempPlacer);

                toBePlaced = _toBePlaced;

                tempPlacer = GameObject.Instantiate(toBePlaced.obj, placerParent);
                tempPlacerRend = tempPlacer.GetComponent<SpriteRenderer>();
                if (!tempPlacerRend.sprite)
                    tempPlacerRend.sprite = EditingUI.getInstance.GetSelectedSprite;
                if (tempPlacer.GetComponent<Collider2D>())
                    tempPlacer.GetComponent<Collider2D>().enabled = false;
            }
        }
    }
    /// <summary>
    /// The index is stored for any tool, but only the clone stamp switches to the Tile layer, which
    /// removes the preview.
    /// </summary>
    public void SelectTile(int tileIndex)
    {
        selectedTile = tileIndex;
        if (currentEditingTool != EditingTool.CloneStampTool) return;
        SetEditingLayer(LayerEditing.Tile);

    }
}
