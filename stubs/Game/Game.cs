/*
 * Stand-in for the game's own classes (global namespace, assembly Assembly-CSharp): only the
 * members that the mod calls, and the few that a host needs to play the game around it. The
 * flashlight makes its own choice of `active` each frame and shows or puts away its light in
 * Hidden and Idle, which the mod's Harmony prefixes reach.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class FlashlightController : MonoBehaviour
{
    public PlayerAvatar PlayerAvatar;
    public Light spotlight;
    public Light halo;
    public bool active;
    public bool hideFlashlight;
    public bool LightActive;
    public float intensity = 1f;   // the spotlight's lit intensity

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        spotlight.enabled = halo.enabled = LightActive;
    }

    private void Update()
    {
        active = !PlayerAvatar.isCrouching && !PlayerAvatar.isDisabled && !hideFlashlight;
        if (LightActive) Idle();
        else Hidden();
        if (LightActive) spotlight.intensity = intensity;
    }

    // The light is away: bring it out when active.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Hidden()
    {
        if (active) spotlight.enabled = halo.enabled = LightActive = true;
    }

    // The light is out: put it away when not active.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Idle()
    {
        if (!active) spotlight.enabled = halo.enabled = LightActive = false;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public bool isLocal;
    public bool isDisabled;
    public bool isCrouching;
    public PhotonView photonView;
}

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;
    public bool chatActive;
    private void Awake() { instance = this; }
}

public class MenuPage : MonoBehaviour { }

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public MenuPage currentMenuPage;
    private void Awake() { instance = this; }
}

public class GameDirector : MonoBehaviour
{
    public enum gameState { Load, Start, Main }

    public static GameDirector instance;
    public gameState currentState;
    private void Awake() { instance = this; }
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();
    private void Awake() { instance = this; }
}

public class EnemyParent : MonoBehaviour
{
    public bool Spawned;
    public Enemy Enemy;
}

public class Enemy : MonoBehaviour
{
    public Transform CenterTransform;
}

public class EnvironmentDirector : MonoBehaviour
{
    public static EnvironmentDirector Instance;
    public bool AmbientLightOverrideShopFlashlight;
    private void Awake() { Instance = this; }
}

// The kind of level that the run is in; the host sets it.
public static class SemiFunc
{
    public static bool isLobby, isMenuLevel, isShop;

    public static bool RunIsLobby() => isLobby;
    public static bool MenuLevel() => isMenuLevel;
    public static bool RunIsShop() => isShop;
}
