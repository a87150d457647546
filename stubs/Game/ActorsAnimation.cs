// Stand-in for the game's animation of actors by name and facing direction (AIAnimator and
// DirectionalAnimation). The clips themselves are played by the object's tk2d sprite animator.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Clip names for the directions an animation can face.</summary>
[Serializable]
public class DirectionalAnimation
{
    public enum DirectionType { None, Single, TwoWayHorizontal, FourWayCardinal }
    public enum FlipType { None }

    public DirectionType Type;
    public string Prefix;
    public string[] AnimNames = new string[0];
    public FlipType[] Flipped = new FlipType[0];

    /// <summary>
    /// The clip for a facing angle in degrees: Single is the only name; TwoWayHorizontal is right, left;
    /// FourWayCardinal is back, right, front, left.
    /// </summary>
    public string GetClipName(float facingDirection)
    {
        if (AnimNames == null || AnimNames.Length == 0) return null;
        float a = Mathf.Repeat(facingDirection + 180f, 360f) - 180f;
        int i = 0;
        switch (Type)
        {
            case DirectionType.TwoWayHorizontal:
                i = (a > 90f || a < -90f) ? 1 : 0;
                break;
            case DirectionType.FourWayCardinal:
                if (a >= 45f && a <= 135f) i = 0;
                else if (a > -45f && a < 45f) i = 1;
                else if (a >= -135f && a <= -45f) i = 2;
                else i = 3;
                break;
        }
        return AnimNames[Mathf.Min(i, AnimNames.Length - 1)];
    }
}

/// <summary>
/// Plays an actor's animations by name: "idle", "move", or a named directional animation. The
/// requested name is recorded (IsPlaying reads it); the clip for the facing direction is played on
/// the object's tk2d sprite animator when there is one.
/// </summary>
public class AIAnimator : BraveBehaviour
{
    public enum FacingType { Default, Static }
    public enum HitStateType { Basic }

    public class AnimatorState
    {
        public enum StateEndType { None, Duration, UntilFinished, UntilCancelled, SpecialDuration }

        public string Name;
        public string ClipName;
        public StateEndType EndType;
        public float EndTime = -1f;
    }

    [Serializable]
    public class NamedDirectionalAnimation
    {
        public string name;
        public DirectionalAnimation anim;
    }

    public FacingType facingType;
    public HitStateType HitType;
    public float HitReactChance = 1f;
    public DirectionalAnimation IdleAnimation;
    public DirectionalAnimation MoveAnimation;
    public List<NamedDirectionalAnimation> OtherAnimations = new List<NamedDirectionalAnimation>();
    public AIAnimator ChildAnimator;
    public float FacingDirection;
    public bool LockFacingDirection;
    public string OverrideIdleAnimation;
    public string OverrideMoveAnimation;

    public AnimatorState m_currentState;
    public List<string> m_playedNames = new List<string>();
    public List<string> m_activeVfx = new List<string>();

    public void Start()
    {
        if (m_currentState == null) PlayIdle();
    }

    /// <summary>Goes back to idle once the current animation has ended (its time is up or its clip has played).</summary>
    public void Update()
    {
        if (m_currentState != null && !IsPlaying(m_currentState.Name)) EndAnimation();
    }

    public void Play(string name, AnimatorState.StateEndType endType = AnimatorState.StateEndType.UntilFinished, float duration = -1f, float warpClipDuration = -1f, bool skipChildAnimators = false, string variant = "")
    {
        var state = new AnimatorState { Name = name, EndType = endType };
        if (endType == AnimatorState.StateEndType.Duration && duration > 0f) state.EndTime = Time.time + duration;
        state.ClipName = ResolveClipName(name);
        m_currentState = state;
        m_playedNames.Add(name);
        PlayClip(state.ClipName);
        if (!skipChildAnimators && ChildAnimator && ChildAnimator != this) ChildAnimator.Play(name, endType, duration, warpClipDuration, true, variant);
    }

