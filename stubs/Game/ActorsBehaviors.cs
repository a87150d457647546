// Stand-in for the game's enemy AI: the behaviour speculator and the behaviours it lists (targeting,
// movement, attacks, overrides), and the intro and engage doers of bosses and enemies. The AI's
// choice of attack is not rebuilt: behaviours hold the values set on them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Holds an enemy's behaviours by kind, and the target they share.</summary>
public class BehaviorSpeculator : BraveBehaviour
{
    public List<TargetBehaviorBase> TargetBehaviors = new List<TargetBehaviorBase>();
    public List<MovementBehaviorBase> MovementBehaviors = new List<MovementBehaviorBase>();
    public List<AttackBehaviorBase> AttackBehaviors = new List<AttackBehaviorBase>();
    public List<OverrideBehaviorBase> OverrideBehaviors = new List<OverrideBehaviorBase>();
    public List<BehaviorBase> OtherBehaviors = new List<BehaviorBase>();

    public bool InstantFirstTick;
    public float TickInterval = 0.1f;
    public float PostAwakenDelay;
    public bool RemoveDelayOnReinforce;
    public bool OverrideStartingFacingDirection;
    public float StartingFacingDirection = -90f;
    public bool SkipTimingDifferentiator;
    public bool PreventMovement;
    public bool m_isInterrupted;

    public SpeculativeRigidbody TargetRigidbody { get; set; }
    public Vector2 TargetVelocity { get; set; }

    /// <summary>The first AttackBehaviorGroup among AttackBehaviors, or null.</summary>
    public AttackBehaviorGroup AttackBehaviorGroup
    {
        get
        {
            if (AttackBehaviors != null)
                foreach (var b in AttackBehaviors) if (b is AttackBehaviorGroup g) return g;
            return null;
        }
    }

    /// <summary>The attack that runs continuously, stepped once a frame until it finishes.</summary>
    public BehaviorBase m_activeContinuousBehavior;

    /// <summary>
    /// Runs an attack as the speculator does once it has chosen it (the choice is the host's here):
    /// connects it to this enemy, calls its Update, and steps it once a frame while it runs continuously.
    /// </summary>
    public BehaviorResult StartAttack(AttackBehaviorBase behavior)
    {
        if (m_activeContinuousBehavior != null) EndActiveBehavior();
        if (behavior.m_gameObject != gameObject)
        {
            behavior.Init(gameObject, aiActor, aiShooter);
            behavior.Start();
        }
        BehaviorResult result = behavior.Update();
        if (result == BehaviorResult.RunContinuous || result == BehaviorResult.RunContinuousInClass) m_activeContinuousBehavior = behavior;
        return result;
    }

    public void Update()
    {
        if (m_activeContinuousBehavior == null) return;
        if (m_activeContinuousBehavior.ContinuousUpdate() == ContinuousBehaviorResult.Finished) EndActiveBehavior();
    }

    void EndActiveBehavior()
    {
        BehaviorBase behavior = m_activeContinuousBehavior;
        m_activeContinuousBehavior = null;
        behavior.EndContinuousUpdate();
    }

    /// <summary>Stops the behaviours (ending the one that runs) and disables the speculator.</summary>
    public void InterruptAndDisable()
    {
        if (m_activeContinuousBehavior != null) EndActiveBehavior();
        m_isInterrupted = true;
        enabled = false;
    }
}

[Serializable]
public abstract class BehaviorBase
{
    public GameObject m_gameObject;
    public AIActor m_aiActor;
    public AIShooter m_aiShooter;
    public AIAnimator m_aiAnimator;
    public BehaviorSpeculator m_behaviorSpeculator;
    public bool m_updateEveryFrame;

    public virtual void Start() { }
    public virtual void Upkeep() { }
    public virtual bool IsOverridable() { return true; }
    public virtual BehaviorResult Update() { return BehaviorResult.Continue; }
    public virtual ContinuousBehaviorResult ContinuousUpdate() { return ContinuousBehaviorResult.Continue; }
    public virtual void EndContinuousUpdate() { }

