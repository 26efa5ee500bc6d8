/*
 * Serializable biome snapshot: forest data, tile and collider grids, and props with location,
 * layer, collider flag and custom sprite id.
 */
using System;

[Serializable]
public class BiomeData
{
    public ForestData data;
    public int[,] tileGrid;
    public bool[,] colliderGrid;
    public PropData[] props;
}

[Serializable]
public class PropData
{
    public string type;
    public (float, float, float) loc;
    public int layerVal;
    public bool addCollider;
    public string customSpriteId;
}
