/*
 * Wraps avatar storage endpoints as coroutines that callers must run with StartCoroutine. Each
 * builds its URL from baseUrl, prefixed by the CORS proxy when useCors is set, and sends one
 * UnityWebRequest. Results go to the callback: parsed data, true or raw text on success, and null
 * or false on any failed result after logging the error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class AvatarAPIHandler : MonoBehaviour
{
    [SerializeField] private bool useCors = false;

    private string baseUrl = "https://spritesheet-holder.sprites.example/";

    [Serializable]
    public class AvatarData {
        public string id;
        public string data;
    }

    [Serializable]
    public class AvatarId {
        public string id;
    }

    void Start()
    {

    }

    public IEnumerator GetAvatarData(string avatarId, Action<AvatarData> callback)
    {
        // With useCors the full base URL follows the proxy prefix, so the proxy receives the
        // target address as its path.
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar?id=" + avatarId;
        using UnityWebRequest request = UnityWebRequest.Get(url);

        // The coroutine resumes when the request completes, and the using declaration disposes the
        // request when the method ends.
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            AvatarData avatarData = JsonConvert.DeserializeObject<AvatarData>(responseText);

            callback(avatarData);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }

    public IEnumerator SaveAvatar(string ownerId, string avatarData, Action<AvatarId> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar";

        WWWForm form = new WWWForm();
        // Sent as form fields owner and data; the response is parsed into the new avatar id.
        form.AddField("owner", ownerId);
        form.AddField("data", avatarData);

        using UnityWebRequest request = UnityWebRequest.Post(url, form);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            // JsonUtility relies on the Serializable AvatarId and its public id field; a body
            // without id yields an object whose id is null.
            AvatarId avatarId = JsonUtility.FromJson<AvatarId>(responseText);

            callback(avatarId);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }

    public IEnumerator DeleteAvatar(string avatarId, Action<bool> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar?id=" + avatarId;

        using UnityWebRequest request = UnityWebRequest.Delete(url);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            callback(true);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(false);
        }
    }

    public IEnumerator GetAvatarIds(Action<string> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar_ids";
        using UnityWebRequest request = UnityWebRequest.Get(url);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            // The body is passed through unparsed, unlike the other reads.
            callback(responseText);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }

    public IEnumerator GetAvatarIdsOf(string ownerId, Action<List<AvatarId>> callback)
    {
        string url = (useCors ? ConstantVars.CORS_URL + baseUrl : baseUrl) + "avatar_ids_of?owner=" + ownerId;
        using UnityWebRequest request = UnityWebRequest.Get(url);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            // Expects a JSON array of objects with an id field.
            List<AvatarId> avatarIds = JsonConvert.DeserializeObject<List<AvatarId>>(responseText);

            callback(avatarIds);
        }
        else
        {
            Debug.Log("Error: " + request.error);
            callback(null);
        }
    }
}
