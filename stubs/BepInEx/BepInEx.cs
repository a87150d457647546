// Stand-in for BepInEx, the plug-in loader: the attributes that declare a plug-in and the base
// class it derives from. The host's part (example/) creates the plug-in as BepInEx would.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public static class Paths
    {
        /// <summary>BepInEx's plugins folder; the host sets it.</summary>
        public static string PluginPath = "";
    }
}

namespace BepInEx.Configuration { internal static class NamespaceMarker { } }
