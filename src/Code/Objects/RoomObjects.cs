/*
 * Builds the prefabs for a wooded room: stump sprites, debris pieces, placeholder markers, a bush
 * that can hide a sniper gun, a tree that can turn into a heavy gunner, and a lit campfire. Init
 * has to run its steps in order, because InitBush and InitTree copy the static debris lists into
 * shard clusters and point their break effects at the stump prefabs as they build. At runtime the
 * Bush and Tree components listen on GlobalMessageRadio. "TheWorldBurns" swaps either one to burnt
 * art and debris; a tree then grows into an armed heavy form, and a bush blows up its sniper if
 * the sniper is out. Shared prefabs and lists sit in static fields, while each placed object
 * drives its own Update loop and coroutines through instance flags.
 */
using System;
using Alexandria.ItemAPI;
using DirectionType = DirectionalAnimation.DirectionType;
using OtherTools;
using System.Collections;
using System.Collections.Generic;
using Alexandria.DungeonAPI;
using ExpandTheGungeon.ExpandPrefab;
using ItemAPI;
using ExpandTheGungeon.SharedMethods;
using Alexandria.EnemyAPI;
using HutongGames.PlayMaker;
using Alexandria.PrefabAPI;
using UnityEngine;
using Random = System.Random;

namespace ExpandBosses.Code.Objects 
{
    /// <summary>
    /// Static holder for every prefab and debris list in this file; Init fills the fields and the
    /// nested components read them afterwards.
    /// </summary>
    public class RoomObjects 
    {
        // Prefabs
        public static GameObject TreePrefab;
        /// <summary>
        /// Set from the return values of InitBush and InitTree; each prefab is also registered in
        /// StaticReferences.customObjects under its own key.
        /// </summary>
        public static GameObject BushPrefab;

        /// <summary>
        /// Taken from the medium jungle tree's break effects (second object of the first complex);
        /// InitBush and OnBurn reuse that same entry, and Tree instantiates this object when it
        /// breaks or explodes.
        /// </summary>
        public static GameObject TreeBreakPoof;
        /// <summary>
        /// The unburnt bush stump is the persistent break effect of a fresh bush; OnBurn puts
        /// Bush_Stump_Burnt in its place.
        /// </summary>
        public static GameObject Bush_Stump;

        /// <summary>
        /// The burnt stump prefabs are assigned by the OnBurn handlers, so a bush or tree broken
        /// after burning leaves these behind instead.
        /// </summary>
        public static GameObject Bush_Stump_Burnt;
        /// <summary>
        /// Stump left by an unburnt tree; InitTree uses it as the tree's break effect.
        /// </summary>
        public static GameObject Tree_Stump;
        public static GameObject Tree_Stump_Burnt;

        /// <summary>
        /// Returned by InitCampfire and stored here as well as under the "bonfire" key.
        /// </summary>
        public static GameObject Campfire;

        // Debris Lists
        public static List<DebrisObject> Branch_Unburnt_Debris = new List<DebrisObject>();
        /// <summary>
        /// Each list holds one debris prefab per numbered sprite, filled by InitDebris; shard
        /// clusters copy them with ToArray, so a list must be filled before the cluster that reads
        /// it is built.
        /// </summary>
        public static List<DebrisObject> Branch_Burnt_Debris = new List<DebrisObject>();

        /// <summary>
        /// Light unburnt leaves are filled here alongside the dark set, which is the one the bush
        /// and tree break clusters use.
        /// </summary>
        public static List<DebrisObject> Leaves_Unburnt_Debris = new List<DebrisObject>();
        public static List<DebrisObject> Leaves_Unburnt_Dark_Debris = new List<DebrisObject>();
        /// <summary>
        /// Burnt leaves are burst once at the moment a bush or tree burns, not on its later break.
        /// </summary>
        public static List<DebrisObject> Leaves_Burnt_Debris = new List<DebrisObject>();
        
        /// <summary>
        /// Thrown out once, when a burnt tree finishes its heavy spawn in DoWait.
        /// </summary>
        public static List<DebrisObject> Branch_Heavy_Debris = new List<DebrisObject>();
        
        /// <summary>
        /// Metal pieces are added to break clusters whenever a bush has its sniper out or a tree
        /// has turned heavy.
        /// </summary>
        public static List<DebrisObject> Metal_Gib_Debris = new List<DebrisObject>();

        /// <summary>
        /// Entry point that builds everything; the order of the calls below matters.
        /// </summary>
        public static void Init()
        {
            // Read first, so the break poof is in place before any tree component can use it.
            TreeBreakPoof = ExpandPrefabs.ExpandJungleTree_Medium.GetComponent<MajorBreakable>().breakVfx.effects[0].effects[1].effect;
            // Registers the two marker prefabs; no other step depends on them.
            InitPotentialPositionObjects();
            // Debris has to exist before InitBush and InitTree, which take ToArray snapshots of
            // these lists; a list that was still empty at that point would leave its cluster empty
            // for good.
            InitDebris();
            // Stumps come before the bush and tree because their break VFX store the stump field
            // values at build time; a null field here would stay null in those pools.
            InitStumps();
            BushPrefab = InitBush();
            TreePrefab = InitTree();
            // The campfire uses none of the shared lists, so its place in the order doesn't
            // matter.
            Campfire = InitCampfire();
        }

        /// <summary>
        /// Has no members; only its presence on an object marks a spot, and the two markers are
        /// told apart by which class is attached.
        /// </summary>
        public class PotentialTreePosition : MonoBehaviour
        {
            
        }
        /// <summary>
        /// Same empty marker pattern as PotentialTreePosition, for bushes.
        /// </summary>
        public class PotentialBushPosition : MonoBehaviour
        {
            
        }

        /// <summary>
        /// Builds four sprite-only prefabs from VoltigoonsCollection by sprite name; they have no
        /// collider or breakable, so the stump left behind is scenery.
        /// </summary>
        public static void InitStumps()
        {
            Tree_Stump = PrefabBuilder.BuildObject("Tree_Stump");
            var StumpSprite = Tree_Stump.AddComponent<tk2dSprite>();
            StumpSprite.SetSprite(StaticCollections.VoltigoonsCollection, StaticCollections.VoltigoonsCollection.GetSpriteIdByName("tree_stump_001"));
            
            Tree_Stump_Burnt = PrefabBuilder.BuildObject("Tree_Stump_Burnt");
            var BurntStumpSprite = Tree_Stump_Burnt.AddComponent<tk2dSprite>();
            BurntStumpSprite.SetSprite(StaticCollections.VoltigoonsCollection, StaticCollections.VoltigoonsCollection.GetSpriteIdByName("burnt_tree_stump_001"));

            Bush_Stump = PrefabBuilder.BuildObject("Bush_Stump");
            var BushStumpSprite = Bush_Stump.AddComponent<tk2dSprite>();
            BushStumpSprite.SetSprite(StaticCollections.VoltigoonsCollection, StaticCollections.VoltigoonsCollection.GetSpriteIdByName("bush_stump_001"));
            
            Bush_Stump_Burnt = PrefabBuilder.BuildObject("Bush_Stump_Burnt");
            var BurntBushStumpSprite = Bush_Stump_Burnt.AddComponent<tk2dSprite>();
            BurntBushStumpSprite.SetSprite(StaticCollections.VoltigoonsCollection, StaticCollections.VoltigoonsCollection.GetSpriteIdByName("burnt_bush_stump_001"));
        }
        
        /// <summary>
        /// Each marker is an empty built object carrying one marker component, registered under its
        /// "exb:" key.
        /// </summary>
        public static void InitPotentialPositionObjects()
        {
            GameObject PotTree = PrefabBuilder.BuildObject("Potential Tree");
            PotTree.AddComponent<PotentialTreePosition>();
            StaticReferences.customObjects.Add("exb:potential_tree", PotTree);
            
            GameObject PotBush = PrefabBuilder.BuildObject("Potential Bush");
            PotBush.AddComponent<PotentialBushPosition>();
            StaticReferences.customObjects.Add("exb:potential_bush", PotBush);
        }

