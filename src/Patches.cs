/*
 * The Harmony patches that Plugin applies. A postfix on InventoryController.Refresh hands the
 * refreshed controller to the panel and marks it dirty: that is how the panel learns which
 * inventory is open, and redraws after the game changes it.
 */
using HarmonyLib;

namespace AutoBuild
{
    internal static class Patches
    {
        // The game refreshes the inventory when it opens and after every change to it, so this
        // one postfix covers both.
        [HarmonyPatch(typeof(InventoryController), nameof(InventoryController.Refresh))]
        [HarmonyPostfix]
        private static void RefreshPostfix(InventoryController __instance)
        {
            Panel.Controller = __instance;
            Panel.MarkDirty();
        }
    }
}
