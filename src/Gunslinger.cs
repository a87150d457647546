/*
 * Builds and registers a custom enemy, and defines the bullet scripts and runtime behaviour that
 * drive it. A static builder puts together the prefab from sprite collections, data borrowed from
 * other enemies and a rebuilt behaviour speculator, then registers it as "exb:gunslinger_goon".
 * Its one gun attack runs GunslingerShoot, which picks its pattern from the isBurnt flag kept by
 * GunslingerBehavior. GunslingerBehavior engages the actor once the primary player is in its room
 * and still there half a second later. It switches the actor into a burnt phase when the
 * "TheWorldBurns" radio message arrives, changing its gun, animations, fire rate and death
 * behaviour, and that death can then run TossMolly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SGUI;
using UnityEngine;
using Gungeon;
using Alexandria;
using Alexandria.EnemyAPI;
using Alexandria.PrefabAPI;
using Alexandria.BreakableAPI;
using Brave.BulletScript;
using ExpandBosses.Code;
using ExpandBosses.Code.Objects;
using FullInspector;
using Alexandria.ItemAPI;
using Alexandria.DungeonAPI;
using Dungeonator;
using Alexandria.NPCAPI;
using Alexandria.Misc;

namespace ExpandBosses
{
    /// <summary>
    /// Holds the static prefab builder and the nested bullet scripts and behaviour that the builder
    /// wires into the prefab.
    /// </summary>
    public class Gunslinger : AIActor
    {
        /// <summary>
        /// The same string is the prefab's guid passed to EnemyBuilder and the key checked in
        /// EnemyBuilder.Dictionary, so changing it in one place changes both.
        /// </summary>
        public static readonly string guid = "Gunslinger";

        /// <summary>
        /// Cached result of BuildPrefab; while it is non-null and the guid is registered, further
        /// BuildPrefab calls do nothing.
        /// </summary>
        public static GameObject prefab;
        /// <summary>
        /// Builds the prefab in a fixed order: base actor and components, animations, speculator
        /// behaviours, gun and hand, game registration, then death effects. The bullet bank entries
        /// added near the end supply the names ("sniper", "spore1", "spore2", "molotov") that the
        /// nested scripts fire.
        /// </summary>
        public static void BuildPrefab()
        {
            var spriteCollection = StaticCollections.VoltigoonsCollection;

            // Rebuilds when either the cached prefab is missing or the enemy dictionary lacks the
            // guid, which prevents registering the same enemy twice.
            if (prefab == null || !EnemyBuilder.Dictionary.ContainsKey(guid))
            {
                prefab = EnemyBuilder.BuildPrefabBundle("Gunslinger", guid, spriteCollection, 146, new IntVector2(0, 0), new IntVector2(8, 9), true, true);

                // Adding GunslingerBehavior here means every spawned copy runs its Start, which
                // registers for the burn message.
                var behav = prefab.AddComponent<GunslingerBehavior>();

                behav.sprite.collection = spriteCollection;
                behav.spriteAnimator.Library = StaticCollections.VoltigoonGunslingerAnimation;
                behav.spriteAnimator.library = StaticCollections.VoltigoonGunslingerAnimation;
                behav.aiAnimator.spriteAnimator = behav.spriteAnimator;
                // A high knockback weight, so hits push this enemy only slightly.
                behav.aiActor.knockbackDoer.weight = 120f;

                //healthhaver
                behav.aiActor.healthHaver.PreventAllDamage = false;
                // Starting health is forced to 45 to match the maximum set further down with
                // SetHealthMaximum.
                behav.gameActor.healthHaver.ForceSetCurrentHealth(45);

                //aiactor
                behav.aiActor.CollisionDamage = 1;
                behav.aiActor.IgnoreForRoomClear = false;

                // Walking speed before burning; the burnt phase sets it to 1.5 once DoWait or
                // InstaBurnUp finishes.
                behav.aiActor.MovementSpeed = 1.6f;

                //aianimator hitreaction code
                behav.aiAnimator.HitReactChance = 0f;

                //speculargidbody
                behav.aiActor.specRigidbody.CollideWithOthers = true;
                behav.aiActor.specRigidbody.CollideWithTileMap = true;

                behav.aiAnimator.enabled = true;

                //Prevent falling into pits
                behav.aiActor.PreventFallingInPitsEver = true;

                //sprite
                behav.sprite.IsPerpendicular = true;
                behav.sprite.HeightOffGround = -0.5f;

                behav.aiActor.CollisionKnockbackStrength = 0f;
                behav.aiActor.procedurallyOutlined = false;
                behav.aiActor.CanTargetPlayers = true;
                // A resist amount of 1 gives full resistance to poison effects.
                behav.aiActor.EffectResistances = new ActorEffectResistance[1]
                {
                        new ActorEffectResistance {
                        resistAmount = 1f,
                        resistType = EffectResistanceType.Poison
                    }
                };
                behav.aiActor.reinforceType = AIActor.ReinforceType.FullVfx;
                behav.healthHaver.SetHealthMaximum(45);
                // The generated colliders are replaced by two manual boxes of equal size, 10 by 18
                // pixels raised one pixel. The first box is the hitbox that takes bullets and the
                // second is the collider that blocks movement.
                behav.aiActor.specRigidbody.PixelColliders.Clear();
                behav.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyHitBox,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 0,
                    ManualOffsetY = 1,
                    ManualWidth = 10,
                    ManualHeight = 18,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0
                });
                behav.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyCollider,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 0,
                    ManualOffsetY = 1,
                    ManualWidth = 10,
                    ManualHeight = 18,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                    Enabled = true
                });
                behav.aiActor.PreventBlackPhantom = false;

                var animator = behav.aiAnimator;
                // The four-way arrays are in back, right, front, left order, and the default
                // FlipType arrays leave every direction unflipped.
                animator.IdleAnimation = new DirectionalAnimation
                {
                    Type = DirectionalAnimation.DirectionType.FourWayCardinal,
                    Prefix = "idle",
                    AnimNames = new string[4]
                    {
                            "idle_back",
                            "idle_right",
                            "idle_front",
                            "idle_left"
                    },
                    Flipped = new DirectionalAnimation.FlipType[4]
                };
                animator.MoveAnimation = new DirectionalAnimation
                {
                    Type = DirectionalAnimation.DirectionType.FourWayCardinal,
                    Flipped = new DirectionalAnimation.FlipType[4],
                    AnimNames = new string[4]
                    {
                            "walk_back",
                            "walk_right",
                            "walk_front",
                            "walk_left"
                    }
                };
                // These burnt variants are only selected once OnBurn or InstaBurnUp sets them as
                // idle and move overrides.
                animator.AddNewDirectionAnimation("idle_burnt",
                    new string[4] {
                               "idle_burnt_back",
                               "idle_burnt_right",
                               "idle_burnt_front",
                               "idle_burnt_left"
                    }, new DirectionalAnimation.FlipType[4],
                    DirectionalAnimation.DirectionType.FourWayCardinal);

                animator.AddNewDirectionAnimation("move_burnt",
                    new string[4] {
                               "walk_burnt_back",
                               "walk_burnt_right",
                               "walk_burnt_front",
                               "walk_burnt_left"
                    }, new DirectionalAnimation.FlipType[4],
                    DirectionalAnimation.DirectionType.FourWayCardinal);

                // One-shot clip that OnBurn plays until it finishes, while the speculator is
                // disabled.
                animator.AddNewDirectionAnimation("burnup",
                    new string[1] {
                               "burnup"
                    }, new DirectionalAnimation.FlipType[1],
                    DirectionalAnimation.DirectionType.Single);

                // Becomes the death animation once the actor is burnt, through
                // overrideDeathAnimation.
                animator.AddNewDirectionAnimation("death_burnt",
                    new string[1]{
                               "death_burnt"
                    }, new DirectionalAnimation.FlipType[1],
                    DirectionalAnimation.DirectionType.Single);

                animator.AddNewDirectionAnimation("death",
                    new string[1] {
                               "death"
                    }, new DirectionalAnimation.FlipType[1],
                    DirectionalAnimation.DirectionType.Single);

                // Used as the death animation whenever the death bullet script is chosen, as set
                // with overrideDeathAnimBulletScript below.
                animator.AddNewDirectionAnimation("burntExplode",
                    new string[1]{
                               "burntExplode"
                    }, new DirectionalAnimation.FlipType[1],
                    DirectionalAnimation.DirectionType.Single);

                // The "fire" event on frame 11 is what the OnAnimEvent bullet script type waits
                // for, so TossMolly is launched partway through this clip.
                behav.spriteAnimator.AddEventTriggersToAnimation("burntExplode", new Dictionary<int, string>() {
                        { 11, "fire" }
                });

                // Attaches sound events to given frames of the sprite library's "intro" clip.
                behav.spriteAnimator.AddSoundsToAnimationFrame("intro", new Dictionary<int, string>() {
                        { 8, "Play_CHR_robot_roll_01" },
                        { 11, "Play_CHR_robot_roll_01" },
                        { 15, "Play_PET_junk_spin_01" },
                        { 19, "Play_WPN_m1911_reload_01" },
                    });

                #region Behaviors

                var speculator = prefab.GetComponent<BehaviorSpeculator>();
                var visibility = prefab.GetComponent<ObjectVisibilityManager>();
                // The template's speculator supplies the timing fields copied near the end of the
                // behaviours region.
                var templateSpeculator = EnemyDatabase.GetOrLoadByGuid("43426a2e39584871b287ac31df04b544").behaviorSpeculator; //Shotgun kin behavior


                speculator.OtherBehaviors = templateSpeculator.OtherBehaviors;
                // Looks for players within 35 units with line of sight, searching every 0.25
                // seconds, and keeps a target after losing sight of it.
                speculator.TargetBehaviors = new List<TargetBehaviorBase>()
                {
                     new TargetPlayerBehavior
                     {
                         Radius = 35,
                         LineOfSight = true,
                         ObjectPermanence = true,
                         SearchInterval = 0.25f,
                         PauseOnTargetSwitch = false,
                         PauseTime = 0.25f
                     }
                };
                // Paths toward the target every 0.125 seconds and stops once it is within 5 units;
                // the pathing cooldown is taken from an external source.
                speculator.MovementBehaviors = new List<MovementBehaviorBase>()
                {
                    new SeekTargetBehavior()
                    {
                        ExternalCooldownSource = true,
                        StopWhenInRange = true,
                        CustomRange = 5f,
                        LineOfSight = false,
                        ReturnToSpawn = false,
                        SpawnTetherDistance = 0,
                        PathInterval = 0.125f,
                        SpecifyRange = false,
                        MinActiveRange = 0,
                        MaxActiveRange = 0
                    },
                };

                var gunAttachPoint = behav.gameObject.GenerateTransformPoint(new Vector2(0.25f, 0.5f), "L");            

                // The single attack entry; OnBurn and InstaBurnUp reach it as AttackBehaviors[0]
                // to retune it. It fires GunslingerShoot in bursts of 3, 0.35 seconds apart, with
                // a 7 second cooldown and a 3 second initial cooldown, within 20 units and with
                // line of sight.
                speculator.AttackBehaviorGroup.AttackBehaviors = new List<AttackBehaviorGroup.AttackGroupItem>()
                {
                   new AttackBehaviorGroup.AttackGroupItem
                   {
                        NickName = "GUN",
                        Probability = 1f,
                        Behavior = new ShootGunBehavior
                        {
                            GroupCooldownVariance = 1f,
                            LineOfSight = false,
                            WeaponType = WeaponType.BulletScript,
                            OverrideBulletName = null,
                            BulletScript = new CustomBulletScriptSelector(typeof(GunslingerShoot)),
                            FixTargetDuringAttack = true,
                            StopDuringAttack = true,
                            LeadAmount = 0f,
                            LeadChance = 1f,
                            RespectReload = true,
                            MagazineCapacity = 3,
                            ReloadSpeed = 7,
                            EmptiesClip = true,
                            SuppressReloadAnim = false,
                            TimeBetweenShots = 0.35f,
                            PreventTargetSwitching = true,
                            OverrideAnimation = null,
                            OverrideDirectionalAnimation = null,
                            HideGun = false,
                            UseLaserSight = false,
                            UseGreenLaser = false,
                            PreFireLaserTime = -1f,
                            AimAtFacingDirectionWhenSafe = false,
                            Cooldown = 7,
                            CooldownVariance = 0,
                            AttackCooldown = 0,
                            GlobalCooldown = 0,
                            InitialCooldown = 3,
                            InitialCooldownVariance = 0,
                            GroupName = null,
                            GroupCooldown = 0,
                            MinRange = 0,
                            Range = 20,
                            MinWallDistance = 0,
                            MaxEnemiesInRoom = 0,
                            MinHealthThreshold = 0,
                            MaxHealthThreshold = 1,
                            HealthThresholds = new float[0],
                            AccumulateHealthThresholds = true,
                            targetAreaStyle = null,
                            IsBlackPhantom = false,
                            resetCooldownOnDamage = null,
                            RequiresLineOfSight = true,
                            MaxUsages = 0
                        }
                    }
                };

                // Emptying these lists leaves targeting, seeking and the attack group as the only
                // behaviours set on the speculator.
                speculator.OtherBehaviors = new List<BehaviorBase>();
                speculator.OverrideBehaviors = new List<OverrideBehaviorBase>();

                // Builds the hand object that goes with the gun and is handed to the shooter setup
                // below.
                var handObject = PrefabBuilder.BuildObject("VoltigunnerHand");
                var handController = handObject.AddComponent<PlayerHandController>();

                tk2dSprite handSprite = handController.gameObject.AddComponent<tk2dSprite>();
                handSprite.collection = StaticCollections.VoltigunnerCollection;
                handSprite.SetSprite(StaticCollections.VoltigunnerCollection.GetSpriteIdByName("all_voltigunner_hand_001"));
                handController.ForceRenderersOff = false;
                handController.sprite.usesOverrideMaterial = true;
                handController.sprite.CachedPerpState = tk2dBaseSprite.PerpendicularState.FLAT;
                handController.renderer.enabled = true;
                // Sets the hand's override material to this shader with brightness clamping
                // enabled.
                handController.sprite.renderer.material.shader = ShaderCache.Acquire("Brave/LitTk2dCustomFalloffTintableTiltedCutoutEmissive");
                handController.sprite.renderer.material.EnableKeyword("BRIGHTNESS_CLAMP_ON");
                // Relies on the prefab already holding a child named "GunAttachPoint"; it is
                // re-parented to the actor and placed slightly left of and above the origin.
                GameObject gunPoint = behav.transform.Find("GunAttachPoint").gameObject;
                gunPoint.transform.position = behav.aiActor.transform.position;
                gunPoint.transform.parent = behav.transform;
                gunPoint.transform.localPosition = new Vector2(-0.125f, 0.5f);
                behav.aiActor.sprite.usesOverrideMaterial = true;

                Toolbox.DestroyUnnecessaryHandObjects(behav.transform);

                // Copies a Bullet Kin's shooter and bullet bank onto this prefab, armed with
                // GunslingersSidearm and using the gun point and hand set up above.
                EnemyBuilder.DuplicateAIShooterAndAIBulletBank(behav.gameObject, EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Bullet_Kin_GUID).aiShooter, behav.GetComponent<AIBulletBank>(), GunslingersSidearm.ID, gunPoint.transform, null, handController);

                // Sets the attach point again after the duplication, with no extra offset, so the
                // gun sits on gunPoint.
                behav.aiShooter.gunAttachPoint = gunPoint.transform;
                behav.aiShooter.overallGunAttachOffset = new IntVector2(0,0);

                // Tick timing and starting facing are copied from the template so the speculator
                // starts and updates the way the template does.
                speculator.InstantFirstTick = templateSpeculator.InstantFirstTick;
                speculator.TickInterval = templateSpeculator.TickInterval;
                speculator.PostAwakenDelay = templateSpeculator.PostAwakenDelay;
                speculator.RemoveDelayOnReinforce = templateSpeculator.RemoveDelayOnReinforce;
                speculator.OverrideStartingFacingDirection = templateSpeculator.OverrideStartingFacingDirection;
                speculator.StartingFacingDirection = templateSpeculator.StartingFacingDirection;
                speculator.SkipTimingDifferentiator = templateSpeculator.SkipTimingDifferentiator;

                #endregion

                // Registers the actor under the console id, and the next lines give it a localised
                // display name.
                Game.Enemies.Add("exb:gunslinger_goon", behav.aiActor);

                ETGMod.Databases.Strings.Enemies.Set("#GUNSLINGER_NAME_EXB", "Gunslinger");

                behav.aiActor.OverrideDisplayName = "#GUNSLINGER_NAME_EXB";
                // Any existing EncounterTrackable is destroyed and replaced with a fresh one
                // holding an empty journal entry.
                if (behav.GetComponent<EncounterTrackable>() != null)
                {
                    UnityEngine.Object.Destroy(behav.GetComponent<EncounterTrackable>());
                }
                behav.encounterTrackable = behav.gameObject.AddComponent<EncounterTrackable>();
                behav.encounterTrackable.journalData = new JournalEntry();

                EnemyBuilder.AddEnemyToDatabase(behav.gameObject, "exb:gunslinger_goon");

                // Enables a death bullet script fired on an animation event, but with a chance of
                // 0 until the burnt phase raises it to 0.5. When it runs, TossMolly fires on the
                // "fire" event of burntExplode.
                behav.healthHaver.spawnBulletScript = true;
                behav.healthHaver.chanceToSpawnBulletScript = 0;
                behav.healthHaver.bulletScriptType = HealthHaver.BulletScriptType.OnAnimEvent;
                behav.healthHaver.bulletScript = new CustomBulletScriptSelector(typeof(TossMolly));

                behav.healthHaver.overrideDeathAnimBulletScript = "burntExplode";

                // Copies the explosion data from Pinhead's ExplodeOnDeath so the actor explodes
                // when it dies.
                var explode = behav.gameObject.AddComponent<ExplodeOnDeath>();

                explode.explosionData = EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Pinhead_GUID).GetComponent<ExplodeOnDeath>().explosionData;
                explode.deathType = OnDeathBehavior.DeathType.Death;

                // Adds the bank entries the scripts fire by name: spore bullets for ShatterBullet,
                // "sniper" for the gun shots and DeckardBullet, "molotov" for TossMolly.
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore1"));
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore2"));
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("31a3ea0c54a745e182e22ea54844a82d").bulletBank.GetBullet("sniper"));
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Black_Stache_GUID).bulletBank.GetBullet("molotov"));

                // On death, bursts 5 to 11 metal gibs and 10 to 20 burnt leaves, the leaves thrown
                // with three times the force.
                var shards = behav.aiActor.gameObject.AddComponent<SpawnShardsOnDeath>();
                shards.deathType = OnDeathBehavior.DeathType.Death;
                shards.breakStyle = MinorBreakable.BreakStyle.BURST;
                shards.verticalSpeed = 1;
                shards.heightOffGround = 1;
                shards.shardClusters = new ShardCluster[]
                {
                        new ShardCluster { clusterObjects = RoomObjects.Metal_Gib_Debris.ToArray(), minFromCluster = 5, maxFromCluster = 11, forceMultiplier = 1f },
                        new ShardCluster { clusterObjects = RoomObjects.Leaves_Burnt_Debris.ToArray(), minFromCluster = 10, maxFromCluster = 20, forceMultiplier = 3f }
                };
            }
        }

        /// <summary>
        /// Death bullet script that lobs a single molotov toward where the player is predicted to
        /// be when it lands.
        /// </summary>
        public class TossMolly : Script
        {
            float? m_playerDist;

            /// <summary>
            /// Fires once and returns null instead of an enumerator, so the script has no waiting
            /// steps.
            /// </summary>
            public override IEnumerator Top()
            {
                FireGrenade();
                return null;
            }
            void FireGrenade()
            {
                PostWwiseEvent("Play_OBJ_item_throw_01");
                // Fired from the "molotov" bank entry copied from Black Stache in BuildPrefab.
                Bullet molotov = new Bullet("molotov", false);
                Fire(new Direction(AimDirection, DirectionType.Absolute, -1f), new Speed(11), molotov);
                // The following settings assume the fired projectile is an ArcProjectile;
                // otherwise the cast yields null.
                ArcProjectile arc = (molotov.Projectile as ArcProjectile);
                arc.startingHeight = -1;
                arc.gravity = 0.5f;
                arc.startingZSpeed = 11;
                // The flight time comes from the arc settings just made (start height -1, gravity
                // 0.5, vertical speed 11).
                float timeInFlight = arc.GetTimeInFlight();
                Debug.Log(timeInFlight);
                // Leads the target: the player's position plus velocity times flight time. For
                // example, moving at (4, 0) with a 1.5 second flight aims 6 units ahead.
                Vector2 to = BulletManager.PlayerPosition() + BulletManager.PlayerVelocity() * timeInFlight;
                this.m_playerDist = Vector2.Distance(Position, to);
                arc.AdjustSpeedToHit(to);
                arc.baseData.speed = 11f;
                arc.UpdateSpeed();
            }
        }

        /// <summary>
        /// Gun attack script run by the ShootGunBehavior; the burnt flag on the owner's
        /// GunslingerBehavior decides which pattern fires.
        /// </summary>
        public class GunslingerShoot : Script
        {
            public override IEnumerator Top()
            {
                // Reads isBurnt from the firing actor's GunslingerBehavior each time the script
                // starts.
                bool isBurnt = BulletBank.aiActor.GetComponent<GunslingerBehavior>().isBurnt;
                if (isBurnt)
                {
                    AkSoundEngine.PostEvent("Play_WPN_deck4rd_shot_01", this.BulletBank.aiActor.gameObject);
                    // Burnt: one DeckardBullet at speed 13, aimed with lead, plus a random integer
                    // offset from -20 to 19 degrees.
                    Fire(new Direction(UnityEngine.Random.Range(-20, 20) + GetAimDirection(1, 13), DirectionType.Absolute, -1f), new Speed(13), new DeckardBullet());
                }
                else
                {
                    AkSoundEngine.PostEvent("Play_WPN_magnum_shot_01", this.BulletBank.aiActor.gameObject);
                    // Unburnt: three "sniper" shots at -5, 0 and +5 degrees; the outer two start
                    // at 6 and the middle at 8. All three change to speed 12 over 90 ticks and
                    // have no destroy timer.
                    Fire(new Direction(-5 + GetAimDirection(1, 13), DirectionType.Absolute, -1f), new Speed(6), new SpeedChangingBullet("sniper", 12, 90, -1));
                    Fire(new Direction(0 + GetAimDirection(1, 13), DirectionType.Absolute, -1f), new Speed(8), new SpeedChangingBullet("sniper", 12, 90, -1));
                    Fire(new Direction(5 + GetAimDirection(1, 13), DirectionType.Absolute, -1f), new Speed(6), new SpeedChangingBullet("sniper", 12, 90, -1));
                    // Holds the script for 45 ticks after the spread.
                    yield return Wait(45);
                }
                yield break;
            }

            /// <summary>
            /// Bullet that slows to a stop, then bursts into spore fragments when it is destroyed.
            /// </summary>
            private class DeckardBullet : Bullet
            {
                public DeckardBullet() : base("sniper") { }

                /// <summary>
                /// Flies at launch speed for 30 ticks, then slows to 0 over 60 ticks. The 120-tick
                /// wait starts when slowing begins, so it sits still for 60 ticks and dies in the
                /// air at tick 150.
                /// </summary>
                public override IEnumerator Top()
                {
                    yield return Wait(30);
                    ChangeSpeed(new Speed(0), 60);
                    yield return Wait(120);
                    Projectile.DieInAir();
                    yield break;
                }

                /// <summary>
                /// Runs on any destruction, including DieInAir or hitting something, unless
                /// spawning projectiles is prevented.
                /// </summary>
                public override void OnBulletDestruction(DestroyType destroyType, SpeculativeRigidbody hitRigidbody, bool preventSpawningProjectiles)
                {
                    if (preventSpawningProjectiles) return;

                    // Borrows the explosion effect of item 601's first projectile; the spawned
                    // copy is destroyed after 2 seconds.
                    var mutex = (PickupObjectDatabase.GetById(601) as Gun);
                    GameObject explosionEffect = UnityEngine.Object.Instantiate<GameObject>(mutex.DefaultModule.projectiles[0].GetComponent<ExplosiveModifier>().explosionData.effect, Projectile.transform.position, Quaternion.identity);
                    UnityEngine.Object.Destroy(explosionEffect, 2f);

                    for (int i = 0; i < 10; i++)
                    {
                        // Value above 0.33 gives spore2, so about two thirds of fragments are
                        // spore2 and a third spore1.
                        string type = UnityEngine.Random.value > 0.33f ? "spore2" : "spore1";

                        // Ten fragments with aim-relative offsets from -180 to 179 degrees, which
                        // scatters them in all directions, at integer speeds 5 to 10.
                        Fire(new Direction(UnityEngine.Random.Range(-180, 180), DirectionType.Aim, -1f), new Speed(UnityEngine.Random.Range(5, 11)), new ShatterBullet(type));
                    }

                    PostWwiseEvent("Play_WPN_smallrocket_impact_01");
                }
            }

            /// <summary>
            /// Spore fragment with a randomised fly, slow and hold lifetime.
            /// </summary>
            private class ShatterBullet : Bullet
            {
                public ShatterBullet(string bankName) : base(bankName, true) { }

                /// <summary>
                /// Each phase lasts 15 to 59 ticks. For example, with 20, 30 and 40 the fragment
                /// flies for 20 ticks, slows to 0 by tick 50, holds until tick 90 and then dies in
                /// the air.
                /// </summary>
                public override IEnumerator Top()
                {
                    int flyFrames = UnityEngine.Random.Range(15, 60);
                    int slowFrames = UnityEngine.Random.Range(15, 60);
                    int stillFrames = UnityEngine.Random.Range(15, 60);
                    yield return Wait(flyFrames);
                    ChangeSpeed(new Speed(0), slowFrames);
                    yield return Wait(slowFrames + stillFrames);
                    Projectile.DieInAir();
                    yield break;
                }
            }
        }

        /// <summary>
        /// Per-instance runtime state: room-based engagement and the burnt phase that
        /// GunslingerShoot reads.
        /// </summary>
        public class GunslingerBehavior : BraveBehaviour
        {
            /// <summary>
            /// Despite its name, Update refreshes this every frame, so it holds the room the actor
            /// is currently in.
            /// </summary>
            private RoomHandler m_StartRoom;
            /// <summary>
            /// While the actor is not engaged, checks every frame whether the player shares its
            /// room.
            /// </summary>
            public void Update()
            {
                this.m_StartRoom = this.aiActor.GetAbsoluteParentRoom();
                if (!aiActor.HasBeenEngaged)
                {
                    CheckPlayerRoom();
                }
            }
            /// <summary>
            /// When the player's room matches, starts a LateEngage coroutine on the GameManager;
            /// otherwise keeps the actor unengaged. This runs each frame until engagement, so
            /// several LateEngage coroutines can be pending at once; they all set the same flag.
            /// </summary>
            private void CheckPlayerRoom()
            {
                if (GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null && GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() == this.m_StartRoom)
                {
                    GameManager.Instance.StartCoroutine(LateEngage());
                }
                else
                {
                    aiActor.HasBeenEngaged = false;
                }
            }
            /// <summary>
            /// Engages only if, 0.5 seconds later, the player is still in the same room as the
            /// actor.
            /// </summary>
            private IEnumerator LateEngage()
            {
                yield return new WaitForSeconds(0.5f);
                if (GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null && GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() == this.m_StartRoom)
                {
                    aiActor.HasBeenEngaged = true;
                }
            }
            /// <summary>
            /// Subscribes to the global radio for "TheWorldBurns" so OnBurn runs when it is sent,
            /// and records the starting room.
            /// </summary>
            private void Start()
            {
                ExpandBosses.Code.GlobalMessageRadio.RegisterObjectToRadio(
                    this.gameObject,
                    new List<string> { "TheWorldBurns" },
                    this.OnBurn
                    );

                m_StartRoom = this.aiActor.GetAbsoluteParentRoom();

                // Plays a mech death sound just before the actor dies.
                aiActor.healthHaver.OnPreDeath += (Vector2 obj) => { AkSoundEngine.PostEvent("Play_enm_mech_death_01", aiActor.gameObject); };
            }
            /// <summary>
            /// Set once, by OnBurn or InstaBurnUp, and never cleared here; GunslingerShoot picks
            /// its burnt pattern from it.
            /// </summary>
            public bool isBurnt = false;
            /// <summary>
            /// Starts the animated switch to the burnt phase, and the isBurnt check makes repeat
            /// messages do nothing. It grants 5 seconds of invulnerability, swaps the animations,
            /// disables the speculator, hides the gun, plays "burnup" and stops movement. It also
            /// raises the death molotov chance to 0.5 and retunes the attack to 2-shot bursts 0.5
            /// seconds apart with reload speed 8. DoWait later re-arms the actor and turns the
            /// speculator back on.
            /// </summary>
            public void OnBurn(GameObject self, string Message)
            {
                if (Message == "TheWorldBurns")
                {
                    if (isBurnt) return;

                    isBurnt = true;

                    aiActor.healthHaver.HandleInvulnerablePeriod(5);

                    aiActor.aiAnimator.OverrideIdleAnimation = "idle_burnt";
                    aiActor.aiAnimator.OverrideMoveAnimation = "move_burnt";

                    aiActor.behaviorSpeculator.InterruptAndDisable();

                    // The same "phaseChange" reason is used by DoWait to show the renderers again.
                    aiShooter.ToggleGunAndHandRenderers(false, "phaseChange");

                    aiAnimator.Play("burnup", AIAnimator.AnimatorState.StateEndType.UntilFinished, -1f, -1f, true, "");

                    // Unlocks the gun inventory so DoWait can destroy the current gun and add the
                    // new one.
                    aiShooter.Inventory.GunLocked.BaseValue = false;

                    aiActor.healthHaver.chanceToSpawnBulletScript = 0.5f;

                    // The replacement gun is item 81.
                    StartCoroutine(DoWait(PickupObjectDatabase.GetById(81) as Gun));

                    aiActor.healthHaver.overrideDeathAnimation = "death_burnt";

                    aiActor.ClearPath();
                    // Clearing the path and zeroing speed stop the actor during the burn
                    // animation; DoWait restores a speed of 1.5.
                    aiActor.MovementSpeed = 0f;

                    (aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior).TimeBetweenShots = 0.5f;
                    (aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior).ReloadSpeed = 8f;
                    (aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior).MagazineCapacity = 2;
                }
            }

            /// <summary>
            /// Timed re-arm after OnBurn, counted with BraveTime.DeltaTime. It waits a random 0.25
            /// to 1.5 seconds, drops the gun, waits 1.5 seconds, sprays burnt debris, and waits 2
            /// seconds. Then it restores movement, equips and shows the new gun with a sound and
            /// dust puff, and re-enables the speculator 0.75 seconds later. With a 1 second first
            /// wait the speculator returns about 5.25 seconds after the burn.
            /// </summary>
            public IEnumerator DoWait(Gun gun)
            {
                float t = 0f;
                float waitTime = UnityEngine.Random.Range(0.25f, 1.5f);
                while (t < waitTime)
                {
                    t += BraveTime.DeltaTime;
                    yield return null;
                }
                // Points the shooter at the new gun id and clears its cached-gun flag before
                // destroying the old guns.
                aiActor.aiShooter.equippedGunId = gun.PickupObjectId;
                aiShooter.m_hasCachedGun = false;
                aiShooter.Inventory.DestroyAllGuns();
                t = 0f;
                while (t < 1.5f)
                {
                    t += BraveTime.DeltaTime;
                    yield return null;
                }
                t = 0f;

                // Bursts 12 to 16 burnt leaf pieces from the actor.
                Toolbox.SpawnDebris(aiActor, new ShardCluster[1] { new ShardCluster { clusterObjects = RoomObjects.Leaves_Burnt_Debris.ToArray(), forceMultiplier = 3, maxFromCluster = 16, minFromCluster = 12 } }, Vector2.zero, -45, 45, 3f, 10, 0.1f);

                while (t < 2f)
                {
                    t += BraveTime.DeltaTime;
                    yield return null;
                }

                aiActor.MovementSpeed = 1.5f;

                
                // Adds the gun and sets it as both the cached and the current gun so the shooter
                // uses it at once.
                Gun equippedGun = this.aiShooter.Inventory.AddGunToInventory(gun, true);
                this.aiShooter.m_cachedGun = equippedGun;
                this.aiShooter.Inventory.m_currentGun = equippedGun;
                t = 0f;

                AkSoundEngine.PostEvent("Play_OBJ_weapon_pickup_01", aiActor.gameObject);
                equippedGun.gameObject.SetActive(true);
                // Spawns item 665's DustUpVFX 1.25 units left of and below the actor and destroys
                // it after 2 seconds.
                GameObject dustVfx = SpawnManager.SpawnVFX((PickupObjectDatabase.GetById(665) as MachoBraceItem).DustUpVFX, false);
                dustVfx.transform.position = aiActor.transform.position - new Vector3(1.25f, 1.25f);
                UnityEngine.Object.Destroy(dustVfx, 2f);

                // Shows the gun and hand again under the same "phaseChange" reason that OnBurn
                // used to hide them.
                aiShooter.ToggleGunAndHandRenderers(true, "phaseChange");



                while (t < 0.75f)
                {
                    t += BraveTime.DeltaTime;
                    yield return null;
                }


                // Re-enables the speculator that OnBurn disabled, so the retuned attack can run.
                aiActor.behaviorSpeculator.enabled = true;
            }

            /// <summary>
            /// Sets the burnt end state at once, with none of OnBurn's animation, delay,
            /// invulnerability, debris or speculator toggling. It equips gun 81, raises the molotov
            /// chance, sets the burnt death animation and speed, and retunes the attack the same
            /// way OnBurn does.
            /// </summary>
            public void InstaBurnUp()
            {
                isBurnt = true;

                aiActor.aiAnimator.OverrideIdleAnimation = "idle_burnt";
                aiActor.aiAnimator.OverrideMoveAnimation = "move_burnt";

                // Same gun swap as in DoWait: set the id, clear the cache flag, destroy the old
                // guns, add and equip the new one.
                var gun = PickupObjectDatabase.GetById(81) as Gun;
                aiActor.aiShooter.equippedGunId = gun.PickupObjectId;
                aiShooter.m_hasCachedGun = false;
                aiShooter.Inventory.DestroyAllGuns();

                Gun equippedGun = this.aiShooter.Inventory.AddGunToInventory(gun, true);
                this.aiShooter.m_cachedGun = equippedGun;
                this.aiShooter.Inventory.m_currentGun = equippedGun;
                equippedGun.gameObject.SetActive(true);

                aiActor.healthHaver.chanceToSpawnBulletScript = 0.5f;

                aiActor.healthHaver.overrideDeathAnimation = "death_burnt";

                aiActor.MovementSpeed = 1.5f;

                (aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior).TimeBetweenShots = 0.5f;
                (aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior).ReloadSpeed = 8f;
                (aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior).MagazineCapacity = 2;
            }
        }
    }
}
