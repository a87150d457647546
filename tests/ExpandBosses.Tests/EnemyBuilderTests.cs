/*
 * Builds one enemy prefab from a two-sprite collection, registers it under an id, and checks two
 * things: the prefab carries every component the enemies read, and both the GUID and the id
 * lookups return that same actor.
 */
using UnityEngine;
using Xunit;

namespace ExpandBosses.Tests
{
    public class EnemyBuilderTests
    {
        [Fact]
        public void BuiltPrefabCarriesWhatTheEnemiesReadAndTheDatabaseFindsIt()
        {
            var collection = new GameObject("collection").AddComponent<tk2dSpriteCollectionData>();
            // Two definitions, so sprite index 1 is the second one; the built sprite's spriteId is
            // asserted to be 1.
            collection.spriteDefinitions = new[] { tk2dSpriteDefinition.Blank("idle_001", 1f, 1f), tk2dSpriteDefinition.Blank("idle_002", 1f, 2f) };
            EnemyBuilder.Init();

            // The 1 reappears as the sprite id, and the second IntVector2's 9 reappears as the
            // first pixel collider's manual height.
            GameObject prefab = EnemyBuilder.BuildPrefabBundle("Test Goon", "test_goon_guid", collection, 1, new IntVector2(0, 0), new IntVector2(8, 9), false, true);
            EnemyBuilder.AddEnemyToDatabase(prefab, "exb:test_goon");

            Assert.False(prefab.activeSelf);
            Assert.Equal(1, prefab.GetComponent<tk2dSprite>().spriteId);
            Assert.NotNull(prefab.GetComponent<AIAnimator>().spriteAnimator);
            Assert.Equal(9, prefab.GetComponent<SpeculativeRigidbody>().PixelColliders[0].ManualHeight);
            Assert.NotNull(prefab.GetComponent<KnockbackDoer>());
            Assert.NotNull(prefab.GetComponent<HealthHaver>());
            Assert.NotNull(prefab.GetComponent<BehaviorSpeculator>().AttackBehaviorGroup);
            Assert.NotNull(prefab.GetComponent<AIBulletBank>().Bullets);
            Assert.NotNull(prefab.GetComponent<ObjectVisibilityManager>());
            Assert.NotNull(prefab.transform.Find("GunAttachPoint"));
            // The same instance comes back by GUID and by id, so registration stores the prefab's
            // actor itself.
            Assert.Same(prefab.GetComponent<AIActor>(), EnemyDatabase.GetOrLoadByGuid("test_goon_guid"));
            Assert.Same(prefab.GetComponent<AIActor>(), EnemyDatabase.GetEntry("exb:test_goon").GetPrefab<AIActor>());
            Assert.True(EnemyBuilder.Dictionary.ContainsKey("test_goon_guid"));
        }
    }
}
