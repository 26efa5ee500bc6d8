using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends sprite generation requests to the AI model chosen in the scene's AI panel and hands the
/// editor the current biome's pools.
/// </summary>
public class PipelineRequester : MonoBehaviour
{
    public static PipelineRequester getInstance;

    public delegate void LoadImageCallback(TextureObject[] textures, string[] b64Strings);

    [SerializeField] private AIUI aiui;
    public bool stepByStep = false;
    public PipelineInfoData pipelineInfoData;
    /// <summary>
    /// Placed for custom AI sprites, which have no pool (indices -1, -1).
    /// </summary>
    public GameObject customPrefab;

    public IBiome currentBiome => WorldBuilder.getInstance ? WorldBuilder.getInstance.currentBiome : null;
    public List<ObjectPool> objectPools => currentBiome is TilePlacement tilePlacement ? tilePlacement.getObjectPools() : new List<ObjectPool>();
    public string GetPromptText => aiui.promptInput.text;
    public bool GetIsMultiTarget => aiui.multiSelectToggle.isOn;

    void Awake()
    {
        getInstance = this;
    }

    public ObjPoolData.ObjectToPool GetSelectedObject(int pool, int obj)
    {
        List<ObjectPool> pools = objectPools;
        if (pool < 0 || obj < 0 || pool >= pools.Count || obj >= pools[pool].getObjects.Length)
            return new ObjPoolData.ObjectToPool { obj = customPrefab };
        return pools[pool].getObjects[obj];
    }

    public ObjPoolData.ObjectToPool GetRandomObject
    {
        get
        {
            List<ObjectPool> pools = objectPools;
            return pools[UnityEngine.Random.Range(0, pools.Count)].getRandomObject;
        }
    }

    public List<EditObjectData> GetAllObjects
    {
        get
        {
            List<EditObjectData> list = new List<EditObjectData>();
            List<ObjectPool> pools = objectPools;
            for (int i = 0; i < pools.Count; i++)
            {
                for (int j = 0; j < pools[i].getObjects.Length; j++)
                {
                    SpriteRenderer rend = pools[i].getObjects[j].obj.GetComponent<SpriteRenderer>();
                    list.Add(new EditObjectData
                    {
                        name = pools[i].getObjects[j].obj.name,
                        poolIndex = i,
                        objectindex = j,
                        sprite = rend ? rend.sprite : null,
                        category = pools[i].data.name
                    });
                }
            }
            return list;
        }
    }

    public void DoTargetUpdate(SpriteRenderer lastRend, string targetName)
    {
        aiui.DoTargetMake(lastRend, targetName);
    }

    public void LoadImage(string name, string image, (int width, int height)[] sizes, string prompt, LoadImageCallback callback,
        string type, string negativePrompt, float guidanceScale, float strength, string reqType)
    {
        LoadImage(new[] { name }, new[] { image }, sizes, prompt, callback, type, negativePrompt, guidanceScale, strength, reqType);
    }

    /// <summary>
    /// Asks the chosen model for new sprites of the input images; the callback gets one texture per
    /// returned image, named after its input, and the images as data URLs. Nothing is asked while AI
    /// is off, and a failed request does not call back.
    /// </summary>
    public void LoadImage(string[] names, string[] images, (int width, int height)[] sizes, string prompt, LoadImageCallback callback,
        string type, string negativePrompt, float guidanceScale, float strength, string reqType)
    {
        if (!aiui.aiIsEnabled()) return;

        bool colourChanger = aiui.isColourChangerOn();
        var input = new
        {
            prompt,
            negative_prompt = negativePrompt,
            guidance_scale = guidanceScale,
            strength,
            req_type = reqType,
            type,
            names,
            images,
            widths = sizes.Select(s => s.width).ToArray(),
            heights = sizes.Select(s => s.height).ToArray()
        };

        StartCoroutine(Post(input, text =>
        {
            List<List<string>> files = colourChanger
                ? new List<List<string>> { new List<string> { JsonConvert.DeserializeObject<ColourRoot>(text).output.remapped } }
                : JsonConvert.DeserializeObject<SDRoot>(text).output.file;

            List<TextureObject> textures = new List<TextureObject>();
            List<string> b64Strings = new List<string>();
            for (int i = 0; i < files.Count; i++)
            {
                foreach (string b64 in files[i])
                {
                    Texture2D tex = new Texture2D(sizes[i].width, sizes[i].height);
                    tex.LoadImage(Convert.FromBase64String(b64.Substring(ConstantVars.B64_COUNT)));
                    tex.name = names[i];
                    textures.Add(new TextureObject { spriteName = names[i], texture = tex });
                    b64Strings.Add(b64);
                }
            }
            callback(textures.ToArray(), b64Strings.ToArray());
        }));
    }

    public void GenerateDescription(string type, string prompt, string name)
    {
        var input = new { prompt, type, names = new[] { name }, req_type = "description" };
        StartCoroutine(Post(input, text =>
        {
            aiui.ShowGeneratedPrompt(prompt, JsonConvert.DeserializeObject<DescRoot>(text).output.description);
        }));
    }

    private IEnumerator Post(object input, Action<string> onSuccess)
    {
        string url = (aiui.useCORS.isOn ? ConstantVars.CORS_URL : "") + aiui.getModelURL();
        UnityWebRequest request = UnityWebRequest.Post(url, JsonConvert.SerializeObject(new { input }), "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
            onSuccess(request.downloadHandler.text);
        else
            Debug.Log("Error: " + request.error);
    }
}
