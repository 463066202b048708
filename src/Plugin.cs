/*
 * Registers the add-on with BepInEx. On load it binds the interface settings and lets BestBuild
 * bind its own. It then creates the persistent Runner that drives the panel and the equip runs,
 * and applies the Harmony patches gathered in Patches.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace AutoBuild
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid    = "ixvebex.ftk2.autobuild";
        public const string PluginName    = "Auto Build";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Assigned first in Awake so the later steps can log; these are static so other classes
        /// reach the logger and settings without a Plugin instance.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigEntry<bool>   Collapsed;
        internal static ConfigEntry<string> Language;
        internal static ConfigEntry<int>    InventoryGap;

        private void Awake()
        {
            Log = Logger;
            Collapsed    = Config.Bind("Interface", "Collapsed", false, "Panel collapsed. / Panneau réduit.");
            Language     = Config.Bind("Interface", "Language", "auto", new ConfigDescription(
                "Mod language: auto (same as the game), en or fr. / Langue du mod : auto (comme le jeu), en ou fr.",
                new AcceptableValueList<string>("auto", "en", "fr")));
            InventoryGap = Config.Bind("Position", "InventoryGap", 70,
                "Gap between the panel and the inventory window. / Espace entre le panneau et la fenêtre d'inventaire.");

            BestBuild.BindConfig(Config);
            // Created here so the panel starts ticking as soon as the plugin loads, not on first
            // use.
            Runner.Get();
            new Harmony(PluginGuid).PatchAll(typeof(Patches));
            Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }
    }
}
