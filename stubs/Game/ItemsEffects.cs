// Stand-in for the game's explosions, goop and loot: the calls are kept in readable static lists
// (nothing is drawn or simulated), and loot is placed where it is spawned or given to the player.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ExplosionData
{
    public GameObject effect;
    public bool useDefaultExplosion;
    public bool doDamage = true;
    public float damage;
    public float damageRadius;
    public float damageToPlayer;
    public bool forceUseThisRadius;
    public bool doForce = true;
    public float force;
    public float debrisForce;
    public float pushRadius;
    public bool preventPlayerForce;
    public bool doDestroyProjectiles;
    public bool doExplosionRing;
    public bool doScreenShake;
    public ScreenShakeSettings ss;
    public bool doStickyFriction;
    public bool breakSecretWalls;
    public float secretWallsRadius;
    public bool forcePreventSecretWallDamage;
    public bool usesComprehensiveDelay;
    public float comprehensiveDelay;
    public float explosionDelay;
    public bool IsChandelierExplosion;
    public bool isFreezeExplosion;
    public bool playDefaultSFX;
    public bool rotateEffectToNormal;
    public List<SpeculativeRigidbody> ignoreList = new List<SpeculativeRigidbody>();
}

public static class Exploder
{
    public struct ExplosionCall
    {
        public Vector3 Position;
        public ExplosionData Data;
    }

    /// <summary>Every Explode call, in order.</summary>
    public static readonly List<ExplosionCall> Explosions = new List<ExplosionCall>();
    /// <summary>Every DoDistortionWave call, as text.</summary>
    public static readonly List<string> DistortionWaves = new List<string>();

    public static void Explode(Vector3 position, ExplosionData data, Vector2 sourceNormal)
    {
        Explosions.Add(new ExplosionCall { Position = position, Data = data });
    }

    public static void DoDistortionWave(Vector2 center, float distortionIntensity, float distortionRadius, float maxRadius, float duration)
    {
        DistortionWaves.Add("DoDistortionWave " + center + " " + distortionIntensity + " " + distortionRadius + " " + maxRadius + " " + duration);
    }
}

/// <summary>A kind of goop; an asset that Instantiate shares rather than copies.</summary>
[Serializable]
public class GoopDefinition : UnityEngine.Object
{
    public GoopDefinition() { }
    public GoopDefinition(string name) { this.name = name; }
}

/// <summary>
/// Lays goop under its object: a circle of defaultGoopRadius every goopTime seconds, recorded by
/// the manager of its goop.
/// </summary>
public class GoopDoer : BraveBehaviour
{
    public enum PositionSource { OutlineCenter }

    public GoopDefinition goopDefinition;
    public PositionSource positionSource;
    public float defaultGoopRadius;
    public bool goopSizeVaries;
    public float radiusMin;
    public float radiusMax;
    public float goopTime;

    float m_timer;

    public void Update()
    {
        m_timer -= Time.deltaTime;
        if (m_timer > 0f || !goopDefinition) return;
        m_timer = goopTime;
        DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(goopDefinition).TimedAddGoopCircle(transform.position, defaultGoopRadius, goopTime);
    }
}

/// <summary>
/// One manager per goop kind. Goop is not simulated: each call is kept, as text, in the manager's
/// Calls and in the static AllCalls.
/// </summary>
public class DeadlyDeadlyGoopManager : MonoBehaviour
{
    static readonly Dictionary<GoopDefinition, DeadlyDeadlyGoopManager> managers = new Dictionary<GoopDefinition, DeadlyDeadlyGoopManager>();
    static int nextUngoopableId;

    public static readonly List<string> AllCalls = new List<string>();
    /// <summary>The circles kept free of goop, by the id RegisterUngoopableCircle gave.</summary>
    public static readonly Dictionary<int, KeyValuePair<Vector2, float>> UngoopableCircles = new Dictionary<int, KeyValuePair<Vector2, float>>();

    public GoopDefinition goopDefinition;
    public readonly List<string> Calls = new List<string>();

    public static DeadlyDeadlyGoopManager GetGoopManagerForGoopType(GoopDefinition goopDef)
    {
        if (managers.TryGetValue(goopDef, out var manager) && manager) return manager;
        var go = new GameObject("goop manager: " + (goopDef ? goopDef.name : "null"));
        manager = go.AddComponent<DeadlyDeadlyGoopManager>();
        manager.goopDefinition = goopDef;
        managers[goopDef] = manager;
        return manager;
    }

    void Record(string call)
    {
        string line = call + " [" + (goopDefinition ? goopDefinition.name : "null") + "]";
        Calls.Add(line);
        AllCalls.Add(line);
    }

    public void TimedAddGoopCircle(Vector2 center, float radius, float duration = 0.5f, bool suppressSplashes = false)
    {
        Record("TimedAddGoopCircle " + center + " " + radius + " " + duration);
    }

    public void TimedAddGoopArc(Vector2 origin, float radius, float arcDegrees, Vector2 direction, float duration = 0.5f)
    {
        Record("TimedAddGoopArc " + origin + " " + radius + " " + arcDegrees + " " + direction + " " + duration);
    }

    public static void IgniteGoopsCircle(Vector2 center, float radius)
    {
        AllCalls.Add("IgniteGoopsCircle " + center + " " + radius);
    }

    /// <summary>Keeps goop out of a circle until the returned id is deregistered.</summary>
    public static int RegisterUngoopableCircle(Vector2 center, float radius)
    {
        int id = nextUngoopableId++;
        UngoopableCircles[id] = new KeyValuePair<Vector2, float>(center, radius);
        return id;
    }

    public static void DeregisterUngoopableCircle(int id)
    {
        UngoopableCircles.Remove(id);
    }
}

public static class LootEngine
{
    /// <summary>Every call, as text.</summary>
    public static readonly List<string> Calls = new List<string>();

    /// <summary>Puts the already made object at the position and lets it go.</summary>
    public static DebrisObject SpawnInternal(GameObject spawnedItem, Vector3 spawnPosition, Vector2 spawnDirection, float force, bool invalidUntilGrounded = true, bool disablePostprocessing = false, bool disableHeightBoost = false, bool dontMoveItem = false)
    {
        if (!dontMoveItem) spawnedItem.transform.position = spawnPosition;
        Calls.Add("SpawnInternal " + spawnedItem.name + " " + spawnPosition + " " + spawnDirection + " " + force);
        return spawnedItem.GetComponent<DebrisObject>();
    }

    /// <summary>
    /// Gives the player a copy of the item prefab, as the console's give does; a gun is held: it
    /// becomes the current gun, a child of the player at its position, active.
    /// </summary>
    public static void TryGivePrefabToPlayer(GameObject item, PlayerController player, bool skipGunCheck = false)
    {
        Calls.Add("TryGivePrefabToPlayer " + item.name);
        Gun gun = player.inventory.AddGunToInventory(item.GetComponent<Gun>(), true);
        if (!gun) return;
        gun.transform.SetParent(player.transform, false);
        gun.gameObject.SetActive(true);
    }

    public static void DoDefaultItemPoof(Vector2 position, bool isSynergy = false)
    {
        Calls.Add("DoDefaultItemPoof " + position);
    }
}
