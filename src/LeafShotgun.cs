/*
 * Builds and registers a one-handed, semi-automatic player gun whose single projectile sticks into
 * enemies, with quality EXCLUDED. Init takes a projectile module from an existing gun, clones that
 * module's first projectile into a disabled fake prefab, tunes it, and attaches
 * StickyProjectileModifier and WeedWhackerProj to it. It then adds the gun to the item database
 * and stores the assigned id in ID. Init must run after StaticCollections.InitCollections, because
 * the sprite and the animation library are read from there.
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
    public class LeafShotgun : GunBehaviour
    {
        /// <summary>
        /// Zero until Init runs; afterwards it holds the pickup id the database assigned.
        /// </summary>
        public static int ID;
        public static void Init()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("leafshotgun", "leafshotgun");
            // Re-registers the item under the "exb:" prefix, so lookups and console spawning use
            // exb:leafshotgun.
            Game.Items.Rename("outdated_gun_mods:leafshotgun", "exb:leafshotgun");
            LeafShotgun behav = gun.gameObject.AddComponent<LeafShotgun>();
            gun.SetShortDescription("Perfect For Small Goons");
            gun.SetLongDescription("A tiny little nailgun with its safety removed wrapped in a cheap plastic toy gun. Given to smaller goons to learn how to weild a gun.\nUseful in a pinch, though.");
            gun.SetupSprite(StaticCollections.WeaponCollection, "voltigunner_boss_shotgun_idle_001");
            gun.sprite.SortingOrder = 1;
            gun.spriteAnimator.Library = StaticCollections.WeaponAnimation;
            gun.idleAnimation = "leafshotgun_idle";
            gun.shootAnimation = "leafshotgun_fire";
            gun.reloadAnimation = "leafshotgun_reload";


            // Pickup 124's module becomes the base, and every DefaultModule setting below
            // overwrites what was copied from it.
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(124) as Gun, true, false);

            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.SemiAutomatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.gunSwitchGroup = (PickupObjectDatabase.GetById(124) as Gun).gunSwitchGroup;
            gun.reloadTime = 0.35f;
            gun.DefaultModule.cooldownTime = 0.30f;
            // With 7 shots per clip and 280 max ammo, a full stock is 40 clips.
            gun.DefaultModule.numberOfShotsInClip = 7;
            gun.SetBaseMaxAmmo(280);
            gun.DefaultModule.angleVariance = 1f;
            gun.InfiniteAmmo = false;
            gun.quality = PickupObject.ItemQuality.EXCLUDED;
            // Instantiate makes a separate object, so the edits below change only this gun's
            // projectile and not the one the module came from.
            Projectile projectile = UnityEngine.Object.Instantiate<Projectile>(gun.DefaultModule.projectiles[0]);
            // The clone is kept inactive and persistent so it serves as a template that fired
            // projectiles are spawned from, rather than as a live object in the scene.
            projectile.gameObject.SetActive(false);
            FakePrefab.MarkAsFakePrefab(projectile.gameObject);
            UnityEngine.Object.DontDestroyOnLoad(projectile);
            gun.DefaultModule.projectiles[0] = projectile;
            projectile.baseData.damage = 4.5f;
            projectile.pierceMinorBreakables = true;
            projectile.baseData.speed = 70f;
            projectile.baseData.force = 70f;
            // The sticky modifier and WeedWhackerProj sit on the same GameObject, and
            // WeedWhackerProj is handed references to both the projectile and the modifier.
            StickyProjectileModifier stick = projectile.gameObject.AddComponent<StickyProjectileModifier>();
            stick.StickToEnemies = true;
            WeedWhackerProj stickyProjectileBehavior = projectile.gameObject.AddComponent<WeedWhackerProj>();
            stickyProjectileBehavior.self = projectile;
            stickyProjectileBehavior.stickyProjectile = stick;
            gun.gunClass = GunClass.SHOTGUN;
            gun.gunHandedness = GunHandedness.OneHanded;
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(12) as Gun).muzzleFlashEffects;
            // Muzzle and barrel share the same local point (0.125, 0.5).
            gun.muzzleOffset = gun.gameObject.GenerateTransformPoint(new Vector2(0.125f, 0.5f), "muzzle_point").transform;
            gun.barrelOffset = gun.gameObject.GenerateTransformPoint(new Vector2(0.125f, 0.5f), "barrel_point").transform;



            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            // The ammo UI takes its custom ammo type from pickup 339's default module.
            gun.DefaultModule.customAmmoType = (PickupObjectDatabase.GetById(339) as Gun).DefaultModule.customAmmoType;

            ETGMod.Databases.Items.Add(gun, false, "ANY");
            // This is read after Add, so it holds the id given on registration.
            ID = gun.PickupObjectId;
        }
    }
}
