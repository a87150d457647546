// Stand-in for the Unity engine's asset and rendering types (Material, Texture, Shader, Renderer,
// Resources, Debug, LayerMask, Bounds, Rect, Color32, AnimationCurve, ParticleSystem): they hold what
// is set on them and draw nothing. AssetBundle is in EngineAssetBundle.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        /// <summary>The shader of that name; the same object for the same name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!byName.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name };
                byName[name] = shader;
            }
            return shader;
        }
    }

    public class Texture : Object
    {
        public int width = 1, height = 1;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        internal Texture2D() { }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    /// <summary>Keeps its shader, keywords and the values set per property name.</summary>
    public class Material : Object
    {
        public Shader shader;
        public readonly List<string> shaderKeywordList = new List<string>();
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            shaderKeywordList.AddRange(source.shaderKeywordList);
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
        }
        internal Material() { }

        public void EnableKeyword(string keyword) { if (!shaderKeywordList.Contains(keyword)) shaderKeywordList.Add(keyword); }
        public void DisableKeyword(string keyword) { shaderKeywordList.Remove(keyword); }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out var v) ? v : null; }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        // Which material is this renderer's own copy: kept outside its fields, so that a copy made
        // by Instantiate makes its own copy again.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Renderer, Material> ownInstances =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Renderer, Material>();

        /// <summary>
        /// As Unity: reading gives this renderer's own copy of its shared material (made on the
        /// first read); setting makes the given material this renderer's own.
        /// </summary>
        public Material material
        {
            get
            {
                if (sharedMaterial == null) sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                ownInstances.TryGetValue(this, out var own);
                if (!ReferenceEquals(sharedMaterial, own))
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    SetOwn(sharedMaterial);
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; SetOwn(value); }
        }

        void SetOwn(Material m)
        {
            ownInstances.Remove(this);
            if (m != null) ownInstances.Add(this, m);
        }
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { }

    public class ParticleSystem : Component
    {
        /// <summary>Whether it emits; kept, nothing is emitted.</summary>
        public bool enableEmission = true;
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }
        static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }
    }

    /// <summary>A curve from (timeStart, valueStart) to (timeEnd, valueEnd), straight or eased.</summary>
    public class AnimationCurve
    {
        public float timeStart, valueStart, timeEnd = 1f, valueEnd = 1f;
        public bool eased;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd, eased = true };
        }
        public float Evaluate(float time)
        {
            float span = timeEnd - timeStart;
            float t = span == 0f ? 1f : Mathf.Clamp01((time - timeStart) / span);
            if (eased) t = t * t * (3f - 2f * t);
            return valueStart + (valueEnd - valueStart) * t;
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names and numbers. The stand-in's project has no layer settings: a name not yet
        /// known gets the next free number from 8 on (22 is left alone, as code sets it by number).
        /// </summary>
        public static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };

        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            if (Layers.TryGetValue(layerName, out int layer)) return layer;
            layer = 8;
            while (layer == 22 || Layers.ContainsValue(layer)) layer++;
            if (layer > 31) return -1;
            Layers[layerName] = layer;
            return layer;
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 min { get { return new Vector2(x, y); } }
        public Vector2 max { get { return new Vector2(x + width, y + height); } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }
        public Vector2 size { get { return new Vector2(width, height); } }
    }

    /// <summary>Writes to the console.</summary>
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
    }

    /// <summary>
    /// The game's resources, by path. The host registers objects in <see cref="Registry"/>
    /// (e.g. "Global VFX/VFX_LaserSight_Enemy"); Load returns the registered object, null if none.
    /// </summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> Registry = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (path == null) return null;
            return Registry.TryGetValue(path, out var o) && o ? o : null;
        }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }
}
