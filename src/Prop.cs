using UnityEngine;

/// <summary>
/// Marks a pooled world object and keeps the pool it came from.
/// </summary>
public class Prop : MonoBehaviour
{
    public ObjectPool pool;
}
