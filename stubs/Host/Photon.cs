/*
 * Stand-in for the Photon networking client (ExitGames.Client.Photon, Photon.Realtime, Photon.Pun).
 * PhotonServer takes the place of the Photon server: it keeps each event raised in a room, and
 * lets the host join and leave a room, have other players enter and leave it, and hand on their
 * events, reaching the registered callback targets as the service would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }

    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    public class Player
    {
        public Player(int actorNumber) { ActorNumber = actorNumber; }

        public int ActorNumber { get; }
    }

    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class FriendInfo { }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void Receive(EventData ev) => EventReceived?.Invoke(ev);
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }
}

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public Player Owner;
    }

    public static class PhotonNetwork
    {
        internal static readonly List<object> targets = new List<object>();

        public static bool InRoom { get; internal set; }
        public static Player LocalPlayer { get; internal set; }
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

        public static void AddCallbackTarget(object target)
        {
            if (!targets.Contains(target)) targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => targets.Remove(target);

        /// <summary>
        /// Here the event is only recorded in PhotonServer.Sent and never delivered, so not even
        /// ReceiverGroup.All brings it back to this client as Photon does.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            PhotonServer.Sent.Add((eventCode, eventContent, raiseEventOptions.Receivers));
            return true;
        }
    }

    public static class PhotonServer
    {
        public static readonly List<(byte Code, object Data, ReceiverGroup Receivers)> Sent =
            new List<(byte Code, object Data, ReceiverGroup Receivers)>();

        public static void JoinRoom(int localActorNumber)
        {
            PhotonNetwork.LocalPlayer = new Player(localActorNumber);
            PhotonNetwork.InRoom = true;
            Each<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        public static void LeaveRoom()
        {
            if (!PhotonNetwork.InRoom) return;
            PhotonNetwork.InRoom = false;
            Each<IMatchmakingCallbacks>(t => t.OnLeftRoom());
        }

        public static Player Enter(int actorNumber)
        {
            var player = new Player(actorNumber);
            Each<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
            return player;
        }

        public static void Leave(Player player) => Each<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(player));

        // An event that the actor `sender` raised, as it reaches this client.
        public static void Deliver(int sender, byte code, object data)
        {
            if (PhotonNetwork.InRoom)
                PhotonNetwork.NetworkingClient.Receive(new EventData { Code = code, Sender = sender, CustomData = data });
        }

        private static void Each<T>(Action<T> call)
        {
            foreach (var target in PhotonNetwork.targets.OfType<T>().ToList()) call(target);
        }
    }
}
