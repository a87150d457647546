/*
 * The place for detours into the game's own code. None of the plugin's content needs one: the
 * enemy database hook lives with EnemyBuilder, which owns the prefabs it serves.
 */
namespace ExpandBosses.Code
{
    public static class Hooks
    {
        public static void Setup()
        {
        }
    }
}
