// Stand-in for the game's modding API: ETGMod (plug-in folder, item database and string tables),
// its console, its main behaviour's wait for the GameManager, GunBehaviour's base, and
// Gungeon.Game's id maps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

/// <summary>The base of a gun's own behaviour.</summary>
public class GunBehaviour : BraveBehaviour { }

public static class ETGMod
{
    /// <summary>The folder of the plug-in's DLL.</summary>
    public static string FolderPath(BaseUnityPlugin plugin)
    {
        return Path.GetDirectoryName(plugin.GetType().Assembly.Location);
    }

    public static class Databases
    {
        public static readonly ItemDB Items = new ItemDB();
        public static readonly StringDB Strings = new StringDB();
    }

    public class ItemDB
    {
        /// <summary>The prefix of the ids that NewGun and Add give in Gungeon.Game.Items.</summary>
        public const string ModPrefix = "outdated_gun_mods";

        /// <summary>"Earth Scorcher" becomes "earth_scorcher".</summary>
        public static string IdFromName(string name)
        {
            return name.ToLowerInvariant().Replace(' ', '_');
        }

        /// <summary>
        /// Makes a gun prefab (an inactive object kept out of the scene, with a sprite and a sprite
        /// animator) and registers it in Gungeon.Game.Items as "outdated_gun_mods:" + its id name.
        /// It gets its pickup id from Add.
        /// </summary>
        public Gun NewGun(string gunName, string gunNameShort)
        {
            var go = new GameObject(gunName);
            go.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<tk2dSprite>();
            go.AddComponent<tk2dSpriteAnimator>();
            var gun = go.AddComponent<Gun>();
            Gungeon.Game.Items.Add(ModPrefix + ":" + IdFromName(gunName), gun);
            return gun;
        }

        /// <summary>
        /// Gives the pickup the next free id in PickupObjectDatabase and returns it. A pickup that
        /// Gungeon.Game.Items does not hold yet is registered there as NewGun does.
        /// </summary>
        public int Add(PickupObject value, bool updateSpriteCollections = false, string floor = "ANY")
        {
            int id = PickupObjectDatabase.Add(value);
            if (!Gungeon.Game.Items.Contains(value))
                Gungeon.Game.Items.Add(ModPrefix + ":" + IdFromName(value.gameObject.name), value);
            return id;
        }
    }

    public class StringDB
    {
        public readonly StringTable Items = new StringTable();
        public readonly StringTable Enemies = new StringTable();
    }

    public class StringTable
    {
        public readonly Dictionary<string, string> Entries = new Dictionary<string, string>();

        public void Set(string key, string value) { Entries[key] = value; }

    }
}

/// <summary>
/// The game's console: Log keeps and prints lines; commands are groups and units with handlers,
/// run by RunCommand as the console runs a typed line.
/// </summary>
public static class ETGModConsole
{
    /// <summary>Every logged line, in order.</summary>
    public static readonly List<string> Lines = new List<string>();

    /// <summary>The top level of the commands.</summary>
    public static readonly CommandGroup Commands = new CommandGroup(null);

    public static void Log(string text, bool debugLog = false)
    {
        Lines.Add(text);
        Console.WriteLine(text);
    }

    /// <summary>
    /// Splits the line on spaces and walks the words: groups by name, then a unit by name; the
    /// handler reached gets the remaining words. False (and a logged line) when the first word
    /// names no command.
    /// </summary>
    public static bool RunCommand(string line)
    {
        string[] words = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        CommandGroup group = Commands;
        int i = 0;
        while (i < words.Length)
        {
            if (group.Groups.TryGetValue(words[i], out var sub))
            {
                group = sub;
                i++;
                continue;
            }
            if (group.Units.TryGetValue(words[i], out var unit))
            {
                unit?.Invoke(words.Skip(i + 1).ToArray());
                return true;
            }
            break;
        }
        if (group == Commands)
        {
            Log("Command not found: " + (words.Length > 0 ? words[0] : ""));
            return false;
        }
        group.Action?.Invoke(words.Skip(i).ToArray());
        return true;
    }

    public class CommandGroup
    {
        public readonly Action<string[]> Action;
        public readonly Dictionary<string, CommandGroup> Groups = new Dictionary<string, CommandGroup>();
        public readonly Dictionary<string, Action<string[]>> Units = new Dictionary<string, Action<string[]>>();

        public CommandGroup(Action<string[]> action) { Action = action; }

        /// <summary>Adds a group and returns it.</summary>
        public CommandGroup AddGroup(string name, Action<string[]> action = null)
        {
            var group = new CommandGroup(action);
            Groups[name] = group;
            return group;
        }

        /// <summary>Adds a unit and returns this group.</summary>
        public CommandGroup AddUnit(string name, Action<string[]> action)
        {
            Units[name] = action;
            return this;
        }
    }
}

/// <summary>
/// Keeps the callbacks that wait for the GameManager; the host calls OnGameManagerStarted once
/// the GameManager has started.
/// </summary>
public static class ETGModMainBehaviour
{
    static readonly List<Action<GameManager>> waiting = new List<Action<GameManager>>();

    /// <summary>The started GameManager, or null before the start.</summary>
    public static GameManager StartedGameManager;

    /// <summary>Runs the callback once the GameManager has started (at once if it has).</summary>
    public static void WaitForGameManagerStart(Action<GameManager> callback)
    {
        if (StartedGameManager != null) callback(StartedGameManager);
        else waiting.Add(callback);
    }

    /// <summary>Runs the waiting callbacks in the order they came.</summary>
    public static void OnGameManagerStarted(GameManager manager)
    {
        StartedGameManager = manager;
        var callbacks = waiting.ToList();
        waiting.Clear();
        foreach (var callback in callbacks) callback(manager);
    }
}

namespace Gungeon
{
    /// <summary>The console ids of the items and enemies.</summary>
    public static class Game
    {
        public static readonly IdMap<PickupObject> Items = new IdMap<PickupObject>();
        public static readonly IdMap<AIActor> Enemies = new IdMap<AIActor>();
    }

    public class IdMap<T> where T : class
    {
        public readonly Dictionary<string, T> Entries = new Dictionary<string, T>();

        /// <summary>The object with that id, or null.</summary>
        public T this[string id]
        {
            get { return Entries.TryGetValue(id, out var value) ? value : null; }
        }

        public void Add(string id, T value) { Entries[id] = value; }

        public bool Contains(T value) { return Entries.Values.Any(v => ReferenceEquals(v, value)); }

        /// <summary>Moves the object from one id to another; the old id must exist.</summary>
        public void Rename(string oldId, string newId)
        {
            if (!Entries.TryGetValue(oldId, out var value))
                throw new KeyNotFoundException("No object with id " + oldId);
            Entries.Remove(oldId);
            Entries[newId] = value;
        }
    }
}