    /// <summary>Connects the behaviour to its object and the components it uses.</summary>
    public virtual void Init(GameObject gameObject, AIActor aiActor, AIShooter aiShooter)
    {
        m_gameObject = gameObject;
        m_aiActor = aiActor;
        m_aiShooter = aiShooter;
        if (gameObject != null)
        {
            m_aiAnimator = gameObject.GetComponent<AIAnimator>();
            m_behaviorSpeculator = gameObject.GetComponent<BehaviorSpeculator>();
        }
    }

    /// <summary>Counts a timer down by the frame's time, not below 0.</summary>
    public void DecrementTimer(ref float timer, bool useCooldownFactor = false)
    {
        timer = Mathf.Max(0f, timer - Time.deltaTime);
    }
}

[Serializable] public abstract class MovementBehaviorBase : BehaviorBase { }
[Serializable] public abstract class TargetBehaviorBase : BehaviorBase { }
[Serializable] public abstract class OverrideBehaviorBase : BehaviorBase { }

[Serializable]
public abstract class AttackBehaviorBase : BehaviorBase
{
    public virtual bool IsReady() { return true; }
}

public enum BehaviorResult { Continue, SkipRemainingClassBehaviors, SkipAllRemainingBehaviors, RunContinuousInClass, RunContinuous }
public enum ContinuousBehaviorResult { Continue, Finished }

/// <summary>A group of attacks, each with a probability and a nickname.</summary>
[Serializable]
public class AttackBehaviorGroup : AttackBehaviorBase
{
    [Serializable]
    public class AttackGroupItem
    {
        public string NickName;
        public float Probability = 1f;
        public AttackBehaviorBase Behavior;
    }

    public List<AttackGroupItem> AttackBehaviors = new List<AttackGroupItem>();
}

/// <summary>An attack's timing, range and conditions. Cooldowns count down in Upkeep.</summary>
[Serializable]
public class BasicAttackBehavior : AttackBehaviorBase
{
    [Serializable]
    public class ResetCooldownOnDamage { }

    public static int m_arcCount;

    public float Cooldown;
    public float CooldownVariance;
    public float AttackCooldown;
    public float GlobalCooldown;
    public float InitialCooldown;
    public float InitialCooldownVariance;
    public string GroupName;
    public float GroupCooldown;
    public float MinRange;
    public float Range;
    public float MinWallDistance;
    public float MaxEnemiesInRoom;
    public float MinHealthThreshold;
    public float MaxHealthThreshold = 1f;
    public float[] HealthThresholds = new float[0];
    public bool AccumulateHealthThresholds = true;
    public ShootBehavior.FiringAreaStyle targetAreaStyle;
    public bool IsBlackPhantom;
    public ResetCooldownOnDamage resetCooldownOnDamage;
    public bool RequiresLineOfSight;
    public int MaxUsages;

    public float m_cooldownTimer;

    public override void Upkeep()
    {
        base.Upkeep();
        DecrementTimer(ref m_cooldownTimer);
    }

    public override bool IsReady() { return m_cooldownTimer <= 0f; }

    /// <summary>Starts the cooldown after an attack.</summary>
    public virtual void UpdateCooldowns() { m_cooldownTimer = Cooldown; }

    public virtual Vector2 GetOrigin(ShootBehavior.TargetAreaOrigin origin)
    {
        return m_aiActor ? (Vector2)m_aiActor.transform.position : Vector2.zero;
    }
}

[Serializable]
public class ShootBehavior : BasicAttackBehavior
{
    public enum State { Idle, WaitingForCharge, WaitingForTell, Firing, WaitingForPostAnim }
    public enum StopType { None, Charge, Tell, Attack, TellOnly }
    public enum TargetAreaOrigin { HitboxCenter, ShootPoint }

    [Serializable]
    public abstract class FiringAreaStyle
    {
        public TargetAreaOrigin targetAreaOrigin;
        public abstract bool TargetInFiringArea(Vector2 origin, Vector2 targetCenter);
        public abstract void DrawDebugLines(Vector2 origin, Vector2 targetCenter, AIActor actor);
    }

