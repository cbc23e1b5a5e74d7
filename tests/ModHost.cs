/*
 * The host around the mod for the tests: it loads the plug-in once, as the mod loader does, and
 * gives each test a level in its Main state, in a room as actor 1, on the stand-ins in stubs/.
 * The mod's state is static, so the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrightLight.Tests
{
    public abstract class ModHost : IDisposable
    {
        private readonly List<GameObject> made = new List<GameObject>();
        private readonly List<Action> undo = new List<Action>();
        protected readonly ChatManager chat;
        protected readonly MenuManager menu;
        protected readonly GameDirector director;
        protected readonly EnemyDirector enemies;
        protected readonly EnvironmentDirector environment;

        static ModHost() { new GameObject("BepInEx_Manager").AddComponent<Plugin>(); }

        protected ModHost()
        {
            SemiFunc.isLobby = SemiFunc.isMenuLevel = SemiFunc.isShop = false;
            chat = Make<ChatManager>();
            menu = Make<MenuManager>();
            director = Make<GameDirector>();
            director.currentState = GameDirector.gameState.Main;
            enemies = Make<EnemyDirector>();
            environment = Make<EnvironmentDirector>();
            PhotonServer.JoinRoom(1);
            PhotonServer.Sent.Clear();
        }

        public void Dispose()
        {
            undo.ForEach(u => u());
            made.ForEach(UnityEngine.Object.Destroy);
            PhotonServer.LeaveRoom();
        }

        protected T Make<T>() where T : Component, new()
        {
            var go = new GameObject(typeof(T).Name);
            made.Add(go);
            return go.AddComponent<T>();
        }

        // A player's flashlight as the game sets it up; its Start runs in the next frame.
        protected FlashlightController Flashlight(Player owner, float x = 0f)
        {
            var avatar = Make<PlayerAvatar>();
            avatar.isLocal = owner == PhotonNetwork.LocalPlayer;
            avatar.photonView = avatar.gameObject.AddComponent<PhotonView>();
            avatar.photonView.Owner = owner;
            avatar.transform.position = new Vector3(x, 0f, 0f);
            var fc = avatar.gameObject.AddComponent<FlashlightController>();
            fc.PlayerAvatar = avatar;
            fc.spotlight = avatar.gameObject.AddComponent<Light>();
            fc.halo = avatar.gameObject.AddComponent<Light>();
            return fc;
        }

        protected FlashlightController MyFlashlight() => Flashlight(PhotonNetwork.LocalPlayer);

        protected void Monster(float x)
        {
            var parent = Make<EnemyParent>();
            parent.Spawned = true;
            parent.Enemy = parent.gameObject.AddComponent<Enemy>();
            parent.transform.position = new Vector3(x, 0f, 0f);
            enemies.enemiesSpawned.Add(parent);
        }

        // Sets a setting as the user would mid-game; Dispose puts it back.
        protected void Set<T>(ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            undo.Insert(0, () => entry.Value = old);
            entry.Value = value;
        }

        protected static void Frames(int count, KeyCode key = KeyCode.None)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame(0.05f, i == 0 ? key : KeyCode.None);
        }

        // Runs frames and counts each flashlight's blackouts: the halo goes off with each one and
        // is back whenever the light is.
        protected static int[] Blackouts(int frames, params FlashlightController[] lights)
        {
            var count = new int[lights.Length];
            var dark = new bool[lights.Length];
            for (int f = 0; f < frames; f++)
            {
                Engine.RunFrame(0.05f);
                for (int i = 0; i < lights.Length; i++)
                {
                    bool now = lights[i].spotlight.intensity == 0f;
                    if (now && !dark[i]) { count[i]++; Assert.False(lights[i].halo.enabled); }
                    if (!now) Assert.True(lights[i].halo.enabled);
                    dark[i] = now;
                }
            }
            return count;
        }
    }
}
