/*
 * Defines a custom boss made of four parts: a prefab builder that runs once, an intro with two
 * companion enemies and a campfire, a set of bullet scripts, and a runtime controller that places
 * arena props and runs a second, burning phase. BuildPrefab fills an attack list, and the
 * controller's DoBurn later reweights that list by index, so the two must stay in step. The
 * controller's Start spawns bushes and trees and sets a 30% health floor. Update starts DoBurn
 * when the floor is reached or every prop is broken. Bullet scripts reach the controller through
 * GetComponent for the rocket prefab, CombatBushes and PrepareSpawn.
 */
namespace ExpandBosses
{
    using System;

    using System.Collections;

    using System.Collections.Generic;

    using System.Linq;

    using UnityEngine;



    using Alexandria;

    using static Alexandria.EnemyAPI.EnemyBuildingTools;

    using CustomBulletScriptSelector = Alexandria.EnemyAPI.CustomBulletScriptSelector;

    using static ExpandBosses.Code.Objects.RoomObjects;

    using ExpandBosses.Code;

    using ExpandBosses.Code.Objects;

    using Dungeonator;

    using Brave.BulletScript;

    using Random = UnityEngine.Random;

    using Alexandria.ItemAPI;

    using Alexandria.Misc;



    /// <summary>
    /// Holds the static builder and the nested types. The component that BuildPrefab attaches to
    /// the prefab is VoltigunnerController, not this class.
    /// </summary>
    public class VoltigunnerBoss : AIActor
    {
        /// <summary>
        /// BuildPrefab looks this key up in EnemyBuilder.Dictionary and passes it to
        /// BuildPrefabBundle. The console, encounter and database entries use the separate id
        /// "exb:voltigunner_boss".
        /// </summary>
        public static readonly string guid = "VoltigunnerBoss";

        /// <summary>
        /// Set by BuildPrefab and kept for the whole process. While it is non-null and the guid is
        /// registered, later calls skip the build.
        /// </summary>
        public static GameObject prefab;



        /// <summary>
        /// Assembles the boss prefab in one pass. It sets the body, stats and hitboxes, then the
        /// animations with their frame sounds, events and offsets, then the behaviors, hand and
        /// gun, journal text, borrowed bullets and intro. Calling it again after a successful build
        /// does nothing because of the guard below.
        /// </summary>
        public static void BuildPrefab()

        {

            // A single sprite collection serves both the boss body and the separate hand sprite
            // built further down.
            var data = StaticCollections.VoltigunnerCollection;

            // The build runs only when no prefab exists yet or EnemyBuilder does not know the
            // guid. Once both hold, repeated calls cost nothing.
            if (prefab == null || !EnemyBuilder.Dictionary.ContainsKey(guid))

            {

                // Creates the base enemy object from the shared collection under the given name
                // and guid. Every later step configures the GameObject returned here.
                prefab = EnemyBuilder.BuildPrefabBundle(

                      "Voltigunner_Boss",

                      guid,

                      data,

                      0,

                      new IntVector2(0, 0),

                      new IntVector2(8, 9),

                      true, true


                    );

                // All later setup goes through this controller. It reaches sibling components on
                // the same GameObject, such as aiActor, healthHaver, sprite and spriteAnimator,
                // through its BraveBehaviour accessors.
                var controller = prefab.AddComponent<VoltigunnerController>();

                controller.sprite.collection = data;

                controller.aiActor.spriteAnimator.Library = StaticCollections.VoltigunnerAnimation;

                controller.aiActor.spriteAnimator.library = StaticCollections.VoltigunnerAnimation;

                // A temporary copy of the challenge manager prefab is created only so its
                // challenge list can be read. It is destroyed two lines later, once the rocket
                // prefab has been taken from it.
                var go = UnityEngine.Object.Instantiate(BraveResources.Load("Global Prefabs/_ChallengeManager", ".prefab")) as GameObject;

                // Keeps the Rocket prefab from the first challenge entry whose modifier is a
                // SkyRocketChallengeModifier. The Rockets bullet script spawns its missiles from
                // this field. First() throws if the list has no such entry.
                controller.rocket = (go.GetComponent<ChallengeManager>().PossibleChallenges.Where((ChallengeDataEntry c) => c.challenge is SkyRocketChallengeModifier).First().challenge as SkyRocketChallengeModifier).Rocket;
                UnityEngine.Component.Destroy(go);
                // Explosion visuals are taken from the Bullet King's death controller: a small
                // effect and a large one. The death-clip events and the phase change in DoWait
                // create copies of LargeExplosion.
                controller.tinyExplosion = EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Bullet_King_GUID).GetComponent<BulletKingDeathController>().explosionVfx[0];
                controller.LargeExplosion = EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Bullet_King_GUID).GetComponent<BulletKingDeathController>().bigExplosionVfx;
                controller.tinyExplosion = EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Bullet_King_GUID).GetComponent<BulletKingDeathController>().explosionVfx[0];


                // Base physical setup: a heavy knockback weight, a slow base speed, contact damage
                // of 1, counting toward room clear, no hit-react animation, and never falling into
                // pits. DoBurn later sets MovementSpeed to 0, and the end of DoWait sets it to 3.
                controller.aiActor.knockbackDoer.weight = 120f;
                controller.aiActor.MovementSpeed = 1f;
                controller.aiActor.healthHaver.PreventAllDamage = false;
                controller.aiActor.CollisionDamage = 1f;
                controller.aiActor.IgnoreForRoomClear = false;
                controller.aiActor.aiAnimator.HitReactChance = 0f;
                controller.aiActor.specRigidbody.CollideWithOthers = true;
                controller.aiActor.specRigidbody.CollideWithTileMap = true;
                controller.sprite.IsPerpendicular = true;
                controller.sprite.HeightOffGround = -.5f;
                controller.aiActor.PreventFallingInPitsEver = true;

