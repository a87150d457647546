/*
 * Registers a semi-automatic nail pistol built from the gun with ID 124. Its fast projectile copy
 * carries StickyProjectileModifier, set to stick to enemies, and WeedWhackerProj, which is given
 * references to the projectile and that modifier. The gun's quality is EXCLUDED.
 */
using MonoMod.RuntimeDetour;
using UnityEngine;
using Alexandria.DungeonAPI;
using Dungeonator;
using Alexandria.Assetbundle;
using Alexandria.ItemAPI;
using Alexandria.PrefabAPI;
using Alexandria.HelpersAPI;
using Alexandria.Misc;
using Alexandria.EnemyAPI;
using System;
using Gungeon;
using BepInEx;
using ExpandBosses.Code.Weapons;

namespace ExpandBosses
{
    public class GunslingersSidearm : GunBehaviour
    {
        public static int ID;
        public static void Init()
        {
            // The internal name doubles as the display name.
            Gun gun = ETGMod.Databases.Items.NewGun("gunslingersidearm", "gunslingersidearm");
            Game.Items.Rename("outdated_gun_mods:gunslingersidearm", "exb:gunslingersidearm");
            var behaviour = gun.gameObject.AddComponent<GunslingersSidearm>();
            gun.SetShortDescription("Perfect For Small Goons");
            gun.SetLongDescription("A tiny little nailgun with its safety removed wrapped in a cheap plastic toy gun. Given to smaller goons to learn how to weild a gun.\nUseful in a pinch, though.");

            gun.SetupSprite(StaticCollections.WeaponCollection, "voltigunner_gunslinger_gun_001", 0);
            gun.spriteAnimator.Library = StaticCollections.WeaponAnimation;
            gun.sprite.SortingOrder = 1;
            gun.idleAnimation = "gunslinger_idle";
            gun.shootAnimation = "gunslinger_fire";
            gun.reloadAnimation = "gunslinger_reload";
            // Takes both the projectile module and the switch group from the gun with ID 124.
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(124) as Gun, true, false);
            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.SemiAutomatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.gunSwitchGroup = (PickupObjectDatabase.GetById(124) as Gun).gunSwitchGroup;

            // A 0.3 s cooldown and a 7-shot clip, with 280 max ammo filling 40 clips.
            gun.reloadTime = 0.35f;
            gun.DefaultModule.cooldownTime = 0.3f;
            gun.DefaultModule.numberOfShotsInClip = 7;
            gun.SetBaseMaxAmmo(280);
            gun.DefaultModule.angleVariance = 1f;
            gun.InfiniteAmmo = false;

            // EXCLUDED quality keeps the gun out of random loot drops.
            gun.quality = PickupObject.ItemQuality.EXCLUDED;

            // Uses a private copy of the projectile as an inactive template so that the source gun
            // stays unchanged.
            Projectile projectile = UnityEngine.Object.Instantiate<Projectile>(gun.DefaultModule.projectiles[0]);
            projectile.gameObject.SetActive(false);
            FakePrefab.MarkAsFakePrefab(projectile.gameObject);
            UnityEngine.Object.DontDestroyOnLoad(projectile);
            gun.DefaultModule.projectiles[0] = projectile;
            projectile.baseData.damage = 4.5f;
            projectile.pierceMinorBreakables = true;
            projectile.baseData.speed = 70f;
            projectile.baseData.force = 70f;
            var stick = projectile.gameObject.AddComponent<StickyProjectileModifier>();
            stick.StickToEnemies = true;
            // WeedWhackerProj receives the projectile and its sticky modifier directly rather than
            // looking them up.
            var stickyProjectileBehavior = projectile.gameObject.AddComponent<WeedWhackerProj>();
            stickyProjectileBehavior.self = projectile;
            stickyProjectileBehavior.stickyProjectile = stick;
            gun.gunClass = GunClass.PISTOL;
            gun.gunHandedness = GunHandedness.TwoHanded;
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(12) as Gun).muzzleFlashEffects;
            // The muzzle and barrel share one point close to the gun's origin, placed in world
            // space while the object is being built.
            gun.muzzleOffset = Toolbox.GenerateTransformPoint(gun.gameObject, new Vector2(0.125f, 0.5f), "muzzle_point").transform;
            gun.barrelOffset = Toolbox.GenerateTransformPoint(gun.gameObject, new Vector2(0.125f, 0.5f), "barrel_point").transform;
            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            gun.DefaultModule.customAmmoType = (PickupObjectDatabase.GetById(339) as Gun).DefaultModule.customAmmoType;
            ETGMod.Databases.Items.Add(gun, false, "ANY");
            ID = gun.PickupObjectId;
        }
    }
}
