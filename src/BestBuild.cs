/*
 * Scores every piece of gear a character can equip and builds an equip plan for one weight
 * profile. MakePlan first sets the shared weight array W, from a preset or from the config entries
 * bound by BindConfig. It then turns the character's equippable things into ItemInfo records
 * through Info and reads the current loadout. For each candidate weapon, BestFor picks the
 * off-hand and each other slot by SlotScore, and Total scores the whole loadout as weighted Damage
 * plus FlatScore. A plan listing only not-yet-worn things is returned only when the best loadout
 * beats the current one by at least the minimum-gain weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace AutoBuild
{
    internal static class BestBuild
    {
        // ── Scoring weights (configurable) ───────────────────────────────
        internal static ConfigEntry<float> WDamage, WArmor, WResist, WEvasion, WHealth, WMinGain;
        /// <summary>
        /// Arrays are read by index: 0 damage, 1 armor, 2 resistance, 3 evasion, 4 health, 5
        /// minimum gain. This is the same order as CustomEntries, so custom weights land in the
        /// same positions.
        /// </summary>
        internal static readonly (string key, float[] w)[] Presets =
        {
            ("balanced",  new[] { 1f, 1.5f, 1.5f, 0.3f, 0.3f, 0.5f }),
            ("offensive", new[] { 2f, 0.75f, 0.75f, 0.2f, 0.2f, 0.5f }),
            ("defensive", new[] { 0.6f, 2.5f, 2.5f, 0.6f, 0.6f, 0.5f }),
        };
        /// <summary>
        /// Shared by every scoring method. It starts as the balanced preset and is replaced at the
        /// start of each MakePlan, so scores always use the profile of the latest plan.
        /// </summary>
        private static float[] W = Presets[0].w;

        private const float HitCap = 0.95f;          // max hit chance used in damage calc
        private const float CritDamageBonus = 0.5f;  // +50% damage on average when the crit stat is maxed
        /// <summary>
        /// Slots scored one at a time; the two hand slots are handled separately as weapon and
        /// off-hand.
        /// </summary>
        private static readonly eEquipmentSlots[] OtherSlots =
            { eEquipmentSlots.Head, eEquipmentSlots.Body, eEquipmentSlots.Hands,
              eEquipmentSlots.Feet, eEquipmentSlots.Ring, eEquipmentSlots.Amulet };

        /// <summary>
        /// The entries stay null until this runs, so CustomEntries, Step and the custom profile all
        /// depend on it being called first.
        /// </summary>
        public static void BindConfig(ConfigFile config)
        {
            WDamage    = config.Bind("BestBuild", "WeightDamage",    1f,
                "Value of 1 point of average damage per attack. / Valeur d'1 point de dégâts moyens.");
            WArmor     = config.Bind("BestBuild", "WeightArmor",     1.5f,
                "Value of 1 point of Armor. / Valeur d'1 point d'Armure.");
            WResist    = config.Bind("BestBuild", "WeightResistance", 1.5f,
                "Value of 1 point of Resistance. / Valeur d'1 point de Résistance.");
            WEvasion   = config.Bind("BestBuild", "WeightEvasion",   0.3f,
                "Value of 1 point of Evasion. / Valeur d'1 point d'Esquive.");
            WHealth    = config.Bind("BestBuild", "WeightHealth",    0.3f,
                "Value of 1 point of max HP. / Valeur d'1 PV max.");
            WMinGain   = config.Bind("BestBuild", "MinimumGain",     0.5f,
                "Minimum score gain needed to change the gear. / Gain minimum pour changer d'équipement.");
        }

        /// <summary>
        /// Builds a new array on every access, in the same index order as the preset arrays.
        /// </summary>
        internal static ConfigEntry<float>[] CustomEntries =>
            new[] { WDamage, WArmor, WResist, WEvasion, WHealth, WMinGain };

        private static float[] CustomWeights() => CustomEntries.Select(e => e.Value).ToArray();

        /// <summary>
        /// Clamps to the range 0 to 5 before rounding to two decimals, so the value never leaves
        /// that range. For example, 4.9 + 0.25 becomes 5, and 0.1 - 0.25 becomes 0.
        /// </summary>
        internal static void Step(ConfigEntry<float> entry, float delta)
        {
            entry.Value = (float)Math.Round(Math.Max(0f, Math.Min(5f, entry.Value + delta)), 2);
        }

        // Score of an item's flat stats (everything except ATK/CRT and its attack's stat).
        private static float FlatWeight(string stat)
        {
            // Only the first five weights follow the profile; every other stat has a fixed value
            // here. SPD and LCK match a case, so they get 0.3 and 0.15 and never reach the
            // PrimaryStats check below.
            switch (stat)
            {
                case "DEF": case "PDEF": return W[1];  // Armor
                case "RES": case "PRES": return W[2];  // Resistance
                case "EVD": case "PEVD": return W[3];  // Evasion
                case "MXHP": case "HP":  return W[4];  // Health
                case "HRG":              return 0.5f;
                case "PHY": case "MAG":  return 0.5f;
                case "THRN":             return 0.3f;
                case "SPD": case "PSPD": return 0.3f;
                case "FOC": case "PFOC": case "MXFOC": return 0.3f;
                case "SA": case "PA":    return 2f;    // high value
                case "MOV":              return 0.5f;
                case "FIND":             return 0.2f;
                case "LCK": case "PLCK": return 0.15f;
            }
            // Fallback for unlisted stats: for example STR or VIT gives 0.1, and any other name
            // gives 0.05.
            return PrimaryStats.Contains(stat) ? 0.1f : 0.05f;
        }

        private static readonly HashSet<string> PrimaryStats = new HashSet<string>
            { "STR", "VIT", "INT", "AWR", "TAL", "SPD", "LCK" };

        // ── Item data ────────────────────────────────────────────────────

        private class ItemInfo
        {
            public Thing Thing;
            public eEquipmentSlots[] Slots;
            public Dictionary<string, int> Stats = new Dictionary<string, int>();
            /// <summary>
            /// One entry per ability: damage range, accuracy, the stat that raises hit chance, and
            /// the ability's weight (how often it appears in the ability bag).
            /// </summary>
            public List<(float min, float max, int acc, string stat, float weight)> Attacks
                = new List<(float, float, int, string, float)>();

            /// <summary>
            /// Requires both at least one attack and a positive ATK stat.
            /// </summary>
            public bool IsWeapon => Attacks.Count > 0 && Stat("ATK") > 0;
            /// <summary>
            /// An item is treated as two-handed when it lists both hand slots.
            /// </summary>
            public bool TwoHanded => Slots.Contains(eEquipmentSlots.LeftHand)
                                  && Slots.Contains(eEquipmentSlots.RightHand);

            public int Stat(string key) => Stats.TryGetValue(key, out var v) ? v : 0;
            /// <summary>
            /// Picks the stat whose attacks carry the most total weight. For example, STR with
            /// weight 2 loses to INT with 1 + 1.5 = 2.5. The result is null when there are no
            /// attacks.
            /// </summary>
            public string AttackStat => Attacks.GroupBy(a => a.stat)
                .OrderByDescending(g => g.Sum(a => a.weight))
                .Select(g => g.Key).FirstOrDefault();
        }

        // Character-side data shared by every scoring call.
        private class Context
        {
            public Entity Character;
            public Dictionary<string, int> BaseStats = new Dictionary<string, int>();
            /// <summary>
            /// Caches every lookup, including 0 for names that are not eCharacterStats values or
            /// whose lookup throws. Each stat is therefore queried at most once per Context, and
            /// one Context is made per MakePlan.
            /// </summary>
            public int Base(string stat)
            {
                if (BaseStats.TryGetValue(stat, out var cached)) return cached;
                int val = 0;
                if (Enum.TryParse<eCharacterStats>(stat, out var eStat))
                {
                    try { val = CharacterHelper.GetStat(Character, eStat, true); }
                    catch { val = 0; }
                }
                BaseStats[stat] = val;
                return val;
            }
        }

        /// <summary>
        /// Every call builds a new ItemInfo, so two calls for the same thing give distinct objects.
        /// Code that compares loadouts must compare Thing, not ItemInfo.
        /// </summary>
        private static ItemInfo Info(Thing thing)
        {
            var info = new ItemInfo { Thing = thing, Slots = BuildLogic.Slots(thing) };

            if (InventoryHelper.TryGetEquippable(thing.ConfigName, out var eq) && eq.Stats != null)
            {
                foreach (var key in eq.Stats.Keys.ToList())
                {
                    int val;
                    // Prefers the thing's current stat value and falls back to the equippable's
                    // listed value when the lookup throws.
                    try { val = InventoryHelper.GetThingStat(thing, key); }
                    catch { val = eq.Stats[key]; }
                    info.Stats[key] = val;
                }
            }
            // Stats can also be granted as modifiers when the item is equipped.
            if (thing.BaseStatModifiers != null)
            {
                // Modifiers only add keys not already read above; a modifier whose lookup throws
                // is skipped.
                foreach (var kv in thing.BaseStatModifiers)
                    if (!info.Stats.ContainsKey(kv.Key))
                    {
                        try { info.Stats[kv.Key] = InventoryHelper.GetThingStat(thing, kv.Key); }
                        catch { }
                    }
            }

            // A weapon's damage and hit scaling live on its Interactable's abilities.
            try
            {
                var interactable = InventoryHelper.GetInteractable(thing.ConfigName);
                if (interactable?.Abilities != null)
                    foreach (var kv in interactable.Abilities)
                    {
                        var roll = kv.Value;
                        // Skips abilities with no roll, no positive maximum or no scaling stat, so
                        // such items end up with no attacks and are not weapons.
                        if (roll == null || roll.MaxValue <= 0 || string.IsNullOrEmpty(roll.Stat)) continue;
                        // Weight counts how many times the ability key appears in the bag; a
                        // missing or empty bag gives 1. An ability absent from a non-empty bag
                        // counts 0 and is raised to 0.5 so it still contributes.
                        float weight = interactable.AbilityBag != null && interactable.AbilityBag.Count > 0
                            ? interactable.AbilityBag.Count(a => a == kv.Key) : 1f;
                        if (weight <= 0) weight = 0.5f;
                        info.Attacks.Add(((float)roll.MinValue, (float)roll.MaxValue, roll.ACC, roll.Stat, weight));
                    }
            }
            catch { }

            return info;
        }

        // Average damage per attack, times a crit factor
        // derived from CRT (maxed CRT -> +50% damage on crit).
        private static float Damage(Context ctx, ItemInfo weapon, List<ItemInfo> all)
        {
            // Worked example: one attack with min 2, max 6, acc 20 and attribute 30 gives p = 0.5
            // and 4 damage. With ATK 3 and CRT 40 the result is 3 × 4 × (1 + 0.4 × 0.5) = 14.4.
            if (weapon == null || weapon.Attacks.Count == 0) return 0f;

            // ATK and CRT are summed over the whole loadout, not just the weapon.
            float atk = all.Sum(i => i.Stat("ATK"));
            float crt = all.Sum(i => i.Stat("CRT"));

            float weighted = 0f, totalWeight = 0f;
            foreach (var (min, max, acc, stat, weight) in weapon.Attacks)
            {
                // Character base plus every item's bonus to this stat, so armor that raises the
                // attack stat raises weapon damage.
                float attribute = ctx.Base(stat) + all.Sum(i => i.Stat(stat));
                // Hit chance is clamped to 0..0.95 and moves damage linearly from min toward max.
                float p = Math.Max(0f, Math.Min(HitCap, (attribute + acc) / 100f));
                weighted += weight * (min + (max - min) * p);
                totalWeight += weight;
            }
            // Weighted average over attacks; no weight yields 0.
            float avgDmg = totalWeight > 0 ? weighted / totalWeight : 0f;

            return atk * avgDmg * (1f + crt / 100f * CritDamageBonus);
        }

        // Flat "power" of an item outside its attacks: sum of stat value × stat weight.
        private static float FlatScore(ItemInfo item, string attackStat)
        {
            float score = 0f;
            foreach (var kv in item.Stats)
            {
                // These are skipped because Damage already values ATK, CRT and the attack stat.
                if (kv.Key == "ATK" || kv.Key == "CRT" || kv.Key == attackStat) continue;
                score += kv.Value * FlatWeight(kv.Key);
            }
            return score;
        }

        // Score of a whole loadout, with its weapon fixed.
        private static float Total(Context ctx, ItemInfo weapon, List<ItemInfo> all)
        {
            // A null weapon gives 0 damage and no skipped attack stat, so flat stats alone decide
            // the score.
            string attackStat = weapon?.AttackStat;
            return W[0] * Damage(ctx, weapon, all)
                 + all.Sum(i => FlatScore(i, attackStat));
        }

        // Value of `item` swapped into its slots next to `weapon` (damage + flat stats).
        private static float SlotScore(Context ctx, ItemInfo weapon, ItemInfo item)
        {
            // Marginal value: damage with weapon and item minus the weapon alone, plus the item's
            // flat score. Distinct stops the weapon from being counted twice when it is scored
            // against itself.
            var withItem = new List<ItemInfo> { weapon, item }
                .Where(x => x != null).Distinct().ToList();
            var without = new List<ItemInfo> { weapon }.Where(x => x != null).ToList();
            return W[0] * (Damage(ctx, weapon, withItem) - Damage(ctx, weapon, without))
                 + FlatScore(item, weapon?.AttackStat);
        }

        // ── Planning ─────────────────────────────────────────────────────

        private class Choice
        {
            public ItemInfo Weapon;
            public ItemInfo OffHand;
            public Dictionary<eEquipmentSlots, ItemInfo> Others = new Dictionary<eEquipmentSlots, ItemInfo>();
            public float Score;
            /// <summary>
            /// Distinct works on ItemInfo references; null slots are dropped.
            /// </summary>
            public List<ItemInfo> All => new[] { Weapon, OffHand }
                .Concat(Others.Values).Where(x => x != null).Distinct().ToList();
        }

        private static bool CanEquip(Thing thing, Entity character)
        {
            // Any exception from the check counts as not equippable.
            try { return EquipmentHelper.CanEquip(thing.ConfigName, character); }
            catch { return false; }
        }

        // Best item of the pool for a slot; the worn item is kept unless clearly beaten.
        private static ItemInfo BestFor(IEnumerable<ItemInfo> pool, ItemInfo worn, Context ctx, ItemInfo weapon)
        {
            // The worn item is the baseline, and a candidate must beat it by more than 0.01 to
            // replace it. With nothing worn, the baseline is 0, so only positive-scoring items are
            // picked and the result can be null.
            var best = worn;
            float bestScore = worn != null ? SlotScore(ctx, weapon, worn) : 0f;
            foreach (var item in pool)
            {
                float score = SlotScore(ctx, weapon, item);
                if (score > bestScore + 0.01f)
                {
                    best = item;
                    bestScore = score;
                }
            }
            return best;
        }

        public static BuildLogic.Plan MakePlan(Entity character, string profileKey)
        {
            // Any key other than "custom" must match a preset, because First throws when none
            // matches.
            W = profileKey == "custom" ? CustomWeights()
                : Presets.First(p => p.key == profileKey).w;
            string label = Loc.T(profileKey);
            var plan = new BuildLogic.Plan();
            var comp = character.Get<CharacterComponent>();
            var ctx = new Context { Character = character };

            // Everything the character currently has and is allowed to equip.
            var items = comp.Things
                .Where(t => !BuildLogic.IsPlaceholderThing(t)
                    && BuildLogic.Slots(t).Length > 0)
                .Where(t => CanEquip(t, character))
                .Select(Info).ToList();

            // Current loadout = what is equipped right now.
            ItemInfo Equipped(eEquipmentSlots slot)
            {
                // Returns null for an empty slot or for an id that is missing or a placeholder.
                if (!comp.Equipped.TryGetValue(slot, out var id) || string.IsNullOrEmpty(id)) return null;
                var thing = comp.Things.FirstOrDefault(t => t.Id == id);
                return (thing != null && !BuildLogic.IsPlaceholderThing(thing)) ? Info(thing) : null;
            }
            var current = new Choice { Weapon = Equipped(eEquipmentSlots.LeftHand) };
            var right = Equipped(eEquipmentSlots.RightHand);
            // A thing in both hands is kept only as the weapon, so a two-handed item is not
            // counted twice.
            if (right != null && (current.Weapon == null || right.Thing != current.Weapon.Thing))
                current.OffHand = right;
            foreach (var slot in OtherSlots)
            {
                var item = Equipped(slot);
                if (item != null) current.Others[slot] = item;
            }
            // Baseline that the best loadout must beat by the minimum gain.
            current.Score = Total(ctx, current.Weapon, current.All);

            // Candidates are the things that fit the left hand.
            var weapons = items.Where(i => i.Slots.Contains(eEquipmentSlots.LeftHand)).ToList();
            // The worn weapon always counts as a candidate, even if it is not among the item things.
            if (current.Weapon != null && !weapons.Any(w => w.Thing == current.Weapon.Thing))
                weapons.Add(current.Weapon);
            // With no weapon at all, a single null candidate still lets the armor slots be
            // planned, with damage 0.
            if (weapons.Count == 0) weapons.Add(null);

            Choice bestOverall = null;
            foreach (var weapon in weapons)
            {
                var choice = new Choice { Weapon = weapon };

                // A two-handed candidate leaves the off-hand empty.
                if (weapon == null || !weapon.TwoHanded)
                {
                    var offPool = items.Where(i =>
                        i.Slots.Contains(eEquipmentSlots.RightHand) &&
                        !i.Slots.Contains(eEquipmentSlots.LeftHand)).ToList();
                    // Keep the worn off-hand in the comparison (shields, daggers).
                    var worn = current.OffHand != null && !current.OffHand.TwoHanded
                        ? current.OffHand : null;
                    // The off-hand pool excludes anything that can also go in the left hand.
                    choice.OffHand = BestFor(offPool, worn, ctx, weapon);
                }

                foreach (var slot in OtherSlots)
                {
                    // The worn item for this slot is compared even when it is not among the
                    // equippable items.
                    current.Others.TryGetValue(slot, out var worn);
                    var pool = items.Where(i => i.Slots.Contains(slot)).ToList();
                    var item = BestFor(pool, worn, ctx, weapon);
                    if (item != null) choice.Others[slot] = item;
                }

                choice.Score = Total(ctx, weapon, choice.All);
                // A strict comparison keeps the earliest candidate when scores tie.
                if (bestOverall == null || choice.Score > bestOverall.Score) bestOverall = choice;
            }

            string attackStat = bestOverall.Weapon?.AttackStat;
            string statLabel = attackStat != null && Enum.TryParse<eCharacterStats>(attackStat, out var eStat)
                ? Loc.Stat(eStat) : "—";
            string weaponName = bestOverall.Weapon != null ? ItemName(bestOverall.Weapon.Thing) : "—";
            float dmg = Damage(ctx, bestOverall.Weapon, bestOverall.All);
            // The projected attack stat (base plus item bonuses) is capped at 95 for display.
            int projected = attackStat != null
                ? Math.Min(95, ctx.Base(attackStat) + bestOverall.All.Sum(i => i.Stat(attackStat))) : 0;

            // For example, with a current score of 20 and a minimum gain of 0.5, a best score of
            // 20.4 keeps the gear and 20.5 produces a plan.
            if (bestOverall.Score < current.Score + W[5])
            {
                plan.AlreadyMessage = Loc.T("bestAlready", label, ItemName(current.Weapon?.Thing));
                return plan;
            }

            // Compared by Thing, because Info makes new ItemInfo objects for the same things.
            var currentSet = new HashSet<Thing>(current.All.Select(i => i.Thing));
            foreach (var item in new[] { bestOverall.Weapon, bestOverall.OffHand }
                                 .Concat(bestOverall.Others.Values))
            {
                // Only things not already worn are added, each once, in order: weapon, off-hand,
                // then other slots.
                if (item != null && !currentSet.Contains(item.Thing) && !plan.ToEquip.Contains(item.Thing))
                    plan.ToEquip.Add(item.Thing);
            }

            // Sums only the DEF and RES keys; PDEF and PRES are not included here.
            int def = bestOverall.All.Sum(i => i.Stat("DEF"));
            int res = bestOverall.All.Sum(i => i.Stat("RES"));
            plan.ResultPrefix = Loc.T("bestResult", label, weaponName, statLabel, projected,
                dmg.ToString("0.0"), def, res, BuildLogic.ChangedToken);
            return plan;
        }

        /// <summary>
        /// Returns the translated name unless it is empty, equal to the config name or throws, in
        /// which case the config name is used; a null thing gives "—".
        /// </summary>
        private static string ItemName(Thing thing)
        {
            if (thing == null) return "—";
            try
            {
                string name = Lang.__t(thing.ConfigName);
                if (!string.IsNullOrEmpty(name) && name != thing.ConfigName) return name;
            }
            catch { }
            return thing.ConfigName;
        }
    }
}
