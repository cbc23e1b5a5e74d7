/*
 * The example host: it plays the mod loader and the game around the mod, on the stand-ins in
 * stubs/, and prints what the flashlights do and what the mod sends.
 */
using System;
using System.Collections.Generic;
using FrightLight;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

// The mod loader: a GameObject carrying the plug-in, whose config file is read as it is created.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game: a level in its Main state, in a room that a second player (actor 2) has joined.
new GameObject("GameDirector").AddComponent<GameDirector>().currentState = GameDirector.gameState.Main;
var enemies = new GameObject("EnemyDirector").AddComponent<EnemyDirector>();
PhotonServer.JoinRoom(1);
Player other = PhotonServer.Enter(2);
var lights = new Dictionary<string, FlashlightController>
{
    ["My flashlight"] = Flashlight(PhotonNetwork.LocalPlayer, new Vector3(0f, 0f, 0f)),
    ["Player #2's flashlight"] = Flashlight(other, new Vector3(200f, 0f, 0f)),
};
var shown = new Dictionary<string, string>();
float clock = 0f;
int printed = 0;

Run(1f);
Console.WriteLine("-- pressing " + Plugin.CfgKey.Value);
Run(0.5f, Plugin.CfgKey.Value);
Console.WriteLine("-- pressing " + Plugin.CfgKey.Value + " again");
Run(0.5f, Plugin.CfgKey.Value);

Console.WriteLine("-- a monster comes within 5 m");
var monster = new GameObject("Monster");
var parent = monster.AddComponent<EnemyParent>();
parent.Spawned = true;
parent.Enemy = monster.AddComponent<Enemy>();
monster.transform.position = new Vector3(0f, 0f, 5f);
enemies.enemiesSpawned.Add(parent);
Run(6f);
enemies.enemiesSpawned.Clear();

Console.WriteLine("-- player #2 sends its state: a green light");
PhotonServer.Deliver(2, LightNet.EventCode, new LightState { Custom = true, Color = new Color(0f, 1f, 0f) }.Pack());
Run(0.5f);

// Runs frames of 50 ms, the first with the key pressed, and prints each change and what was sent.
void Run(float seconds, KeyCode key = KeyCode.None)
{
    for (float t = 0f; t < seconds; t += 0.05f, key = KeyCode.None)
    {
        clock += 0.05f;
        Engine.RunFrame(0.05f, key);
        foreach (var (name, fc) in lights)
        {
            string now = !fc.LightActive ? "away"
                : "lit, colour " + fc.spotlight.color + ", intensity " + fc.spotlight.intensity + ", halo " + (fc.halo.enabled ? "on" : "off");
            if (shown.GetValueOrDefault(name) != now) Console.WriteLine($"{clock,5:F2} s  {name}: {now}");
            shown[name] = now;
        }
        for (; printed < PhotonServer.Sent.Count; printed++)
        {
            var (code, data, to) = PhotonServer.Sent[printed];
            Console.WriteLine($"{clock,5:F2} s  sent event {code} to {to}: " + string.Join(", ", (object[])data));
        }
    }
}

FlashlightController Flashlight(Player owner, Vector3 position)
{
    var go = new GameObject("Player #" + owner.ActorNumber);
    go.transform.position = position;
    var avatar = go.AddComponent<PlayerAvatar>();
    avatar.isLocal = owner == PhotonNetwork.LocalPlayer;
    avatar.photonView = go.AddComponent<PhotonView>();
    avatar.photonView.Owner = owner;
    var fc = go.AddComponent<FlashlightController>();
    fc.PlayerAvatar = avatar;
    fc.spotlight = go.AddComponent<Light>();
    fc.halo = go.AddComponent<Light>();
    return fc;
}
