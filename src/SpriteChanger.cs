/*
 * Turns an avatar id into this object's sprite: it fetches the avatar through the AvatarAPIHandler
 * on the same object, drops ConstantVars.B64_COUNT leading characters of its Base64 data, and
 * decodes the rest as an image.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows an avatar from the avatar store as this object's sprite.
/// </summary>
public class SpriteChanger : MonoBehaviour
{
    public void setAvatar(string avatarId)
    {
        if (string.IsNullOrEmpty(avatarId)) return;

        AvatarAPIHandler api = GetComponent<AvatarAPIHandler>();
        SpriteRenderer rend = GetComponent<SpriteRenderer>();
        StartCoroutine(api.GetAvatarData(avatarId, avatar =>
        {
            if (avatar == null) return;

            // The 1x1 texture is only a starting size, since LoadImage resizes it to the decoded
            // image; when LoadImage returns false the old sprite stays.
            Texture2D tex = new Texture2D(1, 1);
            if (tex.LoadImage(Convert.FromBase64String(avatar.data.Substring(ConstantVars.B64_COUNT))))
                rend.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }));
    }
}