                // A resistAmount of 1 on Poison gives full resistance to that effect. No other
                // effect type is listed.
                controller.aiActor.EffectResistances = new ActorEffectResistance[]
                        {
                            new ActorEffectResistance
                            {
                                resistAmount = 1f,
                                resistType = EffectResistanceType.Poison
                            }
                        };
                // Current and maximum health are both 630. VoltigunnerController.Start adds a 30%
                // floor, so the boss cannot drop below 189 until DoWait sets the floor back to 0.
                controller.aiActor.healthHaver.ForceSetCurrentHealth(630f);
                controller.aiActor.CollisionKnockbackStrength = 0f;
                controller.aiActor.procedurallyOutlined = false;
                controller.aiActor.CanTargetPlayers = true;
                // Forces visibility to CURRENT on the prefab. The intro hooks set it again on the
                // live instance.
                ObjectVisibilityManager visibilityManager = controller.gameObject.GetOrAddComponent<ObjectVisibilityManager>();
                visibilityManager.currentVisibility = RoomHandler.VisibilityStatus.CURRENT;
                controller.aiActor.healthHaver.SetHealthMaximum(630f, null);
                // The default colliders are replaced with two identical manual boxes, one on the
                // enemy-hitbox layer and one on the player-hitbox layer. Each box is 13 by 20
                // pixels at offset (1, 4). At the 16 pixels per tile that PrepareSpawn assumes,
                // that is about 0.81 by 1.25 tiles.
                controller.aiActor.specRigidbody.PixelColliders.Clear();
                controller.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyHitBox,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 1,
                    ManualOffsetY = 4,
                    ManualWidth = 13,
                    ManualHeight = 20,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0
                });
                controller.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.PlayerHitBox,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 1,
                    ManualOffsetY = 4,
                    ManualWidth = 13,
                    ManualHeight = 20,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                    Enabled = true
                });

                // The corpse comes from the enemy with this GUID. That enemy's behavior speculator
                // also supplies the timing settings copied near the end of the behavior setup.
                controller.aiActor.CorpseObject = EnemyDatabase.GetOrLoadByGuid("43426a2e39584871b287ac31df04b544").CorpseObject;

                controller.aiActor.PreventBlackPhantom = false;

                AIAnimator aiAnimator = controller.aiAnimator;

                // Four-way cardinal idle. AnimNames run in the order back, right, front, left.
                // Flipped is a new four-slot array, so every slot holds the enum's default value.
                aiAnimator.IdleAnimation = new DirectionalAnimation
                {
                    Type = DirectionalAnimation.DirectionType.FourWayCardinal,
                    Prefix = "idle",
                    AnimNames = new string[]
                    {
                        "idle_back",
                        "idle_right",
                        "idle_front",
                        "idle_left"

                    },
                    Flipped = new DirectionalAnimation.FlipType[4]
                };

                aiAnimator.MoveAnimation = new DirectionalAnimation
                {
                    Type = DirectionalAnimation.DirectionType.FourWayCardinal,
                    Flipped = new DirectionalAnimation.FlipType[4],
                    AnimNames = new string[]
                    {
                        "walk_back",
                        "walk_right",
                        "walk_front",
                        "walk_left"

                    }
                };

                // Single-direction clips are registered by name, and the names must match strings
                // used elsewhere. DoBurn plays changephase. The flaregun and oilspill pairs serve
                // as ShootBehavior tell and fire animations, the Rockets attack fires with
                // cannons, and the intro doer plays preintro and intro.
                aiAnimator.AddNewDirectionAnimation("changephase", new string[] { "changephase" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);

                //FLARE
                aiAnimator.AddNewDirectionAnimation("flaregun", new string[] { "flaregun" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);
                aiAnimator.AddNewDirectionAnimation("flaregun_fire", new string[] { "flaregun_fire" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);

                //CANNONS
                aiAnimator.AddNewDirectionAnimation("cannons", new string[] { "cannons" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);

                //INTRO
                aiAnimator.AddNewDirectionAnimation("preintro", new string[] { "preintro" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);
                aiAnimator.AddNewDirectionAnimation("intro", new string[] { "intro" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);

                //Oilspill
                aiAnimator.AddNewDirectionAnimation("oilspill", new string[] { "oilspill" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);
                aiAnimator.AddNewDirectionAnimation("oilspill_fire", new string[] { "oilspill_fire" }, new DirectionalAnimation.FlipType[] {
                    DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);

                //Burntidle,
                aiAnimator.AddNewDirectionAnimation("idle_burnt", new string[] {
                        "burntidle_back",
                        "burntidle_right",
                        "burntidle_front",
                        "burntidle_left"

                    }, new DirectionalAnimation.FlipType[] {
                        DirectionalAnimation.FlipType.None,
                        DirectionalAnimation.FlipType.None,
                        DirectionalAnimation.FlipType.None,
                        DirectionalAnimation.FlipType.None
                    }, DirectionalAnimation.DirectionType.FourWayCardinal);

                // The burnt idle and burnt walk sets use the same back, right, front, left order
                // as the normal ones. DoBurn switches to them by the names idle_burnt and
                // walk_burnt through the override idle and move animations.
                aiAnimator.AddNewDirectionAnimation("walk_burnt", new string[] {
                        "burntwalk_back",
                        "burntwalk_right",
                        "burntwalk_front",
                        "burntwalk_left"

                    }, new DirectionalAnimation.FlipType[] {
                        DirectionalAnimation.FlipType.None,
                        DirectionalAnimation.FlipType.None,
                        DirectionalAnimation.FlipType.None,
                        DirectionalAnimation.FlipType.None
                    }, DirectionalAnimation.DirectionType.FourWayCardinal);

                // Each dictionary maps a frame index of the named clip to an audio event posted on
                // that frame. For oilspill these are frames 6, 12 and 15.
                var SoundsOilSpill = new Dictionary<int, string>
                {
                    { 6, "Play_BOSS_RatMech_Barrel_01" },
                    { 12, "Play_BOSS_RatPunchout_Cheese_01" },
                    { 15, "Play_BOSS_RatPunchout_Arm_01" }
                };

                controller.spriteAnimator.AddSoundsToAnimationFrame("oilspill", SoundsOilSpill);

                // Flare tell sounds play on frames 0, 5 and 7 of the flaregun clip. During the
                // 1.1-second charge they play before the flaregun_fire clip starts.
                var SoundsFlare = new Dictionary<int, string>
                {
                    { 0, "Play_ENM_bullet_dash_01" },
                    { 5, "Play_PET_junk_spin_02" },
                    { 7, "Play_WPN_m1911_reload_01" },
                };
                controller.spriteAnimator.AddSoundsToAnimationFrame("flaregun", SoundsFlare);

                // Unlike the sound maps, these strings become frame event names.
                // VoltigunnerController.EventTriggered reacts to explode1, explode2 and explode3
                // on frames 0 to 2 of the death clip, and to explode4 on frame 12.
                var SoundsDeath = new Dictionary<int, string>
                {
                    { 0, "explode1" },
                    { 1, "explode2" },
                    { 2, "explode3" },
                    { 12, "explode4" },
                };

                controller.spriteAnimator.AddEventTriggersToAnimation("death", SoundsDeath);




                // Sounds for the boss's intro clip. Frame 19 also carries the Campfire event, so
                // that sound and the fire going out happen on the same frame.
                var Soundsintro = new Dictionary<int, string>
                {
                    { 15, "Play_BOSS_RatMech_Target_01" },
                    { 19, "Play_CHR_robot_roll_01" },
                    { 27, "Play_ENM_smiley_whistle_01" },
                    { 36, "Play_BOSS_RatPunchout_Lash_01" },
                };

                controller.spriteAnimator.AddSoundsToAnimationFrame("intro", Soundsintro);

                // Intro frame events read by VoltigunnerBossIntro.EventTriggered. By frame number,
                // Campfire fires at 19, Anim at 27 and Anim2 at 35. So the fire goes out first,
                // then the Gunslinger starts its intro, then the Grunt. The order of the
                // dictionary entries does not matter.
                var intro = new Dictionary<int, string>
                {
                    { 19, "Campfire" },
                    { 35, "Anim2" },
                    { 27, "Anim" },
                };

                controller.spriteAnimator.AddEventTriggersToAnimation("intro", intro);

                // One list is shared by all three offset calls below.
                List<int> OriginalOffsetFrames = new();

                // Moves frames 0 through 10 of cannons half a unit left.
                var Cannons = new Dictionary<int, Vector3>
                {
                    { 0, new Vector3(-0.5f, 0) },
                    { 1, new Vector3(-0.5f, 0) },
                    { 2, new Vector3(-0.5f, 0) },
                    { 3, new Vector3(-0.5f, 0) },
                    { 4, new Vector3(-0.5f, 0) },
                    { 5, new Vector3(-0.5f, 0) },
                    { 6, new Vector3(-0.5f, 0) },
                    { 7, new Vector3(-0.5f, 0) },
                    { 8, new Vector3(-0.5f, 0) },
                    { 9, new Vector3(-0.5f, 0) },
                    { 10, new Vector3(-0.5f, 0) },
                };

                controller.spriteAnimator.AddOffsetToFrames("cannons", Cannons, OriginalOffsetFrames);

                // The oilspill tell is moved by (-1, -0.75) on frames 0 to 20, and the
                // oilspill_fire clip below gets the same shift on frames 0 to 10, so the two clips
                // line up.
                var SpillTell = new Dictionary<int, Vector3>
                {
                    { 0, new Vector3(-1, -0.75f) },
                    { 1, new Vector3(-1, -0.75f) },
                    { 2, new Vector3(-1, -0.75f) },
                    { 3, new Vector3(-1, -0.75f) },
                    { 4, new Vector3(-1, -0.75f) },
                    { 5, new Vector3(-1, -0.75f) },
                    { 6, new Vector3(-1, -0.75f) },
                    { 7, new Vector3(-1, -0.75f) },
                    { 8, new Vector3(-1, -0.75f) },
                    { 9, new Vector3(-1, -0.75f) },
                    { 10, new Vector3(-1, -0.75f) },
                    { 11, new Vector3(-1, -0.75f) },
                    { 12, new Vector3(-1, -0.75f) },
                    { 13, new Vector3(-1, -0.75f) },
                    { 14, new Vector3(-1, -0.75f) },
                    { 15, new Vector3(-1, -0.75f) },
                    { 16, new Vector3(-1, -0.75f) },
                    { 17, new Vector3(-1, -0.75f) },
                    { 18, new Vector3(-1, -0.75f) },
                    { 19, new Vector3(-1, -0.75f) },
                    { 20, new Vector3(-1, -0.75f) },
                };

                controller.spriteAnimator.AddOffsetToFrames("oilspill", SpillTell, OriginalOffsetFrames);

                var Spillfire = new Dictionary<int, Vector3>
                {
                    { 0, new Vector3(-1, -0.75f) },
                    { 1, new Vector3(-1, -0.75f) },
                    { 2, new Vector3(-1, -0.75f) },
                    { 3, new Vector3(-1, -0.75f) },
                    { 4, new Vector3(-1, -0.75f) },
                    { 5, new Vector3(-1, -0.75f) },
                    { 6, new Vector3(-1, -0.75f) },
                    { 7, new Vector3(-1, -0.75f) },
                    { 8, new Vector3(-1, -0.75f) },
                    { 9, new Vector3(-1, -0.75f) },
                    { 10, new Vector3(-1, -0.75f) },
                };

                controller.spriteAnimator.AddOffsetToFrames("oilspill_fire", Spillfire, OriginalOffsetFrames);

                var behaviorSpeculator = prefab.GetComponent<BehaviorSpeculator>();

                var visMan = prefab.GetComponent<ObjectVisibilityManager>();

                // This enemy is used only as a source of timing settings. Its OtherBehaviors,
                // copied on the next line, are replaced with an empty list after the attacks are
                // set up.
                var clonebehav = EnemyDatabase.GetOrLoadByGuid("43426a2e39584871b287ac31df04b544").behaviorSpeculator;

                behaviorSpeculator.OtherBehaviors = clonebehav.OtherBehaviors;

                // ShootPoint is a child transform half a unit right of and one unit above the boss
                // origin. It anchors the beam shooter, the dash and every ShootBehavior below, so
                // moving it moves where all of them start.
                GameObject ShootPoint = Toolbox.GenerateTransformPoint(controller.gameObject, controller.gameObject.transform.PositionVector2() + new Vector2(0.5f, 1), "ShootPoint");

                // Adds a beam shooter named fireSpew that uses the first projectile of item 196's
                // default module.
                controller.aiActor.AddAIBeamShooter(ShootPoint.transform, "fireSpew", (PickupObjectDatabase.GetById(196) as Gun).DefaultModule.projectiles[0]);

                // Targets a player within 35 units who is in line of sight, searching again every
                // 0.25 seconds.
                behaviorSpeculator.TargetBehaviors = new List<TargetBehaviorBase>
                    {
                        new TargetPlayerBehavior
                        {
                            Radius = 35f,
                            LineOfSight = true,
                            ObjectPermanence = true,
                            SearchInterval = 0.25f,
                            PauseOnTargetSwitch = false,
                            PauseTime = 0.25f
                        }
                    };

                // A single seek behavior, active while the target is 7 to 20 units away. DoBurn
                // later rewrites it through ProcessMovementBehavior to custom range 3 and active
                // range 1 to 9, still without stopping in range.
                behaviorSpeculator.MovementBehaviors = new List<MovementBehaviorBase>
                    {
                            new SeekTargetBehavior
                            {
                                ExternalCooldownSource = true,
                                StopWhenInRange = false,
                                CustomRange = 10f,
                                LineOfSight = false,
                                ReturnToSpawn = false,
                                SpawnTetherDistance = 0f,
                                PathInterval = 0.125f,
                                SpecifyRange = false,
                                MinActiveRange = 7f,
                                MaxActiveRange = 20f
                            },
                    };

                // The item order here is relied on elsewhere, because DoBurn sets Probability by
                // index. The indexes are: 0 Shotgun_1, 1 Flare, 2 Shotgun2, 3 the SideStep dash, 4
                // FlameThrower, 5 Spawner, 6 the oil attack, 7 Rockets. Inserting, removing or
                // reordering items changes which attacks DoBurn turns on.
                var attackGroup = behaviorSpeculator.AttackBehaviorGroup;

                // Flare (weight 1.5) waits 2 s before first use. It plays the 1.1 s flaregun tell,
                // then flaregun_fire, standing still and uninterruptible, with a cooldown of 12
                // and MaxEnemiesInRoom 3. SideStep dashes 10 units perpendicular to the target in
                // 0.75 s, with a minimum range of 6 and QuickDaggers as its bullet script. Among
                // the zero-weight items, the oil attack has a 2.1 s oilspill tell, and Rockets
                // needs a range of at least 8 and fires with the cannons clip.
                attackGroup.AttackBehaviors = new List<AttackBehaviorGroup.AttackGroupItem>
                    {
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            // Runs the Shotgun bullet script once per shot. Four shots 0.6 s apart
                            // empty the magazine, followed by a 6.5 reload and a 7 s cooldown.
                            // Before the burn, items 0 to 3 weigh 1, 1.5, 0 and 1000. When all
                            // three nonzero attacks are ready, the dash wins about 1000 of 1002.5
                            // picks, roughly 99.75%.
                            NickName = "Shotgun_1",
                            Probability = 1f,
                            Behavior = new ShootGunBehavior
                            {
                                GroupCooldownVariance = 0,
                                LineOfSight = false,
                                WeaponType = WeaponType.BulletScript,
                                OverrideBulletName = null,
                                BulletScript = new CustomBulletScriptSelector (typeof (Shotgun)),
                                FixTargetDuringAttack = true,
                                StopDuringAttack = true,
                                LeadAmount = 0,
                                LeadChance = 1,
                                RespectReload = true,
                                MagazineCapacity = 4,
                                ReloadSpeed = 6.5f,
                                EmptiesClip = true,
                                SuppressReloadAnim = false,
                                TimeBetweenShots = 0.6f,
                                PreventTargetSwitching = true,
                                OverrideAnimation = null,
                                OverrideDirectionalAnimation = null,
                                HideGun = false,
                                UseLaserSight = false,
                                UseGreenLaser = false,
                                PreFireLaserTime = -1f,
                                AimAtFacingDirectionWhenSafe = false,
                                Cooldown = 7f,
                                CooldownVariance = 0,
                                AttackCooldown = 0,
                                GlobalCooldown = 0,
                                InitialCooldown = 0,
                                InitialCooldownVariance = 0,
                                GroupName = null,
                                GroupCooldown = 0,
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
                        },
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            Probability = 1.5f,
                            Behavior = new ShootBehavior
                            {
                                ShootPoint = ShootPoint,
                                InitialCooldown = 2f,
                                BulletScript = new CustomBulletScriptSelector(typeof(Flare)),
                                LeadAmount = 0f,
                                AttackCooldown = 3f,
                                Cooldown = 12f,
                                HideGun = true,
                                StopDuring = ShootBehavior.StopType.Attack,
                                ImmobileDuringStop = true,
                                RequiresLineOfSight = false,
                                MultipleFireEvents = true,
                                Uninterruptible = true,
                                MaxEnemiesInRoom = 3,
                                FireAnimation = "flaregun_fire",
                                TellAnimation = "flaregun",
                                ChargeTime = 1.10f,
                            },
                            NickName = "Flare"
                        },
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            Probability = 0f,
                            NickName = "Shotgun2",
                            Behavior = new ShootGunBehavior
                            {
                                GroupCooldownVariance = 0,
                                LineOfSight = false,
                                WeaponType = WeaponType.BulletScript,
                                OverrideBulletName = null,
                                BulletScript = new CustomBulletScriptSelector(typeof(Shotgun_2)),
                                FixTargetDuringAttack = true,
                                StopDuringAttack = true,
                                LeadAmount = 0,
                                LeadChance = 1,
                                RespectReload = true,
                                MagazineCapacity = 1,
                                ReloadSpeed = 3,
                                EmptiesClip = true,
                                SuppressReloadAnim = false,
                                TimeBetweenShots = 0.1f,
                                PreventTargetSwitching = true,
                                OverrideAnimation = null,
                                OverrideDirectionalAnimation = null,
                                HideGun = false,
                                UseLaserSight = false,
                                UseGreenLaser = false,
                                PreFireLaserTime = -1f,
                                AimAtFacingDirectionWhenSafe = false,
                                Cooldown = 10f,
                                CooldownVariance = 0,
                                AttackCooldown = 0,
                                GlobalCooldown = 0,
                                InitialCooldown = 0,
                                InitialCooldownVariance = 0,
                                GroupName = null,
                                GroupCooldown = 0,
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
                        },
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            Probability = 1000,
                            Behavior = new CustomDashBehavior
                            {
                               ShootPoint = ShootPoint,
                               dashDistance = 10,
                                MinRange = 6,
                                dashTime = 0.75f,
                                AmountOfDashes = 1,
                                enableShadowTrail = false,
                                Cooldown = 3,
                                dashDirection = DashBehavior.DashDirection.PerpendicularToTarget,
                                warpDashAnimLength = true,
                                hideShadow = true,
                                fireAtDashStart = true,
                                InitialCooldown = 5f,
                                AttackCooldown = 2f,
                                Range = 10f,
                                bulletScript = new CustomBulletScriptSelector( typeof( QuickDaggers)),
                                RequiresLineOfSight = true,
                            },
                            NickName = "SideStep",
                        },
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            Probability = 0f,
                            Behavior = new ShootBehavior
                            {
                                ShootPoint = ShootPoint,
                                InitialCooldown = 0f,
                                BulletScript = new CustomBulletScriptSelector(typeof(Flamethrower_Fire)),
                                LeadAmount = 0f,
                                AttackCooldown = 4f,
                                Cooldown = 10f,
                                HideGun = false,
                                ImmobileDuringStop = true,
                                RequiresLineOfSight = false,
                                MultipleFireEvents = true,
                                Uninterruptible = true,
                                Range = 10f,
                            },
                            NickName = "FlameThrower",
                        },
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            Probability = 0f,
                            Behavior = new ShootBehavior
                            {
                                ShootPoint = ShootPoint,
                                InitialCooldown = 0f,
                                BulletScript = new CustomBulletScriptSelector(typeof(Spawner)),
                                LeadAmount = 0f,
                                AttackCooldown = 4f,
                                Cooldown = 16f,
                                HideGun = false,
                                ImmobileDuringStop = true,
                                RequiresLineOfSight = false,
                                MultipleFireEvents = false,
                                Uninterruptible = true,
                                MaxEnemiesInRoom = 2,
                            },
                            NickName = "Spawner",
                        },
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            Probability = 0f,
                            Behavior = new ShootBehavior
                            {
                                ShootPoint = ShootPoint,
                                InitialCooldown = 0f,
                                BulletScript = new CustomBulletScriptSelector(typeof(I_LOVE_OIL)),
                                LeadAmount = 0f,
                                AttackCooldown = 3f,
                                Cooldown = 14f,
                                HideGun = true,
                                ImmobileDuringStop = true,
                                RequiresLineOfSight = false,
                                StopDuring = ShootBehavior.StopType.Attack,
                                MultipleFireEvents = false,
                                Uninterruptible = true,
                                MaxEnemiesInRoom = 5,
                                ChargeTime = 2.1f,
                                TellAnimation = "oilspill",
                                FireAnimation = "oilspill_fire",
                            },
                            NickName = "Spawner",
                        },
                        new AttackBehaviorGroup.AttackGroupItem
                        {
                            Probability = 0f,
                            Behavior = new ShootBehavior
                            {
                                ShootPoint = ShootPoint,
                                InitialCooldown = 0f,
                                BulletScript = new CustomBulletScriptSelector(typeof(Rockets)),
                                LeadAmount = 0f,
                                AttackCooldown = 2f,
                                Cooldown = 7f,
                                HideGun = true,
                                MinRange = 8,
                                StopDuring = ShootBehavior.StopType.Charge,
                                ImmobileDuringStop = true,
                                RequiresLineOfSight = false,
                                MultipleFireEvents = false,
                                Uninterruptible = true,
                                FireAnimation = "cannons",
                            },
                            NickName = "Spawner",
                        }
                    };

                // Replaces the OtherBehaviors copied from the source enemy with an empty list, so
                // none of its extra behaviors carry over.
                behaviorSpeculator.OtherBehaviors = new List<BehaviorBase>();

                // Sets speed by distance to the target: 4.5 at 4 units and 2.25 at 12, so the boss
                // is quicker up close. ProcessOverrideBehavior later reverses this to 3 at 5 units
                // and 6 at 15.
                behaviorSpeculator.OverrideBehaviors = new List<OverrideBehaviorBase>
                    {
                        new ModifySpeedBehavior
                        {
                            minSpeed = 4.5f,
                            minSpeedDistance = 4f,
                            maxSpeed = 2.25f,
                            maxSpeedDistance = 12f
                        }
                    };

                // Tick timing, startup delay and facing settings are copied from the source enemy
                // rather than set by hand.
                behaviorSpeculator.InstantFirstTick = clonebehav.InstantFirstTick;
                behaviorSpeculator.TickInterval = clonebehav.TickInterval;
                behaviorSpeculator.PostAwakenDelay = clonebehav.PostAwakenDelay;
                behaviorSpeculator.RemoveDelayOnReinforce = clonebehav.RemoveDelayOnReinforce;
                behaviorSpeculator.OverrideStartingFacingDirection = clonebehav.OverrideStartingFacingDirection;
                behaviorSpeculator.StartingFacingDirection = clonebehav.StartingFacingDirection;
                behaviorSpeculator.SkipTimingDifferentiator = clonebehav.SkipTimingDifferentiator;

                // Registers the actor under the same id used by the encounter and database entries
                // below.
                Gungeon.Game.Enemies.Add("exb:voltigunner_boss", controller.aiActor);

                // Builds the hand that holds the boss's gun. It is marked as a fake prefab, kept
                // alive across scene loads, given the hand sprite from the shared collection and a
                // lit emissive shader. It is passed to DuplicateAIShooterAndAIBulletBank below.
                var Hand = new GameObject("VoltigunnerHand").AddComponent<PlayerHandController>();

                FakePrefab.MarkAsFakePrefab(Hand.gameObject);

                UnityEngine.Object.DontDestroyOnLoad(Hand.gameObject);

                tk2dSprite handSprite = Hand.gameObject.AddComponent<tk2dSprite>();

                handSprite.collection = data;

                handSprite.SetSprite(data.GetSpriteIdByName("all_voltigunner_hand_001"));

                Hand.ForceRenderersOff = false;

                Hand.sprite.usesOverrideMaterial = true;

                Hand.sprite.CachedPerpState = tk2dBaseSprite.PerpendicularState.FLAT;

                Hand.renderer.enabled = true;

                Hand.sprite.renderer.material.shader = ShaderCache.Acquire("Brave/LitTk2dCustomFalloffTintableTiltedCutoutEmissive");

                Hand.sprite.renderer.material.EnableKeyword("BRIGHTNESS_CLAMP_ON");


                // The built prefab must contain a child named GunAttachPoint; otherwise Find
                // returns null and the next access throws. The child's world position is first
                // snapped to the actor, then replaced by the local offset (0.125, 0.375).
                GameObject gunAttachPoint = controller.transform.Find("GunAttachPoint").gameObject;

                gunAttachPoint.transform.position = controller.aiActor.transform.position;

                gunAttachPoint.transform.localPosition = new Vector2(0.125f, 0.375f);

                controller.aiActor.sprite.usesOverrideMaterial = true;

                // Removes existing hand objects under the boss before the shooter is duplicated
                // with the custom hand built above.
                Toolbox.DestroyUnnecessaryHandObjects(controller.transform);

                // Copies the Bullet Kin's AIShooter setup onto the boss, with LeafShotgun as the
                // gun, mounted at the attach point and held by the custom hand. DoWait later
                // destroys this gun and adds the FlameThrower.
                EnemyBuilder.DuplicateAIShooterAndAIBulletBank(controller.gameObject, EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Bullet_Kin_GUID).aiShooter, controller.GetComponent<AIBulletBank>(), LeafShotgun.ID, gunAttachPoint.transform, null, Hand);

                //Ammonomicon

                ETGMod.Databases.Strings.Enemies.Set("#VOLTIGUNNER_BOSSNAME", "Les Voltigunners");
                // Localized strings are stored under #-prefixed keys. The journal entry and the
                // portrait card refer to them only by key.
                ETGMod.Databases.Strings.Enemies.Set("#VOLTIGUNNER_SUBTITLE", "Debout les Bots");
                ETGMod.Databases.Strings.Enemies.Set("#VOLTIGUNNER_LONGDESC", "The Voltigunners are elite skirmishers of the feared Boltapartist army, known in their language as 'La Geared Armee'.\nThough believed to have been wiped out upon their catastrophic defeat which would later be repeated at the hands of the Blobulonian Empire, the remnants of the Voltigunners scattered throughout the galaxy, hiding in the most dangerous or forgotten corner worlds known to either man, alien, or machine.\n\nBeing highly adaptable experts in guerrilla warfare, some Voltigunner companies have managed to defy all odds and survive until the current day, albeit their programming has inevitably developed some quirks after all this time. They are not, however, to be underestimated, as centuries of isolation have honed their skills just as much as they have weathered their artificial minds.");

                // A single space is stored as the boss quote, so the card's quote line appears
                // empty.
                ETGMod.Databases.Strings.Enemies.Set("#EPICSAUCE", " ");



                // Any EncounterTrackable already on the object is destroyed. A new one is then
                // added with the boss's own id, no prerequisites and fresh journal data.
                if (controller.GetComponent<EncounterTrackable>() != null)

                {

                    UnityEngine.Component.Destroy(controller.GetComponent<EncounterTrackable>());

                }

                controller.encounterTrackable = controller.gameObject.AddComponent<EncounterTrackable>();

                controller.encounterTrackable.journalData = new JournalEntry();

                controller.encounterTrackable.EncounterGuid = "exb:voltigunner_boss";

                controller.encounterTrackable.prerequisites = new DungeonPrerequisite[0];

                controller.encounterTrackable.journalData.SuppressKnownState = false;

                controller.encounterTrackable.journalData.IsEnemy = true;

                controller.encounterTrackable.journalData.SuppressInAmmonomicon = false;

                controller.encounterTrackable.ProxyEncounterGuid = "";

                // The journal uses an icon sprite by name and a portrait texture loaded from the
                // mod's asset bundle.
                controller.encounterTrackable.journalData.AmmonomiconSprite = "voltigunners_icon_ammonomicon";

                controller.encounterTrackable.journalData.enemyPortraitSprite = ExpandedModule.AssetBundle.LoadAsset<Texture2D>("voltigunners_ammonomicon");

                controller.encounterTrackable.journalData.PrimaryDisplayName = "#VOLTIGUNNER_BOSSNAME";

                controller.encounterTrackable.journalData.NotificationPanelDescription = "#VOLTIGUNNER_SUBTITLE";

                controller.encounterTrackable.journalData.AmmonomiconFullEntry = "#VOLTIGUNNER_LONGDESC";

                // After the enemy is added to the database, its entry is pinned to position 3 in
                // the boss tab while still flagged as a normal enemy.
                EnemyBuilder.AddEnemyToDatabase(controller.gameObject, "exb:voltigunner_boss");

                EnemyDatabase.GetEntry("exb:voltigunner_boss").ForcedPositionInAmmonomicon = 3;

                EnemyDatabase.GetEntry("exb:voltigunner_boss").isInBossTab = true;

                EnemyDatabase.GetEntry("exb:voltigunner_boss").isNormalEnemy = true;




                #region Borrowed Bullets

                // Borrows bullets by name: spore1 and spore2 for both shotgun scripts, missile for
                // Flarebullet, dagger for the dagger scripts and frogger for the flamethrower. The
                // scripts fetch bullets by these names, so renaming either side breaks the lookup.
                controller.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore1"));
                controller.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore2"));
                controller.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("4d164ba3f62648809a4a82c90fc22cae").bulletBank.GetBullet("missile"));
                controller.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Resourceful_Rat_Boss_GUID).bulletBank.GetBullet("dagger"));
                controller.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("68a238ed6a82467ea85474c595c49c6e").bulletBank.GetBullet("frogger"));


                #endregion

                // The generic intro doer handles camera, music, card and animations.
                // VoltigunnerBossIntro is added next to it as the SpecificIntroDoer that spawns
                // the companions and the campfire.
                var introDoer = prefab.AddComponent<GenericIntroDoer>();

                prefab.AddComponent<VoltigunnerBossIntro>();

                // Triggers 0.1 s after the player enters the room. The boss stays invisible until
                // preintro plays, then intro, and its gun and hand stay hidden throughout.
                introDoer.triggerType = GenericIntroDoer.TriggerType.PlayerEnteredRoom;
                introDoer.initialDelay = 0.1f;
                introDoer.cameraMoveSpeed = 40f;
                introDoer.specifyIntroAiAnimator = aiAnimator;
                introDoer.BossMusicEvent = "Play_Guerilla_Groove";
                introDoer.PreventBossMusic = false;
                introDoer.InvisibleBeforeIntroAnim = true;
                introDoer.preIntroAnim = "preintro";
                introDoer.preIntroDirectionalAnim = "preintro";
                introDoer.introAnim = "intro";
                introDoer.introDirectionalAnim = "intro";
                introDoer.continueAnimDuringOutro = false;
                introDoer.cameraFocus = null;
                introDoer.roomPositionCameraFocus = Vector2.zero;
                introDoer.restrictPlayerMotionToRoom = false;
                introDoer.fusebombLock = false;
                introDoer.AdditionalHeightOffset = 0f;
                introDoer.HideGunAndHand = true;
                // The card reads its text from the keys defined above and uses a cyan background.
                introDoer.portraitSlideSettings = new PortraitSlideSettings()
                {
                    bossNameString = "#VOLTIGUNNER_BOSSNAME",
                    bossSubtitleString = "#VOLTIGUNNER_SUBTITLE",
                    bossQuoteString = "#EPICSAUCE",
                    bossSpritePxOffset = IntVector2.Zero,
                    topLeftTextPxOffset = IntVector2.Zero,
                    bottomRightTextPxOffset = IntVector2.Zero,
                    bgColor = Color.cyan,
                };

                // If the bundle has no boss card texture, the card is skipped. The main health bar
                // is used either way.
                var bossCardSprite = ExpandedModule.AssetBundle.LoadAsset<Texture2D>("bosscard_voltigunner_001");

                if (bossCardSprite)

                {

                    introDoer.portraitSlideSettings.bossArtSprite = bossCardSprite;


                    introDoer.SkipBossCard = false;

                    controller.aiActor.healthHaver.bossHealthBar = HealthHaver.BossBarType.MainBar;


                }

                else

                {

                    introDoer.SkipBossCard = true;

                    controller.aiActor.healthHaver.bossHealthBar = HealthHaver.BossBarType.MainBar;

                }

                introDoer.SkipFinalizeAnimation = true;

                // Rebuilds the intro doer's cached data once every setting is in place.
                introDoer.RegenerateCache();

                // Drops the prefab's own HealthHaver from the global AllHealthHavers list once the
                // build is finished.
                StaticReferenceManager.AllHealthHavers.Remove(controller.aiActor.healthHaver);

            }

        }

        /// <summary>
        /// Intro hooks. PlayerWalkedIn spawns a Grunt and a Gunslinger beside the boss, Start
        /// lights a campfire, and EventTriggered times their animations from the boss's intro frame
        /// events. EndIntro hands the companions back to normal play and puts the fire out.
        /// </summary>
        public class VoltigunnerBossIntro : SpecificIntroDoer

        {
            /// <summary>
            /// Companions created in PlayerWalkedIn; they are null before then. Unity's boolean
            /// conversion is used to test them, so a destroyed actor is skipped as well.
            /// </summary>
            public AIActor IntroGrunt = null;

            public AIActor IntroSlinger = null;

            /// <summary>
            /// Makes the boss active and visible, then hides its gun and hand under the
            /// BossIntroEnd reason, which EndIntro reuses to show them again. The Grunt spawns at
            /// the boss's bottom center plus (1.25, -1.5) and the Gunslinger at (-4, -1.5), in the
            /// primary player's current room. Both are registered with the boss's room and set to
            /// animate during boss intros, ignoring time scale.
            /// </summary>
            public override void PlayerWalkedIn(PlayerController player, List<tk2dSpriteAnimator> animators)
            {
                base.PlayerWalkedIn(player, animators);

                base.aiActor.State = AIActor.ActorState.Normal;

                base.aiActor.renderer.enabled = true;

                base.aiActor.aiShooter.ToggleGunAndHandRenderers(false, "BossIntroEnd");

                base.aiActor.visibilityManager.ChangeToVisibility(RoomHandler.VisibilityStatus.CURRENT, true);

                IntroGrunt = AIActor.Spawn(EnemyDatabase.GetOrLoadByGuid(Grunt.guid), base.aiActor.sprite.WorldBottomCenter + new Vector2(1.25f, -1.5f), GameManager.Instance.PrimaryPlayer.CurrentRoom, true, AIActor.AwakenAnimationType.Default, false);

                IntroGrunt.spriteAnimator.AnimateDuringBossIntros = true;

                IntroGrunt.spriteAnimator.ignoreTimeScale = true;

                IntroGrunt.spriteAnimator.Start();

                base.transform.position.GetAbsoluteRoom().RegisterEnemy(IntroGrunt);

                IntroGrunt.aiShooter.ToggleGunAndHandRenderers(false, "BossIntroEnd");

                IntroGrunt.visibilityManager.ChangeToVisibility(RoomHandler.VisibilityStatus.CURRENT, true);

                IntroSlinger = AIActor.Spawn(EnemyDatabase.GetOrLoadByGuid(Gunslinger.guid), base.aiActor.sprite.WorldBottomCenter + new Vector2(-4f, -1.5f), GameManager.Instance.PrimaryPlayer.CurrentRoom, true, AIActor.AwakenAnimationType.Default, false);

                IntroSlinger.spriteAnimator.AnimateDuringBossIntros = true;

                IntroSlinger.spriteAnimator.ignoreTimeScale = true;

                IntroSlinger.spriteAnimator.Start();

                base.transform.position.GetAbsoluteRoom().RegisterEnemy(IntroSlinger);

                IntroSlinger.aiShooter.ToggleGunAndHandRenderers(false, "BossIntroEnd");

                IntroSlinger.visibilityManager.ChangeToVisibility(RoomHandler.VisibilityStatus.CURRENT, true);


                // Both companions loop preintro until EventTriggered starts their intro clips.
                if (IntroGrunt)

                {

                    IntroGrunt.aiAnimator.PlayUntilCancelled("preintro");

                }

                if (IntroSlinger)

                {

                    IntroSlinger.aiAnimator.PlayUntilCancelled("preintro");

                }
            }

            public override void StartIntro(List<tk2dSpriteAnimator> animators)
            {
                base.StartIntro(animators);

            }

            /// <summary>
            /// Reapplies the boss's normal state, renderer and visibility before running the base
            /// camera step.
            /// </summary>
            public override void OnCameraIntro()
            {
                base.aiActor.State = AIActor.ActorState.Normal;
                base.aiActor.renderer.enabled = true;
                base.aiActor.visibilityManager.ChangeToVisibility(RoomHandler.VisibilityStatus.CURRENT, true);
                base.OnCameraIntro();
            }




            /// <summary>
            /// Campfire instance spawned in Start. The Campfire frame event and EndIntro both put
            /// it out.
            /// </summary>
            public GameObject Campfire;

            public void Update()

            {

            }

            /// <summary>
            /// Subscribes to the boss's frame events, moves this object to layer 22 and shows its
            /// renderer. It then spawns the campfire at the boss's bottom center plus (-0.75, -2),
            /// with its fire clip allowed to animate during boss intros.
            /// </summary>
            public void Start()

            {

                base.aiActor.spriteAnimator.AnimationEventTriggered += EventTriggered;

                this.gameObject.layer = 22;

                this.sprite.renderer.enabled = true;

                Campfire = UnityEngine.Object.Instantiate(ExpandBosses.Code.Objects.RoomObjects.Campfire, base.aiActor.sprite.WorldBottomCenter + new Vector2(-.75f, -2f), Quaternion.identity);

                Campfire.SetActive(true);

                var FlameController = Campfire.GetComponent<CampfireController>();

                FlameController.Fire.Play();

                FlameController.Fire.spriteAnimator.renderer.enabled = true;

                FlameController.Fire.spriteAnimator.AnimateDuringBossIntros = true;


            }

            /// <summary>
            /// Handles the intro frame events. Each check compares the same frame's eventInfo, so
            /// one call matches at most one of the three names.
            /// </summary>
            public void EventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)

            {

                // Anim re-enables the Gunslinger's animator and plays its intro clip until
                // cancelled.
                if (clip.GetFrame(frame).eventInfo == "Anim")

                {

                    if (IntroSlinger)

                    {

                        IntroSlinger.spriteAnimator.AnimateDuringBossIntros = true;
                        IntroSlinger.aiAnimator.enabled = true;

                        IntroSlinger.aiAnimator.PlayUntilCancelled("intro", false, null, 4);

                    }

                }

                // Anim2 does the same for the Grunt, eight frames later in the boss's intro clip.
                if (clip.GetFrame(frame).eventInfo == "Anim2")

                {

                    if (IntroGrunt)

                    {

                        IntroGrunt.spriteAnimator.AnimateDuringBossIntros = true;
                        IntroGrunt.aiAnimator.enabled = true;

                        IntroGrunt.aiAnimator.PlayUntilCancelled("intro", false, null, 3);

                    }
                }

                // Campfire plays the put-out clip and spawns a flash effect from item 404 at the
                // fire, pointing straight up. The flash animates through the intro and is
                // destroyed after 2 seconds, and the fire's light radius and intensity are set to
                // zero.
                if (clip.GetFrame(frame).eventInfo == "Campfire")

                {

                    if (Campfire)

                    {

                        var FlameController = Campfire.GetComponent<CampfireController>();

                        FlameController.Fire.spriteAnimator.Play("newBonfire_putOut"); 
                        
                        var particle = GameObject.Instantiate((PickupObjectDatabase.GetById(404) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, FlameController.Fire.sprite.WorldCenter, Quaternion.Euler(0, 0f, UnityEngine.Vector2.up.ToAngle()));

                        var anim = particle.GetComponent<tk2dSpriteAnimator>();

                        anim.AnimateDuringBossIntros = true;

                        anim.AlwaysIgnoreTimeScale = true;

                        anim.ignoreTimeScale = true;

                        UnityEngine.Object.Destroy(particle, 2);

                        var campfireLight = Campfire.GetComponentInChildren<AdditionalBraveLight>();

                        campfireLight.LightRadius = 0;

                        campfireLight.LightIntensity = 0;

                    }

                }


            }

            /// <summary>
            /// Stops the companions' looping clips, shows their guns and returns them to scaled
            /// time. The campfire is put out again, so it ends dark even when the intro ends before
            /// the Campfire event on frame 19. The boss's gun and hand come back last, under the
            /// same reason key used to hide them.
            /// </summary>
            public override void EndIntro()

            {

                if (IntroGrunt)

                {

                    IntroGrunt.aiAnimator.EndAnimation();

                    IntroGrunt.aiAnimator.enabled = true;

                    IntroGrunt.aiShooter.ToggleGunAndHandRenderers(true, "BossIntroEnd");

                    IntroGrunt.spriteAnimator.ignoreTimeScale = false;

                }

                if (IntroSlinger)

                {

                    IntroSlinger.aiAnimator.EndAnimation();

                    IntroSlinger.aiAnimator.enabled = true;

                    IntroSlinger.aiShooter.ToggleGunAndHandRenderers(true, "BossIntroEnd");

                    IntroSlinger.spriteAnimator.ignoreTimeScale = false;


                }

                if (Campfire)

                {

                    var FlameController = Campfire.GetComponent<CampfireController>();

                    FlameController.Fire.spriteAnimator.Play("newBonfire_putOut"); 
                    
                    var campfireLight = Campfire.GetComponentInChildren<AdditionalBraveLight>();

                    campfireLight.LightRadius = 0;

                    campfireLight.LightIntensity = 0;

                }

                base.aiActor.aiShooter.ToggleGunAndHandRenderers(true, "BossIntroEnd");

                base.EndIntro();

            }

        }



        /// <summary>
        /// Twenty frames after the attack starts, launches two sky rockets, 30 frames apart, from
        /// the controller's rocket prefab.
        /// </summary>
        public class Rockets : Script

        {

            public override IEnumerator Top()

            {

                yield return Wait(20);

                var rocketCount = 2;

                // Rocket i spawns at the sprite center plus (i * 0.625, 1), so at (0, 1) and then
                // (0.625, 1). Each launch also spawns a smoke effect that is destroyed after 3
                // seconds.
                for (int i = 0; i < rocketCount; i++)

                {

                    GameObject vfx = SpawnManager.SpawnVFX((GameObject)BraveResources.Load("Global VFX/VFX_BlackPhantomDeath", ".prefab"), base.BulletBank.aiActor.sprite.WorldCenter + new Vector2(i * 0.625f, 1f), Quaternion.identity, false);

                    UnityEngine.Object.Destroy(vfx, 3f);

                    AkSoundEngine.PostEvent("Play_ENM_cannonball_blast_01", base.BulletBank.aiActor.gameObject);

                    var missile = SpawnManager.SpawnProjectile(base.BulletBank.aiActor.GetComponent<VoltigunnerController>().rocket, base.BulletBank.aiActor.sprite.WorldCenter + new Vector2(i * 0.625f, 1f), Quaternion.identity, true);

                    var skyRocket = missile.GetComponent<SkyRocket>();

                    // Each rocket gets the boss's current target rigidbody. It is lowered by its
                    // child sprite's local height so that the visible sprite, not the root, sits
                    // at the spawn point. The boss's own rigidbody goes on the explosion ignore
                    // list, and the rocket sprite is attached to the boss's renderer.
                    skyRocket.Target = base.BulletBank.aiActor.TargetRigidbody;

                    var rocketSprite = skyRocket.GetComponentInChildren<tk2dSprite>();

                    skyRocket.transform.position = skyRocket.transform.position.WithY(skyRocket.transform.position.y - rocketSprite.transform.localPosition.y);

                    skyRocket.ExplosionData.ignoreList.Add(base.BulletBank.aiActor.specRigidbody);

                    base.BulletBank.aiActor.sprite.AttachRenderer(skyRocket.GetComponentInChildren<tk2dSprite>());
                    yield return Wait(30);

                }

            }


        }
        /// <summary>
        /// Fires five daggers at the aim from the sprite center. Their starting speeds are
        /// increasingly negative, -15 to -35, so each first moves opposite its aim line. Each also
        /// gets a SpeedChangingBullet value from 70 up to 150, all with 90 as the next argument.
        /// The script ends on the same frame.
        /// </summary>
        public class QuickDaggers_2 : Script
        {
            public override IEnumerator Top()
            {
                GameObject vfx = SpawnManager.SpawnVFX((GameObject)BraveResources.Load("Global VFX/VFX_BlackPhantomDeath", ".prefab"), base.BulletBank.aiActor.sprite.WorldCenter, Quaternion.identity, false);

                UnityEngine.Object.Destroy(vfx, 3f);

                AkSoundEngine.PostEvent("Play_obj_katana_slash_01", base.BulletBank.aiActor.gameObject);

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-15, SpeedType.Absolute), new SpeedChangingBullet("dagger", 70f, 90, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-20, SpeedType.Absolute), new SpeedChangingBullet("dagger", 90f, 90, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-25, SpeedType.Absolute), new SpeedChangingBullet("dagger", 110f, 90, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-30, SpeedType.Absolute), new SpeedChangingBullet("dagger", 130f, 90, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-35, SpeedType.Absolute), new SpeedChangingBullet("dagger", 150f, 90, -1, false));

                yield break; 

            }

        }

        /// <summary>
        /// Dagger burst set as the SideStep dash's bullet script. It fires seven daggers, each
        /// starting with a negative speed along its direction. Three are aimed straight (start -15,
        /// -20, -25; values 70, 90, 100). Two go out at plus and minus 20 degrees and two at plus
        /// and minus 32, all starting at -15 with value 70 and a third argument of 120 or 150.
        /// </summary>
        public class QuickDaggers : Script

        {

            public override IEnumerator Top()

            {

                GameObject vfx = SpawnManager.SpawnVFX((GameObject)BraveResources.Load("Global VFX/VFX_BlackPhantomDeath", ".prefab"), base.BulletBank.aiActor.sprite.WorldCenter, Quaternion.identity, false);

                UnityEngine.Object.Destroy(vfx, 3f);

                AkSoundEngine.PostEvent("Play_obj_katana_slash_01", base.BulletBank.aiActor.gameObject);



                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-15, SpeedType.Absolute), new SpeedChangingBullet("dagger", 70f, 90, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-20, SpeedType.Absolute), new SpeedChangingBullet("dagger", 90f, 90, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(0f, DirectionType.Aim, -1f), new Speed(-25, SpeedType.Absolute), new SpeedChangingBullet("dagger", 100f, 90, -1, false));



                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(20, DirectionType.Aim, -1f), new Speed(-15, SpeedType.Absolute), new SpeedChangingBullet("dagger", 70f, 120, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(-20, DirectionType.Aim, -1f), new Speed(-15, SpeedType.Absolute), new SpeedChangingBullet("dagger", 70f, 120, -1, false));



                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(-32, DirectionType.Aim, -1f), new Speed(-15, SpeedType.Absolute), new SpeedChangingBullet("dagger", 70f, 150, -1, false));

                base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter), new Direction(32, DirectionType.Aim, -1f), new Speed(-15, SpeedType.Absolute), new SpeedChangingBullet("dagger", 70f, 150, -1, false));
                yield break;


            }

        }



        /// <summary>
        /// Fires an aimed spread in a single frame. Random.Range(2, 5) on ints yields 2, 3 or 4.
        /// One spore1 goes straight at the target, and each i from 1 to bullets - 1 adds a pair at
        /// plus and minus 15 * i degrees. A roll of 4 gives 0, ±15, ±30, ±45, seven bullets; a roll
        /// of 2 gives three.
        /// </summary>
        public class Shotgun : Script

        {

            public override IEnumerator Top()

            {

                AkSoundEngine.PostEvent("Play_WPN_shotgun_shot_01", base.BulletBank.aiActor.gameObject);

                var bullets = UnityEngine.Random.Range(2, 5);

                Fire(new Direction(0f, DirectionType.Aim), new Speed(7f), new SpeedChangingBullet("spore1", 10f, 120));
                for (int i = 1; i < bullets; i++)

                {

                    // About two thirds of pairs use spore2, chosen when the value is above 0.33.
                    // Both bullets of a pair share the choice.
                    string bankName = UnityEngine.Random.value > 0.33f ? "spore2" : "spore1";

                    base.Fire(new Direction(-15 * i, DirectionType.Aim),
                                     new Speed(7f), new SpeedChangingBullet(bankName, 10f, 120));
                    base.Fire(new Direction(15 * i, DirectionType.Aim),
                                     new Speed(7f), new SpeedChangingBullet(bankName, 10f, 120));

                }

                yield break;

            }

        }
        /// <summary>
        /// Charged blast: a reload sound, a 60-frame wait, then 29 bullets in one frame. Bullet i
        /// gets an integer angle offset from Random.Range(-i, i), whose upper bound is excluded, so
        /// the cone widens as i grows. At i = 1 the offset is -1 or 0 degrees; at i = 29 it is -29
        /// to 28. Speeds are integers 4 to 9.
        /// </summary>
        public class Shotgun_2 : Script

        {

            public override IEnumerator Top()

            {

                AkSoundEngine.PostEvent("Play_WPN_frostgiant_reload_01", base.BulletBank.aiActor.gameObject);

                yield return Wait(60);

                AkSoundEngine.PostEvent("Play_WPN_tank_shot_01", BulletBank.aiActor.gameObject);



                for (int i = 1; i < 30; i++)

                {

                    string bankName = UnityEngine.Random.value > 0.33f ? "spore2" : "spore1";

                    base.Fire(new Direction(UnityEngine.Random.Range(-i, i), DirectionType.Aim),
                                     new Speed(UnityEngine.Random.Range(4, 10)), new SpeedChangingBullet(bankName, 6f, 120));


                }

            }

        }
        /// <summary>
        /// Oil attack. It lays a goop circle of radius 2 over 1 second at the boss, then runs six
        /// steps 10 frames apart and acts on every other step, starting from step 0 or 1 at random.
        /// </summary>
        public class I_LOVE_OIL : Script

        {

            public override IEnumerator Top()

            {

                AkSoundEngine.PostEvent("Play_BOSS_blobulord_spew_01", base.BulletBank.aiActor.gameObject);

                var deadlyDeadlyGoopManager = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.OilDef);

                int offset = BraveUtility.RandomBool() ? 1 : 0;

                deadlyDeadlyGoopManager.TimedAddGoopCircle(base.BulletBank.aiActor.sprite.WorldCenter, 2f, 1f);

                for (int i = 0; i < 6; i++)

                {

                    // On a chosen step it ignites a 0.25 circle at the boss, shows a flash and
                    // adds an arc of oil toward angle i * 60 + 120. Offset 0 picks steps 0, 2, 4,
                    // giving angles 120, 240 and 360. Offset 1 picks steps 1, 3, 5, giving 180,
                    // 300 and 420, which is 60.
                    if (i % 2 == offset)

                    {

                        DeadlyDeadlyGoopManager.IgniteGoopsCircle(base.BulletBank.aiActor.sprite.WorldCenter, 0.25f);

                        GameObject particle = GameObject.Instantiate((PickupObjectDatabase.GetById(143) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, base.BulletBank.aiActor.sprite.WorldTopCenter, Quaternion.Euler(0f, 0f, Toolbox.GetUnitOnCircle(i * 60 + 120, 1).ToAngle()));

                        UnityEngine.Object.Destroy(particle, 2);

                        AkSoundEngine.PostEvent("Play_OBJ_water_flow_01", BulletBank.aiActor.gameObject);

                        deadlyDeadlyGoopManager.TimedAddGoopArc(BulletBank.aiActor.sprite.WorldCenter, 20, 45, Toolbox.GetUnitOnCircle(i * 60 + 120, 1), 0.5f);

                    }

                    yield return Wait(10);

                }

            }

        }
        /// <summary>
        /// Flamethrower: shows the gun, then runs 29 steps, 8 frames apart. Each step ignites goop
        /// within 1 unit of the boss and spawns a flash 1.5 units out along the aim. It fires a
        /// frogger from that same point, offset from the aim by a random integer from -15 to 14
        /// degrees, at speed 9 with a SpeedChangingBullet value of 3.
        /// </summary>
        public class Flamethrower_Fire : Script

        {
            public override IEnumerator Top()
            {
                AkSoundEngine.PostEvent("Play_BOSS_dragun_breath_01", base.BulletBank.aiActor.gameObject);

                base.BulletBank.aiActor.aiShooter.ToggleGunAndHandRenderers(true, "IM FUCKING USING A FLAMETHROWER");

                for (int i = 1; i < 30; i++)

                {

                    DeadlyDeadlyGoopManager.IgniteGoopsCircle(base.BulletBank.aiActor.sprite.WorldCenter, 1);

                    GameObject particle = GameObject.Instantiate((PickupObjectDatabase.GetById(384) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, base.BulletBank.aiActor.sprite.WorldCenter + Toolbox.GetUnitOnCircle(this.AimDirection, 1.5f), Quaternion.Euler(0f, 0f, this.AimDirection));

                    UnityEngine.Object.Destroy(particle, 2);

                    base.Fire(Offset.OverridePosition(base.BulletBank.aiActor.sprite.WorldCenter + Toolbox.GetUnitOnCircle(this.AimDirection, 1.5f)), new Direction(UnityEngine.Random.Range(-15, 15), DirectionType.Aim), new Speed(9f), new SpeedChangingBullet("frogger", 3f, 120));

                    yield return Wait(8);

                }

            }

        }



        /// <summary>
        /// Reinforcements. Spawns Amount enemies, each a Grunt when the roll is above 0.4 (60%) and
        /// otherwise a Gunslinger, at a cell from PrepareSpawn, with a random 5 to 74 frame gap
        /// between them. One BurntSniperGoon follows. Reading Value on PrepareSpawn's result
        /// requires that a cell was found.
        /// </summary>
        public class Spawner : Script

        {

            public override IEnumerator Top()

            {

                VoltigunnerController Volt = base.BulletBank.aiActor.GetComponent<VoltigunnerController>();

                int Amount = 1;

                int i = 0;

                while (i < Amount)

                {

                    string enemyGuid = UnityEngine.Random.value > 0.4f ? Grunt.guid : Gunslinger.guid;

                    AIActor enemyPrefab = EnemyDatabase.GetOrLoadByGuid(enemyGuid);

                    AIActor actor = AIActor.Spawn(enemyPrefab.aiActor, Volt.PrepareSpawn(enemyGuid, base.BulletBank.aiActor).Value, GameManager.Instance.PrimaryPlayer.CurrentRoom, true, AIActor.AwakenAnimationType.Default);

                    actor.HandleReinforcementFallIntoRoom(0f);



                    // Both enemy types carry a component class named GunslingerBehavior, nested in
                    // Gunslinger and in Grunt. Whichever one is present gets InstaBurnUp.
                    if (actor.GetComponent<Gunslinger.GunslingerBehavior>() != null)

                    {

                        actor.GetComponent<Gunslinger.GunslingerBehavior>().InstaBurnUp();

                    }

                    else if (actor.GetComponent<Grunt.GunslingerBehavior>() != null)

                    {

                        actor.GetComponent<Grunt.GunslingerBehavior>().InstaBurnUp();

                    }

                    yield return Wait(UnityEngine.Random.Range(5, 75));

                    i++;

                }

                // The sniper uses the Spawn awaken animation and no fall-in, unlike the
                // reinforcements above.
                AIActor sniperPrefab = EnemyDatabase.GetOrLoadByGuid(BurntSniperGoon.guid);

                AIActor.Spawn(sniperPrefab.aiActor, Volt.PrepareSpawn(BurntSniperGoon.guid, base.BulletBank.aiActor).Value, GameManager.Instance.PrimaryPlayer.CurrentRoom, true, AIActor.AwakenAnimationType.Spawn);

            }

        }



        /// <summary>
        /// Flare attack: fires a flare straight up and bursts it after 75 frames, then turns combat
        /// bushes into snipers and calls in goons. Bush use and goon count trade off against each
        /// other: using two bushes brings one goon, otherwise two goons come.
        /// </summary>
        public class Flare : Script

        {
            public override IEnumerator Top()
            {
                VoltigunnerController Volt = base.BulletBank.aiActor.GetComponent<VoltigunnerController>();


                DeadlyDeadlyGoopManager.IgniteGoopsCircle(base.BulletBank.aiActor.sprite.WorldCenter, 0.25f);

                GameObject particle = GameObject.Instantiate((PickupObjectDatabase.GetById(384) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, base.BulletBank.aiActor.sprite.WorldTopCenter, Quaternion.Euler(0f, 0f, UnityEngine.Vector2.up.ToAngle()));

                UnityEngine.Object.Destroy(particle, 2);

                // The flare is item 275's projectile, owned by the boss, with tile, actor and
                // player collisions all turned off. A linear acceleration curve from 1 down to 0
                // is applied to its base speed of 15.
                GameObject flare = SpawnManager.SpawnProjectile((PickupObjectDatabase.GetById(275) as Gun).DefaultModule.projectiles[0].gameObject, base.BulletBank.aiActor.sprite.WorldCenter, Quaternion.Euler(0f, 0f, UnityEngine.Vector2.up.ToAngle()), true);

                Projectile p = flare.GetComponent<Projectile>();

                p.Owner = base.BulletBank.aiActor;

                p.IgnoreTileCollisionsFor(300);

                p.specRigidbody.CollideWithOthers = false;

                p.specRigidbody.CollideWithTileMap = false;

                p.collidesWithPlayer = false;

                p.UpdateCollisionMask();

                p.OnSpawned();

                p.baseData.UsesCustomAccelerationCurve = true;

                p.baseData.AccelerationCurve = AnimationCurve.Linear(0, 1, 1, 0);

                p.baseData.speed = 15;

                p.UpdateSpeed();

                // The launch sound is borrowed from item 524's replacement audio event.
                AkSoundEngine.PostEvent((PickupObjectDatabase.GetById(524) as RandomProjectileReplacementItem).ReplacementAudioEvent, base.BulletBank.aiActor.gameObject);
                yield return Wait(75);

                // The flare may already be gone. Only a surviving one is burst in place, with a
                // blast effect from item 480's first charge projectile that is destroyed after 2
                // seconds.
                if (p != null)

                {

                    p.DieInAir(false, true, true, false);



                    AkSoundEngine.PostEvent("Play_OBJ_nuke_blast_01", BulletBank.aiActor.gameObject);



                    GameObject blast = UnityEngine.Object.Instantiate((PickupObjectDatabase.GetById(480) as Gun).DefaultModule.chargeProjectiles[0].Projectile.hitEffects.enemy.effects[0].effects[0].effect, p.transform.position, Quaternion.identity);

                    UnityEngine.Object.Destroy(blast, 2f);

                }

                yield return Wait(15);



                // With 4 or more combat bushes, two bushes each spawn a sniper, leave the list,
                // and only one goon follows. With 1 to 3 bushes, one sniper spawns and two goons
                // follow; with none, just two goons. For example, 5 bushes leaves 3 and yields 2
                // snipers plus 1 goon.
                var amount = 2;

                var bushCount = Volt.CombatBushes.Count();

                if (bushCount > 0)

                {

                    if (bushCount >= 4)

                    {
                        // Each pass takes the list's current first bush. After one spawns and is
                        // removed, First() returns the next one.
                        for (int j = 0; j < 2; j++)

                        {

                            ExpandBosses.Code.Objects.RoomObjects.Bush bush = Volt.CombatBushes.First();

                            if (bush != null)

                            {

                                bush.SpawnSniper();

                                Volt.CombatBushes.Remove(bush);

                                amount = 1;

                            }

                        }

                    }

                    else

                    {

                        ExpandBosses.Code.Objects.RoomObjects.Bush bush = Volt.CombatBushes.First();

                        if (bush != null)

                        {

                            bush.SpawnSniper();

                            Volt.CombatBushes.Remove(bush);

                        }

                    }

                }





                // Each goon spawns from a coroutine on GameManager after its own random 0.1 to 2.5
                // second delay, so goons can appear after this script has finished.
                for (int i = 0; i < amount; i++)

                {

                    GameManager.Instance.StartCoroutine(SpawnGoons(UnityEngine.Random.Range(0.1f, 2.5f), Volt));

                    yield return Wait(1);

                }

                yield return Wait(60);



            }



            /// <summary>
            /// Waits Delay seconds of game time, then spawns a Grunt (roll above 0.33, about 67%)
            /// or a Gunslinger at a PrepareSpawn cell near the boss and plays the reinforcement
            /// fall-in.
            /// </summary>
            public IEnumerator SpawnGoons(float Delay, VoltigunnerController voltigunnerController)

            {

                float timer = 0f;

                while (timer < Delay)

                {

                    timer += BraveTime.DeltaTime;

                    yield return null;

                }

                string enemyGuid = UnityEngine.Random.value > 0.33f ? Grunt.guid : Gunslinger.guid;



                AIActor enemyPrefab = EnemyDatabase.GetOrLoadByGuid(enemyGuid);

                AIActor actor = AIActor.Spawn(enemyPrefab.aiActor, voltigunnerController.PrepareSpawn(enemyGuid, base.BulletBank.aiActor).Value, GameManager.Instance.PrimaryPlayer.CurrentRoom, true, AIActor.AwakenAnimationType.Default, false);

                actor.HandleReinforcementFallIntoRoom(0f);



            }



            /// <summary>
            /// Bullet built from the missile bank entry. It stops its animation and trail, ignores
            /// the player, and ignores tiles for 1 second. After 90 frames it posts a blast sound,
            /// shows item 601's explosion effect for 2 seconds and dies in the air.
            /// </summary>
            private class Flarebullet : Bullet

            {

                public Flarebullet() : base("missile", false, false, false)

                {
                }

                public override IEnumerator Top()

                {

                    this.Projectile.spriteAnimator.StopAndResetFrameToDefault();

                    BraveUtility.EnableEmission(this.Projectile.ParticleTrail, false);

                    this.Projectile.collidesWithPlayer = false;

                    this.Projectile.IgnoreTileCollisionsFor(1f);

                    yield return Wait(90);

                    AkSoundEngine.PostEvent("Play_OBJ_nuke_blast_01", base.BulletBank.aiActor.gameObject);

                    GameObject explosion = UnityEngine.Object.Instantiate((PickupObjectDatabase.GetById(601) as Gun).DefaultModule.projectiles[0].GetComponent<ExplosiveModifier>().explosionData.effect, this.Projectile.transform.position, Quaternion.identity);

                    UnityEngine.Object.Destroy(explosion, 2f);

                    this.Projectile.DieInAir(false, true, true, false);



                }



            }

        }





        /// <summary>
        /// Runtime logic for the boss: places the props, tracks which ones still stand, runs the
        /// death-clip explosions, and switches once to the burning phase through DoBurn and DoWait.
        /// </summary>
        public class VoltigunnerController : BraveBehaviour

        {

            /// <summary>
            /// Of the 8 bushes spawned, the first 4 (5 for a black phantom) are flagged fake and
            /// listed in CombatBushes for the Flare attack. Of the 6 trees, the first 2 (3 for a
            /// black phantom) are flagged fake.
            /// </summary>
            public int AmountOfBushes = 8;

            public int AmountOfBushes_Combat = 4;



            public int AmountOfTrees = 6;

            public int AmountOfTrees_Combat = 2;

            /// <summary>
            /// Breakables of every spawned bush and tree that still stands. Break handlers remove
            /// entries, the death events break whatever remains, and Update starts the burn when
            /// the list is empty.
            /// </summary>
            public List<MajorBreakable> majorBreakables = new();



            private RoomHandler m_StartRoom;





            /// <summary>
            /// Set once by DoBurn and never cleared, so the phase change runs at most once.
            /// </summary>
            private bool isBurnt = false;



            /// <summary>
            /// Bushes the Flare attack can still turn into snipers. An entry leaves the list when
            /// it is used or when it breaks.
            /// </summary>
            public List<Bush> CombatBushes = new();



            private List<PotentialBushPosition> potentialBushPositions = new();



            private List<PotentialTreePosition> potentialTreePositions = new();





            /// <summary>
            /// Effects copied from other assets during BuildPrefab. LargeExplosion is used by the
            /// death events and DoWait; rocket is used by the Rockets script.
            /// </summary>
            public GameObject tinyExplosion;

            public GameObject LargeExplosion;

            public GameObject rocket;

            /// <summary>
            /// Requires the actor to already be in its room. Props are spawned at shuffled marker
            /// positions found in that room, and the 30% health floor is set that later triggers
            /// the phase change.
            /// </summary>
            public void Start()



            {

                m_StartRoom = this.aiActor.GetAbsoluteParentRoom();

                // Black phantom variants get one extra combat bush and one extra fake tree. This
                // must run before the spawn loops read the counts.
                if (aiActor.IsBlackPhantom)

                {

                    AmountOfBushes_Combat++;

                    AmountOfTrees_Combat++;

                }

                // Broadcasts a global message just before death, for listeners elsewhere.
                aiActor.healthHaver.OnPreDeath += (finalDamageDirection) =>

                {

                    GlobalMessageRadio.BroadcastMessage("BlowTheFuckUp");

                };



                // Shuffles the markers, then takes the first AmountOfBushes of them, which
                // randomizes placement. The loop reads positions 0 to 7, so when any markers exist
                // there must be at least eight.
                this.potentialBushPositions = m_StartRoom.GetComponentsInRoom<PotentialBushPosition>() as List<PotentialBushPosition>;

                if (potentialBushPositions != null && potentialBushPositions.Count > 0)

                {

                    BraveUtility.Shuffle<PotentialBushPosition>(this.potentialBushPositions);

                    for (int i = 0; i < this.AmountOfBushes; i++)

                    {

                        Bush bush = UnityEngine.Object.Instantiate(BushPrefab, potentialBushPositions[i].transform.position, Quaternion.identity).GetComponent<Bush>();

                        // The shuffled index decides each bush's role. With 4 combat bushes, slots
                        // 0 to 3 become fake combat bushes and slots 4 to 7 are ordinary.
                        bush.isFake = (i < AmountOfBushes_Combat);

                        if (i < AmountOfBushes_Combat)

                        {

                            CombatBushes.Add(bush);

                        }

                        majorBreakables.Add(bush.breakable);

                        // Each handler captures its own bush, since the variable is declared
                        // inside the loop. The Contains check makes a repeated break harmless, and
                        // the bush is dropped from CombatBushes as well.
                        bush.breakable.OnBreak += () =>

                        {

                            if (majorBreakables.Contains(bush.breakable))

                            {

                                majorBreakables.Remove(bush.breakable);
                                CombatBushes.Remove(bush);

                            }

                        };

                    }

                }



                // Trees use the same shuffle-and-take scheme, needing six markers. They are never
                // added to CombatBushes.
                this.potentialTreePositions = m_StartRoom.GetComponentsInRoom<PotentialTreePosition>() as List<PotentialTreePosition>;

                if (potentialTreePositions != null && potentialTreePositions.Count > 0)

                {

                    BraveUtility.Shuffle<PotentialTreePosition>(this.potentialTreePositions);

                    for (int i = 0; i < this.AmountOfTrees; i++)

                    {

                        Tree tree = UnityEngine.Object.Instantiate(TreePrefab, potentialTreePositions[i].transform.position, Quaternion.identity).GetComponent<Tree>();

                        tree.isFake = (i < AmountOfTrees_Combat);

                        majorBreakables.Add(tree.breakable);

                        tree.breakable.OnBreak += () =>

                        {

                            if (majorBreakables.Contains(tree.breakable))

                            {

                                majorBreakables.Remove(tree.breakable);

                            }

                        };

                    }

                }







                // Sets a floor of 30% of max health: 630 * 30 / 100 = 189. Damage cannot take the
                // boss below it, and Update watches for health reaching it exactly.
                aiActor.healthHaver.minimumHealth = (aiActor.healthHaver.GetMaxHealth() * 30 / 100);

                aiActor.spriteAnimator.AnimationEventTriggered += this.EventTriggered;

            }

            /// <summary>
            /// Death-clip events. explode1 to explode3 each break every remaining prop with 10000
            /// damage, post a blast, show the large explosion at a different offset and throw metal
            /// debris. explode4 is a final, larger blast.
            /// </summary>
            public void EventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)

            {

                if (clip.GetFrame(frame).eventInfo == "explode1")

                {

                    // Counts down, so that a break handler removing its entry during the loop does
                    // not shift indexes still to be visited.
                    for (int i = majorBreakables.Count() - 1; i > -1; i--)

                    {

                        MajorBreakable breakable = majorBreakables[i];

                        if (breakable != null)

                        {

                            breakable.ApplyDamage(10000, Vector2.zero, false);

                        }

                    }

                    // Turns off the custom ambient light set in DoWait and refreshes the room's
                    // lighting through the player.
                    this.aiActor.ParentRoom.area.runtimePrototypeData.usesCustomAmbient = false;

                    GameManager.Instance.BestActivePlayer.HandleCurrentRoomExtraData();

                    AkSoundEngine.PostEvent("Play_ENM_cannonball_blast_01", this.aiActor.gameObject);



                    // Offsets and debris directions differ per event: (0.25, 1.6) with debris to
                    // the upper left here, (1.25, 1.1) to the upper right in explode2, and (0.125,
                    // 0.5) to the lower left in explode3. Each explosion animator ignores time
                    // scale and plays on its own, and the object is destroyed after 2 seconds.
                    GameObject bomb = UnityEngine.Object.Instantiate<GameObject>(LargeExplosion, this.aiActor.transform.position + new Vector3(.25f, 1.6f), Quaternion.identity);

                    tk2dSpriteAnimator objanimator = bomb.GetComponent<tk2dSpriteAnimator>();

                    objanimator.ignoreTimeScale = true;

                    objanimator.AlwaysIgnoreTimeScale = true;

                    objanimator.AnimateDuringBossIntros = true;

                    objanimator.playAutomatically = true;

                    Toolbox.SpawnDebris(this.aiActor, new ShardCluster[] { new ShardCluster { clusterObjects = Metal_Gib_Debris.ToArray(), forceMultiplier = 5f, minFromCluster = 4, maxFromCluster = 6 } }, new Vector2(-1, 1), -15, 15, 2, 0.5f, 2, -2f);
                    UnityEngine.Object.Destroy(bomb, 2f);

                }

                if (clip.GetFrame(frame).eventInfo == "explode2")

                {

                    for (int i = majorBreakables.Count() - 1; i > -1; i--)
                    {
                        MajorBreakable breakable = majorBreakables[i];
                        if (breakable != null)
                        {
                            breakable.ApplyDamage(10000, Vector2.zero, false);
                        }
                    }
                    AkSoundEngine.PostEvent("Play_ENM_cannonball_blast_01", this.aiActor.gameObject);

                    GameObject bomb = UnityEngine.Object.Instantiate<GameObject>(LargeExplosion, this.aiActor.transform.position + new Vector3(1.25f, 1.1f), Quaternion.identity);
                    tk2dSpriteAnimator objanimator = bomb.GetComponent<tk2dSpriteAnimator>();
                    objanimator.ignoreTimeScale = true;
                    objanimator.AlwaysIgnoreTimeScale = true;
                    objanimator.AnimateDuringBossIntros = true;
                    objanimator.playAutomatically = true;
                    Toolbox.SpawnDebris(this.aiActor, new ShardCluster[] { new ShardCluster { clusterObjects = Metal_Gib_Debris.ToArray(), forceMultiplier = 5f, minFromCluster = 4, maxFromCluster = 6 } }, new Vector2(+1, 1), -15, 15, 2, 0.5f, 2, -2f);
                    UnityEngine.Object.Destroy(bomb, 2f);

                }

                if (clip.GetFrame(frame).eventInfo == "explode3")

                {

                    for (int i = majorBreakables.Count() - 1; i > -1; i--)

                    {

                        MajorBreakable breakable = majorBreakables[i];

                        if (breakable != null)

                        {

                            breakable.ApplyDamage(10000, Vector2.zero, false);

                        }

                    }
                    AkSoundEngine.PostEvent("Play_ENM_cannonball_blast_01", this.aiActor.gameObject);

                    GameObject bomb = UnityEngine.Object.Instantiate<GameObject>(LargeExplosion, this.aiActor.transform.position + new Vector3(0.125f, 0.5f), Quaternion.identity);

                    tk2dSpriteAnimator objanimator = bomb.GetComponent<tk2dSpriteAnimator>();

                    objanimator.ignoreTimeScale = true;

                    objanimator.AlwaysIgnoreTimeScale = true;

                    objanimator.AnimateDuringBossIntros = true;

                    objanimator.playAutomatically = true;

                    Toolbox.SpawnDebris(this.aiActor, new ShardCluster[] { new ShardCluster { clusterObjects = Metal_Gib_Debris.ToArray(), forceMultiplier = 5f, minFromCluster = 4, maxFromCluster = 6 } }, new Vector2(-1, -1), -15, 15, 2, 0.5f, 2, -2f);
                    UnityEngine.Object.Destroy(bomb, 2f);

                }
                // Final blast at the sprite center. It throws 12 to 20 pieces each of metal and
                // burnt leaves over a wider angle, plus 12 flashes rotated in 30-degree steps to
                // cover a full circle.
                if (clip.GetFrame(frame).eventInfo == "explode4")
                {
                    AkSoundEngine.PostEvent("Play_OBJ_nuke_blast_01", this.aiActor.gameObject);

                    GameObject explosion = UnityEngine.Object.Instantiate(LargeExplosion, this.aiActor.sprite.WorldCenter, Quaternion.identity);

                    tk2dSpriteAnimator objanimator = explosion.GetComponent<tk2dSpriteAnimator>();
                    objanimator.ignoreTimeScale = true;
                    objanimator.AlwaysIgnoreTimeScale = true;
                    objanimator.AnimateDuringBossIntros = true;
                    objanimator.playAutomatically = true;
                    UnityEngine.Object.Destroy(explosion, 2f);

                    Toolbox.SpawnDebris(this.aiActor, new ShardCluster[] { new ShardCluster { clusterObjects = Metal_Gib_Debris.ToArray(), forceMultiplier =5f, minFromCluster = 12, maxFromCluster = 20 }
                , new ShardCluster { clusterObjects = Leaves_Burnt_Debris.ToArray(), forceMultiplier =5f, minFromCluster = 12, maxFromCluster = 20 } }, new Vector2(0, 0), -35, 35, 2, 5f, 10, -2f);



                    for (int j = 0; j < 12; j++)

                    {

                        GameObject particle = GameObject.Instantiate((PickupObjectDatabase.GetById(384) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, this.sprite.WorldCenter, Quaternion.identity);

                        particle.transform.localRotation = Quaternion.Euler(0f, 0f, j * 30);

                        Destroy(particle, 2);

                    }

                }
            }
            /// <summary>
            /// Polled every frame for either of the two triggers of the phase change.
            /// </summary>
            public void Update()
            {
                // Uses exact equality with the floor set in Start, which health lands on when
                // damage is clamped at minimumHealth.
                if (aiActor.healthHaver.currentHealth == aiActor.healthHaver.minimumHealth && isBurnt == false)
                {
                    DoBurn();
                }

                // Once every prop is broken, the boss also takes 20% more damage from then on. The
                // list only gains entries in Start, so a room with no markers leaves it empty and
                // the phase change starts on the first Update.
                if (majorBreakables.Count() == 0 && isBurnt == false)
                {
                    aiActor.healthHaver.AllDamageMultiplier += 0.2f;
                    DoBurn();
                }
            }

            /// <summary>
            /// Starts the burning phase. It locks out the current behaviors, swaps to the burnt
            /// animations, reweights the attacks by index and hides the boss bar, while DoWait
            /// plays the transition and restores the boss.
            /// </summary>
            public void DoBurn()

            {

                if (isBurnt == true)

                {

                    return;

                }

                isBurnt = true;

                aiActor.aiAnimator.OverrideIdleAnimation = "idle_burnt";

                aiActor.aiAnimator.OverrideMoveAnimation = "walk_burnt";


                // Behaviors stay disabled until DoWait re-enables the speculator at its end.
                aiActor.behaviorSpeculator.InterruptAndDisable();

                base.aiShooter.ToggleGunRenderers(false, "phaseChange");
                base.aiAnimator.Play("changephase", AIAnimator.AnimatorState.StateEndType.SpecialDuration);


                // Unlocks the inventory so DoWait can destroy the current gun and add the
                // FlameThrower.
                base.aiShooter.Inventory.GunLocked.BaseValue = false;

                base.StartCoroutine(DoWait(PickupObjectDatabase.GetById(FlameThrower.ID) as Gun));

                //Stat Changes.
                aiActor.ClearPath();
                // A speed of 0 holds the boss in place during the transition; DoWait sets it to 3
                // afterward.
                aiActor.MovementSpeed = 0;
                
                

                // Moves the seek ranges in close (custom range 3, active 1 to 9) for the burning
                // phase.
                ProcessMovementBehavior(3, 1, 9, false);

                ProcessOverrideBehavior();
                
                //Disabling old attacks, enabling new ones

                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Probability = 0;

                // Reweights by the list index set in BuildPrefab. Items 0 to 3 are switched off,
                // FlameThrower gets 1, Spawner 5, the oil attack 1 (with its cooldown cut from 14
                // to 5), and Rockets 20. When all four are eligible, Rockets is picked 20 of 27
                // times, about 74%.
                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[1].Probability = 0;

                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[2].Probability = 0;

                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[3].Probability = 0;

                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[4].Probability = 1;



                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[5].Probability = 5;
                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[6].Probability = 1;
                (aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[6].Behavior as ShootBehavior).Cooldown = 5;

                aiShooter.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[7].Probability = 20;

                // The boss bar is emptied and unhooked for this HealthHaver, then cleared and
                // disabled entirely. DoWait registers the HealthHaver again after the heal, so a
                // new bar shows the new maximum.
                GameUIBossHealthController bossController = GameUIRoot.Instance.bossController;

                int barIndex = bossController.m_healthHavers.IndexOf(healthHaver);

                if (barIndex >= 0)

                {

                    bossController.UpdateBossHealth(bossController.barSprites[barIndex], 0f);

                    bossController.m_healthHavers[barIndex] = null;

                }

                bossController.m_healthHavers.Clear();

                bossController.ClearExtraBarData();

                bossController.DisableBossHealth();
            }

            /// <summary>
            /// Rewrites the range settings on every SeekTargetBehavior in the movement list. Other
            /// movement behavior types are left alone.
            /// </summary>
            public void ProcessMovementBehavior(float customRange, float minActiveRange, float maxactiveRange, bool StopInRange)

            {

                var movement = this.aiActor.behaviorSpeculator.MovementBehaviors;

                MovementBehaviorBase[] behaviors = movement.ToArray();


                checked

                {

                    for (int i = 0; i < behaviors.Length; i++)

                    {

                        SeekTargetBehavior seekTargetBehavior = behaviors[i] as SeekTargetBehavior;

                        if (seekTargetBehavior != null)

                        {

                            seekTargetBehavior.CustomRange = customRange;

                            seekTargetBehavior.MinActiveRange = minActiveRange;

                            seekTargetBehavior.MaxActiveRange = maxactiveRange;

                            seekTargetBehavior.StopWhenInRange = StopInRange;

                        }

                    }

                }

            }

            /// <summary>
            /// Retunes every ModifySpeedBehavior to 3 at 5 units and 6 at 15, the reverse of the
            /// prefab's faster-when-close setting.
            /// </summary>
            public void ProcessOverrideBehavior()

            {

                var overrideBehaviors = this.aiActor.behaviorSpeculator.OverrideBehaviors;

                OverrideBehaviorBase[] behaviors = overrideBehaviors.ToArray();


                checked

                {

                    for (int i = 0; i < behaviors.Length; i++)
                    {
                        ModifySpeedBehavior overrideSpeedBehavior = behaviors[i] as ModifySpeedBehavior;

                        if (overrideSpeedBehavior != null)
                        {

                            overrideSpeedBehavior.minSpeed = 3;

                            overrideSpeedBehavior.minSpeedDistance = 5;

                            overrideSpeedBehavior.maxSpeed = 6;

                            overrideSpeedBehavior.maxSpeedDistance = 15;
                        }
                    }
                }
            }
            /// <summary>
            /// Phase-change sequence, run as a coroutine from DoBurn and about 5.85 seconds long.
            /// It waits 2 s after the first blast, 2 s after the music and lighting change, 1.25 s
            /// of distortion waves, and 0.6 s after the new gun appears. gun is the weapon the boss
            /// holds afterward.
            /// </summary>
            public IEnumerator DoWait(Gun gun)
            {

                float Duration = 0;

                var ai = this.aiActor;
                // The equipped id is set to the new gun and the cached-gun flag is cleared, then
                // every gun is destroyed. The new gun is only added near the end, after the waits.
                ai.aiShooter.equippedGunId = gun.PickupObjectId;

                base.aiShooter.m_hasCachedGun = false;

                base.aiShooter.Inventory.DestroyAllGuns();



                AkSoundEngine.PostEvent("Play_BOSS_doormimic_death_01", aiActor.gameObject);

                // All music stops at the first blast. The phase track starts after the first
                // 2-second wait.
                AkSoundEngine.PostEvent("Stop_MUS_All", GameManager.Instance.gameObject);

                GameObject explosion = UnityEngine.Object.Instantiate(LargeExplosion, ai.sprite.WorldCenter, Quaternion.identity);

                tk2dSpriteAnimator objanimator = explosion.GetComponent<tk2dSpriteAnimator>();

                objanimator.ignoreTimeScale = true;

                objanimator.AlwaysIgnoreTimeScale = true;

                objanimator.AnimateDuringBossIntros = true;

                objanimator.playAutomatically = true;



                UnityEngine.Object.Destroy(explosion, 2f);


                // Waits add up BraveTime.DeltaTime, so they follow game time.
                while (Duration < 2f)

                {

                    Duration += BraveTime.DeltaTime;

                    yield return null;

                }

                Duration = 0;



                // Throws 20 to 30 burnt leaves around the boss as the second stage begins.
                Toolbox.SpawnDebris(ai, new ShardCluster[] { new ShardCluster { clusterObjects = Leaves_Burnt_Debris.ToArray(), forceMultiplier = 3f, maxFromCluster = 30, minFromCluster = 20 } }, Vector2.zero, -45, 45, 3, 10, 0.1f, -2f);



                Duration = 0;



                AkSoundEngine.PostEvent("Play_BOSS_RatPunchout_Revive_01", aiActor.gameObject);



                Exploder.DoDistortionWave(ai.sprite.WorldCenter, 4f, 0.15f, 50f, 1f);



                // Sets the music controller's cooldown to -1 and its override flag while the phase
                // track starts.
                GameManager.Instance.DungeonMusicController.m_cooldownTimerRemaining = -1f;

                AkSoundEngine.PostEvent("Stop_MUS_All", GameManager.Instance.gameObject);

                AkSoundEngine.PostEvent("Play_Voltigunners_Wrath", GameManager.Instance.gameObject);

                GameManager.Instance.DungeonMusicController.m_overrideMusic = true;







                // Applies an orange ambient of (1.2, 0.7, 0) at both quality levels. The player's
                // room-data refresh puts it into effect, and explode1 on death turns it off again.
                aiActor.ParentRoom.area.runtimePrototypeData.usesCustomAmbient = true;



                aiActor.ParentRoom.area.runtimePrototypeData.customAmbient = new Color(1.2f, 0.7f, 0f);



                aiActor.ParentRoom.area.runtimePrototypeData.customAmbientLowQuality = new Color(1.2f, 0.7f, 0f);



                GameManager.Instance.BestActivePlayer.HandleCurrentRoomExtraData();





                while (Duration < 2f)

                {

                    Duration += BraveTime.DeltaTime;

                    yield return null;

                }

                Duration = 0;

                AkSoundEngine.PostEvent("Play_BOSS_RatMech_Roar_01", aiActor.gameObject);

                for (int i = 0; i < 12; i++)

                {

                    GameObject particle = GameObject.Instantiate((PickupObjectDatabase.GetById(384) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, this.sprite.WorldCenter, Quaternion.identity);

                    particle.transform.localRotation = Quaternion.Euler(0f, 0f, i * 30);

                    Destroy(particle, 2);

                }



                // The new maximum is current health plus 320, followed by a full heal. From the
                // 189 floor the boss comes back at 509. If the props broke first while it had,
                // say, 400 health, it comes back at 720.
                aiActor.healthHaver.SetHealthMaximum(aiActor.healthHaver.currentHealth + 320f, null);

                aiActor.healthHaver.FullHeal();
                // Re-registers with the boss bar that DoBurn cleared, then broadcasts a global
                // message for other listeners.
                GameUIRoot.Instance.bossController.RegisterBossHealthHaver(aiActor.healthHaver);
                GlobalMessageRadio.BroadcastMessage("TheWorldBurns");

                float effectTimer = 0;

                // For 1.25 seconds, a distortion wave fires whenever more than 0.25 s has built up
                // since the last one, which gives about four waves.
                while (Duration < 1.25f)
                {
                    if (effectTimer > .25f)
                    {
                        effectTimer = 0;
                        Exploder.DoDistortionWave(aiActor.sprite.WorldCenter, 10, 0.1f, 35, 0.2f);
                    }
                    Duration += BraveTime.DeltaTime;
                    effectTimer += BraveTime.DeltaTime;
                    yield return null;
                }

                aiActor.MovementSpeed = 3;

                // The gun is added and also set as both the shooter's cached gun and the
                // inventory's current gun, then its renderers are shown.
                Gun equippedGun = aiActor.aiShooter.Inventory.AddGunToInventory(gun, true);

                base.aiShooter.m_cachedGun = equippedGun;

                base.aiShooter.Inventory.m_currentGun = equippedGun;

                base.aiShooter.ToggleGunRenderers(true, "phaseChange");

                Duration = 0;

                AkSoundEngine.PostEvent("Play_OBJ_weapon_pickup_01", aiActor.gameObject);

                equippedGun.gameObject.SetActive(true);
                // Dust effect from item 665, cast as a MachoBraceItem. It is placed 1.25 units
                // left of and below the actor and destroyed after 2 seconds.
                GameObject dustUp = SpawnManager.SpawnVFX((PickupObjectDatabase.GetById(665) as MachoBraceItem).DustUpVFX, false);

                dustUp.transform.position = aiActor.transform.position - new Vector3(1.25f, 1.25f);

                // Behaviors resume and the health floor drops to 0, so the boss can be killed in
                // this phase.
                aiActor.behaviorSpeculator.enabled = true;

                aiActor.healthHaver.minimumHealth = 0;

                Destroy(dustUp, 2);
                while (Duration < .6f)

                {

                    Duration += BraveTime.DeltaTime;

                    yield return null;

                }

                yield break;

            }



            /// <summary>
            /// Finds a random free cell in enemy's room for an enemy of type EnemyGUID, near enemy
            /// itself. Returns null when GetRandomAvailableCell finds no cell.
            /// </summary>
            public IntVector2? PrepareSpawn(string EnemyGUID, AIActor enemy)

            {
                {
                    IntVector2 enemyClearance = new IntVector2(0, 0);
                    AIActor enemyPrefab = EnemyDatabase.GetOrLoadByGuid(EnemyGUID);

                    // Clearance in tiles comes from the prefab's manual ground collider, in pixels
                    // divided by 16 and floored, so 32 by 16 pixels gives (2, 1). A prefab without
                    // a manual ground collider logs a message and uses 1 by 1.
                    PixelCollider groundPixelCollider = enemyPrefab.specRigidbody.GroundPixelCollider;
                    if (groundPixelCollider != null && groundPixelCollider.ColliderGenerationMode == PixelCollider.PixelColliderGeneration.Manual)
                    {
                        enemyClearance = new Vector2(groundPixelCollider.ManualWidth / 16f, groundPixelCollider.ManualHeight / 16f).ToIntVector2(VectorConversions.Floor);
                    }
                    else
                    {
                        Debug.LogFormat("Enemy type {0} does not have a manually defined ground collider!", new object[]
                        {
                        enemyPrefab.name
                        });
                        enemyClearance = IntVector2.One;
                    }
                    Vector2 worldpoint = BraveUtility.ViewportToWorldpoint(new Vector2(0f, 0f), ViewportType.Gameplay);
                    Vector2 worldpoint2 = BraveUtility.ViewportToWorldpoint(new Vector2(1f, 1f), ViewportType.Gameplay);
                    IntVector2 min = worldpoint.ToIntVector2(VectorConversions.Floor);
                    IntVector2 max = worldpoint2.ToIntVector2(VectorConversions.Round) - IntVector2.One;
                    // Distances are measured from the hitbox center of enemy, the actor passed in,
                    // not from the type being spawned.
                    Vector2 center = enemy.specRigidbody.GetUnitCenter(ColliderType.HitBox);
                    // The accepted band is 2 to 12 units from that center, compared as squared
                    // distances: 4 and 144.
                    float minDistanceSquared = 2f * 2f;
                    float maxDistanceSquared = 144f;
                    // A cell passes only if no cell in its clearance rectangle is a top wall and
                    // its center lies within the band. A cell whose center is 3 right and 4 up has
                    // distance squared 25 and passes; 1 right and 1 up gives 2 and fails.
                    Pathfinding.CellValidator cellValidator = delegate (IntVector2 c)
                    {
                        int i = 0;
                        while (i < enemyClearance.x)
                        {
                            int j = 0;
                            while (j < enemyClearance.y)
                            {
                                if (GameManager.Instance.Dungeon.data.isTopWall(c.x + i, c.y + j))
                                {
                                    return false;
                                }
                                j++;
                            }
                            i++;
                        }
                        float dx = c.x + 0.5f - center.x;
                        float dy = c.y + 0.5f - center.y;
                        float distanceSquared = dx * dx + dy * dy;
                        return distanceSquared >= minDistanceSquared && distanceSquared <= maxDistanceSquared;
                    };
                    // The room picks among cells that are pathable for the prefab's tile types and
                    // accepted by the validator.
                    return enemy.ParentRoom.GetRandomAvailableCell(enemyClearance, enemyPrefab.PathableTiles, true, cellValidator);
                }

            }

        }

    }



}
