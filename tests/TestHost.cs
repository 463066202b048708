/*
 * What every test shares: the plug-in started once, as the example host starts it, in a new
 * working folder, with what it logged kept; and a new inventory on the example world, opened with
 * the settings back at their defaults and the game in English.
 */
using System;
using System.IO;
using AutoBuild.Example;
using Xunit;

// The plug-in, Unity and the game are static worlds of their own, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoBuild.Tests
{
    internal static class TestHost
    {
        internal static readonly string StartLog;
        internal static string ConfigText => File.ReadAllText(Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg"));
        private static InventoryController _inventory;

        static TestHost()
        {
            Environment.CurrentDirectory = Directory.CreateTempSubdirectory("autobuild").FullName;
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { Host.StartPlugin(); }
            finally { Console.SetOut(console); }
            StartLog = log.ToString();
        }

        internal static World Load() => Host.Load(Path.Combine(AppContext.BaseDirectory, "world.json"));

        internal static CharacterComponent Open(World world = null)
        {
            Plugin.Collapsed.Value = false;
            Plugin.Language.Value = "auto";
            for (int i = 0; i < BestBuild.CustomEntries.Length; i++) BestBuild.CustomEntries[i].Value = BestBuild.Presets[0].w[i];
            world ??= Load();
            if (_inventory != null) UnityEngine.Object.Destroy(_inventory.gameObject);
            _inventory = Host.Open(world.Character);
            return world.Character;
        }

        internal static string Shown => string.Join("\n", Host.Texts().ConvertAll(t => t.text));
    }
}
