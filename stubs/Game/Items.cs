// Stand-in for the game's items: pickups and their database, guns and their projectile modules,
// projectiles and their modifiers. Explosions, goop and loot are in ItemsEffects.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Something the player can pick up; its id is the index in PickupObjectDatabase.</summary>
public class PickupObject : BraveBehaviour
{
    public enum ItemQuality { EXCLUDED, C, A, S }

    /// <summary>-1 until the object is registered in PickupObjectDatabase.</summary>
    public int PickupObjectId = -1;
    public ItemQuality quality;
    public bool RespawnsIfPitfall;
}

/// <summary>
/// The game's pickup database: Objects is indexed by PickupObjectId (unused ids hold null). The
/// base game's items are put in with Register at their ids, the project's with Add.
/// </summary>
public class PickupObjectDatabase
{
    public static PickupObjectDatabase Instance = new PickupObjectDatabase();

    public List<PickupObject> Objects = new List<PickupObject>();

    /// <summary>The pickup with that id, or null.</summary>
    public static PickupObject GetById(int id)
    {
        if (id < 0 || id >= Instance.Objects.Count) return null;
        return Instance.Objects[id];
    }

    /// <summary>Puts a pickup in at a given id (the base game's items).</summary>
    public static void Register(PickupObject pickup, int id)
    {
        while (Instance.Objects.Count <= id) Instance.Objects.Add(null);
        Instance.Objects[id] = pickup;
        pickup.PickupObjectId = id;
    }

    /// <summary>Gives the pickup the next free id (after every used one) and puts it in.</summary>
    public static int Add(PickupObject pickup)
    {
        int id = Instance.Objects.Count;
        Register(pickup, id);
        return id;
    }
}

public static class GlobalItemIds
{
    /// <summary>Set by the base game's content; -1 matches no registered pickup.</summary>
    public static int UnfinishedGun = -1;
    public static int FinishedGun = -1;
}

public enum GunClass { PISTOL, SHOTGUN, EXPLOSIVE, POISON, FIRE }
public enum GunHandedness { OneHanded, TwoHanded }
public enum WeaponType { BulletScript }

public class GameUIAmmoType
{
    public enum AmmoType { CUSTOM }
}

public class Gun : PickupObject
{
    /// <summary>The gun's modules when it has several; DefaultModule is the first of them.</summary>
    public ProjectileVolley Volley;
    public ProjectileModule singleModule;
    public ProjectileModule DefaultModule
    {
        get { return Volley != null && Volley.projectiles.Count > 0 ? Volley.projectiles[0] : singleModule; }
    }

    public int ammo;
    public int maxAmmo;
    public bool InfiniteAmmo;
    public float reloadTime;
    public GunClass gunClass;
    public GunHandedness gunHandedness;
    public string gunSwitchGroup;
    public string idleAnimation;
    public string shootAnimation;
    public string reloadAnimation;
    public VFXPool muzzleFlashEffects;
    public Transform muzzleOffset;
    public Transform barrelOffset;
}

[Serializable]
public class ProjectileVolley
{
    public List<ProjectileModule> projectiles = new List<ProjectileModule>();
}

[Serializable]
public class ProjectileModule
{
    public enum ShootStyle { SemiAutomatic, Automatic }
    public enum ProjectileSequenceStyle { Random }

    [Serializable]
    public class ChargeProjectile
    {
        public float ChargeTime;
        public Projectile Projectile;
    }

    public List<Projectile> projectiles = new List<Projectile>();
    public List<ChargeProjectile> chargeProjectiles = new List<ChargeProjectile>();
    public ShootStyle shootStyle;
    public ProjectileSequenceStyle sequenceStyle;
    public int ammoCost = 1;
    public float cooldownTime;
    public int numberOfShotsInClip;
    public float angleVariance;
    public GameUIAmmoType.AmmoType ammoType;
    public string customAmmoType;
}

[Serializable]
public class ProjectileData
{
    public float damage;
    public float speed;
    public float range;
    public float force;
    public bool UsesCustomAccelerationCurve;
    public AnimationCurve AccelerationCurve;
}

