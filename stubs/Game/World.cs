// Stand-in for the game's physical world: integer cell vectors, rigidbodies and their pixel
// colliders, collision data and layers, breakables, debris and spawning. No collision is solved:
// the host raises a collision by calling the event the game would raise. The dungeon (rooms,
// flows, cells) is in WorldDungeon.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dungeonator;

/// <summary>A cell position or a size in cells (or pixels), with integer maths.</summary>
[Serializable]
public struct IntVector2 : IEquatable<IntVector2>
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static IntVector2 Zero { get { return new IntVector2(0, 0); } }
    public static IntVector2 One { get { return new IntVector2(1, 1); } }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b) { return new IntVector2(a.x + b.x, a.y + b.y); }
    public static IntVector2 operator -(IntVector2 a, IntVector2 b) { return new IntVector2(a.x - b.x, a.y - b.y); }
    public static IntVector2 operator -(IntVector2 a) { return new IntVector2(-a.x, -a.y); }
    public static IntVector2 operator *(IntVector2 a, int d) { return new IntVector2(a.x * d, a.y * d); }
    public static IntVector2 operator *(int d, IntVector2 a) { return new IntVector2(a.x * d, a.y * d); }
    public static bool operator ==(IntVector2 a, IntVector2 b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(IntVector2 a, IntVector2 b) { return !(a == b); }

    public Vector2 ToVector2() { return new Vector2(x, y); }
    public Vector3 ToCenterVector3(float z) { return new Vector3(x + 0.5f, y + 0.5f, z); }

    public bool Equals(IntVector2 other) { return this == other; }
    public override bool Equals(object obj) { return obj is IntVector2 v && this == v; }
    public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}

