/*
 * The plug-in's jobs, each driven as the example host drives it: starting it, the panel beside the
 * inventory, collapsing it, the stat and profile buttons, the custom weights, and the language.
 */
using System.Linq;
using AutoBuild.Example;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AutoBuild.Tests
{
    /// <summary>
    /// The facts share static plug-in, Unity and game state, so each test starts from
    /// TestHost.Open, which resets the collapsed flag, the language and the custom weights to the
    /// first preset before it opens a new inventory.
    /// </summary>
    public class PanelTests
    {
        [Fact]
        public void StartingBindsTheSettingsCreatesTheRunnerPatchesRefreshAndLogs()
        {
            // StartLog is captured once by TestHost's static constructor, so this checks the first
            // start's output and not that of later StartPlugin calls.
            Assert.Contains("[Info   :Auto Build] Auto Build 1.0.0 loaded.", TestHost.StartLog);
            // Only section headers and key prefixes are matched, so the values written after each
            // key do not affect this check.
            foreach (string line in new[] { "[Interface]", "Collapsed = ", "Language = ", "[Position]", "InventoryGap = ",
                                            "[BestBuild]", "WeightDamage = ", "MinimumGain = " })
                Assert.Contains(line, TestHost.ConfigText);
            // Assert.Single requires exactly one Runner in the scene when this runs, not merely at
            // least one.
            Assert.Single(Object.FindObjectsOfType<Runner>());
            var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(InventoryController), nameof(InventoryController.Refresh)));
            // The postfix is found by its owner id, the same Plugin.PluginGuid that names the
            // config file read by TestHost.ConfigText.
            Assert.Contains(patches.Postfixes, p => p.owner == Plugin.PluginGuid);
        }

        [Fact]
        public void OpensBesideTheInventoryAndHidesWhenItCloses()
        {
            TestHost.Open();
            // Unity fills world corners in the order bottom-left, top-left, top-right,
            // bottom-right, so index 2 is the window's top-right and index 1 the panel's top-left.
            var window = new Vector3[4];
            var panel = new Vector3[4];
            ((RectTransform)Panel.Controller.transform).GetWorldCorners(window);
            // The title's button sits on the panel's frame.
            ((RectTransform)Host.Texts()[0].transform.parent.parent).GetWorldCorners(panel);
            // For a window whose top-right is at x = 500, the panel's left edge must be at 570,
            // and its top must be level with the window's top.
            Assert.Equal(window[2].x + 70, panel[1].x);
            Assert.Equal(window[2].y, panel[1].y);

            Panel.Controller.Close();
            // Frames are run before the check, so hiding may happen on a later frame rather than
            // inside Close.
            Frames.Run();
            Assert.Empty(Host.Texts());
        }

        [Fact]
        public void CollapsingIsSavedAndComesBackAtTheNextStart()
        {
            TestHost.Open();
            Host.Click("Auto build");
            // After the title is clicked, the title is the only text left, so the joined Shown
            // text equals it exactly.
            Assert.Equal("Auto build", TestHost.Shown);
            Assert.Contains("Collapsed = true", TestHost.ConfigText);

            Host.StartPlugin();
            // The new start rebinds the settings from the saved file, so the true value must
            // survive it.
            Assert.True(Plugin.Collapsed.Value);
        }

        [Fact]
        public void AStatButtonEquipsTheBestAndReports()
        {
            CharacterComponent character = TestHost.Open();
            // The item the user has selected in the window stays selected after the run.
            var selection = Traverse.Create(Panel.Controller).Field<InventoryController.ContextStateData>("_contextState").Value;
            selection.Thing = character.Things[0];
            Host.Click("Strength");
            Assert.Same(character.Things[0], selection.Thing);
            // The great axe (STR 4) beats the iron sword with the shield (3 + 0).
            Assert.Equal("4", character.Equipped[eEquipmentSlots.LeftHand]);
            // The two-handed axe fills both hand slots, so both hold the same value.
            Assert.Equal("4", character.Equipped[eEquipmentSlots.RightHand]);
            Assert.Contains("Strength: +1 → +4 (1 item(s) changed)", TestHost.Shown);
        }

        [Fact]
        public void AProfileButtonEquipsTheBestBuildAndReports()
        {
            CharacterComponent character = TestHost.Open();
            Host.Click("Balanced");
            Assert.Equal("LeftHand = Great axe, RightHand = Great axe, Head = Iron helm, Body = Chain mail, Hands = Thief's gloves, "
                         + "Feet = Swift boots, Ring = Ring of vigor, Amulet = Warding amulet", Host.Worn(character));
            Assert.Contains("★ Balanced: Great axe (Strength 34%)", TestHost.Shown);
            Assert.Contains("(7 item(s) changed)\nTip: save the result", TestHost.Shown);
        }

        [Fact]
        public void CustomWeightsStepWithinZeroToFiveAndEquipWithTheNewWeights()
        {
            CharacterComponent character = TestHost.Open();
            if (!TestHost.Shown.Contains("Minimum gain")) Host.Click("Custom settings");
            // The presses are more than enough to reach the ends, so the values pinned at 0 and 5
            // show that the steps stop at those limits.
            for (int i = 0; i < 7; i++) Host.Click("Armor −");
            for (int i = 0; i < 17; i++) Host.Click("Damage +");
            Assert.Equal(0f, BestBuild.WArmor.Value);
            Assert.Equal(5f, BestBuild.WDamage.Value);
            // Carriage returns are stripped so the check holds whether the file ends its lines
            // with CRLF or LF.
            Assert.Contains("WeightArmor = 0\n", TestHost.ConfigText.Replace("\r", ""));
            // Shown joins texts with a newline, so the label and its value, shown with two
            // decimals, are adjacent texts.
            Assert.Contains("Armor\n0.00", TestHost.Shown);

            Host.Click("★ Equip with these settings");
            Assert.Contains("★ Custom: Great axe", TestHost.Shown);
            // Armor counts for nothing now, so the iron helm (DEF 3, SPD -1) no longer beats the cap.
            Assert.Equal("2", character.Equipped[eEquipmentSlots.Head]);
        }

        [Fact]
        public void TheLanguageFollowsTheSettingOrElseTheGame()
        {
            TestHost.Open();
            Plugin.Language.Value = "fr";
            // Tick(true) applies the language at once; the auto case below takes the deferred path
            // through MarkDirty and Frames.Run.
            Panel.Tick(true);
            Host.Click("Force");
            Assert.Contains("Build auto", TestHost.Shown);
            Assert.Contains("Force : +1 → +4 (1 objet(s) changé(s))", TestHost.Shown);

            Plugin.Language.Value = "auto";
            Lang.CURRENT_LANG = "fr";
            Panel.MarkDirty();
            Frames.Run();
            Assert.Contains("Équilibré", TestHost.Shown);
            // Open resets Plugin.Language but not Lang.CURRENT_LANG, so setting it back here keeps
            // later tests in English.
            Lang.CURRENT_LANG = "en";
            Panel.Tick(true);
            Assert.Contains("Balanced", TestHost.Shown);
        }
    }
}
