/*
 * Builds and registers the prefabs for the abomination boss room: position markers, a hanging
 * flesh bomb, its blast, and a retracting spike. Init runs the builders once. The blast data and a
 * warning sprite borrowed from another boss's falling-boulder prefab go into static fields, and
 * bomb instances read those fields only when they fall. So Init must finish before any bomb drops.
 * Bombs and spikes wait for global radio messages: FleshFall drops every registered bomb, which
 * poisons the floor and pushes things away. RetractFleshSpikes withdraws and removes every spike
 * after a random delay.
 */
using Alexandria.Assetbundle;
using Alexandria.ItemAPI;
using Alexandria.Misc;
using Alexandria.PrefabAPI;
using Dungeonator;
using System;
using System.Collections.Generic;
using tk2dRuntime.TileMap;
using UnityEngine;
using static DeadlyDeadlyGoopManager;

namespace ExpandBosses.Code.Objects
{
    public class RoomObjects_ParasiticAbomination
    {
        public static GameObject WarningImpactVFX = null;
        public static ExplosionData GoeyBlast;
        public static GameObject Chandelier;

        public static void Init()
        {
            InitPotentialPositions();
            InitFleshChandelier();
            InitGooeyBlast();

            // Loads an existing enemy by its identifier and takes the falling-boulder prefab from
            // its DraGunController, only to borrow a landing marker sprite.
            var skyBoulder = EnemyDatabase.GetOrLoadByGuid("05b8afe0b6cc4fffa9dc6036fa24c8ec").GetComponent<DraGunController>().skyBoulder;// 05b8afe0b6cc4fffa9dc6036fa24c8ec
            // Scans every component under that prefab. The last SkyRocket found supplies
            // WarningImpactVFX, and if none is found the field stays null.
            foreach (var component in skyBoulder.GetComponentsInChildren(typeof(Component)))
            {
                var skyRocket = component as SkyRocket;
                if (skyRocket != null)
                    WarningImpactVFX = skyRocket.LandingTargetSprite;
            }

            InitFleshSpike();
        }

        public static void InitGooeyBlast()
        {
            // The blast's visual effect is a foreground sprite that plays the spurt clip as soon
            // as it spawns, with a SpriteAnimatorKiller bound to that animator.
            var prefab = PrefabBuilder.BuildObject("Gooey Explosion");
            var module = prefab.AddComponent<PotentialFleshBallPosition>();

            var sprite = prefab.AddComponent<tk2dSprite>();
            sprite.collection = StaticCollections.AbominationMiscCollection;
            sprite.SetSprite(StaticCollections.AbominationMiscCollection.GetSpriteIdByName("flesh_bomb_bomb"));
            prefab.layer = LayerMask.NameToLayer("FG_Critical");

            var animator = prefab.AddComponent<tk2dSpriteAnimator>();
            animator.library = StaticCollections.AbominationMiscAnimation;
            animator.DefaultClipId = StaticCollections.AbominationMiscAnimation.GetClipIdByName("fleshball_spurt");
            animator.playAutomatically = true;

            var Destroyer = prefab.AddComponent<SpriteAnimatorKiller>();
            Destroyer.animator = animator;

            // doDamage is off and damageToPlayer is 0, so the blast is set up to push rather than
            // hurt: force 20 within pushRadius 4, a radius that forceUseThisRadius keeps. Screen
            // shake, the default explosion, its sound and the ring are all off.
            GoeyBlast = new ExplosionData()
            {
                effect = prefab,
                breakSecretWalls = false,
                damage = 3f,
                damageRadius = 5f,
                damageToPlayer = 0f,
                debrisForce = 20f,
                doDamage = false,
                doDestroyProjectiles = false,
                doExplosionRing = false,
                doForce = true,
                doScreenShake = false,
                ss = new ScreenShakeSettings(),
                comprehensiveDelay = 0f,
                doStickyFriction = false,
                explosionDelay = 0f,
                force = 20f,
                forcePreventSecretWallDamage = true,
                forceUseThisRadius = true,
                ignoreList = new List<SpeculativeRigidbody>(),
                IsChandelierExplosion = true,
                isFreezeExplosion = false,
                playDefaultSFX = false,
                preventPlayerForce = false,
                pushRadius = 4f,
                secretWallsRadius = 0f,
                usesComprehensiveDelay = false,
                rotateEffectToNormal = false,
                useDefaultExplosion = false,
            };
        }

