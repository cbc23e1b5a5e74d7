/*
 * A per-flashlight component that Patches adds in FlashlightController.Start. Update handles the
 * toggle key for the local player only and flips LightNet's local state, which Patches.Decide then
 * applies to the flashlight. LateUpdate runs after every Update in the frame and reads the owner's
 * settings through LightNet.For, so remote players' lights follow the settings their owners
 * shared. It overrides the spotlight colour and, while a monster is within the radius, forces the
 * intensity to zero for short blackouts separated by gaps.
 */
using UnityEngine;

namespace FrightLight
{
    // Drives one flashlight:
    //   - chosen colour (vanilla white if set to)
    //   - flickers when a monster is near - the closer, the more often
    //   - key toggle for the local player
    // Everything lives on the flashlight's own GameObject: new level, new object.
    internal class LightDriver : MonoBehaviour
    {
        private FlashlightController fc;

        /// <summary>
        /// Captured once in Init, before any custom colour is applied, and put back when the custom
        /// colour is switched off.
        /// </summary>
        private Color vanillaColor;
        private bool colored;

        private bool haloOff;
        private float gapTimer = -1f;     // -1 = new monster episode, roll the first gap
        private float offTimer;
        private float scanTimer;
        /// <summary>
        /// Distance in metres to the nearest monster inside the radius, or -1 when there is none;
        /// it is refreshed every 0.25 s, not every frame.
        /// </summary>
        private float nearest = -1f;

        internal void Init(FlashlightController c)
        {
            fc = c;
            if (fc.spotlight) vanillaColor = fc.spotlight.color;
        }

        private void Update()
        {
            // Remote players' lights get a LightDriver too, but only the owner's key toggles; each
            // client sends its own state through LightNet.
            if (!fc || !fc.PlayerAvatar || !fc.PlayerAvatar.isLocal) return;
            if (!Input.GetKeyDown(Plugin.CfgKey.Value) || !CanUseKeys()) return;

            // The key only works where the flashlight is allowed to show
            // (never in the lobby or a menu level; crouching is allowed - see Patches).
            if (!Patches.ContextAllows(fc)) return;

            // Only the shared state changes here; the flashlight follows on its next Hidden or
            // Idle call through Patches.Decide.
            LightNet.SetLocalOn(!LightNet.Local.On);
            Plugin.Log.LogInfo("Flashlight " + (LightNet.Local.On ? "on" : "off"));
        }

        // No key while chatting or in a menu.
        internal static bool CanUseKeys()
        {
            if (ChatManager.instance && ChatManager.instance.chatActive) return false;
            if (MenuManager.instance && MenuManager.instance.currentMenuPage) return false;
            return true;
        }

        private void LateUpdate()
        {
            if (!fc || !fc.spotlight) return;
            LightState st = LightNet.For(fc.PlayerAvatar);

            // Colour: the spotlight's own colour. Vanilla goes back when it stops.
            if (st != null && st.Custom)
            {
                fc.spotlight.color = st.Color;
                colored = true;
            }
            else if (colored)
            {
                fc.spotlight.color = vanillaColor;
                colored = false;
            }

            // A hidden or switched-off light cancels any blackout and resets gapTimer, so the next
            // monster encounter starts again with an early first flicker.
            bool showing = fc.LightActive && fc.spotlight.enabled;
            if (st == null || !st.Flicker || !showing) { EndBlackout(); gapTimer = -1f; return; }

            if ((scanTimer -= Time.deltaTime) <= 0f)
            {
                scanTimer = 0.25f;
                nearest = NearestMonster(st.Radius);
            }
            if (nearest < 0f) { EndBlackout(); gapTimer = -1f; return; }

            if (offTimer > 0f)
            {
                offTimer -= Time.deltaTime;
                // Intensity is held at zero on every frame of the blackout, while the halo is
                // turned off once; haloOff records that, so EndBlackout re-enables only a halo
                // that this code disabled.
                fc.spotlight.intensity = 0f;
                if (fc.halo && fc.halo.enabled) { fc.halo.enabled = false; haloOff = true; }
                if (offTimer <= 0f) { EndBlackout(); gapTimer = Gap(st); }
            }
            else
            {
                if (gapTimer < 0f) gapTimer = Gap(st) * Random.Range(0.2f, 0.6f); // first flash comes early-ish
                if ((gapTimer -= Time.deltaTime) <= 0f)
                    offTimer = Random.Range(st.OffMin, st.OffMax);
            }
        }

        private float Gap(LightState st)
        {
            if (!st.CloserFaster) return Random.Range(st.GapMin, st.GapMax);
            // t is 0 with the monster on top of the player and 1 at the edge of the radius, and
            // the Max guards against division by zero; for example, with radius 20, a monster at 5
            // m and gaps 0.6 to 8: t = 0.25, Lerp gives 2.45 s, and the random factor makes it
            // about 1.84 to 3.06 s.
            float t = Mathf.Clamp01(nearest / Mathf.Max(0.1f, st.Radius));
            return Mathf.Lerp(st.GapMin, st.GapMax, t) * Random.Range(0.75f, 1.25f);
        }

        private void EndBlackout()
        {
            offTimer = 0f;
            // The halo is set to the current LightActive, not to whatever state it had before the
            // blackout.
            if (haloOff && fc.halo) fc.halo.enabled = fc.LightActive;
            haloOff = false;
        }

        private float NearestMonster(float radius)
        {
            var ed = EnemyDirector.instance;
            if (!ed || ed.enemiesSpawned == null) return -1f;
            Vector3 me = fc.transform.position;
            // Squared distances spare a square root per monster; starting best at radius squared
            // means only monsters inside the radius count, and bestSqr stays -1 when none do.
            float best = radius * radius, bestSqr = -1f;
            foreach (var ep in ed.enemiesSpawned)
            {
                if (!ep || !ep.Spawned || !ep.Enemy) continue;
                var t = ep.Enemy.CenterTransform ? ep.Enemy.CenterTransform : ep.Enemy.transform;
                float d = (t.position - me).sqrMagnitude;
                if (d <= best) { best = d; bestSqr = d; }
            }
            return bestSqr < 0f ? -1f : Mathf.Sqrt(bestSqr);
        }

        /// <summary>
        /// Ends a blackout when the component is disabled in the middle of a flicker, so the halo
        /// is not left off.
        /// </summary>
        private void OnDisable() { EndBlackout(); }
    }
}
