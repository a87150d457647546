// Stand-in for the game's own content that the plug-in reads: the base items (by pickup id), the
// base enemies (by guid), the resources it loads by path, and the dungeon and jungle-tree prefabs
// that ExpandTheGungeon holds. Each is a blank object carrying only what the plug-in reads of it:
// modules, projectiles, muzzle flashes, bank entries by name, the named components. Prefabs are
// inactive objects kept out of the scene. GameManager.Awake registers it all once.
using System.Linq;
using UnityEngine;
using Dungeonator;
using ExpandTheGungeon.ExpandPrefab;
using ExpandTheGungeon.ItemAPI;

public static class BaseContent
{
    /// <summary>Ids chosen for the pickups that the plug-in reads through constants.</summary>
    public const int UnfinishedGunId = 734;
    public const int FinishedGunId = 735;
    public const int OldKeyId = 736;

    /// <summary>The game's damage factors for a projectile on the enemies after the first that it pierces.</summary>
    public static readonly float[] PierceDamageScaling = { 0.8f, 0.6f, 0.5f };

    // The databases registered into: Register runs again only when one of them was replaced.
    static PickupObjectDatabase registeredItems;
    static EnemyDatabase registeredEnemies;

    /// <summary>Puts the base content in the databases, the resources and the prefab fields; idempotent.</summary>
    public static void Register()
    {
        if (registeredItems == PickupObjectDatabase.Instance && registeredEnemies == EnemyDatabase.Instance) return;
        registeredItems = PickupObjectDatabase.Instance;
        registeredEnemies = EnemyDatabase.Instance;

        RegisterItems();
        RegisterEnemies();
        RegisterResources();
        RegisterExpandPrefabs();
    }

    static void RegisterItems()
    {
        // Projectile modules.
        var wishes = MakeGun(0, MakeProjectile<Projectile>("projectile 0"));
        wishes.DefaultModule.projectiles[0].gameObject.AddComponent<ThreeWishesBuff>().OverheadVFX = Effect("overhead vfx 0");

        var charged = MakeGun(36, null);
        charged.DefaultModule.chargeProjectiles.Add(new ProjectileModule.ChargeProjectile { Projectile = MakeProjectile<Projectile>("charge projectile 36 0") });
        charged.DefaultModule.chargeProjectiles.Add(new ProjectileModule.ChargeProjectile { Projectile = MakeProjectile<Projectile>("charge projectile 36 1") });

        MakeGun(81, MakeProjectile<Projectile>("projectile 81"));
        MakeGun(86, MakeProjectile<Projectile>("projectile 86"));
        MakeGun(124, MakeProjectile<Projectile>("projectile 124")).gunSwitchGroup = "switch group 124";
        MakeGun(125, null).gunSwitchGroup = "switch group 125";
        MakeGun(196, MakeProjectile<Projectile>("projectile 196"));
        MakeGun(275, MakeProjectile<Projectile>("projectile 275"));
        MakeGun(336, MakeProjectile<Projectile>("projectile 336"));
        MakeGun(733, null).gunSwitchGroup = "switch group 733";

        var hitting = MakeProjectile<Projectile>("charge projectile 480");
        hitting.hitEffects.enemy = Pool(Effect("enemy hit vfx 480"));
        MakeGun(480, null).DefaultModule.chargeProjectiles.Add(new ProjectileModule.ChargeProjectile { Projectile = hitting });

        var explosive = MakeProjectile<Projectile>("projectile 601");
        explosive.gameObject.AddComponent<ExplosiveModifier>().explosionData = new ExplosionData { effect = Effect("explosion vfx 601") };
        MakeGun(601, explosive);

        // Ammo types.
        foreach (int id in new[] { 130, 339, 518 })
        {
            var module = MakeGun(id, null).DefaultModule;
            module.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            module.customAmmoType = "ammo type " + id;
        }

        // Muzzle flashes (and 384's impact sound).
        foreach (int id in new[] { 12, 84, 129, 143, 156, 207, 370, 404 })
        {
            MakeGun(id, null).muzzleFlashEffects = Pool(Effect("muzzle flash " + id));
        }
        var burning = MakeProjectile<Projectile>("projectile 384");
        burning.enemyImpactEventName = "Play_WPN_impact_384_01";
        MakeGun(384, burning).muzzleFlashEffects = Pool(Effect("muzzle flash 384"));

        // Passive items.
        Item<BulletStatusEffectItem>(295).FireModifierEffect = new GameActorFireEffect();
        Item<RandomProjectileReplacementItem>(524).ReplacementAudioEvent = "Play_WPN_replacement_shot_01";
        Item<MachoBraceItem>(665).DustUpVFX = Effect("dust up vfx 665");

        // Pickups read through constants: a prefab with a sprite, a rigidbody and the pickup.
        GlobalItemIds.UnfinishedGun = UnfinishedGunId;
        GlobalItemIds.FinishedGun = FinishedGunId;
        ExpandKeyBulletPickup.OldKeyID = OldKeyId;
        Pickup<Gun>(UnfinishedGunId, "unfinished gun");
        Pickup<Gun>(FinishedGunId, "finished gun");
        Pickup<PickupObject>(OldKeyId, "old key");
    }