        /// <summary>
        /// Solid pieces (branches, heavy gibs, metal) get the impact sound and the fast-spinning
        /// setup, while leaves are built as wafting debris with no sound. Calling this again
        /// appends a second copy of every piece, since each line adds to a list.
        /// </summary>
        public static void InitDebris()
        {
            Branch_Unburnt_Debris.Add(ReturnPrefabbedDebris("branches_001", false, "Play_FS_bone_step_01"));
            Branch_Unburnt_Debris.Add(ReturnPrefabbedDebris("branches_002", false, "Play_FS_bone_step_01"));
            Branch_Unburnt_Debris.Add(ReturnPrefabbedDebris("branches_003", false, "Play_FS_bone_step_01"));
            Branch_Unburnt_Debris.Add(ReturnPrefabbedDebris("branches_004", false, "Play_FS_bone_step_01"));
            Branch_Unburnt_Debris.Add(ReturnPrefabbedDebris("branches_005", false, "Play_FS_bone_step_01"));
            
            Branch_Burnt_Debris.Add(ReturnPrefabbedDebris("branches_burnt_001", false, "Play_FS_bone_step_01"));
            Branch_Burnt_Debris.Add(ReturnPrefabbedDebris("branches_burnt_002", false, "Play_FS_bone_step_01"));
            Branch_Burnt_Debris.Add(ReturnPrefabbedDebris("branches_burnt_003", false, "Play_FS_bone_step_01"));
            Branch_Burnt_Debris.Add(ReturnPrefabbedDebris("branches_burnt_004", false, "Play_FS_bone_step_01"));
            Branch_Burnt_Debris.Add(ReturnPrefabbedDebris("branches_burnt_005", false, "Play_FS_bone_step_01"));
            
            // Seven heavy pieces, thrown in a single burst by DoWait with a very low rotation
            // multiplier.
            Branch_Heavy_Debris.Add(ReturnPrefabbedDebris("burnt_heavy_appear_gibs_001", false, "Play_FS_bone_step_01"));
            Branch_Heavy_Debris.Add(ReturnPrefabbedDebris("burnt_heavy_appear_gibs_002", false, "Play_FS_bone_step_01"));
            Branch_Heavy_Debris.Add(ReturnPrefabbedDebris("burnt_heavy_appear_gibs_003", false, "Play_FS_bone_step_01"));
            Branch_Heavy_Debris.Add(ReturnPrefabbedDebris("burnt_heavy_appear_gibs_004", false, "Play_FS_bone_step_01"));
            Branch_Heavy_Debris.Add(ReturnPrefabbedDebris("burnt_heavy_appear_gibs_005", false, "Play_FS_bone_step_01"));
            Branch_Heavy_Debris.Add(ReturnPrefabbedDebris("burnt_heavy_appear_gibs_006", false, "Play_FS_bone_step_01"));
            Branch_Heavy_Debris.Add(ReturnPrefabbedDebris("burnt_heavy_appear_gibs_007", false, "Play_FS_bone_step_01"));

            // Dark leaves make up the leaf cluster of both the fresh bush and the fresh tree.
            Leaves_Unburnt_Dark_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_dark_001", true));
            Leaves_Unburnt_Dark_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_dark_002", true));
            Leaves_Unburnt_Dark_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_dark_003", true));
            Leaves_Unburnt_Dark_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_dark_004", true));
            Leaves_Unburnt_Dark_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_dark_005", true));
            
            Leaves_Unburnt_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_001", true));
            Leaves_Unburnt_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_002", true));
            Leaves_Unburnt_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_003", true));
            Leaves_Unburnt_Debris.Add(ReturnPrefabbedDebris("leaves_unburnt_004", true));

            // Four burnt leaf sprites, burst at burn time by both OnBurn handlers.
            Leaves_Burnt_Debris.Add(ReturnPrefabbedDebris("leaves_burnt_001", true));
            Leaves_Burnt_Debris.Add(ReturnPrefabbedDebris("leaves_burnt_002", true));
            Leaves_Burnt_Debris.Add(ReturnPrefabbedDebris("leaves_burnt_003", true));
            Leaves_Burnt_Debris.Add(ReturnPrefabbedDebris("leaves_burnt_004", true));
            
            // Metal Gibs
            Metal_Gib_Debris.Add(ReturnPrefabbedDebris("metal_gibs_001", false, "Play_FS_bone_step_01"));
            // Seven metal pieces, sharing the solid-debris setup and the same impact sound as the
            // branches.
            Metal_Gib_Debris.Add(ReturnPrefabbedDebris("metal_gibs_002", false, "Play_FS_bone_step_01"));
            Metal_Gib_Debris.Add(ReturnPrefabbedDebris("metal_gibs_003", false, "Play_FS_bone_step_01"));
            Metal_Gib_Debris.Add(ReturnPrefabbedDebris("metal_gibs_004", false, "Play_FS_bone_step_01"));
            Metal_Gib_Debris.Add(ReturnPrefabbedDebris("metal_gibs_005", false, "Play_FS_bone_step_01"));
            Metal_Gib_Debris.Add(ReturnPrefabbedDebris("metal_gibs_006", false, "Play_FS_bone_step_01"));
            Metal_Gib_Debris.Add(ReturnPrefabbedDebris("metal_gibs_007", false, "Play_FS_bone_step_01"));
        }
        
        /// <summary>
        /// Builds the bush prefab: a sprite, an animator, a box collider, a four-way AIAnimator
        /// left disabled, a MajorBreakable with branch and leaf shards, an unparented sniper-gun
        /// prefab, a one-entry bullet bank and the Bush controller that ties these together.
        /// </summary>
        public static GameObject InitBush()
        {
            var Prefab = PrefabBuilder.BuildObject("Voltigunner Bush");
            var Sprite = Prefab.AddComponent<tk2dSprite>();
            Sprite.SetSprite(StaticCollections.VoltigoonsCollection, StaticCollections.VoltigoonsCollection.GetSpriteIdByName("voltigunner_sniper_spawn_001"));
            // This prefab value is replaced on each instance by Start, which sets the height to
            // -0.5.
            Sprite.HeightOffGround = -20;
            var animator = Prefab.AddComponent<tk2dSpriteAnimator>();
            animator.Library = StaticCollections.VoltigoonsAnimation;
            // Nothing plays on its own; the first clip is "sniperSpawn", started by SpawnSniper.
            animator.playAutomatically = false;
            var abody = Prefab.AddComponent<SpeculativeRigidbody>();
            // One manual box collider on the HighObstacle layer, 28 by 32 pixels, offset by (-12,
            // -8) pixels from the origin; at 16 pixels per unit that is 1.75 by 2 units.
            abody.PixelColliders = new List<PixelCollider>()
            {
                new PixelCollider {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.HighObstacle,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = -12,
                    ManualOffsetY = -8,
                    ManualWidth = 28,
                    ManualHeight = 32,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                }
            };
            // Static facing with four cardinal idle clips; Update later sets FacingDirection so
            // the matching clip shows. It is disabled here and enabled by DoSpawn, so the bush
            // shows its plain sprite until the sniper appears.
            var aiAnimator = Prefab.AddComponent<AIAnimator>();
            aiAnimator.facingType = AIAnimator.FacingType.Static;
            aiAnimator.HitType = AIAnimator.HitStateType.Basic;
            aiAnimator.IdleAnimation = new DirectionalAnimation {
                AnimNames = new string[] {
                    "sniper_idle_back",
                    "sniper_idle_right",
                    "sniper_idle_front",
                    "sniper_idle_left"
                },
                Flipped = new DirectionalAnimation.FlipType[4],
                Prefix = "idle",
                Type = DirectionalAnimation.DirectionType.FourWayCardinal
            };
            // Locking the facing means the animator takes its direction from FacingDirection,
            // which Bush.Update writes each frame while sniping.
            aiAnimator.LockFacingDirection = true;
            aiAnimator.enabled = false;
            // HitPoints is set again further down, and that later value is the one the prefab
            // keeps.
            var breakable = Prefab.AddComponent<MajorBreakable>();
            breakable.HitPoints = 15;
            breakable.HandlePathBlocking = true;
            breakable.specRigidbody = abody;
            // Creates a child point named "StumpSpawn" one unit to the right of the origin; break
            // effects are placed there.
            breakable.breakVfxParent = Toolbox.GenerateTransformPoint(Prefab.gameObject, new Vector2(1f, 0f), "StumpSpawn");
            breakable.spawnShards = true;
            // A fresh break throws 3 to 6 branches with strong force and 12 to 20 dark leaves with
            // almost none, so the leaves drift while the branches fly.
            breakable.shardClusters = new ShardCluster[]
            {
                new ShardCluster {
                    clusterObjects = Branch_Unburnt_Debris.ToArray(),
                    rotationMultiplier = 3f,
                    minFromCluster = 3,
                    maxFromCluster = 6,
                    forceMultiplier = 10f,
                },
                new ShardCluster {
                    clusterObjects = Leaves_Unburnt_Dark_Debris.ToArray(),
                    rotationMultiplier = 1f,
                    minFromCluster = 12,
                    maxFromCluster = 20,
                    forceMultiplier = 0.1f,
                }
            };
            // BURST with distributeShards spreads the pieces around the bush rather than sending
            // them in one direction.
            breakable.shardBreakStyle  = MinorBreakable.BreakStyle.BURST;
            breakable.distributeShards = true;
            // The bush ends with 45 hit points and needs at least 2 hits to break.
            breakable.HitPoints = 45;
            breakable.MinHits = 2;
            // Each instance overrides this to 1 in Start.
            breakable.EnemyDamageOverride = -1;
            // Shard speeds of 0.01 to 0.03 of the hit's force keep the burst close to the bush.
            breakable.minShardPercentSpeed = 0.01f;
            breakable.maxShardPercentSpeed = 0.03f;
            // Break effect has two parts: the stump, which is orphaned and persists on death so it
            // stays after the bush object is destroyed, and the shared jungle-tree poof.
            breakable.breakVfx = new VFXPool() {
                type = VFXPoolType.All,
                effects = new VFXComplex[]
                {
                    new VFXComplex()
                    {
                        effects =
                            new[]
                            {
                                new VFXObject
                                {
                                    // Reads Bush_Stump as it is now, which is why InitStumps runs
                                    // before InitBush.
                                    effect = Bush_Stump,
                                    alignment = VFXAlignment.NormalAligned,
                                    attached = true,
                                    destructible = false,
                                    orphaned = true,
                                    persistsOnDeath = true,
                                    usesZHeight = true,
                                    zHeight = -1
                                },
                                ExpandPrefabs.ExpandJungleTree_Medium.GetComponent<MajorBreakable>().breakVfx.effects[0].effects[1],
                            }
                    }
                }
            };
            
            // Initializing the Sniper
            GameObject sniper = PrefabBuilder.BuildObject("Voltigunner SniperGun");
            // The sniper gun is its own prefab, not a child of the bush; DoSpawn instantiates it,
            // and it moves on its own transform.
            var snipersprite = sniper.AddComponent<tk2dSprite>();
            snipersprite.SetSprite(StaticCollections.WeaponCollection, StaticCollections.WeaponCollection.GetSpriteIdByName("voltigunner_sniper_gun_001"));
            var snipersprite_animator = sniper.AddComponent<tk2dSpriteAnimator>();
            snipersprite_animator.library = StaticCollections.WeaponAnimation;
            // The gun plays its "sniper_idle" clip by itself as soon as an instance exists.
            snipersprite_animator.defaultClipId = StaticCollections.WeaponAnimation.GetClipIdByName("sniper_idle");
            snipersprite_animator.playAutomatically = true;
            // One entry, copied by name from another enemy's bullet bank; DoAttack fires
            // Bullets[0], so this order has to stay.
            var bank = Prefab.AddComponent<AIBulletBank>();
            bank.Bullets = new List<AIBulletBank.Entry>()
            {
                EnemyDatabase.GetOrLoadByGuid("31a3ea0c54a745e182e22ea54844a82d").bulletBank.GetBullet("sniper")
            };

            // The controller gets direct references to the components built above instead of
            // looking them up at runtime.
            var bushController = Prefab.AddComponent<Bush>();
            bushController.sprite = Sprite;
            bushController.animator = animator;
            bushController.body = abody;
            bushController.breakable = breakable;
            bushController.aIAnimator = aiAnimator;
            bushController.sniper = sniper;
            bushController.bank = bank;
            
            // Only the visual effect of the first projectile's explosion of that gun is kept; Bush
            // instantiates it and destroys it after 2 seconds, with no damage involved.
            bushController.ExplosionPrefab = (PickupObjectDatabase.GetById(601) as Gun).DefaultModule.projectiles[0].GetComponent<ExplosiveModifier>().explosionData.effect;
            // First muzzle-flash effect of that gun, shown by DoAttack at the gun's position and
            // angle.
            bushController.muzzleFlashPrefab = (PickupObjectDatabase.GetById(370) as Gun).muzzleFlashEffects.effects[0].effects[0].effect;

            // Registered under "_bush" as well as being returned to Init.
            StaticReferences.customObjects.Add("_bush", Prefab);
            return  Prefab;
        }

