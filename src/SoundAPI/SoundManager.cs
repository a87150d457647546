/*
 * Loads the plugin's sound bank into the game's sound engine, so that the custom events the
 * bosses post (the parasite's tell, scream, pain and groan) exist. The bank file ships beside the
 * plugin's DLL.
 */
using UnityEngine;

namespace ExpandBosses.SoundAPI
{
    public static class SoundManager
    {
        public const string BankName = "ExpandBossesSounds.bnk";

        public static void Init()
        {
            LoadBank(BankName);
        }

        /// <summary>
        /// Loads a bank file from the plugin's folder, logging when the sound engine refuses it.
        /// </summary>
        public static void LoadBank(string fileName)
        {
            AkSoundEngine.AddBasePath(ExpandedModule.FilePathFolder);
            uint bankId;
            AKRESULT result = AkSoundEngine.LoadBank(fileName, out bankId);
            if (result != AKRESULT.AK_Success)
            {
                ExpandedModule.Log($"{ExpandedModule.NAME}: Failed to load sound bank {fileName} ({result})", ExpandedModule.TEXT_COLOR);
            }
        }
    }
}
