using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

/// <summary>
/// Client of the sprite store, on the avatar store's base URL; every callback gets null when its
/// request fails.
/// </summary>
public class AIDB : MonoBehaviour
{
    public static AIDB getInstance;

    private string baseUrl = "https://spritesheet-holder.sprites.example/";

    void Awake()
    {
        getInstance = this;
    }

    public void SaveSprite(string owner, string data, int isInCollection, int width, int height, Action<SpriteId> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("owner", owner);
        form.AddField("data", data);
        form.AddField("isInCollection", isInCollection.ToString());
        form.AddField("width", width.ToString());
        form.AddField("height", height.ToString());

        StartCoroutine(Send(UnityWebRequest.Post(baseUrl + "sprite", form), callback));
    }

    public void GetSpriteData(string id, Action<SpriteData> callback)
    {
        StartCoroutine(Send(UnityWebRequest.Get(baseUrl + "sprite?id=" + id), callback));
    }

    /// <summary>
    /// The ids of the sprites kept in the collection.
    /// </summary>
    public void GetSpriteIDs(Action<List<SpriteId>> callback)
    {
        StartCoroutine(Send(UnityWebRequest.Get(baseUrl + "sprite_ids"), callback));
    }

    private IEnumerator Send<T>(UnityWebRequest request, Action<T> callback) where T : class
    {
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            callback(JsonConvert.DeserializeObject<T>(request.downloadHandler.text));
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }
}
