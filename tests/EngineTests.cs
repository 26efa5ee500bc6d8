using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

public class EngineTests : EngineTest
{
    class Probe : MonoBehaviour
    {
        public readonly List<string> calls = new List<string>();
        void Awake() => calls.Add("Awake");
        void Start() => calls.Add("Start");
        void Update() => calls.Add("Update");
        void OnDestroy() => calls.Add("OnDestroy");
    }

    static TilePlacement World()
    {
        LogIn("eve");
        Load("World");
        Until(() => NetworkClient.localPlayer);
        return (TilePlacement)WorldBuilder.getInstance.currentBiome;
    }

    [Fact]
    public void WorldPropsAndPlayerAreClonesOnTheTileGrid()
    {
        TilePlacement world = World();
        foreach (ObjectPool pool in world.getObjectPools())
        {
            var prefabs = pool.getObjects.Select(o => o.obj).ToList();
            var props = pool.getObjectsOfName("").Select(r => r.gameObject).ToList();
            Assert.NotEmpty(props);
            foreach (GameObject prop in props)
            {
                Assert.DoesNotContain(prop, prefabs);
                Assert.Same(pool, prop.GetComponent<Prop>().pool);
                Assert.EndsWith("(Clone)", prop.name);
            }
            Assert.All(prefabs, p => Assert.Null(p.GetComponent<Prop>().pool));
            Assert.Empty(EngineLoop.Objects.Intersect(prefabs));
        }
        GameObject player = NetworkClient.localPlayer.gameObject;
        var p = player.GetComponent<Player>();
        Assert.Same(player.GetComponent<PlayerController>(), Scenes.Get(p, "controller"));
        Assert.Same(player.GetComponentInChildren<HealthBar>(), Scenes.Get(player.GetComponent<PlayerVitals>(), "healthBar"));

        float t = ConstantVars.TILE_SIZE;
        Assert.Equal(new Vector3Int(3, 7, 0), world.baseMap.WorldToCell(new Vector3(3 * t + 0.01f, 8 * t - 0.01f, 0)));
        Assert.Equal(new Vector3Int(-1, 0, 0), world.baseMap.WorldToCell(new Vector3(-0.01f, 0.01f, 0)));
        Assert.NotNull(world.baseMap.GetTile(new Vector3Int(3, 7, 0)));
        Assert.Null(world.baseMap.GetTile(new Vector3Int(-1, 0, 0)));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void DestroyTakesEffectAtFrameEnd()
    {
        ObjectPool pool = World().getObjectPools()[0];
        GameObject prop = pool.getObjectsOfName("")[0].gameObject;
        pool.DeleteObject(prop);
        Assert.True(prop);
        Assert.DoesNotContain(prop, pool.getObjectsOfName("").Select(r => r.gameObject));
        EngineLoop.Frame();
        Assert.False(prop);
        Assert.True(prop == null && prop.GetComponent<Prop>() == null && !ReferenceEquals(prop, null));

        GameObject player = NetworkClient.localPlayer.gameObject;
        var pet = (GameObject)Scenes.Get(player.GetComponent<Player>(), "petObj");
        Assert.True(pet);
        UnityEngine.Object.Destroy(player);
        EngineLoop.Frame();
        Assert.False(player);
        Until(() => !pet);
    }

    [Fact]
    public void SceneLoadKeepsOnlyDontDestroyOnLoad()
    {
        LogIn("eve");
        Load("Tavern");
        Until(() => NetworkClient.localPlayer);
        ArgumentReader reader = ArgumentReader.getInstance;
        GameManager manager = GameManager.getInstance;
        SceneManager.LoadScene("Tavern");
        Assert.True(manager);
        EngineLoop.Frame();
        Assert.False(manager);
        Assert.True(GameManager.getInstance);
        Assert.Equal("Tavern", SceneManager.GetActiveScene().name);
        EngineLoop.Frame();
        Assert.Same(reader, ArgumentReader.getInstance);
        Assert.Same(reader, Assert.Single(UnityEngine.Object.FindObjectsOfType<ArgumentReader>()));
        Assert.Single(EngineLoop.Objects, g => g.name == "ArgumentReader");
    }

    [Fact]
    public void ScriptsAwakeThenStartOnceBeforeUpdates()
    {
        var go = new GameObject("probe");
        go.SetActive(false);
        var probe = go.AddComponent<Probe>();
        Assert.Empty(probe.calls);
        go.SetActive(true);
        Assert.Equal(new[] { "Awake" }, probe.calls);
        EngineLoop.Frame();
        EngineLoop.Frame();
        Assert.Equal(new[] { "Awake", "Start", "Update", "Update" }, probe.calls);
        UnityEngine.Object.Destroy(go);
        Assert.Equal(4, probe.calls.Count);
        EngineLoop.Frame();
        Assert.Equal("OnDestroy", probe.calls.Last());
    }

    [Fact]
    public void DataAssetBuildsPrefabsWithPngSprites()
    {
        var data = (TilePlacementData)Resources.Load("Forest/DefaultTileData");
        Assert.Equal("DefaultTileData", data.name);
        Assert.Equal("Tree", data.treePool.name);
        GameObject tree = data.treePool.objectsToPool[0].obj;
        Assert.Equal(("Tree 1", "tree"), (tree.name, tree.tag));
        Assert.DoesNotContain(tree, EngineLoop.Objects);
        Texture2D tex = tree.GetComponent<SpriteRenderer>().sprite.texture;
        Assert.Equal((16, 16), (tex.width, tex.height));
        Assert.True(tree.GetComponent<BoxCollider2D>().isTrigger);
        Assert.NotNull(data.prefab.GetComponent<Tilemap>());

        Assert.False(tex.LoadImage(System.Text.Encoding.ASCII.GetBytes("GIF89a not a png at all, no")));
        Assert.Equal((16, 16), (tex.width, tex.height));
    }

    [Fact]
    public void CoroutineResumesWithTheWebAnswer()
    {
        StartWebServices();
        var api = new GameObject("api").AddComponent<AvatarAPIHandler>();
        List<AvatarAPIHandler.AvatarId> ids = null;
        bool done = false;
        api.StartCoroutine(api.GetAvatarIdsOf("engine", r => { ids = r; done = true; }));
        Assert.False(done);
        Until(() => done);
        Assert.NotNull(ids);

        string before = Environment.GetEnvironmentVariable("WEB_STANDIN_URL");
        Environment.SetEnvironmentVariable("WEB_STANDIN_URL", null);
        try
        {
            done = false;
            api.StartCoroutine(api.GetAvatarIdsOf("engine", r => { ids = r; done = true; }));
            Until(() => done);
            Assert.Null(ids);
            Assert.StartsWith("Error: ", EngineLoop.Logs.Last());
        }
        finally { Environment.SetEnvironmentVariable("WEB_STANDIN_URL", before); }
    }
}
