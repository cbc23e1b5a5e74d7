/*
 * Loads the mod: binds every setting to the BepInEx config file, installs the Harmony patches, and
 * creates a hidden, persistent GameObject that carries LightNet. The static Cfg entries are read
 * by LightState.FromConfig and LightNet. Any change to the config file pushes a fresh copy of the
 * local state to the network through LightNet.LocalChanged. Binding must finish before LightNet is
 * added, because AddComponent runs LightNet's Awake at once and that Awake reads the entries.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace FrightLight
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "Norletia.FrightLight";
        public const string NAME = "Fright Light";
        public const string VERSION = "1.0.0";

        /// <summary>
        /// Set once in Awake; the other classes write their messages through the static Log.
        /// </summary>
        internal static Plugin Instance;
        internal static ManualLogSource Log;

        /// <summary>
        /// These entries stay null until Awake has bound them, so nothing may read them earlier.
        /// </summary>
        internal static ConfigEntry<KeyCode> CfgKey;
        internal static ConfigEntry<bool> CfgAutoOn;
        internal static ConfigEntry<bool> CfgStayOn;
        internal static ConfigEntry<bool> CfgCustomColor;
        internal static ConfigEntry<int> CfgRed;
        internal static ConfigEntry<int> CfgGreen;
        internal static ConfigEntry<int> CfgBlue;
        internal static ConfigEntry<bool> CfgFlicker;
        internal static ConfigEntry<bool> CfgCloserFaster;
        internal static ConfigEntry<float> CfgRadius;
        internal static ConfigEntry<float> CfgOffMin;
        internal static ConfigEntry<float> CfgOffMax;
        internal static ConfigEntry<float> CfgGapMin;
        internal static ConfigEntry<float> CfgGapMax;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            CfgKey = Config.Bind("Controls", "ToggleKey", KeyCode.F,
                "Key that turns your flashlight on or off.");
            CfgAutoOn = Config.Bind("Controls", "AutoOn", true,
                "Your flashlight is switched on at the start of every level.");
            CfgStayOn = Config.Bind("Controls", "StayOnWhileCrouching", true,
                "Keep the flashlight out while crouching, crawling and tumbling (the game puts it away). " +
                "It still goes away when you die.");

            CfgCustomColor = Config.Bind("Color", "UseCustomColor", false,
                "Use the colour below for your flashlight. Other players with the mod see it too.");
            // The range validator keeps each channel within 0 to 255, so FromConfig's division by
            // 255 gives 0 to 1; for example, 128 becomes about 0.502.
            CfgRed   = Config.Bind("Color", "Red", 255, new ConfigDescription("Red, 0 to 255.", new AcceptableValueRange<int>(0, 255)));
            CfgGreen = Config.Bind("Color", "Green", 255, new ConfigDescription("Green, 0 to 255.", new AcceptableValueRange<int>(0, 255)));
            CfgBlue  = Config.Bind("Color", "Blue", 255, new ConfigDescription("Blue, 0 to 255.", new AcceptableValueRange<int>(0, 255)));

            CfgFlicker = Config.Bind("Flicker", "Enabled", true,
                "Your flashlight flickers when a monster is near.");
            CfgRadius = Config.Bind("Flicker", "DetectionRadius", 20f,
                new ConfigDescription("A monster within this distance (metres) makes the light flicker.",
                    new AcceptableValueRange<float>(3f, 100f)));
            CfgOffMin = Config.Bind("Flicker", "OffTimeMin", 0.08f,
                new ConfigDescription("Shortest blackout of a flicker (seconds).", new AcceptableValueRange<float>(0.02f, 3f)));
            CfgOffMax = Config.Bind("Flicker", "OffTimeMax", 0.35f,
                new ConfigDescription("Longest blackout of a flicker (seconds).", new AcceptableValueRange<float>(0.02f, 3f)));
            CfgGapMin = Config.Bind("Flicker", "GapMin", 0.6f,
                new ConfigDescription("Shortest time between two flickers (seconds), with the monster right next to you.",
                    new AcceptableValueRange<float>(0.1f, 60f)));
            CfgGapMax = Config.Bind("Flicker", "GapMax", 8f,
                new ConfigDescription("Longest time between two flickers (seconds), with the monster at the edge of the radius.",
                    new AcceptableValueRange<float>(0.1f, 60f)));
            CfgCloserFaster = Config.Bind("Flicker", "CloserIsFaster", true,
                "The closer the monster, the more often it flickers (gap goes from GapMax at the edge of the radius to GapMin up close). " +
                "Off: random gap between the two.");

            // Fires for any setting, ToggleKey and AutoOn included; LocalChanged keeps the current
            // on/off state instead of reading AutoOn, so editing the file mid-level does not
            // switch the light.
            Config.SettingChanged += (s, e) => LightNet.LocalChanged();

            // Only the Patches class is scanned, so a patch class elsewhere would not be applied.
            new Harmony(GUID).PatchAll(typeof(Patches));

            var go = new GameObject("FrightLight");
            // HideAndDontSave together with DontDestroyOnLoad keeps this object alive across scene
            // loads, along with the Photon callbacks and pending sends it carries.
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            go.AddComponent<LightNet>();

            Log.LogInfo(NAME + " " + VERSION + " loaded");
        }
    }
}