/// <summary>The effects a projectile leaves where it hits or dies.</summary>
[Serializable]
public class ProjectileImpactVFXPool
{
    public VFXPool tileMapHorizontal;
    public VFXPool tileMapVertical;
    public VFXPool enemy;
    public VFXPool deathAny;
}

[Serializable]
public class BulletScriptSettings
{
    public bool surviveRigidbodyCollisions;
    public bool surviveTileCollisions;
    public bool preventPooling;
}

/// <summary>
/// A projectile's data and state. Started, it sets off the way it faces and flies along Direction
/// at Speed (baseData's speed, times its custom acceleration curve at the seconds flown), unless a
/// bullet script moves it. The host raises the hits: HitEnemy handles one as the game does; DieInAir ends it.
/// </summary>
public class Projectile : BraveBehaviour
{
    public ProjectileData baseData = new ProjectileData();
    public ProjectileImpactVFXPool hitEffects = new ProjectileImpactVFXPool();
    public BulletScriptSettings BulletScriptSettings = new BulletScriptSettings();

    public GameActor Owner;
    public SpeculativeRigidbody Shooter;

    public bool collidesWithEnemies = true;
    public bool collidesWithPlayer = true;
    public bool pierceMinorBreakables;
    public bool shouldRotate;
    public float AdditionalScaleMultiplier = 1f;
    public string objectImpactEventName;
    public string enemyImpactEventName;
    public CoreDamageTypes damageTypes;
    public bool AppliesFire;
    public float FireApplyChance;
    public GameActorFireEffect fireEffect;
    public ParticleSystem ParticleTrail;

    /// <summary>The direction of flight (a unit vector) and the current speed.</summary>
    public Vector2 Direction = Vector2.right;
    public float Speed;
    /// <summary>Seconds during which the projectile passes through walls.</summary>
    public float IgnoreTileCollisionsTime;
    public bool HasSpawned;
    public bool HasDied;

    /// <summary>Raised by DieInAir before the projectile's object is destroyed.</summary>
    public event Action<Projectile> OnDestruction;
    /// <summary>Raised when the projectile hits an enemy: the enemy's rigidbody, and whether the hit killed it.</summary>
    public Action<Projectile, SpeculativeRigidbody, bool> OnHitEnemy;

    /// <summary>Seconds flown since Start.</summary>
    public float ElapsedTime;

    public void Start()
    {
        Direction = transform.right;
        if (!HasSpawned) OnSpawned();
    }

    public void Update()
    {
        if (GetComponent<BulletScriptRunner>()) return;
        ElapsedTime += Time.deltaTime;
        if (baseData.UsesCustomAccelerationCurve && baseData.AccelerationCurve != null) Speed = baseData.speed * baseData.AccelerationCurve.Evaluate(ElapsedTime);
        transform.position += (Vector3)(Direction * Speed * Time.deltaTime);
    }

    public void OnSpawned()
    {
        HasSpawned = true;
        UpdateSpeed();
    }

    /// <summary>Takes the current speed from baseData.</summary>
    public void UpdateSpeed()
    {
        Speed = baseData.speed;
    }

    public void UpdateCollisionMask() { }

    public void IgnoreTileCollisionsFor(float time)
    {
        IgnoreTileCollisionsTime = time;
    }

