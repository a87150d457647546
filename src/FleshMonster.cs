/*
 * Builds and registers a stationary flesh enemy, then drives it at runtime until it falls loose
 * and starts chasing the player. BuildPrefab configures the sprite, animations, colliders, health,
 * bullet bank and behaviour speculator once, then registers the actor with the game. At runtime
 * FleshMonsterBehaviour waits until the primary player shares its room before engaging. A
 * "FleshFall" radio message, or the timed DoWait(float), calls FleshTime once: the enemy becomes
 * knockable, leaves goop, plays "release", then steers toward its target. On death it fires a
 * Splurge bullet script, the hard variant if it never fell loose.
 */
using System.Collections;
using System.Collections.Generic;
using Alexandria.EnemyAPI;
using Alexandria.Misc;
using Dungeonator;
using Gungeon;
using GungeonAPI;
using ModTheGungeon;
using UnityEngine;
using ExpandTheGungeon.ModCode;
using System;
using ExpandBosses.Code;
using Alexandria.NPCAPI;
using Brave.BulletScript;
using ExpandBosses.Code.Objects;

#pragma warning disable

namespace ExpandBosses
{
    public class FleshMonster : AIActor
    {
        /// <summary>
        /// Key used both for the EnemyBuilder lookup that prevents a rebuild and for registering
        /// the prefab.
        /// </summary>
        public static readonly string guid = "fleshmonster_exb";

        /// <summary>
        /// Shared prefab instance; it stays null until BuildPrefab has run once.
        /// </summary>
        public static GameObject prefab;

        /// <summary>
        /// Creates the prefab and registers it, and should run before any instance spawns. All
        /// bullets the Splurge scripts fire by name must be added to the bullet bank here, or those
        /// shots cannot be fired.
        /// </summary>
        public static void BuildPrefab()
        {
            var fleshCollection = StaticCollections.AbominationMiscCollection;

            // Rebuilds only when the prefab is missing or the guid is not yet registered, so
            // repeated calls skip the whole setup.
            if (prefab == null || EnemyBuilder.Dictionary.ContainsKey(guid) == false)
            {
                //Creates the prefab (just a gameobject with some movement stuff)
                prefab = EnemyBuilder.BuildPrefabBundle(
                    "fleshmonster_exb",
                    guid,
                    fleshCollection,
                    19,
                    new IntVector2(0, 0),
                    new IntVector2(8, 9),
                    false, true);

                //Adds a component to the prefab. This component is the brains of your enemy.
                var behav = prefab.AddComponent<FleshMonsterBehaviour>();

                behav.sprite.collection = fleshCollection;
                behav.spriteAnimator.Library = StaticCollections.AbominationMiscAnimation;
                behav.spriteAnimator.library = StaticCollections.AbominationMiscAnimation;
                behav.aiAnimator.spriteAnimator = behav.spriteAnimator;

                behav.sprite.IsPerpendicular = true;
                behav.sprite.HeightOffGround = -0.5f;

                // Immobile with an enormous weight and no knockback while it is still attached;
                // FleshTime relaxes all three settings when it falls.
                behav.knockbackDoer.weight = 100000;
                behav.knockbackDoer.knockbackMultiplier = 0;
                behav.knockbackDoer.SetImmobile(true, "Tetehr");

                // Zero speed keeps Update's steering velocity at zero until DoWait() sets 2.1
                // after the release.
                behav.aiActor.MovementSpeed = 0;
                behav.healthHaver.PreventAllDamage = false;

                behav.aiActor.CollisionDamage = 1;
                behav.aiActor.IgnoreForRoomClear = false;
                behav.aiAnimator.HitReactChance = 0;
                behav.specRigidbody.CollideWithOthers = true;
                behav.specRigidbody.CollideWithTileMap = true;

                behav.aiAnimator.enabled = true;

                behav.aiActor.PreventFallingInPitsEver = false;

                // A resist amount of 1 gives full immunity to fire effects.
                behav.aiActor.EffectResistances = new ActorEffectResistance[]
                {
                    new ActorEffectResistance()
                    {
                        resistAmount = 1f,
                        resistType = EffectResistanceType.Fire
                    }
                };
                // Current and maximum health are both 15.
                behav.aiActor.healthHaver.ForceSetCurrentHealth(15f);
                behav.aiActor.CollisionKnockbackStrength = 0f;

                behav.aiActor.procedurallyOutlined = true;

                behav.aiActor.CanTargetPlayers = true;
                behav.aiActor.reinforceType = AIActor.ReinforceType.FullVfx;

                // Flying over floor and pit cells, so it can drift over pits after it is released.
                behav.aiActor.PathableTiles = CellTypes.FLOOR | CellTypes.PIT;
                behav.aiActor.SetIsFlying(true, "AJHKGHJKDSHJDSA");
                behav.healthHaver.SetHealthMaximum(15f);

                // Clears the default colliders so that only the two manual boxes below apply.
                behav.specRigidbody.PixelColliders.Clear();

                // Hitbox and body collider share one box: offset (9, 28) and 21 by 22 pixels, so
                // shots and bodies hit the same area.
                behav.specRigidbody.PixelColliders.Add(new PixelCollider()
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyHitBox,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = String.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 9,
                    ManualOffsetY = 28,
                    ManualWidth = 21,
                    ManualHeight = 22,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                });
                behav.specRigidbody.PixelColliders.Add(new PixelCollider()
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyCollider,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = String.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 9,
                    ManualOffsetY = 28,
                    ManualWidth = 21,
                    ManualHeight = 22,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                    Enabled = true,
                });