        /// <summary>
        /// Wraps one named sprite as a debris prefab. When isWaft is true, the piece is wafting
        /// debris that spins slowly (60 ± 30) and lives 4 to 10 seconds after a 0.3 to 0.7 second
        /// burst. Otherwise it is plain debris spinning fast (600 ± 200) with an inertial mass of
        /// 1.2. ImpactSound defaults to null, which the leaf calls rely on.
        /// </summary>
        private static DebrisObject ReturnPrefabbedDebris(string spriteName, bool isWaft, string ImpactSound = null)
        {
            var Prefab = PrefabBuilder.BuildObject("Bush Debris: " + spriteName);
            var Sprite = Prefab.AddComponent<tk2dSprite>();
            Sprite.SetSprite(StaticCollections.VoltigoonsCollection, StaticCollections.VoltigoonsCollection.GetSpriteIdByName(spriteName));

            DebrisObject debrisObject = null;
            if (isWaft)
            {
                debrisObject = Prefab.AddComponent<WaftingDebrisObject>();
                // The cast gives access to fields that exist on WaftingDebrisObject, such as the
                // lifespan and burst duration.
                var Debris = debrisObject as WaftingDebrisObject;
                Debris.angularVelocity = 60;
                Debris.angularVelocityVariance = 30;
                Debris.accurateDebris = false;
                Debris.canRotate = true;
                Debris.lifespanMin = 4;
                Debris.lifespanMax = 10;
                Debris.initialBurstDuration = new Vector2(0.3f, 0.7f);
            }
            else
            {
                debrisObject = Prefab.AddComponent<DebrisObject>();
                debrisObject.angularVelocity = 600;
                debrisObject.angularVelocityVariance = 200;
                debrisObject.inertialMass = 1.2f;
            }
            // Set after either branch, so both debris kinds carry the same sound field; leaves
            // pass null.
            debrisObject.audioEventName = ImpactSound;
            return debrisObject;
        }


        /// <summary>
        /// Bush lifecycle. "Sniperaa" calls SpawnSniper, which starts DoSpawn: a 2 second wait,
        /// then the gun slides out over 0.5 seconds and isSniping is set. From then on Update turns
        /// the gun toward the player and counts Cooldown down to start DoAttack. "TheWorldBurns"
        /// sets isBurnt, which ends every one of these loops.
        /// </summary>
        public class Bush : MonoBehaviour
        {
            public tk2dBaseSprite sprite;
            public tk2dSpriteAnimator animator;
            public SpeculativeRigidbody body;
            public MajorBreakable breakable;
            /// <summary>
            /// Set once in OnBurn and never cleared; it blocks SpawnSniper and aborts DoSpawn,
            /// DoAttack and the aiming in Update.
            /// </summary>
            private bool isBurnt = false;
            /// <summary>
            /// True from the end of DoSpawn until a burn; it gates aiming and attacking, and it
            /// decides whether breaking or burning plays an explosion.
            /// </summary>
            private bool isSniping = false;
            public AIAnimator aIAnimator;
            public GameObject sniper;
            /// <summary>
            /// Animator of the spawned gun. It is null until DoSpawn creates it, and the Unity bool
            /// checks used on it treat a destroyed gun as absent.
            /// </summary>
            private tk2dSpriteAnimator sniperInst;
            public AIBulletBank bank;
            
            public GameObject muzzleFlashPrefab;
            public GameObject ExplosionPrefab;

            /// <summary>
            /// Seconds until the next attack; while DoAttack runs it holds 3600 so that Update
            /// can't start another one.
            /// </summary>
            private float Cooldown = 0f;
            
            /// <summary>
            /// Aim in degrees, shared by Update, DoAttack and DoRayCast for the gun rotation, laser
            /// direction and shot direction.
            /// </summary>
            public float CurrentAngle = 0f;
            /// <summary>
            /// Left null at Start unless set from outside; Update fills it with BestActivePlayer
            /// once sniping.
            /// </summary>
            public PlayerController currentPlayer;

            public bool isFake = false;

            /// <summary>
            /// Set during the last half second of aiming so the aim stops turning before the shot;
            /// cleared when DoAttack finishes.
            /// </summary>
            private bool Stop = false;

            /// <summary>
            /// Current laser sight, kept here so that a break or burn in the middle of an attack
            /// can destroy it.
            /// </summary>
            private GameObject laser;

            public void Start()
            {
                // Integer Range excludes its maximum, so the first cooldown is 3, 4 or 5 seconds.
                Cooldown = UnityEngine.Random.Range(3, 6);
                
                // With currentPlayer still null, PlayerAngle returns 0, so the aim starts pointing
                // right.
                CurrentAngle = PlayerAngle;
                // Both messages go to OnBurn, which switches on the message text.
                GlobalMessageRadio.RegisterObjectToRadio(base.gameObject, new List<string>()
                {
                    "TheWorldBurns",
                    "Sniperaa",
                }, OnBurn);
                
                // Rebuilds the rigidbody at the instance's placed position.
                body.Reinitialize();
                breakable.EnemyDamageOverride = 1;
                
                // On break, clean up what the bush owns outside itself (laser, gun), play the
                // explosion if armed, then destroy the bush.
                breakable.OnBreak += delegate()
                {
                    if (laser != null)
                    {
                        Destroy(laser);
                    }

                    // The explosion is only a visual prefab, shown when the sniper was out.
                    if (isSniping)
                    {
                        GameObject boom = Instantiate(ExplosionPrefab, base.transform.position, Quaternion.identity);
                        Destroy(boom.gameObject, 2f);
                    }
                    
                    // Actually Break Stuff
                    
                    if (aIAnimator.enabled)
                    {
                        // Stopping the animator as well keeps the sniper clip from playing on
                        // during the break.
                        aIAnimator.enabled = false;
                        animator.Stop();
                    }
                    
                    AkSoundEngine.PostEvent("Play_WPN_trashgun_impact_01", base.gameObject);
                    // The collider is turned off right away so the breaking bush stops blocking
                    // movement and shots.
                    body.enabled = false;

                    // The gun is not a child of the bush, so destroying the bush alone would leave
                    // it floating in place.
                    if (sniperInst)
                    {
                        Destroy(sniperInst.gameObject);
                    }
                    
                    Destroy(base.gameObject);
                };
                
                // Both the property and its backing field are set, then Awake is called again so
                // the sprite picks up the new height and perpendicular setting.
                sprite.HeightOffGround = -0.5f;
                sprite.m_heightOffGround = -0.5f;
                sprite.IsPerpendicular = true;
                sprite.Awake();
            }
            
