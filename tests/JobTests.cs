// One short test for each job of the mod, through the plug-in as the loader and the game join it.
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace FrightLight.Tests
{
    /// <summary>
    /// Each test gets a fresh ModHost: the Main state, a room joined as actor 1, and an empty Sent
    /// list, with any settings changed through Set put back in Dispose.
    /// </summary>
    public class JobTests : ModHost
    {
        [Fact]
        public void Loading_binds_the_settings_patches_the_flashlight_and_starts_LightNet()
        {
            // A cfg file under the working folder's BepInEx/config would be read by ConfigFile at
            // load and could override these expected defaults.
            Assert.Equal(KeyCode.F, Plugin.CfgKey.Value);
            Assert.True(Plugin.CfgAutoOn.Value && Plugin.CfgStayOn.Value && !Plugin.CfgCustomColor.Value);
            Assert.Equal((20f, 0.08f, 8f), (Plugin.CfgRadius.Value, Plugin.CfgOffMin.Value, Plugin.CfgGapMax.Value));
            var fc = MyFlashlight();
            // Start runs in the first of these four 50 ms frames, so the checks below see a
            // LightDriver component on the flashlight. Because the constructor cleared Sent,
            // exactly one event is expected from then on.
            Frames(4);
            Assert.NotNull(fc.GetComponent<LightDriver>());
            Assert.Equal(LightNet.EventCode, Assert.Single(PhotonServer.Sent).Code);
        }

        [Fact]
        public void The_toggle_key_turns_the_light_off_and_on_again()
        {
            var fc = MyFlashlight();
            // Frames passes the key only to its first frame. Here the first frame runs Start and
            // then Update, which is expected to bring the light out.
            Frames(2);
            Assert.True(fc.LightActive);
            Frames(2, KeyCode.F);
            Assert.False(fc.LightActive);
            Frames(2, KeyCode.F);
            Assert.True(fc.LightActive);
        }

        [Fact]
        public void The_light_stays_out_while_crouching_and_the_game_decides_without_StayOn()
        {
            var fc = MyFlashlight();
            // Crouching makes the game's own Update choose active = false, so the light's staying
            // out below is down to StayOn.
            fc.PlayerAvatar.isCrouching = true;
            Frames(2);
            Assert.True(fc.LightActive);
            Set(Plugin.CfgStayOn, false);
            Frames(1);
            // With StayOn off, one frame is enough for Idle to put the light away, and it comes
            // back when the player stops crouching.
            Assert.False(fc.LightActive);
            fc.PlayerAvatar.isCrouching = false;
            Frames(1);
            Assert.True(fc.LightActive);
        }

        [Fact]
        public void A_custom_colour_tints_the_spotlight_until_it_is_switched_off()
        {
            // The colour is set before the first frame, so this is the colour expected back once
            // the custom colour is switched off.
            var vanilla = new Color(1f, 0.9f, 0.7f);
            var fc = MyFlashlight();
            fc.spotlight.color = vanilla;
            Set(Plugin.CfgCustomColor, true);
            Set(Plugin.CfgGreen, 0);
            Set(Plugin.CfgBlue, 0);
            Frames(2);
            // With green and blue set to 0, the test expects pure red, (1, 0, 0).
            Assert.Equal(new Color(1f, 0f, 0f), fc.spotlight.color);
            Set(Plugin.CfgCustomColor, false);
            Frames(1);
            Assert.Equal(vanilla, fc.spotlight.color);
        }

        [Fact]
        public void A_monster_within_the_radius_brings_blackouts()
        {
            var near = MyFlashlight();
            // The monster is at x = 5, so it is 5 m from the near light and 195 m from the far
            // one, well outside the expected default radius of 20. The 200 frames give 10 s of
            // play.
            var far = Flashlight(PhotonNetwork.LocalPlayer, 200f);
            Monster(5f);
            int[] blackouts = Blackouts(200, near, far);
            Assert.True(blackouts[0] >= 2, "blackouts near: " + blackouts[0]);
            Assert.Equal(0, blackouts[1]);
        }

        [Fact]
        public void Changes_are_sent_and_another_players_packet_drives_their_flashlight()
        {
            MyFlashlight();
            Player other = PhotonServer.Enter(2);
            // This flashlight belongs to actor 2, so it is not local, and it is placed 50 m away.
            var theirs = Flashlight(other, 50f);
            Frames(4);
            var sent = PhotonServer.Sent[0];
            Assert.Equal((LightNet.EventCode, ReceiverGroup.Others), (sent.Code, sent.Receivers));
            Assert.True(LightState.Unpack(sent.Data).On);

            // The packet is delivered as if sent by actor 2, the owner of theirs, and one frame is
            // expected to apply its colour and its On flag.
            PhotonServer.Deliver(2, LightNet.EventCode, new LightState { Custom = true, Color = new Color(0f, 1f, 0f) }.Pack());
            Frames(1);
            Assert.Equal(new Color(0f, 1f, 0f), theirs.spotlight.color);
            Assert.True(theirs.LightActive);
            PhotonServer.Deliver(2, LightNet.EventCode, new LightState { On = false }.Pack());
            Frames(1);
            Assert.False(theirs.LightActive);
        }

        [Fact]
        public void A_setting_changed_mid_level_refreshes_the_state_keeps_it_off_and_is_sent()
        {
            MyFlashlight();
            Frames(1);
            // The key is pressed only in the first of these eight frames, which turns the light
            // off. The following frames let that change be sent before Sent is cleared.
            Frames(8, KeyCode.F);
            PhotonServer.Sent.Clear();
            Set(Plugin.CfgFlicker, false);
            // Local is checked before any frame runs, so the change must reach it as the setting
            // is changed. It must also keep On false.
            Assert.False(LightNet.Local.Flicker);
            Assert.False(LightNet.Local.On);
            Frames(4);
            var st = LightState.Unpack(PhotonServer.Sent[PhotonServer.Sent.Count - 1].Data);
            Assert.False(st.Flicker || st.On);
        }

        [Fact]
        public void A_new_level_resets_the_light_to_AutoOn()
        {
            // Local is turned on before the level's flashlight exists. With AutoOn off, the new
            // flashlight is expected to reset it to off.
            LightNet.SetLocalOn(true);
            Set(Plugin.CfgAutoOn, false);
            var fc = MyFlashlight();
            Frames(2);
            Assert.False(LightNet.Local.On);
            Assert.False(fc.LightActive);
        }
    }
}