        public static void InitPotentialPositions()
        {
            // Each marker is an empty object holding only a marker component, registered under a
            // key so room layouts can place it.
            var Pos = PrefabBuilder.BuildObject("Potential FleshChandelier");
            var Module = Pos.AddComponent<PotentialFleshBallPosition>();
            Alexandria.DungeonAPI.StaticReferences.customObjects.Add("exb:potential_fleshChandelier", Pos); 

            var Pos2 = PrefabBuilder.BuildObject("Potential Position Flesh Down");
            // Left at the default type, so this marker means DOWN.
            var Module2 = Pos2.AddComponent<PotentialAbominationPosition>();
            Alexandria.DungeonAPI.StaticReferences.customObjects.Add("exb:potential_flespos_down", Pos2);

            var Pos3 = PrefabBuilder.BuildObject("Potential Position Flesh Left");
            var Module3 = Pos3.AddComponent<PotentialAbominationPosition>();
            Module3.type = PotentialAbominationPosition.Type.LEFT;
            Alexandria.DungeonAPI.StaticReferences.customObjects.Add("exb:potential_flespos_left", Pos3);

            var Pos4 = PrefabBuilder.BuildObject("Potential Position Flesh");
            var Module4 = Pos4.AddComponent<PotentialAbominationPosition>();
            Module4.type = PotentialAbominationPosition.Type.RIGHT;
            Alexandria.DungeonAPI.StaticReferences.customObjects.Add("exb:potential_flespos_right", Pos4);

            var Pos5 = PrefabBuilder.BuildObject("Potential Position FleshMonster");
            var Module5 = Pos5.AddComponent<PotentialFleshMonsterPosition>();
            // Unlike the others, this key has no exb: prefix, and room data must name it exactly
            // as written.
            Alexandria.DungeonAPI.StaticReferences.customObjects.Add("potential_fleshmonster", Pos5);
        }

        /// <summary>
        /// The bomb is a parent sprite that plays its spawn clip where it hangs, plus a hidden
        /// child orb. A HangingObjectController drops the orb from startingHeight 6, with a medium
        /// one-second vibration and destroyOnFinish set for that drop.
        /// </summary>
        public static void InitFleshChandelier()
        {
            var prefab = PrefabBuilder.BuildObject("FleshChandelier");

            var sprite = prefab.AddComponent<tk2dSprite>();
            sprite.collection = StaticCollections.AbominationMiscCollection;
            sprite.SetSprite(StaticCollections.AbominationMiscCollection.GetSpriteIdByName("flesh_bomb_idle_001"));
            prefab.layer = LayerMask.NameToLayer("FG_Critical");

            var animator = prefab.AddComponent<tk2dSpriteAnimator>();
            animator.library = StaticCollections.AbominationMiscAnimation;
            animator.DefaultClipId = StaticCollections.AbominationMiscAnimation.GetClipIdByName("fleshball_spawn");
            animator.playAutomatically = true;

            var FirstController = prefab.AddComponent<HangingObjectController>();
            FirstController.destroyOnFinish = true;
            FirstController.DoesTriggerShake = true;
            FirstController.triggerObjectPrefab = null;
            FirstController.TriggerShake = new ScreenShakeSettings()
            {
                simpleVibrationStrength = Vibration.Strength.Medium,
                time = 1f,
                vibrationType = ScreenShakeSettings.VibrationType.Simple
            };
            FirstController.TriggerChainAnimator = null;
            FirstController.startingHeight = 6f;

            GameObject Second = PrefabBuilder.BuildObject("FleshChandelier_Orb");
            var sprite2 = Second.AddComponent<tk2dSprite>();
            sprite2.collection = StaticCollections.AbominationMiscCollection;
            sprite2.SetSprite(StaticCollections.AbominationMiscCollection.GetSpriteIdByName("flesh_bomb_bomb"));

            var animator2 = Second.AddComponent<tk2dSpriteAnimator>();
            animator2.library = StaticCollections.AbominationMiscAnimation;
            animator2.playAutomatically = false;

            // When the orb breaks, it leaves a poison pool of radius 3.4, plays its Splat clip and
            // is destroyed, with no explosion of its own.
            var breakable = Second.AddComponent<MinorBreakable>();
            breakable.goopsOnBreak = true;
            breakable.goopRadius = 3.4f;
            breakable.goopType = GoopUtility.PoisonDef;
            breakable.breakAnimName = "Splat";
            breakable.explodesOnBreak = false;
            breakable.destroyOnBreak = true;

            var body = Second.AddComponent<SpeculativeRigidbody>();
            // One manual collider on the HighObstacle layer gives the orb a rigidbody. All its
            // manual dimensions are zero.
            body.PixelColliders = new List<PixelCollider>
            {
                new PixelCollider()
                {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.HighObstacle,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 0,
                    ManualOffsetY = 0,
                    ManualWidth = 0,
                    ManualHeight = 0,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0
                }
            };
            // Parenting makes the orb part of the prefab, so every placed bomb gets its own orb.
            Second.transform.parent = prefab.transform;

            FirstController.objectSprite = sprite2;

            // Pos is not set here, so a bomb frees a flesh-ball position when it falls only if
            // something assigns Pos on that instance.
            var Controller = prefab.gameObject.AddComponent<FleshBombController>();
            Controller.sprite = sprite;
            Controller.animator = animator;
            Controller.Controller = FirstController;
            Controller.Child = sprite2;

            Alexandria.DungeonAPI.StaticReferences.customObjects.Add("exb:fleshBomb", prefab);

            // The same prefab is kept in a static field as well as in the registry.
            Chandelier = prefab;
        }

