/*
 * Registers a fully automatic flamethrower gun. It starts from another gun's projectile module,
 * swaps in a private copy of its projectile, and gives that copy a looping flame animation, a
 * slowing speed curve, a glowing material, a chance to set enemies on fire, and near-unlimited
 * piercing and bouncing. All setup happens once in Init, and the gun is then added to the item
 * database with its ID stored.
 */
using Gungeon;
using Alexandria.ItemAPI;
using System;
using System.Collections.Generic;
using UnityEngine;
using tk2dRuntime.TileMap;
using MonoMod.RuntimeDetour;
using Alexandria.Assetbundle;
using Alexandria.HelpersAPI;
using Alexandria;
using Alexandria.BreakableAPI;
using Alexandria.EnemyAPI;
using HutongGames.PlayMaker;
using Alexandria.Misc;
using Alexandria.DungeonAPI;
using Alexandria.TextAPI;

namespace ExpandBosses
{
    public class FlameThrower : GunBehaviour
    {
        /// <summary>
        /// Set only after the gun is registered, at the end of Init.
        /// </summary>
        public static int ID;
        public static void Init()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("Earth Scorcher", "voltigunnerflamer");
            // Re-registers the gun's console ID under the exb prefix.
            Game.Items.Rename("outdated_gun_mods:earth_scorcher", "exb:earth_scorcher");
            var behaviour = gun.gameObject.AddComponent<FlameThrower>();
            gun.SetShortDescription("Plan B");
            gun.SetLongDescription("In times of need, sometimes the best option is to burn everything to the ground and start over.");

            gun.SetupSprite(StaticCollections.WeaponCollection, "flamethrower_idle_001", 0);
            gun.spriteAnimator.Library = StaticCollections.WeaponAnimation;
            gun.sprite.SortingOrder = 1;
            gun.idleAnimation = "flamer_idle";
            gun.shootAnimation = "flamer_fire";
            gun.reloadAnimation = "flamer_reload";

            var animator = gun.GetComponent<tk2dSpriteAnimator>();
            animator.AddSoundsToAnimationFrame(gun.shootAnimation, new Dictionary<int, string>()
            {
                { 0, "Play_OBJ_bomb_fuse_01" },
            });

            // Copies the projectile module of the gun with ID 336 as the base. The settings below
            // then override parts of it.
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(336) as Gun, true, false);

            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.Automatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.gunSwitchGroup = (PickupObjectDatabase.GetById(125) as Gun).gunSwitchGroup;

            gun.reloadTime = 3f;
            // A cooldown of 0.0333 s gives about 30 shots per second. A 100-shot clip then lasts
            // about 3.3 s before the 3 s reload, and 2000 ammo fills 20 clips.
            gun.DefaultModule.cooldownTime = 0.0333f;
            gun.DefaultModule.numberOfShotsInClip = 100;
            gun.SetBaseMaxAmmo(2000);
            gun.ammo = 2000;
            gun.DefaultModule.angleVariance = 9f;
            gun.InfiniteAmmo = false;

            gun.quality = PickupObject.ItemQuality.A;

            // Copies the base projectile so the edits below do not change the source gun. The copy
            // is deactivated and marked as a fake prefab so it only serves as a template, and it
            // is kept across scene loads.
            Projectile projectile = UnityEngine.Object.Instantiate<Projectile>(gun.DefaultModule.projectiles[0]);
            projectile.gameObject.SetActive(false);
            FakePrefab.MarkAsFakePrefab(projectile.gameObject);
            UnityEngine.Object.DontDestroyOnLoad(projectile);
            gun.DefaultModule.projectiles[0] = projectile;

            projectile.baseData.damage = 1.5f;
            projectile.pierceMinorBreakables = true;
            projectile.baseData.speed = 20f;
            projectile.baseData.force = 2f;
            projectile.AdditionalScaleMultiplier *= 0.75f;

