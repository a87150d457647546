/*
 * Builds and registers the Weed Whacker, a two-handed, semi-automatic player gun of quality C that
 * fires one sticking projectile. Init follows the same sequence as the leaf shotgun: it copies a
 * module, clones the first projectile into a disabled fake prefab, tunes it, and attaches
 * StickyProjectileModifier and WeedWhackerProj. It also publishes that projectile template through
 * weedWhackerProj so other code can reuse it. The sprite and animations come from
 * StaticCollections, so InitCollections must already have run.
 */
using UnityEngine;
using Alexandria;
using Alexandria.Assetbundle;
using Alexandria.PrefabAPI;
using Alexandria.ItemAPI;
using Alexandria.BossAPI;
using Alexandria.Misc;
using static Alexandria.BossAPI.BossesTemplateUtility;
using Object = UnityEngine.Object;
using ExpandBosses;
using Alexandria.EnemyAPI;
using Dungeonator;
using ExpandBosses.Code.Weapons;
using Gungeon;

namespace ExpandBosses
{
    public class WeedWhacker : GunBehaviour
    {
        public static int ID;
        /// <summary>
        /// A static initializer runs before the first use of this class, so the item database must
        /// already hold pickup 12 when Init is first called.
        /// </summary>
        public static GameObject cactusMuzzleflash = (PickupObjectDatabase.GetById(12) as Gun).muzzleFlashEffects.effects[0].effects[0].effect;
        /// <summary>
        /// Null until Init runs; afterwards it is the same inactive template projectile that the
        /// gun fires.
        /// </summary>
        public static Projectile weedWhackerProj;
        public static void Init()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("Weed Whacker", "weed_whacker");
            // Moves the registration to the "exb:" prefix, so the gun is found as
            // exb:weed_whacker.
            Game.Items.Rename("outdated_gun_mods:weed_whacker", "exb:weed_whacker");
            WeedWhacker behav = gun.gameObject.AddComponent<WeedWhacker>();
            gun.SetShortDescription("Perfect For Small Goons");
            gun.SetLongDescription("A tiny little nailgun with its safety removed, covered up by a cheap plastic toy gun. Given to smaller goons to learn how to weild a gun.\nUseful in a pinch, though.");
            // The prebaked setup uses the grunt idle sprite from the weapon collection as the
            // gun's base sprite.
            gun.SetupSpritePrebaked(StaticCollections.WeaponCollection, "voltigunner_grunt_idle_001");
            gun.sprite.SortingOrder = 1;
            gun.spriteAnimator.Library = StaticCollections.WeaponAnimation;
            gun.idleAnimation = "voltigunner_grunt_idle";
            gun.shootAnimation = "voltigunner_grunt_gun_fire";
            gun.reloadAnimation = "voltigunner_grunt_gun_reload";


            // Pickup 124's module is the base, and the DefaultModule settings that follow override
            // the copied values.
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(124) as Gun, true, false);

            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.SemiAutomatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.gunSwitchGroup = (PickupObjectDatabase.GetById(124) as Gun).gunSwitchGroup;
            gun.reloadTime = 0.35f;
            gun.DefaultModule.cooldownTime = 0.30f;
            gun.DefaultModule.numberOfShotsInClip = 7;
            // With 7 shots per clip, 280 max ammo gives 40 full clips.
            gun.SetBaseMaxAmmo(280);
            gun.DefaultModule.angleVariance = 1f;
            gun.InfiniteAmmo = false;
            gun.quality = PickupObject.ItemQuality.C;
            // Instantiate makes a new object, so tuning it leaves the source projectile unchanged.
            Projectile projectile = UnityEngine.Object.Instantiate<Projectile>(gun.DefaultModule.projectiles[0]);
            // The clone is deactivated, marked as a fake prefab and kept across scene loads, so it
            // acts only as a template for spawned shots.
            projectile.gameObject.SetActive(false);
            FakePrefab.MarkAsFakePrefab(projectile.gameObject);
            UnityEngine.Object.DontDestroyOnLoad(projectile);
            gun.DefaultModule.projectiles[0] = projectile;
            projectile.baseData.damage = 4.5f;
            projectile.pierceMinorBreakables = true;
            projectile.baseData.speed = 70f;
            projectile.baseData.force = 70f;
            StickyProjectileModifier stick = projectile.gameObject.AddComponent<StickyProjectileModifier>();
            stick.StickToEnemies = true;
            // WeedWhackerProj gets references to the projectile and its sticky modifier, and both
            // components live on the same GameObject.
            WeedWhackerProj stickyProjectileBehavior = projectile.gameObject.AddComponent<WeedWhackerProj>();
            stickyProjectileBehavior.self = projectile;
            stickyProjectileBehavior.stickyProjectile = stick;
            gun.gunClass = GunClass.PISTOL;
            weedWhackerProj = projectile;
            gun.gunHandedness = GunHandedness.TwoHanded;
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(12) as Gun).muzzleFlashEffects;
            // Muzzle and barrel points are both placed at local (0.125, 0.5).
            gun.muzzleOffset = gun.gameObject.GenerateTransformPoint(new Vector2(0.125f, 0.5f), "muzzle_point").transform;
            gun.barrelOffset = gun.gameObject.GenerateTransformPoint(new Vector2(0.125f, 0.5f), "barrel_point").transform;



            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            gun.DefaultModule.customAmmoType = (PickupObjectDatabase.GetById(339) as Gun).DefaultModule.customAmmoType;

            ETGMod.Databases.Items.Add(gun, false, "ANY");
            // Read after Add, so ID holds the id assigned on registration.
            ID = gun.PickupObjectId;
        }
    }
}
