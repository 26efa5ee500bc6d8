/*
 * Pools prop GameObjects built from ObjPoolData. init either creates inactive prefab instances or
 * asks PipelineRequester for AI textures. When those textures arrive, one of them is saved through
 * AIDB and applied to every pooled sprite, and its sprite id is recorded in the biome's
 * TilePlacement. getObject hands out objects in order through lastIndex and creates new ones once
 * the list is used up. Reset rewinds that index and hides everything. The textures kept from the
 * callback are reused for objects created later.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool
{
    /// <summary>
    /// Run creates this list, so it is null until init has run.
    /// </summary>
    private List<PooledObject> pooledObjects;
    /// <summary>
    /// Starts at -1 so the first getObject returns element 0.
    /// </summary>
    private int lastIndex = -1;

    public ObjPoolData data;
    /// <summary>
    /// Each access picks a fresh random entry.
    /// </summary>
    public ObjPoolData.ObjectToPool getRandomObject { get { return data.objectsToPool[UnityEngine.Random.Range(0, data.objectsToPool.Length)]; } }
    public ObjPoolData.ObjectToPool[] getObjects { get { return data.objectsToPool; } }
    /// <summary>
    /// Stays empty until the texture callback fills it, and objects created after that pick a
    /// random entry from it.
    /// </summary>
    public TextureObject[] textures { get; private set; } = new TextureObject[0];

    public void init(ObjPoolData _data)
    {
        data = _data;
        // PipelineRequester.getInstance must exist, and when stepByStep is set the prefab path is
        // forced.
        Run(PipelineRequester.getInstance.stepByStep);
    }

    public void Run(bool stepByStep)
    {
        pooledObjects = new List<PooledObject>();

        // The AI path builds its prompt as the requester prompt, a space and data.name, so "Icy"
        // and "Tree" give "Icy Tree". An empty requester prompt passes "", and GenerateTextures
        // then falls back to data.prompt. On this path no objects exist until the callback runs.
        if (data.useAI && !stepByStep)
            GenerateTextures(string.IsNullOrEmpty(PipelineRequester.getInstance.GetPromptText) ? "" : PipelineRequester.getInstance.GetPromptText + " " + data.name);
        else // then load prefabs
        {
            for (int i = 0; i < data.amountPool; i++)
            {
                // This local data shadows the field and holds a randomly chosen prefab entry.
                var data = this.data.objectsToPool[UnityEngine.Random.Range(0, this.data.objectsToPool.Length)];
                GameObject poolObject = MonoBehaviour.Instantiate(data.obj);

				// Instances start inactive, which is why the child search below includes inactive
				// children.
				poolObject.SetActive(false);
				SpriteRenderer rend = poolObject.GetComponent<SpriteRenderer>();
                if (!rend)
                    rend = poolObject.GetComponentInChildren<SpriteRenderer>(true);
                // Every prefab must carry a Prop component, or this line throws.
                poolObject.GetComponent<Prop>().pool = this; // set reference

                pooledObjects.Add(new PooledObject()
                {
                    obj = poolObject,
                    rend = rend,
                    offset = data.offset
                });
            }
        }
    }

    public void Reset()
    {
        // Rewinding lets getObject hand out the same objects again, each moved to the origin and
        // hidden.
        lastIndex = -1;

        for (int i = 0; i < pooledObjects.Count; i++)
        {
            pooledObjects[i].obj.transform.position = Vector3.zero;
            pooledObjects[i].obj.SetActive(false);
        }
    }

    public void GenerateTextures(string prompt)
    {
        if (string.IsNullOrEmpty(prompt))
            prompt = data.prompt;

        // One random texture index is chosen, saved and applied the same way to every object, and
        // all returned textures are kept for later objects.
        PipelineRequester.LoadImageCallback callback = (textures, b64Strings) =>
        {
            this.textures = textures;

            // If the prefab path already filled the pool, only the sprites are replaced. Otherwise
            // amountPool new objects are built with the texture.
            if (pooledObjects.Count > 0)
            {
                // DB FUNCTIONS --------------------------------------
                int textIndex = UnityEngine.Random.Range(0, textures.Length);
                // The saved size comes from the first pooled object's current sprite texture, and
                // the id arrives as spriteId.id.
                AIDB.getInstance.SaveSprite("1234", b64Strings[textIndex], 1, pooledObjects[0].rend.sprite.texture.width, pooledObjects[0].rend.sprite.texture.height,
                   (spriteId) => {
                       for (int i = 0; i < pooledObjects.Count; i++)
                       {
                           // for testing
                           if (!pooledObjects[i].rend)
                               pooledObjects[i].rend = pooledObjects[i].obj.GetComponentInChildren<SpriteRenderer>();

                           // with decals from db, skipping all timers
                           Texture2D tex = textures[textIndex].texture;
                           Vector2 pivot = new Vector2(0.5f, 0.5f);
                           pooledObjects[i].rend.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot);

                           // custom biome's tile placement requirement
                           (WorldBuilder.getInstance.currentBiome as TilePlacement).SetCustomSpriteId(pooledObjects[i].obj.name.Replace("(Clone)", "").Trim(), pooledObjects[i].obj.transform.position.x, pooledObjects[i].obj.transform.position.y, spriteId.id);
                       }
                   }); // Callback
            }
            else
            {
                int textIndex = UnityEngine.Random.Range(0, textures.Length);
                AIDB.getInstance.SaveSprite("1234", b64Strings[textIndex], 1, textures[textIndex].texture.width, textures[textIndex].texture.height,
                     (spriteId) => {

                         // This branch starts with an empty list, so pooledObjects[i] below is the
                         // object added in the same iteration.
                         for (int i = 0; i < data.amountPool; i++)
                         {
                             var data = this.data.objectsToPool[UnityEngine.Random.Range(0, this.data.objectsToPool.Length)];
                             GameObject poolObject = MonoBehaviour.Instantiate(data.obj);

                             // add views comp and ref to obj pool
                             poolObject.GetComponent<Prop>().pool = this;

                             poolObject.SetActive(false);
                             SpriteRenderer rend = poolObject.GetComponent<SpriteRenderer>();
                             // if no sprite renderer, use child (inactive, as the object was just hidden)
                             if (!rend)
                                 rend = poolObject.GetComponentInChildren<SpriteRenderer>(true);

                             Texture2D tex = textures[textIndex].texture; // can do array like i did with instaniate (when building the biome)
                             Vector2 pivot = new Vector2(0.5f, 0.5f);
                             rend.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot);

                             pooledObjects.Add(new PooledObject()
                             {
                                 obj = poolObject,
                                 rend = rend,
                                 offset = data.offset
                             });

                             // custom biome's tile placement requirement
                             (WorldBuilder.getInstance.currentBiome as TilePlacement).SetCustomSpriteId(pooledObjects[i].obj.name.Replace("(Clone)", "").Trim(), pooledObjects[i].obj.transform.position.x, pooledObjects[i].obj.transform.position.y, spriteId.id);
                         }
                     }); // Callback
            }
        };

        var inputData = PipelineRequester.getInstance.pipelineInfoData.getAllInputImages(data.type);

        (int width, int height)[] imageSizes = new (int width, int height)[inputData.inputImages.Length];
        for (var i = 0; i < inputData.inputImages.Length; i++)
            imageSizes[i] = (width: (int)inputData.widths[i], height: (int)inputData.heights[i]);

        // The request is asynchronous, and the callback above receives the textures and their
        // base64 strings.
        PipelineRequester.getInstance.LoadImage(inputData.stringInputs, inputData.inputImages, imageSizes, prompt, callback, data.type, "none", 7.5f, 0.8f, "asset"); // change input image, change text prompt
    }

    public PooledObject getObject()
    {
        // The index is incremented before the check. For example, with Count at 3 and lastIndex at
        // 2, it becomes 3 and fails the check. A new object is added, making Count 4, and
        // lastIndex is incremented again to 4. Each later call then creates another object.
        lastIndex++;
        if (pooledObjects != null && lastIndex < pooledObjects.Count)
            return pooledObjects[lastIndex];
        else
        {
            var data = this.data.objectsToPool[UnityEngine.Random.Range(0, this.data.objectsToPool.Length)];
            // Objects created here are left active and get a random stored texture if any exist.
            GameObject poolObject = MonoBehaviour.Instantiate(data.obj);

            // add views comp and ref to obj pool
            poolObject.GetComponent<Prop>().pool = this;

            SpriteRenderer rend = poolObject.GetComponent<SpriteRenderer>();
            if (!rend)
                rend = poolObject.GetComponentInChildren<SpriteRenderer>();

            if (textures.Length > 0)
            {
                Texture2D tex = textures[UnityEngine.Random.Range(0, textures.Length)].texture; // can do array like i did with instaniate (when building the biome)
                Vector2 pivot = new Vector2(0.5f, 0.5f);
                rend.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot);
            }

            PooledObject obj = new PooledObject()
            {
                obj = poolObject,
                rend = rend,
                offset = data.offset
            };

            pooledObjects.Add(obj);
            lastIndex++;

            return obj;
        }
    }

    public PooledObject getObjectOfType(string type)
    {
        // An inactive pooled object whose name contains type is reused and activated before it is
        // returned.
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            if (pooledObjects[i].obj.name.Contains(type) && pooledObjects[i].obj.activeSelf == false)
            {
                pooledObjects[i].obj.SetActive(true);
                return pooledObjects[i];
            }
        }

        ObjPoolData.ObjectToPool give = null;
        for(int i=0; i<data.objectsToPool.Length; i++)
        {
            if (data.objectsToPool[i].obj.name.Contains(type))
            {
                give = data.objectsToPool[i];
                break;
            }
        }

        // With no prefab name matching, a random prefab is used instead.
        if (give == null)
            give = this.data.objectsToPool[UnityEngine.Random.Range(0, this.data.objectsToPool.Length)];

        GameObject poolObject = MonoBehaviour.Instantiate(give.obj);
        SpriteRenderer rend = poolObject.GetComponent<SpriteRenderer>();

        // if no sprite renderer, use child
        if (!rend)
            rend = poolObject.GetComponentInChildren<SpriteRenderer>();

        if (textures.Length > 0)
        {
            Texture2D tex = textures[UnityEngine.Random.Range(0, textures.Length)].texture; // can do array like i did with instaniate (when building the biome)
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            rend.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot);
        }

        PooledObject obj = new PooledObject()
        {
            obj = poolObject,
            rend = rend,
            offset = give.offset
        };

        pooledObjects.Add(obj);
        return obj;
    }

    public List<SpriteRenderer> getObjectsOfName(string spriteName)
    {
        List<SpriteRenderer> list = new List<SpriteRenderer>();
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            // Matching is by substring, and entries without a renderer are skipped.
            if (pooledObjects[i].rend && pooledObjects[i].obj.name.Contains(spriteName))
                list.Add(pooledObjects[i].rend);
        }
        return list;
    }

    public Texture2D getTextureOfName(string spriteName)
    {
        // An exact spriteName match is required, and null is returned when nothing matches.
        for (int i = 0; i < textures.Length; i++)
            if (textures[i].spriteName == spriteName)
                return textures[i].texture;

        return null;
    }

    // Not pooling because testing collection of objects
    public void DeleteObject(GameObject go)
    {
        // Only the first matching entry is removed, and the object is destroyed even if it was
        // never in the pool.
        for(int i=0; i<pooledObjects.Count; i++)
        {
            if(pooledObjects[i].obj == go)
            {
                pooledObjects.RemoveAt(i);
                break;
            }
        }
        MonoBehaviour.Destroy(go);
    }

    /// <summary>
    /// A single pool entry, whose offset is copied from its prefab's ObjectToPool entry.
    /// </summary>
    public class PooledObject
    {
        public GameObject obj;
        public SpriteRenderer rend;
        public Vector2 offset;
    }
}
