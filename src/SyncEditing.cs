/*
 * Replicates world edits across the network. Each public method sends a command to the server,
 * which broadcasts a client RPC so connected clients run the matching handler; a server with no
 * active client runs the handler itself. Handlers change the mouse editor's tilemap and, in the
 * forest scene, record tiles and props in the current biome's tile placement. Sprite data for
 * spawned props and retextured objects comes back through a database callback, so those textures
 * appear some time after the call returns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Mirror;
using Newtonsoft.Json;
using System;

public class SyncEditing : NetworkBehaviour
{
    [SerializeField] Player player;

    #region Mirror Command Methods
    /// <summary>
    /// Commands go to the server, so the tile id and grid cell must mean the same thing on every
    /// peer that later receives the RPC.
    /// </summary>
    public void SpawnTile(int tile, int x, int y, bool addCollider)
    {
            CmdSpawnTile(tile, x, y, addCollider);
    }

    public void DeleteTile(int x, int y)
    {
            CmdDeleteTile(x, y);
    }

    public void SpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
            CmdSpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
    }

    public void DeleteProp(string name, float x, float y)
    {
            CmdDeleteProp(name, x, y);
    }

    public void EditAITexture(string data, string objName, string spriteId)
    {
            CmdEditAITexture(data, objName, spriteId);
    }
    #endregion

    [Command]
    void CmdSpawnTile(int tile, int x, int y, bool addCollider)
    {
        RpcSpawnTile(tile, x, y, addCollider);
        // On a host the server is also a client, so the RPC above already ran the handler locally.
        // Only a dedicated server with no active client runs it here, which keeps the edit from
        // being applied twice.
        if (!NetworkClient.active)
        {
            //Server only codes
            HandleSpawnTile(tile, x, y, addCollider);
        }
    }

    [Command]
    void CmdDeleteTile(int x, int y)
    {
        RpcDeleteTile(x, y);
        if (!NetworkClient.active)
        {
            //Server only codes
            HandleDeleteTile(x, y);
        }
    }

    [Command]
    void CmdSpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
        RpcSpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
        if (!NetworkClient.active)
        {
            //Server only
            HandleSpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
        }
    }

    [Command]
    void CmdDeleteProp(string name, float x, float y)
    {
        RpcDeleteProp(name, x, y);
        if (!NetworkClient.active)
        {
            //Server only
            HandleDeleteProp(name, x, y);
        }
    }

    [Command]
    void CmdEditAITexture(string data, string objName, string spriteId)
    {
        RpcEditAITexture(data, objName, spriteId);
        if (!NetworkClient.active)
        {
            //Server Only
            HandleEditAITexture(data, objName, spriteId);
        }
    }

    #region Mirror RPC Methods

    [ClientRpc]
    void RpcSpawnTile(int tile, int x, int y, bool addCollider)
    {
        HandleSpawnTile(tile, x, y, addCollider);
    }

    [ClientRpc]
    void RpcDeleteTile(int x, int y)
    {
        HandleDeleteTile(x, y);
    }

    [ClientRpc]
    void RpcSpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
        HandleSpawnProp(poolIndex, objectIndex, x, y, spriteId, addCollider);
    }

    [ClientRpc]
    void RpcDeleteProp(string name, float x, float y)
    {
        HandleDeleteProp(name, x, y);
    }

    [ClientRpc]
    void RpcEditAITexture(string data, string objName, string spriteId)
    {
        HandleEditAITexture(data, objName, spriteId);
    }
    #endregion

    #region Handler Methods
    void HandleSpawnTile(int tileId, int x, int y, bool addCollider)
    {
        TilePlacement tilePlacement = (TilePlacement)WorldBuilder.getInstance.currentBiome;

        // Forest scenes pick a collider tile or a plain tile by id from the tile placement. Any
        // other scene ignores tileId and uses the dungeon generator's test tile.
        var t = SceneBiomeInfo.getInstance.get == SceneBiome.Forest ? addCollider ? tilePlacement.getTileCollider(tileId) : tilePlacement.getTile(tileId) : DungeonProcGen.DungeonMapGenerator.getInstance.getTestTile;
        MouseEditor.getInstance.tilemap.SetTile(new Vector3Int(x, y, 0), t);
        MouseEditor.getInstance.SetPrevTile(t);

        // Only forest scenes keep the tile in the tile placement record.
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
        {
            tilePlacement.SetTile(tileId, x, y, addCollider);
        }
    }

    void HandleDeleteTile(int x, int y)
    {
        MouseEditor.getInstance.tilemap.SetTile(new Vector3Int(x, y, 0), null);
        MouseEditor.getInstance.SetPrevTile(null);
        // In the forest the deletion is recorded by storing -1 as the tile id, with no collider.
        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
        {
            ((TilePlacement)WorldBuilder.getInstance.currentBiome).SetTile(-1, x, y, false);
        }
    }

    void HandleSpawnProp(int poolIndex, int objectIndex, float x, float y, string spriteId, bool addCollider)
    {
        // Looks up the prefab by pool and object index, and Instantiate always makes a fresh copy
        // of it.
        ObjPoolData.ObjectToPool obj = PipelineRequester.getInstance.GetSelectedObject(poolIndex, objectIndex);

        GameObject spawnObj = Instantiate(obj.obj);
        spawnObj.transform.position = new Vector3(x, y, 0.0f);
        spawnObj.layer = LayerMask.NameToLayer("Layer 1");

        // GetComponentsInChildren includes the root itself, so this loop puts the root and every
        // descendant on the same layer.
        Transform[] allChildren = spawnObj.GetComponentsInChildren<Transform>();

        for (int i = 0; i < allChildren.Length; ++i)
        {
            allChildren[i].gameObject.layer = LayerMask.NameToLayer("Layer 1");
        }

        Collider2D col = spawnObj.GetComponent<Collider2D>();

        // Trigger colliders are left as they are; only solid colliders follow addCollider.
        if (col && !col.isTrigger)
            col.enabled = addCollider;

        SpriteRenderer rend = spawnObj.GetComponent<SpriteRenderer>();
        // A sprite is fetched only when the renderer has none yet and a sprite id was sent. It is
        // assigned later, inside the callback.
        if (rend && !rend.sprite && !String.IsNullOrEmpty(spriteId))
        {
            AIDB.getInstance.GetSpriteData(spriteId, ((data) =>
            {
                string dataStr = data.data;
                // Drops a fixed number of leading characters before Base64 decoding. LoadImage
                // then resizes the texture to the decoded image, so the width and height given
                // here are only starting values.
                dataStr = dataStr.Substring(ConstantVars.B64_COUNT);

                byte[] imageBytes = Convert.FromBase64String(dataStr);
                Texture2D tex = new Texture2D(data.width, data.height);
                tex.LoadImage(imageBytes);
                rend.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }));
        }

        if (SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
        {

            //Sorting order things.
            bool lowerLayer = spawnObj.tag == "flower";
            // Once the flag is true, each later step keeps it true, so it ends up true if the tag
            // matches any of the five listed tags.
            lowerLayer = lowerLayer ? lowerLayer : spawnObj.tag == "grass";
            lowerLayer = lowerLayer ? lowerLayer : spawnObj.tag == "mashroom";
            lowerLayer = lowerLayer ? lowerLayer : spawnObj.tag == "rock";
            lowerLayer = lowerLayer ? lowerLayer : spawnObj.tag == "lilies";

            TilePlacement tilePlacement = (TilePlacement)WorldBuilder.getInstance.currentBiome;

            // Ground props sort at 1. Other props sort by row counted down from the top, maxY -
            // floor(y / TILE_SIZE) + 1, and this is raised to at least 3. With maxY 20 and row 10
            // the order is 11, so lower props draw over higher ones; row 19 gives 2, which is
            // raised to 3.
            spawnObj.GetComponent<SpriteRenderer>().sortingOrder = lowerLayer ? 1 : (tilePlacement.maxY - (Mathf.FloorToInt(y / ConstantVars.TILE_SIZE)) + 1 < 3 ? 3 : tilePlacement.maxY - (Mathf.FloorToInt(y / ConstantVars.TILE_SIZE)) + 1);

            //Save to DB
            int sortingOrder = spawnObj.GetComponent<SpriteRenderer>().sortingOrder;
            // The prop is stored under its instance name, which Instantiate gives a "(Clone)"
            // suffix, with its actual position.
            tilePlacement.SetProp(spawnObj.name, spawnObj.transform.position.x, spawnObj.transform.position.y, sortingOrder, addCollider, spriteId);
            tilePlacement.AddProp(spawnObj);
        }
    }

    void HandleDeleteProp(string name, float x, float y)
    {
        // Only the forest tile placement is asked to remove the prop; in other scenes this handler
        // does nothing.
        if(SceneBiomeInfo.getInstance.get == SceneBiome.Forest)
        {
            ((TilePlacement)WorldBuilder.getInstance.currentBiome).RemoveProp(name, x, y);

        }
    }

    void HandleEditAITexture(string data, string objName, string spriteId)
    {
        // The data is a JSON list of positions, and every listed prop gets the same fetched
        // texture.
        List<AIData> positions = JsonConvert.DeserializeObject<List<AIData>>(data);
        AIDB.getInstance.GetSpriteData(spriteId, (spriteData) =>
        {
            string dataStr = spriteData.data;
            dataStr = dataStr.Substring(ConstantVars.B64_COUNT);

            byte[] imageBytes = Convert.FromBase64String(dataStr);
            Texture2D tex = new Texture2D(spriteData.width, spriteData.height);
            tex.LoadImage(imageBytes);

            for (int i = 0; i < positions.Count; i++)
            {
                // A new sprite is made for each position, all sharing one decoded texture. The
                // custom sprite id is stored before the sprite is swapped in.
                Sprite s = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));

                TilePlacement tp = (TilePlacement)WorldBuilder.getInstance.currentBiome;
                tp.SetCustomSpriteId(objName, positions[i].X, positions[i].Y, spriteId);
                tp.SetPropSprite(objName, positions[i].X, positions[i].Y, s);
            }
        });
    }
    #endregion
}