            // Sets up 13 animation frames, each 40 by 44 pixels. Every per-frame list passed after
            // them must also have 13 entries.
            projectile.AnimateProjectileBundle("flameProj",
                StaticCollections.WeaponCollection, StaticCollections.WeaponAnimation, "flameProj",
                new List<IntVector2> {
                            new IntVector2(40, 44), new IntVector2(40, 44), new IntVector2(40, 44), new IntVector2(40, 44), new IntVector2(40, 44),
                            new IntVector2(40, 44), new IntVector2(40, 44), new IntVector2(40, 44), new IntVector2(40, 44), new IntVector2(40, 44),
                            new IntVector2(40, 44), new IntVector2(40, 44), new IntVector2(40, 44),               
                },
                        Toolbox.ConstructListOfSameValues(true, 13),
                        Toolbox.ConstructListOfSameValues(tk2dBaseSprite.Anchor.MiddleCenter, 13),
                        Toolbox.ConstructListOfSameValues(true, 13),
                        Toolbox.ConstructListOfSameValues(false, 13),
                        Toolbox.ConstructListOfSameValues((Vector3?)null, 13),
                        Toolbox.ConstructListOfSameValues((IntVector2?)null, 13),
                        Toolbox.ConstructListOfSameValues((IntVector2?)null, 13),
                        Toolbox.ConstructListOfSameValues((Projectile)null, 13)
                );
            projectile.objectImpactEventName = null;
            projectile.enemyImpactEventName = (PickupObjectDatabase.GetById(384) as Gun).DefaultModule.projectiles[0].enemyImpactEventName;
            // Empty pools mean hits on walls and enemies, and the projectile's death, show no
            // visual effect.
            projectile.hitEffects.tileMapHorizontal = new VFXPool { type = VFXPoolType.None, effects = new VFXComplex[0] };
            projectile.hitEffects.tileMapVertical = new VFXPool { type = VFXPoolType.None, effects = new VFXComplex[0] };
            projectile.hitEffects.enemy = new VFXPool { type = VFXPoolType.None, effects = new VFXComplex[0] };
            projectile.hitEffects.deathAny = new VFXPool { type = VFXPoolType.None, effects = new VFXComplex[0] };
            projectile.baseData.UsesCustomAccelerationCurve = true;

            // The speed multiplier eases from 1.5 at the start of the flight down to 0.3 at the
            // end, so each flame leaves fast and slows down.
            projectile.baseData.AccelerationCurve = AnimationCurve.EaseInOut(0f, 1.5f, 1f, 0.3f);

            // An emissive material with a brightness clamp makes the flame sprite glow.
            var mat = new Material(ShaderCache.Acquire("Brave/LitTk2dCustomFalloffTiltedCutoutEmissive"));
            mat.EnableKeyword("BRIGHTNESS_CLAMP_ON");
            mat.SetFloat("_EmissivePower", 100f);
            mat.SetFloat("_EmissiveColorPower", 1000f);
            projectile.sprite.renderer.material = mat;

            projectile.AppliesFire = true;
            // Each hit has a 35% chance to apply the fire effect taken from item 295.
            projectile.FireApplyChance = 0.35f;
            projectile.fireEffect = PickupObjectDatabase.GetById(295).GetComponent<BulletStatusEffectItem>().FireModifierEffect;

            gun.gunClass = GunClass.FIRE;
            gun.gunHandedness = GunHandedness.OneHanded;
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(384) as Gun).muzzleFlashEffects;

            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            gun.DefaultModule.customAmmoType = (PickupObjectDatabase.GetById(518) as Gun).DefaultModule.customAmmoType;
            projectile.gameObject.AddComponent<MaintainDamageOnPierce>();
            projectile.gameObject.AddComponent<FlamethrowerFire>();

            // Allows up to 100 enemy pierces and 100 bounces, so a flame rarely stops early.
            var pierceproj = projectile.gameObject.GetOrAddComponent<PierceProjModifier>();
            pierceproj.penetration = 100;
            var bounceproj = projectile.gameObject.GetOrAddComponent<BounceProjModifier>();
            bounceproj.numberOfBounces = 100;

            // Muzzle and barrel share the same point. It is set in world space while the gun
            // object is being built.
            gun.muzzleOffset = Toolbox.GenerateTransformPoint(gun.gameObject, new Vector2(2.25f, 0.5625f), "muzzle_point").transform;
            gun.barrelOffset = Toolbox.GenerateTransformPoint(gun.gameObject, new Vector2(2.25f, 0.5625f), "barrel_point").transform;
            projectile.shouldRotate = true;

            // Adds the gun to the item database, then keeps its assigned pickup ID.
            ETGMod.Databases.Items.Add(gun, false, "ANY");
            ID = gun.PickupObjectId;
        }
    }
}
