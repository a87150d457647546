// Stand-in for the game's effects and engine helpers: visual effect pools, lights, outlines,
// shaders and resources, the sound engine, the UI root, screen effects, time and maths helpers,
// and the game's extension methods on Unity types. Visual ones keep their values or record calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Dungeonator;
using UnityEngine;

[Serializable]
public class VFXPool
{
    public VFXPoolType type;
    public VFXComplex[] effects = new VFXComplex[0];
}

[Serializable]
public class VFXComplex
{
    public VFXObject[] effects = new VFXObject[0];
}

[Serializable]
public class VFXObject
{
    public GameObject effect;
    public bool orphaned;
    public bool attached;
    public bool persistsOnDeath;
    public bool usesZHeight;
    public float zHeight;
    public VFXAlignment alignment;
    public bool destructible;
}

public enum VFXAlignment { Fixed, NormalAligned, VelocityAligned }
public enum VFXPoolType { None, All }

/// <summary>A light: keeps its colour, radius and intensity.</summary>
public class AdditionalBraveLight : BraveBehaviour
{
    public Color LightColor = Color.white;
    public float LightRadius = 1f;
    public float LightIntensity = 1f;
}

/// <summary>Outlines: records which sprites have one, and its colour.</summary>
public static class SpriteOutlineManager
{
    public enum OutlineType { NORMAL }

    public static readonly Dictionary<tk2dBaseSprite, Color> Outlines = new Dictionary<tk2dBaseSprite, Color>();

    public static void AddOutlineToSprite(tk2dBaseSprite sprite, Color color) { AddOutlineToSprite(sprite, color, 0.1f, 0f, OutlineType.NORMAL); }
    public static void AddOutlineToSprite(tk2dBaseSprite sprite, Color color, float zOffset, float luminanceCutoff = 0f, OutlineType outlineType = OutlineType.NORMAL)
    {
        if (sprite != null) Outlines[sprite] = color;
    }
    public static void RemoveOutlineFromSprite(tk2dBaseSprite sprite, bool deparent = false)
    {
        if (!ReferenceEquals(sprite, null)) Outlines.Remove(sprite);
    }
}

public static class ShaderCache
{
    public static Shader Acquire(string shaderName) { return Shader.Find(shaderName); }
}

/// <summary>The game's resources: those registered in UnityEngine.Resources.Registry by path.</summary>
public static class BraveResources
{
    public static UnityEngine.Object Load(string path, string extension = ".prefab")
    {
        return Resources.Load(path) ?? Resources.Load(path + extension);
    }
    public static T Load<T>(string path, string extension = ".prefab") where T : UnityEngine.Object { return Load(path, extension) as T; }
}

/// <summary>The sound engine: keeps the loaded banks and the posted events; plays nothing.</summary>
public enum AKRESULT { AK_Success = 1, AK_FileNotFound = 66 }

public static class AkSoundEngine
{
    public class PostedEvent
    {
        public string name;
        public GameObject gameObject;
        public uint playingId;
    }

    static readonly List<string> banks = new List<string>();
    static readonly List<string> basePaths = new List<string>();
    static readonly List<PostedEvent> posted = new List<PostedEvent>();
    static uint nextId = 1;

    public static IReadOnlyList<string> LoadedBanks { get { return banks; } }
    public static IReadOnlyList<PostedEvent> PostedEvents { get { return posted; } }

    /// <summary>Adds a folder in which LoadBank looks for bank files.</summary>
    public static AKRESULT AddBasePath(string path)
    {
        if (!basePaths.Contains(path)) basePaths.Add(path);
        return AKRESULT.AK_Success;
    }

    /// <summary>Loads the bank file of that name from a base path; its id is its place in LoadedBanks.</summary>
    public static AKRESULT LoadBank(string bankName, out uint bankID)
    {
        bankID = 0;
        if (!basePaths.Any(p => System.IO.File.Exists(System.IO.Path.Combine(p, bankName)))) return AKRESULT.AK_FileNotFound;
        if (!banks.Contains(bankName)) banks.Add(bankName);
        bankID = (uint)(banks.IndexOf(bankName) + 1);
        return AKRESULT.AK_Success;
    }

    /// <summary>Records the event; returns its playing id.</summary>
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        var e = new PostedEvent { name = eventName, gameObject = gameObject, playingId = nextId++ };
        posted.Add(e);
        return e.playingId;
    }
}

/// <summary>The UI root: holds the boss health bar controller.</summary>
public class GameUIRoot : BraveBehaviour
{
    static GameUIRoot instance;
    public GameUIBossHealthController bossController;

    public static GameUIRoot Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("GameUIRoot");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<GameUIRoot>();
                instance.bossController = go.AddComponent<GameUIBossHealthController>();
            }
            return instance;
        }
    }
}

/// <summary>The screen's post-processing: records freeze frames.</summary>
public class Pixelator : BraveBehaviour
{
    static Pixelator instance;
    public readonly List<KeyValuePair<float, float>> FreezeFrames = new List<KeyValuePair<float, float>>();

    public static Pixelator Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("Pixelator");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Pixelator>();
            }
            return instance;
        }
    }

    public void TimedFreezeFrame(float duration, float holdDuration) { FreezeFrames.Add(new KeyValuePair<float, float>(duration, holdDuration)); }
}

