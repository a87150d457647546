// Stand-in for the game's actors: enemies, the player, health, the game manager, the enemy database,
// encounter and journal data, and the game's saved flags. Behaviours are in ActorsBehaviors.cs,
// animation by direction in ActorsAnimation.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dungeonator;

/// <summary>The base of everything that acts in a room: enemies and players.</summary>
public class GameActor : BraveBehaviour
{
    public float MovementSpeed;
    public bool procedurallyOutlined;
    public ActorEffectResistance[] EffectResistances;
    public List<GameActorEffect> m_activeEffects = new List<GameActorEffect>();

    public void ApplyEffect(GameActorEffect effect, float sourcePartialAmount = 1f, Projectile sourceProjectile = null) { m_activeEffects.Add(effect); }

    public List<string> m_flyingReasons = new List<string>();

    /// <summary>Flying is kept per reason, as the game does: the actor flies while any reason is set.</summary>
    public void SetIsFlying(bool value, string reason, bool adjustShadow = true, bool modifyPathing = false)
    {
        if (value) { if (!m_flyingReasons.Contains(reason)) m_flyingReasons.Add(reason); }
        else m_flyingReasons.Remove(reason);
    }

    /// <summary>Places a copy of the effect on the actor (as a child when attached).</summary>
    public GameObject PlayEffectOnActor(GameObject effect, Vector3 offset, bool attached = true, bool alreadyMiddleCenter = false, bool useHitbox = false)
    {
        if (effect == null) return null;
        var copy = UnityEngine.Object.Instantiate(effect, transform.position + offset, Quaternion.identity);
        if (attached) copy.transform.SetParent(transform, true);
        return copy;
    }
}

public class AIActor : GameActor
{
    public enum ActorState { Awakening, Normal }
    public enum ReinforceType { FullVfx, SkipVfx }
    public enum AwakenAnimationType { Default, Awaken, Spawn }

    public string EnemyGuid;
    public string OverrideDisplayName;
    public ActorState State = ActorState.Normal;
    public ReinforceType reinforceType;
    public AwakenAnimationType AwakenAnimType;
    public bool m_hasBeenEngaged;
    public bool IgnoreForRoomClear;
    public bool IsNormalEnemy = true;
    public bool IsGone;
    public bool CanTargetPlayers = true;
    public float CollisionDamage;
    public float CollisionKnockbackStrength;
    public bool PreventFallingInPitsEver;
    public bool PreventBlackPhantom;
    public bool IsBlackPhantom;
    public BlackPhantomProperties BlackPhantomProperties = new BlackPhantomProperties();
    public GameObject CorpseObject;
    public CellTypes PathableTiles = CellTypes.FLOOR;
    public bool BehaviorOverridesVelocity;
    public Vector2 BehaviorVelocity;
    public bool SuppressTargetSwitch;
    public RoomHandler ParentRoom;
    public bool renderersVisible = true;
    public int pathClears;
    public float reinforcementFallDelay = -1f;

    public ObjectVisibilityManager visibilityManager { get { return GetComponent<ObjectVisibilityManager>(); } }

    /// <summary>The target the behaviour speculator holds.</summary>
    public SpeculativeRigidbody TargetRigidbody
    {
        get { var s = behaviorSpeculator; return s ? s.TargetRigidbody : null; }
    }

    /// <summary>Engaging, an actor with a CustomEngageDoer is awakened by it (OnEngaged).</summary>
    public bool HasBeenEngaged
    {
        get { return m_hasBeenEngaged; }
        set
        {
            bool was = m_hasBeenEngaged;
            m_hasBeenEngaged = value;
            if (value && !was) OnEngaged();
        }
    }

    /// <summary>
    /// As the game does when an actor engages: its CustomEngageDoer's StartIntro is called, and the
    /// actor stays Awakening until the doer IsFinished, then is Normal.
    /// </summary>
    void OnEngaged()
    {
        var doer = GetComponent<CustomEngageDoer>();
        if (!doer || !gameObject.activeInHierarchy) return;
        State = ActorState.Awakening;
        doer.StartIntro();
        StartCoroutine(WaitForEngageDoer(doer));
    }

