using System;

[Serializable]
public class Forest
{
    public int Size;
    public ForestData data;
    [NonSerialized] public Perlin noiseMap;

    /// <summary>
    /// Base noise of the section starting at world cell (startX, startY); a fixed seed keeps
    /// neighbouring sections continuous.
    /// </summary>
    public void Init(int startX, int startY)
    {
        noiseMap = new Perlin(Size, 10f, 0f, startX, startY);
    }

    /// <summary>
    /// Noise bands above the middle are tree ground.
    /// </summary>
    public bool noiseIdIsTree(int id)
    {
        return id >= 5;
    }
}

[Serializable]
public class ForestData
{
    public int grassTileId;
    public int dirtTileId;
    public int waterTileId;
    public float lakesProbability;
    public int minPondSize;
    public float secondLayerNoiseVariability;
    public float generalProp_Probability;
    public float minTreeDistance;
    public float treeClumbsProbability;
    public float flowers_grass_Probability;
    public float flowers_Probability;
    public float bushes_Probability;
    public float propsAroundTrees_Probability;
    public float rocksInsideLakes_Probability;
    public float liliesInsideLakes_Probability;
    public float rocksInsideDirt_Probability;
}