            /// <summary>
            /// Arms the bush: ignored once burnt, it swaps in break clusters that add 7 to 12 metal
            /// gibs, then starts the timed spawn and its clip together.
            /// </summary>
            public void SpawnSniper()
            {
                if (isBurnt) { return; }
                if (breakable == null) { return; }

                breakable.shardClusters = new ShardCluster[]
                {
                    new ShardCluster {
                        clusterObjects = Branch_Unburnt_Debris.ToArray(),
                        rotationMultiplier = 3f,
                        minFromCluster = 3,
                        maxFromCluster = 6,
                        forceMultiplier = 10f,
                    },
                    new ShardCluster {
                        clusterObjects = Leaves_Unburnt_Dark_Debris.ToArray(),
                        rotationMultiplier = 1f,
                        minFromCluster = 12,
                        maxFromCluster = 20,
                        forceMultiplier = 0.1f,
                    },
                    new ShardCluster {
                        clusterObjects = Metal_Gib_Debris.ToArray(),
                        rotationMultiplier = 3f,
                        minFromCluster = 7,
                        maxFromCluster = 12,
                        forceMultiplier = 0.5f,
                    }
                };
                
                StartCoroutine(DoSpawn());
                animator.Play("sniperSpawn");
            }

            /// <summary>
            /// The first block keeps the gun sprite upright whenever a gun exists; the rest runs
            /// only while sniping and not burnt.
            /// </summary>
            public void Update()
            {
                if (sniperInst)
                {
                    sniperInst.gameObject.transform.rotation = Quaternion.Euler(0, 0, CurrentAngle);

                    // eulerAngles.z is normalized to 0–360, so "left" means strictly between 90
                    // and 270; an aim of 180 counts as left, while -90 reads as 270 and does not.
                    bool pointsLeft = sniperInst.transform.localRotation.eulerAngles.z > 90 &&
                                sniperInst.transform.localRotation.eulerAngles.z < 270;


                    // FlipY is toggled only when the side changes, so the half-height offset is
                    // applied once per switch and not every frame. While sniping, the position set
                    // further down replaces these shifts in the same frame.
                    if (pointsLeft && !sniperInst.sprite.FlipY)
                    {
                        sniperInst.transform.localPosition += new Vector3(0, sniperInst.sprite.GetUntrimmedBounds().extents.y, 0); 
                        sniperInst.sprite.FlipY = true;
                    }
                    else if(!pointsLeft && sniperInst.sprite.FlipY)
                    {
                        sniperInst.sprite.FlipY = false;
                        sniperInst.transform.localPosition -= new Vector3(0, sniperInst.sprite.GetUntrimmedBounds().extents.y, 0);
                        sniperInst.transform.localPosition = sniperInst.transform.localPosition.WithY(-sniperInst.transform.localPosition.y);
                    }
                }

                // Until DoSpawn completes, nothing below runs.
                if (!isSniping)
                {
                    return;
                }

                if (isBurnt)
                {
                    return;
                }
                
                // The player is picked once, and later frames reuse that choice.
                if (currentPlayer == null)
                {
                    currentPlayer = GameManager.Instance.BestActivePlayer;
                }

                if (!Stop)
                {
                    // MoveTowardsAngle takes the shorter way around at up to 360 degrees per
                    // second; at 60 frames per second that is about 6 degrees a frame, so a turn
                    // of 90 degrees takes a quarter second.
                    CurrentAngle = Mathf.MoveTowardsAngle(CurrentAngle, PlayerAngle, 360 * BraveTime.DeltaTime);   
                }
                // Picks which of the four cardinal idle clips the bush shows.
                aIAnimator.FacingDirection = CurrentAngle;

                if (sniperInst)
                {
                    // Keeps the gun 2/16 of a unit (2 pixels) out from the sprite center along the
                    // aim.
                    sniperInst.transform.position = sprite.WorldCenter + Toolbox.GetUnitOnCircle(CurrentAngle, 2f/16);
                }

                // Counts down only while sniping; during an attack it counts down from the 3600
                // sentinel, and DoAttack overwrites it before it gets anywhere near zero.
                if (Cooldown > 0)
                {
                    Cooldown -= BraveTime.DeltaTime;
                }


                // The sentinel is set before the coroutine starts, so the next frame sees a large
                // value and won't start a second attack.
                if (Cooldown <= 0)
                {
                    Cooldown = 3600;
                    StartCoroutine(DoAttack());
                }
            }
            
            /// <summary>
            /// Angle in degrees from the bush sprite center to the player; for example, a player at
            /// (+3, +3) from the center gives 45. It returns 0 when no player is set.
            /// </summary>
            public float PlayerAngle
            {
                get
                {

                    if (currentPlayer == null)
                    {
                        return 0;
                    }
                    return (currentPlayer.transform.PositionVector2() - sprite.WorldCenter).ToAngle();
                }
            }

            /// <summary>
            /// Two timed phases: a 2 second hidden wait, then the gun slides out over 0.5 seconds;
            /// either phase aborts if the bush is gone or burnt, and isSniping stays false in that
            /// case.
            /// </summary>
            public IEnumerator DoSpawn()
            {
                
                float elapsed = 0f;
                while (elapsed < 2f)
                {

                    // Stops the loop if the bush object no longer exists.
                    if (base.gameObject == null)
                    {
                        yield break;
                    }
                    
                    if (isBurnt)
                    {
                        yield break;
                    }
                    
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }

                
                AkSoundEngine.PostEvent("Play_WPN_elephantgun_reload_01", base.gameObject);
                
                // The AIAnimator was disabled in the prefab, so it is enabled and started here
                // before it plays its idle.
                aIAnimator.enabled = true;
                aIAnimator.Start();
                aIAnimator.LockFacingDirection = true;
                aIAnimator.Play("idle");
                
                // Spawned unparented at the sprite center; Update and the loop below place it from
                // then on.
                sniperInst = Instantiate(sniper, sprite.WorldCenter, Quaternion.identity).GetComponent<tk2dSpriteAnimator>();
                sniperInst.sprite.ShouldDoTilt = true;
                
                elapsed = 0f;
                while (elapsed < 0.5f)
                {

                    if (base.gameObject == null)
                    {
                        yield break;
                    }
                    
                    if (isBurnt)
                    {
                        yield break;
                    }

                    if (sniperInst != null)
                    {
                        sniperInst.gameObject.transform.rotation = Quaternion.Euler(0, 0, CurrentAngle);
                        // t is elapsed times 2, so the gun reaches its full 2-pixel offset at 0.5
                        // seconds; at 0.25 seconds it is halfway, and Lerp clamps anything past 1.
                        sniperInst.gameObject.transform.position = Vector3.Lerp(sprite.WorldCenter,
                            sprite.WorldCenter + Toolbox.GetUnitOnCircle(CurrentAngle, 2f / 16), elapsed * 2);
                    }

                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }

                // Handing off to Update, which now aims and counts the cooldown.
                isSniping = true;
            }
            