    IEnumerator WaitForEngageDoer(CustomEngageDoer doer)
    {
        while (doer && !doer.IsFinished) yield return null;
        State = ActorState.Normal;
    }

    public RoomHandler GetAbsoluteParentRoom() { return ParentRoom; }
    public void ClearPath() { pathClears++; }
    public void ToggleRenderers(bool value) { renderersVisible = value; }
    public void HandleReinforcementFallIntoRoom(float delay) { reinforcementFallDelay = delay; }

    /// <summary>Copies the prefab into the scene at a position, active, with its room set.</summary>
    public static AIActor Spawn(AIActor prefabActor, Vector2 position, RoomHandler source, bool correctForWalls = false, AwakenAnimationType awakenAnimType = AwakenAnimationType.Default, bool autoEngage = true)
    {
        if (prefabActor == null) return null;
        var copy = UnityEngine.Object.Instantiate(prefabActor.gameObject, new Vector3(position.x, position.y, 0f), Quaternion.identity);
        copy.SetActive(true);
        var actor = copy.GetComponent<AIActor>();
        actor.ParentRoom = source;
        actor.AwakenAnimType = awakenAnimType;
        actor.HasBeenEngaged = autoEngage;
        return actor;
    }

    /// <summary>Spawns at a cell of the room.</summary>
    public static AIActor Spawn(AIActor prefabActor, IntVector2 position, RoomHandler source, bool correctForWalls = false, AwakenAnimationType awakenAnimType = AwakenAnimationType.Default, bool autoEngage = true)
    {
        return Spawn(prefabActor, position.ToVector2(), source, correctForWalls, awakenAnimType, autoEngage);
    }
}

public class BlackPhantomProperties
{
    public float GradientScale = 1f;
    public float ContrastPower = 1f;
}

/// <summary>The player's character. The host gives the players to the GameManager.</summary>
public class PlayerController : GameActor
{
    public RoomHandler CurrentRoom { get; set; }
    public bool IsInCombat;
    public int roomExtraDataUpdates;
    /// <summary>The guns the player holds; CurrentGun is the one in hand.</summary>
    public GunInventory inventory = new GunInventory();
    public Gun CurrentGun { get { return inventory.m_currentGun; } }

    public RoomHandler GetAbsoluteParentRoom() { return CurrentRoom; }
    public void HandleCurrentRoomExtraData() { roomExtraDataUpdates++; }
}

public class PlayerHandController : BraveBehaviour
{
    public bool ForceRenderersOff;
}

/// <summary>The game's manager: the players the host gives it, the dungeon and its music.</summary>
public class GameManager : BraveBehaviour
{
    public static GameManager Instance;

    public PlayerController PrimaryPlayer;
    public PlayerController SecondaryPlayer;
    public Dungeon Dungeon;
    public DungeonMusicController DungeonMusicController = new DungeonMusicController();
    /// <summary>What a player's projectile deals, by the enemies it has pierced, on each enemy after the first.</summary>
    public float[] PierceDamageScaling = BaseContent.PierceDamageScaling;

    /// <summary>Waking, the game has its base content (items, enemies, resources) registered.</summary>
    public void Awake()
    {
        BaseContent.Register();
        if (Instance == null) Instance = this;
    }

    /// <summary>Once started, the modding API runs what waits for the game manager.</summary>
    public void Start() { ETGModMainBehaviour.OnGameManagerStarted(this); }

    public PlayerController[] AllPlayers
    {
        get
        {
            var list = new List<PlayerController>();
            if (PrimaryPlayer) list.Add(PrimaryPlayer);
            if (SecondaryPlayer) list.Add(SecondaryPlayer);
            return list.ToArray();
        }
    }

    /// <summary>The first living player, as the game picks it.</summary>
    public PlayerController BestActivePlayer
    {
        get
        {
            foreach (var p in AllPlayers)
            {
                var h = p.healthHaver;
                if (!h || !h.IsDead) return p;
            }
            return PrimaryPlayer;
        }
    }
}

public class DungeonMusicController
{
    public float m_cooldownTimerRemaining;
    public bool m_overrideMusic;
}

/// <summary>The game's saved flags.</summary>
public class GameStatsManager
{
    public static GameStatsManager Instance = new GameStatsManager();
    public static bool HasInstance { get { return Instance != null; } }

