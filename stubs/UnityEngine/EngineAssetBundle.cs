// Stand-in for the Unity engine's AssetBundle: a placeholder bundle is a plain text file that
// names the assets the plug-in loads; loading it makes blank assets of those names.
//
// Format (UTF-8, one statement a line; blank lines and lines starting with '#' are skipped; words
// are separated by spaces; NAME is the rest of the line and may hold spaces):
//   collection NAME          a GameObject NAME holding a tk2dSpriteCollectionData; the sprite
//                            lines that follow belong to it
//   sprite SPRITE [WxH]      a blank sprite definition SPRITE in the current collection; its size
//                            in pixels (16 to a unit), 16x16 by default; its bottom left at (0, 0)
//   sprites PREFIX FROM TO   a blank sprite PREFIX+n for each number n from FROM to TO, padded
//                            with zeros to FROM's width ("sprites branches_ 001 005" gives
//                            branches_001 ... branches_005)
//   animation NAME           a GameObject NAME holding a tk2dSpriteAnimation; its frames show
//                            sprites of the collection named by "uses", else of the last
//                            collection declared before it
//   uses NAME                the collection the current animation's frames show
//   clip CLIP FPS WRAP FRAMES
//                            a clip of the current animation; WRAP is a
//                            tk2dSpriteAnimationClip.WrapMode name (Loop, Once, ...); FRAMES is
//                            either a count N (frame i shows the sprite named CLIP_ and i+1 with
//                            three digits, CLIP_001 for frame 0, when the collection has it, else
//                            sprite 0) or sprite names separated by commas
//   event FRAME INFO         frame FRAME of the last clip carries an event: triggerEvent is set
//                            and eventInfo is INFO
//   material NAME            a Material NAME whose _MainTex is a blank Texture2D
//   texture NAME             a blank Texture2D NAME
//   object NAME              a plain GameObject NAME
// The GameObjects are kept inactive, out of the scene, as templates (a copy is active, as a copy of
// a prefab is). Asset names are matched ignoring case.
//
// Sample:
//   collection VoltigoonsCollection
//   sprite tree_001 48x64
//   sprites branches_ 001 005
//   material foltigoons material.mat
//   animation VoltigoonsAnimation
//   uses VoltigoonsCollection
//   clip heavySpawn 12 Once 24
//   event 19 Campfire
//   clip sniper_idle_left 8 Loop tree_001,branches_001
//   texture voltigunners_ammonomicon
//   object MeatFleshParticles
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads the placeholder bundle at path (format above); null when there is no such file.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            new BundleReader(bundle).Read(File.ReadAllLines(path));
            return bundle;
        }

        /// <summary>The asset of that name if it is a T; null otherwise.</summary>
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public Object LoadAsset(string name, Type type)
        {
            if (name == null || !assets.TryGetValue(name, out var asset) || !asset) return null;
            return type.IsInstanceOfType(asset) ? asset : null;
        }
        public bool Contains(string name) { return name != null && assets.ContainsKey(name); }

        sealed class BundleReader
        {
            readonly AssetBundle bundle;
            readonly Dictionary<string, tk2dSpriteCollectionData> collections = new Dictionary<string, tk2dSpriteCollectionData>(StringComparer.OrdinalIgnoreCase);
            readonly List<tk2dSpriteDefinition> sprites = new List<tk2dSpriteDefinition>();
            readonly List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
            tk2dSpriteCollectionData collection, lastCollection;
            tk2dSpriteAnimation animation;
            string animationUses;
            tk2dSpriteAnimationClip clip;
            // Frames name their sprites; they are resolved once every collection is known.
            sealed class PendingFrame { public tk2dSpriteAnimationFrame frame; public string collection, sprite; public bool optional; public int line; }
            readonly List<PendingFrame> pendingFrames = new List<PendingFrame>();
            int lineNumber;

            internal BundleReader(AssetBundle bundle) { this.bundle = bundle; }

            internal void Read(string[] lines)
            {
                for (lineNumber = 1; lineNumber <= lines.Length; lineNumber++)
                {
                    string line = lines[lineNumber - 1].Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    int space = line.IndexOf(' ');
                    string keyword = space < 0 ? line : line.Substring(0, space);
                    string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                    string[] words = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    switch (keyword)
                    {
                        case "collection": StartCollection(Need(rest)); break;
                        case "sprite": AddSprite(Need(words, 1)); break;
                        case "sprites": AddSprites(Need(words, 3)); break;
                        case "animation": StartAnimation(Need(rest)); break;
                        case "uses": NeedAnimation(); animationUses = Need(rest); break;
                        case "clip": AddClip(Need(words, 4)); break;
                        case "event": AddEvent(Need(words, 2)); break;
                        case "material": AddMaterial(Need(rest)); break;
                        case "texture": Add(Need(rest), new Texture2D(16, 16) { name = rest }); break;
                        case "object": Add(Need(rest), NewObject(rest)); break;
                        default: throw Fail("unknown statement '" + keyword + "'");
                    }
                }
                FinishCollection();
                FinishAnimation();
                foreach (var pending in pendingFrames) ResolveFrame(pending);
            }

            Exception Fail(string message) { return new FormatException("asset bundle " + bundle.name + ", line " + lineNumber + ": " + message); }
            string Need(string name) { if (name.Length == 0) throw Fail("a name is missing"); return name; }
            string[] Need(string[] words, int count) { if (words.Length < count) throw Fail("expected " + count + " words"); return words; }
            void NeedAnimation() { if (animation == null) throw Fail("no animation declared before this line"); }

            void Add(string name, Object asset)
            {
                if (bundle.assets.ContainsKey(name)) throw Fail("asset '" + name + "' is declared twice");
                bundle.assets[name] = asset;
            }

            static GameObject NewObject(string name)
            {
                var go = new GameObject(name);
                global::FakePrefab.MarkAsFakePrefab(go);
                return go;
            }

            void StartCollection(string name)
            {
                FinishCollection();
                FinishAnimation();
                var go = NewObject(name);
                collection = go.AddComponent<tk2dSpriteCollectionData>();
                collection.spriteCollectionName = name;
                collections[name] = collection;
                lastCollection = collection;
                Add(name, go);
            }

            void FinishCollection()
            {
                if (collection == null) return;
                collection.spriteDefinitions = sprites.ToArray();
                sprites.Clear();
                collection = null;
            }

            void AddSprite(string[] words)
            {
                if (collection == null) throw Fail("no collection declared before this sprite");
                float w = 16, h = 16;
                if (words.Length > 1)
                {
                    var size = words[1].Split('x');
                    if (size.Length != 2 || !float.TryParse(size[0], NumberStyles.Float, CultureInfo.InvariantCulture, out w)
                        || !float.TryParse(size[1], NumberStyles.Float, CultureInfo.InvariantCulture, out h))
                        throw Fail("a size is written WxH, e.g. 32x16");
                }
                sprites.Add(tk2dSpriteDefinition.Blank(words[0], w / 16f, h / 16f));
            }

            void AddSprites(string[] words)
            {
                if (collection == null) throw Fail("no collection declared before these sprites");
                if (!int.TryParse(words[1], out int from) || !int.TryParse(words[2], out int to)) throw Fail("FROM and TO are numbers");
                for (int n = from; n <= to; n++)
                    sprites.Add(tk2dSpriteDefinition.Blank(words[0] + n.ToString(CultureInfo.InvariantCulture).PadLeft(words[1].Length, '0'), 1f, 1f));
            }

            void StartAnimation(string name)
            {
                FinishCollection();
                FinishAnimation();
                var go = NewObject(name);
                animation = go.AddComponent<tk2dSpriteAnimation>();
                animationUses = null;
                Add(name, go);
            }

            void FinishAnimation()
            {
                if (animation == null) return;
                animation.clips = clips.ToArray();
                clips.Clear();
                animation = null;
                clip = null;
            }

            void AddClip(string[] words)
            {
                NeedAnimation();
                if (!float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float fps)) throw Fail("FPS is a number");
                if (!Enum.TryParse(words[2], true, out tk2dSpriteAnimationClip.WrapMode wrap)) throw Fail("unknown wrap mode '" + words[2] + "'");
                string clipName = words[0];
                clip = new tk2dSpriteAnimationClip { name = clipName, fps = fps, wrapMode = wrap };
                string collectionName = animationUses ?? lastCollection?.spriteCollectionName;
                var frames = new List<tk2dSpriteAnimationFrame>();
                bool counted = int.TryParse(words[3], out int count);
                var spriteNames = counted
                    ? Enumerable.Range(1, Math.Max(0, count)).Select(i => clipName + "_" + i.ToString("000", CultureInfo.InvariantCulture))
                    : string.Join(" ", words.Skip(3)).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
                foreach (var spriteName in spriteNames)
                {
                    var frame = new tk2dSpriteAnimationFrame();
                    frames.Add(frame);
                    pendingFrames.Add(new PendingFrame { frame = frame, collection = collectionName, sprite = spriteName, optional = counted, line = lineNumber });
                }
                clip.frames = frames.ToArray();
                clips.Add(clip);
            }

            void AddEvent(string[] words)
            {
                if (clip == null) throw Fail("no clip declared before this event");
                if (!int.TryParse(words[0], out int index) || index < 0 || index >= clip.frames.Length)
                    throw Fail("clip '" + clip.name + "' has no frame " + words[0]);
                clip.frames[index].triggerEvent = true;
                clip.frames[index].eventInfo = string.Join(" ", words.Skip(1));
            }

            void AddMaterial(string name)
            {
                var material = new Material(Shader.Find("Placeholder/Sprite")) { name = name };
                material.SetTexture("_MainTex", new Texture2D(16, 16) { name = name + " texture" });
                Add(name, material);
            }

            void ResolveFrame(PendingFrame pending)
            {
                tk2dSpriteCollectionData data = null;
                if (pending.collection != null) collections.TryGetValue(pending.collection, out data);
                int id = data != null ? data.GetSpriteIdByName(pending.sprite, -1) : -1;
                if (id < 0 && !pending.optional)
                {
                    lineNumber = pending.line;
                    throw Fail(data == null ? "no collection for the frames" : "collection " + pending.collection + " has no sprite '" + pending.sprite + "'");
                }
                pending.frame.spriteCollection = data;
                pending.frame.spriteId = Math.Max(id, 0);
            }
        }
    }
}