            /// <summary>
            /// One attack in three phases: 3 seconds aiming a laser sight (it blinks after 2
            /// seconds and the aim freezes after 2.5), then three shots with a muzzle flash, then a
            /// 1 second rest before a new 8 to 11 second cooldown and unfreezing the aim.
            /// </summary>
            public IEnumerator DoAttack()
            {
                // The laser is a global enemy laser-sight prefab loaded from resources; storing it
                // in laser lets a break or burn remove it.
                GameObject laserPointer = SpawnManager.SpawnVFX((GameObject)BraveResources.Load("Global VFX/VFX_LaserSight_Enemy", ".prefab"), true);
                laser = laserPointer;
                
                laserPointer.transform.position = sniperInst.transform.position;
                
                tk2dTiledSprite laserPointerTiledSprite = laserPointer.GetComponent<tk2dTiledSprite>();
                // The height puts the laser above the floor sprites, and it is drawn flat rather
                // than perpendicular.
                laserPointerTiledSprite.HeightOffGround = 11f;
                laserPointerTiledSprite.renderer.enabled = true;
                laserPointerTiledSprite.IsPerpendicular = false;
                
                float elapsed = 0f;

                while (elapsed < 3f)
                {

                    // If the bush is gone, the laser and gun are removed here, since neither is a
                    // child of the bush.
                    if (base.gameObject == null)
                    {
                        if (laserPointer.gameObject)
                        {
                            Destroy(laserPointer.gameObject);
                            if (sniperInst.gameObject)
                            {
                                Destroy(sniperInst.gameObject);
                            }
                        }
                        yield break;

                    }
                    
                    // A burn during aiming removes the laser and gun and ends the attack without
                    // firing; Cooldown keeps its sentinel, and Update no longer attacks once burnt
                    // anyway.
                    if (isBurnt)
                    {
                        if (laserPointer.gameObject)
                        {
                            Destroy(laserPointer.gameObject);
                        }

                        if (sniperInst)
                        {
                            Destroy(sniperInst.gameObject);
                        }
                        yield break;
                    }

                    // From 2.5 seconds on, Update stops turning the aim, so the shot direction is
                    // fixed for the last half second.
                    if (elapsed > 2.5f)
                    {
                        if (!Stop)
                        {
                            Stop = true;
                        }
                        
                    }

                    if (sniperInst != null)
                    {
                        laserPointer.transform.position = sniperInst.sprite.WorldCenter;
                        laserPointerTiledSprite.transform.localRotation = Quaternion.Euler(0, 0, CurrentAngle);
                        // Blink: the laser shows when elapsed mod 0.33 is over 0.16. At 2.20, 2.20
                        // − 1.98 = 0.22, so it shows; at 2.35, 2.35 − 2.31 = 0.04, so it is
                        // hidden.
                        if (elapsed > 2f)
                        {
                            bool state = elapsed % 0.33f > 0.16f;

                            laserPointerTiledSprite.renderer.enabled = state;
                        }
                        // Recomputed every frame so the laser stops at whatever it hits along the
                        // current aim.
                        DoRayCast(laserPointerTiledSprite);
                    }

                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }

                // Reused as the timer for the rest phase.
                elapsed = 0f;
                
                
                // Shoot
                AkSoundEngine.PostEvent("Play_WPN_sniperrifle_shot_01", base.gameObject);

                if (laserPointer.gameObject)
                {
                    Destroy(laserPointer.gameObject);
                }

                // Three shots along the same angle at speeds 40, 45 and 50, so they spread out
                // into a line as they travel.
                for (int i = 0; i < 3; i++)
                {
                    GameObject projectileObject = SpawnManager.SpawnProjectile(bank.Bullets[0].BulletObject, sniperInst.transform.position, Quaternion.Euler(0,0,CurrentAngle), true);
                    Projectile projectile = projectileObject.GetComponent<Projectile>();
                    
                    projectile.baseData.speed = 40 + 5 * i;
                    projectile.UpdateSpeed();

                    // The bush's rigidbody is recorded as the shooter.
                    projectile.Shooter = base.GetComponent<SpeculativeRigidbody>();
                    // Tile collisions are ignored for 0.1 seconds so a shot spawned right at the
                    // gun is not stopped by nearby geometry at once.
                    projectile.IgnoreTileCollisionsFor(0.1f);
                    projectile.pierceMinorBreakables = true;
                    projectile.collidesWithEnemies = false;
                    
                    // Each projectile is taken out of the pool manager and flagged not to be
                    // pooled.
                    SpawnManager.PoolManager.Remove(projectile.gameObject.transform);
                    projectile.BulletScriptSettings.preventPooling = true;
                }

                // The flash sits at the gun, rotated to the aim and raised to height 22, and is
                // destroyed after 2 seconds.
                if (muzzleFlashPrefab != null)
                {
                    var vfx = SpawnManager.SpawnVFX(muzzleFlashPrefab, true);
                    vfx.transform.position = sniperInst.transform.position;
                    vfx.transform.localRotation = Quaternion.Euler(0, 0, CurrentAngle);
                    vfx.GetComponent<tk2dBaseSprite>().HeightOffGround = 22f;

                    Destroy(vfx, 2f);
                }


                while (elapsed < 1f)
                {
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }

                // Integer Range, so the next attack waits 8 to 11 whole seconds; clearing Stop
                // lets Update turn the aim again.
                Cooldown = UnityEngine.Random.Range(8, 12);
                AkSoundEngine.PostEvent("Play_WPN_elephantgun_reload_01", base.gameObject);
                Stop = false;
            }

            /// <summary>
            /// Casts 100 units from the gun center along the aim against enemy hitboxes, enemy
            /// colliders and projectiles, ignoring the bush's own body, and sizes the tiled laser
            /// to the hit distance. The laser is measured in pixels at 0.0625 units each, so a hit
            /// at 5 units gives a length of 80; on a miss the length stays float.MaxValue.
            /// </summary>
            public void DoRayCast(tk2dTiledSprite laserPointerTiledSprite)
            {
                float laserLength = float.MaxValue;
                // Filter passed to the raycast that reports whether the other body carries a
                // MinorBreakable.
                Func<SpeculativeRigidbody, bool> excludeMinorBreakables = (SpeculativeRigidbody otherRigidbody) => otherRigidbody.minorBreakable;
                
                RaycastResult raycastResult;
                if (PhysicsEngine.Instance.Raycast(sniperInst.sprite.WorldCenter, Toolbox.GetUnitOnCircle(CurrentAngle, 1f),
                        100f, out raycastResult, true, true, CollisionMask.LayerToMask(CollisionLayer.EnemyHitBox,
                            CollisionLayer.EnemyCollider, CollisionLayer.Projectile),
                        default, false, excludeMinorBreakables, body))
                    {
                        laserLength = raycastResult.Distance;
                    }
                // The raycast result comes from a pool and is freed right after its distance has
                // been read.
                RaycastResult.Pool.Free(ref raycastResult);
                laserPointerTiledSprite.dimensions = new Vector2(laserLength / 0.0625f, 1f);
                // After resizing, the rotation and depth are rebuilt so the change shows this
                // frame.
                laserPointerTiledSprite.ForceRotationRebuild();
                laserPointerTiledSprite.UpdateZDepth();
            }


            /// <summary>
            /// Handles both radio messages: "TheWorldBurns" burns the bush, and "Sniperaa" arms it.
            /// </summary>
            public void OnBurn(GameObject self, string Message)
            {
                switch (Message)
                {
                    case "TheWorldBurns":
                    {
                        // Set first, so that running coroutines and Update see it on their next
                        // check and stop.
                        isBurnt = true;
                        
                        if (sniperInst)
                        {
                            Destroy(sniperInst.gameObject);
                        }

                        if (laser != null)
                        {
                            Destroy(laser);
                        }

                        // An armed bush explodes: a visual blast plus a burst of metal gibs, and
                        // it goes back to not sniping.
                        if (isSniping)
                        {
                            GameObject boom = Instantiate(ExplosionPrefab, base.transform.position, Quaternion.identity);
                            Destroy(boom.gameObject, 2f);

                            isSniping = false;
                            breakable.shardClusters = new ShardCluster[]
                            {
                                new ShardCluster {
                                    clusterObjects = Metal_Gib_Debris.ToArray(),
                                    rotationMultiplier = 3f,
                                    minFromCluster = 7,
                                    maxFromCluster = 12,
                                    forceMultiplier = 0.5f,
                                }
                            };
                            // Fires the metal-only cluster right away, separate from the bush's
                            // later break.
                            breakable.SpawnShards(base.transform.PositionVector2(), -45, 45, 0.5f, 1, 1f);
                        }

                        if (aIAnimator.enabled)
                        {
                            aIAnimator.enabled = false;
                            animator.Stop();
                        }
                        
                       
                        // From now on, a break leaves the burnt stump plus the shared poof.
                        breakable.breakVfx = new VFXPool() {
                            type = VFXPoolType.All,
                            effects = new VFXComplex[]
                            {
                                new VFXComplex()
                                {
                                    effects =
                                        new[]
                                        {
                                            new VFXObject
                                            {
                                                effect = Bush_Stump_Burnt,
                                                alignment = VFXAlignment.NormalAligned,
                                                attached = true,
                                                destructible = false,
                                                orphaned = true,
                                                persistsOnDeath = true,
                                                usesZHeight = true,
                                                zHeight = -1
                                            },
                                            ExpandPrefabs.ExpandJungleTree_Medium.GetComponent<MajorBreakable>().breakVfx.effects[0].effects[1],
                                        }
                                }
                            }
                        };
                        // Looks the burnt sprite up by name in the sprite's current collection.
                        sprite.SetSprite("burnt_bush_001");

                        // Now break the main bush
                        
                        breakable.spawnShards = false;
                        // Burnt leaves are burst right away, with automatic shards switched off
                        // around the burst. Shards are then switched back on with a burnt-branch
                        // cluster, so a later break throws burnt branches.
                        breakable.shardClusters = new ShardCluster[]
                        {
                            new ShardCluster {
                                clusterObjects = Leaves_Burnt_Debris.ToArray(),
                                rotationMultiplier = 3f,
                                minFromCluster = 12,
                                maxFromCluster = 20,
                                forceMultiplier = 0.1f,
                            }
                        };
                        
                        // A standard item poof at the sprite center marks the moment of burning.
                        LootEngine.DoDefaultItemPoof(sprite.WorldCenter, false);
                        breakable.SpawnShards(base.transform.PositionVector2(), -45, 45, 0.5f, 1, 1f);
                        breakable.spawnShards = true;
                        breakable.shardClusters = new ShardCluster[]
                        {
                            new ShardCluster {
                                clusterObjects = Branch_Burnt_Debris.ToArray(),
                                rotationMultiplier = 3f,
                                minFromCluster = 3,
                                maxFromCluster = 6,
                                forceMultiplier = 10f,
                            }
                        };

                        break;
                    }
                    // Arming goes through SpawnSniper, which does nothing once the bush is burnt.
                    case "Sniperaa":
                        SpawnSniper();
                        break;
                }
            }
            
        }


        
        /// <summary>
        /// Tree lifecycle. It stays passive until "TheWorldBurns" runs OnBurn, which swaps in burnt
        /// art and starts DoWait; after a random delay and a spawn clip, the tree becomes heavy.
        /// While heavy, Update starts Attack whenever a player in combat is near. Breaking a heavy
        /// tree, or the other registered message, runs DIE, which explodes the tree.
        /// </summary>
        public class Tree : MonoBehaviour
        {
            public tk2dBaseSprite sprite;
            public tk2dSpriteAnimator animator;
            public SpeculativeRigidbody body;
            public MajorBreakable breakable;
            
            // IDLE
            private float Cooldown = 0f;
            
