using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "TileData", menuName = "ScriptableObjects/TilePlacementData", order = 1)]
public class TilePlacementData : ScriptableObject
{
    public Forest forest;

    [Header("Pools")]
    public ObjPoolData treePool;
    public ObjPoolData grassPool;
    public ObjPoolData rockPool;
    public ObjPoolData bigRocksPool;
    public ObjPoolData bushPool;
    public ObjPoolData deadTreePool;
    public ObjPoolData mashroomPool;
    public ObjPoolData grassRockPool;
    public ObjPoolData liliesPool;
    public ObjPoolData dirtRockPool;
    public ObjPoolData tallGrassPool;
    public ObjPoolData flowerPool;

    [Header("Tiles")]
    public TileInfo[] tiles;
    public TileInfo[] colliderTiles;
    /// <summary>
    /// A tilemap with its renderer, cloned once as the base layer.
    /// </summary>
    public GameObject prefab;
    /// <summary>
    /// Names picked around trees: dead_trees, mashrooms, rocks, big_rocks, bushes.
    /// </summary>
    public List<string> objectsAroundTrees;

    [Serializable]
    public class TileInfo
    {
        public int id;
        public TileBase tile;
    }
}
