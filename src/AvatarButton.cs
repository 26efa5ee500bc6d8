/*
 * Holds one avatar record for a UI button; Select asks the SpriteGenerator above its parent to
 * select a sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarButton : MonoBehaviour
{
    public string id;
    public bool isPublic;
    public string data;

    public Sprite selectedSprite;
    public Sprite unSelectedSprite;
    public bool selected = false;

    private Image image;

    void Awake()
    {
        image = GetComponent<Image>();
    }

    public void Select()
    {
        // The search starts at the parent, so a SpriteGenerator on this button itself is skipped.
        SpriteGenerator spriteGenerator = transform.parent.GetComponentInParent<SpriteGenerator>();
        spriteGenerator.SelectSprite();
    }
}