    public GameObject ShootPoint;
    public BulletScriptSelector BulletScript;
    public float LeadAmount;
    public StopType StopDuring;
    public bool ImmobileDuringStop;
    public bool HideGun;
    public bool MultipleFireEvents;
    public bool Uninterruptible;
    public string ChargeAnimation;
    public float ChargeTime;
    public string TellAnimation;
    public string FireAnimation;

    public BulletScriptSource m_bulletSource;

    /// <summary>
    /// When ready, fires BulletScript from ShootPoint (else the enemy) and plays FireAnimation; the
    /// tell and the charge are not waited for. Runs until the script has ended.
    /// </summary>
    public override BehaviorResult Update()
    {
        BehaviorResult result = base.Update();
        if (result != BehaviorResult.Continue || !IsReady()) return result;
        if (HideGun && m_aiShooter) m_aiShooter.ToggleGunAndHandRenderers(false, "ShootBulletScript");
        if (!string.IsNullOrEmpty(FireAnimation) && m_aiAnimator) m_aiAnimator.PlayUntilFinished(FireAnimation);
        m_bulletSource = FireScript(ShootPoint ? ShootPoint : m_gameObject, m_aiActor, BulletScript);
        m_updateEveryFrame = true;
        return BehaviorResult.RunContinuous;
    }

    public override ContinuousBehaviorResult ContinuousUpdate()
    {
        return m_bulletSource && !m_bulletSource.IsEnded ? ContinuousBehaviorResult.Continue : ContinuousBehaviorResult.Finished;
    }

    public override void EndContinuousUpdate()
    {
        base.EndContinuousUpdate();
        if (m_bulletSource) m_bulletSource.ForceStop();
        if (HideGun && m_aiShooter) m_aiShooter.ToggleGunAndHandRenderers(true, "ShootBulletScript");
        m_updateEveryFrame = false;
        UpdateCooldowns();
    }

    /// <summary>Runs the script on a BulletScriptSource of the object, with the enemy's bullet bank.</summary>
    public static BulletScriptSource FireScript(GameObject at, AIActor actor, BulletScriptSelector script)
    {
        var source = at.GetOrAddComponent<BulletScriptSource>();
        source.BulletManager = actor.bulletBank;
        source.BulletScript = script;
        source.Initialize();
        return source;
    }
}

[Serializable]
public class ShootGunBehavior : BasicAttackBehavior
{
    public float GroupCooldownVariance;
    public bool LineOfSight;
    public WeaponType WeaponType;
    public string OverrideBulletName;
    public BulletScriptSelector BulletScript;
    public bool FixTargetDuringAttack;
    public bool StopDuringAttack;
    public float LeadAmount;
    public float LeadChance = 1f;
    public bool RespectReload;
    public int MagazineCapacity = 1;
    public float ReloadSpeed = 1f;
    public bool EmptiesClip;
    public bool SuppressReloadAnim;
    public float TimeBetweenShots;
    public bool PreventTargetSwitching;
    public string OverrideAnimation;
    public string OverrideDirectionalAnimation;
    public bool HideGun;
    public bool UseLaserSight;
    public bool UseGreenLaser;
    public float PreFireLaserTime = -1f;
    public bool AimAtFacingDirectionWhenSafe;
    public int m_remainingAmmo;

    public BulletScriptSource m_bulletSource;

    /// <summary>
    /// When ready and its weapon is a bullet script, fires BulletScript from the shooter's bullet
    /// script point (else its gun's attach point, else the enemy) and runs until the script has ended.
    /// Shooting the gun itself is not rebuilt.
    /// </summary>
    public override BehaviorResult Update()
    {
        BehaviorResult result = base.Update();
        if (result != BehaviorResult.Continue || !IsReady() || WeaponType != WeaponType.BulletScript) return result;
        Transform at = m_aiShooter ? (m_aiShooter.bulletScriptAttachPoint ? m_aiShooter.bulletScriptAttachPoint : m_aiShooter.gunAttachPoint) : null;
        m_bulletSource = ShootBehavior.FireScript(at ? at.gameObject : m_gameObject, m_aiActor, BulletScript);
        m_updateEveryFrame = true;
        return BehaviorResult.RunContinuous;
    }