    public void PlayUntilFinished(string name, bool suppressHitStates = false, string overrideHitState = null, float warpClipDuration = -1f, bool skipChildAnimators = false)
    {
        Play(name, AnimatorState.StateEndType.UntilFinished, -1f, warpClipDuration, skipChildAnimators);
    }

    public void PlayUntilCancelled(string name, bool suppressHitStates = false, string overrideHitState = null, float warpClipDuration = -1f, bool skipChildAnimators = false)
    {
        Play(name, AnimatorState.StateEndType.UntilCancelled, -1f, warpClipDuration, skipChildAnimators);
    }

    /// <summary>Ends the current animation and goes back to idle.</summary>
    public void EndAnimation()
    {
        m_currentState = null;
        PlayIdle();
    }

    public void EndAnimationIf(string name)
    {
        if (IsPlaying(name)) EndAnimation();
    }

    /// <summary>
    /// Whether the named animation is the current one. One that plays until finished (or for the
    /// clip's own length) stops counting once the sprite animator no longer plays its clip.
    /// </summary>
    public bool IsPlaying(string name)
    {
        var s = m_currentState;
        if (s == null || string.IsNullOrEmpty(name) || s.Name != name) return false;
        if (s.EndTime >= 0f) return Time.time < s.EndTime;
        if (s.EndType == AnimatorState.StateEndType.UntilFinished || s.EndType == AnimatorState.StateEndType.Duration)
        {
            var playing = AnimatorIsPlaying(s.ClipName);
            if (playing.HasValue) return playing.Value;
        }
        return true;
    }

    public void PlayVfx(string name, Vector2? sourceNormal = null, Vector2? sourceVelocity = null, Vector2? position = null)
    {
        if (!string.IsNullOrEmpty(name) && !m_activeVfx.Contains(name)) m_activeVfx.Add(name);
    }

    public void StopVfx(string name) { m_activeVfx.Remove(name); }

    void PlayIdle()
    {
        var name = !string.IsNullOrEmpty(OverrideIdleAnimation) ? OverrideIdleAnimation : "idle";
        var clip = ResolveClipName(name);
        if (spriteAnimator != null && spriteAnimator.GetClipByName(clip) != null) PlayClip(clip);
    }

    /// <summary>The clip for a name: its named animation, idle or move (or their overrides), else the name itself.</summary>
    public string ResolveClipName(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        if (OtherAnimations != null)
            foreach (var n in OtherAnimations)
                if (n != null && n.name == name && n.anim != null) return n.anim.GetClipName(FacingDirection) ?? name;
        if (name == "idle")
        {
            if (!string.IsNullOrEmpty(OverrideIdleAnimation) && OverrideIdleAnimation != "idle") return ResolveClipName(OverrideIdleAnimation);
            if (IdleAnimation != null) return IdleAnimation.GetClipName(FacingDirection) ?? name;
        }
        if (name == "move")
        {
            if (!string.IsNullOrEmpty(OverrideMoveAnimation) && OverrideMoveAnimation != "move") return ResolveClipName(OverrideMoveAnimation);
            if (MoveAnimation != null) return MoveAnimation.GetClipName(FacingDirection) ?? name;
        }
        return name;
    }

    void PlayClip(string clipName)
    {
        if (spriteAnimator != null && !string.IsNullOrEmpty(clipName)) spriteAnimator.Play(clipName);
    }

    bool? AnimatorIsPlaying(string clipName)
    {
        if (spriteAnimator == null || string.IsNullOrEmpty(clipName)) return null;
        return spriteAnimator.IsPlaying(clipName);
    }

    /// <summary>The wrap mode of the clip the name plays; false when there is no such clip.</summary>
    public bool GetWrapType(string name, out tk2dSpriteAnimationClip.WrapMode wrapMode)
    {
        var clip = spriteAnimator != null ? spriteAnimator.GetClipByName(ResolveClipName(name)) : null;
        wrapMode = clip != null ? clip.wrapMode : tk2dSpriteAnimationClip.WrapMode.Loop;
        return clip != null;
    }
}