                behav.aiActor.PreventBlackPhantom = false;

                //This is kinda a helper function to make the 'idle' animation. We need to make the enemy idle
                //but there are no 'EnemyBuilder.AddEnemyIdleAnimation()'. This handles making it simple
                var idle = behav.aiAnimator;

                // The idle and move animations both use the "idle" clip, so the enemy looks the
                // same whether it is still or moving while attached.
                idle.IdleAnimation = new DirectionalAnimation()
                {
                    Type = DirectionalAnimation.DirectionType.Single,
                    Prefix = "idle",
                    AnimNames = new string[1]
                    {
                    "idle"
                    },
                    Flipped = new DirectionalAnimation.FlipType[1],
                };
                idle.MoveAnimation = new DirectionalAnimation()
                {
                    Type = DirectionalAnimation.DirectionType.Single,
                    Flipped = new DirectionalAnimation.FlipType[1],
                    AnimNames = new string[1]
                    {
                    "idle"
                    },
                };

                // The float variants are switched in at runtime: FleshTime overrides idle and move
                // with "idle_float" and sets "death_float" as the death animation.
                EnemyBuildingTools.AddNewDirectionAnimation(idle, "death", new string[1] { "death", }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);
                EnemyBuildingTools.AddNewDirectionAnimation(idle, "death_float", new string[1] { "death_float" }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);

                // Two-way horizontal takes the clip names in order, right then left.
                EnemyBuildingTools.AddNewDirectionAnimation(idle, "idle_float", new string[2] { "idle_float_right", "idle_float_left" }, new DirectionalAnimation.FlipType[2], DirectionalAnimation.DirectionType.TwoWayHorizontal);
                EnemyBuildingTools.AddNewDirectionAnimation(idle, "release", new string[1] { "release" }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);
                EnemyBuildingTools.AddNewDirectionAnimation(idle, "awaken", new string[1] { "awaken" }, new DirectionalAnimation.FlipType[1], DirectionalAnimation.DirectionType.Single);
                // A "fire" event is placed on frame 2 of both death clips.
                behav.spriteAnimator.AddEventTriggersToAnimation("death", new Dictionary<int, string>() { { 2, "fire" } });
                behav.spriteAnimator.AddEventTriggersToAnimation("death_float", new Dictionary<int, string>() { { 2, "fire" } });

                // Sound keys are frame indices within each clip.
                behav.spriteAnimator.AddSoundsToAnimationFrame("awaken", new() { { 2, "Play_BOSS_spacebaby_charge_01" } });
                behav.spriteAnimator.AddSoundsToAnimationFrame("release", new() {
                        { 1, "Play_BOSS_spacebaby_charge_01" },
                        { 6, "Play_BOSS_Rat_Intro_Chuckle_01" },
                });
                behav.spriteAnimator.AddSoundsToAnimationFrame("death", new() {
                        { 1, "Play_ENM_creecher_burst_01" },
                        { 3, "Play_ENM_blobulord_bubble_01" },
                });
                behav.spriteAnimator.AddSoundsToAnimationFrame("death_float", new() {
                        { 1, "Play_ENM_creecher_burst_01" },
                        { 3, "Play_ENM_blobulord_bubble_01" },
                    });

