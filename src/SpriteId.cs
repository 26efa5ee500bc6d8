/*
 * Serializable id returned by sprite saves and stored as the custom sprite id.
 */
using System;

[Serializable]
public class SpriteId
{
    public string id;
}
