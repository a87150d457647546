/*
 * Builds a custom enemy prefab once, gives it the behaviour that runs it, and adds a gun, a hand,
 * death effects and bullet definitions. BuildPrefab sets up sprites, colliders, animations and a
 * behavior speculator, and registers the actor under "exb:grunt_goon". Its single attack runs the
 * GunslingerShoot bullet script on each shot. That script reads GunslingerBehavior.isBurnt to
 * choose between a spread flaming missile and a spore bullet that changes speed.
 * GunslingerBehavior engages the enemy only after the primary player has shared its room for half
 * a second. It switches the enemy to a burnt form either through the TheWorldBurns radio message
 * (OnBurn, then DoWait) or at once through InstaBurnUp, and both paths retune the first attack
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dungeonator;
using Alexandria.EnemyAPI;
using Alexandria.Misc;
using Brave.BulletScript;
using ItemAPI;
using UnityEngine;
using Gungeon;
using ExpandTheGungeon.ModInteractions;
using Alexandria.PrefabAPI;

namespace ExpandBosses
{
    /// <summary>
    /// Holds the static prefab builder and the nested script and behaviour types; BuildPrefab
    /// creates the prefab's actor through EnemyBuilder rather than by adding a Grunt component.
    /// </summary>
    public class Grunt : AIActor
    {
        /// <summary>
        /// Stays null until BuildPrefab runs; together with the dictionary check below, it stops
        /// the prefab from being built twice.
        /// </summary>
        public static GameObject prefab;

        /// <summary>
        /// The same key names the prefab bundle and is looked up in EnemyBuilder.Dictionary, so a
        /// repeated BuildPrefab call with both present changes nothing.
        /// </summary>
        public static readonly string guid = "Grunt_exb"; 

        public static void BuildPrefab()
        {
            var spriteCollection = StaticCollections.VoltigoonsCollection;
            // Rebuilds if either condition fails, for example when the field still holds an object
            // but the guid is no longer registered.
            if (prefab == null || !EnemyBuilder.Dictionary.ContainsKey(guid))
            {
                prefab = EnemyBuilder.BuildPrefabBundle("Grunt", guid, spriteCollection, 71, new IntVector2(0, 0), new IntVector2(8, 9), true, true);

                // GunslingerBehavior is a BraveBehaviour, so its sprite, aiActor, aiAnimator and
                // aiShooter shortcuts resolve to components on this prefab, and the rest of the
                // setup goes through them.
                var behavior = prefab.AddComponent<GunslingerBehavior>();
                behavior.sprite.collection = spriteCollection;
                // Both the Library property and the library field get the same animation, and the
                // aiAnimator is then pointed at this sprite animator so its directional clips play
                // on it.
                behavior.aiActor.spriteAnimator.Library = StaticCollections.VoltigoonGruntAnimation;
                behavior.aiActor.spriteAnimator.library = StaticCollections.VoltigoonGruntAnimation;
                behavior.aiAnimator.spriteAnimator = behavior.aiActor.spriteAnimator;
                behavior.sprite.IsPerpendicular = true;
                behavior.sprite.HeightOffGround = -0.5f;
                behavior.aiActor.knockbackDoer.weight = 60;
                behavior.aiActor.MovementSpeed = 3.5f;
                behavior.aiActor.healthHaver.PreventAllDamage = false;
                behavior.aiActor.CollisionDamage = 1f;
                behavior.aiActor.IgnoreForRoomClear = false;
                behavior.aiActor.aiAnimator.HitReactChance = 0;
                behavior.aiActor.specRigidbody.CollideWithOthers = true;
                behavior.aiActor.specRigidbody.CollideWithTileMap = true;
                behavior.aiActor.aiAnimator.enabled = true;

                behavior.aiActor.PreventFallingInPitsEver = true;
                // A fire resistAmount of 1; the fire goop that the burnt shots leave is often
                // close to the enemy.
                behavior.aiActor.EffectResistances = new ActorEffectResistance[]
                {
                    new ActorEffectResistance
                    {
                        resistAmount = 1f,
                        resistType = EffectResistanceType.Fire
                    }
                };

                // Current health is forced to 30 here and the maximum is set to 30 below, so the
                // enemy starts at full health.
                behavior.aiActor.healthHaver.ForceSetCurrentHealth(30);
                behavior.aiActor.CollisionKnockbackStrength = 0.0f;
                behavior.aiActor.procedurallyOutlined = true;
                behavior.aiActor.CanTargetPlayers = true;
                behavior.aiActor.reinforceType = 0;
                behavior.aiActor.healthHaver.SetHealthMaximum(30);

                // Replaces any generated colliders with a manual box 10 by 18 pixels, raised 1
                // pixel, on the EnemyCollider layer for movement and blocking.
                behavior.aiActor.specRigidbody.PixelColliders.Clear();
                behavior.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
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
                    ManualRightY = 0
                });
                // A second box with the same size and offset on the EnemyHitBox layer, so shots
                // register over exactly the area that blocks movement.
                behavior.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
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
                    ManualRightY = 0,
                    Enabled = true
                });

                behavior.aiActor.PreventBlackPhantom = false;
                var anim = behavior.aiAnimator;
                // Idle and move clips use four cardinal directions, with names in the order back,
                // right, front, left and FlipType arrays left at their default values.
                anim.IdleAnimation = new DirectionalAnimation { Type = DirectionalAnimation.DirectionType.FourWayCardinal, Prefix = "idle", AnimNames = new string[] { "idle_back", "idle_right", "idle_front", "idle_left" }, Flipped = new DirectionalAnimation.FlipType[4] };
                anim.MoveAnimation = new DirectionalAnimation { Type = DirectionalAnimation.DirectionType.FourWayCardinal, Flipped = new DirectionalAnimation.FlipType[4], AnimNames = new string[] { "walk_back", "walk_right", "walk_front", "walk_left" } };
                // OnBurn and InstaBurnUp set "idle_burnt" and "move_burnt" as overrides, OnBurn
                // plays "burnup", and the death override uses "death_burnt"; renaming any of these
                // breaks those lookups.
                anim.AddNewDirectionAnimation("idle_burnt", new string[] { "idle_burnt_back", "idle_burnt_right", "idle_burnt_front", "idle_burnt_left" }, new DirectionalAnimation.FlipType[4], DirectionalAnimation.DirectionType.FourWayCardinal);
                anim.AddNewDirectionAnimation("move_burnt", new string[] { "walk_burnt_back", "walk_burnt_right", "walk_burnt_front", "walk_burnt_left" }, new DirectionalAnimation.FlipType[4], DirectionalAnimation.DirectionType.FourWayCardinal);
                anim.AddNewDirectionAnimation("burnup", new string[] { "burnup" }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);
                anim.AddNewDirectionAnimation("death_burnt", new string[] { "death_burnt" }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);
                anim.AddNewDirectionAnimation("death", new string[] { "death" }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);
                // Dictionary keys are frame indices inside the intro clip: frame 4 and frame 9
                // each get a sound.
                behavior.spriteAnimator.AddSoundsToAnimationFrame("intro", new Dictionary<int, string>()
                    {
                        { 4, "Play_CHR_robot_roll_01" },
                        { 9, "Play_WPN_dartgun_reload_01" }
                    });

                var speculator = prefab.GetComponent<BehaviorSpeculator>();
                prefab.GetComponent<ObjectVisibilityManager>();
                // A stock enemy loaded by guid; its speculator supplies the tick-timing and facing
                // fields that are copied near the end of this method.
                var templateSpeculator = EnemyDatabase.GetOrLoadByGuid("43426a2e39584871b287ac31df04b544").behaviorSpeculator;
                speculator.OtherBehaviors = templateSpeculator.OtherBehaviors;
                // Looks for players within 35 units in line of sight and rechecks every 0.25
                // seconds.
                speculator.TargetBehaviors = new List<TargetBehaviorBase>
                {
                    new TargetPlayerBehavior()
                    {
                        Radius = 35f,
                        LineOfSight = true,
                        ObjectPermanence = true,
                        SearchInterval = 0.25f,
                        PauseOnTargetSwitch = false,
                        PauseTime = 0.25f,
                    }
                };
                // Paths toward the target, repathing every 0.125 seconds, and stops once within
                // the custom range of 5 units.
                speculator.MovementBehaviors = new List<MovementBehaviorBase>()
                {
                    new SeekTargetBehavior()
                    {
                        ExternalCooldownSource = true,
                        StopWhenInRange = true,
                        CustomRange = 5f,
                        LineOfSight = false,
                        ReturnToSpawn = false,
                        SpawnTetherDistance = 0f,
                        PathInterval = 0.125f,
                        SpecifyRange = false,
                        MinActiveRange = 0f,
                        MaxActiveRange = 0f
                    },
                };
                var gunAttachPoint = Toolbox.GenerateTransformPoint(behavior.gameObject, new Vector2(0.25f, 0.5f), "L");
                // The only attack has probability 1. With MagazineCapacity 5, EmptiesClip and
                // TimeBetweenShots 0.35, a burst fires five shots over about 1.4 seconds (four
                // gaps of 0.35), then the reload of 2 and the Cooldown of 7 apply.
                speculator.AttackBehaviorGroup.AttackBehaviors = new List<AttackBehaviorGroup.AttackGroupItem>()
                {
                    new AttackBehaviorGroup.AttackGroupItem
                    {
                        // OnBurn and InstaBurnUp cast entry 0 of this list to ShootGunBehavior, so
                        // this item must stay first and keep that type, or those casts yield null.
                        NickName = "GUN",
                        Probability = 1f,
                        Behavior = new ShootGunBehavior
                        {
                            GroupCooldownVariance = 1f,
                            LineOfSight = false,
                            WeaponType = WeaponType.BulletScript,
                            OverrideBulletName = null,
                            BulletScript = new CustomBulletScriptSelector(typeof(Grunt.GunslingerShoot)),
                            FixTargetDuringAttack = true,
                            StopDuringAttack = true,
                            LeadAmount = 1f,
                            LeadChance = 0.6f,
                            RespectReload = true,
                            MagazineCapacity = 5,
                            ReloadSpeed = 2,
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
                            CooldownVariance = 0f,
                            AttackCooldown = 0f,
                            GlobalCooldown = 0f,
                            InitialCooldown = 0f,
                            InitialCooldownVariance = 0f,
                            GroupName = null,
                            GroupCooldown = 0f,
                            MinRange = 0,
                            Range = 20,
                            MinWallDistance = 0f,
                            MaxEnemiesInRoom = 0,
                            MinHealthThreshold = 0f,
                            MaxHealthThreshold = 1f,
                            HealthThresholds = new float[0],
                            AccumulateHealthThresholds = true,
                            targetAreaStyle = null,
                            IsBlackPhantom = false,
                            resetCooldownOnDamage = null,
                            RequiresLineOfSight = true,
                            MaxUsages = 0
                        },                       
                    },
                };
                // OtherBehaviors and OverrideBehaviors end up as empty lists, which replaces the
                // template list assigned earlier.
                speculator.OtherBehaviors = new List<BehaviorBase>();
                speculator.OverrideBehaviors = new List<OverrideBehaviorBase>();
                // Builds a separate hand object from the Voltigunner collection with a lit,
                // emissive shader; it is later parented under the gun attach point and passed to
                // the shooter setup.
                var hand = PrefabBuilder.BuildObject("VoltigunnerHand").AddComponent<PlayerHandController>();
                var handSprite = hand.gameObject.AddComponent<tk2dSprite>();
                handSprite.collection = StaticCollections.VoltigunnerCollection;
                handSprite.SetSprite(StaticCollections.VoltigunnerCollection.GetSpriteIdByName("all_voltigunner_hand_001"));
                hand.ForceRenderersOff = false;
                hand.sprite.usesOverrideMaterial = true;
                hand.sprite.CachedPerpState = tk2dBaseSprite.PerpendicularState.PERPENDICULAR;
                hand.renderer.enabled = true;
                hand.sprite.renderer.material.shader = ShaderCache.Acquire("Brave/LitTk2dCustomFalloffTintableTiltedCutoutEmissive");
                hand.sprite.renderer.material.EnableKeyword("BRIGHTNESS_CLAMP_ON");
                // Expects the built object to have a child named GunAttachPoint; without it Find
                // returns null and .gameObject throws. The point is moved to the actor origin,
                // then given local offset (-0.125, 0.25).
                var gunAttach = behavior.transform.Find("GunAttachPoint").gameObject;
                gunAttach.transform.position = behavior.aiActor.transform.position;
                gunAttach.transform.parent = behavior.transform;
                gunAttach.transform.localPosition = new Vector2(-0.125f, 0.25f);
                hand.transform.parent = gunAttach.transform;
                behavior.sprite.usesOverrideMaterial = true;
                Toolbox.DestroyUnnecessaryHandObjects(behavior.transform);
                // Copies the Bullet Kin shooter setup onto this enemy with WeedWhacker.ID as the
                // gun, mounted at the attach point with the new hand; the next line sets the same
                // attach point on the shooter explicitly.
                EnemyBuilder.DuplicateAIShooterAndAIBulletBank(behavior.gameObject, EnemyDatabase.GetOrLoadByGuid(Alexandria.EnemyGUIDs.Bullet_Kin_GUID).aiShooter, behavior.GetComponent<AIBulletBank>(), WeedWhacker.ID, gunAttach.transform, null, hand);
                behavior.aiShooter.gunAttachPoint = gunAttach.transform;

                // Copies tick timing, post-awaken delay and starting-facing settings from the
                // template speculator, so this enemy thinks at the same cadence.
                speculator.InstantFirstTick = templateSpeculator.InstantFirstTick;
                speculator.TickInterval = templateSpeculator.TickInterval;
                speculator.PostAwakenDelay = templateSpeculator.PostAwakenDelay;
                speculator.RemoveDelayOnReinforce = templateSpeculator.RemoveDelayOnReinforce;
                speculator.OverrideStartingFacingDirection = templateSpeculator.OverrideStartingFacingDirection;
                speculator.StartingFacingDirection = templateSpeculator.StartingFacingDirection;
                speculator.SkipTimingDifferentiator = templateSpeculator.SkipTimingDifferentiator;
                // Adds the actor to the game's enemy table under "exb:grunt_goon".
                Gungeon.Game.Enemies.Add("exb:grunt_goon", behavior.aiActor);

                // The actor's display name is a string key, which the Enemies string table maps to
                // "Gunslinger".
                ETGMod.Databases.Strings.Enemies.Set("#GRUNT_NAME_EXB", "Gunslinger");
                behavior.aiActor.OverrideDisplayName = "#GRUNT_NAME_EXB";
                // Any existing EncounterTrackable is destroyed and replaced by a fresh one with a
                // blank journal entry.
                if (behavior.GetComponent<EncounterTrackable>() != null)
                {
                    GameObject.Destroy(behavior.GetComponent<EncounterTrackable>());
                }
                behavior.encounterTrackable = behavior.gameObject.AddComponent<EncounterTrackable>();
                behavior.encounterTrackable.journalData = new JournalEntry();
                // The death explosion reuses the explosion data of the enemy referenced by
                // Pinhead_GUID and fires on death.
                var explodeComponent = behavior.gameObject.AddComponent<ExplodeOnDeath>();
                explodeComponent.explosionData = EnemyDatabase.GetOrLoadByGuid(Alexandria.EnemyGUIDs.Pinhead_GUID).GetComponent<ExplodeOnDeath>().explosionData;
                explodeComponent.deathType = OnDeathBehavior.DeathType.OnDeath;
                // GunslingerShoot fires "spore2" in the normal state and "missile" in the burnt
                // state by name from this bank, so those shots depend on these additions.
                behavior.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore1"));
                behavior.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore2"));
                behavior.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("4d164ba3f62648809a4a82c90fc22cae").bulletBank.GetBullet("missile"));
                // On death, bursts 3 to 7 metal gibs and 6 to 15 burnt leaves, and the leaves are
                // thrown with three times the force.
                var debrisDrops = behavior.aiActor.gameObject.AddComponent<SpawnShardsOnDeath>();
                debrisDrops.deathType = OnDeathBehavior.DeathType.OnDeath;
                debrisDrops.breakStyle = MinorBreakable.BreakStyle.BURST;
                debrisDrops.verticalSpeed = 1;
                debrisDrops.heightOffGround = 1;
                debrisDrops.shardClusters = new ShardCluster[]
                    {
                        new ShardCluster
                        {
                            clusterObjects =  Code.Objects.RoomObjects.Metal_Gib_Debris.ToArray(),
                            minFromCluster = 3,
                            maxFromCluster = 7,
                            forceMultiplier = 1
                        },
                        new ShardCluster
                        {
                            clusterObjects =  Code.Objects.RoomObjects.Leaves_Burnt_Debris.ToArray(),
                            minFromCluster = 6,
                            maxFromCluster = 15,
                            forceMultiplier = 3
                        }
                    };
            }
        }

        /// <summary>
        /// Fires exactly one projectile each time it runs and then ends; the projectile's kind
        /// depends on whether the firing enemy has burnt.
        /// </summary>
        public class GunslingerShoot : Script
        {
            public override IEnumerator Top()
            {
                // Looks up GunslingerBehavior on the firing actor, so any actor running this
                // script must carry that component.
                var isBurnt = this.BulletBank.aiActor.GetComponent<Grunt.GunslingerBehavior>().isBurnt;
                if (isBurnt)
                {
                    AkSoundEngine.PostEvent("Play_WPN_flare_shot_01", this.BulletBank.aiActor.gameObject);
                    // Aims with lead 1 for a bullet speed of 20, then adds a whole-number offset;
                    // int Random.Range excludes its upper bound, so the spread runs from -12 to 11
                    // degrees, and the missile flies at speed 10.
                    this.Fire(new Direction((UnityEngine.Random.Range(-12, 12) + base.GetAimDirection(1f, 20f)), DirectionType.Absolute, -1f), new Speed(10f), new FlamerBullet());
                }
                else
                {
                    AkSoundEngine.PostEvent("Play_WPN_magnum_shot_01", this.BulletBank.aiActor.gameObject);
                    // Fires spore2 with no spread at speed 7; SpeedChangingBullet is given a
                    // target speed of 9 and a term of 120.
                    this.Fire(new Direction((0f + base.GetAimDirection(1f, 20f)), DirectionType.Absolute, -1f), new Speed(7f), new SpeedChangingBullet("spore2", 9f, 120, -1, false));
                }
                yield break;
            }

            /// <summary>
            /// Uses the "missile" definition but freezes its animation and trail, keeps it out of
            /// the projectile pool, and leaves fire goop where it ends.
            /// </summary>
            private class FlamerBullet : Bullet
            {
                public FlamerBullet() : base("missile", false, false, false)
                {
                }

                //Stop Animating
                public override IEnumerator Top()
                {
                    this.Projectile.spriteAnimator.StopAndResetFrameToDefault();
                    BraveUtility.EnableEmission(this.Projectile.ParticleTrail, false);
                    // Disables pooling and removes the projectile from the pool, so this altered
                    // missile object is not handed out again for later shots.
                    this.Projectile.BulletScriptSettings.preventPooling = true;
                    ProjectileUtility.RemoveFromPool(this.Projectile);
                    yield break;
                }

                public override void OnBulletDestruction(Bullet.DestroyType destroyType, SpeculativeRigidbody hitRigidbody, bool preventSpawningProjectiles)
                {
                    // Unless the destruction suppresses spawning, adds a fire goop circle of
                    // radius 3 at the projectile's last position, spread over 1 second.
                    if (!preventSpawningProjectiles)
                    {
                        DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.FireDef).TimedAddGoopCircle(this.Projectile.transform.PositionVector2(), 3f, 1f, false);
                    }
                }
            }
        }

        /// <summary>
        /// Runtime state for each enemy: delays engagement until the player has shared the room,
        /// and carries out the change to the burnt form.
        /// </summary>
        public class GunslingerBehavior : BraveBehaviour
        {
            /// <summary>
            /// The enemy's current room; Update refreshes it every frame, and CheckPlayerRoom and
            /// LateEngage compare it with the primary player's room.
            /// </summary>
            private RoomHandler m_StartRoom;

            public void Update()
            {
                m_StartRoom = aiActor.GetAbsoluteParentRoom();

                // The room check runs only until HasBeenEngaged becomes true.
                if (aiActor.HasBeenEngaged == false)
                {
                    CheckPlayerRoom();
                }
            }

            private void CheckPlayerRoom()
            {
                // A null player room means the player is in no room, and the enemy then stays
                // unengaged.
                if ((GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null) && (m_StartRoom == GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom()))
                {
                    // The coroutine is hosted on GameManager, so it keeps running even if this
                    // enemy's object is deactivated.
                    GameManager.Instance.StartCoroutine(LateEngage());
                }
                else
                {
                    aiActor.HasBeenEngaged = false;
                }
            }

            private IEnumerator LateEngage()
            {
                // Rechecks after 0.5 seconds, so a player who leaves the room within that time
                // does not engage the enemy.
                yield return new WaitForSeconds(0.5f);

                if ((GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null) && (m_StartRoom == GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom()))
                {
                    aiActor.HasBeenEngaged = true;
                }
            }

            void Start()
            {
                // Subscribes OnBurn to the "TheWorldBurns" message and records the start room
                // before the first Update.
                Code.GlobalMessageRadio.RegisterObjectToRadio(base.gameObject, new List<string>() { "TheWorldBurns" }, OnBurn);
                m_StartRoom = aiActor.GetAbsoluteParentRoom();
                aiActor.healthHaver.OnPreDeath += (obj) => { AkSoundEngine.PostEvent("Play_enm_mech_death_01", aiActor.gameObject); };
            }

            /// <summary>
            /// Applies the burn once, since later messages return early on isBurnt. It freezes AI
            /// and the gun, plays "burnup", and leaves DoWait to swap the weapon and resume the AI.
            /// </summary>
            public void OnBurn(GameObject self, string Message) //its 'burning' time!
            {
                switch (Message)
                {
                    case "TheWorldBurns":
                        if (isBurnt) return;
                        isBurnt = true;
                        // Grants an invulnerable period with an argument of 3 while the
                        // transformation plays.
                        aiActor.healthHaver.HandleInvulnerablePeriod(3);
                        aiActor.aiAnimator.OverrideIdleAnimation = "idle_burnt";
                        aiActor.aiAnimator.OverrideMoveAnimation = "move_burnt";
                        // The speculator stays disabled until DoWait re-enables it at the end, so
                        // interrupting that coroutine leaves the enemy inactive.
                        aiActor.behaviorSpeculator.InterruptAndDisable();
                        aiShooter.ToggleGunAndHandRenderers(false, "phaseChange");
                        aiAnimator.Play("burnup", AIAnimator.AnimatorState.StateEndType.UntilFinished, -1f, -1f, true, "");
                        // GunLocked is cleared before DoWait destroys and replaces the current
                        // weapon.
                        aiShooter.Inventory.GunLocked.BaseValue = false;
                        aiActor.healthHaver.chanceToSpawnBulletScript = 0.5f;
                        StartCoroutine(DoWait(PickupObjectDatabase.GetById(275) as Gun));
                        aiActor.healthHaver.overrideDeathAnimation = "death_burnt";
                        aiActor.ClearPath();
                        // Movement stays at 0 until DoWait sets 1.5. The lines after this retune
                        // attack 0 to one round per magazine, a reload of 7 and 1 second between
                        // shots, with the magazine filled now.
                        aiActor.MovementSpeed = 0;
                        ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).TimeBetweenShots = 1.0f;
                        ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).ReloadSpeed = 7;
                        ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).MagazineCapacity = 1;
                        ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).m_remainingAmmo = 1;

                        break;
                }
            }

            /// <summary>
            /// GunslingerShoot reads this flag to pick its projectile, and OnBurn checks it so the
            /// burn happens only once.
            /// </summary>
            public bool isBurnt = false;
            /// <summary>
            /// Timeline: a random wait of 0.5 to 2.1 s, then drop all guns, 1 s, a leaf burst, 1.5
            /// s, equip the new gun at speed 1.5 with dust, 0.5 s, then resume AI. With a first
            /// wait of 1.0 s, the AI returns about 4.0 s after OnBurn.
            /// </summary>
            public IEnumerator DoWait(Gun gun)
            {
                float elapsed = 0f;
                float target = UnityEngine.Random.Range(0.5f, 2.1f);
                while (elapsed < target)
                {
                    // Each loop counts BraveTime.DeltaTime one frame at a time instead of waiting
                    // on a fixed timer.
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                // Sets the new equipped id and clears the cached-gun flag before destroying guns,
                // so the shooter does not keep pointing at the removed weapon.
                aiActor.aiShooter.equippedGunId = gun.PickupObjectId;
                aiShooter.m_hasCachedGun = false;
                aiShooter.Inventory.DestroyAllGuns();
                elapsed = 0f;
                while (elapsed < 1f)
                {
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }

                elapsed = 0f;
                // Spawns 7 to 11 burnt leaf pieces from the actor, with force multiplier 3, as the
                // visual moment of the swap.
                Toolbox.SpawnDebris(aiActor, new ShardCluster[]
                    {
                        new ShardCluster
                        {
                            clusterObjects = Code.Objects.RoomObjects.Leaves_Burnt_Debris.ToArray(),
                            forceMultiplier = 3,
                            maxFromCluster = 11,
                            minFromCluster = 7
                        }
                    }, Vector2.zero, -45f, 45f, 3f, 10f, 0.1f, -2f);
                while (elapsed < 1.5f)
                {
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                aiActor.MovementSpeed = 1.5f;
                // Adds the gun, then writes it into both the shooter's cache and the inventory's
                // current-gun field so both refer to the same object.
                var gunPopper = aiShooter.Inventory.AddGunToInventory(gun, true);
                aiShooter.m_cachedGun = gunPopper;
                aiShooter.Inventory.m_currentGun = gunPopper;
                elapsed = 0f;
                AkSoundEngine.PostEvent("Play_OBJ_weapon_pickup_01", this.aiActor.gameObject);
                gunPopper.gameObject.SetActive(true);
                // Uses the dust VFX from pickup 665 cast to MachoBraceItem, places it 1.25 units
                // left of and below the enemy, and destroys it after 2 seconds.
                GameObject dustVfx = SpawnManager.SpawnVFX((PickupObjectDatabase.GetById(665) as MachoBraceItem).DustUpVFX, false);
                dustVfx.transform.position = (base.transform.position - new Vector3(1.25f, 1.25f));
                Destroy(dustVfx, 2f);
                aiShooter.ToggleGunAndHandRenderers(true, "phaseChange");
                while (elapsed < 0.5f)
                {
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                // Re-enables the speculator that OnBurn disabled, which lets the enemy target,
                // move and shoot again.
                aiActor.behaviorSpeculator.enabled = true;
            }

            /// <summary>
            /// Reaches the same end state as OnBurn plus DoWait at once, with no animation, waits,
            /// invulnerability or AI interruption. Setting isBurnt first makes a later
            /// TheWorldBurns message do nothing.
            /// </summary>
            public void InstaBurnUp()
            {
                isBurnt = true;
                aiActor.aiAnimator.OverrideIdleAnimation = "idle_burnt";
                aiActor.aiAnimator.OverrideMoveAnimation = "move_burnt";
                Gun gun = PickupObjectDatabase.GetById(275) as Gun;
                aiActor.aiShooter.equippedGunId = gun.PickupObjectId;
                aiShooter.m_hasCachedGun = false;
                aiShooter.Inventory.DestroyAllGuns();
                var gunPopper = aiShooter.Inventory.AddGunToInventory(gun, true);
                aiShooter.m_cachedGun = gunPopper;
                aiShooter.Inventory.m_currentGun = gunPopper;
                gunPopper.gameObject.SetActive(true);
                aiActor.healthHaver.overrideDeathAnimation = "death_burnt";
                // Uses the same speed and attack-0 tuning as the burnt path: one round per
                // magazine, reload 7, and 1 second between shots.
                aiActor.MovementSpeed = 1.5f;
                ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).TimeBetweenShots = 1.0f;
                ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).ReloadSpeed = 7;
                ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).MagazineCapacity = 1;
                ((aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior as ShootGunBehavior)).m_remainingAmmo = 1;
            }
        }
    }
}