                // This value replaces the FullVfx set earlier and is the one the prefab keeps.
                behav.aiActor.reinforceType = AIActor.ReinforceType.SkipVfx;
                behav.aiActor.AwakenAnimType = AIActor.AwakenAnimationType.Awaken;


                {
                    // Copies the timing settings from another enemy's speculator but leaves every
                    // behaviour list empty or replaced, so the AI does no pathing or attacking of
                    // its own.
                    var behaviorSpeculator = prefab.GetComponent<BehaviorSpeculator>();
                    ObjectVisibilityManager objectVisibilityManager = prefab.GetComponent<ObjectVisibilityManager>();
                    var bid = EnemyDatabase.GetOrLoadByGuid("43426a2e39584871b287ac31df04b544").behaviorSpeculator; // Bashellisk
                    behaviorSpeculator.OtherBehaviors = bid.OtherBehaviors;
                    // Finds the player within 35 units with line of sight and keeps the target
                    // once seen; Update steers toward whatever this targets.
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
                    // No movement behaviours, because Update writes BehaviorVelocity directly once
                    // Start has set BehaviorOverridesVelocity.
                    behaviorSpeculator.MovementBehaviors = new List<MovementBehaviorBase> {};
                    var shootL = Toolbox.GenerateTransformPoint(behav.gameObject, new Vector2(0.25f, 0.5f), "L");

                    behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors = new();

                    // Replaces the list copied from the other enemy, so none of its borrowed
                    // behaviours remain.
                    behaviorSpeculator.OtherBehaviors = new List<BehaviorBase>();
                    behaviorSpeculator.OverrideBehaviors = new List<OverrideBehaviorBase>();

                    Toolbox.SetAnimationUnGrounded(behav.spriteAnimator, "idle_float_left");
                    Toolbox.SetAnimationUnGrounded(behav.spriteAnimator, "idle_float_right");

                    // Only timing and facing settings are copied from the loaded enemy.
                    behaviorSpeculator.InstantFirstTick = bid.InstantFirstTick;
                    behaviorSpeculator.TickInterval = bid.TickInterval;
                    behaviorSpeculator.PostAwakenDelay = bid.PostAwakenDelay;
                    behaviorSpeculator.RemoveDelayOnReinforce = bid.RemoveDelayOnReinforce;
                    behaviorSpeculator.OverrideStartingFacingDirection = bid.OverrideStartingFacingDirection;
                    behaviorSpeculator.StartingFacingDirection = bid.StartingFacingDirection;
                    behaviorSpeculator.SkipTimingDifferentiator = bid.SkipTimingDifferentiator;
                }

                // Finall, register the prefab as a gungeon enemy
                Game.Enemies.Add("exb:flesh_monster", behav.aiActor);

                // Registers the display string under this key so that OverrideDisplayName can
                // resolve it.
                ETGMod.Databases.Strings.Enemies.Set("#GRUNT_NAME_FLESHMONSYER", "Flesh Head");
                behav.aiActor.OverrideDisplayName = "#GRUNT_NAME_FLESHMONSYER";
                // Removes any existing EncounterTrackable before adding a new one, so only one
                // remains, with empty journal data.
                if (behav.GetComponent<EncounterTrackable>() != null)
                {
                    UnityEngine.Object.Destroy(behav.GetComponent<EncounterTrackable>());
                }
                behav.encounterTrackable = behav.gameObject.AddComponent<EncounterTrackable>();
                behav.encounterTrackable.journalData = new();
                EnemyBuilder.AddEnemyToDatabase(behav.gameObject, "exb:flesh_monster");

