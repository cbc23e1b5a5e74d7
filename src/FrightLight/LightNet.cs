/*
 * Keeps one LightState per player: a local copy built from the config and a dictionary of remote
 * copies keyed by Photon actor number. A change to the local copy only sets a dirty flag, and
 * Update then sends the whole packed state to the other clients as a reliable custom event, at
 * most once every 0.15 s. Incoming events fill the dictionary, and the first packet from a player
 * triggers an immediate reply so that both sides learn each other's state. Joining or leaving a
 * room clears the dictionary; a player leaving removes only their entry.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace FrightLight
{
    // Who has a Fright Light, and what it looks like - shared through Photon's
    // own custom-event channel: without the mod a player never sees a thing,
    // with it they see the colour and the flicker.
    internal class LightNet : MonoBehaviour, IInRoomCallbacks, IMatchmakingCallbacks
    {
        internal const byte EventCode = 177;

        internal static readonly LightState Local = new LightState();
        /// <summary>
        /// Entries are added only by OnEvent, so a player who never sent a valid packet has no
        /// entry and For returns null for them.
        /// </summary>
        private static readonly Dictionary<int, LightState> remote = new Dictionary<int, LightState>();

        private static bool dirty;
        private static float sendTimer;

        private void Awake()
        {
            Local.FromConfig();
            // At startup On comes from AutoOn; every later level resets it the same way through
            // NewLevel.
            Local.On = Plugin.CfgAutoOn.Value;
        }

        private void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
            // Subscribing in OnEnable and unsubscribing in OnDisable keeps the handler from being
            // added twice.
            PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
        }

        private void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
            if (PhotonNetwork.NetworkingClient != null)
                PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;
        }

        internal static LightState For(PlayerAvatar avatar)
        {
            if (!avatar) return null;
            if (avatar.isLocal) return Local;
            // A null result leaves that light as the game has it, both in LightDriver and in
            // Patches.Decide.
            if (!PhotonNetwork.InRoom || !avatar.photonView || avatar.photonView.Owner == null) return null;
            remote.TryGetValue(avatar.photonView.Owner.ActorNumber, out var st);
            return st;
        }

        // config change
        internal static void LocalChanged()
        {
            bool on = Local.On;          // the key wins over the config file
            Local.FromConfig();
            Local.On = on;
            dirty = true;
        }

        internal static void SetLocalOn(bool on)
        {
            if (Local.On == on) return;
            Local.On = on;
            dirty = true;
        }

        // Back to the config default at every level.
        internal static void NewLevel()
        {
            Local.FromConfig();
            Local.On = Plugin.CfgAutoOn.Value;
            dirty = true;
        }

        private void Update()
        {
            // sendTimer keeps counting down while nothing is dirty, so the first change after a
            // quiet spell goes out at once; unscaled time keeps sending while the game is paused
            // or slowed.
            if ((sendTimer -= Time.unscaledDeltaTime) > 0f || !dirty) return;
            dirty = false;
            sendTimer = 0.15f;
            Send(ReceiverGroup.Others);
        }

        private static void Send(ReceiverGroup to)
        {
            // Outside a room nothing is sent even though the dirty flag was already cleared;
            // OnJoinedRoom sets it again on joining.
            if (!PhotonNetwork.InRoom) return;
            PhotonNetwork.RaiseEvent(EventCode, Local.Pack(),
                new RaiseEventOptions { Receivers = to }, SendOptions.SendReliable);
        }

        private void OnEvent(EventData ev)
        {
            // A sender of 0 or below is not a player, and the client's own echoes are dropped too.
            if (ev.Code != EventCode || ev.Sender <= 0) return;
            if (PhotonNetwork.LocalPlayer != null && ev.Sender == PhotonNetwork.LocalPlayer.ActorNumber) return;
            var st = LightState.Unpack(ev.CustomData);
            if (st == null) return;

            bool first = !remote.ContainsKey(ev.Sender);
            remote[ev.Sender] = st;
            if (first)
            {
                Plugin.Log.LogInfo("Player #" + ev.Sender + " has Fright Light.");
                // The reply goes to all other players, not just the newcomer, and it bypasses the
                // 0.15 s throttle in Update.
                Send(ReceiverGroup.Others);
            }
        }

        /// <summary>
        /// The newcomer needs this client's state, and they will reply once this client's first
        /// packet reaches them.
        /// </summary>
        public void OnPlayerEnteredRoom(Player newPlayer) { dirty = true; }
        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            if (otherPlayer != null) remote.Remove(otherPlayer.ActorNumber);
        }
        public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public void OnMasterClientSwitched(Player newMasterClient) { }

        public void OnFriendListUpdate(List<FriendInfo> friendList) { }
        public void OnCreatedRoom() { }
        public void OnCreateRoomFailed(short returnCode, string message) { }
        /// <summary>
        /// Actor numbers are only meaningful within one room, so old entries are dropped on both
        /// join and leave.
        /// </summary>
        public void OnJoinedRoom() { remote.Clear(); dirty = true; }
        public void OnJoinRoomFailed(short returnCode, string message) { }
        public void OnJoinRandomFailed(short returnCode, string message) { }
        public void OnLeftRoom() { remote.Clear(); }
    }
}
