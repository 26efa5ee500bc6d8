/*
 * Drives the in-world editor through simulated mouse, key and UI input, then checks the biome's
 * tilemap, its saved BiomeData and the prop preview under Placers. Each test first calls Join and
 * then turns edit mode on with EditMode; the editing helpers only make sense after both. The
 * static helpers read shared singletons (the current biome, the mouse editor, the engine's object
 * list), so every read reflects the state that earlier steps in the same test left. Mouse takes
 * world coordinates and runs a frame so the editor sees the move, plus a second frame for a click.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class EditingTests : EngineTest
{
    /// <summary>
    /// The cast throws if the current biome is not a TilePlacement, so these helpers assume the
    /// World scene that Join loads.
    /// </summary>
    static TilePlacement Biome => (TilePlacement)WorldBuilder.getInstance.currentBiome;
    static MouseEditor Editor => MouseEditor.getInstance;
    static Vector3Int Cell(int x, int y) => new Vector3Int(x, y, 0);
    /// <summary>
    /// Where(e =&gt; e) uses Unity's object truth test, so objects without an EditItemObject are
    /// dropped and the list keeps EngineLoop.Objects order.
    /// </summary>
    static List<EditItemObject> Items => EngineLoop.Objects.Select(g => g.GetComponent<EditItemObject>()).Where(e => e).ToList();
    /// <summary>
    /// The panel tests compare these arrays exactly, so both the order and the exclusion of the
    /// custom category matter.
    /// </summary>
    static string[] Shown => Items.Where(i => i.gameObject.activeInHierarchy && i.category != "custom").Select(i => i._name).ToArray();
    /// <summary>
    /// First throws when no item has that name yet, which is why the custom-sprite test waits for
    /// its entry before selecting it.
    /// </summary>
    static void Select(string item) => Items.First(i => i._name == item).GetComponent<Button>().onClick.Invoke();
    static void Click(string button) => Find<Button>(button).onClick.Invoke();
    /// <summary>
    /// Gives null when Placers has no children; otherwise it gives the last child, which holds the
    /// stamp tool's preview prop.
    /// </summary>
    static GameObject Placer => EngineLoop.Find("Placers").transform.Cast<Transform>().Select(t => t.gameObject).LastOrDefault();
    /// <summary>
    /// Calls SaveBiome again on each read, so every use reflects the map as it is at that moment.
    /// </summary>
    static PropData[] Outside => Biome.SaveBiome().props.Where(p => p.loc.Item1 < -0.5f).ToArray(); // left of column 0, where no prop is generated

    /// <summary>
    /// Order matters: web services start before sign-in, and sign-in comes before the scene load;
    /// Until fails the test if no local player appears within its default 600 frames.
    /// </summary>
    static void Join()
    {
        StartWebServices();
        LogIn("alice");
        Load("World");
        Until(() => NetworkClient.localPlayer);
    }

    static void EditMode(bool on)
    {
        // Setting isOn fires the toggle's listeners, and the extra frame lets per-frame editor
        // code react before anything is asserted.
        Find<Toggle>("EditMode").isOn = on;
        EngineLoop.Frame();
    }

    static void Mouse(float x, float y, bool click = false)
    {
        EngineLoop.SetMouse(x, y);
        EngineLoop.Frame();
        // A hover-only call stops after one frame; a click presses the mouse and runs a second
        // frame, so the stamp or eraser acts on the position just set.
        if (!click) return;
        EngineLoop.PressMouse();
        EngineLoop.Frame();
    }

    [Fact]
    public void StampAndEraserPaintTilesUnderTheMouseIntoTheSavedMap()
    {
        Join();
        var player = NetworkClient.localPlayer;
        EditMode(true);
        // Entering edit mode disables player control and tints the player sprite to 0.4 on each
        // colour channel.
        Assert.False(player.GetComponent<PlayerController>().isEnabled);
        Assert.Equal(new Color(.4f, .4f, .4f, 1f), player.GetComponent<SpriteRenderer>().color);
        Tilemap map = Biome.baseMap;
        TileBase real = map.GetTile(Cell(3, 3));
        // Hover puts the hilight tile over the cell under the pointer: (0.5, 0.5) lands on cell
        // (3,3) and (0.7, 0.5) on cell (4,3).
        Mouse(0.5f, 0.5f);
        Assert.Equal("hilight", map.GetTile(Cell(3, 3)).name);
        Mouse(0.7f, 0.5f);
        Assert.Equal("hilight", map.GetTile(Cell(4, 3)).name);
        // Assert.Same shows that moving away puts back the exact original TileBase instance, not
        // just a tile of the same kind.
        Assert.Same(real, map.GetTile(Cell(3, 3)));

        Select("water");
        // With AddCollider on, the stamp writes the collider variant, and the save records both
        // the tile code and the collider flag for that cell.
        Find<Toggle>("AddCollider").isOn = true;
        Mouse(0.5f, 0.5f, true);
        Assert.Equal("water collider", map.GetTile(Cell(3, 3)).name);
        Select("dirt");
        Find<Toggle>("AddCollider").isOn = false;
        Mouse(0.7f, 0.5f, true);
        Assert.Equal("dirt", map.GetTile(Cell(4, 3)).name);
        BiomeData saved = Biome.SaveBiome();
        // In the saved grid, water is code 3 and dirt is code 2; HostTests counts these same
        // codes.
        Assert.Equal((3, true, 2, false), (saved.tileGrid[3, 3], saved.colliderGrid[3, 3], saved.tileGrid[4, 3], saved.colliderGrid[4, 3]));

        Click("EraserTool");
        Mouse(0.5f, 0.5f, true);
        // The extra hover frame shows the cell stays empty after the hover logic runs on it again,
        // and an erased cell saves as -1.
        Mouse(0.5f, 0.5f);
        Assert.Null(map.GetTile(Cell(3, 3)));
        Assert.Equal(-1, Biome.SaveBiome().tileGrid[3, 3]);

        EditMode(false);
        Assert.True(player.GetComponent<PlayerController>().isEnabled);
        Assert.Equal(Color.white, player.GetComponent<SpriteRenderer>().color);
        // A test passes only if engine code logged no exceptions during the run.
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void StampPlacesPropsAndCustomSpritesAndEraserRemovesThem()
    {
        Join();
        string id = null;
        // Saves a custom sprite made from the first rock input image and waits for the callback to
        // deliver its id, which the custom panel lists later.
        AIDB.getInstance.SaveSprite("alice", PipelineRequester.getInstance.pipelineInfoData.getAllInputImages("rock").inputImages[0], 1, 16, 16, s => id = s.id);
        Until(() => id != null);
        EditMode(true);
        Click("Tree");
        GameObject random = Placer;
        Assert.NotNull(random);
        // Pressing N rerolls the random preview: the old placer is destroyed (false by Unity's
        // check) and a new one takes its place.
        EngineLoop.PressKey(KeyCode.N);
        EngineLoop.Frame();
        Assert.False(random);
        Assert.NotNull(Placer);

        Select("Tree 2");
        // Hover alone moves the preview of the chosen prop to the pointer; the click then leaves
        // one placed clone there and one saved prop of that type.
        Mouse(-1f, -1f);
        Assert.Equal(("Tree 2(Clone)", -1f, -1f), (Placer.name, Placer.transform.position.x, Placer.transform.position.y));
        Mouse(-1f, -1f, true);
        GameObject tree = EngineLoop.Objects.Single(g => g.name == "Tree 2(Clone)" && g.transform.position == new Vector3(-1f, -1f, 0));
        Assert.Equal("Tree 2", Outside.Single().type);

        Click("custom");
        Until(() => Items.Any(i => i._name == id && i.gameObject.activeInHierarchy));
        Select(id);
        Mouse(-2f, -1f, true);
        // Requiring a null parent tells the placed custom prop apart from the preview under
        // Placers; its sprite loads later, and the save keeps the sprite id and the x position.
        GameObject custom = EngineLoop.Objects.Single(g => g.name == "Custom(Clone)" && g.transform.parent == null);
        Until(() => custom.GetComponent<SpriteRenderer>().sprite);
        Assert.Contains(Outside, p => p.type == "Custom" && p.customSpriteId == id && p.loc.Item1 == -2f);

        Click("EraserTool");
        EngineLoop.Frame();
        // Choosing the eraser removes the preview; erasing at (-1,-1) destroys the tree and leaves
        // only the custom prop in the save.
        Assert.Null(Placer);
        Mouse(-1f, -1f, true);
        EngineLoop.Frame();
        Assert.False(tree);
        Assert.Equal("Custom", Outside.Single().type);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void PanelListsTilesPoolObjectsAndFiltersByCategoryAndSearch()
    {
        Join();
        EditMode(true);
        // The panel opens on the tile list, with exactly these three tiles in this order, while 16
        // non-custom props exist whether or not they are shown.
        Assert.Equal(new[] { "grass", "dirt", "water" }, Shown);
        Assert.Equal(16, Items.Count(i => i.isProp && i.category != "custom"));
        Click("Bush");
        Assert.Equal(new[] { "Bush 1", "Bush 2" }, Shown);
        // Opening a prop category switches the editor to Layer1 and sets the layer dropdown to
        // index 1.
        Assert.Equal((LayerEditing.Layer1, 1), (Editor.currentLayer, Find<TMP_Dropdown>("LayerDropdown").value));
        var search = Find<TMP_InputField>("Search");
        // Search ignores case and is not limited to the open Bush category; clearing it lists all
        // 16 props rather than the tiles.
        search.text = "TREE";
        Assert.Equal(new[] { "Tree 1", "Tree 2", "Dead Tree 1" }, Shown);
        search.text = "";
        Assert.Equal(16, Shown.Length);

        Image Look(string item) => Items.First(i => i._name == item).GetComponent<Image>();
        Select("Bush 1");
        Select("Bush 2");
        // The newly selected prop turns green and the one before it turns white; selecting a tile
        // after that turns the tile green but leaves the prop green, and switches the layer to
        // Tile.
        Assert.Equal((Color.white, Color.green), (Look("Bush 1").color, Look("Bush 2").color));
        Assert.Equal("Bush 2(Clone)", Placer.name);
        Select("grass");
        Assert.Equal((Color.green, Color.green), (Look("grass").color, Look("Bush 2").color));
        Assert.Equal(LayerEditing.Tile, Editor.currentLayer);

        Click("EraserTool");
        Click("HandTool");
        // Tool buttons follow the same rule: the active tool is green and the tool before it is
        // white.
        Assert.Equal((Color.white, Color.green), (Find<Button>("EraserTool").image.color, Find<Button>("HandTool").image.color));
        Assert.Equal(EditingTool.Hand, Editor.currentEditingTool);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void DungeonScenesPaintTheTestTileOnTheDungeonMap()
    {
        Join();
        // Marking the scene as a dungeon and giving the generator a tilemap and a test tile, set
        // by field name, sends painting to that map.
        Scenes.Set(SceneBiomeInfo.getInstance, "sceneBiome", SceneBiome.Dungeon);
        var grid = new GameObject("DungeonGrid", typeof(Grid));
        var map = new GameObject("DungeonMap", typeof(Tilemap));
        map.transform.SetParent(grid.transform);
        var dungeon = new GameObject("Dungeon").AddComponent<DungeonProcGen.DungeonMapGenerator>();
        Scenes.Set(dungeon, "tilemap", map.GetComponent<Tilemap>());
        Scenes.Set(dungeon, "testTile", new Tile { name = "test" });
        // Records a forest cell and its saved code so the test can show that painting in a dungeon
        // leaves the forest map alone.
        TileBase forest = Biome.baseMap.GetTile(Cell(15, 9));
        int code = Biome.SaveBiome().tileGrid[15, 9];
        EditMode(true);
        Assert.DoesNotContain(Items, i => i.isProp && i.category != "custom");
        Select("water");
        // At (2.5, 1.5) the dungeon map's cell is (2,1); the click writes the test tile there even
        // though water is selected.
        Mouse(2.5f, 1.5f);
        Assert.Equal("hilight", map.GetComponent<Tilemap>().GetTile(Cell(2, 1)).name);
        Mouse(2.5f, 1.5f, true);
        Assert.Equal("test", map.GetComponent<Tilemap>().GetTile(Cell(2, 1)).name);
        Assert.Same(forest, Biome.baseMap.GetTile(Cell(15, 9)));
        Assert.Equal(code, Biome.SaveBiome().tileGrid[15, 9]);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void LeavingTileRestoresTheCellAndCategoriesReturnToTheRememberedLayer()
    {
        Join();
        EditMode(true);
        Tilemap map = Biome.baseMap;
        TileBase real = map.GetTile(Cell(3, 3)), origin = map.GetTile(Cell(0, 0));
        // The origin cell must hold a tile, or the later Same check at (0,0) would pass trivially
        // on null.
        Assert.NotNull(origin);
        Mouse(0.5f, 0.5f);
        Assert.Same(origin, map.GetTile(Cell(0, 0)));
        var dropdown = Find<TMP_Dropdown>("LayerDropdown");
        // Switching to a prop category takes the hilight off (3,3); the dropdown then remembers
        // the last prop layer, so choosing 3, going to Tile (index 0) and back to Rock returns
        // index 3 and Layer3.
        Click("Rock");
        Assert.Same(real, map.GetTile(Cell(3, 3)));
        Assert.Equal(1, dropdown.value);
        dropdown.value = 3;
        Assert.Equal(LayerEditing.Layer3, Editor.currentLayer);
        Click("Tile");
        Assert.Equal((0, LayerEditing.Tile), (dropdown.value, Editor.currentLayer));
        Click("Rock");
        Assert.Equal((3, LayerEditing.Layer3), (dropdown.value, Editor.currentLayer));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void LeavingEditModeTakesTheHilightOffAndReturningBuildsThePreviewAgain()
    {
        Join();
        EditMode(true);
        Tilemap map = Biome.baseMap;
        TileBase real = map.GetTile(Cell(3, 3));
        Mouse(0.5f, 0.5f);
        // Leaving edit mode restores the real tile under the hilight and removes the preview;
        // coming back rebuilds the preview for the Tree category chosen before.
        EditMode(false);
        Assert.Same(real, map.GetTile(Cell(3, 3)));
        EditMode(true);
        Click("Tree");
        EditMode(false);
        Assert.Null(Placer);
        EditMode(true);
        Assert.NotNull(Placer);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void WithNothingSelectedTheStampPlacesTheRandomPropItShows()
    {
        Join();
        EditMode(true);
        Click("Tree");
        // With nothing selected the preview is a random tree, and stripping the "(Clone)" suffix
        // gives the prop type the click must save.
        string shown = Placer.name.Replace("(Clone)", "");
        Mouse(-1f, -1f, true);
        Assert.Equal(shown, Outside.Single().type);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void OtherToolsClicksOverUIAndHeadlessChangeNothing()
    {
        Join();
        EditMode(true);
        Tilemap map = Biome.baseMap;
        TileBase real = map.GetTile(Cell(3, 3));
        Select("water");
        Click("HandTool");
        // With the hand tool a click leaves only the hover hilight, and opening a prop category
        // shows no preview and places nothing.
        Mouse(0.5f, 0.5f, true);
        Assert.Equal("hilight", map.GetTile(Cell(3, 3)).name);
        Click("Tree");
        Mouse(-1f, -1f, true);
        Assert.Null(Placer);
        Assert.Empty(Outside);

        Click("CloneStampTool");
        Click("Tile");
        // With the clone stamp, a pointer over UI blocks both tile and prop clicks, although the
        // prop preview is still built.
        EngineLoop.SetPointerOverUI(true);
        Mouse(0.5f, 0.5f, true);
        Assert.Same(real, map.GetTile(Cell(3, 3)));
        Click("Tree");
        Mouse(-1f, -1f, true);
        Assert.NotNull(Placer);
        Assert.Empty(Outside);

        EngineLoop.SetPointerOverUI(false);
        // With NoGraphics set no preview exists, and clicks change neither the props nor the tile.
        EngineLoop.NoGraphics = true;
        Mouse(-1f, -1f, true);
        Assert.Null(Placer);
        Assert.Empty(Outside);
        Click("Tile");
        Mouse(0.5f, 0.5f, true);
        Assert.Same(real, map.GetTile(Cell(3, 3)));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
