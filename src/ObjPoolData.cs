using System;
using UnityEngine;

/// <summary>
/// One pool's prefabs; name is the pool's name and type the PipelineInfoData type of its images.
/// </summary>
[CreateAssetMenu(fileName = "PoolData", menuName = "ScriptableObjects/ObjPoolData", order = 1)]
public class ObjPoolData : ScriptableObject
{
    public ObjectToPool[] objectsToPool;
    public bool useAI;
    public int amountPool;
    public string prompt;
    public string type;

    [Serializable]
    public class ObjectToPool
    {
        public GameObject obj;
        public Vector2 offset;
    }
}