            // HEAVY MODE
            private bool isHeavying = false;
            /// <summary>
            /// Disabled from the prefab until DoWait turns on heavy mode.
            /// </summary>
            public AIAnimator aIAnimator;
            
            /// <summary>
            /// Read by DoWait: a fake tree only shows its burnt look and never turns heavy.
            /// </summary>
            public bool isFake = false;
            /// <summary>
            /// Set by DIE so a second call, and Update and Attack, stop at once.
            /// </summary>
            private bool isDying = false;
            /// <summary>
            /// Two entries, and FireProjectile indexes them 0 and 1 in the order InitTree added
            /// them.
            /// </summary>
            public AIBulletBank bank;
            public GameObject ExplosionPrefab;
            /// <summary>
            /// Shown at each volley of Attack when it is set.
            /// </summary>
            public GameObject Muzzleflash;
            /// <summary>
            /// Full explosion data, passed to Exploder in DIE so the heavy tree's death deals a
            /// real explosion.
            /// </summary>
            public ExplosionData Explosion;

            public void Start()
            {
                // Instances take enemy damage normally, with an override of 1.
                breakable.EnemyDamageOverride = 1;
                
                // Integer Range gives 1 or 2 seconds, but Update only counts down once the tree is
                // heavy.
                Cooldown = UnityEngine.Random.Range(1, 3);

                sprite.Awake();
                
                // Both messages go to OnBurn, which switches on the message text.
                GlobalMessageRadio.RegisterObjectToRadio(base.gameObject, new List<string>()
                {
                    "TheWorldBurns",
                    "BlowTheFuckUp",
                }, OnBurn);
                // Rebuilds the rigidbody at the instance's placed position.
                body.Reinitialize();
                
                // A heavy tree dies through DIE, which delays its own destruction. A normal tree
                // shows the poof offset by (1.5, 2.5) and is destroyed at once. Either way the
                // sound plays and the collider goes off right away.
                breakable.OnBreak += delegate()
                {
                    if (isHeavying)
                    {
                        StartCoroutine(DIE());
                    }
                    else
                    {
                        // Unburned Break
                        var breakVfx = Instantiate(TreeBreakPoof, (base.transform.position + new Vector3(1.5f, 2.5f)), Quaternion.identity);
                        Destroy(breakVfx, 3f);
                        Destroy(base.gameObject);
                    }
                    AkSoundEngine.PostEvent("Play_WPN_trashgun_impact_01", base.gameObject);
                    body.enabled = false;
                };
                
                sprite.HeightOffGround = -0.5f;
                sprite.m_heightOffGround = -0.5f;
                sprite.IsPerpendicular = true;
                sprite.Awake();
            }

