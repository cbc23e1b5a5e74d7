/*
 * Stand-in for the form of PatchAll that the mod loader's own Harmony build has and Lib.Harmony
 * lacks: PatchAll(Type) patches just that class, handing on to Lib.Harmony.
 */
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
