using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A size x size grid of noise bands 0 to 9 for the section starting at world cell
/// (startX, startY); variability is how many noise periods one section spans.
/// </summary>
public class Perlin
{
    private List<List<int>> grid = new List<List<int>>();

    public Perlin(int size, float variability, float seed, int startX, int startY)
    {
        for (int i = 0; i < size; i++)
        {
            grid.Add(new List<int>());
            for (int j = 0; j < size; j++)
            {
                float noise = Mathf.PerlinNoise((startX + i) * variability / size + seed, (startY + j) * variability / size + seed);
                grid[i].Add(Mathf.Clamp(Mathf.FloorToInt(noise * 10f), 0, 9));
            }
        }
    }

    public List<List<int>> getGrid()
    {
        return grid;
    }
}
