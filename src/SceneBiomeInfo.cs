using UnityEngine;

/// <summary>
/// Which kind of biome this scene holds.
/// </summary>
public class SceneBiomeInfo : MonoBehaviour
{
    public static SceneBiomeInfo getInstance;

    [SerializeField] private SceneBiome sceneBiome = SceneBiome.Forest;

    public SceneBiome get => sceneBiome;

    void Awake()
    {
        getInstance = this;
    }
}
