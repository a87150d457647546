// Stand-in for Alexandria, the modding helper library: its sprite helpers (SpriteBuilder).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Alexandria.ItemAPI
{
    public static class SpriteBuilder
    {
        static tk2dSpriteCollectionData ammonomicon;

        /// <summary>The collection of the ammonomicon's icons (made empty on first use, kept out of the scene).</summary>
        public static tk2dSpriteCollectionData ammonomiconCollection
        {
            get
            {
                if (ammonomicon == null)
                {
                    var go = new GameObject("AmmonomiconCollection");
                    go.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    ammonomicon = go.AddComponent<tk2dSpriteCollectionData>();
                    ammonomicon.spriteCollectionName = "Ammonomicon";
                }
                return ammonomicon;
            }
            set { ammonomicon = value; }
        }

        /// <summary>Adds a copy of the definition at the end of the collection; returns its id.</summary>
        public static int AddSpriteToCollection(tk2dSpriteDefinition spriteDefinition, tk2dSpriteCollectionData collection)
        {
            if (spriteDefinition == null) throw new ArgumentNullException(nameof(spriteDefinition));
            var copy = new tk2dSpriteDefinition
            {
                name = spriteDefinition.name,
                position0 = spriteDefinition.position0,
                position1 = spriteDefinition.position1,
                position2 = spriteDefinition.position2,
                position3 = spriteDefinition.position3,
                material = spriteDefinition.material,
                materialInst = spriteDefinition.materialInst,
                materialId = spriteDefinition.materialId,
                attachPoints = spriteDefinition.attachPoints.ToArray(),
            };
            collection.spriteDefinitions = collection.spriteDefinitions.Concat(new[] { copy }).ToArray();
            return collection.spriteDefinitions.Length - 1;
        }
    }
}
