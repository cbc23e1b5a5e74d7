// The rules and error paths that the mod's jobs rest on, related cases grouped.
using System.Collections;
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace FrightLight.Tests
{
    public class RuleTests : ModHost
    {
        [Fact]
        public void Unpack_drops_malformed_packets_and_clamps_values()
        {
            // With builds a default packet and replaces the value in one slot. Pack returns
            // object[] with at least 14 slots, since slot 13 is written and a 13-slot prefix is
            // rejected.
            object[] With(int slot, object value) { var d = new LightState().Pack(); d[slot] = value; return d; }
            Assert.Null(LightState.Unpack(null));
            Assert.Null(LightState.Unpack("FRL1"));
            Assert.Null(LightState.Unpack(new LightState().Pack()[..13]));
            Assert.Null(LightState.Unpack(With(0, "FRL2")));
            // A double in slot 9 is rejected even though 20 is the default radius, so a packet is
            // dropped on a wrong type and not only on a bad value.
            Assert.Null(LightState.Unpack(With(9, 20.0)));
            // Values out of range are clamped rather than rejected: 1000 in the radius slot gives
            // 100, -1 for OffMin gives 0.02, and 3600 for GapMax gives 60.
            var d = With(9, 1000f);
            d[10] = -1f;
            d[13] = 3600f;
            var st = LightState.Unpack(d);
            Assert.Equal((100f, 0.02f, 60f), (st.Radius, st.OffMin, st.GapMax));
        }

        [Fact]
        public void FromConfig_orders_reversed_pairs()
        {
            // Each Set raises SettingChanged, and Local is read only after all four have been
            // made, when both pairs are expected swapped into order.
            Set(Plugin.CfgOffMin, 0.5f);
            Set(Plugin.CfgOffMax, 0.1f);
            Set(Plugin.CfgGapMin, 9f);
            Set(Plugin.CfgGapMax, 2f);
            var st = LightNet.Local;
            Assert.Equal((0.1f, 0.5f, 2f, 9f), (st.OffMin, st.OffMax, st.GapMin, st.GapMax));
        }

        [Fact]
        public void No_flashlight_where_the_game_has_none()
        {
            var fc = MyFlashlight();
            // Each setter must make ContextAllows refuse, and its undo must make it allow again.
            void Refused(System.Action set, System.Action undo)
            {
                set();
                Assert.False(Patches.ContextAllows(fc));
                undo();
                Assert.True(Patches.ContextAllows(fc));
            }
            Refused(() => SemiFunc.isLobby = true, () => SemiFunc.isLobby = false);
            Refused(() => SemiFunc.isMenuLevel = true, () => SemiFunc.isMenuLevel = false);
            Refused(() => director.currentState = GameDirector.gameState.Start, () => director.currentState = GameDirector.gameState.Main);
            // isShop stays true here, since its undo lets the shop override the flashlight
            // instead. The next test's ModHost constructor resets it.
            Refused(() => SemiFunc.isShop = true, () => environment.AmbientLightOverrideShopFlashlight = true);
            Refused(() => fc.hideFlashlight = true, () => fc.hideFlashlight = false);
            Refused(() => fc.PlayerAvatar.isDisabled = true, () => fc.PlayerAvatar.isDisabled = false);
        }

        [Fact]
        public void No_key_while_chatting_in_a_menu_or_on_another_players_light()
        {
            var mine = MyFlashlight();
            Frames(1);
            chat.chatActive = true;
            // The key is pressed while chat is active, then while a menu page is open. Neither
            // press may turn the light off.
            Frames(1, KeyCode.F);
            chat.chatActive = false;
            menu.currentMenuPage = Make<MenuPage>();
            Frames(1, KeyCode.F);
            menu.currentMenuPage = null;
            UnityEngine.Object.Destroy(mine.gameObject);
            Flashlight(PhotonServer.Enter(2));
            // The first frame runs the remote flashlight's Start. The key then falls on a frame
            // where only actor 2's flashlight is in the scene, and Local.On must stay true.
            Frames(1);
            Frames(1, KeyCode.F);
            Assert.True(LightNet.Local.On);
        }

        [Fact]
        public void LightNet_keeps_the_state_of_players_who_sent_a_valid_packet_in_this_room()
        {
            // This reads the private static field remote through reflection, so renaming that
            // field or changing its type breaks this test.
            int Known() => ((ICollection)typeof(LightNet).GetField("remote", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;
            Player other = PhotonServer.Enter(2);
            var theirs = Flashlight(other);
            var packet = new LightState().Pack();
            // Packets from actor 1, which is the local player, from actor 0, and with event code
            // 178 must all be ignored. They must leave nothing stored and trigger no send.
            PhotonServer.Deliver(1, LightNet.EventCode, packet);
            PhotonServer.Deliver(0, LightNet.EventCode, packet);
            PhotonServer.Deliver(2, 178, packet);
            Assert.Equal(0, Known());
            Assert.Empty(PhotonServer.Sent);

            PhotonServer.Deliver(2, LightNet.EventCode, packet);
            // Two valid packets from actor 2 are expected to cause exactly one send between them.
            PhotonServer.Deliver(2, LightNet.EventCode, packet);
            Assert.Single(PhotonServer.Sent);
            Assert.NotNull(LightNet.For(theirs.PlayerAvatar));
            PhotonServer.Leave(other);
            Assert.Null(LightNet.For(theirs.PlayerAvatar));

            // This packet arrives after actor 2 has left but while still in the room. Rejoining
            // must clear it, and leaving the room must clear what arrives after that.
            PhotonServer.Deliver(2, LightNet.EventCode, packet);
            PhotonServer.JoinRoom(1);
            Assert.Equal(0, Known());
            PhotonServer.Deliver(2, LightNet.EventCode, packet);
            PhotonServer.LeaveRoom();
            Assert.Equal(0, Known());
        }

        [Fact]
        public void LightNet_sends_at_most_once_per_150_ms()
        {
            // These 400 ms of frames put the last send well in the past before Sent is cleared.
            Frames(8);
            PhotonServer.Sent.Clear();
            for (int i = 0; i < 6; i++)
            {
                LightNet.SetLocalOn(!LightNet.Local.On);
                Frames(1);
                // The first toggle is sent at once. The other five frames cover 250 ms, room for
                // one more send at 150 ms spacing, so two sends are expected in all.
                if (i == 0) Assert.Single(PhotonServer.Sent);
            }
            Assert.Equal(2, PhotonServer.Sent.Count);
        }

        [Fact]
        public void CloserIsFaster_flickers_more_often_the_nearer_the_monster()
        {
            var near = MyFlashlight();
            // The edge light is 18 m from the monster at x = 1, inside the expected default radius
            // of 20, while the near light is 1 m away. Blackouts are random, so they are counted
            // over 400 frames, which is 20 s.
            var edge = Flashlight(PhotonNetwork.LocalPlayer, -17f);
            Monster(1f);
            int[] blackouts = Blackouts(400, near, edge);
            Assert.True(blackouts[0] > blackouts[1], $"near {blackouts[0]}, edge {blackouts[1]}");
        }
    }
}
