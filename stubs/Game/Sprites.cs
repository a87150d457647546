// Stand-in for the game's sprites (tk2d): sprite collections and their definitions, sprites,
// animation libraries, clips and frames, and the animator that plays clips frame by frame.
// Effects, lights, sound and screen helpers are in SpritesEffects.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>One sprite of a collection: its corners in local units, material and attach points.</summary>
[Serializable]
public class tk2dSpriteDefinition
{
    [Serializable]
    public class AttachPoint
    {
        public string name = "";
        public Vector3 position;
        public float angle;
    }

    public string name = "";
    /// <summary>The corners: bottom left, bottom right, top left, top right.</summary>
    public Vector3 position0, position1, position2, position3;
    public Material material, materialInst;
    public int materialId;
    public AttachPoint[] attachPoints = new AttachPoint[0];

    /// <summary>A blank sprite of width by height units, its bottom left at the origin.</summary>
    public static tk2dSpriteDefinition Blank(string name, float width, float height)
    {
        return new tk2dSpriteDefinition
        {
            name = name,
            position0 = new Vector3(0, 0, 0),
            position1 = new Vector3(width, 0, 0),
            position2 = new Vector3(0, height, 0),
            position3 = new Vector3(width, height, 0),
        };
    }

    /// <summary>The box around the four corners.</summary>
    public Bounds GetBounds()
    {
        var pts = new[] { position0, position1, position2, position3 };
        var min = new Vector3(pts.Min(p => p.x), pts.Min(p => p.y), pts.Min(p => p.z));
        var max = new Vector3(pts.Max(p => p.x), pts.Max(p => p.y), pts.Max(p => p.z));
        return new Bounds((min + max) * 0.5f, max - min);
    }
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public string spriteCollectionName = "";
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
    public Material material;
    public Material[] materials = new Material[0];
    public Material[] materialInsts = new Material[0];

    public int Count { get { return spriteDefinitions.Length; } }

    /// <summary>The id of the first sprite of that name; -1 when there is none.</summary>
    public int GetSpriteIdByName(string name) { return GetSpriteIdByName(name, -1); }
    public int GetSpriteIdByName(string name, int defaultValue)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
        return defaultValue;
    }
    /// <summary>The sprite of that name; null when there is none.</summary>
    public tk2dSpriteDefinition GetSpriteDefinition(string name)
    {
        int id = GetSpriteIdByName(name);
        return id < 0 ? null : spriteDefinitions[id];
    }
    public bool IsValidSpriteId(int id) { return id >= 0 && id < spriteDefinitions.Length && spriteDefinitions[id] != null; }

    public void SetAttachPoints(int spriteId, tk2dSpriteDefinition.AttachPoint[] attachPoints) { spriteDefinitions[spriteId].attachPoints = attachPoints; }
}

