// Stand-in for the BepInEx mod loader, which can't be had here: the members the plugin uses. The
// host sets Paths.ConfigPath, creates the plugin and sends it Awake as the loader does.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour { }

    public static class Paths
    {
        public static string ConfigPath;
    }
}
