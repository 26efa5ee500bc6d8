using UnityEngine;

/// <summary>
/// Keeps the sprite under the mouse pointer, or null when there is none.
/// </summary>
public class Raycaster : MonoBehaviour
{
    public static Raycaster getInstance;

    public SpriteRenderer lastRend { get; private set; }

    void Awake()
    {
        getInstance = this;
    }

    void Update()
    {
        lastRend = null;

        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Collider2D col = Physics2D.OverlapPoint(worldPoint);
        if (col) lastRend = col.GetComponent<SpriteRenderer>();
    }
}
