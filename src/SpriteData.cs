/*
 * Serializable sprite record with id, data string, map id, isInCollection flag and pixel size.
 */
using System;
using UnityEngine;

[Serializable]
public class SpriteData
{
    public string id;
    public string data;
    public string mapId;
    public int isInCollection;
    public int width;
    public int height;
}
