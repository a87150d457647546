/*
 * Shared static helpers used when setting up guns, sprites and effects. They ease interpolation
 * values, edit sprite animation clips and their sprite definitions, build repeated-value lists for
 * per-frame setup calls, scatter debris shards from a behaviour, and create named attachment
 * points. None of them keeps state between calls, except that AddOffsetToFrames can share its list
 * of already-moved sprite ids across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;
using UnityEngine;
using tk2dRuntime.TileMap;
using Alexandria.DungeonAPI;
using Alexandria.EnemyAPI;
using Alexandria.NPCAPI;
using Alexandria.PrefabAPI;
using Dungeonator;
using Pathfinding;

namespace ExpandBosses
{
    public static class Toolbox
    {
        /// <summary>
        /// Eases t along the first quarter of a sine wave, so it rises quickly and then flattens
        /// out. For example, 0 gives 0, 0.5 gives about 0.707, and 1 gives 1.
        /// </summary>
        public static float SinLerpTValue(float t)
        {
            return Mathf.Sin(t * (Mathf.PI / 2));
        }

        /// <summary>
        /// Follows half a sine wave, so the value rises and falls back again. For example, 0 gives
        /// 0, 0.5 gives 1, and 1 gives 0.
        /// </summary>
        public static float SinLerpTValueFull(float t)
        {
            return Mathf.Sin(t * Mathf.PI);
        }

        // This tricks tk2dSpriteAnimator into thinking the animation is not a groundedframe, thus, will not give the animated character a Shadow.
        public static void SetAnimationUnGrounded(tk2dSpriteAnimator animator, string animationName)
        {
            foreach (var frame in animator.GetClipByName(animationName).frames)
            {
                frame.groundedFrame = false;
            }
        }
        /// <summary>
        /// Returns a list holding value length times. For reference types, every entry is the same
        /// instance. A length of zero or less gives an empty list.
        /// </summary>
        public static List<T> ConstructListOfSameValues<T>(T value, int length)
        {
            var newList = new List<T>();
            for (int i = 0; i < length; i++)
                newList.Add(value);
            return newList;
        }
        public static void SpawnDebris(this BraveBehaviour self, ShardCluster[] shardClusters, Vector2 direction, float minAngle, float maxAngle, float verticalSpeed, float minMagnitude, float maxMagnitude, float HeightOffOfGround = -2f)
        {
            // Picks where the debris starts. It uses the hitbox centre if there is a rigidbody,
            // otherwise the sprite's world centre, otherwise the transform position.
            Vector3 startPoint = (!self.specRigidbody) ? ((!self.sprite) ? self.transform.position : self.sprite.WorldCenter.ToVector3ZisY()) : self.specRigidbody.GetUnitCenter(ColliderType.HitBox).ToVector3ZisY();
            if (shardClusters != null && shardClusters.Length > 0)
            {
                // Seeds the low-discrepancy sequence. The seed is incremented for every shard
                // across all clusters, so shard angles spread evenly between minAngle and maxAngle
                // instead of clumping.
                int seed = UnityEngine.Random.Range(0, 10);
                for (int i = 0; i < shardClusters.Length; i++)
                {
                    ShardCluster shardCluster = shardClusters[i];
                    // The integer Random.Range excludes its upper bound, so the +1 makes
                    // maxFromCluster itself a possible count.
                    int shardCount = UnityEngine.Random.Range(shardCluster.minFromCluster, shardCluster.maxFromCluster + 1);
                    int firstObjectIndex = UnityEngine.Random.Range(0, shardCluster.clusterObjects.Length);
                    for (int j = 0; j < shardCount; j++)
                    {

                        float t = BraveMathCollege.GetLowDiscrepancyRandom(seed);
                        seed++;
                        float angle = Mathf.Lerp(minAngle, maxAngle, t);
                        // Scales the normalised direction by a random magnitude, sets
                        // verticalSpeed as the z component, then rotates it by angle degrees
                        // about the z axis.
                        Vector3 force = Quaternion.Euler(0f, 0f, angle) * ((direction.normalized * UnityEngine.Random.Range(minMagnitude, maxMagnitude)).ToVector3ZUp(verticalSpeed));
                        // Starts at a random cluster object and cycles through the rest. With 3
                        // objects and a start of 2, the shards use objects 2, 0, 1, 2 and so on.
                        int objectIndex = (firstObjectIndex + j) % shardCluster.clusterObjects.Length;
                        GameObject debris = SpawnManager.SpawnDebris(shardCluster.clusterObjects[objectIndex].gameObject, startPoint, Quaternion.identity);

                        if (debris)
                        {
                            tk2dSprite debrisSprite = debris.GetComponent<tk2dSprite>();
                            if (self.sprite && self.sprite.attachParent != null && debrisSprite != null)
                            {
                                // Debris takes the same attach parent and height off ground as
                                // this behaviour's sprite.
                                debrisSprite.attachParent = self.sprite.attachParent;
                                debrisSprite.HeightOffGround = self.sprite.HeightOffGround;
                            }
                            DebrisObject debrisObject = debris.GetComponent<DebrisObject>();
                            // Applies the per-axis multiplier first, then the overall force
                            // multiplier, before launching the debris.
                            force = Vector3.Scale(force, shardCluster.forceAxialMultiplier) * shardCluster.forceMultiplier;
                            debrisObject.Trigger(force, 0f, shardCluster.rotationMultiplier);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves the four corner positions of the sprite definition used by each listed frame. The
        /// definition lives in the sprite collection, so every clip that shows that sprite moves
        /// too. idList records the ids already moved, so a sprite shared by several frames moves
        /// only once. For example, if frames 0 and 2 both show sprite 7, only the offset enumerated
        /// first is applied. Passing the same list to later calls carries this guard across those
        /// calls.
        /// </summary>
        public static void AddOffsetToFrames(this tk2dSpriteAnimator animator, string animationName, Dictionary<int, Vector3> Offset, List<int> idListfallback = null)
        {
            var clip = animator.GetClipByName(animationName);
            var idList = idListfallback ?? new List<int>();

            foreach (KeyValuePair<int, Vector3> kvp in Offset)
            {
                int frame = kvp.Key;
                Vector3 move = kvp.Value;
                // The type pattern here only acts as a null check on the frame.
                if (clip.frames[frame] is tk2dSpriteAnimationFrame animframe)
                {
                    int id = animframe.spriteId;
                    if (!idList.Contains(id))
                    {
                        idList.Add(id);
                        clip.frames[frame].spriteCollection.spriteDefinitions[id].position0 += move;
                        clip.frames[frame].spriteCollection.spriteDefinitions[id].position1 += move;
                        clip.frames[frame].spriteCollection.spriteDefinitions[id].position2 += move;
                        clip.frames[frame].spriteCollection.spriteDefinitions[id].position3 += move;
                    }
                }
            }
        }
        public static void DestroyUnnecessaryHandObjects(Transform transform)
        {
            // Only direct children are checked, and only those named exactly as below.
            // Object.Destroy takes effect at the end of the frame, so removing children does not
            // disturb this loop.
            foreach (Transform child in transform.transform)
            {
                if (child.name == "BulletSkeletonHand(Clone)")
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
        }
        /// <summary>
        /// Creates a named child of attacher and places it at attachpoint in world coordinates, not
        /// local ones. The point is then looked up again by name through Find.
        /// </summary>
        public static GameObject GenerateTransformPoint(this GameObject attacher, Vector2 attachpoint, string name = "shootPoint")
        {
            GameObject point = PrefabBuilder.BuildObject(name);
            point.transform.parent = attacher.transform;
            point.transform.position = attachpoint;
            return attacher.transform.Find(name).gameObject;
        }
        /// <summary>
        /// Converts degrees to radians and returns the point at that angle on a circle centred on
        /// the origin. For example, 90 degrees with radius 2 gives about (0, 2).
        /// </summary>
        public static Vector2 GetUnitOnCircle(float angleDegrees, float radius)
        {
            float angleRadians = angleDegrees * (float)Math.PI / 180f;

            float x = radius * Mathf.Cos(angleRadians);
            float y = radius * Mathf.Sin(angleRadians);

            return new Vector2(x, y);
        }
    }
}