    public void SendInDirection(Vector2 direction, bool resetDistance, bool updateRotation = true)
    {
        Direction = direction.normalized;
        if (updateRotation) transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg);
    }

    /// <summary>Where a target moving at targetVelocity is when a shot from origin reaches it.</summary>
    public Vector2 GetPredictedTargetPosition(Vector2 targetCenter, Vector2 targetVelocity, Vector2? origin = null, float? overrideSpeed = null)
    {
        Vector2 from = origin ?? (Vector2)transform.position;
        float speed = overrideSpeed ?? baseData.speed;
        if (speed <= 0f) return targetCenter;
        return targetCenter + targetVelocity * (Vector2.Distance(from, targetCenter) / speed);
    }

    int m_enemiesHit;

    /// <summary>
    /// A hit on an enemy as the game handles it: the enemy takes baseData's damage, times GameManager's
    /// PierceDamageScaling once the projectile has hit others; a hit that does not kill sets it on fire
    /// by FireApplyChance when AppliesFire; OnHitEnemy is raised; the projectile goes on while it can pierce.
    /// </summary>
    public void HitEnemy(SpeculativeRigidbody enemy)
    {
        float damage = baseData.damage;
        float[] scaling = GameManager.Instance.PierceDamageScaling;
        if (m_enemiesHit > 0) damage *= scaling[Mathf.Clamp(m_enemiesHit - 1, 0, scaling.Length - 1)];
        m_enemiesHit++;
        enemy.healthHaver.ApplyDamage(damage, Direction, name, damageTypes);
        bool killed = enemy.healthHaver.IsDead;
        if (AppliesFire && !killed && enemy.aiActor && UnityEngine.Random.value < FireApplyChance) enemy.aiActor.ApplyEffect(fireEffect, 1f, this);
        OnHitEnemy?.Invoke(this, enemy, killed);
        var pierce = GetComponent<PierceProjModifier>();
        if (!pierce || pierce.penetration-- <= 0) DieInAir();
    }

    /// <summary>Ends the projectile where it is: raises OnDestruction and destroys its object.</summary>
    public void DieInAir(bool suppressInAirEffects = false, bool allowActorSpawns = true, bool allowProjectileSpawns = true, bool killedEarly = false)
    {
        if (HasDied) return;
        HasDied = true;
        OnDestruction?.Invoke(this);
        Destroy(gameObject);
    }
}

/// <summary>A projectile thrown in an arc: height follows startingZSpeed and gravity.</summary>
public class ArcProjectile : Projectile
{
    public float startingHeight;
    public float startingZSpeed;
    public float gravity;

    /// <summary>Time until the height, starting at startingHeight, falls back to 0.</summary>
    public float GetTimeInFlight()
    {
        if (gravity <= 0f) return startingZSpeed > 0f ? float.PositiveInfinity : 0f;
        float disc = startingZSpeed * startingZSpeed + 2f * gravity * startingHeight;
        if (disc < 0f) return 0f;
        return (startingZSpeed + (float)Math.Sqrt(disc)) / gravity;
    }

    /// <summary>Aims at the target and sets the speed that covers the distance in the flight time.</summary>
    public void AdjustSpeedToHit(Vector2 target)
    {
        Vector2 delta = target - (Vector2)transform.position;
        SendInDirection(delta, false);
        float time = GetTimeInFlight();
        if (time > 0f && !float.IsInfinity(time))
        {
            baseData.speed = delta.magnitude / time;
            UpdateSpeed();
        }
    }
}

public class ExplosiveModifier : BraveBehaviour
{
    public ExplosionData explosionData;
}

public class BounceProjModifier : BraveBehaviour
{
    public int numberOfBounces;
}

public class PierceProjModifier : BraveBehaviour
{
    public int penetration;
}

/// <summary>A rocket that flies to its target and explodes there.</summary>
public class SkyRocket : BraveBehaviour
{
    public SpeculativeRigidbody Target;
    public ExplosionData ExplosionData = new ExplosionData();
    public GameObject LandingTargetSprite;
}

public class ThreeWishesBuff : BraveBehaviour
{
    public GameObject OverheadVFX;
}

[Serializable]
public class GameActorEffect { }

[Serializable]
public class GameActorFireEffect : GameActorEffect { }

public class MachoBraceItem : PickupObject
{
    public GameObject DustUpVFX;
}

public class BulletStatusEffectItem : PickupObject
{
    public GameActorFireEffect FireModifierEffect;
}

public class RandomProjectileReplacementItem : PickupObject
{
    public string ReplacementAudioEvent;
}

public class ChallengeManager : BraveBehaviour
{
    public List<ChallengeDataEntry> PossibleChallenges = new List<ChallengeDataEntry>();
}

[Serializable]
public class ChallengeDataEntry
{
    public ChallengeModifier challenge;
}

public class ChallengeModifier : BraveBehaviour { }

public class SkyRocketChallengeModifier : ChallengeModifier
{
    public GameObject Rocket;
}
