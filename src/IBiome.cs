using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A generated world region: its base tilemap, the top row used for sort orders, a free spawn
/// position and its save as JSON.
/// </summary>
public interface IBiome
{
    Tilemap baseMap { get; }
    int maxY { get; }
    int getMaxY();
    Vector3 getRandomPosition();
    string GetMapJSON();
}
