/*
 * Stands in for the game's scene and prefab assets. Build hooks the scene-load callback and
 * assembles the player prefab, which stays out of the scene and is only copied by Instantiate. It
 * also builds a Managers object holding the network manager and audio singletons. Load then fills
 * each scene as it loads: nothing in the main menu, a start position in the lobby and the game,
 * and in the game a dungeon, an enemy listener and the test item.
 */
using System.Reflection;
using FMODUnity;
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

// Builds what Unity's scene and prefab files would hold.
public static class Scenes
{
    public const string MainMenu = "MainMenu", Lobby = "Lobby", Game = "Game";

    public static CustomNetworkManager Build()
    {
        SceneManager.sceneLoaded = Load;
        var player = new GameObject("Player", true);
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<PlayerMovement>();
        player.AddComponent<StudioListener>();
        player.AddComponent<PlayerAudioListener>();
        player.AddComponent<NoiseEmitter>();
        player.AddComponent<PlayerAnimationEvents>();
        // testItemPrefab is non-public, so reflection sets it on the prefab's Inventory.
        typeof(Inventory).GetField("testItemPrefab", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(player.AddComponent<Inventory>(), new GameObject("TestItem", true));
        player.AddComponent<PlayerSceneHandler>();

        var managers = new GameObject("Managers");
        managers.AddComponent<SteamScript>().currentLobby.m_SteamID = 109775241000000001;
        var net = managers.AddComponent<CustomNetworkManager>();
        (net.mainMenuScene, net.lobbyScene, net.gameScene, net.playerPrefab) = (MainMenu, Lobby, Game, player);
        managers.AddComponent<AudioManager>();
        managers.AddComponent<FMODEvents>().playerFootsteps.Path = "event:/Player/Footsteps";
        return net;
    }

    private static void Load(string scene)
    {
        if (scene == MainMenu) return;
        // The lobby start is at x = 1 and the game start at x = 2; the tests check spawned players
        // against these.
        new GameObject("Start").AddComponent<NetworkStartPosition>().transform.position = new Vector3(scene == Lobby ? 1 : 2, 0, 0);
        if (scene != Game) return;
        new GameObject("Dungeon").AddComponent<DungeonHandler>();
        var enemy = new GameObject("Enemy") { transform = { position = new Vector3(6, 0, 0) } };
        enemy.AddComponent<Collider>();
        enemy.AddComponent<EnemyNoiseListener>();
        var item = new GameObject("TestItem").AddComponent<SmallItem>();
        (item.IdentifierName, item.durability) = ("TestItem", 3);
    }
}