/// <summary>
/// A sprite: which definition of which collection it shows, where it stands and how it is drawn.
/// Its world points are the shown definition's corners through its scale and the transform.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : BraveBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }
    public enum PerpendicularState { UNDEFINED, PERPENDICULAR, FLAT }

    public tk2dSpriteCollectionData collection;
    public int _spriteId;
    public Vector3 _scale = Vector3.one;
    public float m_heightOffGround;
    public PerpendicularState CachedPerpState = PerpendicularState.UNDEFINED;
    public bool ShouldDoTilt;
    public bool usesOverrideMaterial;
    public int SortingOrder;
    public tk2dBaseSprite attachParent;
    public List<tk2dBaseSprite> attachedRenderers = new List<tk2dBaseSprite>();
    public Color color = Color.white;

    public tk2dSpriteCollectionData Collection { get { return collection; } set { collection = value; } }
    public int spriteId { get { return _spriteId; } set { SetSprite(value); } }
    public Vector3 scale { get { return _scale; } set { _scale = value; } }
    public bool FlipX { get { return _scale.x < 0; } set { if (value != FlipX) _scale.x = -_scale.x; } }
    public bool FlipY { get { return _scale.y < 0; } set { if (value != FlipY) _scale.y = -_scale.y; } }
    public float HeightOffGround { get { return m_heightOffGround; } set { m_heightOffGround = value; } }
    public bool IsPerpendicular
    {
        get { return CachedPerpState == PerpendicularState.PERPENDICULAR; }
        set { CachedPerpState = value ? PerpendicularState.PERPENDICULAR : PerpendicularState.FLAT; }
    }

    public void Awake()
    {
        ApplyMaterial();
    }

    /// <summary>Shows sprite id of the current collection; an id the collection lacks is ignored.</summary>
    public void SetSprite(int newSpriteId)
    {
        if (collection == null || !collection.IsValidSpriteId(newSpriteId))
        {
            Debug.LogWarning("tk2d: no sprite " + newSpriteId + " in " + (collection == null ? "no collection" : collection.spriteCollectionName));
            return;
        }
        _spriteId = newSpriteId;
        ApplyMaterial();
    }
    public void SetSprite(string spriteName)
    {
        int id = collection == null ? -1 : collection.GetSpriteIdByName(spriteName);
        if (id < 0) { Debug.LogWarning("tk2d: no sprite '" + spriteName + "'"); return; }
        SetSprite(id);
    }
    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        SetSprite(newSpriteId);
    }
    public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        collection = newCollection;
        SetSprite(spriteName);
    }

    public tk2dSpriteDefinition GetCurrentSpriteDef()
    {
        return collection != null && collection.IsValidSpriteId(_spriteId) ? collection.spriteDefinitions[_spriteId] : null;
    }

    /// <summary>The shown sprite's box in local space, scaled; an empty box with no sprite.</summary>
    public Bounds GetBounds()
    {
        var def = GetCurrentSpriteDef();
        if (def == null) return new Bounds(Vector3.zero, Vector3.zero);
        var b = def.GetBounds();
        var c = Vector3.Scale(b.center, _scale);
        var s = Vector3.Scale(b.size, _scale);
        return new Bounds(c, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
    }
    /// <summary>The same box: blank sprites are not trimmed.</summary>
    public Bounds GetUntrimmedBounds() { return GetBounds(); }

    Vector2 WorldPoint(float fx, float fy)
    {
        var b = GetBounds();
        var local = new Vector3(b.min.x + b.size.x * fx, b.min.y + b.size.y * fy, 0);
        return transform.TransformPoint(local);
    }
    public Vector2 WorldCenter { get { return WorldPoint(0.5f, 0.5f); } }
    public Vector2 WorldBottomLeft { get { return WorldPoint(0f, 0f); } }
    public Vector2 WorldBottomCenter { get { return WorldPoint(0.5f, 0f); } }
    public Vector2 WorldTopCenter { get { return WorldPoint(0.5f, 1f); } }

    /// <summary>Makes the other sprite drawn with this one: it becomes its attach parent.</summary>
    public void AttachRenderer(tk2dBaseSprite attachment)
    {
        if (attachment == null) return;
        if (!attachedRenderers.Contains(attachment)) attachedRenderers.Add(attachment);
        attachment.attachParent = this;
    }

    /// <summary>Depth sorting: nothing is drawn, so nothing to do.</summary>
    public void UpdateZDepth() { }

    /// <summary>Gives the renderer the shown sprite's material, unless the sprite keeps its own.</summary>
    void ApplyMaterial()
    {
        if (usesOverrideMaterial || gameObject == null) return;
        var def = GetCurrentSpriteDef();
        var mat = def == null ? null : def.materialInst ?? def.material ?? collection.material;
        var r = gameObject.GetComponent<Renderer>();
        if (mat != null && r != null) r.sharedMaterial = mat;
    }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dTiledSprite : tk2dBaseSprite
{
    /// <summary>The tiled area in pixels.</summary>
    public Vector2 dimensions = new Vector2(16, 16);
    public void ForceRotationRebuild() { }
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    /// <summary>The first clip of that name; null when there is none.</summary>
    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        int id = GetClipIdByName(name);
        return id < 0 ? null : clips[id];
    }
    /// <summary>The index of the first clip of that name; -1 when there is none.</summary>
    public int GetClipIdByName(string name)
    {
        for (int i = 0; i < clips.Length; i++)
            if (clips[i] != null && clips[i].name == name) return i;
        return -1;
    }
    public tk2dSpriteAnimationClip GetClipById(int id) { return id >= 0 && id < clips.Length ? clips[id] : null; }
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    public enum WrapMode { Loop, LoopSection, Once, PingPong, Single }

    public string name = "";
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    /// <summary>For LoopSection: the frame the loop goes back to.</summary>
    public int loopStart;
    public WrapMode wrapMode = WrapMode.Loop;

    public tk2dSpriteAnimationFrame GetFrame(int frame) { return frames[frame]; }
    public bool Empty { get { return frames == null || frames.Length == 0; } }
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
    /// <summary>Set when the frame raises AnimationEventTriggered as it is shown.</summary>
    public bool triggerEvent;
    public string eventInfo = "";
    /// <summary>A sound event posted as the frame is shown (with triggerEvent).</summary>
    public string eventAudio = "";
    public bool groundedFrame = true;
}

