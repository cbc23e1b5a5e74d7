/*
 * Harmony patches on the game's FlashlightController. A postfix on Start attaches a LightDriver
 * and, for the local player's flashlight, resets the shared state for the new level. The prefixes
 * on Hidden and Idle overwrite the controller's active flag from the player's shared state before
 * the original method runs.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

[assembly: IgnoresAccessChecksTo("Assembly-CSharp")]

namespace FrightLight
{
    [HarmonyPatch]
    internal static class Patches
    {
        [HarmonyPatch(typeof(FlashlightController), "Start")]
        [HarmonyPostfix]
        private static void StartPostfix(FlashlightController __instance)
        {
            // The check stops a second LightDriver from being added if Start runs again on the
            // same object.
            if (!__instance.GetComponent<LightDriver>())
                __instance.gameObject.AddComponent<LightDriver>().Init(__instance);
            if (__instance.PlayerAvatar && __instance.PlayerAvatar.isLocal)
                LightNet.NewLevel();
        }

        [HarmonyPatch(typeof(FlashlightController), "Hidden")]
        [HarmonyPrefix]
        private static void HiddenPrefix(FlashlightController __instance) { Decide(__instance); }

        [HarmonyPatch(typeof(FlashlightController), "Idle")]
        [HarmonyPrefix]
        private static void IdlePrefix(FlashlightController __instance) { Decide(__instance); }

        private static void Decide(FlashlightController fc)
        {
            var st = LightNet.For(fc.PlayerAvatar);
            if (st == null) return;

            // While alive, "stays on while crouching" == the game does not fold
            // the flashlight away. Death always puts it away.
            bool allowed = st.StayOn ? ContextAllows(fc) : fc.active;
            // With StayOn off, the game's own choice stands and the key can only turn the light
            // off; for example, with StayOn true, On true and the player crouching, ContextAllows
            // is true, so active is set to true.
            fc.active = allowed && st.On;
        }

        // Where a flashlight exists at all.
        internal static bool ContextAllows(FlashlightController fc)
        {
            // Each check returns false where the game has no flashlight: before the Main state, in
            // lobby or menu levels, in the shop unless the environment enables one there, and for
            // a disabled avatar.
            if (!GameDirector.instance || GameDirector.instance.currentState < GameDirector.gameState.Main) return false;
            if (SemiFunc.RunIsLobby() || SemiFunc.MenuLevel()) return false;
            if (SemiFunc.RunIsShop() && (!EnvironmentDirector.Instance || !EnvironmentDirector.Instance.AmbientLightOverrideShopFlashlight))
                return false;
            if (fc.hideFlashlight || !fc.PlayerAvatar || fc.PlayerAvatar.isDisabled) return false;
            return true;
        }
    }
}