    public Dictionary<GungeonFlags, bool> flags = new Dictionary<GungeonFlags, bool>();

    public bool GetFlag(GungeonFlags flag) { return flags.TryGetValue(flag, out var v) && v; }
}

public enum GungeonFlags { NONE = 0, ITEMSPECIFIC_GLOWING_HAND }

/// <summary>Lists of the live objects the game keeps.</summary>
public static class StaticReferenceManager
{
    public static List<HealthHaver> AllHealthHavers = new List<HealthHaver>();
}

[Flags] public enum CoreDamageTypes { None = 0, SpecialBossDamage = 1, Fire = 2 }
public enum DamageCategory { Normal, Unstoppable }

/// <summary>Health: current, maximum and minimum, damage and healing with their events.</summary>
public class HealthHaver : BraveBehaviour
{
    public delegate void OnDamagedEvent(float resultValue, float maxValue, CoreDamageTypes damageTypes, DamageCategory damageCategory, Vector2 damageDirection);
    public enum BossBarType { None, MainBar }
    public enum BulletScriptType { OnAnimEvent, CustomSelector }

    public event OnDamagedEvent OnDamaged;
    public event Action<Vector2> OnPreDeath;
    public event Action<Vector2> OnDeath;

    public float maximumHealth = 10f;
    public float currentHealth = 10f;
    public float minimumHealth;
    public float AllDamageMultiplier = 1f;
    public bool PreventAllDamage;
    public float m_invulnerabilityTimer;
    public bool m_isDead;

    public BossBarType bossHealthBar;
    public bool flashesOnDamage = true;
    public List<Material> materialsToFlash = new List<Material>();
    public List<Material> outlineMaterialsToFlash = new List<Material>();
    public List<Color> sourceColors = new List<Color>();
    public List<tk2dBaseSprite> bodySprites = new List<tk2dBaseSprite>();
    public string overrideDeathAnimation;
    public bool spawnBulletScript;
    public float chanceToSpawnBulletScript;
    public string overrideDeathAnimBulletScript;
    public BulletScriptType bulletScriptType;
    public BulletScriptSelector bulletScript;

    public bool IsDead { get { return m_isDead; } }

    public float GetMaxHealth() { return maximumHealth; }

    public void Awake() { if (!StaticReferenceManager.AllHealthHavers.Contains(this)) StaticReferenceManager.AllHealthHavers.Add(this); }
    public void OnDestroy() { StaticReferenceManager.AllHealthHavers.Remove(this); }

    public void Update()
    {
        if (m_invulnerabilityTimer > 0f) m_invulnerabilityTimer = Mathf.Max(0f, m_invulnerabilityTimer - Time.deltaTime);
    }

    /// <summary>Sets the current health as given (callers set the maximum after it).</summary>
    public void ForceSetCurrentHealth(float h)
    {
        currentHealth = h;
    }

    /// <summary>Sets the maximum; the current health is raised by the gain (or clamped down).</summary>
    public void SetHealthMaximum(float targetValue, float? amountOfHealthToGain = null, bool keepHealthPercentage = false)
    {
        if (keepHealthPercentage && maximumHealth > 0f) currentHealth = currentHealth / maximumHealth * targetValue;
        else if (amountOfHealthToGain.HasValue) currentHealth += amountOfHealthToGain.Value;
        maximumHealth = targetValue;
        currentHealth = Mathf.Min(currentHealth, maximumHealth);
    }

    public void FullHeal() { ApplyHealing(maximumHealth); }

    public void ApplyHealing(float healing)
    {
        if (m_isDead) return;
        currentHealth = Mathf.Min(currentHealth + healing, maximumHealth);
    }

    /// <summary>Makes the actor invulnerable for a time (damage that ignores invulnerability frames still lands).</summary>
    public void HandleInvulnerablePeriod(float customTime = -1f)
    {
        m_invulnerabilityTimer = customTime > 0f ? customTime : 0.5f;
    }