/// <summary>
/// Plays clips of its library over their frames in Update, at the clip's fps per Time.deltaTime:
/// Loop and LoopSection wrap, PingPong goes back and forth, Once stops on the last frame and
/// raises AnimationCompleted, Single shows frame 0. Each frame shown sets the sprite and, when
/// the frame carries an event, raises AnimationEventTriggered (frame 0 already in Play).
/// </summary>
public class tk2dSpriteAnimator : BraveBehaviour
{
    public tk2dSpriteAnimation library;
    public int defaultClipId;
    public bool playAutomatically;
    public bool ignoreTimeScale;
    public bool AlwaysIgnoreTimeScale;
    public bool AnimateDuringBossIntros;
    public bool alwaysUpdateOffscreen;
    public tk2dSpriteAnimationClip currentClip;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

    public bool playing;
    public float clipTime;
    public int currentFrame = -1;
    public bool destroyOnCompletion;

    public tk2dSpriteAnimation Library { get { return library; } set { library = value; } }
    public int DefaultClipId { get { return defaultClipId; } set { defaultClipId = value; } }
    public tk2dSpriteAnimationClip DefaultClip { get { return library == null ? null : library.GetClipById(defaultClipId); } }
    public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }
    public bool IsPlaying(string name) { return playing && currentClip != null && currentClip.name == name; }
    public bool IsPlaying(tk2dSpriteAnimationClip clip) { return playing && currentClip == clip && clip != null; }

    public tk2dSpriteAnimationClip GetClipByName(string name) { return library == null ? null : library.GetClipByName(name); }
    public int GetClipIdByName(string name) { return library == null ? -1 : library.GetClipIdByName(name); }

    public void Start()
    {
        if (playAutomatically && !playing) Play(DefaultClip);
    }

    /// <summary>Plays the current clip, else the default clip.</summary>
    public void Play() { Play(currentClip ?? DefaultClip); }
    /// <summary>Plays the clip of that name; an unknown name changes nothing.</summary>
    public void Play(string name)
    {
        var clip = GetClipByName(name);
        if (clip == null) { Debug.LogWarning("tk2d: no clip '" + name + "' in " + (library == null ? "no library" : library.name)); return; }
        Play(clip);
    }
    /// <summary>Starts the clip at its frame 0; a clip already playing goes on.</summary>
    public void Play(tk2dSpriteAnimationClip clip)
    {
        if (clip == null) return;
        if (playing && currentClip == clip) return;
        currentClip = clip;
        playing = true;
        clipTime = 0f;
        currentFrame = -1;
        if (clip.Empty) { playing = false; return; }
        ShowFrame(0);
    }
    /// <summary>Plays the clip of that name and destroys the object when it ends.</summary>
    public void PlayAndDestroyObject(string name = "")
    {
        destroyOnCompletion = true;
        if (string.IsNullOrEmpty(name)) Play(); else Play(name);
        if (!playing) Destroy(gameObject);
    }
    public void Stop() { playing = false; }
    public void StopAndResetFrameToDefault()
    {
        playing = false;
        var clip = DefaultClip;
        currentClip = clip;
        clipTime = 0f;
        currentFrame = -1;
        if (clip != null && !clip.Empty) SetSpriteOf(clip.frames[0]);
    }

    public void Update()
    {
        if (!playing || currentClip == null || currentClip.Empty) return;
        var clip = currentClip;
        int n = clip.frames.Length;
        clipTime += Time.deltaTime * clip.fps;
        // A small allowance, so that frame steps that add up to a whole frame reach it.
        int index = (int)Math.Floor(clipTime + 1e-4f);
        switch (clip.wrapMode)
        {
            case tk2dSpriteAnimationClip.WrapMode.Single:
                return;
            case tk2dSpriteAnimationClip.WrapMode.Once:
                if (index >= n)
                {
                    Advance(n - 1);
                    if (currentClip != clip) return;
                    playing = false;
                    AnimationCompleted?.Invoke(this, clip);
                    if (destroyOnCompletion && gameObject) Destroy(gameObject);
                    return;
                }
                Advance(index);
                return;
            case tk2dSpriteAnimationClip.WrapMode.LoopSection:
            {
                int start = Mathf.Clamp(clip.loopStart, 0, n - 1);
                if (index >= n) index = start + (index - start) % (n - start);
                ShowIfChanged(index);
                return;
            }
            case tk2dSpriteAnimationClip.WrapMode.PingPong:
            {
                int period = Math.Max(1, 2 * n - 2);
                int k = index % period;
                ShowIfChanged(k < n ? k : period - k);
                return;
            }
            default:
                ShowIfChanged(index % n);
                return;
        }
    }

    /// <summary>Shows every frame from the current one up to index, so no event is skipped.</summary>
    void Advance(int index)
    {
        var clip = currentClip;
        for (int f = currentFrame + 1; f <= index && playing && currentClip == clip; f++) ShowFrame(f);
    }

    void ShowIfChanged(int index)
    {
        if (index != currentFrame) ShowFrame(index);
    }

    void ShowFrame(int index)
    {
        var clip = currentClip;
        currentFrame = index;
        var frame = clip.frames[index];
        if (frame == null) return;
        SetSpriteOf(frame);
        if (frame.triggerEvent)
        {
            if (!string.IsNullOrEmpty(frame.eventAudio)) AkSoundEngine.PostEvent(frame.eventAudio, gameObject);
            AnimationEventTriggered?.Invoke(this, clip, index);
        }
    }

    void SetSpriteOf(tk2dSpriteAnimationFrame frame)
    {
        var s = GetComponent<tk2dBaseSprite>();
        if (s == null) return;
        var data = frame.spriteCollection ?? s.collection;
        if (data != null && data.IsValidSpriteId(frame.spriteId)) s.SetSprite(data, frame.spriteId);
    }
}

