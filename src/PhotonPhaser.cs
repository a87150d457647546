/*
 * Registers a semi-automatic gun whose shots mark struck enemies with a stacking charge. Its
 * projectile, a copy of another gun's charged shot, carries PhotonProjectile. Before each
 * collision, PhotonProjectile attaches or reuses a PhotonCharge on the enemy hit. PhotonCharge
 * counts up to three charges and grows a cyan light. A further hit, or the enemy's death, triggers
 * Process, which deals 20 damage to every normal enemy within 100 units and adds a brief freeze
 * frame.
 */
using System;
using UnityEngine;
using Alexandria.ItemAPI;
using BepInEx;
using BepInEx.Configuration;
using MonoMod.RuntimeDetour;
using Gungeon;
using MonoMod;
using Alexandria.PrefabAPI;
using Alexandria.TextAPI;
using Alexandria.Misc;
using Dungeonator;
using HutongGames.PlayMaker.Actions;
using Alexandria.DungeonAPI;
using Alexandria.BreakableAPI;
using Alexandria.Assetbundle;
using Alexandria.HelpersAPI;
using Alexandria.EnemyAPI;
using Alexandria;
using Brave.BulletScript;
using RoomFactory = Alexandria.DungeonAPI.RoomFactory;
using ExpandTheGungeon.ExpandPrefab;

namespace ExpandBosses
{
    public class PhotonPhaser : GunBehaviour
    {
        public static int ID;
        public static void Init()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("Photon Phaser", "photonphaser");
            Game.Items.Rename("outdated_gun_mods:photon_phaser", "exb:photon_phaser");
            var behaviour = gun.gameObject.AddComponent<PhotonPhaser>();
            gun.SetShortDescription("Shine Bright");
            gun.SetLongDescription("Blasts light into enemies that discharges to deal damage when killing enemies or building up enough energy.\n\nA mad scientists brightest invention.");

            gun.SetupSprite(StaticCollections.WeaponCollection, "photon_phaser_idle_001", 0);
            gun.spriteAnimator.Library = StaticCollections.WeaponAnimation;
            gun.sprite.SortingOrder = 1;
            gun.idleAnimation = "photon_idle";
            gun.shootAnimation = "photon_fire";
            gun.reloadAnimation = "photon_reload";
            // The gun with ID 36 is used only as the source of its second charge projectile.
            var chargeSourceGun = PickupObjectDatabase.GetById(36) as Gun;
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(86) as Gun, true, false);

            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.SemiAutomatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.gunSwitchGroup = (PickupObjectDatabase.GetById(733) as Gun).gunSwitchGroup;

            gun.reloadTime = 1.8f;
            gun.DefaultModule.cooldownTime = 0.8f;
            gun.DefaultModule.numberOfShotsInClip = 11;
            gun.SetBaseMaxAmmo(77);
            gun.DefaultModule.angleVariance = 3f;
            gun.InfiniteAmmo = false;

            gun.quality = PickupObject.ItemQuality.S;

            // Copies that charge projectile so the edits below leave the source gun unchanged. The
            // copy is then kept as an inactive template.
            Projectile projectile = UnityEngine.Object.Instantiate<Projectile>(chargeSourceGun.DefaultModule.chargeProjectiles[1].Projectile);
            projectile.gameObject.SetActive(false);
            FakePrefab.MarkAsFakePrefab(projectile.gameObject);
            UnityEngine.Object.DontDestroyOnLoad(projectile);
            gun.DefaultModule.projectiles[0] = projectile;
            projectile.baseData.damage = 25f;
            projectile.pierceMinorBreakables = true;
            projectile.baseData.speed = 50f;
            projectile.baseData.force = 100f;
            // The Projectile reference must be set here, because Start subscribes to that
            // projectile's rigidbody.
            var projmod = projectile.gameObject.AddComponent<PhotonProjectile>();
            projmod.Projectile = projectile;

