/*
 * The rules the jobs rest on: the hands in a per-stat plan, the best build's minimum gain, the
 * lock that keeps a second run from starting, and an equip the game refuses during a run.
 */
using System.Collections.Generic;
using System.Linq;
using AutoBuild.Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace AutoBuild.Tests
{
    public class RuleTests
    {
        private static string[] PlanFor(CharacterComponent character, eCharacterStats stat) =>
            ((BuildLogic.Plan)AccessTools.Method(typeof(BuildLogic), "PlanUnconstrained").Invoke(null, new object[] { new Entity(character), stat }))
            .ToEquip.Select(t => t.ConfigName).ToArray();

        [Fact]
        public void PlanUnconstrainedWeighsATwoHandedItemAgainstTwoOneHandPicks()
        {
            World world = TestHost.Load();
            // Great axe, STR 4, against the iron sword (2 + 1) and a shield with no STR.
            Assert.Equal(new[] { "AXE_GREAT" }, PlanFor(world.Character, eCharacterStats.STR));
            world.Character.Things.First(t => t.ConfigName == "SHIELD_WOOD").BaseStatModifiers = new Dictionary<string, int> { ["STR"] = 2 };
            Assert.Equal(new[] { "SWORD_IRON", "SHIELD_WOOD" }, PlanFor(world.Character, eCharacterStats.STR));
            Assert.Equal(new[] { "ARMOR_CHAIN", "RING_VIGOR" }, PlanFor(world.Character, eCharacterStats.VIT));
        }

        [Fact]
        public void MakePlanChangesNothingBelowTheMinimumGain()
        {
            World world = TestHost.Load();
            var ring = new Thing { Id = "r", ConfigName = "RING_LUCK", BaseStatModifiers = new Dictionary<string, int> { ["LCK"] = -2 } };
            var character = new CharacterComponent { Things = { ring } };
            // LCK 1 and TAL 1 score 0.2, under the balanced profile's 0.5.
            BuildLogic.Plan plan = BestBuild.MakePlan(new Entity(character), "balanced");
            Assert.Empty(plan.ToEquip);
            Assert.StartsWith("★ Balanced: your gear is already the best", plan.AlreadyMessage);

            ring.BaseStatModifiers = null;
            character.Things.Add(new Thing { Id = "v", ConfigName = "RING_VIGOR" });
            Assert.Equal(new[] { "RING_VIGOR" }, BestBuild.MakePlan(new Entity(character), "balanced").ToEquip.Select(t => t.ConfigName));
        }

        [Fact]
        public void ASecondClickDuringARunIsIgnored()
        {
            CharacterComponent character = TestHost.Open();
            var reports = new List<string>();
            InventoryController inventory = Panel.Controller;
            BuildLogic.Apply(inventory, BuildLogic.GetCharacter(inventory), eCharacterStats.STR, reports.Add);
            Assert.True(BuildLogic.IsBusy);
            BuildLogic.ApplyBest(inventory, BuildLogic.GetCharacter(inventory), "balanced", reports.Add);
            while (BuildLogic.IsBusy) Frames.Run();

            Assert.Equal(new[] { "Strength: +1 → +4 (1 item(s) changed)" }, reports);
            Assert.Equal("2", character.Equipped[eEquipmentSlots.Head]);
        }

        [Fact]
        public void AnEquipTheGameRefusesDuringARunIsReportedBlocked()
        {
            CharacterComponent character = TestHost.Open();
            var reports = new List<string>();
            InventoryController inventory = Panel.Controller;
            // The run equips the axe first, then waits a frame before the iron helm.
            BuildLogic.ApplyBest(inventory, BuildLogic.GetCharacter(inventory), "balanced", reports.Add);
            character.Things.RemoveAll(t => t.ConfigName == "HELM_IRON");
            while (BuildLogic.IsBusy) Frames.Run();

            Assert.EndsWith("(1 item(s) changed), 1 blocked", Assert.Single(reports));
            Assert.False(character.Equipped.ContainsKey(eEquipmentSlots.Body));
        }
    }
}
