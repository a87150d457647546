// Stand-in for Alexandria, the modding helper library: its helpers for guns, projectiles and
// pickups (descriptions, sprites, modules, ammo, projectile animations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Alexandria.ItemAPI
{
    public static class PickupHelpers
    {
        /// <summary>The descriptions set on each pickup.</summary>
        public static readonly Dictionary<PickupObject, string> ShortDescriptions = new Dictionary<PickupObject, string>();
        public static readonly Dictionary<PickupObject, string> LongDescriptions = new Dictionary<PickupObject, string>();

        public static void SetShortDescription(this PickupObject pickup, string text)
        {
            ShortDescriptions[pickup] = text;
        }

        public static void SetLongDescription(this PickupObject pickup, string text)
        {
            LongDescriptions[pickup] = text;
        }
    }

    public static class GunHelpers
    {
        /// <summary>Shows the named sprite of the collection on the gun.</summary>
        public static void SetupSprite(this Gun gun, tk2dSpriteCollectionData collection, string defaultSprite, int fps = 0)
        {
            var sprite = gun.GetComponent<tk2dSprite>() ?? gun.gameObject.AddComponent<tk2dSprite>();
            sprite.SetSprite(collection, collection.GetSpriteIdByName(defaultSprite));
        }

        /// <summary>As SetupSprite, for a collection whose sprites are already set up.</summary>
        public static void SetupSpritePrebaked(this Gun gun, tk2dSpriteCollectionData collection, string defaultSprite, int fps = 0)
        {
            SetupSprite(gun, collection, defaultSprite, fps);
        }

        /// <summary>
        /// Adds a copy of the other gun's default module to the gun's volley and returns it. With
        /// cloneProjectiles the copy has its own projectile lists (holding the same projectile
        /// prefabs); otherwise it shares the source's lists. With replaceModules the gun's other
        /// modules go.
        /// </summary>
        public static ProjectileModule AddProjectileModuleFrom(this Gun gun, Gun other, bool cloneProjectiles = true, bool replaceModules = false)
        {
            ProjectileModule module = ShallowCopy(other.DefaultModule);
            if (cloneProjectiles)
            {
                module.projectiles = new List<Projectile>(module.projectiles);
                module.chargeProjectiles = module.chargeProjectiles.Select(ShallowCopy).ToList();
            }
            if (gun.Volley == null) gun.Volley = new ProjectileVolley();
            if (replaceModules) gun.Volley.projectiles.Clear();
            gun.Volley.projectiles.Add(module);
            return module;
        }

        public static void SetBaseMaxAmmo(this Gun gun, int ammo)
        {
            gun.maxAmmo = ammo;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static T ShallowCopy<T>(T source) where T : class
        {
            return (T)memberwiseClone.Invoke(source, null);
        }
    }

    public static class ProjectileHelpers
    {
        /// <summary>
        /// Makes the projectile play the named clip of the animation library, with its sprite on
        /// the collection. The per-frame lists (sizes, anchors, offsets, ...) only shape how the
        /// frames are drawn and collide, and are not kept.
        /// </summary>
        public static void AnimateProjectileBundle(this Projectile projectile, string defaultClipName, tk2dSpriteCollectionData collection, tk2dSpriteAnimation animation, string animationName,
            List<IntVector2> pixelSizes, List<bool> lighteneds, List<tk2dBaseSprite.Anchor> anchors, List<bool> anchorsChangeColliders, List<bool> fixesScales,
            List<Vector3?> manualOffsets, List<IntVector2?> overrideColliderPixelSizes, List<IntVector2?> overrideColliderOffsets, List<Projectile> overrideProjectilesToCopyFrom)
        {
            var sprite = projectile.GetComponent<tk2dSprite>() ?? projectile.gameObject.AddComponent<tk2dSprite>();
            sprite.collection = collection;
            var animator = projectile.GetComponent<tk2dSpriteAnimator>() ?? projectile.gameObject.AddComponent<tk2dSpriteAnimator>();
            animator.Library = animation;
            animator.DefaultClipId = animation.GetClipIdByName(defaultClipName);
            animator.playAutomatically = true;
        }
    }
}
