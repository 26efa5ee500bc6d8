/*
 * Provides static helpers for the tile grid and for saved data: checks for whether a grid cell is
 * already taken, a sort order from world height, and GZip compression of UTF-8 text to bytes and
 * back.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Whether a saved prop stands in tile (x, y).
    /// </summary>
    public static bool ObjectExistsIn(List<PropData> props, int x, int y)
    {
        for (int i = 0; i < props.Count; i++)
        {
            // World positions become cell indices by dividing by TILE_SIZE and flooring, so if
            // TILE_SIZE were 0.5 a prop at (1.2, -0.1) would count for cell (2, -1).
            if (Mathf.FloorToInt(props[i].loc.Item1 / ConstantVars.TILE_SIZE) == x && Mathf.FloorToInt(props[i].loc.Item2 / ConstantVars.TILE_SIZE) == y)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only x and y are compared, so cells that differ only in z count as the same cell.
    /// </summary>
    public static bool ObjectExistsIn(List<Vector3Int> props, int x, int y)
    {
        for (int i = 0; i < props.Count; i++)
        {
            if (props[i].x == x && props[i].y == y)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Sort order for world height y: lower objects draw in front.
    /// </summary>
    public static int GetObjectOrderDynamically(int maxY, float y)
    {
        // With maxY 20, a y in cell 5 gives order 15 and a y in cell 8 gives 12, so the lower
        // object gets the higher order.
        return maxY - Mathf.FloorToInt(y / ConstantVars.TILE_SIZE);
    }

    public static byte[] Zip(string str)
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(str);
                gzip.Write(bytes, 0, bytes.Length);
            }
            // ToArray runs only after the GZipStream is disposed, because disposing writes the
            // last compressed block and the GZip footer.
            return output.ToArray();
        }
    }

    public static string Unzip(byte[] bytes)
    {
        using (GZipStream gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
        using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