/// <summary>Sticky friction (brief slow-downs on hits): records the requests.</summary>
public class StickyFrictionManager : BraveBehaviour
{
    static StickyFrictionManager instance;
    public readonly List<float> Requests = new List<float>();

    public static StickyFrictionManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("StickyFrictionManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<StickyFrictionManager>();
            }
            return instance;
        }
    }

    public void RegisterCustomStickyFriction(float length, float fadeInTime, bool deferred, bool ignoreTimeScale) { Requests.Add(length); }
}

public class Vibration
{
    public enum Strength { Medium }
}

[Serializable]
public class ScreenShakeSettings
{
    public enum VibrationType { Simple }

    public float time;
    public Vibration.Strength simpleVibrationStrength;
    public VibrationType vibrationType;
}

public enum ViewportType { Gameplay }
public enum VectorConversions { Round, Floor }

public static class BraveTime
{
    public static float DeltaTime { get { return Time.deltaTime; } }
}

public static class BraveMathCollege
{
    /// <summary>The vector of that length at that angle in degrees (0 is right, 90 up).</summary>
    public static Vector2 DegreesToVector(float angle, float magnitude = 1f)
    {
        float r = angle * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(r), Mathf.Sin(r)) * magnitude;
    }
    /// <summary>The same angle in (-180, 180].</summary>
    public static float ClampAngle180(float angle)
    {
        angle = ClampAngle360(angle);
        return angle > 180f ? angle - 360f : angle;
    }
    /// <summary>The same angle in [0, 360).</summary>
    public static float ClampAngle360(float angle)
    {
        angle %= 360f;
        if (angle < 0f) angle += 360f;
        return angle >= 360f ? 0f : angle;
    }
    /// <summary>
    /// The index-th value of a low-discrepancy sequence in [0, 1) (base-2 radical inverse):
    /// consecutive indices spread evenly, e.g. 1, 2, 3 give 0.5, 0.25, 0.75.
    /// </summary>
    public static float GetLowDiscrepancyRandom(int index)
    {
        uint n = (uint)index;
        float result = 0f, f = 0.5f;
        while (n > 0) { if ((n & 1) != 0) result += f; n >>= 1; f *= 0.5f; }
        return result;
    }
    /// <summary>Whether the angle lies in the sweep from startAngle over sweepAngle degrees (negative sweeps clockwise).</summary>
    public static bool IsAngleWithinSweepArea(float testAngle, float startAngle, float sweepAngle)
    {
        if (Math.Abs(sweepAngle) >= 360f) return true;
        return sweepAngle >= 0f
            ? ClampAngle360(testAngle - startAngle) <= sweepAngle
            : ClampAngle360(startAngle - testAngle) <= -sweepAngle;
    }
}

/// <summary>The game's extension methods on Unity's vectors, objects and transforms.</summary>
public static class BraveUnityExtensions
{
    /// <summary>The angle of the vector in degrees (0 is right, 90 up).</summary>
    public static float ToAngle(this Vector2 v) { return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg; }
    public static Vector2 XY(this Vector3 v) { return new Vector2(v.x, v.y); }
    public static Vector3 WithY(this Vector3 v, float y) { return new Vector3(v.x, y, v.z); }
    /// <summary>(x, y, y): the depth follows the height, as the game sorts sprites.</summary>
    public static Vector3 ToVector3ZisY(this Vector2 v, float offset = 0f) { return new Vector3(v.x, v.y, v.y + offset); }
    /// <summary>(x, y, z).</summary>
    public static Vector3 ToVector3ZUp(this Vector2 v, float z = 0f) { return new Vector3(v.x, v.y, z); }
    /// <summary>(x, y, z), as its caller subtracts it from a cell's ToCenterVector3(z).</summary>
    public static Vector3 ToVector3XUp(this Vector2 v, float z = 0f) { return new Vector3(v.x, v.y, z); }
    public static Vector2 PositionVector2(this Transform t) { return t.position; }

    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        var c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }
    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform) child.gameObject.SetLayerRecursively(layer);
    }
}

namespace Alexandria.Misc
{
    /// <summary>General helpers that the plug-in reaches through Alexandria.Misc.</summary>
    public static class BraveUtility
    {
        /// <summary>
        /// The world rectangle the gameplay camera shows. The stand-in has no camera: the host may
        /// set it; ViewportToWorldpoint maps (0,0)-(1,1) onto it.
        /// </summary>
        public static Rect GameplayViewWorldRect = new Rect(-15f, -8.5f, 30f, 17f);

        public static bool RandomBool() { return UnityEngine.Random.value < 0.5f; }
        /// <summary>An angle in degrees in [0, 360).</summary>
        public static float RandomAngle() { return UnityEngine.Random.Range(0f, 360f) % 360f; }
        /// <summary>Shuffles the list in place.</summary>
        public static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T t = list[i]; list[i] = list[j]; list[j] = t;
            }
        }
        /// <summary>Turns the particle system's emission on or off (kept, nothing is emitted).</summary>
        public static void EnableEmission(ParticleSystem particleSystem, bool enabled)
        {
            if (particleSystem != null) particleSystem.enableEmission = enabled;
        }
        public static Vector2 ViewportToWorldpoint(Vector2 viewportPos, ViewportType viewportType)
        {
            var r = GameplayViewWorldRect;
            return new Vector2(r.x + viewportPos.x * r.width, r.y + viewportPos.y * r.height);
        }
    }
}