/// <summary>Destroys its object when its animator's clip completes.</summary>
public class SpriteAnimatorKiller : BraveBehaviour
{
    public tk2dSpriteAnimator animator;

    public void Start()
    {
        if (animator == null) animator = GetComponent<tk2dSpriteAnimator>();
        if (animator != null) animator.AnimationCompleted += OnCompleted;
    }

    void OnCompleted(tk2dSpriteAnimator a, tk2dSpriteAnimationClip clip)
    {
        if (gameObject) Destroy(gameObject);
    }
}

/// <summary>The game's helpers that edit an animator's clips.</summary>
public static class Tk2dSpriteAnimatorUtility
{
    /// <summary>Makes each listed frame of the clip post its sound event as it is shown.</summary>
    public static void AddSoundsToAnimationFrame(this tk2dSpriteAnimator animator, string clipName, Dictionary<int, string> frameAndSoundName)
    {
        var clip = NeedClip(animator, clipName);
        foreach (var pair in frameAndSoundName)
        {
            var frame = NeedFrame(clip, pair.Key);
            frame.eventAudio = pair.Value;
            frame.triggerEvent = true;
        }
    }

    /// <summary>Makes each listed frame of the clip raise an event with that info.</summary>
    public static void AddEventTriggersToAnimation(this tk2dSpriteAnimator animator, string clipName, Dictionary<int, string> frameAndEventName)
    {
        var clip = NeedClip(animator, clipName);
        foreach (var pair in frameAndEventName)
        {
            var frame = NeedFrame(clip, pair.Key);
            frame.eventInfo = pair.Value;
            frame.triggerEvent = true;
        }
    }

    static tk2dSpriteAnimationClip NeedClip(tk2dSpriteAnimator animator, string clipName)
    {
        var clip = animator.GetClipByName(clipName);
        if (clip == null) throw new InvalidOperationException("the animation library " + (animator.library == null ? "(none)" : animator.library.name) + " has no clip '" + clipName + "'");
        return clip;
    }

    static tk2dSpriteAnimationFrame NeedFrame(tk2dSpriteAnimationClip clip, int index)
    {
        if (index < 0 || index >= clip.frames.Length || clip.frames[index] == null)
            throw new InvalidOperationException("the clip '" + clip.name + "' has no frame " + index + " (it has " + clip.frames.Length + ")");
        return clip.frames[index];
    }
}