    /// <summary>
    /// Takes damage (times AllDamageMultiplier) down to minimumHealth; raises OnDamaged, and at 0 health
    /// OnPreDeath then OnDeath, and an enemy plays its death animation. Nothing happens when dead, when PreventAllDamage is set, or during an
    /// invulnerable period unless ignoreInvulnerabilityFrames.
    /// </summary>
    public void ApplyDamage(float damage, Vector2 direction, string sourceName, CoreDamageTypes damageTypes = CoreDamageTypes.None, DamageCategory damageCategory = DamageCategory.Normal, bool ignoreInvulnerabilityFrames = false, PixelCollider hitPixelCollider = null, bool ignoreDamageCaps = false)
    {
        if (m_isDead || PreventAllDamage) return;
        if (m_invulnerabilityTimer > 0f && !ignoreInvulnerabilityFrames) return;
        damage *= AllDamageMultiplier;
        if (damage <= 0f) return;
        currentHealth = Mathf.Max(Mathf.Max(currentHealth - damage, minimumHealth), 0f);
        OnDamaged?.Invoke(currentHealth, maximumHealth, damageTypes, damageCategory, direction);
        if (currentHealth <= 0f) Die(direction);
    }

    /// <summary>
    /// Dies once: OnPreDeath, then OnDeath; with spawnBulletScript (a CustomSelector, by its
    /// chance) the bulletScript runs from the body's centre with the object's bullet bank, on a
    /// child "death bullet script".
    /// </summary>
    public void Die(Vector2 finalDamageDirection)
    {
        if (m_isDead) return;
        m_isDead = true;
        currentHealth = 0f;
        OnPreDeath?.Invoke(finalDamageDirection);
        PlayDeathAnimation();
        OnDeath?.Invoke(finalDamageDirection);
        if (spawnBulletScript && bulletScriptType == BulletScriptType.CustomSelector && bulletScript != null && UnityEngine.Random.value < chanceToSpawnBulletScript)
        {
            var source = new GameObject("death bullet script").AddComponent<BulletScriptSource>();
            source.transform.SetParent(transform, false);
            source.transform.position = specRigidbody ? specRigidbody.UnitCenter : (Vector2)transform.position;
            source.BulletManager = bulletBank;
            source.BulletScript = bulletScript;
            source.Initialize();
        }
    }

    /// <summary>
    /// An enemy plays its death animation ("death" or overrideDeathAnimation). With spawnBulletScript,
    /// by chanceToSpawnBulletScript it plays overrideDeathAnimBulletScript instead and, for OnAnimEvent,
    /// fires bulletScript from itself on the animation's "fire" event (a CustomSelector runs from Die).
    /// </summary>
    void PlayDeathAnimation()
    {
        if (!aiActor || !aiAnimator) return;
        string anim = string.IsNullOrEmpty(overrideDeathAnimation) ? "death" : overrideDeathAnimation;
        if (spawnBulletScript && bulletScript != null && UnityEngine.Random.value < chanceToSpawnBulletScript)
        {
            if (!string.IsNullOrEmpty(overrideDeathAnimBulletScript)) anim = overrideDeathAnimBulletScript;
            if (bulletScriptType == BulletScriptType.OnAnimEvent && spriteAnimator)
                spriteAnimator.AnimationEventTriggered += (a, clip, frame) => { if (clip.GetFrame(frame).eventInfo == "fire") FireDeathBulletScript(); };
        }
        aiAnimator.PlayUntilCancelled(anim);
    }

    void FireDeathBulletScript()
    {
        var source = gameObject.GetOrAddComponent<BulletScriptSource>();
        source.BulletManager = bulletBank;
        source.BulletScript = bulletScript;
        source.Initialize();
    }
}

public class KnockbackDoer : BraveBehaviour
{
    public float weight = 10f;
    public float knockbackMultiplier = 1f;
    public List<string> m_immobileReasons = new List<string>();

    public void SetImmobile(bool value, string reason)
    {
        if (value) { if (!m_immobileReasons.Contains(reason)) m_immobileReasons.Add(reason); }
        else m_immobileReasons.Remove(reason);
    }
}

public class ObjectVisibilityManager : BraveBehaviour
{
    public RoomHandler.VisibilityStatus currentVisibility;

    public void ChangeToVisibility(RoomHandler.VisibilityStatus status, bool updateChildren = true) { currentVisibility = status; }
}