    static void RegisterEnemies()
    {
        // The shooter whose setup the plug-in's enemies copy.
        Enemy("01972dee89fc4404a5c408d50007dad5").gameObject.AddComponent<AIShooter>();

        // The death explosions the boss reuses.
        var king = Enemy("ffca09398635467da3b1f4a54bcfda80").gameObject.AddComponent<BulletKingDeathController>();
        king.explosionVfx.Add(Effect("small explosion vfx"));
        king.bigExplosionVfx = Effect("big explosion vfx");

        // The corpse, and the behaviour speculator whose other behaviours and timing fields the
        // plug-in copies; the timing fields keep the stand-in's defaults.
        var speculated = Enemy("43426a2e39584871b287ac31df04b544");
        speculated.gameObject.AddComponent<BehaviorSpeculator>();
        speculated.CorpseObject = MakePrefab("corpse");

        // The material the abomination's parts copy.
        var lit = Enemy("ec8ea75b557d4e7b8ceeaacdf6f8238c");
        lit.gameObject.AddComponent<tk2dSprite>();
        lit.gameObject.GetComponent<MeshRenderer>().sharedMaterial =
            new Material(Shader.Find("Brave/LitTk2dCustomFalloffTintableTiltedCutoutEmissive")) { name = "enemy material" };

        // The explosion on death the plug-in's enemies reuse.
        Enemy("4d37ce3d666b4ddda8039929225b7ede").gameObject.AddComponent<ExplodeOnDeath>().explosionData =
            new ExplosionData { effect = Effect("death explosion vfx") };

        // The falling boulder whose SkyRocket gives the landing marker. It is kept active (and out
        // of the scene all the same) because the plug-in finds the SkyRocket with
        // GetComponentsInChildren, which skips inactive objects.
        var boulder = new GameObject("sky boulder");
        UnityEngine.Object.DontDestroyOnLoad(boulder);
        boulder.AddComponent<SkyRocket>().LandingTargetSprite = Effect("landing target");
        Enemy("05b8afe0b6cc4fffa9dc6036fa24c8ec").gameObject.AddComponent<DraGunController>().skyBoulder = boulder;

        // Bullet banks, by the names the plug-in asks for.
        Bank("f905765488874846b7ff257ff81d6d0c", "spore1", "spore2");
        Bank("4d164ba3f62648809a4a82c90fc22cae", "missile");
        Bank("6868795625bd46f3ae3e4377adce288b", "dagger");
        Bank("68a238ed6a82467ea85474c595c49c6e", "frogger", "poundSmall");
        Bank("31a3ea0c54a745e182e22ea54844a82d", "sniper");
        Bank("1bc2a07ef87741be90c37096910843ab", "reversible");
        Bank("044a9f39712f456597b9762893fbc19c", "gross");
        Bank("41ee1c8538e8474a82a74c4aff99c712", "big");
        Bank("b98b10fca77d469e80fb45f3c5badec5", "teeth_football");
        Bank("9189f46c47564ed588b9108965f975c9", "teeth_wave");
        Bank("4b992de5b4274168a8878ef9bf7ea36b", "donut");
        Bank("465da2bb086a4a88a803f79fe3a27677", "homing");

        // The molotov is thrown in an arc.
        var thrower = Enemy("8b913eea3d174184be1af362d441910d").gameObject.AddComponent<AIBulletBank>();
        thrower.Bullets.Add(Entry("molotov", MakeProjectile<ArcProjectile>("molotov")));
    }

    static void RegisterResources()
    {
        var laser = MakePrefab("VFX_LaserSight_Enemy");
        laser.AddComponent<tk2dTiledSprite>();
        Resources.Registry["Global VFX/VFX_LaserSight_Enemy"] = laser;

        Resources.Registry["Global VFX/VFX_BlackPhantomDeath"] = Effect("VFX_BlackPhantomDeath");

        var rocket = MakePrefab("rocket");
        rocket.AddComponent<SkyRocket>();
        var rocketSprite = new GameObject("rocket sprite");
        rocketSprite.transform.SetParent(rocket.transform, false);
        rocketSprite.AddComponent<tk2dSprite>();

        var challenges = MakePrefab("_ChallengeManager");
        var manager = challenges.AddComponent<ChallengeManager>();
        var skyRocketChallenge = new GameObject("sky rocket challenge");
        skyRocketChallenge.transform.SetParent(challenges.transform, false);
        var modifier = skyRocketChallenge.AddComponent<SkyRocketChallengeModifier>();
        modifier.Rocket = rocket;
        manager.PossibleChallenges.Add(new ChallengeDataEntry { challenge = modifier });
        Resources.Registry["Global Prefabs/_ChallengeManager"] = challenges;
    }

