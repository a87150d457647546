/*
 * Builds the enemy prefabs from the bundle's sprite collections and registers them. Every enemy
 * starts as the same skeleton (sprite, animators, rigidbody with its hitbox, knockback, health,
 * actor, behaviour speculator with an empty attack group, bullet bank, visibility and a gun
 * attach point), which each enemy's BuildPrefab then fills in. Built prefabs are kept in
 * Dictionary by guid, and Init makes the enemy database load them from there.
 */
using System;
using System.Collections.Generic;
using Alexandria.PrefabAPI;
using MonoMod.RuntimeDetour;
using UnityEngine;

namespace ExpandBosses
{
    public static class EnemyBuilder
    {
        /// <summary>
        /// Every prefab built so far, by the guid it was built under.
        /// </summary>
        public static Dictionary<string, GameObject> Dictionary = new Dictionary<string, GameObject>();

        private static Hook getOrLoadByGuidHook;

        /// <summary>
        /// Hooks the enemy database so that a guid built here loads this plugin's prefab; any
        /// other guid goes on to the game's own lookup.
        /// </summary>
        public static void Init()
        {
            if (getOrLoadByGuidHook == null)
            {
                getOrLoadByGuidHook = new Hook(typeof(EnemyDatabase).GetMethod("GetOrLoadByGuid", new Type[] { typeof(string) }), typeof(EnemyBuilder).GetMethod("GetOrLoadByGuidHook"));
            }
        }

        public static AIActor GetOrLoadByGuidHook(Func<string, AIActor> orig, string guid)
        {
            GameObject prefab;
            if (guid != null && Dictionary.TryGetValue(guid, out prefab) && prefab)
            {
                return prefab.GetComponent<AIActor>();
            }
            return orig(guid);
        }

        /// <summary>
        /// Builds an inactive enemy prefab named name, showing defaultSpriteId of collection, with
        /// a hitbox of hitboxSize pixels at hitboxOffset. killTilemap stops it colliding with
        /// walls and fixesScale resets the sprite's scale.
        /// </summary>
        public static GameObject BuildPrefabBundle(string name, string guid, tk2dSpriteCollectionData collection, int defaultSpriteId, IntVector2 hitboxOffset, IntVector2 hitboxSize, bool killTilemap = false, bool fixesScale = false)
        {
            GameObject prefab = PrefabBuilder.BuildObject(name);

            tk2dSprite sprite = prefab.AddComponent<tk2dSprite>();
            sprite.SetSprite(collection, defaultSpriteId);
            if (fixesScale)
            {
                sprite.scale = Vector3.one;
            }

            tk2dSpriteAnimator spriteAnimator = prefab.AddComponent<tk2dSpriteAnimator>();
            AIAnimator aiAnimator = prefab.AddComponent<AIAnimator>();
            aiAnimator.spriteAnimator = spriteAnimator;

            SpeculativeRigidbody body = prefab.AddComponent<SpeculativeRigidbody>();
            body.CollideWithTileMap = !killTilemap;
            body.CollideWithOthers = true;
            body.PixelColliders = new List<PixelCollider>
            {
                MakeCollider(CollisionLayer.EnemyCollider, hitboxOffset, hitboxSize),
                MakeCollider(CollisionLayer.EnemyHitBox, hitboxOffset, hitboxSize),
            };

            prefab.AddComponent<KnockbackDoer>();
            prefab.AddComponent<HealthHaver>();

            AIActor aiActor = prefab.AddComponent<AIActor>();
            aiActor.EnemyGuid = guid;

            BehaviorSpeculator behaviorSpeculator = prefab.AddComponent<BehaviorSpeculator>();
            behaviorSpeculator.MovementBehaviors = new List<MovementBehaviorBase>();
            behaviorSpeculator.TargetBehaviors = new List<TargetBehaviorBase>();
            behaviorSpeculator.OverrideBehaviors = new List<OverrideBehaviorBase>();
            behaviorSpeculator.OtherBehaviors = new List<BehaviorBase>();
            behaviorSpeculator.AttackBehaviors = new List<AttackBehaviorBase>
            {
                new AttackBehaviorGroup { AttackBehaviors = new List<AttackBehaviorGroup.AttackGroupItem>() }
            };

            AIBulletBank bulletBank = prefab.AddComponent<AIBulletBank>();
            bulletBank.Bullets = new List<AIBulletBank.Entry>();

            prefab.AddComponent<ObjectVisibilityManager>();

            GameObject gunAttachPoint = new GameObject("GunAttachPoint");
            gunAttachPoint.transform.parent = prefab.transform;
            gunAttachPoint.transform.localPosition = Vector3.zero;

            Dictionary[guid] = prefab;
            return prefab;
        }

        private static PixelCollider MakeCollider(CollisionLayer layer, IntVector2 offset, IntVector2 size)
        {
            return new PixelCollider
            {
                ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual,
                CollisionLayer = layer,
                ManualOffsetX = offset.x,
                ManualOffsetY = offset.y,
                ManualWidth = size.x,
                ManualHeight = size.y,
            };
        }

        /// <summary>
        /// Gives targetObject an AIShooter set up like sourceShooter, holding gun startingGunId at
        /// gunAttachPoint in handObject's hand, and copies the bullets of sourceBulletBank into
        /// the target's bank.
        /// </summary>
        public static void DuplicateAIShooterAndAIBulletBank(GameObject targetObject, AIShooter sourceShooter, AIBulletBank sourceBulletBank, int startingGunId = 0, Transform gunAttachPoint = null, Transform bulletScriptAttachPoint = null, PlayerHandController handObject = null)
        {
            AIBulletBank bulletBank = targetObject.GetComponent<AIBulletBank>() ?? targetObject.AddComponent<AIBulletBank>();
            if (sourceBulletBank != null && sourceBulletBank != bulletBank)
            {
                bulletBank.Bullets = new List<AIBulletBank.Entry>(sourceBulletBank.Bullets);
            }

            AIShooter shooter = targetObject.GetComponent<AIShooter>() ?? targetObject.AddComponent<AIShooter>();
            shooter.equippedGunId = startingGunId != 0 ? startingGunId : sourceShooter.equippedGunId;
            shooter.handObject = handObject ?? sourceShooter.handObject;
            shooter.gunAttachPoint = gunAttachPoint ?? targetObject.transform.Find("GunAttachPoint");
            shooter.bulletScriptAttachPoint = bulletScriptAttachPoint;
            shooter.overallGunAttachOffset = sourceShooter.overallGunAttachOffset;
        }

        /// <summary>
        /// Makes the database entry that the ammonomicon and the console read, under enemyGuid.
        /// </summary>
        public static void AddEnemyToDatabase(GameObject enemyPrefab, string enemyGuid)
        {
            EnemyDatabaseEntry entry = new EnemyDatabaseEntry
            {
                myGuid = enemyGuid,
                encounterGuid = enemyGuid,
                isNormalEnemy = true,
                prefab = enemyPrefab.GetComponent<AIActor>(),
            };
            EnemyDatabase.Instance.Entries.Add(entry);
        }
    }
}
