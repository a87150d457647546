/*
 * Finds and loads the plugin's asset bundle. The bundle is looked for first in the plugin's own
 * folder and then anywhere under BepInEx's plugin folder, since mod managers do not always keep
 * the plugin's files together.
 */
using System.IO;
using BepInEx;
using UnityEngine;

namespace ExpandBosses.Storage
{
    public static class AssetBundleLoader
    {
        /// <summary>
        /// Returns the loaded bundle, or null when no file of that name is found.
        /// </summary>
        public static AssetBundle LoadAssetBundleFromLiterallyAnywhere(string name)
        {
            string path = FindFile(ExpandedModule.FilePathFolder, name) ?? FindFile(Paths.PluginPath, name);
            return path == null ? null : AssetBundle.LoadFromFile(path);
        }

        private static string FindFile(string folder, string name)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return null;
            }
            string direct = Path.Combine(folder, name);
            if (File.Exists(direct))
            {
                return direct;
            }
            string[] found = Directory.GetFiles(folder, name, SearchOption.AllDirectories);
            return found.Length > 0 ? found[0] : null;
        }
    }
}