    public override ContinuousBehaviorResult ContinuousUpdate()
    {
        return m_bulletSource && !m_bulletSource.IsEnded ? ContinuousBehaviorResult.Continue : ContinuousBehaviorResult.Finished;
    }

    public override void EndContinuousUpdate()
    {
        base.EndContinuousUpdate();
        if (m_bulletSource) m_bulletSource.ForceStop();
        m_updateEveryFrame = false;
        UpdateCooldowns();
    }
}

[Serializable]
public class DashBehavior : BasicAttackBehavior
{
    public enum DashDirection { PerpendicularToTarget }

    public float dashDistance;
    public float dashTime;
    public bool enableShadowTrail;
    public DashDirection dashDirection;
    public bool warpDashAnimLength;
    public bool hideShadow;
    public bool fireAtDashStart;
    public BulletScriptSelector bulletScript;
    public GameObject ShootPoint;

    public float m_dashTimer;
    public Vector2 m_dashVelocity;

    public override BehaviorResult Update()
    {
        BehaviorResult result = base.Update();
        if (result != BehaviorResult.Continue || !IsReady()) return result;
        StartDash();
        m_updateEveryFrame = true;
        return BehaviorResult.RunContinuous;
    }

    /// <summary>
    /// Starts one dash of dashDistance over dashTime, to a random side of the line to the target,
    /// firing bulletScript from ShootPoint when fireAtDashStart is set.
    /// </summary>
    public void StartDash()
    {
        Vector2 toTarget = m_behaviorSpeculator && m_behaviorSpeculator.TargetRigidbody
            ? m_behaviorSpeculator.TargetRigidbody.UnitCenter - (Vector2)m_aiActor.transform.position
            : Vector2.right;
        Vector2 side = new Vector2(-toTarget.y, toTarget.x).normalized;
        if (UnityEngine.Random.value < 0.5f) side = -side;
        m_dashVelocity = side * (dashTime > 0f ? dashDistance / dashTime : 0f);
        m_dashTimer = dashTime;
        if (fireAtDashStart && bulletScript != null && ShootPoint) ShootBehavior.FireScript(ShootPoint, m_aiActor, bulletScript);
    }

    public override ContinuousBehaviorResult ContinuousUpdate()
    {
        float step = Mathf.Min(Time.deltaTime, m_dashTimer);
        m_aiActor.transform.position += (Vector3)(m_dashVelocity * step);
        m_dashTimer -= step;
        return m_dashTimer > 0f ? ContinuousBehaviorResult.Continue : ContinuousBehaviorResult.Finished;
    }

    public override void EndContinuousUpdate()
    {
        base.EndContinuousUpdate();
        m_updateEveryFrame = false;
        UpdateCooldowns();
    }
}

[Serializable]
public class SeekTargetBehavior : MovementBehaviorBase
{
    public bool StopWhenInRange = true;
    public float CustomRange = -1f;
    public bool LineOfSight = true;
    public bool ReturnToSpawn = true;
    public float SpawnTetherDistance;
    public float PathInterval = 0.25f;
    public bool SpecifyRange;
    public float MinActiveRange;
    public float MaxActiveRange;
    public bool ExternalCooldownSource;
}

[Serializable]
public class TargetPlayerBehavior : TargetBehaviorBase
{
    public float Radius = 10f;
    public bool LineOfSight = true;
    public bool ObjectPermanence = true;
    public float SearchInterval = 0.25f;
    public bool PauseOnTargetSwitch;
    public float PauseTime = 0.25f;
}

[Serializable]
public class ModifySpeedBehavior : OverrideBehaviorBase
{
    public float minSpeed;
    public float minSpeedDistance;
    public float maxSpeed;
    public float maxSpeedDistance;
}

/// <summary>The game's boss intro: what it plays and shows. The intro sequence itself is not rebuilt.</summary>
public class GenericIntroDoer : BraveBehaviour
{
    public enum TriggerType { PlayerEnteredRoom, BossTriggerZone }

