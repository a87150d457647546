/*
 * Applies sprite data shipped as JSON inside the plugin's assembly to a sprite collection. Each
 * resource under the given folder is named after the sprite definition it belongs to and lists
 * that sprite's attach points, such as where the hand holds a gun.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ExpandBosses.Storage
{
    public static class GunInt
    {
        [Serializable]
        public class SpriteJson
        {
            public AttachPointJson[] attachPoints;
        }

        [Serializable]
        public class AttachPointJson
        {
            public string name;
            public float x;
            public float y;
            public float angle;
        }

        /// <summary>
        /// path is a folder inside the assembly, written with '/', e.g. "ExpandBosses/GunJsons".
        /// Resources whose sprite is not in the collection are skipped.
        /// </summary>
        public static void EmbedJsonDataFromAssembly(Assembly assembly, tk2dSpriteCollectionData collection, string path)
        {
            string prefix = path.Replace('/', '.') + ".";
            foreach (string resource in assembly.GetManifestResourceNames())
            {
                if (!resource.StartsWith(prefix) || !resource.EndsWith(".json"))
                {
                    continue;
                }
                string spriteName = resource.Substring(prefix.Length, resource.Length - prefix.Length - ".json".Length);
                int spriteId = collection.GetSpriteIdByName(spriteName, -1);
                if (spriteId < 0)
                {
                    continue;
                }
                string text;
                using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
                {
                    text = reader.ReadToEnd();
                }
                SpriteJson json = JsonUtility.FromJson<SpriteJson>(text);
                tk2dSpriteDefinition.AttachPoint[] attachPoints = new tk2dSpriteDefinition.AttachPoint[json.attachPoints.Length];
                for (int i = 0; i < attachPoints.Length; i++)
                {
                    attachPoints[i] = new tk2dSpriteDefinition.AttachPoint
                    {
                        name = json.attachPoints[i].name,
                        position = new Vector3(json.attachPoints[i].x, json.attachPoints[i].y, 0f),
                        angle = json.attachPoints[i].angle,
                    };
                }
                collection.SetAttachPoints(spriteId, attachPoints);
            }
        }
    }
}
