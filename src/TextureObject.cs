/*
 * Pairs a texture with a name that ObjectPool.getTextureOfName matches exactly.
 */
using UnityEngine;

public class TextureObject
{
    public string spriteName;
    public Texture2D texture;
}