    public TriggerType triggerType;
    public float initialDelay;
    public float cameraMoveSpeed;
    public AIAnimator specifyIntroAiAnimator;
    public string BossMusicEvent;
    public bool PreventBossMusic;
    public bool InvisibleBeforeIntroAnim;
    public string preIntroAnim;
    public string preIntroDirectionalAnim;
    public string introAnim;
    public string introDirectionalAnim;
    public bool continueAnimDuringOutro;
    public GameObject cameraFocus;
    public Vector2 roomPositionCameraFocus;
    public bool restrictPlayerMotionToRoom;
    public bool fusebombLock;
    public float AdditionalHeightOffset;
    public bool HideGunAndHand;
    public PortraitSlideSettings portraitSlideSettings;
    public bool SkipBossCard;
    public bool SkipFinalizeAnimation;
    public int cacheRegenerations;

    public bool IsIntroPlaying { get; private set; }
    bool m_triggered;

    public void RegenerateCache() { cacheRegenerations++; }

    public void Start()
    {
        if (triggerType == TriggerType.PlayerEnteredRoom)
        {
            var room = aiActor ? aiActor.ParentRoom : null;
            if (room != null) room.Entered += TriggerSequence;
        }
    }

    /// <summary>
    /// Runs the intro once, as the game does when its trigger fires: the specific intro doers hear
    /// the player walk in, the pre-intro plays for initialDelay, then the camera intro, the boss
    /// music and the intro animation; when it has played, the intro ends and the boss bar shows.
    /// </summary>
    public void TriggerSequence(PlayerController player)
    {
        if (m_triggered) return;
        m_triggered = IsIntroPlaying = true;
        StartCoroutine(Sequence(player));
    }

    IEnumerator Sequence(PlayerController player)
    {
        var specifics = GetComponents<SpecificIntroDoer>();
        var animators = new List<tk2dSpriteAnimator>();
        var animator = specifyIntroAiAnimator ? specifyIntroAiAnimator : aiAnimator;
        foreach (var s in specifics) s.PlayerWalkedIn(player, animators);
        if (!string.IsNullOrEmpty(preIntroAnim)) animator.PlayUntilCancelled(preIntroAnim);
        yield return new WaitForSeconds(initialDelay);
        foreach (var s in specifics) s.OnCameraIntro();
        foreach (var s in specifics) s.StartIntro(animators);
        if (!PreventBossMusic && !string.IsNullOrEmpty(BossMusicEvent)) AkSoundEngine.PostEvent(BossMusicEvent, gameObject);
        if (!string.IsNullOrEmpty(introAnim))
        {
            animator.PlayUntilFinished(introAnim);
            while (animator.IsPlaying(introAnim)) yield return null;
        }
        foreach (var s in specifics) s.EndIntro();
        animator.EndAnimation();
        if (aiActor) aiActor.HasBeenEngaged = true;
        GameUIRoot.Instance.bossController.RegisterBossHealthHaver(healthHaver);
        IsIntroPlaying = false;
    }
}

/// <summary>What the boss card shows.</summary>
[Serializable]
public class PortraitSlideSettings
{
    public string bossNameString;
    public string bossSubtitleString;
    public string bossQuoteString;
    public Texture bossArtSprite;
    public IntVector2 bossSpritePxOffset;
    public IntVector2 topLeftTextPxOffset;
    public IntVector2 bottomRightTextPxOffset;
    public Color bgColor;
}

/// <summary>A boss's own part of its intro; GenericIntroDoer calls it.</summary>
public class SpecificIntroDoer : BraveBehaviour
{
    public virtual void PlayerWalkedIn(PlayerController player, List<tk2dSpriteAnimator> animators) { }
    public virtual void StartIntro(List<tk2dSpriteAnimator> animators) { }
    public virtual void OnCameraIntro() { }
    public virtual void EndIntro() { }
}

/// <summary>An enemy's own way to engage (appear) when its room starts.</summary>
public class CustomEngageDoer : BraveBehaviour
{
    public bool m_isFinished;

    public virtual void StartIntro() { }
    public virtual bool IsFinished { get { return m_isFinished; } }
}
