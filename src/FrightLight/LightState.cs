/*
 * Holds one player's flashlight settings. The local copy is filled by FromConfig. Pack turns it
 * into an object array that Photon can serialise for LightNet to send, and Unpack rebuilds a
 * remote copy from such an array, rejecting anything that does not match the expected layout.
 */
using UnityEngine;

namespace FrightLight
{
    // The torch of one player: what it looks like and how it flickers. Shared
    // through Photon (see LightNet); the local copy comes from the config.
    internal class LightState
    {
        public bool On = true;            // switched on (the key)
        public bool StayOn = true;        // crouching / crawling / tumbling do not hide it
        public bool Custom;               // use Color instead of the vanilla white
        public Color Color = Color.white;

        public bool Flicker = true;       // flicker near monsters
        public bool CloserFaster = true;  // the closer the monster, the more often the light blinks
        public float Radius = 20f;        // detection distance, metres
        public float OffMin = 0.08f, OffMax = 0.35f;  // blackout of one flicker, seconds
        public float GapMin = 0.6f,  GapMax = 8f;     // pause between two flickers, by distance

        /// <summary>
        /// The tag in slot 0 of every packet; Unpack drops any array whose first slot differs from
        /// it.
        /// </summary>
        internal const string Magic = "FRL1";

        public void FromConfig()
        {
            StayOn     = Plugin.CfgStayOn.Value;
            Custom     = Plugin.CfgCustomColor.Value;
            Color      = new Color(Plugin.CfgRed.Value / 255f, Plugin.CfgGreen.Value / 255f, Plugin.CfgBlue.Value / 255f);
            Flicker    = Plugin.CfgFlicker.Value;
            CloserFaster = Plugin.CfgCloserFaster.Value;
            Radius     = Plugin.CfgRadius.Value;
            // Each min/max pair is put in order whichever way it was entered; for example,
            // OffTimeMin 0.5 and OffTimeMax 0.1 give OffMin 0.1 and OffMax 0.5, so Random.Range in
            // LightDriver gets an ordered pair.
            OffMin     = Mathf.Min(Plugin.CfgOffMin.Value, Plugin.CfgOffMax.Value);
            OffMax     = Mathf.Max(Plugin.CfgOffMin.Value, Plugin.CfgOffMax.Value);
            GapMin     = Mathf.Min(Plugin.CfgGapMin.Value, Plugin.CfgGapMax.Value);
            GapMax     = Mathf.Max(Plugin.CfgGapMin.Value, Plugin.CfgGapMax.Value);
        }

        /// <summary>
        /// Unpack reads these same 14 slots by index, so adding or reordering fields has to be done
        /// in both methods together.
        /// </summary>
        public object[] Pack() => new object[]
        {
            Magic, On, StayOn, Custom, Color.r, Color.g, Color.b,
            Flicker, CloserFaster, Radius, OffMin, OffMax, GapMin, GapMax,
        };

        public static LightState Unpack(object data)
        {
            var d = data as object[];
            // An array longer than 14 is accepted and its extra slots are ignored; a slot of the
            // wrong type throws in its cast, and the catch turns that into null.
            if (d == null || d.Length < 14 || (d[0] as string) != Magic) return null;
            try
            {
                return new LightState
                {
                    On = (bool)d[1], StayOn = (bool)d[2], Custom = (bool)d[3],
                    Color = new Color((float)d[4], (float)d[5], (float)d[6]),
                    // Clamped: nobody wants an hour-long blackout because of a
                    // broken sender.
                    Flicker = (bool)d[7], CloserFaster = (bool)d[8],
                    Radius = Mathf.Clamp((float)d[9], 3f, 100f),
                    OffMin = Mathf.Clamp((float)d[10], 0.02f, 3f), OffMax = Mathf.Clamp((float)d[11], 0.02f, 3f),
                    GapMin = Mathf.Clamp((float)d[12], 0.1f, 60f), GapMax = Mathf.Clamp((float)d[13], 0.1f, 60f),
                };
            }
            catch { return null; }
        }
    }
}
