/*
 * One undo or redo entry: the pool and object names locate the renderers, and PrevSprite holds the
 * sprite to swap in.
 */
using System;
using UnityEngine;

[Serializable]
public class AIActions
{
    public string PoolName;
    public string ObjectName;
    public Sprite PrevSprite;

    public AIActions(string PoolName, string ObjectName, Sprite PrevSprite)
    {
        this.PoolName = PoolName;
        this.ObjectName = ObjectName;
        this.PrevSprite = PrevSprite;
    }
}