/// <summary>The actor's gun and hand: its inventory and which renderers are hidden and why.</summary>
public class AIShooter : BraveBehaviour
{
    public int equippedGunId = -1;
    public Transform gunAttachPoint;
    public Transform bulletScriptAttachPoint;
    public PlayerHandController handObject;
    public IntVector2 overallGunAttachOffset;
    public Gun m_cachedGun;
    public bool m_hasCachedGun;
    public GunInventory Inventory = new GunInventory();
    public List<string> m_gunHiddenReasons = new List<string>();
    public List<string> m_handHiddenReasons = new List<string>();

    /// <summary>Starting, it takes its gun (equippedGunId) into its inventory, as the game equips it.</summary>
    public void Start()
    {
        if (Inventory.AllGuns.Count == 0 && PickupObjectDatabase.GetById(equippedGunId) is Gun gun) Inventory.AddGunToInventory(gun, true);
    }

    public void ToggleGunRenderers(bool value, string reason) { Toggle(m_gunHiddenReasons, value, reason); }

    public void ToggleGunAndHandRenderers(bool value, string reason)
    {
        Toggle(m_gunHiddenReasons, value, reason);
        Toggle(m_handHiddenReasons, value, reason);
    }

    static void Toggle(List<string> hidden, bool visible, string reason)
    {
        if (visible) hidden.Remove(reason);
        else if (!hidden.Contains(reason)) hidden.Add(reason);
    }
}

/// <summary>The guns an actor holds.</summary>
[Serializable]
public class GunInventory
{
    public OverridableBool GunLocked = new OverridableBool(false);
    public List<Gun> AllGuns = new List<Gun>();
    public Gun m_currentGun;

    /// <summary>Adds a copy of the gun prefab; makeActive makes it the current gun.</summary>
    public Gun AddGunToInventory(Gun gun, bool makeActive = false)
    {
        if (gun == null) return null;
        var copy = UnityEngine.Object.Instantiate(gun);
        AllGuns.Add(copy);
        if (makeActive) m_currentGun = copy;
        return copy;
    }

    public void DestroyAllGuns()
    {
        foreach (var g in AllGuns) if (g) UnityEngine.Object.Destroy(g.gameObject);
        AllGuns.Clear();
        m_currentGun = null;
    }
}

/// <summary>A bool with a base value (the game lets callers override it per reason).</summary>
[Serializable]
public class OverridableBool
{
    public bool BaseValue;

    public OverridableBool(bool baseValue) { BaseValue = baseValue; }

    public bool Value { get { return BaseValue; } }
}

/// <summary>The projectiles an enemy can fire, by name.</summary>
public class AIBulletBank : BraveBehaviour
{
    [Serializable]
    public class Entry
    {
        public string Name;
        public GameObject BulletObject;
        public bool OverrideProjectile;
        public ProjectileData ProjectileData;
    }

    public List<Entry> Bullets = new List<Entry>();
    public Action<string, Projectile> OnProjectileCreatedWithSource;

    /// <summary>The first entry of that name, or null.</summary>
    public Entry GetBullet(string bulletName = "")
    {
        foreach (var e in Bullets) if (e != null && e.Name == bulletName) return e;
        return null;
    }

    /// <summary>Where bullet scripts aim: the primary player's position.</summary>
    public Vector2 PlayerPosition()
    {
        var player = GameManager.Instance ? GameManager.Instance.PrimaryPlayer : null;
        return player ? (Vector2)player.transform.position : Vector2.zero;
    }

    public Vector2 PlayerVelocity()
    {
        var player = GameManager.Instance ? GameManager.Instance.PrimaryPlayer : null;
        return player && player.specRigidbody ? player.specRigidbody.Velocity : Vector2.zero;
    }

    /// <summary>Copies the named entry's bullet object at a position, turned by the angle.</summary>
    public GameObject CreateProjectileFromBank(Vector2 position, float direction, string bulletName, string spawnTransform = null, bool suppressVfx = false, bool firstBulletOfAttack = true, bool forceBlackBullet = false)
    {
        var entry = GetBullet(bulletName);
        if (entry == null || entry.BulletObject == null) return null;
        var copy = UnityEngine.Object.Instantiate(entry.BulletObject, new Vector3(position.x, position.y, 0f), Quaternion.Euler(0f, 0f, direction));
        copy.SetActive(true);
        return copy;
    }
}

