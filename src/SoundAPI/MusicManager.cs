/*
 * Loads the plugin's music bank, which holds the two boss themes (Play_Guerilla_Groove,
 * Play_Voltigunners_Wrath) and the parasite's (Play_Stomach_Bug).
 */
namespace ExpandBosses.SoundAPI
{
    public static class MusicManager
    {
        public const string BankName = "ExpandBossesMusic.bnk";

        public static void Init()
        {
            SoundManager.LoadBank(BankName);
        }
    }
}
