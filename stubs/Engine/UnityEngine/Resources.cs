// Stand-in for Unity's asset loading (Resources, JsonUtility) and image types (Texture2D, Sprite,
// ImageConversion). Assets are JSON files under Resources/ beside the program: a scriptable object
// is its fields; a prefab game object is {"name", "tag", "components": [{"type", fields...}]}; a
// sprite is a PNG data URL; a tile is its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            if (!cache.TryGetValue(path, out Object asset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
                if (!File.Exists(file)) return null;
                JObject json = JObject.Parse(File.ReadAllText(file));
                asset = (Object)AssetReader.Read(json, AssetReader.TypeNamed((string)json["type"]) ?? typeof(T));
                asset.name = Path.GetFileName(path);
                cache[path] = asset;
            }
            return asset as T;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft does the parsing, so top-level arrays and primitives are accepted, which
        /// Unity's JsonUtility rejects.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, AssetReader.Settings);
    }

    // Unity's serialization rules: public fields and [SerializeField] fields, no properties.
    class AssetReader : DefaultContractResolver
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new AssetReader(), Converters = { new AssetConverter() } };
        static readonly JsonSerializer serializer = JsonSerializer.Create(Settings);

        internal static Type TypeNamed(string name) => name == null ? null :
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && typeof(Object).IsAssignableFrom(t));

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Types that are neither engine objects nor [Serializable] fall back to Newtonsoft's
            // defaults, public properties included, while Unity's serializer skips such types.
            if (!typeof(Object).IsAssignableFrom(type) && !type.IsDefined(typeof(SerializableAttribute), false))
                return base.CreateProperties(type, memberSerialization);
            var list = new List<JsonProperty>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        JsonProperty p = CreateProperty(f, memberSerialization);
                        p.Readable = p.Writable = true;
                        list.Add(p);
                    }
            return list;
        }

        internal static object Read(JToken json, Type type)
        {
            if (type == typeof(Sprite))
            {
                string url = (string)json;
                var tex = new Texture2D(1, 1);
                tex.LoadImage(Convert.FromBase64String(url.Substring(url.IndexOf(',') + 1)));
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            if (typeof(Tilemaps.TileBase).IsAssignableFrom(type))
                return new Tilemaps.Tile { name = (string)json };
            var jo = (JObject)json;
            if (type == typeof(GameObject))
                return EngineLoop.Prefab(() => Build(jo));
            var so = (ScriptableObject)Activator.CreateInstance(TypeNamed((string)jo["type"]) ?? type, true);
            so.name = (string)jo["name"];
            serializer.Populate(jo.CreateReader(), so);
            return so;
        }

        static GameObject Build(JObject jo)
        {
            var go = new GameObject((string)jo["name"]) { tag = (string)jo["tag"] ?? "Untagged" };
            foreach (JObject c in jo["components"] ?? new JArray())
                serializer.Populate(c.CreateReader(), go.AddComponent(TypeNamed((string)c["type"])));
            return go;
        }

        class AssetConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override bool CanWrite => false;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer s) => throw new NotSupportedException();
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s)
            {
                JToken token = JToken.Load(reader);
                return token.Type == JTokenType.Null ? null : Read(token, objectType);
            }
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Reads a PNG: the texture takes its width and height; anything else is refused.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only a PNG header is read for the size and no pixels are decoded, while Unity also
            // decodes JPG data and the image itself.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect and pivot are ignored and not stored, unlike Unity, where the sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, name = "" };
    }
}
