/*
 * Checks forest generation, client map loading, pathfinding, prop cell helpers, section building
 * and map edits in the World scene. World() logs in, loads the scene, waits for the local player
 * and returns the current biome as a TilePlacement. Get reads that biome's private fields by
 * reflection. Most tests compare SaveBiome output with tilemap tile names and with the grass, dirt
 * and water layer grids. The client test rebuilds the map in a second WorldBuilder from the
 * server's JSON and checks that both sides match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using Grid = PathFind.Grid;
using Pathfinding = PathFind.Pathfinding;
using Point = PathFind.Point;
using UnityEngine;
using Xunit;

public class WorldTests : EngineTest
{
    static T Get<T>(TilePlacement t, string field, string key = "0,0")
    {
        object v = typeof(TilePlacement).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(t);
        // Fields holding one value per map section are dictionaries keyed by section offset such
        // as "1,0"; the default key picks the starting section. Other fields are cast as they are.
        return v is System.Collections.IDictionary d ? (T)d[key] : (T)v;
    }

    /// <summary>
    /// Layer grids are stored in fields named like grassGrid and indexed [x][y].
    /// </summary>
    static List<List<int>> Layer(TilePlacement t, string name) => Get<List<List<int>>>(t, name + "Grid");

    /// <summary>The World scene as the host builds it: its server generates the forest, then spawns the player.</summary>
    static TilePlacement World()
    {
        LogIn("ann");
        Load("World");
        Until(() => NetworkClient.localPlayer);
        return (TilePlacement)WorldBuilder.getInstance.currentBiome;
    }

    /// <summary>
    /// Null when the cell has no tile.
    /// </summary>
    static string TileName(TilePlacement t, int x, int y) => t.baseMap.GetTile(new Vector3Int(x, y, 0))?.name;

    [Fact]
    public void ServerBuildsForestWithPathsTreesAndDrySpawn()
    {
        var t = World();
        Assert.Empty(EngineLoop.Exceptions);
        int[,] g = t.SaveBiome().tileGrid;
        List<List<int>> grass = Layer(t, "grass"), dirt = Layer(t, "dirt"), water = Layer(t, "water");
        // Indexed by tileGrid code 0 to 3; codes 0 and 1 both draw the grass tile.
        string[] tiles = { "grass", "grass", "dirt", "water collider" };
        for (int i = 0; i < 50; i++)
            for (int j = 0; j < 50; j++)
            {
                Assert.Equal(tiles[g[i, j]], TileName(t, i, j));
                // Path cells (code 2) have dirt set and grass cleared in the layer grids.
                if (g[i, j] == 2) Assert.Equal((0, 1), (grass[i][j], dirt[i][j]));
            }
        // path one runs bottom to top, path two from the left columns to the right edge
        Assert.All(Enumerable.Range(0, 50), j => Assert.Contains(Enumerable.Range(0, 50), i => g[i, j] == 2));
        // For each x from 5 to 49, some row holds a path cell.
        Assert.All(Enumerable.Range(5, 45), i => Assert.Contains(Enumerable.Range(0, 50), j => g[i, j] == 2));
        Assert.Contains(g.Cast<int>(), c => c == 3);

        // a tree's row is maxY minus its order; its jitter (0..0.2) leaves two candidate columns
        bool Grass(int x, int y) => x >= 0 && x < 50 && g[x, y] < 2 && grass[x][y] == 1 && dirt[x][y] == 0 && water[x][y] == 0;
        var trees = t.SaveBiome().props.Where(p => p.type.StartsWith("Tree")).ToList();
        Assert.True(trees.Count > 50);
        Assert.All(trees, p =>
        {
            // The 0.01 lifts values that fall just short of a whole number, such as 2.9999, to
            // that column before flooring.
            int y = t.maxY - p.layerVal, x = Mathf.FloorToInt(p.loc.Item1 / ConstantVars.TILE_SIZE + 0.01f);
            Assert.True(Grass(x, y) || Grass(x - 1, y), $"tree at {p.loc}");
        });
        var types = t.SaveBiome().props.Select(p => p.type.Split(' ')[0]).ToHashSet();
        // Only the first word of each type counts, so variants such as Bush 1 count as Bush; all
        // three kinds must appear.
        Assert.Subset(types, new HashSet<string> { "Tree", "Bush", "Grass" });
        // props are clones that carry their pool; the pool's prefabs stay out of the scene
        foreach (ObjectPool pool in t.getObjectPools())
        {
            var prefabs = pool.getObjects.Select(o => o.obj).ToList();
            // Every object returned for an empty name points back to this pool through its Prop
            // component.
            Assert.All(pool.getObjectsOfName(""), r => Assert.Same(pool, r.GetComponent<Prop>().pool));
            Assert.Empty(EngineLoop.Objects.Intersect(prefabs));
        }

        Vector3 pos = NetworkClient.localPlayer.transform.position;
        // Rounds the player's world position to the nearest tile cell, for example 3.4 tiles to
        // cell 3.
        int sx = Mathf.RoundToInt(pos.x / ConstantVars.TILE_SIZE), sy = Mathf.RoundToInt(pos.y / ConstantVars.TILE_SIZE);
        Assert.Equal(0, water[sx][sy]);
        Assert.NotEqual(3, g[sx, sy]);
        // cProps holds cells taken by props, and the spawn cell must not be one of them.
        Assert.False(Utils.ObjectExistsIn(Get<List<Vector3Int>>(t, "cProps"), sx, sy));
    }

    /// <summary>
    /// Builds a short base64 data URI labelled image/png, with w and h each written into a single
    /// byte, so both must stay below 256.
    /// </summary>
    static string Png(int w, int h)
    {
        byte[] b = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, (byte)w, 0, 0, 0, (byte)h, 8, 6, 0, 0, 0 };
        return "data:image/png;base64," + Convert.ToBase64String(b);
    }

    [Fact]
    public void ClientLoadsTheServersMapWithCustomSprites()
    {
        // The web services must run so the client can fetch the saved sprite.
        StartWebServices();
        var server = World();
        string id = null;
        // The saved width and height match the bytes, so the texture size can be checked once the
        // sprite loads.
        AIDB.getInstance.SaveSprite("ann", Png(24, 20), 1, 24, 20, s => id = s.id);
        Until(() => id != null);
        server.SetProp("Custom(Clone)", 1.5f, 2.5f, 7, false, id);
        server.SetProp("GrassRock 1(Clone)", 2.5f, 3.5f, 9, true, "");
        BiomeData sent = server.SaveBiome();
        Assert.Contains(sent.props, p => p.type == "DirtRock 1");

        // A separate WorldBuilder rebuilds the map from the server's JSON, the way a joining
        // client receives it.
        var builder = new GameObject("ClientWorld").AddComponent<WorldBuilder>();
        builder.LoadBiomeData(server.GetMapJSON());
        var client = (TilePlacement)builder.currentBiome;
        BiomeData got = client.SaveBiome();
        Assert.Equal(sent.tileGrid, got.tileGrid);
        Assert.Equal(sent.colliderGrid, got.colliderGrid);
        Assert.Equal(sent.props.Select(p => (p.type, p.loc, p.layerVal, p.addCollider, p.customSpriteId)),
            got.props.Select(p => (p.type, p.loc, p.layerVal, p.addCollider, p.customSpriteId)));
        for (int i = 0; i < 50; i++)
            for (int j = 0; j < 50; j++)
                Assert.Equal(TileName(server, i, j), TileName(client, i, j));

        var custom = EngineLoop.Objects.Single(o => o.name == "Custom(Clone)").GetComponent<SpriteRenderer>();
        Assert.Equal(new Vector3(1.5f, 2.5f, 0), custom.transform.position);
        Assert.Equal(7, custom.sortingOrder);
        // The custom sprite is fetched asynchronously, so frames run until it is set.
        Until(() => custom.sprite);
        Assert.Equal((24, 20), (custom.sprite.texture.width, custom.sprite.texture.height));

        string first = client.GetMapJSON();
        builder.LoadBiomeData(first);
        Assert.Equal(first, client.GetMapJSON());
        // A frame lets any replaced objects be destroyed, so a second Custom object left over from
        // the reload would show up here.
        EngineLoop.Frame();
        Assert.Single(EngineLoop.Objects, o => o.name == "Custom(Clone)");
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void PathFindingTakesAShortestDryWayOrNone()
    {
        var w = new float[5, 5];
        for (int i = 0; i < 5; i++)
            for (int j = 0; j < 5; j++)
                w[i, j] = i == 2 && j < 4 ? 0 : 1;
        var path = Pathfinding.FindPath(new Grid(5, 5, w), new Point(0, 0), new Point(4, 0));
        // The way goes up 4, across 4 and down 4, which is 12 steps and 13 points counting the
        // start.
        Assert.Equal(13, path.Count);
        Assert.Equal((0, 0, 4, 0), (path[0].x, path[0].y, path[^1].x, path[^1].y));
        Assert.All(path, p => Assert.Equal(1, w[p.x, p.y]));
        // Every step moves exactly one cell along one axis.
        Assert.All(path.Skip(1).Zip(path), s => Assert.Equal(1, Math.Abs(s.First.x - s.Second.x) + Math.Abs(s.First.y - s.Second.y)));
        // Closing (2,4) splits the grid in two, so there is no route to (4,0).
        w[2, 4] = 0;
        Assert.Empty(Pathfinding.FindPath(new Grid(5, 5, w), new Point(0, 0), new Point(4, 0)));
        // A target inside the wall also gives an empty path.
        Assert.Empty(Pathfinding.FindPath(new Grid(5, 5, w), new Point(0, 0), new Point(2, 1)));
    }

    [Fact]
    public void PropCellsAndSortOrderFollowTileRows()
    {
        // x is 3 tiles plus 0.1 and y is -0.05, so the prop lies in cell (3, -1). A small negative
        // y falls in row -1, not row 0.
        var props = new List<PropData> { new PropData { loc = (3 * ConstantVars.TILE_SIZE + 0.1f, -0.05f, 0f) } };
        Assert.True(Utils.ObjectExistsIn(props, 3, -1));
        Assert.False(Utils.ObjectExistsIn(props, 3, 0));
        Assert.False(Utils.ObjectExistsIn(props, 4, -1));
        var cells = new List<Vector3Int> { new Vector3Int(2, 5, 0) };
        Assert.True(Utils.ObjectExistsIn(cells, 2, 5));
        Assert.False(Utils.ObjectExistsIn(cells, 5, 2));
        // as a standing prop in row 10 (maxY - 10); lower rows draw in front, below 0 too
        Assert.Equal(4990, Utils.GetObjectOrderDynamically(5000, 10 * ConstantVars.TILE_SIZE + 0.05f));
        // An offset of 0.15 still counts as row 9, giving 5000 - 9 = 4991.
        Assert.Equal(4991, Utils.GetObjectOrderDynamically(5000, 9 * ConstantVars.TILE_SIZE + 0.15f));
        // -0.05 lies in row -1, giving 5000 - (-1) = 5001.
        Assert.Equal(5001, Utils.GetObjectOrderDynamically(5000, -0.05f));
    }

    [Fact]
    public void MoveMapBuildsTheNeighbourNearEachEdge()
    {
        var t = World();
        var built = Get<List<string>>(t, "generatedMaps");
        // A move in the middle of section 0,0 builds no new section.
        t.MoveMap(4, 4);
        Assert.Equal(new[] { "0,0" }, built);
        // Each position lies near one edge of the first section, so the move builds the neighbour
        // on that side, keyed by its section offset.
        foreach (var (x, y, id) in new[] { (7, 4, "1,0"), (4, 7, "0,1"), (0, 4, "-1,0"), (4, 0, "0,-1") })
        {
            t.MoveMap(x, y);
            Assert.Equal(id, built.Last());
        }
        Assert.Equal(5, built.Count);
        // Neighbour cells sit 50 tiles out from the first section, for example cell 75 lies in
        // section 1,0. The diagonal section was never built, so its cell stays empty.
        Assert.All(new[] { (75, 25), (25, 75), (-25, 25), (25, -25) }, c => Assert.NotNull(TileName(t, c.Item1, c.Item2)));
        Assert.Null(TileName(t, 75, 75));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MoveMapBuildsTheSectionsAtAFarPosition()
    {
        var t = World();
        var built = Get<List<string>>(t, "generatedMaps");
        t.MoveMap(4, -196); // world units: section 0,-25 spans y -200 to -192
        Assert.Equal(new[] { "0,0", "0,-25" }, built);
        t.MoveMap(4, -22); // 2 above the bottom of section 0,-3
        // Arriving near a bottom edge builds that section and also the one below it.
        Assert.Equal(new[] { "0,-3", "0,-4" }, built.Skip(2));
    }

    [Fact]
    public void SectionsGrowBushesByTreesAndKeepPathsDry()
    {
        // A fixed seed makes the generated sections the same on every run.
        UnityEngine.Random.InitState(19);
        var t = World();
        int[,] g = t.SaveBiome().tileGrid;
        var water = Layer(t, "water");
        // c / 50 and c % 50 walk all 2500 cells; no path cell may carry water.
        Assert.All(Enumerable.Range(0, 2500), c => Assert.False(g[c / 50, c % 50] == 2 && water[c / 50][c % 50] == 1));
        // no lakes and no props around trees: only bushes grown next to trees remain
        ForestData d = t.getForest.data;
        // Changes to the shared ForestData apply to sections built after them.
        d.lakesProbability = d.propsAroundTrees_Probability = 0;
        t.MoveMap(7, 4);
        Assert.Contains(Get<List<PropData>>(t, "props", "1,0"), p => p.type.StartsWith("Bush"));
        d.generalProp_Probability = 0;
        t.MoveMap(4, 7);
        // With general props also turned off, the new section grows no trees.
        Assert.DoesNotContain(Get<List<PropData>>(t, "props", "0,1"), p => p.type.StartsWith("Tree"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void EditsKeepTheSavedMapInStep()
    {
        var t = World();
        // Each entry gives the tile set at (3,4), the tileGrid code it saves as (tile + 1), and
        // the expected grass, dirt and water flags. Tile -1 clears the cell.
        foreach (var (tile, code, layers) in new[] { (2, 3, (0, 0, 1)), (1, 2, (0, 1, 0)), (0, 1, (1, 0, 0)), (-1, -1, (0, 0, 0)) })
        {
            // Only the water tile, 2, gets a collider.
            t.SetTile(tile, 3, 4, tile == 2);
            BiomeData d = t.SaveBiome();
            Assert.Equal((code, tile == 2), (d.tileGrid[3, 4], d.colliderGrid[3, 4]));
            Assert.Equal(layers, (Layer(t, "grass")[3][4], Layer(t, "dirt")[3][4], Layer(t, "water")[3][4]));
        }
        var builder = new GameObject("ClientWorld").AddComponent<WorldBuilder>();
        builder.LoadBiomeData(t.GetMapJSON());
        // The cleared cell stays empty on a client built from the saved JSON, while its neighbour
        // keeps a tile.
        Assert.Null(TileName((TilePlacement)builder.currentBiome, 3, 4));
        Assert.NotNull(TileName((TilePlacement)builder.currentBiome, 3, 5));

        var props = Get<List<PropData>>(t, "props");
        PropData tree = props.First(p => p.type.StartsWith("Tree"));
        GameObject obj = Get<List<GameObject>>(t, "objects").First(o => o.transform.position.x == tree.loc.Item1 && o.transform.position.y == tree.loc.Item2);
        int count = props.Count;
        t.RemoveProp("Bush 1", tree.loc.Item1, tree.loc.Item2);
        // A type that doesn't match the tree at that spot removes nothing.
        Assert.Equal(count, props.Count);
        // The matching name carries the (Clone) suffix. The tree's GameObject is only gone after
        // the next frame.
        t.RemoveProp(tree.type + "(Clone)", tree.loc.Item1, tree.loc.Item2);
        EngineLoop.Frame();
        Assert.Equal(count - 1, props.Count);
        Assert.DoesNotContain(tree, props);
        // Unity's overloaded == reports a destroyed object as null.
        Assert.True(obj == null);

        t.SetProp("Custom(Clone)", 1.5f, 2.5f, 9, true, "s1");
        PropData added = t.SaveBiome().props.Last();
        // The stored type drops the (Clone) suffix, and loc gets z = 0.
        Assert.Equal(("Custom", (1.5f, 2.5f, 0f), 9, true, "s1"), (added.type, added.loc, added.layerVal, added.addCollider, added.customSpriteId));
        // Removing by the stored name, without (Clone), also works and brings the count back.
        t.RemoveProp("Custom", 1.5f, 2.5f);
        Assert.Equal(count - 1, props.Count);
    }
}