[Serializable]
public class ActorEffectResistance
{
    public EffectResistanceType resistType;
    public float resistAmount;
}

public enum EffectResistanceType { None, Poison, Fire, Freeze }

public class OnDeathBehavior : BraveBehaviour
{
    public enum DeathType { OnDeath, PreDeath, Death }
    public DeathType deathType;
}

public class ExplodeOnDeath : OnDeathBehavior
{
    public ExplosionData explosionData;
}

public class SpawnShardsOnDeath : OnDeathBehavior
{
    public ShardCluster[] shardClusters;
    public MinorBreakable.BreakStyle breakStyle;
    public float verticalSpeed;
    public float heightOffGround;
}

/// <summary>The enemies the game knows, by guid, and what plug-ins add.</summary>
public class EnemyDatabase
{
    public static EnemyDatabase Instance = new EnemyDatabase();

    public List<EnemyDatabaseEntry> Entries = new List<EnemyDatabaseEntry>();

    /// <summary>The entry whose guid is the one given, or null.</summary>
    public static EnemyDatabaseEntry GetEntry(string guid)
    {
        if (string.IsNullOrEmpty(guid)) return null;
        foreach (var e in Instance.Entries) if (e != null && e.myGuid == guid) return e;
        return null;
    }

    /// <summary>The registered prefab's actor for that guid, or null; the plug-in may hook it.</summary>
    public static AIActor GetOrLoadByGuid(string guid)
    {
        return MonoMod.RuntimeDetour.Hook.Run<string, AIActor>(typeof(EnemyDatabase).GetMethod(nameof(GetOrLoadByGuid)), LoadByGuid, guid);
    }

    static AIActor LoadByGuid(string guid)
    {
        var entry = GetEntry(guid);
        return entry != null ? entry.GetPrefab<AIActor>() : null;
    }
}

[Serializable]
public class EnemyDatabaseEntry
{
    public string myGuid;
    public string encounterGuid;
    public int ForcedPositionInAmmonomicon = -1;
    public bool isInBossTab;
    public bool isNormalEnemy;
    public AIActor prefab;

    public T GetPrefab<T>() where T : UnityEngine.Object
    {
        if (prefab == null) return null;
        if (typeof(T) == typeof(GameObject)) return prefab.gameObject as T;
        return prefab as T ?? prefab.GetComponent(typeof(T)) as T;
    }
}

/// <summary>What the game tracks of an encounter: its guid and journal entry.</summary>
public class EncounterTrackable : BraveBehaviour
{
    public string EncounterGuid;
    public string ProxyEncounterGuid;
    public JournalEntry journalData = new JournalEntry();
    public DungeonPrerequisite[] prerequisites = new DungeonPrerequisite[0];
}

[Serializable]
public class JournalEntry
{
    public bool SuppressKnownState;
    public bool IsEnemy;
    public bool SuppressInAmmonomicon;
    public string AmmonomiconSprite;
    public Texture enemyPortraitSprite;
    public string PrimaryDisplayName;
    public string NotificationPanelDescription;
    public string AmmonomiconFullEntry;
}

public class BulletKingDeathController : BraveBehaviour
{
    public List<GameObject> explosionVfx = new List<GameObject>();
    public GameObject bigExplosionVfx;
}

public class DraGunController : BraveBehaviour
{
    public GameObject skyBoulder;
}

/// <summary>The boss health bar of the UI: which health havers it shows.</summary>
public class GameUIBossHealthController : BraveBehaviour
{
    public List<HealthHaver> m_healthHavers = new List<HealthHaver>();
    public List<Component> barSprites = new List<Component>();
    public bool IsActive;

    /// <summary>Shows the health haver's bar: a bar sprite per bar (a placeholder, nothing is drawn).</summary>
    public void RegisterBossHealthHaver(HealthHaver healthHaver, string bossName = null)
    {
        if (!m_healthHavers.Contains(healthHaver)) m_healthHavers.Add(healthHaver);
        while (barSprites.Count < m_healthHavers.Count) barSprites.Add(null);
        IsActive = true;
    }

    public void UpdateBossHealth(Component barSprite, float fillPercent) { }
    public void ClearExtraBarData() { }
    public void DisableBossHealth() { IsActive = false; }
}
