/*
 * Chooses the gear that maximizes one stat and puts it on through the inventory's own equip
 * option. Apply and ApplyBest start ApplyRoutine on the Runner with a plan factory, which runs
 * inside the coroutine so the plan reflects the inventory at that moment. PlanUnconstrained
 * settles the hands first, comparing one two-hand item with a pair of one-hand picks, then picks
 * the best item per armor slot. ApplyRoutine equips the planned items one at a time through
 * TryStart and waits for each to show as equipped, while the shared _busy flag keeps a second run
 * from starting.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace AutoBuild
{
    // Picks the best build from everything the character can equip - the worn gear also sits
    // in the inventory, so it competes too - then equips it slot by slot through the game's
    // own inventory action system (options.Equip), the same code the on-screen button uses.
    internal static class BuildLogic
    {
        public static readonly eCharacterStats[] Stats =
        {
            eCharacterStats.STR, eCharacterStats.VIT, eCharacterStats.INT, eCharacterStats.AWR,
            eCharacterStats.TAL, eCharacterStats.SPD, eCharacterStats.LCK, eCharacterStats.DEF,
            eCharacterStats.RES, eCharacterStats.EVD, eCharacterStats.MXHP,
        };

        /// <summary>
        /// _busySince is stamped on every set, so the 20 s window counts from when the run started.
        /// </summary>
        private static bool _busy;
        private static float _busySince;

        /// <summary>True while an auto-equip run is running.</summary>
        public static bool IsBusy
        {
            // Self-healing: if a run gets stuck, the lock releases on its own after 20 s.
            get => _busy && Time.realtimeSinceStartup - _busySince < 20f;
            private set { _busy = value; _busySince = Time.realtimeSinceStartup; }
        }

        // Every access to the game's private inventory state goes through Harmony.
        private static readonly AccessTools.FieldRef<InventoryController, Entity> CurrentCharacter
            = AccessTools.FieldRefAccess<InventoryController, Entity>("_currentCharacter");

        /// <summary>
        /// Like CurrentCharacter, a field ref into the controller's private state; TryStart assigns
        /// its Thing.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryController, InventoryController.ContextStateData> ContextState
            = AccessTools.FieldRefAccess<InventoryController, InventoryController.ContextStateData>("_contextState");

        /// <summary>
        /// The three private methods are called through reflection, and Invoke wraps anything they
        /// throw in a TargetInvocationException.
        /// </summary>
        private static readonly System.Reflection.MethodInfo ContextMenuCallback
            = AccessTools.Method(typeof(InventoryController), "_contextMenuCallback");

        private static readonly System.Reflection.MethodInfo IsValidOption
            = AccessTools.Method(typeof(InventoryController), "_isValidInventoryOption");

        private static readonly System.Reflection.MethodInfo CanInteract
            = AccessTools.Method(typeof(InventoryController), "_canInteractWithItems");

        public static Entity GetCharacter(InventoryController ctrl) =>
            ctrl == null ? null : CurrentCharacter(ctrl);

        public static bool CanUse(InventoryController ctrl, Entity character)
        {
            // Only entities with a CharacterComponent qualify, and an exception from the game's
            // check counts as not allowed.
            if (ctrl == null || character == null || !character.Has<CharacterComponent>()) return false;
            try { return (bool)CanInteract.Invoke(ctrl, new object[] { character }); }
            catch { return false; }
        }

        // Unarmed fists and empty slots are placeholders, not real gear.
        private static bool IsPlaceholder(Thing thing) =>
            thing == null || string.IsNullOrEmpty(thing.ConfigName)
            || thing.ConfigName.StartsWith("UNARMED", System.StringComparison.Ordinal)
            || thing.ConfigName == "COSMETIC_HELMET_PLAYER_NONE"
            || thing.ConfigName == "COSMETIC_BACKPACK_PLAYER_NONE";

        private static int Score(Thing thing, eCharacterStats stat)
        {
            // Missing items score 0, as does any item whose stat lookup throws, so empty slots and
            // unreadable items add nothing to a total.
            if (thing == null) return 0;
            try { return InventoryHelper.GetThingStat(thing, stat); }
            catch { return 0; }
        }

        /// <summary>
        /// Items that are not equippable, or that have no slot list, get an empty array, which
        /// drops them from the candidates.
        /// </summary>
        private static eEquipmentSlots[] SlotsOf(Thing thing) =>
            InventoryHelper.TryGetEquippable(thing.ConfigName, out var equippable) && equippable.Slots != null
                ? equippable.Slots
                : new eEquipmentSlots[0];

        // What's worn in a slot, or null when empty.
        private static Thing WornIn(Entity character, CharacterComponent comp, eEquipmentSlots slot)
        {
            // Equipped maps a slot to an item id, which is resolved against the character's
            // Things; an id with no matching item, or one that points to a placeholder, counts as
            // empty.
            if (!comp.Equipped.TryGetValue(slot, out string id) || string.IsNullOrEmpty(id)) return null;
            Thing thing = comp.Things.FirstOrDefault(x => x.Id == id);
            return IsPlaceholder(thing) ? null : thing;
        }

        internal static bool IsDouble(Thing thing)
        {
            // Double means the item fits both hands, as a two-hand weapon does; IsOnly then keeps
            // such items out of single-hand picks.
            eEquipmentSlots[] slots = SlotsOf(thing);
            return slots.Contains(eEquipmentSlots.LeftHand) && slots.Contains(eEquipmentSlots.RightHand);
        }
        internal static bool IsOnly(Thing thing, eEquipmentSlots slot) =>
            SlotsOf(thing).Contains(slot) && !IsDouble(thing);

        /// <summary>
        /// The armor slots, each filled independently; the two hands are planned separately because
        /// one item can occupy both.
        /// </summary>
        private static readonly eEquipmentSlots[] SingleSlots =
        {
            eEquipmentSlots.Head, eEquipmentSlots.Body, eEquipmentSlots.Hands,
            eEquipmentSlots.Feet, eEquipmentSlots.Ring, eEquipmentSlots.Amulet,
        };

        /// <summary>Best weapon set (two-hand vs two hands, worn ones included), then the best item per other slot.</summary>
        private static Plan PlanUnconstrained(Entity character, eCharacterStats stat)
        {
            var comp = character.Get<CharacterComponent>();
            // Candidates are the character's Things, worn ones included, that have a slot and pass
            // CanEquip; an item whose CanEquip call throws is excluded.
            var candidates = comp.Things
                .Where(t => !IsPlaceholder(t) && SlotsOf(t).Length > 0)
                .Where(t => { try { return EquipmentHelper.CanEquip(t.ConfigName, character); } catch { return false; } })
                .ToList();

            var plan = new Plan();
            Thing wornLeft = WornIn(character, comp, eEquipmentSlots.LeftHand);
            Thing wornRight = WornIn(character, comp, eEquipmentSlots.RightHand);
            // A double item worn in both hands is counted once, because wornRight only adds when
            // it differs from wornLeft.
            int currentScore = Score(wornLeft, stat) + (wornRight != null && wornRight != wornLeft ? Score(wornRight, stat) : 0);

            // Option A: the best item that fits both hands at once.
            Thing bestDouble = candidates.Where(IsDouble)
                .OrderByDescending(t => Score(t, stat)).FirstOrDefault();
            // Option B: the best independent one-hand pick per hand. A single item lands in
            // every slot it fits, so letting them compete blindly would mix the two options.
            Thing bestLeft = candidates.Where(t => IsOnly(t, eEquipmentSlots.LeftHand))
                .OrderByDescending(t => Score(t, stat)).FirstOrDefault();
            // Best item for the off hand only; IsOnly keeps two-hand items out of both one-hand
            // picks.
            Thing bestRight = candidates.Where(t => IsOnly(t, eEquipmentSlots.RightHand))
                .OrderByDescending(t => Score(t, stat)).FirstOrDefault();

            int doubleScore = bestDouble != null ? Score(bestDouble, stat) : int.MinValue;
            Thing optLeft = bestLeft, optRight = bestRight;
            // A worn item that is itself double-hand is not a one-hand pick.
            if (wornLeft != null && !IsDouble(wornLeft) && (optLeft == null || Score(wornLeft, stat) >= Score(optLeft, stat))) optLeft = wornLeft;
            // wornRight != wornLeft skips a worn two-hand item, which already counts through
            // wornLeft.
            if (wornRight != null && wornRight != wornLeft && (optRight == null || Score(wornRight, stat) >= Score(optRight, stat))) optRight = wornRight;
            int pairScore = (optLeft != null ? Score(optLeft, stat) : 0) + (optRight != null ? Score(optRight, stat) : 0);
            bool haveIndependent = optLeft != null || optRight != null;

            int after = currentScore;
            // Example: a sword (3) and a shield (2) are worn, so currentScore is 5; a better sword
            // scores 4, making the pair 6; a two-hand item scoring 7 beats both 5 and 6 and is
            // chosen, and a tie with the pair would also go to it.
            if (bestDouble != null && doubleScore > currentScore && (!haveIndependent || doubleScore >= pairScore))
            {
                // A two-hand item that is already worn needs no equip but still sets the after
                // score.
                if (bestDouble != wornLeft) plan.ToEquip.Add(bestDouble);
                after = doubleScore;
            }
            else if (haveIndependent && pairScore > currentScore)
            {
                // Only hands whose pick differs from the worn item are queued, so an unchanged
                // hand costs no action.
                if (optLeft != null && optLeft != wornLeft) plan.ToEquip.Add(optLeft);
                if (optRight != null && optRight != wornRight) plan.ToEquip.Add(optRight);
                after = pairScore;
            }

            // At this point both scores cover the hands only; the armor loop below adds each slot
            // to them.
            plan.Before = currentScore;
            plan.After = after;

            // Armor is unconstrained: best item per slot.
            foreach (eEquipmentSlots slot in SingleSlots)
            {
                Thing worn = WornIn(character, comp, slot);
                int wornScore = Score(worn, stat);
                // Worn items are candidates too, and an equal score keeps the worn one because the
                // comparison is strict.
                Thing best = candidates.Where(t => SlotsOf(t).Contains(slot)).OrderByDescending(t => Score(t, stat)).FirstOrDefault();
                plan.Before += wornScore;
                // Example: a worn helmet scoring 2 and a bag helmet scoring 3 add 2 to Before and
                // 3 to After, and queue the bag helmet.
                if (best != null && best != worn && Score(best, stat) > wornScore)
                {
                    plan.ToEquip.Add(best);
                    plan.After += Score(best, stat);
                }
                else
                {
                    plan.After += wornScore;
                }
            }

            return plan;
        }

        /// <summary>Equip whatever improves the stat. Reports a one line result.</summary>
        public static void Apply(InventoryController ctrl, Entity character, eCharacterStats stat, System.Action<string> report)
        {
            // A click during a run, or with no controller or character, is ignored without a
            // report.
            if (IsBusy || ctrl == null || character == null) return;
            string name = Loc.Stat(stat);
            Runner.Get().StartCoroutine(ApplyRoutine(ctrl, character, () =>
            {
                Plan plan = PlanUnconstrained(character, stat);
                // The result text keeps ChangedToken in place of the count, which is only known
                // after equipping; ApplyRoutine substitutes it.
                plan.AlreadyMessage = Loc.T("already", name, plan.Before);
                plan.ResultPrefix = Loc.T("result", name, plan.Before, plan.After, ChangedToken);
                return plan;
            }, report));
        }

        /// <summary>Equip the profile's best build. Reports a one-line result.</summary>
        public static void ApplyBest(InventoryController ctrl, Entity character, string profileKey, System.Action<string> report)
        {
            if (IsBusy || ctrl == null || character == null) return;
            // Same flow as Apply, but the plan and its messages come from BestBuild.MakePlan for
            // the chosen profile.
            Runner.Get().StartCoroutine(ApplyRoutine(ctrl, character, () => BestBuild.MakePlan(character, profileKey), report));
        }

        internal const string ChangedToken = "#CHANGED#";
        internal static bool IsPlaceholderThing(Thing t) => IsPlaceholder(t);
        internal static eEquipmentSlots[] Slots(Thing t) => SlotsOf(t);

        // options.Equip's implementation validates and equips on _currentCharacter, which must
        // be the wanted character. Switch it for the duration of the option only, and put it
        // back right away.
        private static bool TryStart(InventoryController ctrl, Entity character, Thing thing, eInventoryOptions option)
        {
            // The option acts on _currentCharacter and on the context state's Thing, so both are
            // pointed at the wanted character and item before the game's validity check.
            Entity original = CurrentCharacter(ctrl);
            CurrentCharacter(ctrl) = character;
            var cs = ContextState(ctrl);
            Thing savedThing = cs.Thing;
            try
            {
                cs.Thing = thing;
                if (!(bool)IsValidOption.Invoke(ctrl, new object[] { option })) return false;
                ContextMenuCallback.Invoke(ctrl, new object[] { option });
                return true;
            }
            finally
            {
                // The user's selected item is always put back, and the character too when a
                // different one was swapped in, even when a reflective call throws.
                cs.Thing = savedThing;
                if (original != character) CurrentCharacter(ctrl) = original;
            }
        }

        /// <summary>
        /// Equips the plan computed at the moment this runs.
        /// </summary>
        private static System.Collections.IEnumerator ApplyRoutine(InventoryController ctrl, Entity character,
                                                                   System.Func<Plan> makePlan,
                                                                   System.Action<string> report)
        {
            // Locked before planning, so a click during planning is also ignored.
            IsBusy = true;
            var comp = character.Get<CharacterComponent>();
            Plan plan;
            // A planning exception is logged and releases the lock, and no report is sent.
            try { plan = makePlan(); }
            catch (System.Exception e) { Plugin.Log.LogError(e); IsBusy = false; yield break; }
            // An empty plan reports the plan's AlreadyMessage, which Apply builds from the before
            // score.
            if (plan.ToEquip.Count == 0) { IsBusy = false; report?.Invoke(plan.AlreadyMessage); yield break; }

            int changed = 0, blocked = 0;
            foreach (Thing thing in plan.ToEquip)
            {
                // Items that are already equipped are skipped and not counted as changes.
                if (EquipmentHelper.IsEquipped(thing, comp)) continue;
                // The run stops at the first refused or timed-out item, so blocked is at most 1
                // and later items are not tried.
                if (!TryStart(ctrl, character, thing, eInventoryOptions.Equip)) { blocked++; break; }
                // Wait for the game to report the item as equipped, for at most 5 s.
                float timeout = Time.realtimeSinceStartup + 5f;
                while (!EquipmentHelper.IsEquipped(thing, comp) && Time.realtimeSinceStartup < timeout) yield return null;
                if (EquipmentHelper.IsEquipped(thing, comp)) changed++; else { blocked++; break; }
                yield return null;
            }

            IsBusy = false;
            // Example: with changed = 2 the English prefix ends in "(2 item(s) changed)", and a
            // blocked item appends ", 1 blocked".
            string msg = plan.ResultPrefix.Replace(ChangedToken, changed.ToString());
            if (blocked > 0) msg += Loc.T("blocked", blocked);
            report?.Invoke(msg);
            // A failed refresh is only logged; the report has already gone out.
            try { ctrl.Refresh(force: false); } catch (System.Exception e) { Plugin.Log.LogWarning(e); }
            Panel.MarkDirty();
        }

        /// <summary>Scores before and after, the messages, and the items to equip.</summary>
        internal class Plan
        {
            /// <summary>
            /// Before and After are total scores for the chosen stat; ToEquip is equipped in list
            /// order, with the hands first in PlanUnconstrained.
            /// </summary>
            public int Before, After;
            public string AlreadyMessage;
            public string ResultPrefix;
            public System.Collections.Generic.List<Thing> ToEquip = new System.Collections.Generic.List<Thing>();
        }
    }
}
