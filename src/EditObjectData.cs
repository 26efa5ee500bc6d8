using UnityEngine;

/// <summary>
/// One placeable pool object as listed in the editing panel.
/// </summary>
public class EditObjectData
{
    public string name;
    public int poolIndex;
    public int objectindex;
    public Sprite sprite;
    public string category;
}
