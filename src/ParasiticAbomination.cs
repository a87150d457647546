/*
 * Builds, registers and drives a boss whose body is fixed in place and takes no damage, with three
 * child eye parts that each have their own hitbox, HealthHaver and animations. BuildPrefab runs
 * once per guid: it assembles the body and eyes, links attack-group entries to the nested bullet
 * scripts and eye parts, borrows bullet definitions from other enemies, and registers journal,
 * database and intro data. At runtime AbominationBehaviour turns two idle-animation events into an
 * attack window, gathers flesh-ball spots from the room and launches a key reward on death. Every
 * bullet script reads DeadParts: at exactly 2 it runs its hardest pattern, otherwise counts,
 * speeds and waits grow with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alexandria;
using Alexandria.Misc;
using ExpandTheGungeon.ModdedPickups.BossKeys;
using ItemAPI;
using Gungeon;
using Brave.BulletScript;
using Alexandria.EnemyAPI;
using Pathfinding;
using Alexandria.ItemAPI;
using Alexandria.PrefabAPI;
using Alexandria.BreakableAPI;
using Alexandria.BossAPI;
using Alexandria.VisualAPI;
using Dungeonator;

using ExpandBosses.Code.Enemies.Abomination;
using ExpandBosses.Code.Enemies.Behaviors;
using static ExpandBosses.Code.Objects.RoomObjects_ParasiticAbomination;
using ExpandBosses.Code;
using System.Collections;
using Alexandria.ChallengeAPI;

namespace ExpandBosses
{
	/// <summary>
	/// Holds the static builder and, as nested types, the runtime component and every bullet script
	/// that the attack group fires.
	/// </summary>
	public class ParasiticAbomination : AIActor
    {

        /// <summary>
        /// Cached prefab from the last successful build.
        /// </summary>
        public static GameObject prefab;
        /// <summary>
        /// Key checked against EnemyBuilder.Dictionary and passed to the builder; the game-side
        /// registrations further down use the different string exb:parasitic_abomination.
        /// </summary>
        public static readonly string guid = "ParasiticAbomination_exb";

        /// <summary>
        /// Must run before the enemy is spawned. It configures the body, then each eye in its own
        /// block, then AI, database, bullet bank and intro, and finally shifts animation frames in
        /// the shared library.
        /// </summary>
        public static void BuildPrefab()
        {
            // One sprite collection is shared by the body and all three eyes.
            var collection = StaticCollections.AbominationBossCollection;
       
            // Builds only when nothing is cached or the builder has no entry for guid. After one
            // successful build, later calls return without touching the prefab, so every change
            // below only takes effect on a fresh build.
            if (prefab == null || !EnemyBuilder.Dictionary.ContainsKey(guid))
            {
                // Everything after this works through the AbominationBehaviour attached to the
                // returned prefab; its aiActor, sprite and animators are the components on that
                // same object.
                prefab = EnemyBuilder.BuildPrefabBundle("ParasiticAbomination_exb", guid, collection, 49, new IntVector2(0, 0), new IntVector2(8, 9), killTilemap: false, fixesScale: true);
                AbominationBehaviour behaviour = prefab.AddComponent<AbominationBehaviour>();
                behaviour.sprite.collection = collection;
                // The animation library is assigned through both the Library property and the
                // library field, and the AIAnimator is pointed at the same sprite animator so its
                // named animations play on the body sprite.
                behaviour.aiActor.spriteAnimator.Library = StaticCollections.AbominationBossAnimation;
                behaviour.aiActor.spriteAnimator.library = StaticCollections.AbominationBossAnimation;
                behaviour.aiAnimator.spriteAnimator = behaviour.aiActor.spriteAnimator;
                behaviour.sprite.IsPerpendicular = false;
                // The second assignment is the one that holds, so the prefab's body sprite is
                // perpendicular; Start sets it back to false when the boss spawns.
                behaviour.sprite.IsPerpendicular = true;
                behaviour.sprite.HeightOffGround = -0.5f;
                // A huge weight, a zero knockback multiplier, SetImmobile and a zero MovementSpeed
                // together keep the body from being pushed or walking; it only changes place
                // through the teleport attack below.
                behaviour.aiActor.knockbackDoer.weight = 100000;
                behaviour.aiActor.knockbackDoer.knockbackMultiplier = 0f;
                behaviour.aiActor.knockbackDoer.SetImmobile(true, "Tetehr");
                behaviour.aiActor.MovementSpeed = 00f;
                // The body takes no damage; the three eyes built below each get their own
                // HealthHaver, hitbox and body-part controller, so damage has to land on those
                // parts.
                behaviour.aiActor.healthHaver.PreventAllDamage = true;
                behaviour.aiActor.CollisionDamage = 1f;
                // The room counts this actor as an enemy that must be cleared.
                behaviour.aiActor.IgnoreForRoomClear = false;
                behaviour.aiActor.aiAnimator.HitReactChance = 0f;
                behaviour.aiActor.specRigidbody.CollideWithOthers = true;
                behaviour.aiActor.specRigidbody.CollideWithTileMap = true;
                behaviour.aiActor.aiAnimator.enabled = true;
                behaviour.aiActor.PreventFallingInPitsEver = true;
                behaviour.aiActor.procedurallyOutlined = true;

                //Removes the non-visible thing
                var visibilityManager = behaviour.gameObject.GetComponent<ObjectVisibilityManager>();
                UnityEngine.Object.Destroy(visibilityManager);

                // Only freezing is resisted, and fully (resistAmount 1).
                behaviour.aiActor.EffectResistances = new ActorEffectResistance[]{
                    new ActorEffectResistance()
                    {
                        resistAmount = 1f,
                        resistType = EffectResistanceType.Freeze
						},
						};
                // Current and maximum health are both 6000; with PreventAllDamage set, hits do not
                // lower it.
                behaviour.aiActor.healthHaver.ForceSetCurrentHealth(6000);
                behaviour.aiActor.CollisionKnockbackStrength = 0;
                behaviour.aiActor.CanTargetPlayers = true;
                behaviour.aiActor.reinforceType = AIActor.ReinforceType.FullVfx;
                // Floor and pit cells count as pathable and pit falls are disabled above, so the
                // body can sit over pits.
                behaviour.aiActor.PathableTiles = CellTypes.FLOOR | CellTypes.PIT;
                behaviour.aiActor.healthHaver.SetHealthMaximum(6000, null, false);
                // Replaces the builder's colliders with two rectangles that share the pixel offset
                // (44, 80) and size 30 by 11: one on EnemyCollider for physical blocking and one
                // on EnemyHitBox for projectile hits. Changing one without the other would make
                // the blocking and hittable areas differ.
                behaviour.aiActor.specRigidbody.PixelColliders.Clear();
                behaviour.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyCollider,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 44,
                    ManualOffsetY = 80,
                    ManualWidth = 30,
                    ManualHeight = 11,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0
                });
                behaviour.aiActor.specRigidbody.PixelColliders.Add(new PixelCollider
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.EnemyHitBox,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 44,
                    ManualOffsetY = 80,
                    ManualWidth = 30,
                    ManualHeight = 11,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                    Enabled = true

                });
                behaviour.aiActor.PreventBlackPhantom = false;

                // Kept in a local so the intro doer below can play its preintro and intro
                // animations on this animator.
                var aiAnimator = behaviour.aiAnimator;
                aiAnimator.IdleAnimation = new DirectionalAnimation
                {
                    Type = DirectionalAnimation.DirectionType.Single,
                    Prefix = "idle",
                    AnimNames = new string[]
                    {
                     "idle"
                    },
                    Flipped = new DirectionalAnimation.FlipType[1]
                };
                // Move also uses the idle clip; with no movement behaviours the body never walks,
                // so this only covers a move state the animator might enter.
                aiAnimator.MoveAnimation = new DirectionalAnimation
                {
                    Type = DirectionalAnimation.DirectionType.Single,
                    Flipped = new DirectionalAnimation.FlipType[1],
                    AnimNames = new string[]{
                     "idle"
                    }
                };
                // Frame 0 of the idle loop raises CheckAnimationData and frame 1 raises RESET.
                // EventTriggered turns these into CanAttack true and then false, so the attack
                // window opens once per idle loop and lasts from frame 0 to frame 1.
                behaviour.spriteAnimator.AddEventTriggersToAnimation("idle", new Dictionary<int, string>() { { 0, "CheckAnimationData" } });
                behaviour.spriteAnimator.AddEventTriggersToAnimation("idle", new Dictionary<int, string>() { { 1, "RESET" } });
               
              
                // attackMainBody is the body's fire animation for the Warhead attack, attackdud is
                // used by every eye attack, and death is the body's death clip.
                EnemyBuildingTools.AddNewDirectionAnimation(behaviour.aiAnimator, "attackMainBody", new string[]
                {
                "attackMainBody"
                }, new DirectionalAnimation.FlipType[]
                {
                DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);
                EnemyBuildingTools.AddNewDirectionAnimation(behaviour.aiAnimator, "death", new string[]
                {
                "death"
                }, new DirectionalAnimation.FlipType[]
                {
                DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);
                EnemyBuildingTools.AddNewDirectionAnimation(behaviour.aiAnimator, "attackdud", new string[]
                {
                "attackdud"
                }, new DirectionalAnimation.FlipType[]
                {
                DirectionalAnimation.FlipType.None
                }, DirectionalAnimation.DirectionType.Single);
                // Frame-indexed sounds on the body's emerge and submerge clips, the ones the
                // Slopped teleport plays.
                behaviour.spriteAnimator.AddSoundsToAnimationFrame("emerge_body", new Dictionary<int, string>() { { 2, "Play_ENM_beholster_melt_01" } });
                behaviour.spriteAnimator.AddSoundsToAnimationFrame("submerge_body", new Dictionary<int, string>() { { 0, "Play_ENM_blobulord_death_01" } });
                // Shoot points are child transforms placed from the sprite's world corners at
                // build time: the Dive point at the sprite centre for the teleport scripts, and
                // the Dive2 point 3.625 right and 7 up from the bottom-left corner for Warhead.
                var divePoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldCenter, "Dive");
                var warheadPoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldBottomLeft + new Vector2(3.625f, 7f), "Dive2");

                // Eye shoot and particle points are offsets from the body sprite's bottom-left.
                // The centre eye's shoot point (2.8125 up) sits lower than its particle point (3.5
                // up), while the side eyes use the height 3.625 for both.
                GameObject centerEyePoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldBottomLeft + new Vector2(3.625f, 2.8125f), "CenterEyePoint");
                GameObject leftEyePoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldBottomLeft + new Vector2(1.9375f, 3.625f), "LeftEyePoint");
                GameObject rightEyePoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldBottomLeft + new Vector2(6.1875f, 3.625f), "RightEyePoint");
                GameObject centerEyeParticlePoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldBottomLeft + new Vector2(3.625f, 3.5f), "Particle_CenterEyePoint");
                GameObject leftEyeParticlePoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldBottomLeft + new Vector2(2.4375f, 3.625f), "Particle_LeftEyePoint");
                GameObject rightEyeParticlePoint = Toolbox.GenerateTransformPoint(behaviour.gameObject, behaviour.sprite.WorldBottomLeft + new Vector2(5.75f, 3.625f), "Particle_RightEyePoint");

                // Declared outside the three setup blocks so the attack-group entries further down
                // can reference each eye part.
                AbominationPart centerEyePart, leftEyePart, rightEyePart;

                //Center Eye
                {
                    // Centre eye: a child object on the FG_Critical layer at sorting order 2,
                    // slightly above the ground plane, so it draws over the body.
                    GameObject centerEyeObject = PrefabBuilder.BuildObject("CenterEye");
                    centerEyeObject.transform.parent = behaviour.gameObject.transform;
                    tk2dSprite centeyeSprite = centerEyeObject.GetOrAddComponent<tk2dSprite>();
                    centerEyeObject.layer = LayerMask.NameToLayer("FG_Critical");
                    centeyeSprite.SortingOrder = 2;
                    centeyeSprite.HeightOffGround = 0.05f;
                    centeyeSprite.ShouldDoTilt = true;
                    centeyeSprite.IsPerpendicular = false;
                    centeyeSprite.collection = StaticCollections.AbominationBossCollection;
                    // Because tk2dSprite derives from tk2dBaseSprite, this returns the sprite
                    // added just above instead of adding a second one; the later baseSprite
                    // lookups likewise reapply the same settings to that single component.
                    centerEyeObject.GetOrAddComponent<tk2dBaseSprite>();
                    tk2dSpriteAnimator centeyeAnimator = centerEyeObject.GetOrAddComponent<tk2dSpriteAnimator>();
                    centeyeAnimator.sprite = centeyeSprite;
                    centeyeAnimator.alwaysUpdateOffscreen = true;
                    centeyeAnimator.AnimateDuringBossIntros = true;
                    AIAnimator centeyeaiAnimator = centerEyeObject.AddComponent<AIAnimator>();

                    centeyeSprite.sprite.usesOverrideMaterial = true;
                    // Each eye gets its own material cloned from an existing enemy's sprite
                    // material, so it shares that shader, then takes this sprite's texture, turns
                    // the brightness clamp on and zeroes every emissive setting.
                    // usesOverrideMaterial, set just above, keeps tk2d from swapping it back for
                    // the collection's material.
                    Material material1 = new Material(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Gun_Nut_GUID).sprite.renderer.material);
                    material1.mainTexture = centeyeSprite.renderer.material.mainTexture;
                    material1.EnableKeyword("BRIGHTNESS_CLAMP_ON");
                    material1.DisableKeyword("BRIGHTNESS_CLAMP_OFF");
                    material1.SetColor("_EmissiveColor", new Color32(0, 0, 0, 0));
                    material1.SetFloat("_EmissiveColorPower", 0f);
                    material1.SetFloat("_EmissivePower", 0f);
                    material1.SetFloat("_EmissiveThresholdSensitivity", 0f);
                    centeyeSprite.sprite.renderer.material = material1;

                    tk2dBaseSprite baseSpritecenter = centerEyeObject.GetOrAddComponent<tk2dBaseSprite>();
                    baseSpritecenter.SortingOrder = 2;
                    baseSpritecenter.HeightOffGround = 0.05f;
                    baseSpritecenter.ShouldDoTilt = true;
                    baseSpritecenter.IsPerpendicular = false;
                    baseSpritecenter.sprite.usesOverrideMaterial = true;
                    baseSpritecenter.renderer.material = material1;
                    baseSpritecenter.collection = StaticCollections.AbominationBossCollection;


                    // Two-way horizontal idle with the same clip on both sides, so the eye looks
                    // the same whichever way the actor faces.
                    centeyeaiAnimator.IdleAnimation = new DirectionalAnimation
                    {
                        Type = DirectionalAnimation.DirectionType.TwoWayHorizontal,
                        Flipped = new DirectionalAnimation.FlipType[]{
                            DirectionalAnimation.FlipType.None,
                            DirectionalAnimation.FlipType.None
                        },
                        AnimNames = new string[]
                        {
                                    "centereyealive_idle",
                                    "centereyealive_idle"
                        }
                    };


                    EnemyBuildingTools.AddNewDirectionAnimation(centeyeaiAnimator, "centereyedead_idle", new string[]
                    {
                            "centereyedead_idle"
                    }, new DirectionalAnimation.FlipType[]
                    {
                            DirectionalAnimation.FlipType.None
                    }, DirectionalAnimation.DirectionType.Single);



                    EnemyBuildingTools.AddNewDirectionAnimation(centeyeaiAnimator, "centerEye_attack", new string[]
                        {
                                "centerEye_attack"
                        }, new DirectionalAnimation.FlipType[]
                        {
                                DirectionalAnimation.FlipType.None
                        }, DirectionalAnimation.DirectionType.Single);

                    centerEyeObject.AddComponent<MeshFilter>();
                    centerEyeObject.AddComponent<MeshRenderer>();


                    centeyeAnimator.Library = StaticCollections.AbominationBossAnimation;
                    // The library must be assigned before this lookup, since GetClipIdByName
                    // searches the animator's current library; playAutomatically then starts the
                    // alive idle clip.
                    centeyeAnimator.DefaultClipId = centeyeAnimator.GetClipIdByName("centereyealive_idle");
                    centeyeAnimator.playAutomatically = true;
                    // Holds references to this child's rigidbody and HealthHaver, linked below,
                    // under the name Eye_Center.
                    AdvancedBodyPartController centeyeBod = centerEyeObject.AddComponent<AdvancedBodyPartController>();
                    centeyeBod.Name = "Eye_Center";
                    centeyeBod.Render = true;
                    centeyeBod.renderer.enabled = true;
                    // The eye has its own rigidbody with a single EnemyHitBox rectangle and no
                    // EnemyCollider, so it takes shots without blocking movement, and it ignores
                    // the tilemap. Its 20-pixel-wide box starting at x 49 runs to x 69, meeting
                    // the left eye's box (x 30 to 49) and stopping one pixel short of the right
                    // eye's (x 70 to 89).
                    SpeculativeRigidbody bodyCollider = centerEyeObject.AddComponent<SpeculativeRigidbody>();
                    bodyCollider.CollideWithOthers = true;
                    bodyCollider.CollideWithTileMap = false;

                    bodyCollider.PixelColliders = new List<PixelCollider>
                    {
                            new PixelCollider
                            {
                                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                                    CollisionLayer = CollisionLayer.EnemyHitBox,
                                    IsTrigger = false,
                                    BagleUseFirstFrameOnly = false,
                                    SpecifyBagelFrame = string.Empty,
                                    BagelColliderNumber = 0,
                                    ManualOffsetX = 49,
                                    ManualOffsetY = 38,
                                    ManualWidth = 20,
                                    ManualHeight = 41,
                                    ManualDiameter = 0,
                                    ManualLeftX = 0,
                                    ManualLeftY = 0,
                                    ManualRightX = 0,
                                    ManualRightY = 0
                            }
                    };

                    // Each eye has 360 health, set as both maximum and current. minimumHealth 1
                    // keeps this HealthHaver's health at or above one point.
                    HealthHaver healthHaver = centerEyeObject.AddComponent<HealthHaver>();
                    healthHaver.SetHealthMaximum(360f, null, false);
                    healthHaver.ForceSetCurrentHealth(360f);
                    healthHaver.flashesOnDamage = false;
                    healthHaver.minimumHealth = 1;
                    centerEyeObject.GetOrAddComponent<GameActor>();

                    healthHaver.spriteAnimator = centeyeAnimator;
                    healthHaver.materialsToFlash = new List<Material>() { material1 };
                    healthHaver.sourceColors = new List<Color> { Color.white };
                    healthHaver.bodySprites = new List<tk2dBaseSprite>()
                    {
                            centeyeSprite
                    };

                    // Linking the controller to this eye's own collider and health keeps damage on
                    // this eye separate from the body and the other eyes.
                    centeyeBod.ownBody = bodyCollider;
                    centeyeBod.ownHealthHaver = healthHaver;


                    // AbominationPart carries the per-eye data: its animators and sprite, its
                    // body-part controller, the owning AbominationBehaviour, and the clip names
                    // for alive and dead idle, submerging, emerging and attacking.
                    centerEyePart = centerEyeObject.AddComponent<ExpandBosses.Code.Enemies.Abomination.AbominationPart>();

                    centerEyePart.aIAnimator = centeyeaiAnimator;
                    centerEyePart.animator = centeyeAnimator;
                    centerEyePart.sprite = centeyeSprite;
                    centerEyePart.bodyPart = centeyeBod;
                    centerEyePart.abomination = behaviour;
                    centerEyePart.OverrideDeadAnimation = "centereyedead_idle";
                    centerEyePart.DefaultIdleAnimation = "centereyealive_idle";
                    centerEyePart.DeadSubmergeAnimation = "submerge_centerEyedead";
                    centerEyePart.DefaultSubmergeAnimation = "submerge_centerEyealive";
                    centerEyePart.DeadEmergeAnimation = "emerge_centerEyedead";
                    centerEyePart.DefaultEmergeAnimation = "emerge_centerEyealive";
                    centerEyePart.AttackAnimation = "centerEye_attack";
                    centerEyePart.ParticlePoint = centerEyeParticlePoint;
                    

                    // These are the same strings as the NickName values in the attack group below,
                    // the two shared body attacks plus this eye's own pair; renaming one side
                    // without the other breaks that correspondence.
                    centerEyePart.attackNickNames = new List<string>() { "Slopped", "Warhead", "CenterEye1", "CenterEye2" };
                    // Position type DOWN for the centre eye; the other two use LEFT and RIGHT.
                    centerEyePart.type = PotentialAbominationPosition.Type.DOWN;
                    // BodyParts ends up ordered centre, left, right; OnPreDeath walks this list to
                    // hide each part.
                    behaviour.BodyParts.Add(centerEyePart);


                }

                //LEFT

                {
                    // Left eye: built the same way as the centre eye, with its own material, a 19
                    // by 32 hitbox at (30, 49), and outlineMaterialsToFlash also set.
                    GameObject leftEyeObject = PrefabBuilder.BuildObject("LeftEye");
                    leftEyeObject.transform.parent = behaviour.gameObject.transform;
                    tk2dSprite lefteyeSprite = leftEyeObject.GetOrAddComponent<tk2dSprite>();
                    tk2dSpriteAnimator lefteyeAnimator = leftEyeObject.GetOrAddComponent<tk2dSpriteAnimator>();
                    lefteyeAnimator.sprite = lefteyeSprite;
                    leftEyeObject.layer = LayerMask.NameToLayer("FG_Critical");
                    lefteyeSprite.SortingOrder = 2;
                    lefteyeSprite.HeightOffGround = 0.05f;
                    lefteyeSprite.ShouldDoTilt = true;
                    lefteyeSprite.IsPerpendicular = false;
                    AIAnimator lefteyeAIAnimator = leftEyeObject.AddComponent<AIAnimator>();
                    lefteyeSprite.collection = StaticCollections.AbominationBossCollection;
                    lefteyeAnimator.sprite.usesOverrideMaterial = true;
                    // The eye briefly uses the body's material; the texture copied into the new
                    // material a few lines down is read from it, and then the clone replaces it.
                    lefteyeSprite.sprite.renderer.material = behaviour.aiActor.sprite.renderer.material;
                    lefteyeAnimator.alwaysUpdateOffscreen = true;
                    lefteyeAnimator.AnimateDuringBossIntros = true;

                    lefteyeAnimator.sprite.usesOverrideMaterial = true;
                    Material material2 = new Material(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Gun_Nut_GUID).sprite.renderer.material);
                    material2.mainTexture = lefteyeSprite.renderer.material.mainTexture;
                    material2.EnableKeyword("BRIGHTNESS_CLAMP_ON");
                    material2.DisableKeyword("BRIGHTNESS_CLAMP_OFF");
                    material2.SetColor("_EmissiveColor", new Color32(0, 0, 0, 0));
                    material2.SetFloat("_EmissiveColorPower", 0f);
                    material2.SetFloat("_EmissivePower", 0f);
                    material2.SetFloat("_EmissiveThresholdSensitivity", 0f);
                    lefteyeSprite.sprite.renderer.material = material2;

                    tk2dBaseSprite baseSpriteleft = leftEyeObject.GetOrAddComponent<tk2dBaseSprite>();
                    baseSpriteleft.SortingOrder = 2;
                    baseSpriteleft.HeightOffGround = 0.05f;
                    baseSpriteleft.ShouldDoTilt = true;
                    baseSpriteleft.IsPerpendicular = false;
                    baseSpriteleft.sprite.usesOverrideMaterial = true;
                    baseSpriteleft.renderer.material = material2;
                    baseSpriteleft.collection = StaticCollections.AbominationBossCollection;

                    lefteyeAIAnimator.IdleAnimation = new DirectionalAnimation
                    {
                        Type = DirectionalAnimation.DirectionType.TwoWayHorizontal,
                        Flipped = new DirectionalAnimation.FlipType[]{
                            DirectionalAnimation.FlipType.None,
                            DirectionalAnimation.FlipType.None
                        },
                        AnimNames = new string[]
                        {
                                "centerleftalive_idle", "centerleftalive_idle"
                        }
                    };


                    EnemyBuildingTools.AddNewDirectionAnimation(lefteyeAIAnimator, "lefteyedead_idle", new string[]
                        {
                            "lefteyedead_idle"
                        }, new DirectionalAnimation.FlipType[]
                        {
                            DirectionalAnimation.FlipType.None
                        }, DirectionalAnimation.DirectionType.Single);

                    EnemyBuildingTools.AddNewDirectionAnimation(lefteyeAIAnimator, "leftEye_attack", new string[]
                        {
                            "leftEye_attack"
                        }, new DirectionalAnimation.FlipType[]
                        {
                            DirectionalAnimation.FlipType.None
                        }, DirectionalAnimation.DirectionType.Single);

                    leftEyeObject.AddComponent<MeshFilter>();
                    leftEyeObject.AddComponent<MeshRenderer>();


                    lefteyeAnimator.Library = StaticCollections.AbominationBossAnimation;
                    // The alive clip is named centerleftalive_idle and the dead clip
                    // lefteyedead_idle; both names must exist in the shared animation library.
                    lefteyeAnimator.DefaultClipId = lefteyeAnimator.GetClipIdByName("centerleftalive_idle");
                    lefteyeAnimator.playAutomatically = true;
                    AdvancedBodyPartController lefteyeBod = leftEyeObject.AddComponent<AdvancedBodyPartController>();
                    lefteyeBod.Name = "Eye_Left";
                    lefteyeBod.Render = true;
                    lefteyeBod.renderer.enabled = true;
                    SpeculativeRigidbody bodyCollider2 = leftEyeObject.AddComponent<SpeculativeRigidbody>();
                    bodyCollider2.CollideWithOthers = true;
                    bodyCollider2.CollideWithTileMap = false;

                    bodyCollider2.PixelColliders = new List<PixelCollider>
                    {
                            new PixelCollider
                            {
                                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                                    CollisionLayer = CollisionLayer.EnemyHitBox,
                                    IsTrigger = false,
                                    BagleUseFirstFrameOnly = false,
                                    SpecifyBagelFrame = string.Empty,
                                    BagelColliderNumber = 0,

                                    ManualOffsetX = 30,
                                    ManualOffsetY = 49,
                                    ManualWidth = 19,
                                    ManualHeight = 32,

                                    ManualDiameter = 0,
                                    ManualLeftX = 0,
                                    ManualLeftY = 0,
                                    ManualRightX = 0,
                                    ManualRightY = 0
                            }
                    };

                    HealthHaver healthHaver2 = leftEyeObject.AddComponent<HealthHaver>();
                    healthHaver2.SetHealthMaximum(360f, null, false);
                    healthHaver2.ForceSetCurrentHealth(360f);
                    healthHaver2.flashesOnDamage = false;
                    leftEyeObject.GetOrAddComponent<GameActor>();
                    healthHaver2.minimumHealth = 1;
                    healthHaver2.spriteAnimator = lefteyeAnimator;
                    healthHaver2.materialsToFlash = new List<Material>() { material2 };
                    healthHaver2.sourceColors = new List<Color> { Color.white };
                    healthHaver2.outlineMaterialsToFlash = new List<Material>() { material2 };
                    healthHaver2.bodySprites = new List<tk2dBaseSprite>()
                    {
                            lefteyeSprite
                    };

                    lefteyeBod.ownBody = bodyCollider2;
                    lefteyeBod.ownHealthHaver = healthHaver2;


                    leftEyePart = leftEyeObject.AddComponent<ExpandBosses.Code.Enemies.Abomination.AbominationPart>();

                    leftEyePart.aIAnimator = lefteyeAIAnimator;
                    leftEyePart.animator = lefteyeAnimator;
                    leftEyePart.sprite = lefteyeSprite;
                    leftEyePart.bodyPart = lefteyeBod;
                    leftEyePart.abomination = behaviour;
                    leftEyePart.OverrideDeadAnimation = "lefteyedead_idle";
                    leftEyePart.DefaultIdleAnimation = "centerleftalive_idle";
                    leftEyePart.DeadSubmergeAnimation = "submerge_leftEyedead";
                    leftEyePart.DefaultSubmergeAnimation = "submerge_leftEyealive";
                    leftEyePart.DeadEmergeAnimation = "emerge_leftEyedead";
                    leftEyePart.DefaultEmergeAnimation = "emerge_leftEyealive";
                    leftEyePart.AttackAnimation = "leftEye_attack";
                    leftEyePart.ParticlePoint = leftEyeParticlePoint;
                    leftEyePart.type = PotentialAbominationPosition.Type.LEFT;

                    leftEyePart.attackNickNames = new List<string>() { "Slopped", "Warhead", "LeftEye1", "LeftEye2" };
                    
                    behaviour.BodyParts.Add(leftEyePart);
                }




                {
                    // Right eye: mirrors the left eye, with its hitbox at (70, 49).
                    GameObject rightEyeObject = PrefabBuilder.BuildObject("RightEye");
                    rightEyeObject.transform.parent = behaviour.gameObject.transform;
                    tk2dSprite righteyeSprite = rightEyeObject.GetOrAddComponent<tk2dSprite>();
                    tk2dSpriteAnimator righteyeAnimator = rightEyeObject.GetOrAddComponent<tk2dSpriteAnimator>();
                    righteyeAnimator.sprite = righteyeSprite;
                    righteyeAnimator.alwaysUpdateOffscreen = true;
                    righteyeAnimator.AnimateDuringBossIntros = true;
                    AIAnimator righteyeAIAnimator = rightEyeObject.AddComponent<AIAnimator>();
                    righteyeSprite.collection = StaticCollections.AbominationBossCollection;
                    righteyeAnimator.sprite.usesOverrideMaterial = true;
                    righteyeSprite.sprite.renderer.material = behaviour.aiActor.sprite.renderer.material;
                    rightEyeObject.layer = LayerMask.NameToLayer("FG_Critical");
                    righteyeSprite.SortingOrder = 2;
                    righteyeSprite.HeightOffGround = 0.05f;
                    righteyeSprite.ShouldDoTilt = true;
                    righteyeSprite.IsPerpendicular = false;
                    righteyeAnimator.sprite.usesOverrideMaterial = true;
                    Material material3 = new Material(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Gun_Nut_GUID).sprite.renderer.material);
                    material3.mainTexture = righteyeSprite.renderer.material.mainTexture;
                    material3.EnableKeyword("BRIGHTNESS_CLAMP_ON");
                    material3.DisableKeyword("BRIGHTNESS_CLAMP_OFF");
                    material3.SetColor("_EmissiveColor", new Color32(0, 0, 0, 0));
                    material3.SetFloat("_EmissiveColorPower", 0f);
                    material3.SetFloat("_EmissivePower", 0f);
                    material3.SetFloat("_EmissiveThresholdSensitivity", 0f);
                    righteyeSprite.sprite.renderer.material = material3;

                    tk2dBaseSprite baseSpriteright = rightEyeObject.GetOrAddComponent<tk2dBaseSprite>();
                    baseSpriteright.SortingOrder = 2;
                    baseSpriteright.HeightOffGround = 0.05f;
                    baseSpriteright.ShouldDoTilt = true;
                    baseSpriteright.IsPerpendicular = false;
                    baseSpriteright.sprite.usesOverrideMaterial = true;
                    baseSpriteright.renderer.material = material3;
                    baseSpriteright.collection = StaticCollections.AbominationBossCollection;

                    righteyeAIAnimator.IdleAnimation = new DirectionalAnimation
                    {
                        Type = DirectionalAnimation.DirectionType.TwoWayHorizontal,
                        Flipped = new DirectionalAnimation.FlipType[]{
                            DirectionalAnimation.FlipType.None,
                            DirectionalAnimation.FlipType.None
                        },
                        AnimNames = new string[]
                        {
                                "centerrightalive_idle",
                                    "centerrightalive_idle"
                        }
                    };


                    EnemyBuildingTools.AddNewDirectionAnimation(righteyeAIAnimator, "righteyedead_idle", new string[]
                        {
                                            "righteyedead_idle"
                        }, new DirectionalAnimation.FlipType[]
                        {
                                            DirectionalAnimation.FlipType.None
                        }, DirectionalAnimation.DirectionType.Single);

                    EnemyBuildingTools.AddNewDirectionAnimation(righteyeAIAnimator, "rightEye_attack", new string[]
                        {
                                                "rightEye_attack"
                        }, new DirectionalAnimation.FlipType[]
                        {
                                                DirectionalAnimation.FlipType.None
                        }, DirectionalAnimation.DirectionType.Single);

                    rightEyeObject.AddComponent<MeshFilter>();
                    rightEyeObject.AddComponent<MeshRenderer>();


                    righteyeAnimator.Library = StaticCollections.AbominationBossAnimation;
                    righteyeAnimator.DefaultClipId = righteyeAnimator.GetClipIdByName("centerrightalive_idle");
                    righteyeAnimator.playAutomatically = true;
                    AdvancedBodyPartController righteyeBod = rightEyeObject.AddComponent<AdvancedBodyPartController>();
                    righteyeBod.Name = "Eye_Right";
                    righteyeBod.Render = true;
                    righteyeBod.renderer.enabled = true;
                    SpeculativeRigidbody bodyCollider3 = rightEyeObject.AddComponent<SpeculativeRigidbody>();
                    bodyCollider3.CollideWithOthers = true;
                    bodyCollider3.CollideWithTileMap = false;

                    bodyCollider3.PixelColliders = new List<PixelCollider>
                    {
                            new PixelCollider
                            {
                                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                                    CollisionLayer = CollisionLayer.EnemyHitBox,
                                    IsTrigger = false,
                                    BagleUseFirstFrameOnly = false,
                                    SpecifyBagelFrame = string.Empty,
                                    BagelColliderNumber = 0,

                                    ManualOffsetX = 70,
                                    ManualOffsetY = 49,
                                    ManualWidth = 19,
                                    ManualHeight = 32,

                                    ManualDiameter = 0,
                                    ManualLeftX = 0,
                                    ManualLeftY = 0,
                                    ManualRightX = 0,
                                    ManualRightY = 0
                            }
                    };

                    HealthHaver healthHaver3 = rightEyeObject.AddComponent<HealthHaver>();
                    healthHaver3.SetHealthMaximum(360f, null, false);
                    healthHaver3.ForceSetCurrentHealth(360f);
                    healthHaver3.flashesOnDamage = false;
                    rightEyeObject.GetOrAddComponent<GameActor>();
                    healthHaver3.minimumHealth = 1;
                    healthHaver3.spriteAnimator = righteyeAnimator;
                    healthHaver3.materialsToFlash = new List<Material>() { material3 };
                    healthHaver3.sourceColors = new List<Color> { Color.white };
                    healthHaver3.outlineMaterialsToFlash = new List<Material>() { material3 };
                    healthHaver3.bodySprites = new List<tk2dBaseSprite>()
                    {
                            righteyeSprite
                    };

                    righteyeBod.ownBody = bodyCollider3;
                    righteyeBod.ownHealthHaver = healthHaver3;


                    rightEyePart = rightEyeObject.AddComponent<ExpandBosses.Code.Enemies.Abomination.AbominationPart>();
                    // Added to BodyParts before its fields are filled. The list holds the
                    // component reference, so the assignments that follow still apply to the
                    // listed part.
                    behaviour.BodyParts.Add(rightEyePart);
                    rightEyePart.aIAnimator = righteyeAIAnimator;
                    rightEyePart.animator = righteyeAnimator;
                    rightEyePart.sprite = righteyeSprite;
                    rightEyePart.bodyPart = righteyeBod;
                    rightEyePart.abomination = behaviour;
                    rightEyePart.OverrideDeadAnimation = "righteyedead_idle";
                    rightEyePart.DefaultIdleAnimation = "centerrightalive_idle";
                    rightEyePart.DeadSubmergeAnimation = "submerge_rightEyedead";
                    rightEyePart.DefaultSubmergeAnimation = "submerge_rightEyealive";
                    rightEyePart.DeadEmergeAnimation = "emerge_rightEyedead";
                    rightEyePart.DefaultEmergeAnimation = "emerge_rightEyealive";
                    rightEyePart.AttackAnimation = "rightEye_attack";
                    rightEyePart.ParticlePoint = rightEyeParticlePoint;

                    rightEyePart.attackNickNames = new List<string>() { "Slopped", "Warhead", "RightEye1", "RightEye2" };
                    rightEyePart.type = PotentialAbominationPosition.Type.RIGHT;
                }


                // Frame 3 of the body's emerge and submerge clips carries a fire event.
                // EventTriggered in AbominationBehaviour only reacts to CheckAnimationData and
                // RESET, so this event is for other listeners.
                behaviour.spriteAnimator.AddEventTriggersToAnimation("emerge_body", new Dictionary<int, string>() { { 3, "fire" } });
                behaviour.spriteAnimator.AddEventTriggersToAnimation("submerge_body", new Dictionary<int, string>() { { 3, "fire" } });


                // The builder's BehaviorSpeculator is reconfigured in place: targeting, movement,
                // attacks and other behaviours are replaced, and tick timing is copied from a
                // template enemy loaded by GUID.
                var SpecSpeculator = prefab.GetComponent<BehaviorSpeculator>();


                var templateSpeculator = EnemyDatabase.GetOrLoadByGuid("43426a2e39584871b287ac31df04b544").behaviorSpeculator;
                SpecSpeculator.OtherBehaviors = templateSpeculator.OtherBehaviors;


                // Targets a player within radius 35 that is in line of sight, keeps that target
                // while it is hidden (ObjectPermanence), and re-checks every 0.25 seconds.
                SpecSpeculator.TargetBehaviors = new List<TargetBehaviorBase>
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
                // Empty movement list: the body never pathfinds.
                SpecSpeculator.MovementBehaviors = new List<MovementBehaviorBase>();
                var attackBevs = SpecSpeculator.AttackBehaviorGroup;

                // Probability values are relative weights. As built, the four side-eye entries
                // have weight 0 and the other four sum to 4.3, so Slopped holds 2 of 4.3. Entries
                // with requiresPart true carry the eye part they belong to, and their NickName
                // strings match each part's attackNickNames.
                attackBevs.AttackBehaviors = new List<AttackBehaviorGroup.AttackGroupItem>
            {
                new AttackBehaviorGroup.AttackGroupItem
                {
                  // Slopped: the body submerges, stays gone for 1.8 seconds and re-emerges. The
                  // hard DumpsterDive variant runs on the way out and the normal one on the way
                  // in, both fired from the Dive point.
                  Probability = 2,
                  NickName = "Slopped",
                  Behavior = new AbominationTeleportToNewSpace
                  {
                      teleportInAnim = "emerge_body",
                      teleportOutAnim = "submerge_body",
                      Cooldown = 17f,
                      teleportOutBulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.DumpsterDiveHard)),
                      teleportInBulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.DumpsterDive)),
                      Shootpoint = divePoint.transform,
                      AttackCooldown = 1f,
                      GoneTime = 1.8f
                  }

                },


                new AttackBehaviorGroup.AttackGroupItem
                {
                  Probability = 0.7f,
                  NickName = "Warhead",
                  Behavior = new AbominationShootBehavior
                  {
                      BulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.SpawnChandeliers)),
                      Cooldown = 12,
                      AttackCooldown = 1,
                      FireAnimation = "attackMainBody",
                      ShootPoint = warheadPoint,
                      requiresPart = false,


                  }
                },



                new AttackBehaviorGroup.AttackGroupItem
                {
                  Probability = 0.6f,
                  NickName = "CenterEye1",
                  Behavior = new AbominationShootBehavior
                  {
                      BulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.CenterEye_1)),
                      Cooldown = 10,
                      AttackCooldown = 1.5f,
                      FireAnimation = "attackdud",
                      ShootPoint = centerEyePoint,
                      requiresPart = true,
                      Part = centerEyePart
                  }
                },


                    new AttackBehaviorGroup.AttackGroupItem
                    {
                      Probability = 1,
                      NickName = "CenterEye2",
                      Behavior = new AbominationShootBehavior
                      {
                          BulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.CenterEye_2)),
                          Cooldown = 7,
                          AttackCooldown = 3,
                          FireAnimation = "attackdud",
                          ShootPoint = centerEyePoint,
                          requiresPart = true,
                          Part = centerEyePart
                      }
                    },

                    new AttackBehaviorGroup.AttackGroupItem
                    {
                      Probability = 0,
                      NickName = "LeftEye1",
                      Behavior = new AbominationShootBehavior
                      {
                          BulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.LeftEye_1)),
                          Cooldown = 7,
                          AttackCooldown = 2,
                          FireAnimation = "attackdud",
                          ShootPoint = leftEyePoint,
                          requiresPart = true,
                          Part = leftEyePart
                      }
                    },

                    new AttackBehaviorGroup.AttackGroupItem
                    {
                      Probability = 0,
                      NickName = "LeftEye2",
                      Behavior = new AbominationShootBehavior
                      {
                          BulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.LeftEye_2)),
                          Cooldown = 11,
                          AttackCooldown = 3,
                          FireAnimation = "attackdud",
                          ShootPoint = leftEyePoint,
                          requiresPart = true,
                          Part = leftEyePart
                      }
                    },

                    new AttackBehaviorGroup.AttackGroupItem
                    {
                      Probability = 0,
                      NickName = "RightEye1",
                      Behavior = new AbominationShootBehavior
                      {
                          BulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.RightEye_1)),
                          Cooldown = 8,
                          AttackCooldown = 1.6f,
                          FireAnimation = "attackdud",
                          ShootPoint = rightEyePoint,
                          requiresPart = true,
                          Part = rightEyePart
                      }
                    },

                    new AttackBehaviorGroup.AttackGroupItem
                    {
                      Probability = 0,
                      NickName = "RightEye2",
                      Behavior = new AbominationShootBehavior
                      {
                          BulletScript = new CustomBulletScriptSelector(typeof(ParasiticAbomination.RightEye_2)),
                          Cooldown = 12,
                          AttackCooldown = 1.6f,
                          FireAnimation = "attackdud",
                          ShootPoint = rightEyePoint,
                          requiresPart = true,
                          Part = rightEyePart
                      }
                    },

                    };





                // Other and override behaviours are left empty, so the speculator runs only
                // targeting plus this attack group.
                SpecSpeculator.OtherBehaviors = new List<BehaviorBase>();
                SpecSpeculator.OverrideBehaviors = new List<OverrideBehaviorBase>();
                // Tick and wake-up timing are taken from the template speculator loaded above.
                SpecSpeculator.InstantFirstTick = templateSpeculator.InstantFirstTick;
                SpecSpeculator.TickInterval = templateSpeculator.TickInterval;
                SpecSpeculator.PostAwakenDelay = templateSpeculator.PostAwakenDelay;
                SpecSpeculator.RemoveDelayOnReinforce = templateSpeculator.RemoveDelayOnReinforce;
                SpecSpeculator.OverrideStartingFacingDirection = templateSpeculator.OverrideStartingFacingDirection;
                SpecSpeculator.StartingFacingDirection = templateSpeculator.StartingFacingDirection;
                SpecSpeculator.SkipTimingDifferentiator = templateSpeculator.SkipTimingDifferentiator;

                // The enemy is registered under exb:parasitic_abomination rather than under guid;
                // the encounter GUID and the EnemyDatabase lookups below use the same string and
                // must stay identical to it.
                Game.Enemies.Add("exb:parasitic_abomination", behaviour.aiActor);
                // These localisation keys are referenced by the journal entry and the intro
                // portrait below.
                ETGMod.Databases.Strings.Enemies.Set("#EXB_NAME_PARASITICABOMINATION", "Parasitic Abomination");
                ETGMod.Databases.Strings.Enemies.Set("#EXB_SHORTDESC_PARASITICABOMINATION", "On Your Parasights");
                ETGMod.Databases.Strings.Enemies.Set("#EXB_DESC_PARASITICABOMINATION", "A towering monster cast out of chimaeric flesh, the Parasitic Abomination is as intertwined with its host as is skin to one's flesh." + "\n\nMany parasitic jellyfish swarm around this monster." + "\n\nAim for its eyes!");

                // The body gets the same cloned shader as the eyes, but with the brightness clamp
                // turned off instead of on and all emissive settings zeroed.
                Material material4 = new Material(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Gun_Nut_GUID).sprite.renderer.material);
                material4.mainTexture = behaviour.aiActor.sprite.renderer.material.mainTexture;
                material4.EnableKeyword("BRIGHTNESS_CLAMP_OFF");
                material4.DisableKeyword("BRIGHTNESS_CLAMP_ON");
                material4.SetColor("_EmissiveColor", new Color32(0, 0, 0, 0));
                material4.SetFloat("_EmissiveColorPower", 0f);
                material4.SetFloat("_EmissivePower", 0f);
                material4.SetFloat("_EmissiveThresholdSensitivity", 0f);
                behaviour.aiActor.sprite.renderer.material = material4;

                // Any EncounterTrackable already on the prefab is destroyed and a fresh one is
                // added, so the journal data below is set on a new component.
                if (behaviour.GetComponent<EncounterTrackable>() != null)
                {
                    UnityEngine.Object.Destroy(behaviour.GetComponent<EncounterTrackable>());
                }
                behaviour.encounterTrackable = behaviour.gameObject.AddComponent<EncounterTrackable>();
                behaviour.encounterTrackable.journalData = new JournalEntry();
                behaviour.encounterTrackable.EncounterGuid = "exb:parasitic_abomination";
                // An empty prerequisite array places no unlock condition on the entry.
                behaviour.encounterTrackable.prerequisites = new DungeonPrerequisite[0];
                behaviour.encounterTrackable.journalData.SuppressKnownState = false;
                behaviour.encounterTrackable.journalData.IsEnemy = true;
                behaviour.encounterTrackable.journalData.SuppressInAmmonomicon = false;
                behaviour.encounterTrackable.ProxyEncounterGuid = "";
                behaviour.encounterTrackable.journalData.AmmonomiconSprite = "parasitic_abomination_icon_ammonomicon";

                // Portrait texture and icon sprite are loaded by name from the mod's asset bundle
                // and sprite collection.
                behaviour.encounterTrackable.journalData.enemyPortraitSprite = ExpandedModule.AssetBundle.LoadAsset<Texture2D>("boss_photo_base_abom");

                behaviour.encounterTrackable.journalData.PrimaryDisplayName = "#EXB_NAME_PARASITICABOMINATION";
                behaviour.encounterTrackable.journalData.NotificationPanelDescription = "#EXB_SHORTDESC_PARASITICABOMINATION";
                behaviour.encounterTrackable.journalData.AmmonomiconFullEntry = "#EXB_DESC_PARASITICABOMINATION";

                // AddEnemyToDatabase must run before the GetEntry calls below, which look the
                // enemy up under the same key. ForcedPositionInAmmonomicon fixes its slot and
                // isInBossTab lists it among the bosses.
                EnemyBuilder.AddEnemyToDatabase(behaviour.gameObject, "exb:parasitic_abomination");
                EnemyDatabase.GetEntry("exb:parasitic_abomination").ForcedPositionInAmmonomicon = 8;

                EnemyDatabase.GetEntry("exb:parasitic_abomination").isInBossTab = true;
                EnemyDatabase.GetEntry("exb:parasitic_abomination").isNormalEnemy = true;

                // Bullet definitions are borrowed by name from other enemies' bullet banks. The
                // scripts below fire spore1, spore2, gross, big, teeth_football, teeth_wave, donut
                // and homing by these names, so each name used in a Fire call has to be present in
                // this list.
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore1"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("f905765488874846b7ff257ff81d6d0c").bulletBank.GetBullet("spore2"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("4d164ba3f62648809a4a82c90fc22cae").bulletBank.GetBullet("missile"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Shotgrub_GUID).bulletBank.GetBullet("gross"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Helicopter_Agunim_GUID).bulletBank.GetBullet("big"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("b98b10fca77d469e80fb45f3c5badec5").bulletBank.GetBullet("teeth_football"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("9189f46c47564ed588b9108965f975c9").bulletBank.GetBullet("teeth_wave"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid(EnemyGUIDs.Beholster_GUID).bulletBank.GetBullet("donut"));
                behaviour.aiActor.bulletBank.Bullets.Add(EnemyDatabase.GetOrLoadByGuid("465da2bb086a4a88a803f79fe3a27677").bulletBank.GetBullet("homing"));

                ETGMod.Databases.Strings.Enemies.Set("#EXB_SHORTDESC_PARASITICABOMINATION_BIG", "ON YOUR PARASIGHTS");
                // The intro doer plays preintro and intro on the body's AIAnimator when the player
                // enters the boss trigger zone; ParasiticAbominationIntro is handed the behaviour
                // component.
                var bossIntro = prefab.AddComponent<GenericIntroDoer>();
                var script = prefab.AddComponent<ParasiticAbominationIntro>();
                script.abominationBehaviour = behaviour;
                bossIntro.triggerType = GenericIntroDoer.TriggerType.BossTriggerZone;
                bossIntro.initialDelay = 0.1f;
                bossIntro.cameraMoveSpeed = 40;
                bossIntro.specifyIntroAiAnimator = aiAnimator;
                bossIntro.BossMusicEvent = "Play_Stomach_Bug";
                bossIntro.PreventBossMusic = false;
                bossIntro.InvisibleBeforeIntroAnim = false;
                bossIntro.preIntroAnim = "preintro";
                bossIntro.preIntroDirectionalAnim = "preintro";
                bossIntro.introAnim = "intro";
                bossIntro.introDirectionalAnim = "intro";
                bossIntro.continueAnimDuringOutro = false;
                bossIntro.cameraFocus = null;
                bossIntro.roomPositionCameraFocus = Vector2.zero;
                bossIntro.restrictPlayerMotionToRoom = false;
                bossIntro.fusebombLock = false;
                bossIntro.AdditionalHeightOffset = 0f;
                bossIntro.HideGunAndHand = true;

                // Portrait card text uses the localisation keys set above, with the uppercase
                // subtitle key.
                bossIntro.portraitSlideSettings = new PortraitSlideSettings
                {
                    bossNameString = "#EXB_NAME_PARASITICABOMINATION",
                    bossSubtitleString = "#EXB_SHORTDESC_PARASITICABOMINATION_BIG",
                    bossQuoteString = "#EPICSAUCE",
                    bossSpritePxOffset = IntVector2.Zero,
                    topLeftTextPxOffset = IntVector2.Zero,
                    bottomRightTextPxOffset = IntVector2.Zero,
                    bgColor = Color.cyan
                };

                // If the card texture loads, the portrait card is shown with it; otherwise the
                // card is skipped. In both cases the body's HealthHaver uses the main boss health
                // bar.
                Texture2D bossImage = ExpandedModule.AssetBundle.LoadAsset<Texture2D>("parasiticAbominatioBosscard");
                if (bossImage)
                {
                    bossIntro.portraitSlideSettings.bossArtSprite = bossImage;
                    bossIntro.SkipBossCard = false;
                    behaviour.aiActor.healthHaver.bossHealthBar = HealthHaver.BossBarType.MainBar;
                }
                else
                {
                    bossIntro.SkipBossCard = true;
                    behaviour.aiActor.healthHaver.bossHealthBar = HealthHaver.BossBarType.MainBar;
                }
                bossIntro.SkipFinalizeAnimation = true;
                // RegenerateCache is called only after every intro setting is in place.
                bossIntro.RegenerateCache();

                StaticReferenceManager.AllHealthHavers.Remove(behaviour.aiActor.healthHaver);

                // One empty list is shared by every AddOffsetToFrames call below.
                List<int> frameList = new List<int>();

                // Shifts every frame (0 to 14) of the three dead-burst clips 1.1875 units left.
                // The offsets go into the library on the body's animator, which is the same
                // library object each eye uses, so the eye clips are shifted too.
                Toolbox.AddOffsetToFrames(behaviour.spriteAnimator, "lefteyedead_idle_burst", new Dictionary<int, Vector3>()
                {
                    {
                       0,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       1,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       2,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       3,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       4,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       5,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       6,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       7,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       8,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       9,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       10,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       11,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       12,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       13,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       14,
                       new Vector2(-1.1875f, 0)
                    }
                }, frameList);

                Toolbox.AddOffsetToFrames(behaviour.spriteAnimator, "righteyedead_idle_burst", new Dictionary<int, Vector3>()
                {
                    {
                       0,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       1,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       2,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       3,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       4,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       5,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       6,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       7,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       8,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       9,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       10,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       11,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       12,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       13,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       14,
                       new Vector2(-1.1875f, 0)
                    }
                }, frameList);

                Toolbox.AddOffsetToFrames(behaviour.spriteAnimator, "centereyedead_idle_burst", new Dictionary<int, Vector3>()
                {
                    {
                       0,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       1,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       2,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       3,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       4,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       5,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       6,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       7,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       8,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       9,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       10,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       11,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       12,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       13,
                       new Vector2(-1.1875f, 0)
                    },
                    {
                       14,
                       new Vector2(-1.1875f, 0)
                    }
                }, frameList);

                // The body attack clip and the three eye attack clips are shifted 1.25 units left
                // on frames 0 to 14, through the same shared library.
                Toolbox.AddOffsetToFrames(behaviour.spriteAnimator, "attackMainBody", new Dictionary<int, Vector3>()
                {
                    {0, new Vector2(-1.25f, 0) },
                    {1, new Vector2(-1.25f, 0) },
                    {2, new Vector2(-1.25f, 0) },
                    {3, new Vector2(-1.25f, 0) },
                    {4, new Vector2(-1.25f, 0) },
                    {5, new Vector2(-1.25f, 0) },
                    {6, new Vector2(-1.25f, 0) },
                    {7, new Vector2(-1.25f, 0) },
                    {8, new Vector2(-1.25f, 0) },
                    {9, new Vector2(-1.25f, 0) },
                    {10, new Vector2(-1.25f, 0) },
                    {11, new Vector2(-1.25f, 0) },
                    {12, new Vector2(-1.25f, 0) },
                    {13, new Vector2(-1.25f, 0) },
                    {14, new Vector2(-1.25f, 0) }
                }, frameList);

                Toolbox.AddOffsetToFrames(behaviour.spriteAnimator, "centerEye_attack", new Dictionary<int, Vector3>()
                {
                    {0, new Vector2(-1.25f, 0) },
                    {1, new Vector2(-1.25f, 0) },
                    {2, new Vector2(-1.25f, 0) },
                    {3, new Vector2(-1.25f, 0) },
                    {4, new Vector2(-1.25f, 0) },
                    {5, new Vector2(-1.25f, 0) },
                    {6, new Vector2(-1.25f, 0) },
                    {7, new Vector2(-1.25f, 0) },
                    {8, new Vector2(-1.25f, 0) },
                    {9, new Vector2(-1.25f, 0) },
                    {10, new Vector2(-1.25f, 0) },
                    {11, new Vector2(-1.25f, 0) },
                    {12, new Vector2(-1.25f, 0) },
                    {13, new Vector2(-1.25f, 0) },
                    {14, new Vector2(-1.25f, 0) }
                }, frameList);

                Toolbox.AddOffsetToFrames(behaviour.spriteAnimator, "leftEye_attack", new Dictionary<int, Vector3>()
                {
                    {0, new Vector2(-1.25f, 0) },
                    {1, new Vector2(-1.25f, 0) },
                    {2, new Vector2(-1.25f, 0) },
                    {3, new Vector2(-1.25f, 0) },
                    {4, new Vector2(-1.25f, 0) },
                    {5, new Vector2(-1.25f, 0) },
                    {6, new Vector2(-1.25f, 0) },
                    {7, new Vector2(-1.25f, 0) },
                    {8, new Vector2(-1.25f, 0) },
                    {9, new Vector2(-1.25f, 0) },
                    {10, new Vector2(-1.25f, 0) },
                    {11, new Vector2(-1.25f, 0) },
                    {12, new Vector2(-1.25f, 0) },
                    {13, new Vector2(-1.25f, 0) },
                    {14, new Vector2(-1.25f, 0) }
                }, frameList);

                Toolbox.AddOffsetToFrames(behaviour.spriteAnimator, "rightEye_attack", new Dictionary<int, Vector3>()
                {
                    {0, new Vector2(-1.25f, 0) },
                    {1, new Vector2(-1.25f, 0) },
                    {2, new Vector2(-1.25f, 0) },
                    {3, new Vector2(-1.25f, 0) },
                    {4, new Vector2(-1.25f, 0) },
                    {5, new Vector2(-1.25f, 0) },
                    {6, new Vector2(-1.25f, 0) },
                    {7, new Vector2(-1.25f, 0) },
                    {8, new Vector2(-1.25f, 0) },
                    {9, new Vector2(-1.25f, 0) },
                    {10, new Vector2(-1.25f, 0) },
                    {11, new Vector2(-1.25f, 0) },
                    {12, new Vector2(-1.25f, 0) },
                    {13, new Vector2(-1.25f, 0) },
                    {14, new Vector2(-1.25f, 0) }
                }, frameList);
            }
        }

        /// <summary>
        /// Runtime component on the boss. It turns idle-loop animation events into an attack
        /// window, holds the DeadParts count that the bullet scripts read to escalate, keeps the
        /// eye parts and flesh-ball spots, and handles death effects and the key reward.
        /// </summary>
        public class AbominationBehaviour : BraveBehaviour
        {

            /// <summary>
            /// Filled in Start from the room's PotentialFleshBallPosition components;
            /// SpawnChandeliers picks unoccupied entries from it and marks them occupied.
            /// </summary>
            public List<PotentialFleshBallPosition> potentialFleshballs = new List<PotentialFleshBallPosition>();

            /// <summary>
            /// Number of dead eyes as the bullet scripts read it. Each script compares it with 2
            /// for its hardest pattern and otherwise scales counts and waits by it; for example
            /// SpawnChandeliers drops 2 + 2 × DeadParts bombs.
            /// </summary>
            public int DeadParts = 0;
            /// <summary>
            /// Cleared by the RESET event on every idle loop.
            /// </summary>
            public bool PartDiedThisLoop = false;


            RoomHandler m_StartRoom;


            /// <summary>
            /// Refreshes the stored room every frame with the actor's current absolute room.
            /// </summary>
            public void Update()
            {
                m_StartRoom = aiActor.GetAbsoluteParentRoom();
            }

            /// <summary>
            /// Subscribes to the spawned boss's death events and animation events. It needs the
            /// actor to be in a room, since both the room lookup and the flesh-ball search go
            /// through GetAbsoluteParentRoom.
            /// </summary>
            private void Start()
            {

                m_StartRoom = aiActor.GetAbsoluteParentRoom();


                // Overrides the prefab's perpendicular setting for the live body sprite.
                this.aiActor.sprite.IsPerpendicular = false;
                // Before death it stops rendering every eye part, broadcasts RetractFleshSpikes,
                // and spawns a half-scale flesh particle burst at the body centre that is
                // destroyed after 4 seconds.
                aiActor.healthHaver.OnPreDeath += delegate (Vector2 obj)
                {
                    foreach (AbominationPart part in BodyParts)
                    {
                        part.bodyPart.Render = false;
                    }
                    GlobalMessageRadio.BroadcastMessage("RetractFleshSpikes");

                    GameObject fleshParticles = UnityEngine.Object.Instantiate<GameObject>(ExpandedModule.AssetBundle.LoadAsset<GameObject>("MeatFleshParticles"), aiActor.sprite.WorldCenter, Quaternion.identity);
                    fleshParticles.SetLayerRecursively(LayerMask.NameToLayer("Unoccluded"));
                    fleshParticles.transform.localScale *= 0.5f;
                    UnityEngine.Object.Destroy(fleshParticles, 4f);
                };


               
                // The key launch runs on GameManager rather than on this component because a Unity
                // coroutine stops when its owner is destroyed, and the boss is dying at this
                // point.
                aiActor.healthHaver.OnDeath += delegate (Vector2 obj)
                {
                    GameManager.Instance.StartCoroutine(DoKeyLaunch(aiActor.sprite.WorldBottomCenter));
                };
              
                // Delegate.Combine appends EventTriggered to any existing handlers instead of
                // replacing them.
                aiActor.spriteAnimator.AnimationEventTriggered = (Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>)Delegate.Combine(aiActor.spriteAnimator.AnimationEventTriggered, new Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>(EventTriggered));
                potentialFleshballs = aiActor.GetAbsoluteParentRoom().GetComponentsInRoom<PotentialFleshBallPosition>();
            }

            /// <summary>
            /// Spawns a key pickup at the boss's feet, throws it in a 1.5-second arc toward the
            /// room's best reward cell, then hands it to LootEngine and marks the landing with
            /// poison goop, a distortion wave and a burst effect. It is static, so it does not
            /// depend on the dying boss object.
            /// </summary>
            public static IEnumerator DoKeyLaunch(Vector2 origin)
            {

                GameObject effect = UnityEngine.Object.Instantiate<GameObject>(GoeyBlast.effect, origin, Quaternion.identity);
                UnityEngine.Object.Destroy(effect, 2f);

                // With the glowing-hand flag set, a key prefab whose pickup id is UnfinishedGun is
                // swapped for FinishedGun; any other key prefab is kept.
                var keyPrefab = PickupObjectDatabase.GetById(ExpandTheGungeon.ItemAPI.ExpandKeyBulletPickup.OldKeyID).gameObject;
                if (GameStatsManager.HasInstance && GameStatsManager.Instance.GetFlag(GungeonFlags.ITEMSPECIFIC_GLOWING_HAND) == true)
                {
                    PickupObject component = keyPrefab.GetComponent<PickupObject>();
                    if (component && component.PickupObjectId == GlobalItemIds.UnfinishedGun)
                    {
                        keyPrefab = PickupObjectDatabase.GetById(GlobalItemIds.FinishedGun).gameObject;
                    }


                }
                GameObject key = UnityEngine.Object.Instantiate<GameObject>(keyPrefab, origin, Quaternion.identity);

                SpriteOutlineManager.AddOutlineToSprite(key.GetComponent<tk2dSprite>(), Color.black);

                AkSoundEngine.PostEvent("Play_BOSS_doormimic_vomit_01", key.gameObject);
                GameObject muzzleFlash = UnityEngine.Object.Instantiate((PickupObjectDatabase.GetById(207) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, origin, Quaternion.Euler(0f, 0f, Vector2.up.ToAngle()));
                muzzleFlash.transform.localScale *= 1.3f;
                UnityEngine.Object.Destroy(muzzleFlash, 3f);


                SpeculativeRigidbody body = key.GetComponent<SpeculativeRigidbody>();
                var absoluteRoom = origin.GetAbsoluteRoom();
                var rewardCell = IntVector2.Zero;
                // The zero start value is replaced at once by the room's best 1x1 reward cell near
                // the player. The spawn direction is taken once, from the start point to that
                // cell.
                rewardCell = absoluteRoom.GetBestRewardLocation(new IntVector2(1, 1), RoomHandler.RewardLocationStyle.PlayerCenter, false);
                Vector3 direction = rewardCell.ToCenterVector3(0) - origin.ToVector3XUp(0);
                float elapsed = 0f;
                float duration = 1.5f;

                while (elapsed < duration)
                {
                    elapsed += BraveTime.DeltaTime;
                    // With t = elapsed / 1.5, the position moves linearly from origin toward a
                    // point 6 units below the reward cell's centre, and a vertical lift of 10
                    // times Toolbox.SinLerpTValueFull(t) is added to form the arc.
                    Vector3 position = Vector2.Lerp(origin, rewardCell.ToCenterVector3(0) + new Vector3(0, -6), elapsed / duration);
                    position += new Vector3(0, 10 * Toolbox.SinLerpTValueFull(elapsed / duration));

                    key.transform.position = position;
                    // Spins the key about the z axis each frame; Reinitialize then moves its
                    // rigidbody to match the new transform.
                    key.transform.Rotate(new Vector3(0, 0, 1), key.transform.localRotation.z + BraveTime.DeltaTime * 420);
                    body.Reinitialize();
                    yield return null;
                }

                // After the arc, LootEngine takes over the key at its final position.
                LootEngine.SpawnInternal(key, key.transform.position, direction, 0, true, false, false, false);
              
                AkSoundEngine.PostEvent("Play_BOSS_blobulord_burst_01", key.gameObject);
                var poisongoop = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef);
                // A poison goop circle of radius 2, grown over 0.5 seconds, is placed where the
                // key lands.
                poisongoop.TimedAddGoopCircle(key.transform.position, 2, 0.5f, false);
                Exploder.DoDistortionWave(key.transform.PositionVector2(), 0.15f, 0.05f, 30, 1);
                GameObject effect1 = UnityEngine.Object.Instantiate<GameObject>(GoeyBlast.effect, key.transform.position, Quaternion.identity);
                UnityEngine.Object.Destroy(effect1, 2f);
                key.transform.rotation = Quaternion.Euler(0f, 0f, 0);
                // The key is turned upright again and set to respawn if it falls into a pit.
                key.GetComponent<PickupObject>().RespawnsIfPitfall = true;


            }

  

            /// <summary>
            /// Receives every event raised by the body's sprite animator. Only CheckAnimationData
            /// and RESET change state; other event strings such as fire are ignored.
            /// </summary>
            public void EventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
            {
              
                if (clip.GetFrame(frame).eventInfo == "CheckAnimationData")
                {
                    // Opens the attack window and notifies OnAnimationLoop subscribers once per
                    // idle loop.
                    CanAttack = true;

                    if (OnAnimationLoop != null)
                    {
                        OnAnimationLoop();
                    }
                }
                if (clip.GetFrame(frame).eventInfo == "RESET")
                {
                    // One frame later the window closes and the per-loop part-death flag is
                    // cleared.
                    CanAttack = false;
                    PartDiedThisLoop = false;
                }
            }

            /// <summary>
            /// Invoked on every CheckAnimationData event; a null value means no subscriber.
            /// </summary>
            public Action OnAnimationLoop;
            /// <summary>
            /// True only between the idle clip's frame 0 and frame 1 events.
            /// </summary>
            public bool CanAttack = false;
            /// <summary>
            /// Filled by BuildPrefab in the order centre, left, right.
            /// </summary>
            public List<AbominationPart> BodyParts = new List<AbominationPart>();
        }

        /// <summary>
        /// Warhead attack: after a groan and a 105-tick wait, drops flesh bombs on shuffled free
        /// flesh-ball spots and schedules each bomb to fall after a random delay. With no free
        /// spot, nothing is spawned.
        /// </summary>
        public class SpawnChandeliers : Script
        {
            public override IEnumerator Top()
            {
                List<ExpandBosses.Code.Objects.RoomObjects_ParasiticAbomination.PotentialFleshBallPosition> positions = this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>().potentialFleshballs;

                AkSoundEngine.PostEvent("Play_ParasiteGroan", this.BulletBank.aiActor.gameObject);
                yield return this.Wait(105);
                // Occupied spots are skipped. Each spot used below is marked Occupied, so later
                // casts of this attack cannot reuse it while the flag stays set.
                var freePositions = positions.Where(self => !self.Occupied);

                if (freePositions.Count() > 0)
                {
                    List<ExpandBosses.Code.Objects.RoomObjects_ParasiticAbomination.PotentialFleshBallPosition> list = freePositions.ToList();
                    BraveUtility.Shuffle(list);


                    // With exactly two dead parts, up to 6 bombs are dropped, each with a spread
                    // of teeth. Otherwise 2 + 2 × DeadParts bombs are dropped (2 with none dead, 4
                    // with one), always capped by the number of free spots.
                    if (this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>().DeadParts == 2)
                    {

                        for (int i = 0; i < Mathf.Min(6, list.Count); i++)
                        {
                            AkSoundEngine.PostEvent("Play_ENM_blobulord_bubble_01", this.BulletBank.aiActor.gameObject);
                            // Chandelier is the bomb prefab; its controller is told which spot it
                            // occupies.
                            GameObject fleshBomb = UnityEngine.Object.Instantiate<GameObject>(Chandelier, list[i].transform.position, Quaternion.identity);
                            fleshBomb.GetComponent<FleshBombController>().Pos = list[i];
                            list[i].Occupied = true;
                            // The fall timer runs on GameManager, so it keeps going after this
                            // script ends.
                            GameManager.Instance.StartCoroutine(Delay(fleshBomb.GetComponent<FleshBombController>()));

                            GameObject muzzleFlash = UnityEngine.Object.Instantiate((PickupObjectDatabase.GetById(207) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, this.Position, Quaternion.Euler(0f, 0f, Vector2.up.ToAngle()));
                            UnityEngine.Object.Destroy(muzzleFlash, 3f);

                            // Seven lanes (v1 from -3 to 3) spaced 22 + i degrees apart, each
                            // fired at speeds 1, 2 and 3, give 21 Teeth per bomb. For the first
                            // bomb (i = 0) the lanes sit at -66, -44, -22, 0, 22, 44 and 66
                            // degrees. Each Teeth then speeds up to 25 over 90 + 45 × i ticks, so
                            // later bombs' teeth take longer to reach full speed.
                            for (int v1 = -3; v1 < 4; v1++)
                            {
                                base.Fire(Brave.BulletScript.Offset.OverridePosition(this.Position), new Direction((12 + (10 + i)) * v1, DirectionType.Absolute, -1f), new Speed(1, SpeedType.Absolute), new ParasiticAbomination.LeftEye_1.Teeth(25, 90 + 45 * i));
                                base.Fire(Brave.BulletScript.Offset.OverridePosition(this.Position), new Direction((12 + (10 + i)) * v1, DirectionType.Absolute, -1f), new Speed(2, SpeedType.Absolute), new ParasiticAbomination.LeftEye_1.Teeth(25, 90 + 45 * i));
                                base.Fire(Brave.BulletScript.Offset.OverridePosition(this.Position), new Direction((12 + (10 + i)) * v1, DirectionType.Absolute, -1f), new Speed(3, SpeedType.Absolute), new ParasiticAbomination.LeftEye_1.Teeth(25, 90 + 45 * i));
                            }
                            yield return Wait(25);


                        }
                    }
                    else
                    {


                        for (int i = 0; i < Mathf.Min(2 + this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>().DeadParts * 2, list.Count); i++)
                        {

                            AkSoundEngine.PostEvent("Play_ENM_blobulord_bubble_01", this.BulletBank.aiActor.gameObject);
                            GameObject fleshBomb = UnityEngine.Object.Instantiate<GameObject>(Chandelier, list[i].transform.position, Quaternion.identity);
                            fleshBomb.GetComponent<FleshBombController>().Pos = list[i];
                            list[i].Occupied = true;
                            GameManager.Instance.StartCoroutine(Delay(fleshBomb.GetComponent<FleshBombController>()));

                            GameObject muzzleFlash = UnityEngine.Object.Instantiate((PickupObjectDatabase.GetById(207) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, this.Position, Quaternion.Euler(0f, 0f, Vector2.up.ToAngle()));
                            UnityEngine.Object.Destroy(muzzleFlash, 3f);

                            yield return Wait(30);

                        }
                    }
                }
            }

            /// <summary>
            /// Waits a random 4.1 to 40 seconds, counted with BraveTime.DeltaTime, then tells the
            /// bomb to run FleshFall. The null check uses Unity's destroyed-object comparison, so a
            /// bomb destroyed in the meantime is skipped.
            /// </summary>
            public IEnumerator Delay(FleshBombController bomb)
            {
                float timer = UnityEngine.Random.Range(4.1f, 40f);
                float elapsed = 0f;
                while (elapsed < timer)
                {
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                if (bomb != null)
                {
                    bomb.Call(bomb.gameObject, "FleshFall");
                }
                yield break;
            }
        }

        /// <summary>
        /// Ring bursts for the Slopped teleport, with poison goop and a distortion wave at the
        /// shoot position. IsHard selects the pattern; DumpsterDiveHard overrides it to true.
        /// </summary>
        public class DumpsterDive : Script
        {

            public virtual bool IsHard
            {
                get
                {
                    return false;
                }
            }

            public override IEnumerator Top()
            {
                // Hard pattern: a goop circle of radius 12 over 2.4 seconds and three rings of 60
                // gross bullets 6 degrees apart. Each ring is turned 3 degrees further and starts
                // faster (7, 8.25, 9.5), all easing to 6 over 120 ticks, with 3 ticks between
                // rings.
                if (IsHard == true)
                {
                    DeadlyDeadlyGoopManager acidgoop = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef);
                    acidgoop.TimedAddGoopCircle(Position, 12, 2.4f, false);
                    Exploder.DoDistortionWave(Position, 0.1f, 0.1f, 30, 3);
                    for (int j = 0; j < 3; j++)
                    {
                        for (int i = 0; i < 60; i++)
                        {
                            this.Fire(new Direction(6 * i + 3 * j, DirectionType.Relative, -1), new Speed(7 + (1.25f * j), SpeedType.Absolute), new SpeedChangingBullet("gross", 6, 120));
                        }
                        yield return this.Wait(3);
                    }
                }
                else
                {
                    // Normal pattern: a goop circle of radius 10 over 1 second and two rings of 90
                    // bullets 4 degrees apart, the second turned 2 degrees. Both start at 10 and
                    // ease to 6 and 7 respectively over 120 ticks.
                    Exploder.DoDistortionWave(Position, 0.1f, 0.1f, 30, 3);
                    DeadlyDeadlyGoopManager acidgoop = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef);
                    acidgoop.TimedAddGoopCircle(Position, 10, 1, false);
                    for (int j = 0; j < 2; j++)
                    {
                        for (int i = 0; i < 90; i++)
                        {
                            this.Fire(new Direction(4 * i + 2 * j, DirectionType.Relative, -1), new Speed(10, SpeedType.Absolute), new SpeedChangingBullet("gross", 6 + j, 120));
                        }
                        yield return this.Wait(5);
                    }
                }
                yield break;
            }
        }

        /// <summary>
        /// Used as the teleport-out script; only IsHard differs.
        /// </summary>
        public class DumpsterDiveHard : DumpsterDive
        {
            public override bool IsHard
            {
                get
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Centre-eye barrage of big bullets in fixed lanes plus fans of gross bullets, after a
        /// scream and vomit wind-up of 105 ticks. Every big bullet in a lane starts at the same
        /// speed but slows to 8 over a different number of ticks, so each lane stretches into a
        /// line.
        /// </summary>
        public class CenterEye_1 : Script
        {
            public override IEnumerator Top()
            {
                ParasiticAbomination.AbominationBehaviour behavior = this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();



                AkSoundEngine.PostEvent("Play_ParasiteScream", this.BulletBank.aiActor.gameObject);
                yield return this.Wait(75);
                AkSoundEngine.PostEvent("Play_BOSS_doormimic_vomit_01", this.BulletBank.aiActor.gameObject);
                yield return this.Wait(30);
                // With two dead parts, nine big bullets go down each of seven lanes (0, ±32, ±64,
                // ±96 degrees), slowing from 15 to 8 over 15 + 15 × i ticks: the first takes 15
                // ticks and the ninth 135.
                if (behavior.DeadParts == 2)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        this.Fire(new Direction(0, DirectionType.Absolute, -1), new Speed(15, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 15 + i * 15));
                        this.Fire(new Direction(-96, DirectionType.Absolute, -1), new Speed(15, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 15 + i * 15));
                        this.Fire(new Direction(96, DirectionType.Absolute, -1), new Speed(15, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 15 + i * 15));

                        this.Fire(new Direction(-64, DirectionType.Absolute, -1), new Speed(15, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 15 + i * 15));
                        this.Fire(new Direction(64, DirectionType.Absolute, -1), new Speed(15, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 15 + i * 15));

                        this.Fire(new Direction(-32, DirectionType.Absolute, -1), new Speed(15, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 15 + i * 15));
                        this.Fire(new Direction(32, DirectionType.Absolute, -1), new Speed(15, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 15 + i * 15));
                    }


                    // Then six rings of 24 gross bullets, 15 degrees apart and turned 7.5 degrees
                    // per ring, start at speed DeadParts (2 here) and reach 15 over 60, 120 and so
                    // on up to 360 ticks, so the rings release one after another.
                    for (int j = 0; j < 6; j++)
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            this.Fire(new Direction(15 * i + 7.5f * j, DirectionType.Absolute, -1), new Speed(behavior.DeadParts, SpeedType.Absolute), new SpeedChangingBullet("gross", 15, 60 + 60 * j));
                        }
                    }
                }
                else
                {
                    // Otherwise 4 + 2 × DeadParts big bullets go down each of five lanes: 0, ±(90
                    // + 2 × DeadParts) and half that by integer division. With one dead part that
                    // is six per lane at 0, ±92 and ±46 degrees, slowing from 20 to 8 over 90 - 15
                    // × i ticks, from 90 down to 15.
                    for (int i = 0; i < 4 + (behavior.DeadParts * 2); i++)
                    {
                        this.Fire(new Direction(0, DirectionType.Absolute, -1), new Speed(20, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 90 - i * 15));
                        this.Fire(new Direction(-(90 + (behavior.DeadParts * 2)), DirectionType.Absolute, -1), new Speed(20, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 90 - i * 15));
                        this.Fire(new Direction((90 + (behavior.DeadParts * 2)), DirectionType.Absolute, -1), new Speed(20, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 90 - i * 15));
                        this.Fire(new Direction(-((90 + (behavior.DeadParts * 2)) / 2), DirectionType.Absolute, -1), new Speed(20, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 90 - i * 15));
                        this.Fire(new Direction(((90 + (behavior.DeadParts * 2)) / 2), DirectionType.Absolute, -1), new Speed(20, SpeedType.Absolute), new SpeedChangingBullet("big", 8, 90 - i * 15));
                    }




                    // DeadParts + 1 fans of 17 gross bullets (0 and ±10 to ±80 degrees) start at 5
                    // - 2 × DeadParts (5 with none dead, 3 with one) and reach 15 over 240 - 60 ×
                    // j ticks, so later fans speed up sooner.
                    for (int j = 0; j < behavior.DeadParts + 1; j++)
                    {
                        this.Fire(new Direction(0, DirectionType.Absolute, -1), new Speed(5 - (behavior.DeadParts * 2), SpeedType.Absolute), new SpeedChangingBullet("gross", 15, 240 - 60 * j));

                        for (int i = 1; i < 9; i++)
                        {
                            this.Fire(new Direction(10 * i, DirectionType.Absolute, -1), new Speed(5 - (behavior.DeadParts * 2), SpeedType.Absolute), new SpeedChangingBullet("gross", 15, 240 - 60 * j));
                            this.Fire(new Direction(-(10 * i), DirectionType.Absolute, -1), new Speed(5 - (behavior.DeadParts * 2), SpeedType.Absolute), new SpeedChangingBullet("gross", 15, 240 - 60 * j));
                        }
                    }
                }
                yield return this.Wait(75);
            }

            /// <summary>
            /// Advances along its direction by Speed / 90 per tick for 360 ticks after Delay, while
            /// swinging sideways between NegativePower and Power; reverse puts the swing on the
            /// other side of its path.
            /// </summary>
            public class HelixBullet : Bullet
            {
                public HelixBullet(bool reverse, int delay, string BulletType, float Power, float NegativePower) : base(BulletType, false, false, false)
                {
                    this.reverse = reverse;
                    this.Delay = delay;
                    this.bullettype = BulletType;
                    base.SuppressVfx = true;
                    this.Power = Power;
                    this.NegativePower = NegativePower;
                }

                public override IEnumerator Top()
                {
                    base.ManualControl = true;
                    yield return this.Wait(this.Delay);
                    Vector2 truePosition = base.Position;
                    float startVal = 1f;
                    for (int i = 0; i < 360; i++)
                    {
                        // A PingPong of 1 + i / 30 makes the sideways swing complete one
                        // back-and-forth every 60 ticks.
                        float offsetMagnitude = Mathf.SmoothStep(this.NegativePower, this.Power, Mathf.PingPong(startVal + i / 90f * 3f, 1f));
                        truePosition += BraveMathCollege.DegreesToVector(base.Direction, base.Speed / 90f);
                        base.Position = truePosition + (this.reverse ? BraveMathCollege.DegreesToVector(base.Direction + 90f, offsetMagnitude) : BraveMathCollege.DegreesToVector(base.Direction - 90f, offsetMagnitude));
                        yield return this.Wait(1);
                    }
                    base.Vanish(false);
                    yield break;
                }

                private float Power;
                private float NegativePower;
                private bool reverse;
                private int Delay;

                private string bullettype;
            }
        }

        /// <summary>
        /// Centre-eye spore snakes: after a 105-tick wind-up, several chains of snaking spore
        /// bullets fan out around straight down, followed by homing chains of gross bullets. Each
        /// chain aims at a target point predicted once, when that chain is fired.
        /// </summary>
        public class CenterEye_2 : Script
        {
            public override IEnumerator Top()
            {
                AkSoundEngine.PostEvent("Play_ParasiteTell", this.BulletBank.aiActor.gameObject);
                ParasiticAbomination.AbominationBehaviour behavior = this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();


                yield return this.Wait(60);
                AkSoundEngine.PostEvent("Play_ENM_creecher_charge_01", this.BulletBank.aiActor.gameObject);
                yield return this.Wait(45);
                AkSoundEngine.PostEvent("Play_ENM_creecher_burst_01", this.BulletBank.aiActor.gameObject);
                if (behavior.DeadParts == 2)
                {
                    // With two dead parts, 7 chains (5 + DeadParts) of 16 to 23 bullets leave
                    // within 90 degrees either side of down. Each bullet waits 3 × j ticks, so the
                    // chain trails out behind its spore1 head; Random.Range with int arguments
                    // excludes 24.
                    for (int i = 0; i < 5 + behavior.DeadParts; i++)
                    {
                        // Prediction assumes a lead of 0.7 and a bullet speed of 6.
                        Vector2 targetPosition = base.GetPredictedTargetPosition(0.7f, 6f);
                        float angle = Vector2.down.ToAngle() + UnityEngine.Random.Range(-90, 90);
                        float bulletCount = UnityEngine.Random.Range(16, 24);
                        for (int j = 0; j < bulletCount; j++)
                        {
                            this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(9f, SpeedType.Absolute), new CenterEye_2.SnakeBullet(j == 0 ? "spore1" : "spore2", j * 3, false, targetPosition, 0));
                        }
                    }
                    yield return this.Wait(30);
                    // Then 8 homing chains of 5 gross bullets, 10 ticks apart, each chain turning
                    // toward its target after a shared random delay of 20 to 119 ticks.
                    for (int i = 0; i < 8; i++)
                    {
                        yield return this.Wait(10);
                        float angle = Vector2.down.ToAngle() + UnityEngine.Random.Range(-75, 75);
                        int homingDelay = UnityEngine.Random.Range(20, 120);
                        Vector2 targetPosition = base.GetPredictedTargetPosition(0.7f, 6f);
                        for (int j = 0; j < 5; j++)
                        {
                            this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(6f, SpeedType.Absolute), new CenterEye_2.SnakeBullet("gross", j * 4, true, targetPosition, homingDelay));
                        }
                    }
                }
                else
                {
                    // Otherwise 5 + DeadParts chains of 12 to 19 bullets leave within 75 degrees
                    // of down, then 3 + DeadParts homing chains of 6 follow, spaced 25 + DeadParts
                    // ticks apart.
                    for (int i = 0; i < 5 + behavior.DeadParts; i++)
                    {
                        Vector2 targetPosition = base.GetPredictedTargetPosition(0.7f, 6f);
                        float angle = Vector2.down.ToAngle() + UnityEngine.Random.Range(-75, 75);
                        float bulletCount = UnityEngine.Random.Range(12, 20);
                        for (int j = 0; j < bulletCount; j++)
                        {
                            this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(9f, SpeedType.Absolute), new CenterEye_2.SnakeBullet(j == 0 ? "spore1" : "spore2", j * 3, false, targetPosition, 0));
                        }
                    }
                    yield return this.Wait(30);
                    float isGonnaWait = 25 + behavior.DeadParts;
                    for (int i = 0; i < 3 + behavior.DeadParts; i++)
                    {
                        yield return this.Wait(isGonnaWait);
                        float angle = Vector2.down.ToAngle() + UnityEngine.Random.Range(-75, 75);
                        int homingDelay = UnityEngine.Random.Range(20, 120);
                        Vector2 targetPosition = base.GetPredictedTargetPosition(0.7f, 6f);
                        for (int j = 0; j < 6; j++)
                        {
                            this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(6f, SpeedType.Absolute), new CenterEye_2.SnakeBullet("gross", j * 4, true, targetPosition, homingDelay));
                        }
                    }
                }
                yield break;
            }

            /// <summary>
            /// Moves by Speed / 60 per tick along Direction for 720 ticks after its start delay,
            /// with a sideways swing of ±0.75 that cycles every 40 ticks.
            /// </summary>
            public class SnakeBullet : Bullet
            {
                public SnakeBullet(string bulletName, int delay, bool homes, Vector2 target, int homingDelay=0) : base(bulletName, false, false, false)
                {
                    m_delay = delay;
                    this.m_homes = homes;
                    this.m_homingDelay = homingDelay;
                    this.target = target;
                }


                public override IEnumerator Top()
                {
                    base.ManualControl = true;
                    yield return this.Wait(this.m_delay);
                    Vector2 truePosition = base.Position;
                    for (int i = 0; i < 720; i++)
                    {
                        float offsetMagnitude = Mathf.SmoothStep(-0.75f, 0.75f, Mathf.PingPong(0.5f + (i / 60f) * 3f, 1f));


                        // Homing window: only when homes is set, on ticks 61 + homingDelay to 99 +
                        // homingDelay, the heading turns toward the fixed target by at most 6
                        // degrees per tick, up to 234 degrees over those 39 ticks. With
                        // homingDelay 20 the turning happens on ticks 81 to 119.
                        if (i > 60 + m_homingDelay && i < 100 + m_homingDelay && m_homes == true)
                        {
                            float targetAngle = (target - truePosition).ToAngle();
                            float value = BraveMathCollege.ClampAngle180(targetAngle - base.Direction);
                            base.Direction += Mathf.Clamp(value, -6f, 6f);
                        }
                        // truePosition holds the unswung path and the visible position adds the
                        // sideways offset, so the swing never drifts the path itself.
                        truePosition += BraveMathCollege.DegreesToVector(base.Direction, base.Speed / 60f);
                        base.Position = truePosition + BraveMathCollege.DegreesToVector(base.Direction - 90f, offsetMagnitude);
                        yield return this.Wait(1);
                    }
                    base.Vanish(false);
                    yield break;
                }


                public Vector2 target;
                private int m_homingDelay;

                private int m_delay;

                private bool m_homes = false;
            }
        }

        /// <summary>
        /// Left-eye tongue attack: each volley fires a fast HandBullet with a chain of 50
        /// ArmBullets strung between the shoot point and the hand; when the hand hits something it
        /// is pulled back and bursts into teeth. The script stays alive until every hand has truly
        /// stopped or ended, and the arms vanish once it ends.
        /// </summary>
        public class LeftEye_1 : Script
        {
            public override IEnumerator Top()
            {
                ParasiticAbomination.AbominationBehaviour behavior = this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();




                AkSoundEngine.PostEvent("Play_ParasiteScream", this.BulletBank.aiActor.gameObject);
                yield return this.Wait(105);

                List<HandBullet> handBullets = new List<HandBullet>();

                // With two dead parts, five hands leave at -75, -37.5, 0, 37.5 and 75 degrees from
                // the aim, 12 ticks apart. Otherwise DeadParts + 1 hands leave 30 ticks apart, the
                // i-th with a random spread of up to 20 × i degrees, so the first always goes
                // straight at the aim.
                if (behavior.DeadParts == 2)
                {
                    for (int i = -2; i < 3; i++)
                    {
                        HandBullet handBullet = this.FireVolleySpecial(28f, 37.5f * i);
                        handBullets.Add(handBullet);
                        yield return this.Wait(12);
                    }
                }
                else
                {
                    for (int i = 0; i < behavior.DeadParts + 1; i++)
                    {
                        HandBullet handBullet = this.FireVolley(28f, 20 * i);
                        handBullets.Add(handBullet);
                        yield return this.Wait(30);
                    }
                }

                // Polls once per tick; a hand counts as done once DoPull has finished
                // (HasTrulyStopped) or the bullet has ended.
                bool allEnded = false;
                while (!allEnded)
                {
                    allEnded = true;
                    foreach (HandBullet entry in handBullets)
                    {
                        if (!entry.HasTrulyStopped && !entry.IsEnded)
                        {
                            allEnded = false;
                        }
                    }
                    yield return this.Wait(1);
                }

                yield break;
            }

            /// <summary>
            /// Fires the hand at speed 5, which its own script then raises, plus 50 arm bullets
            /// with indices 0 to 49 that each hold a fixed fraction of the way to the hand.
            /// </summary>
            private HandBullet FireVolleySpecial(float speed, float angleOffset)
            {
                AkSoundEngine.PostEvent("Play_BOSS_Rat_Tail_Whip_01", this.BulletBank.aiActor.gameObject);
                HandBullet handBullet = new HandBullet(this);
                base.Fire(new Direction(base.AimDirection + angleOffset, DirectionType.Relative, -1f), new Speed(5f, SpeedType.Absolute), handBullet);
                for (int i = 0; i < 50; i++)
                {
                    base.Fire(new Direction(base.AimDirection, DirectionType.Relative, -1f), new ParasiticAbomination.LeftEye_1.ArmBullet(this, handBullet, i));
                }
                return handBullet;
            }

            private HandBullet FireVolley(float speed, float spread)
            {
                AkSoundEngine.PostEvent("Play_BOSS_Rat_Tail_Whip_01", this.BulletBank.aiActor.gameObject);
                HandBullet handBullet = new HandBullet(this);
                base.Fire(new Direction(base.AimDirection + UnityEngine.Random.Range(-spread, spread), DirectionType.Relative, -1f), new Speed(5f, SpeedType.Absolute), handBullet);
                for (int i = 0; i < 50; i++)
                {
                    base.Fire(new Direction(base.AimDirection, DirectionType.Relative, -1f), new ParasiticAbomination.LeftEye_1.ArmBullet(this, handBullet, i));
                }
                return handBullet;
            }

            /// <summary>
            /// One link of the arm. While the hand is flying it sits at index / 50 of the way from
            /// the script's position to the hand, so index 25 is halfway. After the hand stops it
            /// wiggles, follows until the hand has truly stopped, then vanishes; if the script ends
            /// first it vanishes at once.
            /// </summary>
            private class ArmBullet : Bullet
            {
                public ArmBullet(ParasiticAbomination.LeftEye_1 parentScript, HandBullet handBullet, int index) : base("gross", false, false, false)
                {
                    this.m_parentScript = parentScript;
                    this.m_handBullet = handBullet;
                    this.m_index = index;
                }

                public override IEnumerator Top()
                {
                    base.ManualControl = true;

                    // The BulletBank check stops the following loop if the boss's bullet bank is
                    // gone.
                    while (!this.m_parentScript.IsEnded && !this.m_handBullet.IsEnded && !this.m_handBullet.HasStopped && this.BulletBank)
                    {
                        base.Position = Vector2.Lerp(this.m_parentScript.Position, this.m_handBullet.Position, this.m_index / 50f);
                        yield return this.Wait(1);
                    }
                    if (this.m_parentScript.IsEnded)
                    {
                        base.Vanish(false);
                        yield break;
                    }
                    // Links nearer the base wait longer before wiggling: delay is 15 - index, so
                    // index 0 waits 15 ticks and index 15 none. For higher indices the wiggle loop
                    // instead starts partway, at tick -delay; index 40 starts at tick 25 and
                    // wiggles for 5 ticks, and index 49 for a single tick.
                    int delay = 20 - this.m_index - 5;
                    if (delay > 0)
                    {
                        yield return this.Wait(delay);
                    }
                    float currentOffset = 0f;
                    int halfWiggleTime = 10;
                    for (int i = 0; i < WiggleTime; i++)
                    {
                        Vector2 truePosition = Vector2.Lerp(this.m_parentScript.Position, this.m_handBullet.Position, this.m_index / 50f);
                        if (i == 0 && delay < 0)
                        {
                            i = -delay;
                        }
                        float magnitude = 0.4f;
                        // Amplitude is 0.2 at the base, rises to the 0.4 cap by index 8, holds
                        // through index 16, and falls back to 0.2 from index 19 onward, because
                        // Mathf.Lerp clamps its t.
                        magnitude = Mathf.Min(magnitude, Mathf.Lerp(0.2f, 0.4f, (float)this.m_index / 8f));
                        magnitude = Mathf.Min(magnitude, Mathf.Lerp(0.2f, 0.4f, (float)(20 - this.m_index - 1) / 3f));
                        // t = i / 10 - 2 stays at or below 0 until tick 20, so the full amplitude
                        // holds until then; it fades after that and is halved at tick 25.
                        magnitude = Mathf.Lerp(magnitude, 0f, (float)i / (float)halfWiggleTime - 2f);
                        // A PingPong of 0.5 + i / 10 swings once back and forth every 20 ticks.
                        currentOffset = Mathf.SmoothStep(-magnitude, magnitude, Mathf.PingPong(0.5f + (float)i / (float)halfWiggleTime, 1f));
                        base.Position = truePosition + BraveMathCollege.DegreesToVector(base.Direction - 90f, currentOffset);
                        yield return this.Wait(1);
                    }
                    // Keeps following the hand while it is pulled back, so the arm shortens with
                    // it.
                    while (!this.m_handBullet.HasTrulyStopped && !this.m_handBullet.IsEnded)
                    {
                        base.Position = Vector2.Lerp(this.m_parentScript.Position, this.m_handBullet.Position, this.m_index / 50f);
                        yield return this.Wait(1);
                    }
                    base.Vanish(false);
                    yield break;
                }

                public const int BulletDelay = 60;

                private const float WiggleMagnitude = 0.4f;

                /// <summary>
                /// Length of the wiggle in ticks; the wiggle loop runs against it.
                /// </summary>
                public const int WiggleTime = 30;

                private const int NumBulletsToPreShake = 5;

                private ParasiticAbomination.LeftEye_1 m_parentScript;

                private HandBullet m_handBullet;

                private int m_index;
            }

            /// <summary>
            /// Head of the tongue: accelerates to speed 100 over 120 ticks, survives rigidbody and
            /// tile hits, and reacts to collisions through OnCollision. HasStopped releases the arm
            /// bullets from their flight loop; HasTrulyStopped, set at the end of DoPull, releases
            /// the script and the arms' final follow loop.
            /// </summary>
            private class HandBullet : Bullet
            {
                public HandBullet(ParasiticAbomination.LeftEye_1 parentScript) : base("gross", false, false, false)
                {
                    this.m_parentScript = parentScript;
                }

                public bool HasStopped { get; set; }

                public override IEnumerator Top()
                {
                    base.ChangeSpeed(new Speed(100f, SpeedType.Absolute), 120);
                    SpeculativeRigidbody specRigidbody = this.Projectile.specRigidbody;
                    this.Projectile.BulletScriptSettings.surviveRigidbodyCollisions = true;
                    this.Projectile.BulletScriptSettings.surviveTileCollisions = true;
                    // Delegate.Combine keeps any other collision handlers on the projectile.
                    specRigidbody.OnCollision = (Action<CollisionData>)Delegate.Combine(specRigidbody.OnCollision, new Action<CollisionData>(this.OnCollision));

                    while (!this.m_parentScript.IsEnded && !this.HasStopped)
                    {
                        yield return this.Wait(1);
                    }
                    if (this.m_parentScript.IsEnded)
                    {
                        base.Vanish(false);
                        yield break;
                    }
                    // Upper bound after stopping; the DoPull started by the collision vanishes the
                    // hand sooner, after 45 ticks for a player hit or 90 ticks otherwise.
                    yield return this.Wait(200);
                    base.Vanish(false);
                    yield break;
                }

                /// <summary>
                /// Three cases. A player hit snaps the hand to the contact point and starts an
                /// immediate pull; a tilemap hit stops it, zeroes the remaining slice velocity,
                /// unsubscribes and pulls after a teeth burst; any other hit stops it and pulls the
                /// same way. Only the tilemap case unsubscribes, so further collisions can call
                /// DoPull again, which its m_pullStarted check ignores.
                /// </summary>
                private void OnCollision(CollisionData collision)
                {
                    bool hitTileMap = collision.collisionType == CollisionData.CollisionType.TileMap;
                    SpeculativeRigidbody otherRigidbody = collision.OtherRigidbody;
                    if (otherRigidbody)
                    {
                        PlayerController player = otherRigidbody.GetComponent<PlayerController>();
                        if (player != null)
                        {
                            // Snaps the hand to where this physics step would have left it, then
                            // freezes it there.
                            base.Position = collision.MyRigidbody.UnitCenter + PhysicsEngine.PixelToUnit(collision.NewPixelsToMove);

                            this.Speed = 0f;
                            this.HasStopped = true;
                            this.Projectile.BulletScriptSettings.surviveRigidbodyCollisions = true;
                            base.StartTask(this.DoPull(true));
                            return;
                        }
                    }
                    if (hitTileMap)
                    {
                        this.HasStopped = true;
                        base.Position = collision.MyRigidbody.UnitCenter + PhysicsEngine.PixelToUnit(collision.NewPixelsToMove);

                        this.Speed = 0f;
                        this.HasStopped = true;
                        PhysicsEngine.PostSliceVelocity = new Vector2?(new Vector2(0f, 0f));
                        SpeculativeRigidbody specRigidbody = this.Projectile.specRigidbody;
                        specRigidbody.OnCollision = (Action<CollisionData>)Delegate.Remove(specRigidbody.OnCollision, new Action<CollisionData>(this.OnCollision));
                        base.StartTask(this.DoPull(false));
                        return;
                    }
                    this.HasStopped = true;
                    this.Speed = 0f;
                    PhysicsEngine.PostSliceVelocity = new Vector2?(new Vector2(0f, 0f));
                    PhysicsEngine.PostSliceVelocity = new Vector2?(collision.MyRigidbody.Velocity);
                    base.StartTask(DoPull());
                    return;
                }

                /// <summary>
                /// Runs once per hand. Without a player hit it waits 45 ticks and sprays 32 Teeth
                /// at random angles (target speed 7 to 10 over 60 to 179 ticks). It then drags the
                /// hand back to the script position over 45 ticks, fires 48 Teeth in 16 directions
                /// 22.5 degrees apart at speeds 1, 2 and 3, and only then sets HasTrulyStopped.
                /// </summary>
                public IEnumerator DoPull(bool PlayerCollision = false)
                {
                    if (this.m_pullStarted == true)
                    {
                        yield break;
                    }
                    else
                    {
                        this.m_pullStarted = true;
                    }
                    AkSoundEngine.PostEvent("Play_BOSS_lichA_stop_01", base.BulletBank.gameObject);
                    AkSoundEngine.PostEvent("Play_BOSS_doormimic_lick_02", base.BulletBank.aiActor.gameObject);
                    if (!PlayerCollision)
                    {
                        yield return this.Wait(45);
                        for (int i = 0; i < 32; i++)
                        {
                            base.Fire(Offset.OverridePosition(base.Position), new Direction(this.RandomAngle(), DirectionType.Absolute, -1), new Speed(7, SpeedType.Absolute), new ParasiticAbomination.LeftEye_1.Teeth(UnityEngine.Random.Range(7, 11), UnityEngine.Random.Range(60, 180)));
                        }
                    }


                    AkSoundEngine.PostEvent("Play_ITM_Crisis_Stone_Impact_02", base.BulletBank.aiActor.gameObject);
                    Vector2 start = base.Position;
                    for (int i = 0; i < 45; i++)
                    {
                        // t runs from 0 to 44/45, so the hand ends just short of the script
                        // position before it vanishes.
                        base.Position = Vector2.Lerp(start, this.m_parentScript.Position, i / 45f);
                        yield return this.Wait(1);
                    }
                    AkSoundEngine.PostEvent("Play_BOSS_dragun_blade_01", base.BulletBank.aiActor.gameObject);
                    for (int i = 0; i < 16; i++)
                    {
                        base.Fire(Offset.OverridePosition(base.Position), new Direction(22.5f * i, DirectionType.Absolute, -1), new Speed(1, SpeedType.Absolute), new ParasiticAbomination.LeftEye_1.Teeth(20, 90));
                        base.Fire(Offset.OverridePosition(base.Position), new Direction(22.5f * i, DirectionType.Absolute, -1), new Speed(2, SpeedType.Absolute), new ParasiticAbomination.LeftEye_1.Teeth(20, 90));
                        base.Fire(Offset.OverridePosition(base.Position), new Direction(22.5f * i, DirectionType.Absolute, -1), new Speed(3, SpeedType.Absolute), new ParasiticAbomination.LeftEye_1.Teeth(20, 90));

                    }

                    this.HasTrulyStopped = true;
                    base.Vanish(false);
                    yield break;
                }

                private ParasiticAbomination.LeftEye_1 m_parentScript;
                public bool HasTrulyStopped = false;
                private bool m_pullStarted = false;
            }




            /// <summary>
            /// Teeth-wave bullet that eases to newSpeed over term ticks and calls
            /// IgnoreTileCollisionsFor(90) so tile hits are skipped for that span; its script then
            /// idles and ends while the bullet flies on.
            /// </summary>
            public class Teeth : Bullet
            {
                public Teeth(float newSpeed, int term) : base("teeth_wave", false, false, false)
                {
                    this.m_speed = newSpeed;
                    this.m_term = term;
                }
                public override IEnumerator Top()
                {
                    base.ChangeSpeed(new Speed(this.m_speed, SpeedType.Absolute), this.m_term);
                    this.Projectile.IgnoreTileCollisionsFor(90);
                    yield return base.Wait(90 + this.m_term);
                    yield break;
                }
                private float m_speed;
                private int m_term;
            }
        }

        /// <summary>
        /// Left-eye spinning rings: after a 60-tick tell, rings of teeth_football bullets are
        /// placed around the shoot point at rest, spin in place while their radius grows, then
        /// launch toward the player with increasing spin. All angles start from an aim direction
        /// captured once.
        /// </summary>
        public class LeftEye_2 : Script
        {
            public override IEnumerator Top()
            {
                ParasiticAbomination.AbominationBehaviour behavior = this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();
                AkSoundEngine.PostEvent("Play_ParasiteTell", this.BulletBank.aiActor.gameObject);

                AkSoundEngine.PostEvent("Play_CHR_muncher_chew_01", this.BulletBank.aiActor.gameObject);

                yield return this.Wait(60);
                float startDirection = base.AimDirection;
                // With two dead parts, each of two waves has an outer ring of 30 bullets 12
                // degrees apart at radius 12 and an inner ring of 15 at 24 degrees and radius 3.
                // The second wave uses radii 10 and 2 and a 75-tick delay before launch.
                if (behavior.DeadParts == 2)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        for (int i = 0; i < 30 / (j + 1); i++)
                        {
                            base.Fire(new Direction(12 * (j + 1) * (float)i, DirectionType.Relative, -1f), new Speed(0f, SpeedType.Absolute), new LeftEye_2.RotatingBullet(30f, "teeth_football", this, startDirection + 12 * (j + 1) * (float)i, 12f - (float)(9 * j), 10f, 0));
                        }
                    }


                    for (int j = 0; j < 2; j++)
                    {
                        for (int i = 0; i < 30 / (j + 1); i++)
                        {
                            base.Fire(new Direction(12 * (j + 1) * (float)i, DirectionType.Relative, -1), new Speed(0, SpeedType.Absolute), new LeftEye_2.RotatingBullet(30f, "teeth_football", this, startDirection + 12 * (j + 1) * (float)i, 10f - (float)(8 * j), 10, 75));
                        }
                    }
                }
                else
                {
                    // Otherwise 1 + DeadParts rings: 60 bullets 6 degrees apart at radius 11 and,
                    // with one dead part, also 30 bullets 12 degrees apart at radius 4.
                    for (int j = 0; j < 1 + behavior.DeadParts; j++)
                    {
                        for (int i = 0; i < 60 / (j + 1); i++)
                        {
                            base.Fire(new Direction(6 * (j + 1) * (float)i, DirectionType.Relative, -1f), new Speed(0f, SpeedType.Absolute), new LeftEye_2.RotatingBullet(30f, "teeth_football", this, startDirection + 6 * (j + 1) * (float)i, 11f - (float)(7 * j), 10f, 0));
                        }
                    }
                }
                yield return this.Wait(150);
                AkSoundEngine.PostEvent("Play_ENM_blobulord_leap_01", this.BulletBank.aiActor.gameObject);
                yield break;
            }

            /// <summary>
            /// Spins around a moving centre for 900 ticks. Each tick the centre advances by
            /// Velocity / 60 and the angle grows by spin speed / 60 degrees, 0.5 per tick at 30. At
            /// tick 150 + del it gains 9 speed over 240 ticks, turns to the parent's predicted aim
            /// over 20 ticks, and ramps its spin to 60.
            /// </summary>
            public class RotatingBullet : Bullet
            {
                /// <summary>
                /// Extra ticks added to both the radius growth window and the launch tick.
                /// </summary>
                public float del;
                public RotatingBullet(float spinspeed, string BulletType, LeftEye_2 parent, float angle = 0f, float aradius = 0f, float predRadius = 10, float delay = 0) : base(BulletType, false, false, false)
                {
                    this.m_parent = parent;
                    this.m_angle = angle;
                    this.m_radius = aradius;
                    this.m_bulletype = BulletType;
                    base.SuppressVfx = true;
                    this.m_spinSpeed = spinspeed;
                    this.pred = predRadius;
                    this.del = delay;
                }

                public override IEnumerator Top()
                {
                    base.ManualControl = true;
                    Vector2 centerPosition = base.Position;
                    float radius = 0f;
                    for (int i = 0; i < 900; i++)
                    {

                        // Exact equality works here because del is a whole number, 0 or 75 in the
                        // calls above.
                        if (i == 150 + del)
                        {
                            base.ChangeSpeed(new Speed(base.Speed + 9, SpeedType.Absolute), 240);
                            // GetAimDirection(1, pred) leads the target for a bullet speed of
                            // pred, 10 in every call here.
                            base.ChangeDirection(new Direction(this.m_parent.GetAimDirection(1f, this.pred), DirectionType.Relative, -1f), 20);
                            base.StartTask(this.ChangeSpinSpeedTask(60f, 240));
                        }
                        base.UpdateVelocity();
                        centerPosition += base.Velocity / 60f;

                        if (i < 120 + del)
                        {
                            // The radius eases from 0 toward m_radius through
                            // Toolbox.SinLerpTValue while i is below 120 + del, then stays fixed.
                            radius = Mathf.Lerp(0f, this.m_radius, Toolbox.SinLerpTValue((i / 120f) + del));
                        }
                        this.m_angle += this.m_spinSpeed / 60f;
                        base.Position = centerPosition + BraveMathCollege.DegreesToVector(this.m_angle, radius);

                        yield return this.Wait(1);
                    }
                    base.Vanish(false);
                    yield break;

                }
                /// <summary>
                /// Steps the spin speed linearly: going from 30 to 60 over 240 ticks adds 0.125 per
                /// tick.
                /// </summary>
                private IEnumerator ChangeSpinSpeedTask(float newSpinSpeed, int term)
                {
                    float delta = (newSpinSpeed - this.m_spinSpeed) / (float)term;
                    for (int i = 0; i < term; i++)
                    {
                        this.m_spinSpeed += delta;
                        yield return base.Wait(1);
                    }
                    yield break;
                }



                private const float ExpandSpeed = 4.5f;
                private const float SpinSpeed = 40f;
                private LeftEye_2 m_parent;

                private float m_angle;

                private float m_spinSpeed;

                private float m_radius;

                private string m_bulletype;
                private float pred;
            }

        }


        /// <summary>
        /// Right-eye snakes: after a scream and a 75-tick wait, chains headed by a donut bullet and
        /// trailed by gross bullets leave on a random heading around the right, each chain homing
        /// on a target point predicted when it is fired.
        /// </summary>
        public class RightEye_1 : Script
        {
            public override IEnumerator Top()
            {
                ParasiticAbomination.AbominationBehaviour behavior = this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();


                AkSoundEngine.PostEvent("Play_ParasiteScream", this.BulletBank.aiActor.gameObject);
                yield return this.Wait(75);
                AkSoundEngine.PostEvent("Play_BOSS_spacebaby_charge_01", this.BulletBank.aiActor.gameObject);


                // With two dead parts, one shared heading within 60 degrees of the right carries
                // five chains of 42, 15 ticks apart, each predicted for a faster bullet (5, 10 up
                // to 25). Otherwise 2 + DeadParts chains of 16 + 8 × DeadParts (16, then 24) use
                // random predictions, 37 + DeadParts ticks apart, on a heading within 75 degrees.
                if (behavior.DeadParts == 2)
                {
                    float angle = Vector2.right.ToAngle() + UnityEngine.Random.Range(-60, 60);
                    for (int i = 0; i < 5; i++)
                    {
                        Vector2 targetPosition = base.GetPredictedTargetPosition(1f, 5 + i * 5);
                        AkSoundEngine.PostEvent("Play_BOSS_spacebaby_vomit_01", this.BulletBank.gameObject);
                        for (int j = 0; j < 42; j++)
                        {
                            this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(6f, SpeedType.Absolute), new RightEye_1.SnakeBullet(j == 0 ? "donut" : "gross", j * 3 + 3, targetPosition));
                        }

                        yield return this.Wait(15);
                    }
                }
                else
                {
                    float angle = Vector2.right.ToAngle() + UnityEngine.Random.Range(-75, 75);
                    for (int i = 0; i < 2 + behavior.DeadParts; i++)
                    {
                        Vector2 targetPosition = base.GetPredictedTargetPosition(UnityEngine.Random.Range(0.1f, 1f), UnityEngine.Random.Range(3, 30));
                        AkSoundEngine.PostEvent("Play_BOSS_spacebaby_vomit_01", this.BulletBank.gameObject);

                        for (int j = 0; j < 16 + behavior.DeadParts * 8; j++)
                        {
                            this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(6f, SpeedType.Absolute), new RightEye_1.SnakeBullet(j == 0 ? "donut" : "gross", j * 3 + 3, targetPosition));
                        }

                        yield return this.Wait(37 + behavior.DeadParts);
                    }
                }
                yield break;
            }

            /// <summary>
            /// Snakes for 5 passes of 150 ticks after a start delay of 3 × j + 3. Each tick it
            /// moves Speed / 90 along Direction with a ±0.5 swing every 40 ticks, applied at 120
            /// degrees off its heading.
            /// </summary>
            public class SnakeBullet : Bullet
            {

                public SnakeBullet(string bulletName, int delay, Vector2 target) : base(bulletName, false, false, false)
                {
                    this.delay = delay;
                    this.target = target;
                    this.name = bulletName;
                }

                public override IEnumerator Top()
                {
                    base.ManualControl = true;
                    yield return this.Wait(this.delay);
                    Vector2 truePosition = base.Position;
                    for (int a = 0; a < 5; a++)
                    {
                        for (int i = 0; i < 150; i++)
                        {
                            float offsetMagnitude = Mathf.SmoothStep(-0.5f, 0.5f, Mathf.PingPong(0.5f + (i / 60f) * 3f, 1f));

                            // Because i restarts each pass, the homing window (ticks 76 to 124)
                            // repeats on every pass, turning up to 7 degrees per tick toward the
                            // same fixed target.
                            if (i > 75 && i < 125)
                            {
                                float targetAngle = (target - truePosition).ToAngle();
                                float value = BraveMathCollege.ClampAngle180(targetAngle - base.Direction);
                                base.Direction += Mathf.Clamp(value, -7f, 7f);
                            }
                            truePosition += BraveMathCollege.DegreesToVector(base.Direction, base.Speed / 90f);
                            base.Position = truePosition + BraveMathCollege.DegreesToVector(base.Direction - 120f, offsetMagnitude);
                            yield return this.Wait(1);
                        }
                        // A donut-headed chain drops two stationary spore2 bullets at the end of
                        // each pass, easing to 13 and 15 over 120 ticks along absolute angle 0,
                        // which makes ten spores over its five passes.
                        if (name == "donut")
                        {
                            AkSoundEngine.PostEvent("Play_ENM_critter_poof_01", this.Projectile.gameObject);
                            this.Fire(Offset.OverridePosition(this.Projectile.transform.position), new Direction(0, DirectionType.Absolute, -1), new Speed(0, SpeedType.Absolute), new SpeedChangingBullet("spore2", 13, 120));


                            this.Fire(Offset.OverridePosition(this.Projectile.transform.position), new Direction(0, DirectionType.Absolute, -1), new Speed(0, SpeedType.Absolute), new SpeedChangingBullet("spore2", 15, 120));
                        }

                    }
                    base.Vanish(false);
                    yield break;
                }

                private string name;
                public Vector2 target;
                private int delay;
            }
        }

        /// <summary>
        /// Right-eye homing and wave rings: after a tell and a 75-tick wait, a few homing bullets
        /// leave around the right and rings of WaveBullets follow.
        /// </summary>
        public class RightEye_2 : Script
        {

            public override IEnumerator Top()
            {
                ParasiticAbomination.AbominationBehaviour behavior = this.BulletBank.aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();
                AkSoundEngine.PostEvent("Play_ParasiteTell", this.BulletBank.aiActor.gameObject);
                yield return this.Wait(75);
                AkSoundEngine.PostEvent("Play_BOSS_spacebaby_charge_01", this.BulletBank.aiActor.gameObject);
                // With two dead parts, 5 homing bullets leave within 75 degrees, then 5 rings of 8
                // WaveBullets 45 degrees apart, each ring turned 22.5 degrees and faster (4, 6, 8,
                // 10, 12), 15 ticks apart. Otherwise 3 + DeadParts homing bullets leave within 60
                // degrees and 2 + DeadParts rings of 24 at 15 degrees follow, turned 7.5 per ring,
                // at speeds 6 + 3 × j, 75 + DeadParts ticks apart.
                if (behavior.DeadParts == 2)
                {
                    AkSoundEngine.PostEvent("Play_BOSS_doormimic_vomit_01", this.BulletBank.aiActor.gameObject);
                    for (int i = 0; i < 5; i++)
                    {
                        float angle = Vector2.right.ToAngle() + UnityEngine.Random.Range(-75, 75);
                        // Plain bullets using the borrowed homing definition; this script adds no
                        // steering of its own.
                        this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(6f, SpeedType.Absolute), new Bullet("homing", false, false, false));
                    }

                    for (int j = 0; j < 5; j++)
                    {
                        AkSoundEngine.PostEvent("Play_ENM_blobulord_bubble_01", this.BulletBank.aiActor.gameObject);
                        for (int i = 0; i < 8; i++)
                        {
                            this.Fire(new Direction(45 * i + j * 22.5f, DirectionType.Relative, -1), new Speed(4f + j * 2, SpeedType.Absolute), new WaveBullet());
                        }
                        yield return this.Wait(15);
                    }
                }
                else
                {
                    AkSoundEngine.PostEvent("Play_BOSS_doormimic_vomit_01", this.BulletBank.aiActor.gameObject);
                    for (int i = 0; i < 3 + behavior.DeadParts; i++)
                    {
                        float angle = Vector2.right.ToAngle() + UnityEngine.Random.Range(-60, 60);
                        this.Fire(new Direction(angle, DirectionType.Relative, -1f), new Speed(6f, SpeedType.Absolute), new Bullet("homing", false, false, false));
                    }

                    for (int j = 0; j < 2 + behavior.DeadParts; j++)
                    {
                        AkSoundEngine.PostEvent("Play_ENM_blobulord_bubble_01", this.BulletBank.aiActor.gameObject);
                        for (int i = 0; i < 24; i++)
                        {
                            this.Fire(new Direction((15 * i) + (j) * 7.5f, DirectionType.Relative, -1), new Speed(6f + j * 3, SpeedType.Absolute), new WaveBullet());
                        }
                        yield return this.Wait(75 + behavior.DeadParts);
                    }
                }
                yield break;
            }

            /// <summary>
            /// After 20 ticks, alternates ten times between easing to speed -3 and easing to speed
            /// 10, each over 50 ticks with an 80-tick hold, so it surges and drifts back. It
            /// vanishes after 1620 ticks in total.
            /// </summary>
            public class WaveBullet : Bullet
            {
                public WaveBullet() : base("gross", false, false, false)
                {
                }

                public override IEnumerator Top()
                {
                    yield return this.Wait(20);
                    for (int i = 0; i < 10; i++)
                    {
                        base.ChangeSpeed(new Speed(-3, SpeedType.Absolute), 50);
                        yield return this.Wait(80);
                        base.ChangeSpeed(new Speed(10, SpeedType.Absolute), 50);
                        yield return this.Wait(80);
                    }
                    base.Vanish(false);
                    yield break;
                }
            }
        }

    }
}