        public static void InitFleshSpike()
        {
            // The spike starts on the first frame of its withdraw clip and does not animate until
            // told to retract.
            var prefab = PrefabBuilder.BuildObject("FleshSpike");

            var sprite = prefab.AddComponent<tk2dSprite>();
            sprite.collection = StaticCollections.AbominationMiscCollection;
            sprite.SetSprite(StaticCollections.AbominationMiscCollection.GetSpriteIdByName("Teeth_Withdraw_001"));

            prefab.layer = LayerMask.NameToLayer("FG_Critical");

            var animator = prefab.AddComponent<tk2dSpriteAnimator>();
            animator.library = StaticCollections.AbominationMiscAnimation;
            animator.playAutomatically = false;

            var body = prefab.AddComponent<SpeculativeRigidbody>();

            body.PixelColliders = new List<PixelCollider>()
            {
                new PixelCollider()
                {
                    // An offset of -16 with width 32 spans 16 pixels on either side of the origin
                    // and 48 pixels up, on the PlayerHitBox layer.
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.PlayerHitBox,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = -16,
                    ManualOffsetY = 0,
                    ManualWidth = 32,
                    ManualHeight = 48,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0
                }
            };
            var module = prefab.AddComponent<FleshSpikeBehavior>();
            module.animator = animator;

            Alexandria.DungeonAPI.StaticReferences.customObjects.Add("exb:fleshSpike", prefab);
        }

        /// <summary>
        /// Marks a spot that can hold a bomb. A bomb linked to it through Pos clears Occupied when
        /// it falls.
        /// </summary>
        public class PotentialFleshBallPosition : MonoBehaviour
        {
            public bool Occupied = false;
        }

        /// <summary>
        /// Marks a boss position. type says which of the three placements it is, and it defaults to
        /// DOWN.
        /// </summary>
        public class PotentialAbominationPosition : MonoBehaviour
        {
            public enum Type
            {
                DOWN,
                LEFT,
                RIGHT,
            }

            public Type type = Type.DOWN;
        }

        /// <summary>
        /// Marks a flesh monster spot and carries its own Occupied flag.
        /// </summary>
        public class PotentialFleshMonsterPosition : MonoBehaviour
        {
            public bool Occupied = false;
        }

        /// <summary>
        /// Links the hanging sprite, the drop controller and the orb, and drops the orb when
        /// FleshFall is broadcast.
        /// </summary>
        public class FleshBombController : MonoBehaviour
        {
            public tk2dBaseSprite sprite;
            public tk2dSpriteAnimator animator;
            public HangingObjectController Controller;
            public tk2dSprite Child;
            public PotentialFleshBallPosition Pos;

