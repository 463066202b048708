/*
 * The one overload of BepInEx's Harmony that Lib.Harmony lacks: PatchAll(Type) applies the patches
 * gathered in that one type. Lib.Harmony does the patching itself.
 */
using System;

namespace HarmonyLib
{
    public static class HarmonyTypeExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
