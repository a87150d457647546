/*
 * Builds and registers a stationary enemy prefab that waits for the player to share its room, then
 * fires homing missiles that each burst into six spores when destroyed. BuildPrefab assembles the
 * sprites, colliders, animations, targeting and the single attack. It also adds the death
 * explosion, the shards, and the missile and spore bullets the scripts need. The EatMissiles
 * script chooses between the "L" and "R" transform points created in BuildPrefab from the current
 * clip name, then fires one HomingBullet, which steers toward the player before splitting.
 * EnemyBehavior, attached to the prefab, sets HasBeenEngaged only after the primary player has
 * been in the actor's room for half a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alexandria;
using Alexandria.EnemyAPI;
using UnityEngine;
using GungeonAPI;
using Alexandria.BreakableAPI;
using Alexandria.Misc;
using ExpandBosses.Code.Objects;
using BepInEx;
using Alexandria.ItemAPI;
using Brave.BulletScript;
using Dungeonator;

namespace ExpandBosses
{
    public class BurntSniperGoon : AIActor
    {
        /// <summary>
        /// Serves as the prefab name and as the key looked up in EnemyBuilder.Dictionary to decide
        /// whether BuildPrefab has to build again.
        /// </summary>
        public static readonly string guid = "BurntSniperGoon";
        /// <summary>
        /// Holds the built prefab; BuildPrefab leaves it untouched while it is set and its guid is
        /// still registered.
        /// </summary>
        public static GameObject prefab;
        /// <summary>
        /// Builds the prefab at most once per registration: a repeated call does nothing while
        /// prefab is set and the guid is in EnemyBuilder.Dictionary. Steps that later code depends
        /// on include the named "L" and "R" points, which EatMissiles finds at fire time, and the
        /// two bullets added to the bank, which the missile and its spores are created from.
        /// </summary>
        public static void BuildPrefab()
        {
            var collection = StaticCollections.VoltigoonsCollection;
            // Either condition failing triggers a rebuild, so a prefab whose guid is missing from
            // the dictionary is built again even if the field is set.
            if (prefab == null || !EnemyBuilder.Dictionary.ContainsKey(BurntSniperGoon.guid))
            {
                prefab = EnemyBuilder.BuildPrefabBundle(BurntSniperGoon.guid, BurntSniperGoon.guid, collection, 20, new IntVector2(0, 0), new IntVector2(8, 9), false, true);


                var component = prefab.AddComponent<EnemyBehavior>();


                component.sprite.collection = collection;
                // Both the Library property and the library field receive the same animation
                // asset, and the AIAnimator is then pointed at the actor's sprite animator so the
                // directional animations added below play clips from that library.
                component.aiActor.spriteAnimator.Library = StaticCollections.VoltigoonsAnimation;
                component.aiActor.spriteAnimator.library = StaticCollections.VoltigoonsAnimation;
                component.aiAnimator.spriteAnimator = component.aiActor.spriteAnimator;

                component.sprite.IsPerpendicular = true;
                component.sprite.HeightOffGround = -0.5f;
                component.aiActor.knockbackDoer.weight = 120f;
                // Zero speed, together with the empty MovementBehaviors list set later, keeps the
                // enemy rooted in place; it only faces left or right and shoots.
                component.aiActor.MovementSpeed = 0f;
                component.aiActor.healthHaver.PreventAllDamage = false;
                component.aiActor.CollisionDamage = 1f;
                component.aiActor.IgnoreForRoomClear = false;
                component.aiAnimator.HitReactChance = 0f;
                component.aiActor.specRigidbody.CollideWithOthers = true;
                component.aiActor.specRigidbody.CollideWithTileMap = true;
                component.aiAnimator.enabled = true;
                component.aiActor.PreventFallingInPitsEver = true;
                // Gives full resistance (amount 1) to poison only; no other effect type gets a
                // resistance entry.
                component.aiActor.EffectResistances = new ActorEffectResistance[] { new ActorEffectResistance() { resistAmount = 1f, resistType = EffectResistanceType.Poison } };
                // Current and maximum health are both set to 27, so the enemy spawns at full
                // health.
                component.aiActor.healthHaver.ForceSetCurrentHealth(27f);
                component.aiActor.CollisionKnockbackStrength = 0f;
                component.aiActor.procedurallyOutlined = true;
                component.aiActor.CanTargetPlayers = true;
                component.aiActor.healthHaver.SetHealthMaximum(27f, null, false);
                // Drops whatever colliders the builder generated, so the two manual boxes added
                // next are the only ones.
                component.aiActor.specRigidbody.PixelColliders.Clear();
                // Physics box of 12 by 12 pixels at offset (10, -1), on the enemy collider layer
                // used for collisions with walls and other bodies.
                component.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyCollider,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 10,
                    ManualOffsetY = -1,
                    ManualWidth = 12,
                    ManualHeight = 12,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0
                });
                // Hitbox with the same size and offset as the physics box, so projectiles register
                // on exactly the area the body occupies.
                component.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyHitBox,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 10,
                    ManualOffsetY = -1,
                    ManualWidth = 12,
                    ManualHeight = 12,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                    Enabled = true
                });
                component.aiActor.PreventBlackPhantom = false;
                AIAnimator aiAnimator = component.aiAnimator;
                // The idle animation picks idle_right or idle_left from the facing direction.
                aiAnimator.IdleAnimation = new DirectionalAnimation
                {
                    Type = DirectionalAnimation.DirectionType.TwoWayHorizontal,
                    Flipped = new DirectionalAnimation.FlipType[2],
                    Prefix = "idle",
                    AnimNames = new string[] { "idle_right", "idle_left" }
                };
                // An empty move animation, since the enemy never moves.
                aiAnimator.MoveAnimation = new DirectionalAnimation();
                // The "awaken" animation plays the "spawn" clip, which is used because
                // AwakenAnimType is set to Awaken further down.
                EnemyBuildingTools.AddNewDirectionAnimation(aiAnimator, "awaken", new string[]
                {
                    "spawn"
                }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);
                // This name must match the attack's FireAnimation. Its left clip name contains
                // "left", which EatMissiles reads while the animation plays to fire from the "L"
                // point.
                EnemyBuildingTools.AddNewDirectionAnimation(aiAnimator, "fire_in_the_hole", new string[]
                {
                    "burntsniper_fire_right",
                    "burntsniper_fire_left"
                }, new DirectionalAnimation.FlipType[2], DirectionalAnimation.DirectionType.TwoWayHorizontal);
                EnemyBuildingTools.AddNewDirectionAnimation(aiAnimator, "death", new string[]
                {
                    "death"
                }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);

                component.aiActor.reinforceType = AIActor.ReinforceType.SkipVfx;
                component.aiActor.AwakenAnimType = AIActor.AwakenAnimationType.Awaken;
                // Keys are frame indices within the awaken clip, so the sound at key 13 plays when
                // frame 13 is shown.
                Tk2dSpriteAnimatorUtility.AddSoundsToAnimationFrame(component.aiActor.spriteAnimator, "awaken", new Dictionary<int, string>
                {
                    {
                        2,
                        "Play_WPN_tiger_gore_01"
                    },
                    {
                        5,
                        "Play_WPN_tiger_gore_01"
                    },
                    {
                        13,
                        "Play_OBJ_turret_set_01"
                    },
                    {
                        17,
                        "Play_WPN_bubblegun_shot_01"
                    },
                    {
                        22,
                        "Play_OBJ_weapon_pickup_01"
                    }
                });

                List<int> notOopsies = new List<int>();
                // Shifts every awaken frame, indices 0 through 23, by 0.75 units to the left;
                // notOopsies is passed as an empty list.
                Toolbox.AddOffsetToFrames(component.spriteAnimator, "awaken", new Dictionary<int, Vector3>
                {
                    {
                        0,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        1,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        2,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        3,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        4,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        5,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        6,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        7,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        8,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        9,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        10,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        11,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        12,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        13,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        14,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        15,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        16,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        17,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        18,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        19,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        20,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        21,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        22,
                        new Vector3(-0.75f, 0f)
                    },
                    {
                        23,
                        new Vector3(-0.75f, 0f)
                    }
                }, notOopsies);

                BehaviorSpeculator behaviorSpeculator = prefab.GetComponent<BehaviorSpeculator>();
                ObjectVisibilityManager objectVisibilityManager = prefab.GetComponent<ObjectVisibilityManager>();
                // Several timing settings below come from the speculator of the enemy loaded by
                // this guid, so that enemy must be loadable when BuildPrefab runs.
                BehaviorSpeculator mollySpeculator = EnemyDatabase.GetOrLoadByGuid("43426a2e39584871b287ac31df04b544").behaviorSpeculator;
                behaviorSpeculator.OtherBehaviors = mollySpeculator.OtherBehaviors;
                behaviorSpeculator.TargetBehaviors = new List<TargetBehaviorBase>
                {
                    new TargetPlayerBehavior
                    {
                        // Targets the player within a radius of 35, requiring line of sight and
                        // searching again every 0.25 seconds.
                        Radius = 35f,
                        LineOfSight = true,
                        ObjectPermanence = true,
                        SearchInterval = 0.25f,
                        PauseOnTargetSwitch = false,
                        PauseTime = 0.25f
                    }
                };
                behaviorSpeculator.MovementBehaviors = new List<MovementBehaviorBase>();

                // Child points named "L" and "R" sit 0.25 and 1.75 units to the right at height
                // 0.5. EatMissiles looks them up by these names, so they and the lookups must
                // change together.
                GameObject missileTransform = Toolbox.GenerateTransformPoint(component.gameObject, new Vector2(0.25f, 0.5f), "L");
                GameObject sporeTransform = Toolbox.GenerateTransformPoint(component.gameObject, new Vector2(1.75f, 0.5f), "R");
                #region Attack Behaviors

                // With only one item in the group, its Probability of 4 is the sole weight, so
                // this missile attack is the one picked every time. It waits 5 seconds before the
                // first volley and 5 seconds between volleys, cannot be interrupted once started,
                // and plays fire_in_the_hole while shooting. Its ShootPoint is the "L" point, but
                // EatMissiles overrides the firing position from the clip name.
                behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors = new List<AttackBehaviorGroup.AttackGroupItem>
                {
                    new AttackBehaviorGroup.AttackGroupItem
                    {
                        Probability = 4f,
                        Behavior = new ShootBehavior
                        {
                            ShootPoint = missileTransform,
                            InitialCooldown = 5,
                            BulletScript = new CustomBulletScriptSelector(typeof(EatMissiles)),
                            LeadAmount = 0f,
                            AttackCooldown = 0f,
                            Cooldown = 5f,
                            RequiresLineOfSight = true,
                            MultipleFireEvents = true,
                            Uninterruptible = true,
                            MaxEnemiesInRoom = -1,
                            FireAnimation = "fire_in_the_hole",

                        },
                        NickName = "MISSLE"
                    }
                };
                #endregion

                // Leaves the enemy with no other or override behaviors, replacing the list taken
                // from mollySpeculator above.
                behaviorSpeculator.OtherBehaviors = new List<BehaviorBase>();
                behaviorSpeculator.OverrideBehaviors = new List<OverrideBehaviorBase>();
                // Tick, awaken-delay and facing settings are taken from mollySpeculator, so this
                // enemy thinks on the same schedule.
                behaviorSpeculator.InstantFirstTick = mollySpeculator.InstantFirstTick;
                behaviorSpeculator.TickInterval = mollySpeculator.TickInterval;
                behaviorSpeculator.PostAwakenDelay = mollySpeculator.PostAwakenDelay;
                behaviorSpeculator.RemoveDelayOnReinforce = mollySpeculator.RemoveDelayOnReinforce;
                behaviorSpeculator.OverrideStartingFacingDirection = mollySpeculator.OverrideStartingFacingDirection;
                behaviorSpeculator.StartingFacingDirection = mollySpeculator.StartingFacingDirection;
                behaviorSpeculator.SkipTimingDifferentiator = mollySpeculator.SkipTimingDifferentiator;

                // Registers the actor under "exb:burnt_sniper_goon" and shows it through the
                // string key, which resolves to "Burnt Sniper".
                Gungeon.Game.Enemies.Add("exb:burnt_sniper_goon", component.aiActor);
                ETGMod.Databases.Strings.Enemies.Set("#BURNTSNIPER_BOSSNAME_2", "Burnt Sniper");
                component.aiActor.OverrideDisplayName = "#BURNTSNIPER_BOSSNAME_2";

                // Removes any existing EncounterTrackable and adds a fresh one holding an empty
                // journal entry.
                if (component.GetComponent<EncounterTrackable>() != null)
                {
                    UnityEngine.Object.Destroy(component.GetComponent<EncounterTrackable>());
                }
                component.encounterTrackable = component.gameObject.AddComponent<EncounterTrackable>();
                component.encounterTrackable.journalData = new JournalEntry();

                // Adds the prefab to the enemy database under the same id used for the game's
                // enemy list.
                EnemyBuilder.AddEnemyToDatabase(component.gameObject, "exb:burnt_sniper_goon");

                // Copies the explosion settings from the enemy at Pinhead_GUID. PreDeath sets it
                // off as death begins, ahead of the shards below, which use Death.
                ExplodeOnDeath explode = component.gameObject.AddComponent<ExplodeOnDeath>();
                explode.explosionData = EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Pinhead_GUID).GetComponent<ExplodeOnDeath>().explosionData;
                explode.deathType = OnDeathBehavior.DeathType.PreDeath;

                // HomingBullet is built from the bank's "missile" entry and fires "spore2" on
                // destruction, so both entries are pulled here from other enemies' bullet banks by
                // guid.
                component.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("4d164ba3f62648809a4a82c90fc22cae").bulletBank.GetBullet("missile"));
                component.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore2"));

                // On death bursts between 5 and 11 metal gibs, launched from height 1 with
                // vertical speed 1.
                SpawnShardsOnDeath shards = component.aiActor.gameObject.AddComponent<SpawnShardsOnDeath>();
                shards.deathType = OnDeathBehavior.DeathType.Death;
                shards.breakStyle = MinorBreakable.BreakStyle.BURST;
                shards.verticalSpeed = 1f;
                shards.heightOffGround = 1f;
                shards.shardClusters = new ShardCluster[] {
                    new ShardCluster()
					{
						clusterObjects = ExpandBosses.Code.Objects.RoomObjects.Metal_Gib_Debris.ToArray(),
						minFromCluster = 5,
						maxFromCluster = 11,
						forceMultiplier = 1f,
					}
                };
            }
        }

        /// <summary>
        /// Bullet script run by the missile attack: it spawns one muzzle flash and one homing
        /// missile, then holds for 20 frames before ending.
        /// </summary>
        public class EatMissiles : Brave.BulletScript.Script
        {
            public override IEnumerator Top()
            {
                // Spawns the first muzzle flash effect of the gun with pickup id 129 at the root,
                // rotated to the aim angle, and destroys the flash after 3 seconds.
                GameObject muzzleFlash = UnityEngine.Object.Instantiate<GameObject>((PickupObjectDatabase.GetById(129) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, base.RootTransform.position, UnityEngine.Quaternion.Euler(0f, 0f, this.AimDirection));
                UnityEngine.Object.Destroy(muzzleFlash, 3f);

                Vector2 sporeMouth = Vector2.zero;
                // While the fire animation plays, the current clip is burntsniper_fire_left or
                // burntsniper_fire_right. A name containing "left" fires from "L"; any other name
                // fires from "R".
                if (BulletBank.aiActor.spriteAnimator.currentClip.name.Contains("left"))
                {
                    sporeMouth = BulletBank.aiActor.transform.Find("L").transform.PositionVector2();
                }
                else
                {
                    sporeMouth = BulletBank.aiActor.transform.Find("R").transform.PositionVector2();
                }

                // Random.Range with integer arguments excludes the maximum, so the angle is a
                // whole number from -10 to 9.
                Fire(Brave.BulletScript.Offset.OverridePosition(sporeMouth), new Direction(UnityEngine.Random.Range(-10, 10)), new HomingBullet(6f, 22f));
                yield return Wait(20);
            }

            public class LingeringBullet : Bullet
            {
                public LingeringBullet() : base("quickHoming", false, false, false)
                {
                }

                public override IEnumerator Top()
                {
                    yield return Wait(300);
                    Vanish(false);

                    yield break;
                }
            }

            /// <summary>
            /// Missile that launches at startSpeed and flies straight for 30 frames. It then turns
            /// toward the player by at most 1 degree per frame for up to 750 frames, and scatters
            /// six spores when destroyed.
            /// </summary>
            class HomingBullet : Bullet
            {
                private float startSpeed;
                private float ChargeUpSpeed;

                /// <summary>
                /// Takes the bank's "missile" entry by name, so BuildPrefab must have added it
                /// before any missile is fired.
                /// </summary>
                public HomingBullet(float StartSpeed = 6, float ChargeSpeed = 22) : base("missile", false, false, false)
                {
                    this.ChargeUpSpeed = ChargeSpeed;
                    this.startSpeed = StartSpeed;

                }

                /// <summary>
                /// Stops the sprite animation on its default frame and turns the trail off, so the
                /// missile stays unanimated and trail-less until Top starts both.
                /// </summary>
                public override void Initialize()
                {
                    this.Projectile.spriteAnimator.StopAndResetFrameToDefault();
                    Alexandria.Misc.BraveUtility.EnableEmission(Projectile.ParticleTrail, false);
                    base.Initialize();
                }
                public override IEnumerator Top()
                {
                    // Setting Speed alone does not move the projectile; UpdateSpeed applies it.
                    Speed = startSpeed;
                    this.Projectile.UpdateSpeed();
                    this.Projectile.spriteAnimator.Play();
                    Alexandria.Misc.BraveUtility.EnableEmission(Projectile.ParticleTrail, true);
                    this.PostWwiseEvent("Play_BOSS_RatMech_Missile_01", null);
                    this.PostWwiseEvent("Play_WPN_YariRocketLauncher_Shot_01", null);
                    yield return this.Wait(30);
                    // For example, if the player is 30 degrees off the heading, delta is 30 and
                    // MoveTowards adds 1 per frame, so lining up takes about 30 frames. Because
                    // delta is clamped to the range -180 to 180, the turn takes the shorter way.
                    // After 750 frames the missile keeps its last heading.
                    for (int i = 0; i < 750; i++)
                    {
                        float aim = this.GetAimDirection(1f, 16f);
                        float delta = BraveMathCollege.ClampAngle180(aim - this.Direction);
                        if (Mathf.Abs(delta) > 240f)
                        {
                            yield break;
                        }
                        this.Direction += Mathf.MoveTowards(0f, delta, 1f);
                        yield return this.Wait(1);
                    }
                    yield break;
                }
                /// <summary>
                /// Unless spawning is suppressed, fires six spore2 bullets at absolute angles 0,
                /// 60, 120, 180, 240 and 300 with speed 5, then plays an impact sound.
                /// </summary>
                public override void OnBulletDestruction(Bullet.DestroyType destroyType, SpeculativeRigidbody hitRigidbody, bool preventSpawningProjectiles)
                {
                    if (preventSpawningProjectiles)
                    {
                        return;
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        base.Fire(new Direction(i * 60, Brave.BulletScript.DirectionType.Absolute, -1f), new Speed(5f, Brave.BulletScript.SpeedType.Absolute), new Bullet("spore2"));
                    }
                    this.PostWwiseEvent("Play_WPN_smallrocket_impact_01", null);
                }
            }
        }

        /// <summary>
        /// Holds the actor unengaged until the primary player shares its room. Each frame while
        /// unengaged it compares rooms, and on a match it starts a coroutine that engages the actor
        /// after 0.5 seconds if the player is still there.
        /// </summary>
        public class EnemyBehavior : BraveBehaviour
        {
            private RoomHandler m_StartRoom;
            public void Update()
            {
                // Refreshed every frame, so comparisons use the actor's current room rather than
                // the one recorded in Start.
                this.m_StartRoom = this.aiActor.GetAbsoluteParentRoom();
                if (!this.aiActor.HasBeenEngaged)
                {
                    CheckPlayerRoom();
                }
            }

            private void CheckPlayerRoom()
            {
                // A null player room never counts as a match, even when the actor's room is also
                // null.
                if (GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null && GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() == this.m_StartRoom)
                {
                    // The coroutine runs on GameManager rather than on this behaviour, so its
                    // delay keeps running even if this component is disabled.
                    GameManager.Instance.StartCoroutine(LateEngage());
                }
                else
                {
                    this.aiActor.HasBeenEngaged = false;
                }
            }

            private IEnumerator LateEngage()
            {
                yield return new WaitForSeconds(0.5f);
                // Checks the room again after the delay, so a player who leaves within half a
                // second does not engage the actor.
                if (GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null && GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() == this.m_StartRoom)
                {
                    this.aiActor.HasBeenEngaged = true;
                }
            }

            private void Start()
            {
                this.m_StartRoom = this.aiActor.GetAbsoluteParentRoom();
                // Plays a mechanical death sound from the actor's object when pre-death fires.
                this.aiActor.healthHaver.OnPreDeath += (obj) =>
                {
                    AkSoundEngine.PostEvent("Play_enm_mech_death_01", base.aiActor.gameObject);
                };
            }
        }
    }
}