            public void Start()
            {
                // Sets the hanging sprite ten units off the ground for depth sorting, then calls
                // its Awake again directly.
                sprite.HeightOffGround = 10f;
                sprite.Awake();
                // The orb stays invisible until Call shows it at the moment of the drop.
                Child.renderer.enabled = false;
                
                // The orb is placed at the hanging sprite's bottom centre in world space. It is
                // then moved half a unit left and six units down in local space; the six matches
                // startingHeight 6.
                Child.transform.position = sprite.WorldBottomCenter;
                Child.transform.localPosition += new Vector3(-0.5f, -6f);

                // Does the controller's setup by hand: it caches where the orb starts, lifts it by
                // m_currentHeight above that spot, sets it one above that height off the ground,
                // and refreshes its depth.
                Controller.m_objectTransform = Controller.objectSprite.transform;
                Controller.m_cachedStartingPosition = Controller.m_objectTransform.position;
                Controller.objectSprite.HeightOffGround = Controller.m_currentHeight + 1f;
                Controller.m_objectTransform.position = Controller.m_cachedStartingPosition + new Vector3(0f, Controller.m_currentHeight);
                Controller.objectSprite.UpdateZDepth();

                // On break: a burst sound, a poison circle of radius 4.5 spread over half a
                // second, and the push-only GoeyBlast. Both the circle and the blast are centred
                // half a unit up and right of the orb's transform. They come on top of the
                // 3.4-radius pool the MinorBreakable drops itself.
                Child.GetComponent<MinorBreakable>().OnBreak += delegate
                {
                    AkSoundEngine.PostEvent("Play_BOSS_blobulord_burst_01", Child.gameObject);

                    DeadlyDeadlyGoopManager GM = GetGoopManagerForGoopType(GoopUtility.PoisonDef);
                    GM.TimedAddGoopCircle(Child.transform.position + new Vector3(0.5f, 0.5f), 4.5f, 0.5f);

                    Exploder.Explode((Child.transform.position + new Vector3(0.5f, 0.5f)), RoomObjects_ParasiticAbomination.GoeyBlast, Vector2.zero);
                };

                // Every bomb registers for the same message, so one FleshFall broadcast drops
                // every bomb still registered.
                GlobalMessageRadio.RegisterObjectToRadio(gameObject, new List<string>()
                {
                    "FleshFall"
                }, Call);
            }

            public void Call(GameObject self, string Message)
            {
                // Skips the drop if the orb or this object is already gone.
                if (Child != null && gameObject != null)
                {
                    Child.renderer.enabled = true;
                    animator.Play("fleshball_release");
                    Controller.StartCoroutine(Controller.Fall());

                    // Frees the linked position so another bomb can take it. Pos is null unless
                    // something assigned it.
                    if (Pos)
                        Pos.Occupied = false;

                    // A warning marker appears a quarter unit right of and six units below the
                    // orb, and is destroyed after one second.
                    GameObject fx = UnityEngine.Object.Instantiate<GameObject>(WarningImpactVFX, Child.transform.PositionVector2() + new Vector2(0.25f, -6f), Quaternion.identity);
                    UnityEngine.Object.Destroy(fx, 1f);
                    var fxAnimator = fx.GetComponent<tk2dSpriteAnimator>();
                    if (fxAnimator != null)
                    {
                        // Lets the marker animate when time is scaled, during boss intros and
                        // while offscreen.
                        fxAnimator.ignoreTimeScale = true;
                        fxAnimator.AlwaysIgnoreTimeScale = true;
                        fxAnimator.AnimateDuringBossIntros = true;
                        fxAnimator.alwaysUpdateOffscreen = true;
                        fxAnimator.playAutomatically = true;
                    }
                }
            }
        }

        public class FleshSpikeBehavior : MonoBehaviour
        {
            public tk2dSpriteAnimator animator;

            public void Start()
            {
                // All spikes listen for the same message, so one broadcast retracts them all.
                GlobalMessageRadio.RegisterObjectToRadio(gameObject, new List<string>()
                {
                    "RetractFleshSpikes"
                }, OnCall);
            }

            public void OnCall(GameObject self, string message)
            {
                // Invoke finds Delay by name, so renaming Delay breaks the retraction. Each spike
                // draws its own wait between 4 and 6.1 seconds, so the spikes withdraw at
                // staggered times.
                Invoke("Delay", UnityEngine.Random.Range(4f, 6.1f));
            }

            public void Delay()
            {
                animator.AnimateDuringBossIntros = true;
                animator.ignoreTimeScale = true;
                // Plays the withdraw clip with time scale ignored, keeps it running through boss
                // intros, then destroys the spike.
                animator.PlayAndDestroyObject("spike_withdraw");
            }
        }
    }
}