                // With a chance of 1 the death bullet script always fires. SplurgeHard is the
                // default, and FleshTime swaps in the milder Splurge once the enemy has fallen
                // loose.
                behav.healthHaver.spawnBulletScript = true;
                behav.healthHaver.chanceToSpawnBulletScript = 1;
                behav.healthHaver.bulletScriptType = HealthHaver.BulletScriptType.CustomSelector;
                behav.healthHaver.bulletScript = new CustomBulletScriptSelector(typeof(FleshMonsterBehaviour.SplurgeHard));
                // Bullets copied by name from other enemies' banks; "spore2" and "gross" are the
                // names the Splurge scripts and WaveBullet fire.
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore1"));
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore2"));
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("4d164ba3f62648809a4a82c90fc22cae").bulletBank.GetBullet("missile"));
                behav.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid(Alexandria.EnemyGUIDs.Shotgrub_GUID).bulletBank.GetBullet("gross"));

                // One list is passed to every AddOffsetToFrames call below.
                var offset = new List<int>();
                // Each key is a frame index, and every frame 0 to 12 of both float clips gets the
                // same shift of (-0.625, 1.9375).
                Toolbox.AddOffsetToFrames(behav.spriteAnimator, "idle_float_left", new() {
                { 0, new Vector3(-0.625f, 1.9375f) },
                { 1, new Vector3(-0.625f, 1.9375f) },
                { 2, new Vector3(-0.625f, 1.9375f) },
                { 3, new Vector3(-0.625f, 1.9375f) },
                { 4, new Vector3(-0.625f, 1.9375f) },
                { 5, new Vector3(-0.625f, 1.9375f) },
                { 6, new Vector3(-0.625f, 1.9375f) },
                { 7, new Vector3(-0.625f, 1.9375f) },
                { 8, new Vector3(-0.625f, 1.9375f) },
                { 9, new Vector3(-0.625f, 1.9375f) },
                { 10, new Vector3(-0.625f, 1.9375f) },
                { 11, new Vector3(-0.625f, 1.9375f) },
                { 12, new Vector3(-0.625f, 1.9375f) },
            }, offset);
                Toolbox.AddOffsetToFrames(behav.spriteAnimator, "idle_float_right", new() {
                { 0, new Vector3(-0.625f, 1.9375f) },
                { 1, new Vector3(-0.625f, 1.9375f) },
                { 2, new Vector3(-0.625f, 1.9375f) },
                { 3, new Vector3(-0.625f, 1.9375f) },
                { 4, new Vector3(-0.625f, 1.9375f) },
                { 5, new Vector3(-0.625f, 1.9375f) },
                { 6, new Vector3(-0.625f, 1.9375f) },
                { 7, new Vector3(-0.625f, 1.9375f) },
                { 8, new Vector3(-0.625f, 1.9375f) },
                { 9, new Vector3(-0.625f, 1.9375f) },
                { 10, new Vector3(-0.625f, 1.9375f) },
                { 11, new Vector3(-0.625f, 1.9375f) },
                { 12, new Vector3(-0.625f, 1.9375f) },
            }, offset);
                Toolbox.AddOffsetToFrames(behav.spriteAnimator, "death", new() {
                { 0, new Vector3(-1.25f, 0) },
                { 1, new Vector3(-1.25f, 0) },
                { 2, new Vector3(-1.25f, 0) },
                { 3, new Vector3(-1.25f, 0) },
                { 4, new Vector3(-1.25f, 0) },
                { 5, new Vector3(-1.25f, 0) },
                { 6, new Vector3(-1.25f, 0) },
                { 7, new Vector3(-1.25f, 0) },
            }, offset);
                Toolbox.AddOffsetToFrames(behav.spriteAnimator, "death_float", new() {
                { 0, new Vector3(-2f, 1.75f) },
                { 1, new Vector3(-2f, 1.75f) },
                { 2, new Vector3(-2f, 1.75f) },
                { 3, new Vector3(-2f, 1.75f) },
                { 4, new Vector3(-2f, 1.75f) },
                { 5, new Vector3(-2f, 1.75f) },
                { 6, new Vector3(-2f, 1.75f) },
                { 7, new Vector3(-2f, 1.75f) },
            }, offset);
                Toolbox.AddOffsetToFrames(behav.spriteAnimator, "death", new() {
                { 0, new Vector3(-1.6875f, 0) },
                { 1, new Vector3(-1.6875f, 0) },
                { 2, new Vector3(-1.6875f, 0) },
                { 3, new Vector3(-1.6875f, 0) },
                { 4, new Vector3(-1.6875f, 0) },
                { 5, new Vector3(-1.6875f, 0) },
                { 6, new Vector3(-1.6875f, 0) },
                { 7, new Vector3(-1.6875f, 0) },
            }, offset);
            }
        }

        /// <summary>
        /// Runtime component attached to the prefab; it handles engagement, the one-time fall,
        /// steering and the death bullet patterns.
        /// </summary>
        public class FleshMonsterBehaviour : BraveBehaviour
        {
            /// <summary>
            /// Placement slot this enemy occupies; it is marked free after the release and again
            /// before death, so the slot can be reused.
            /// </summary>
            public Code.Objects.RoomObjects_ParasiticAbomination.PotentialFleshMonsterPosition potentialFleshMonsterPosition;

            /// <summary>
            /// Current heading in degrees, carried between frames so that the turn toward the
            /// target is gradual.
            /// </summary>
            public float Angle = 0;

            private RoomHandler m_StartRoom;

            /// <summary>
            /// Set once the fall has begun, so that a repeated "FleshFall" message cannot run
            /// FleshTime again.
            /// </summary>
            public bool isBurnt = false;

            /// <summary>
            /// Recomputes the room every frame, engages only after the player arrives, and steers
            /// while there is a living target.
            /// </summary>
            public void Update()
            {
                m_StartRoom = aiActor.GetAbsoluteParentRoom();
                if (!aiActor.HasBeenEngaged)
                {
                    CheckPlayerRoom();
                }
                if (aiActor.TargetRigidbody != null && !healthHaver.IsDead)
                {
                    // Turns the heading at most 122 degrees per frame toward the target's bottom
                    // centre, a fixed step that does not depend on frame time.
                    this.Angle = Mathf.MoveTowardsAngle(this.Angle, (aiActor.TargetRigidbody.sprite.WorldBottomCenter - this.sprite.WorldCenter).ToAngle(), 122f);
                    // Speed is MovementSpeed times the distance clamped to 0.66..2.5. With speed
                    // 2.1, a distance of 1 gives 2.1, a distance of 5 gives 5.25 and 0.3 gives
                    // about 1.39; before release the speed is 0, so the velocity is zero.
                    Vector2 target = Toolbox.GetUnitOnCircle(this.Angle, 1f) * this.aiActor.MovementSpeed * Mathf.Max(0.66f, Mathf.Min(Vector2.Distance(aiActor.TargetRigidbody.transform.PositionVector2(), this.sprite.WorldCenter), 2.5f));
                    aiActor.BehaviorVelocity = target;
                    this.specRigidbody.Reinitialize();
                }
            }

            private void CheckPlayerRoom() //this function runs on an update once the boss has spawned but until player entered the boss room
            {
                // Engages only when the primary player is in the same room; otherwise it keeps the
                // enemy unengaged.
                if (GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null && GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() == m_StartRoom)
                {
                    // The coroutine runs on GameManager rather than on this component.
                    GameManager.Instance.StartCoroutine(LateEngage()); //given the coroutine 0.5s to ensure all the necessary checks are complete (mostly for pathing related stuff, pretty much needed for bosses near the start of a level)
                }
                else
                {
                    aiActor.HasBeenEngaged = false;
                }
            }

            private IEnumerator LateEngage()
            {
                yield return new WaitForSeconds(0.5f); //0.5s is kinda arbitrary but seemed to work fine
                // Checks the room again after the delay, so a player who left within 0.5 s does
                // not trigger the fight.
                if (GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null && GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() == m_StartRoom)
                {
                    aiActor.HasBeenEngaged = true; // The magic behind the boss entering the fight
                }
            }


            /// <summary>
            /// BehaviorOverridesVelocity lets the velocity written in Update take the place of
            /// normal pathing.
            /// </summary>
            private void Start()
            {
                aiActor.BehaviorOverridesVelocity = true;
                // OnFlesh runs whenever a "FleshFall" message is broadcast to this object.
                GlobalMessageRadio.RegisterObjectToRadio(gameObject, new List<string> { "FleshFall" }, OnFlesh);
                m_StartRoom = aiActor.GetAbsoluteParentRoom();
                // Frees the placement slot on death, even if the enemy dies before it is released.
                aiActor.healthHaver.OnPreDeath += (obj) =>
                {
                    if (potentialFleshMonsterPosition) potentialFleshMonsterPosition.Occupied = false;
                };
            }

            /// <summary>
            /// Runs the fall after t seconds of game time. It stops without falling if the enemy
            /// dies first, and sets isBurnt so a later radio message is ignored.
            /// </summary>
            public IEnumerator DoWait(float t)
            {
                float elapsed = 0f;
                while (elapsed < t)
                {
                    elapsed += BraveTime.DeltaTime;
                    if (aiActor.healthHaver.IsDead) yield break;
                    yield return null;
                }
                isBurnt = true;
                FleshTime();
                yield return null;
            }


            /// <summary>
            /// Runs the fall only for the "FleshFall" message and only the first time; other
            /// messages are ignored.
            /// </summary>
            public void OnFlesh(GameObject self, string Message)
            {
                switch (Message)
                {
                    case "FleshFall":
                        {
                            if (isBurnt) return;
                            isBurnt = true;
                            FleshTime();
                        }
                        break;
                }
            }

            /// <summary>
            /// Turns the attached enemy loose: brief invulnerability, float animations, the release
            /// coroutine, knockback, goop trail and the milder death pattern.
            /// </summary>
            public void FleshTime()
            {
                // Invulnerable for 1.5 s, which covers the 1 s release in DoWait().
                healthHaver.HandleInvulnerablePeriod(1.5f);
                aiActor.aiAnimator.OverrideIdleAnimation = "idle_float";
                aiActor.aiAnimator.OverrideMoveAnimation = "idle_float";
                // Starts the no-argument DoWait overload, which handles the release animation and
                // then restores the AI.
                StartCoroutine(DoWait());
                healthHaver.overrideDeathAnimation = "death_float";
                aiActor.ClearPath();
                // Undoes the immobile, heavy, no-knockback setup from BuildPrefab, so hits can now
                // push the enemy around.
                aiActor.knockbackDoer.knockbackMultiplier = 1.2f;
                aiActor.knockbackDoer.SetImmobile(false, "Tetehr");
                aiActor.knockbackDoer.weight = 50f;
                // Adds a goop trail of radius 0.2 to 1 that follows the sprite outline centre as
                // it moves.
                GoopDoer goop = aiActor.gameObject.AddComponent<GoopDoer>();
                goop.defaultGoopRadius = 0.7f;
                goop.goopSizeVaries = true;
                goop.goopTime = 0.2f;
                goop.goopDefinition = GoopUtility.BlobulonGoopDef;
                goop.radiusMax = 1f;
                goop.radiusMin = 0.2f;
                goop.positionSource = GoopDoer.PositionSource.OutlineCenter;
                // From now on, death fires the non-hard Splurge in place of SplurgeHard.
                healthHaver.bulletScript = new CustomBulletScriptSelector(typeof(Splurge));
            }

            /// <summary>
            /// Stops the AI during the "release" clip, waits one second of game time, then frees
            /// the slot, turns the speculator back on and sets speed 2.1 so Update's steering takes
            /// effect.
            /// </summary>
            public IEnumerator DoWait()
            {
                float toWait = 0f;
                // Disabling the speculator halts targeting and attacks for the duration of the
                // release.
                this.behaviorSpeculator.InterruptAndDisable();
                aiAnimator.Play("release", AIAnimator.AnimatorState.StateEndType.None, -1f, -1f, true, "");
                while (toWait < 1f)
                {
                    toWait += BraveTime.DeltaTime;
                    yield return null;
                }
                if (potentialFleshMonsterPosition) potentialFleshMonsterPosition.Occupied = false;
                this.behaviorSpeculator.enabled = true;
                this.aiActor.MovementSpeed = 2.1f;
            }

            public class Splurge : Script
            {
                /// <summary>
                /// Selects the pattern in Top; SplurgeHard overrides this to true.
                /// </summary>
                public virtual bool IsHard => false;

                public override IEnumerator Top()
                {
                    // One random base angle rotates the whole ring, so each death burst is aimed
                    // differently.
                    float r = BraveUtility.RandomAngle();
                    if (IsHard)
                    {
                        // Ten wave bullets in two interleaved rings. With r = 10, the 4.5-speed
                        // shots go at 10, 82, 154, 226 and 298 degrees, and the 7-speed shots fill
                        // the gaps at 46, 118, 190, 262 and 334.
                        for (int i = 0; i < 5; i++)
                        {
                            this.Fire(new Direction(72 * i + r, DirectionType.Absolute), new Speed(4.5f, SpeedType.Absolute), new WaveBullet(90, 5f));
                            this.Fire(new Direction(72 * i + r + 36, DirectionType.Absolute), new Speed(7f, SpeedType.Absolute), new WaveBullet(90, 5f));
                        }
                        // Adds 11 "spore2" shots in random directions at random speeds from 6 to
                        // 11.
                        for (int i = 0; i < 11; i++)
                        {
                            this.Fire(new Direction(BraveUtility.RandomAngle(), DirectionType.Absolute), new Speed(UnityEngine.Random.Range(6, 12), SpeedType.Absolute), new SpeedChangingBullet("spore2", 10f, 120, -1));
                        }
                    }
                    else
                    {
                        // Four wave bullets 90 degrees apart, offset by r and given as relative
                        // rather than absolute directions.
                        for (int i = 0; i < 4; i++)
                        {
                            this.Fire(new Direction(90 * i + r, DirectionType.Relative), new Speed(4f, SpeedType.Absolute), new WaveBullet(120, 2.5f));
                        }
                        // Four "spore2" shots in random directions at random speeds from 4 to 9.
                        for (int i = 0; i < 4; i++)
                        {
                            this.Fire(new Direction(BraveUtility.RandomAngle(), DirectionType.Absolute), new Speed(UnityEngine.Random.Range(4, 10), SpeedType.Absolute), new SpeedChangingBullet("spore2", 4f, 300, -1));
                        }
                    }
                    yield break;
                }

                /// <summary>
                /// A "gross" bullet that eases to a new speed and bobs vertically along its path
                /// before vanishing.
                /// </summary>
                private class WaveBullet : Bullet
                {
                    /// <summary>
                    /// Number of frames over which ChangeSpeed moves toward NewSpeed.
                    /// </summary>
                    public int SpeedChangeTime = 90;

                    public float NewSpeed = 6f;

                    private const float SinPeriod = 1f;

                    private const float SinMagnitude = 1.125f;

                    /// <summary>
                    /// Uses the "gross" bank entry, which BuildPrefab adds to the bullet bank.
                    /// </summary>
                    public WaveBullet(int speedChangeTime = 90, float newSpeed = 6f) : base("gross") { this.SpeedChangeTime = speedChangeTime; this.NewSpeed = newSpeed; }

                    public override System.Collections.IEnumerator Top()
                    {
                        this.ChangeSpeed(new Speed(this.NewSpeed, SpeedType.Absolute), this.SpeedChangeTime);
                        // Manual control lets the loop set Position directly every frame.
                        this.ManualControl = true;
                        // The straight-line position is tracked apart from the drawn position, so
                        // the sine offset is recomputed each frame and never adds up.
                        Vector2 truePosition = this.Position;
                        // 600 one-frame waits at 60 per second give a 10 s lifetime before Vanish.
                        for (int i = 0; i < 600; i++)
                        {
                            this.UpdateVelocity();
                            truePosition += this.Velocity / 60f;
                            // sin(Tick / 60 · π) completes a cycle every 120 ticks, or 2 s, moving
                            // the bullet up to 1.125 units above and below its path.
                            this.Position = truePosition + new Vector2(0f, Mathf.Sin(this.Tick / 60f / SinPeriod * Mathf.PI) * SinMagnitude);
                            yield return base.Wait(1);
                        }
                        this.Vanish(false);
                        yield break;
                    }
                }
            }

            /// <summary>
            /// Death pattern set in BuildPrefab; it only differs through IsHard, which picks the
            /// denser ring and more spores.
            /// </summary>
            public class SplurgeHard : Splurge
            {
                public override bool IsHard => true;
            }
        }
    }
}