    static void RegisterExpandPrefabs()
    {
        ExpandDungeonPrefabs.Base_Jungle = DungeonPrefab("Base_Jungle");
        ExpandDungeonPrefabs.Base_Belly = DungeonPrefab("Base_Belly");

        var tree = MakePrefab("ExpandJungleTree_Medium");
        tree.AddComponent<MajorBreakable>().breakVfx = Pool(Effect("jungle tree leaves"), Effect("jungle tree poof"));
        ExpandPrefabs.ExpandJungleTree_Medium = tree;
    }

    /// <summary>A dungeon whose flows each hold a boss node among others.</summary>
    static GameObject DungeonPrefab(string name)
    {
        var prefab = MakePrefab(name);
        var dungeon = prefab.AddComponent<Dungeon>();
        for (int i = 0; i < 2; i++)
        {
            var flow = new DungeonFlow(name + " flow " + i);
            flow.AddNode(PrototypeDungeonRoom.RoomCategory.ENTRANCE);
            flow.AddNode(PrototypeDungeonRoom.RoomCategory.NORMAL);
            flow.AddNode(PrototypeDungeonRoom.RoomCategory.REWARD);
            flow.AddNode(PrototypeDungeonRoom.RoomCategory.BOSS);
            flow.AddNode(PrototypeDungeonRoom.RoomCategory.EXIT);
            dungeon.PatternSettings.flows.Add(flow);
        }
        return prefab;
    }

    static GameObject MakePrefab(string name)
    {
        var go = new GameObject(name);
        FakePrefab.MarkAsFakePrefab(go);
        return go;
    }

    /// <summary>A visual effect: a sprite with its renderer, and an animator.</summary>
    static GameObject Effect(string name)
    {
        var go = MakePrefab(name);
        go.AddComponent<tk2dSprite>();
        go.AddComponent<tk2dSpriteAnimator>();
        return go;
    }

    /// <summary>A projectile prefab: sprite, renderer, animator, rigidbody and the projectile.</summary>
    static T MakeProjectile<T>(string name) where T : Projectile
    {
        var go = Effect(name);
        go.AddComponent<SpeculativeRigidbody>();
        return go.AddComponent<T>();
    }

    /// <summary>A pool with one complex holding the given effects.</summary>
    static VFXPool Pool(params GameObject[] effects)
    {
        return new VFXPool
        {
            type = VFXPoolType.All,
            effects = new[] { new VFXComplex { effects = effects.Select(e => new VFXObject { effect = e }).ToArray() } }
        };
    }

    static T Item<T>(int id) where T : PickupObject
    {
        var item = MakePrefab("item " + id).AddComponent<T>();
        PickupObjectDatabase.Register(item, id);
        return item;
    }

    /// <summary>A gun whose single module fires the given projectile (none when null).</summary>
    static Gun MakeGun(int id, Projectile projectile)
    {
        var gun = Item<Gun>(id);
        gun.singleModule = new ProjectileModule();
        if (projectile != null) gun.singleModule.projectiles.Add(projectile);
        return gun;
    }

    static T Pickup<T>(int id, string name) where T : PickupObject
    {
        var go = MakePrefab(name);
        go.AddComponent<tk2dSprite>();
        go.AddComponent<SpeculativeRigidbody>();
        var pickup = go.AddComponent<T>();
        PickupObjectDatabase.Register(pickup, id);
        return pickup;
    }

    static AIActor Enemy(string guid)
    {
        var actor = MakePrefab("enemy " + guid).AddComponent<AIActor>();
        actor.EnemyGuid = guid;
        EnemyDatabase.Instance.Entries.Add(new EnemyDatabaseEntry { myGuid = guid, prefab = actor });
        return actor;
    }

    static AIBulletBank.Entry Entry(string bulletName, Projectile projectile)
    {
        return new AIBulletBank.Entry { Name = bulletName, BulletObject = projectile.gameObject, ProjectileData = new ProjectileData() };
    }

    /// <summary>An enemy with a bullet bank holding a projectile under each name.</summary>
    static void Bank(string guid, params string[] bulletNames)
    {
        var bank = Enemy(guid).gameObject.AddComponent<AIBulletBank>();
        foreach (var bulletName in bulletNames)
        {
            bank.Bullets.Add(Entry(bulletName, MakeProjectile<Projectile>(bulletName)));
        }
    }
}