/// <summary>Conversions between the float vectors and IntVector2.</summary>
public static class IntVector2Extensions
{
    /// <summary>Rounds each axis as the conversion names (Floor, else Round).</summary>
    public static IntVector2 ToIntVector2(this Vector2 v, VectorConversions conversion)
    {
        switch (conversion)
        {
            case VectorConversions.Floor: return new IntVector2(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
            default: return new IntVector2(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
        }
    }
}

public enum CollisionLayer
{
    PlayerCollider,
    PlayerHitBox,
    EnemyCollider,
    EnemyHitBox,
    Projectile,
    HighObstacle,
    LowObstacle,
}

public static class CollisionMask
{
    /// <summary>A bit mask with the bit of each layer set.</summary>
    public static int LayerToMask(params CollisionLayer[] layers)
    {
        int mask = 0;
        foreach (var layer in layers)
        {
            mask |= 1 << (int)layer;
        }
        return mask;
    }
}

public enum ColliderType { Any, Ground, HitBox }

/// <summary>One collision box of a rigidbody, in pixels (16 to a unit) from the body's transform.</summary>
[Serializable]
public class PixelCollider
{
    public enum PixelColliderGeneration { Manual, Tk2dPolygon, BagelCollider, Circle, Line }

    public bool Enabled = true;
    public CollisionLayer CollisionLayer;
    public bool IsTrigger;
    public PixelColliderGeneration ColliderGenerationMode;
    public bool BagleUseFirstFrameOnly;
    public string SpecifyBagelFrame;
    public int BagelColliderNumber;
    public int ManualOffsetX;
    public int ManualOffsetY;
    public int ManualWidth;
    public int ManualHeight;
    public int ManualDiameter;
    public int ManualLeftX;
    public int ManualLeftY;
    public int ManualRightX;
    public int ManualRightY;

    /// <summary>Size in pixels: the manual box, or the diameter for a circle; 0 otherwise.</summary>
    public IntVector2 PixelDimensions
    {
        get
        {
            switch (ColliderGenerationMode)
            {
                case PixelColliderGeneration.Manual: return new IntVector2(ManualWidth, ManualHeight);
                case PixelColliderGeneration.Circle: return new IntVector2(ManualDiameter, ManualDiameter);
                default: return IntVector2.Zero;
            }
        }
    }

    public bool IsHitBox { get { return CollisionLayer == CollisionLayer.EnemyHitBox || CollisionLayer == CollisionLayer.PlayerHitBox; } }
}

/// <summary>What the game passes to a collision handler; the host fills it when it raises one.</summary>
public class CollisionData
{
    public enum CollisionType { Rigidbody, TileMap, PathBlocker, MovementRestriction }

    public CollisionType collisionType;
    public SpeculativeRigidbody MyRigidbody;
    public SpeculativeRigidbody OtherRigidbody;
    public IntVector2 NewPixelsToMove;
}

/// <summary>
/// A body with pixel colliders. Its centres come from the transform and the colliders; collisions
/// are not solved here: the host raises the events. The calls that change collision behaviour
/// are recorded.
/// </summary>
public class SpeculativeRigidbody : BraveBehaviour
{
    public delegate void OnPreRigidbodyCollisionDelegate(SpeculativeRigidbody myRigidbody, PixelCollider myPixelCollider, SpeculativeRigidbody otherRigidbody, PixelCollider otherPixelCollider);

    public List<PixelCollider> PixelColliders = new List<PixelCollider>();
    public bool CollideWithOthers = true;
    public bool CollideWithTileMap = true;
    public Vector2 Velocity;

    public OnPreRigidbodyCollisionDelegate OnPreRigidbodyCollision;
    public Action<CollisionData> OnCollision;

    /// <summary>Bodies this one no longer collides with (RegisterSpecificCollisionException).</summary>
    public List<SpeculativeRigidbody> SpecificCollisionExceptions = new List<SpeculativeRigidbody>();
    /// <summary>Layer masks added by AddCollisionLayerIgnoreOverride and not yet removed.</summary>
    public List<int> CollisionLayerIgnoreOverrides = new List<int>();
    /// <summary>How many times Reinitialize was called.</summary>
    public int ReinitializeCount;

    /// <summary>The first enabled collider that is not a hitbox, else the first collider.</summary>
    public PixelCollider GroundPixelCollider
    {
        get
        {
            foreach (var c in PixelColliders)
            {
                if (c != null && c.Enabled && !c.IsHitBox) return c;
            }
            return PixelColliders.Count > 0 ? PixelColliders[0] : null;
        }
    }

    /// <summary>The first enabled hitbox collider, else the first collider.</summary>
    public PixelCollider HitboxPixelCollider
    {
        get
        {
            foreach (var c in PixelColliders)
            {
                if (c != null && c.Enabled && c.IsHitBox) return c;
            }
            return PixelColliders.Count > 0 ? PixelColliders[0] : null;
        }
    }

    public Vector2 UnitCenter { get { return GetUnitCenter(ColliderType.Any); } }

    /// <summary>
    /// The centre of the collider of that type in units: the transform position plus the
    /// collider's offset and half its size, in pixels / 16. Any uses the first collider; without
    /// colliders it is the transform position.
    /// </summary>
    public Vector2 GetUnitCenter(ColliderType type)
    {
        PixelCollider c;
        switch (type)
        {
            case ColliderType.HitBox: c = HitboxPixelCollider; break;
            case ColliderType.Ground: c = GroundPixelCollider; break;
            default: c = PixelColliders.Count > 0 ? PixelColliders[0] : null; break;
        }
        Vector2 origin = transform.position;
        if (c == null) return origin;
        IntVector2 size = c.PixelDimensions;
        return origin + new Vector2((c.ManualOffsetX + size.x / 2f) / 16f, (c.ManualOffsetY + size.y / 2f) / 16f);
    }

    public void Reinitialize() { ReinitializeCount++; }

    public void RegisterSpecificCollisionException(SpeculativeRigidbody specRigidbody)
    {
        if (!SpecificCollisionExceptions.Contains(specRigidbody)) SpecificCollisionExceptions.Add(specRigidbody);
    }

    public void AddCollisionLayerIgnoreOverride(int mask) { CollisionLayerIgnoreOverrides.Add(mask); }
    public void RemoveCollisionLayerIgnoreOverride(int mask) { CollisionLayerIgnoreOverrides.Remove(mask); }
}

/// <summary>The result of a raycast; Pool.Free releases it.</summary>
public class RaycastResult
{
    public float Distance;
    public Vector2 Normal;
    public SpeculativeRigidbody SpeculativeRigidbody;

    public static class Pool
    {
        public static void Free(ref RaycastResult result) { result = null; }
    }
}

/// <summary>The physics engine. It solves nothing: a raycast hits nothing.</summary>
public class PhysicsEngine : BraveBehaviour
{
    static PhysicsEngine instance;

    public static PhysicsEngine Instance
    {
        get
        {
            if (!instance)
            {
                var go = new GameObject("PhysicsEngine");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PhysicsEngine>();
            }
            return instance;
        }
    }

    /// <summary>The velocity a collision handler asks the engine to use after this slice.</summary>
    public static Vector2? PostSliceVelocity;

    public static Vector2 PixelToUnit(IntVector2 pixels) { return new Vector2(pixels.x / 16f, pixels.y / 16f); }

    public bool Raycast(Vector2 unitOrigin, Vector2 direction, float distance, out RaycastResult result, bool collideWithTiles = true, bool collideWithRigidbodies = true, int rayMask = int.MaxValue, CollisionLayer? sourceLayer = null, bool collideWithTriggers = false, Func<SpeculativeRigidbody, bool> rigidbodyExcluder = null, SpeculativeRigidbody ignoreRigidbody = null)
    {
        result = null;
        return false;
    }
}

/// <summary>A group of debris objects a breakable throws out when it breaks.</summary>
[Serializable]
public class ShardCluster
{
    public DebrisObject[] clusterObjects;
    public int minFromCluster;
    public int maxFromCluster;
    public float forceMultiplier = 1f;
    public Vector3 forceAxialMultiplier = Vector3.one;
    public float rotationMultiplier = 1f;

    /// <summary>
    /// Spawns minFromCluster..maxFromCluster of the cluster's objects at the position and
    /// launches each along the direction turned by an angle spread evenly over minAngle..maxAngle.
    /// </summary>
    public void SpawnShards(Vector3 position, Vector2 direction, float minAngle, float maxAngle, float verticalSpeed, float minMagnitude, float maxMagnitude)
    {
        if (clusterObjects == null || clusterObjects.Length == 0) return;
        int count = UnityEngine.Random.Range(minFromCluster, maxFromCluster + 1);
        int first = UnityEngine.Random.Range(0, clusterObjects.Length);
        for (int i = 0; i < count; i++)
        {
            DebrisObject prefab = clusterObjects[(first + i) % clusterObjects.Length];
            if (!prefab) continue;
            float angle = count > 1 ? Mathf.Lerp(minAngle, maxAngle, i / (float)(count - 1)) : (minAngle + maxAngle) / 2f;
            Vector2 flat = direction.normalized * UnityEngine.Random.Range(minMagnitude, maxMagnitude);
            Vector3 force = Quaternion.Euler(0f, 0f, angle) * new Vector3(flat.x, flat.y, verticalSpeed);
            force = Vector3.Scale(force, forceAxialMultiplier) * forceMultiplier;
            GameObject shard = SpawnManager.SpawnDebris(prefab.gameObject, position, Quaternion.identity);
            DebrisObject debris = shard ? shard.GetComponent<DebrisObject>() : null;
            if (debris) debris.Trigger(force, 0f, rotationMultiplier);
        }
    }
}

/// <summary>A small loose object thrown out by a break. Trigger records the launch.</summary>
public class DebrisObject : BraveBehaviour
{
    public float angularVelocity;
    public float angularVelocityVariance;
    public float inertialMass = 1f;
    public string audioEventName;
    public bool canRotate = true;
    public bool accurateDebris;

    public bool IsTriggered;
    public Vector3 StartingForce;
    public float StartingHeight;
    public float AngularVelocityModifier = 1f;

    /// <summary>
    /// Records the launch. The debris lies where it was placed (it is not flown); it only gets
    /// the height it starts from as its z.
    /// </summary>
    public void Trigger(Vector3 startingForce, float startingHeight, float angularVelocityModifier = 1f)
    {
        IsTriggered = true;
        StartingForce = startingForce;
        StartingHeight = startingHeight;
        AngularVelocityModifier = angularVelocityModifier;
        Vector3 p = transform.position;
        transform.position = new Vector3(p.x, p.y, startingHeight);
    }
}

/// <summary>Debris that drifts down (leaves).</summary>
public class WaftingDebrisObject : DebrisObject
{
    public float lifespanMin;
    public float lifespanMax;
    public Vector2 initialBurstDuration;
}

/// <summary>A small object that breaks in one hit (Break).</summary>
public class MinorBreakable : BraveBehaviour
{
    public enum BreakStyle { CONE, BURST, JET, WALL_DOWNWARD, CUSTOM }

    public bool goopsOnBreak;
    public GoopDefinition goopType;
    public float goopRadius;
    public string breakAnimName;
    public bool explodesOnBreak;
    public bool destroyOnBreak;

    public Action OnBreak;
    public Action OnBreakAnimationComplete;

    public bool IsBroken;

    /// <summary>
    /// Breaks it once: raises OnBreak, then OnBreakAnimationComplete (no animation is played),
    /// then destroys the object if destroyOnBreak. Goop and explosion are only the settings.
    /// </summary>
    public void Break() { Break(Vector2.zero); }

    public void Break(Vector2 direction)
    {
        if (IsBroken) return;
        IsBroken = true;
        if (OnBreak != null) OnBreak();
        if (OnBreakAnimationComplete != null) OnBreakAnimationComplete();
        if (destroyOnBreak && this) Destroy(gameObject);
    }
}

/// <summary>
/// A large object with hit points (a tree, a bush). ApplyDamage takes hit points; at zero, once
/// it has taken at least MinHits hits, it breaks: shards are spawned if spawnShards and OnBreak is
/// raised, and breakVfx's effects are left where it stood. The object itself stays; its OnBreak
/// handlers remove it.
/// </summary>
public class MajorBreakable : BraveBehaviour
{
    public float HitPoints = 100f;
    public int MinHits;
    /// <summary>When 0 or more, the damage an enemy's hit deals instead of its own.</summary>
    public int EnemyDamageOverride = -1;
    public bool HandlePathBlocking;
    public GameObject breakVfxParent;
    public VFXPool breakVfx;
    public bool spawnShards;
    public ShardCluster[] shardClusters;
    public MinorBreakable.BreakStyle shardBreakStyle;
    public bool distributeShards;
    public float minShardPercentSpeed = 0.05f;
    public float maxShardPercentSpeed = 0.3f;

    public Action OnBreak;
    public Action OnDamaged;

    public int HitCount;
    public bool IsDestroyed;

    public void ApplyDamage(float damage, Vector2 sourceDirection, bool isSourceEnemy, bool isExplosion = false, bool ForceDamageOverride = false)
    {
        if (IsDestroyed) return;
        if (isSourceEnemy && EnemyDamageOverride >= 0) damage = EnemyDamageOverride;
        HitCount++;
        HitPoints -= damage;
        if (OnDamaged != null) OnDamaged();
        if (HitPoints <= 0f && HitCount >= MinHits) Break(sourceDirection);
    }

    public void Break(Vector2 sourceDirection)
    {
        if (IsDestroyed) return;
        IsDestroyed = true;
        HitPoints = 0f;
        if (spawnShards)
        {
            Vector2 direction = sourceDirection == Vector2.zero ? Vector2.up : sourceDirection;
            SpawnShards(direction, -45f, 45f, 0.5f, minShardPercentSpeed, maxShardPercentSpeed);
        }
        if (breakVfx != null)
        {
            // What it leaves (a stump) stands where breakVfxParent is, on its own.
            Vector3 at = breakVfxParent ? breakVfxParent.transform.position : transform.position;
            foreach (var complex in breakVfx.effects)
                foreach (var vfx in complex.effects)
                    if (vfx != null && vfx.effect) SpawnManager.SpawnVFX(vfx.effect, at, Quaternion.identity);
        }
        if (OnBreak != null) OnBreak();
    }

    /// <summary>Spawns every cluster's shards at this object and launches them along direction.</summary>
    public void SpawnShards(Vector2 direction, float minAngle, float maxAngle, float verticalSpeed, float minMagnitude, float maxMagnitude)
    {
        if (shardClusters == null) return;
        Vector3 position = specRigidbody ? (Vector3)specRigidbody.UnitCenter : transform.position;
        foreach (var cluster in shardClusters)
        {
            if (cluster != null) cluster.SpawnShards(position, direction, minAngle, maxAngle, verticalSpeed, minMagnitude, maxMagnitude);
        }
    }
}

/// <summary>
/// An object hanging above the floor (objectSprite, m_currentHeight units up) that Fall drops to
/// where it started; landing breaks its MinorBreakable. Shakes are only the settings.
/// </summary>
public class HangingObjectController : BraveBehaviour
{
    public tk2dBaseSprite objectSprite;
    public float startingHeight;
    public bool destroyOnFinish;
    public bool DoesTriggerShake;
    public ScreenShakeSettings TriggerShake;
    public GameObject triggerObjectPrefab;
    public tk2dSpriteAnimator TriggerChainAnimator;

    public Transform m_objectTransform;
    public Vector3 m_cachedStartingPosition;
    public float m_currentHeight;
    public bool m_hasFallen;

    /// <summary>Fall speed in units per second squared.</summary>
    public const float Gravity = 30f;

    public void Awake()
    {
        m_currentHeight = startingHeight;
        if (objectSprite)
        {
            m_objectTransform = objectSprite.transform;
            m_cachedStartingPosition = m_objectTransform.position;
        }
    }

    public IEnumerator Fall()
    {
        if (m_hasFallen) yield break;
        m_hasFallen = true;
        float speed = 0f;
        while (m_currentHeight > 0f)
        {
            speed += Gravity * Time.deltaTime;
            m_currentHeight = Mathf.Max(0f, m_currentHeight - speed * Time.deltaTime);
            if (m_objectTransform) m_objectTransform.position = m_cachedStartingPosition + new Vector3(0f, m_currentHeight);
            yield return null;
        }
        MinorBreakable breakable = objectSprite ? objectSprite.GetComponent<MinorBreakable>() : null;
        if (breakable) breakable.Break();
        if (destroyOnFinish && this) Destroy(gameObject);
    }

}

/// <summary>Spawns copies of prefabs; a spawned copy is always active.</summary>
public class SpawnManager : BraveBehaviour
{
    public static class PoolManager
    {
        /// <summary>Takes an object out of the pools; nothing is pooled here.</summary>
        public static void Remove(Transform t) { }
    }

    static GameObject Spawn(GameObject prefab, Vector3? position, Quaternion? rotation)
    {
        if (!prefab) return null;
        GameObject copy = position.HasValue
            ? UnityEngine.Object.Instantiate(prefab, position.Value, rotation ?? Quaternion.identity)
            : UnityEngine.Object.Instantiate(prefab);
        if (!copy.activeSelf) copy.SetActive(true);
        return copy;
    }

    public static GameObject SpawnDebris(GameObject prefab, Vector3 position, Quaternion rotation) { return Spawn(prefab, position, rotation); }
    public static GameObject SpawnVFX(GameObject prefab, bool ignoresPools = false) { return Spawn(prefab, null, null); }
    public static GameObject SpawnVFX(GameObject prefab, Vector3 position, Quaternion rotation, bool ignoresPools = false) { return Spawn(prefab, position, rotation); }
    public static GameObject SpawnProjectile(GameObject prefab, Vector3 position, Quaternion rotation, bool ignoresPools = true) { return Spawn(prefab, position, rotation); }
}

/// <summary>
/// Turns a scene object into a template: inactive, kept across loads. A copy of a template is
/// active, also where the template is a child in the copied tree (Instantiate asks IsFakePrefab).
/// </summary>
public static class FakePrefab
{
    static readonly HashSet<GameObject> existing = new HashSet<GameObject>();

    public static void MarkAsFakePrefab(GameObject obj)
    {
        obj.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(obj);
        existing.Add(obj);
    }

    public static bool IsFakePrefab(UnityEngine.Object obj) { return obj is GameObject g && existing.Contains(g); }
}

/// <summary>A condition for an encounter to appear; none is checked here.</summary>
[Serializable]
public class DungeonPrerequisite { }
