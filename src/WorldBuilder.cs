using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Builds the scene's biome: the server generates the forest, a client loads the server's map.
/// </summary>
public class WorldBuilder : MonoBehaviour
{
    public static WorldBuilder getInstance;

    public IBiome currentBiome { get; private set; }

    void Awake()
    {
        getInstance = this;
    }

    public void generateForest()
    {
        TilePlacement tilePlacement = new TilePlacement();
        currentBiome = tilePlacement;
        tilePlacement.Init();
    }

    public void LoadBiomeData(string json)
    {
        if (currentBiome == null)
            generateForest();

        ((TilePlacement)currentBiome).LoadBiome(JsonConvert.DeserializeObject<BiomeData>(json));
    }
}