            gun.gunClass = GunClass.EXPLOSIVE;
            gun.gunHandedness = GunHandedness.TwoHanded;
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(156) as Gun).muzzleFlashEffects;
            gun.muzzleOffset = Toolbox.GenerateTransformPoint(gun.gameObject, new Vector2(1.5f, 0.625f), "muzzle_point").transform;
            gun.barrelOffset = Toolbox.GenerateTransformPoint(gun.gameObject, new Vector2(1.5f, 0.625f), "barrel_point").transform;
            gun.DefaultModule.ammoType = (PickupObjectDatabase.GetById(130) as Gun).DefaultModule.ammoType;
            gun.DefaultModule.customAmmoType = (PickupObjectDatabase.GetById(130) as Gun).DefaultModule.customAmmoType;
            ETGMod.Databases.Items.Add(gun, false, "ANY");
            ID = gun.PickupObjectId;
        }
        public class PhotonProjectile : MonoBehaviour
        {
            public Projectile Projectile;
            public void Start()
            {
                Projectile.specRigidbody.OnPreRigidbodyCollision += HandlePreRigidbodyCollision;
            }
            /// <summary>
            /// Runs before each collision the projectile has. GetOrAddComponent means each enemy
            /// keeps one PhotonCharge, and charges build up across separate shots.
            /// </summary>
            public void HandlePreRigidbodyCollision(SpeculativeRigidbody myRigidbody, PixelCollider myPixelCollider, SpeculativeRigidbody otherRigidbody, PixelCollider otherPixelCollider)
            {
                if (otherRigidbody && otherRigidbody.aiActor)
                {
                    var charge = otherRigidbody.aiActor.gameObject.GetOrAddComponent<PhotonCharge>();
                    charge.enemy = otherRigidbody.aiActor;
                    charge.Charge();
                }
            }
        }
        public class PhotonCharge : MonoBehaviour
        {
            public int ChargeCount = 0;
            private AdditionalBraveLight Light;
            /// <summary>
            /// This initializer runs for every new PhotonCharge. It reads the overhead VFX from the
            /// ThreeWishesBuff on the first projectile of the gun with ID 0.
            /// </summary>
            public GameObject DamagedEnemyVFX = ((PickupObjectDatabase.GetById(0) as Gun).DefaultModule.projectiles[0].gameObject.GetComponent<ThreeWishesBuff>()).OverheadVFX;
            public AIActor enemy;
            private PhotonCharge self;
            /// <summary>
            /// Tracks the charge count. Hits one to three raise it from 0 to 3, and the first hit
            /// also subscribes to the enemy's death and shows the overhead VFX. A fourth hit calls
            /// Process and returns. The count stays at 3, so every later hit triggers another
            /// burst.
            /// </summary>
            public void Charge()
            {
                if (ChargeCount == 0)
                {
                    self = this;
                    enemy.healthHaver.OnDeath += HealthHaver_OnDeath;
                    enemy.PlayEffectOnActor(DamagedEnemyVFX, new Vector3(0f, 2f), true, true, false);
                }
                if (ChargeCount < 3)
                {
                    AkSoundEngine.PostEvent("Play_ENM_statue_charge_01", enemy.gameObject);
                    ChargeCount++;

                }
                else
                {
                    Process();
                    return;
                }

                if (Light == null)
                {
                    // The light starts at zero radius and intensity so that Update can grow it
                    // gradually.
                    Light = enemy.gameObject.AddComponent<AdditionalBraveLight>();
                    Light.LightRadius = 0f;
                    Light.LightIntensity = 0f;
                    Light.LightColor = Color.cyan;
                }
            }

            public void Update()
            {
                if (Light != null)
                {
                    //Start lerp the values
                    Light.LightRadius = Mathf.MoveTowards(Light.LightRadius, ChargeCount + 2.5f, 0.1f);
                    // Each frame moves both values by at most 0.1, without scaling by deltaTime.
                    // The targets are a radius of 3.5, 4.5 or 5.5 and an intensity of 7, 14 or 21
                    // for one, two or three charges. Reaching 21 from zero therefore takes 210
                    // frames.
                    Light.LightIntensity = Mathf.MoveTowards(Light.LightIntensity, ChargeCount * 7f, 0.1f);
                }
            }

            private void HealthHaver_OnDeath(Vector2 obj)
            {
                // Killing a charged enemy also triggers the burst.
                Process();
            }
            public void Process()
            {
                // Damages every nearby enemy through ProcessEnemy within 100 units of this enemy,
                // if it stands in a room. It also adds brief sticky friction and a 0.2 s freeze
                // frame. Only the light is destroyed, not this component.
                if (transform)
                {
                    var room = transform.position.GetAbsoluteRoom();
                    room?.ApplyActionToNearbyEnemies(transform.position.XY(), 100f, ProcessEnemy);
                    StickyFrictionManager.Instance.RegisterCustomStickyFriction(0.1f, 0.00f, false, false);
                    Pixelator.Instance.TimedFreezeFrame(0.2f, 0.1f);
                    if (Light)
                    {
                        Destroy(Light);
                    }
                }
            }
            public void ProcessEnemy(AIActor nearbyEnemy, float distance)
            {
                // Skips anything that is not a normal enemy, has no health, or is already gone.
                if (nearbyEnemy && nearbyEnemy.IsNormalEnemy && nearbyEnemy.healthHaver && !nearbyEnemy.IsGone)
                {
                    nearbyEnemy.healthHaver.ApplyDamage(20f, Vector2.zero, "DESTROY", CoreDamageTypes.None, DamageCategory.Normal, false, (PixelCollider)null, false);
                }
            }
        }
    }
}
