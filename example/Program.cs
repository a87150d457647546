// The host's part: loads the plug-in into the stand-in host the way the game and BepInEx would,
// starts the game, and runs console lines given as arguments or on standard input. The game's
// console prints each line it logs as it comes.
using System;
using System.Collections.Generic;
using BepInEx;
using ExpandBosses;
using UnityEngine;

Paths.PluginPath = AppContext.BaseDirectory;

// BepInEx puts every plug-in as a component on its manager object.
var manager = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(manager);
manager.AddComponent<ExpandedModule>();
Frames.Step();

// The game starts its GameManager, with the player in it.
var player = new GameObject("Player").AddComponent<PlayerController>();
var game = new GameObject("_GameManager").AddComponent<GameManager>();
game.PrimaryPlayer = player;
Frames.Step();

var lines = new List<string>(args);
if (lines.Count == 0 && Console.IsInputRedirected)
{
    for (string line; (line = Console.In.ReadLine()) != null;) lines.Add(line);
}
foreach (string line in lines)
{
    Console.WriteLine("> " + line);
    ETGModConsole.RunCommand(line);
    Frames.Step();
}