            /// <summary>
            /// Plays "heavyexplode", waits 0.33 seconds, then shows the poof, throws shards,
            /// detonates at the bottom center and destroys the tree. The isDying guard matters
            /// because both OnBreak and the radio message can start this.
            /// </summary>
            public IEnumerator DIE()
            {
                if (isDying)
                {
                    yield break;
                }
                isDying = true;
                aIAnimator.enabled = false;
                animator.Stop();
                
                animator.Play("heavyexplode");

                float elapsed = 0f;

                while (elapsed < 0.33f)
                {
                    elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                
                var breakVfx = Instantiate(TreeBreakPoof, (transform.position + new Vector3(1.5f, 2.5f)), Quaternion.identity);
                Destroy(breakVfx, 3f);

                // Uses the clusters DoWait left in place (burnt branches and metal gibs), with
                // larger arguments than the burn-time bursts.
                breakable.SpawnShards(Vector2.zero, -45, 45, 4f, 10, 10);
                
                // A real explosion from the stored data, placed at the sprite's bottom center.
                Exploder.Explode(sprite.WorldBottomCenter, Explosion, Vector2.zero);
                Destroy(gameObject);
                yield break;
            }
            
            /// <summary>
            /// "TheWorldBurns" burns the tree and starts the heavy transformation; the other
            /// registered message makes only a heavy tree explode.
            /// </summary>
            public void OnBurn(GameObject self, string Message)
            {
                switch (Message)
                {
                    case "TheWorldBurns":
                        // Unlike the bush, the burnt tree's break effect is the burnt stump alone,
                        // with no poof entry.
                        breakable.breakVfx = new VFXPool() {
                            type = VFXPoolType.All,
                            effects = new VFXComplex[]
                            {
                                new VFXComplex()
                                {
                                    effects =
                                        new[]
                                        {
                                            new VFXObject
                                            {
                                                effect = Tree_Stump_Burnt,
                                                alignment = VFXAlignment.NormalAligned,
                                                attached = true,
                                                destructible = false,
                                                orphaned = true,
                                                persistsOnDeath = true,
                                                usesZHeight = true,
                                                zHeight = -1
                                            }
                                        }
                                }
                            }
                        };
                        
                        breakable.spawnShards = false;
                        // Burnt leaves are burst right away, 30 to 45 of them, with automatic
                        // shards switched off around the burst.
                        breakable.shardClusters = new ShardCluster[]
                        {
                            new ShardCluster {
                                clusterObjects = Leaves_Burnt_Debris.ToArray(),
                                rotationMultiplier = 3f,
                                minFromCluster = 30,
                                maxFromCluster = 45,
                                forceMultiplier = 0.1f,
                            }
                        };
                        
                        LootEngine.DoDefaultItemPoof(sprite.WorldCenter, false);
                        breakable.SpawnShards(base.transform.PositionVector2(), -45, 45, 0.5f, 1, 1f);
                        breakable.spawnShards = true;
                        // The break clusters that follow add 12 to 18 metal gibs to the burnt
                        // branches.
                        breakable.shardClusters = new ShardCluster[]
                        {
                            new ShardCluster {
                                clusterObjects = Branch_Burnt_Debris.ToArray(),
                                rotationMultiplier = 3f,
                                minFromCluster = 3,
                                maxFromCluster = 6,
                                forceMultiplier = 10f,
                            },
                            new ShardCluster {
                                clusterObjects = Metal_Gib_Debris.ToArray(),
                                rotationMultiplier = 3f,
                                minFromCluster = 12,
                                maxFromCluster = 18,
                                forceMultiplier = 3f,
                            }
                        };

                        // DoWait changes the sprite and handles the rest of the transformation.
                        StartCoroutine(DoWait());
                        break;
                    
                    case "BlowTheFuckUp":
                        // A tree that is not heavy ignores this message.
                        if (isHeavying)
                        {
                            StartCoroutine(DIE());
                        }
                        break;
                }
            }
            
            /// <summary>
            /// Nothing happens before heavy mode or after death starts; attacks need both an
            /// expired cooldown and a nearby player in combat.
            /// </summary>
            public void Update()
            {
                if (isDying)
                {
                    return;
                }
                
                if (!isHeavying)
                {
                    return;
                }
                // The cooldown keeps counting down even when no player is in range, so an attack
                // starts the moment one comes near.
                if (Cooldown > 0)
                {
                    Cooldown -= BraveTime.DeltaTime;
                }
                if (Cooldown <= 0 && isInRange)
                {
                    // The 7200 sentinel keeps Update from starting a second Attack; Attack sets
                    // the real cooldown when it ends.
                    Cooldown = 7200;
                    StartCoroutine(Attack());
                }
            }
            
            /// <summary>
            /// After a 0.75 second windup with the attack clip and sound, it fires for 2 seconds
            /// and then keeps firing while isInRange holds. The gap between volleys starts at 0.5
            /// seconds and shrinks by 10% after each volley while it is above 0.25: 0.5, 0.45,
            /// 0.405, 0.365, 0.328, 0.295, 0.266, then 0.239, where it stays.
            /// </summary>
            public IEnumerator Attack()
            {
                float Elapsed = 0f;
                
                aIAnimator.Play("heavyattack");
                AkSoundEngine.PostEvent("Play_ANM_Gull_Gatling_01", base.gameObject);
                while (Elapsed < 0.75f)
                {
                    Elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                
                Elapsed = 0f;
                float bulletCooldown = 0;
                float MaxBulletCooldown = 0.5f;

                while (Elapsed < 2f)
                {
                    if (isDying)
                    {
                        yield break;
                    }

                    // The gap starts at zero and has to exceed the current maximum, so the first
                    // volley comes about 0.5 seconds into the burst.
                    if (bulletCooldown > MaxBulletCooldown)
                    {
                        bulletCooldown = 0;
                        AkSoundEngine.PostEvent("Play_ANM_Gull_Shoot_01", base.gameObject);
                        if (MaxBulletCooldown > 0.25)
                        {
                            MaxBulletCooldown *= 0.9f;
                        }

                        // Integer Range gives a spread from -12 to 11 degrees, shared by both
                        // bullets of a volley, so at speeds 7 and 6 they travel one line and pull
                        // apart.
                        var rand = UnityEngine.Random.Range(-12, 12);
                        FireProjectile(0, 7, rand);
                        FireProjectile(1, 6f, rand);

                        if (Muzzleflash != null)
                        {
                            var vfx = SpawnManager.SpawnVFX(Muzzleflash, true);
                            // The first phase offsets the flash by (0.5, 0), while projectiles
                            // spawn at (0.75, -0.25).
                            vfx.transform.position = sprite.WorldCenter + new Vector2(0.5f, 0);
                            vfx.transform.localRotation = Quaternion.Euler(0, 0, PlayerAngle + rand);
                            vfx.GetComponent<tk2dBaseSprite>().HeightOffGround = 22f;
                            Destroy(vfx, 2f);
                        }

                    }

                    bulletCooldown += BraveTime.DeltaTime;
                    Elapsed += BraveTime.DeltaTime;
                    yield return null;
                }

                // This phase has no time limit and keeps the shrunken gap; it ends only when
                // isInRange turns false or the tree starts dying.
                while (isInRange)
                {
                    if (isDying)
                    {
                        yield break;
                    }

                    if (bulletCooldown > MaxBulletCooldown)
                    {
                        bulletCooldown = 0;
                        AkSoundEngine.PostEvent("Play_ANM_Gull_Shoot_01", base.gameObject);
                        if (MaxBulletCooldown > 0.25)
                        {
                            MaxBulletCooldown *= 0.9f;
                        }

                        var rand = UnityEngine.Random.Range(-12, 12);
                        FireProjectile(0, 7, rand);
                        FireProjectile(1, 6f, rand);

                        if (Muzzleflash != null)
                        {
                            var vfx = SpawnManager.SpawnVFX(Muzzleflash, true);
                            vfx.transform.position = sprite.WorldCenter + new Vector2(0.75f, -0.25f);
                            vfx.transform.localRotation = Quaternion.Euler(0, 0, PlayerAngle + rand);
                            vfx.GetComponent<tk2dBaseSprite>().HeightOffGround = 22f;
                            Destroy(vfx, 2f);
                        }
                    }

                    bulletCooldown += BraveTime.DeltaTime;
                    yield return null;
                }

                // Integer Range gives 5, 6 or 7 seconds before the next attack, and the tree goes
                // back to its heavy idle.
                Cooldown = UnityEngine.Random.Range(5, 8);
                aIAnimator.Play("heavyidle");
            }

            /// <summary>
            /// Fires one bank entry from (0.75, -0.25) off the sprite center, at the player angle
            /// plus an offset in degrees and at the given speed. The tree's own body is registered
            /// as a collision exception so the bullet can't hit it, and enemies are not hit either.
            /// </summary>
            public void FireProjectile(int bulletIndex, float Speed, float Angle)
            {
                GameObject projectileObject = SpawnManager.SpawnProjectile(bank.Bullets[bulletIndex].BulletObject, sprite.WorldCenter + new Vector2(0.75f, -0.25f), Quaternion.Euler(0,0,PlayerAngle+Angle), true);
                Projectile projectile = projectileObject.GetComponent<Projectile>();
                    
                projectile.baseData.speed = Speed;
                projectile.UpdateSpeed();

                projectile.Shooter = base.GetComponent<SpeculativeRigidbody>();
                projectile.IgnoreTileCollisionsFor(0.1f);
                projectile.pierceMinorBreakables = true;
                projectile.collidesWithEnemies = false;
                projectile.specRigidbody.RegisterSpecificCollisionException(body);
                
                // Each projectile is taken out of the pool manager and flagged not to be pooled.
                SpawnManager.PoolManager.Remove(projectile.gameObject.transform);
                projectile.BulletScriptSettings.preventPooling = true;
            }
            
            /// <summary>
            /// Angle in degrees from the tree center to BestActivePlayer, read fresh on each call
            /// with no caching, unlike the bush.
            /// </summary>
            public float PlayerAngle
            {
                get
                {
                    return (GameManager.Instance.BestActivePlayer.transform.PositionVector2() - sprite.WorldCenter).ToAngle();
                }
            }
         
            /// <summary>
            /// Players are checked in order. The first one not in combat returns false right away,
            /// and the first one within 12 units of the tree center returns true. For example, if
            /// the first player is in combat 15 units away and the second is in combat 8 units
            /// away, the result is true; if the first player is not in combat, the result is false
            /// whatever the second is doing.
            /// </summary>
            public bool isInRange
            {
                get
                {
                    foreach (var Player in GameManager.Instance.AllPlayers)
                    {
                        if (!Player.IsInCombat)
                        {
                            return false;
                        }
                        if (Vector2.Distance(Player.sprite.WorldCenter, sprite.WorldCenter) < 12)
                        {
                            return true;
                        }
                    }
                    
                    return false;
                }
            }
            
            /// <summary>
            /// Finishes the burn: a flame effect and the burnt sprite first, then, for a tree that
            /// isn't fake, a random wait, the 3.5 second spawn clip, the heavy debris burst and the
            /// switch into heavy mode.
            /// </summary>
            public IEnumerator DoWait()
            {
                
                // Burnt Tree Vfx
                var vfx = Instantiate((PickupObjectDatabase.GetById(384) as Gun).muzzleFlashEffects.effects[0].effects[0].effect, sprite.WorldBottomCenter - new Vector2(0, 1), Quaternion.identity);
                // The flash comes from that gun's first muzzle effect, placed one unit below the
                // bottom center and rotated to point straight up at 90 degrees.
                vfx.transform.localRotation = Quaternion.Euler(0, 0, Vector2.up.ToAngle());
                Destroy(vfx, 2f);
                sprite.SetSprite("burnt_tree_001");
                
                
                // A fake tree stops here, burnt but never heavy.
                if (isFake)
                {
                    yield break;
                }
                
                float Elapsed = 0;
                
                // Float Range, so the wait is anywhere from 0.25 to 3 seconds, which puts trees
                // burnt together out of step.
                float randomWaitTime = UnityEngine.Random.Range(0.25f, 3f);
                while (Elapsed < randomWaitTime)
                {
                    Elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                
                Elapsed = 0;
                
                // Heavy  Tree Spawn
                animator.Play("heavySpawn");
                // Waits out the spawn clip; frames of that clip were shifted left by 0.75 in
                // InitTree.
                while (Elapsed < 3.5f)
                {
                    Elapsed += BraveTime.DeltaTime;
                    yield return null;
                }
                
                // The heavy debris is thrown once, with nearly no rotation.
                breakable.shardClusters = new ShardCluster[]
                {
                    new ShardCluster {
                        clusterObjects = Branch_Heavy_Debris.ToArray(),
                        rotationMultiplier = 0.01f,
                        minFromCluster = 10,
                        maxFromCluster = 14,
                        forceMultiplier = 10f,
                    }
                };
                LootEngine.DoDefaultItemPoof(sprite.WorldCenter, false);
                breakable.SpawnShards(transform.PositionVector2(), -45, 45, 0.5f, 1, 1f);
                AkSoundEngine.PostEvent("Play_OBJ_chandelier_impact_01", base.gameObject);
                
                // The AIAnimator comes on facing 0, and its single idle clip needs no other
                // direction.
                aIAnimator.enabled = true;
                aIAnimator.LockFacingDirection = true;
                aIAnimator.FacingDirection = 0;
                aIAnimator.Play("heavyidle");
                
                // These become the clusters DIE throws when the heavy tree is destroyed.
                breakable.shardClusters = new ShardCluster[]
                {
                    new ShardCluster {
                        clusterObjects = Branch_Burnt_Debris.ToArray(),
                        rotationMultiplier = 3f,
                        minFromCluster = 3,
                        maxFromCluster = 6,
                        forceMultiplier = 10f,
                    },
                    new ShardCluster {
                        clusterObjects = Metal_Gib_Debris.ToArray(),
                        rotationMultiplier = 3f,
                        minFromCluster = 12,
                        maxFromCluster = 18,
                        forceMultiplier = 3f,
                    }
                };
                // isHeavying is set last, so Update starts attacking only after the spawn sequence
                // has finished. Automatic shards are switched off, and DIE calls SpawnShards
                // itself after its delay.
                isHeavying = true;
                breakable.spawnShards = false; 
            }
        }

        /// <summary>
        /// Builds the tree prefab: a sprite, an animator, a narrow trunk collider, an AIAnimator
        /// (disabled) with single-direction idle and attack clips, a MajorBreakable with fresh
        /// branch and leaf shards, a two-bullet bank, the spawn clip offsets and the Tree
        /// controller.
        /// </summary>
        public static GameObject InitTree()
        {
            var Prefab = PrefabBuilder.BuildObject("Voltigunner Tree");
            var Sprite = Prefab.AddComponent<tk2dSprite>();
            Sprite.SetSprite(StaticCollections.VoltigoonsCollection, StaticCollections.VoltigoonsCollection.GetSpriteIdByName("tree_001"));
            // This prefab value is replaced on each instance by Start, which sets the height to
            // -0.5.
            Sprite.HeightOffGround = -20;
            var animator = Prefab.AddComponent<tk2dSpriteAnimator>();
            animator.Library = StaticCollections.VoltigoonsAnimation;
            animator.playAutomatically = false;
            var abody = Prefab.AddComponent<SpeculativeRigidbody>();
            // The collider is a trunk 12 by 32 pixels, offset 16 pixels right and 8 down, so only
            // that strip blocks and not the whole canopy.
            abody.PixelColliders = new List<PixelCollider>()
            {
                new PixelCollider {
                    ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                    CollisionLayer = CollisionLayer.HighObstacle,
                    IsTrigger = false,
                    BagleUseFirstFrameOnly = false,
                    SpecifyBagelFrame = string.Empty,
                    BagelColliderNumber = 0,
                    ManualOffsetX = 16,
                    ManualOffsetY = -8,
                    ManualWidth = 12,
                    ManualHeight = 32,
                    ManualDiameter = 0,
                    ManualLeftX = 0,
                    ManualLeftY = 0,
                    ManualRightX = 0,
                    ManualRightY = 0,
                }
            };
            var aiAnimator = Prefab.AddComponent<AIAnimator>();
            aiAnimator.facingType = AIAnimator.FacingType.Static;
            aiAnimator.HitType = AIAnimator.HitStateType.Basic;
            // One idle clip, "heavyidle", used once the tree is heavy; the name "idle" is what
            // Play("heavyidle") and the default idle resolve against.
            aiAnimator.IdleAnimation = new DirectionalAnimation {
                AnimNames = new string[] {
                    "heavyidle"
                },
                Flipped = new DirectionalAnimation.FlipType[1],
                Prefix = "idle",
                Type = DirectionalAnimation.DirectionType.Single
            };
            aiAnimator.LockFacingDirection = true;
            aiAnimator.enabled = false;
            // Adds the "heavyattack" clip by name, so that aIAnimator.Play("heavyattack") in
            // Attack finds it.
            aiAnimator.OtherAnimations = new List<AIAnimator.NamedDirectionalAnimation>
            {
                new AIAnimator.NamedDirectionalAnimation
                {
                    anim = new DirectionalAnimation
                    {
                        AnimNames = new string[]
                        {
                            "heavyattack"
                        },
                        Flipped = new DirectionalAnimation.FlipType[1],
                        Prefix = "heavyattack",
                        Type = DirectionType.Single
                    },
                    name = "heavyattack"
                }
            };
            // HitPoints is set again further down, and that later value is the one the prefab
            // keeps.
            var breakable = Prefab.AddComponent<MajorBreakable>();
            breakable.HitPoints = 15;
            breakable.HandlePathBlocking = true;
            breakable.specRigidbody = abody;
            // breakVfxParent is assigned a second time further down, and that later point at the
            // origin is the one used.
            breakable.breakVfxParent = Toolbox.GenerateTransformPoint(Prefab.gameObject, new Vector2(1f, 0f), "TreeSpawn");

            breakable.spawnShards = true;
            // A fresh tree breaks into 11 to 15 branches with high spin and force, plus 16 to 24
            // drifting dark leaves.
            breakable.shardClusters = new ShardCluster[]
            {
                new ShardCluster {
                    clusterObjects = Branch_Unburnt_Debris.ToArray(),
                    rotationMultiplier = 10f,
                    minFromCluster = 11,
                    maxFromCluster = 15,
                    forceMultiplier = 12f,
                },
                new ShardCluster {
                    clusterObjects = Leaves_Unburnt_Dark_Debris.ToArray(),
                    rotationMultiplier = 1f,
                    minFromCluster = 16,
                    maxFromCluster = 24,
                    forceMultiplier = 0.1f,
                }
            };
            breakable.shardBreakStyle  = MinorBreakable.BreakStyle.BURST;
            breakable.distributeShards = true;
            // The tree ends with 80 hit points and needs at least 5 hits.
            breakable.HitPoints = 80;
            breakable.MinHits = 5;
            breakable.EnemyDamageOverride = 1;
            breakable.minShardPercentSpeed = 0.02f;
            breakable.maxShardPercentSpeed = 0.04f;
            // The point is created at the object's origin.
            breakable.breakVfxParent = Toolbox.GenerateTransformPoint(Prefab.gameObject, new Vector2(0f, 0f), "FUCK");
            // The stump is velocity-aligned, not attached, and stays after the tree is destroyed.
            breakable.breakVfx = new VFXPool() {
                type = VFXPoolType.All,
                effects = new VFXComplex[]
                {
                    new VFXComplex()
                    {
                        effects =
                            new[]
                            {
                                new VFXObject
                                {
                                    effect = Tree_Stump,
                                    alignment = VFXAlignment.VelocityAligned,
                                    attached = false,
                                    destructible = false,
                                    orphaned = true,
                                    persistsOnDeath = true,
                                    usesZHeight = true,
                                    zHeight = -1
                                }
                            }
                    }
                }
            };
            // Init Random Bullet Bank for Tree
            var bank = Prefab.AddComponent<AIBulletBank>();
            // Index 0 is the "reversible" bullet and index 1 the "poundSmall" bullet, each copied
            // by name from another enemy's bank; FireProjectile relies on this order.
            bank.Bullets = new List<AIBulletBank.Entry>()
            {
                EnemyDatabase.GetOrLoadByGuid("1bc2a07ef87741be90c37096910843ab").bulletBank.GetBullet("reversible"),
                EnemyDatabase.GetOrLoadByGuid("68a238ed6a82467ea85474c595c49c6e").bulletBank.GetBullet("poundSmall"),
            };
            
            // Init Tree Spawn Animation
            List<int> offsetFrames = new List<int>();
            // Shifts all 24 frames of "heavySpawn" left by 0.75 units so the spawn clip lines up
            // with the tree sprite.
            Toolbox.AddOffsetToFrames(animator, "heavySpawn", new Dictionary<int, Vector3>()
            {
                {0, new Vector3(-0.75f, 0)},
                {1, new Vector3(-0.75f, 0)},
                {2, new Vector3(-0.75f, 0)},
                {3, new Vector3(-0.75f, 0)},
                {4, new Vector3(-0.75f, 0)},
                {5, new Vector3(-0.75f, 0)},
                {6, new Vector3(-0.75f, 0)},
                {7, new Vector3(-0.75f, 0)},
                {8, new Vector3(-0.75f, 0)},
                {9, new Vector3(-0.75f, 0)},
                {10, new Vector3(-0.75f, 0)},
                {11, new Vector3(-0.75f, 0)},
                {12, new Vector3(-0.75f, 0)},
                {13, new Vector3(-0.75f, 0)},
                {14, new Vector3(-0.75f, 0)},
                {15, new Vector3(-0.75f, 0)},
                {16, new Vector3(-0.75f, 0)},
                {17, new Vector3(-0.75f, 0)},
                {18, new Vector3(-0.75f, 0)},
                {19, new Vector3(-0.75f, 0)},
                {20, new Vector3(-0.75f, 0)},
                {21, new Vector3(-0.75f, 0)},
                {22, new Vector3(-0.75f, 0)},
                {23, new Vector3(-0.75f, 0)},
                
            }, offsetFrames);
            
            
            // Init Tree Controller
            var TC = Prefab.AddComponent<Tree>();
            // The controller gets direct references to the components built above.
            TC.sprite = Sprite;
            TC.animator = animator;
            TC.body = abody;
            TC.breakable = breakable;
            TC.bank = bank;
            // Both of these come from the first projectile of that gun: the effect object and the
            // full explosion data, the latter passed to Exploder in DIE.
            TC.ExplosionPrefab = (PickupObjectDatabase.GetById(601) as Gun).DefaultModule.projectiles[0].GetComponent<ExplosiveModifier>().explosionData.effect;
            TC.Explosion = (PickupObjectDatabase.GetById(601) as Gun).DefaultModule.projectiles[0].GetComponent<ExplosiveModifier>().explosionData;
            // First muzzle-flash effect of that gun, shown with each volley in Attack.
            TC.Muzzleflash = (PickupObjectDatabase.GetById(84) as Gun).muzzleFlashEffects.effects[0].effects[0].effect;
            TC.aIAnimator = aiAnimator;
            
            // Registered under "_tree" as well as being returned to Init.
            StaticReferences.customObjects.Add("_tree", Prefab);
            
            return Prefab;
        }

        /// <summary>
        /// Builds an animated campfire with a warm light and a CampfireController, registers it as
        /// "bonfire", and leaves the prefab inactive.
        /// </summary>
        public static GameObject InitCampfire()
        {
            var Prefab = PrefabBuilder.BuildObject("VoltiGunnerCampfire");
            var sprite = Prefab.AddComponent<tk2dSprite>();
            // Only the collection is set; the first frame comes from the auto-playing clip.
            sprite.collection = StaticCollections.VoltigoonsCollection;
            var animator = Prefab.AddComponent<tk2dSpriteAnimator>();
            
            animator.playAutomatically = true;
            animator.library = StaticCollections.VoltigoonsAnimation;
            // "newBonfire_play" is the clip that plays as soon as an instance is active.
            animator.defaultClipId = StaticCollections.VoltigoonsAnimation.GetClipIdByName("newBonfire_play");
            sprite.IsPerpendicular = true;
            // The object is put on layer 22 and keeps animating during boss intros.
            sprite.gameObject.layer = 22;
            animator.AnimateDuringBossIntros = true;

            var light = Prefab.gameObject.AddComponent<AdditionalBraveLight>();
            // Orange light, full red and 0.6 green, with radius 3.5 and intensity 5.
            light.LightColor = new Color(1f, 0.6f, 0);
            light.LightRadius = 3.5f;
            light.LightIntensity = 5;

            var campfireController = Prefab.gameObject.AddComponent<CampfireController>();
            // The controller receives the fire animator directly.
            campfireController.Fire = animator;
            
            StaticReferences.customObjects.Add("bonfire", Prefab);
            // Deactivated after registration, so the stored template runs no components of its
            // own.
            Prefab.SetActive(false);
            return Prefab;
        }
    }
}
