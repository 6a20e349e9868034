using System;
using System.IO;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The stand-ins' scene and server are static: each test starts from a clean one.
public class GameTests
{
    private readonly StringWriter log = new();
    private readonly CustomNetworkManager net;
    private NetworkConnectionToClient host, client;

    public GameTests()
    {
        // The previous manager must go first: a second manager destroys itself, and
        // NetworkManager.Awake takes the singleton only once the old one reads as null.
        if (CustomNetworkManager.Instance) Object.Destroy(CustomNetworkManager.Instance.gameObject);
        NetworkServer.active = false;
        // Unloads every leftover object that is not kept; the main menu's Load adds nothing.
        SceneManager.LoadScene(Scenes.MainMenu);
        net = Scenes.Build();
        Console.SetOut(log);
    }

    private void Logged(string line) => Assert.Contains(line, log.ToString());

    private void Lobby()
    {
        net.StartHost();
        net.ReturnToPlayerHub();
        host = NetworkServer.connections[0];
        client = NetworkServer.Connect();
        // A joining client's lobby player spawns after half a second.
        PlayerLoop.Frame(0.5f);
    }

    private void InGame()
    {
        Lobby();
        net.SetPlayerReady(host, true);
        net.SetPlayerReady(client, true);
        PlayerLoop.Frame(0.5f);
        log.GetStringBuilder().Clear();
    }

    [Fact]
    public void HostOpensTheLobbyWithItsPlayerAtTheStart()
    {
        Lobby();
        Logged("SERVER: Player joined with ID: 0");
        Assert.Equal(new Vector3(1, 0, 0), host.identity.transform.position);
    }

    [Fact]
    public void AClientIsSpawnedHalfASecondAfterJoiningOnlyInTheLobby()
    {
        net.StartHost();
        client = NetworkServer.Connect();
        PlayerLoop.Frame(0.5f);
        Assert.False(client.identity);
        net.ReturnToPlayerHub();
        client = NetworkServer.Connect();
        // 0.25 leaves a quarter second of the wait, so the player appears only on the second
        // frame.
        PlayerLoop.Frame(0.25f);
        Assert.False(client.identity);
        PlayerLoop.Frame(0.25f);
        Assert.True(client.identity);
    }

    [Fact]
    public void AllReadyLoadsTheGameAndTheDungeonSpawnsThePlayers()
    {
        Lobby();
        net.SetPlayerReady(host, true);
        // Readying the host twice counts once, so unreadying it brings the count back to 0 of 2.
        net.SetPlayerReady(host, true);
        net.SetPlayerReady(host, false);
        Logged("Waiting for: 0/2");
        net.SetPlayerReady(host, true);
        // One of two ready changes no scene, so the client's lobby player still exists.
        Assert.True(client.identity);
        net.SetPlayerReady(client, true);
        Logged("Dungeon Handler Found.");
        PlayerLoop.Frame(0.25f);
        // The game load destroyed the lobby players; the dungeon respawns them after 0.5 seconds
        // at the game start (2, 0, 0).
        Assert.False(client.identity);
        PlayerLoop.Frame(0.25f);
        Assert.Equal(new Vector3(2, 0, 0), client.identity.transform.position);
    }

    [Fact]
    public void SceneReadyStatesAreClearedBySceneChangeAndDroppedOnLeave()
    {
        Lobby();
        var (hostId, clientId) = (host.identity.netId, client.identity.netId);
        net.MarkClientSceneReady(hostId);
        net.MarkClientSceneReady(clientId);
        // The leaving client's entry is dropped while the host's stays; the scene change then
        // clears the rest.
        NetworkServer.Disconnected(client);
        Assert.True(net.IsClientReady(hostId) && !net.IsClientReady(clientId));
        net.ReturnToPlayerHub();
        Assert.False(net.IsClientReady(hostId));
    }

    [Fact]
    public void ReturnToPlayerHubRespawnsThePlayersInTheLobby()
    {
        InGame();
        net.ReturnToPlayerHub();
        net.SetPlayerReady(host, true);
        // Returning resets the host's readiness from the game, so readying it again gives 1 of 2.
        Logged("1/2");
        Assert.Equal(new Vector3(1, 0, 0), client.identity.transform.position);
    }

    [Fact]
    public void ALeavingClientIsUnreadiedAndTheHostsLossGoesToTheMainMenu()
    {
        Lobby();
        var player = client.identity;
        net.SetPlayerReady(client, true);
        NetworkServer.Disconnected(client);
        Assert.False(player || client.isReady);
        // The client had readied before leaving, yet afterwards only the host counts: 1 of 1.
        net.SetPlayerReady(host, true);
        Logged("Waiting for: 1/1");
        // The loss is reported a frame later, and OnServerDisconnect runs before
        // OnClientDisconnect, so the host's player is already gone when the main menu return looks
        // for its scene handler.
        host.Disconnect();
        PlayerLoop.Frame(0);
        Logged("Could not find Player Scene Handler");
        Assert.Null(Object.FindFirstObjectByType<NetworkStartPosition>());
    }

    [Fact]
    public void DisconnectHostStopsTheServerAndLeavesTheSteamLobby()
    {
        // With no host running, nothing may be printed, not even a Steam leave.
        net.DisconnectHost();
        Assert.Empty(log.ToString());
        Lobby();
        NetworkServer.Connect();
        net.DisconnectHost();
        Assert.False(NetworkServer.active || client.isReady);
        Logged("Returning to main menu");
        Logged("Steam: left lobby 109775241000000001");
    }

    [Fact]
    public void ASecondNetworkManagerDestroysItself()
    {
        var second = new GameObject().AddComponent<CustomNetworkManager>();
        Logged("Found more than one Network Manager instance in the scene.");
        SceneManager.LoadScene(Scenes.Lobby);
        Assert.True(!second && net && CustomNetworkManager.Instance == net);
    }

    [Fact]
    public void OnlyTheLocalPlayerListens()
    {
        Lobby();
        PlayerLoop.Frame(0);
        Assert.True(host.identity.GetComponent<StudioListener>().enabled);
        Assert.False(client.identity.GetComponent<StudioListener>().enabled);
    }

    [Fact]
    public void OnlyTheWalkingLocalPlayerStepsAndRemoteStepsPlayOnTheHost()
    {
        InGame();
        var (mine, theirs) = (host.identity.gameObject, client.identity.gameObject);
        // Players start Idle, so nothing steps before GetUpAnimationFinished; the client's player
        // is not local, so its steps print nothing.
        mine.SendMessage("PlayFootstepSound");
        theirs.SendMessage("GetUpAnimationFinished");
        theirs.SendMessage("PlayFootstepSound");
        Assert.Empty(log.ToString());
        mine.SendMessage("GetUpAnimationFinished");
        mine.SendMessage("PlayFootstepSound");
        Logged("Enemy heard a noise at (2, 0, 0)");
        theirs.SendMessage("CmdPlayFootstepSound", new Vector3(5, 0, 0));
        // Three parts mean exactly two footstep one-shots: the host's own and the commanded one at
        // (5, 0, 0).
        Assert.Equal(3, log.ToString().Split("FMOD: event:/Player/Footsteps at (").Length);
        Logged("(5, 0, 0)");
    }

    [Fact]
    public void NoiseReachesListenersInItsRadiusAndIsHeldForAFifthOfASecond()
    {
        InGame();
        var emitter = host.identity.GetComponent<NoiseEmitter>();
        // The client's emitter is not the local player, so even radius 10 reaches nobody; radius 3
        // falls short of the enemy 4 away.
        client.identity.GetComponent<NoiseEmitter>().EmitSound(10);
        emitter.EmitSound(3);
        Assert.DoesNotContain("Enemy heard", log.ToString());
        emitter.EmitSound(4);
        // Radius 4 reaches the enemy exactly 4 away, so the radius check is inclusive.
        Assert.Equal(new Vector3(2, 0, 0), Object.FindFirstObjectByType<EnemyNoiseListener>().lastHeardPosition);
        PlayerLoop.Frame(0.1f);
        // The noise level holds after 0.1 s and is back to 0 after 0.2 s.
        Assert.Equal(4, emitter.currentNoise);
        PlayerLoop.Frame(0.1f);
        Assert.Equal(0, emitter.currentNoise);
    }

    [Fact]
    public void InventoryTakesKnownItemsUntilFull()
    {
        InGame();
        var inventory = host.identity.GetComponent<Inventory>();
        inventory.CmdRemoveFirstItem();
        Logged("RemoveFirstItem called but there is no items in inventory.");
        Assert.True(inventory.GetFirstGameObjectInInventory() == null && inventory.GetDurabilityOfFirstInventoryObject() == 0);
        var rock = new GameObject("Rock");
        rock.AddComponent<SmallItem>();
        inventory.CmdAddItem(rock);
        // Rock's SmallItem has no matching identifier, so it is refused and stays in the scene.
        Logged("ERROR: inventory prefabs cannot identify name from Rock");
        var item = Object.FindFirstObjectByType<SmallItem>().gameObject;
        var twin = Object.Instantiate(item, default, default);
        inventory.CmdAddItem(item);
        inventory.CmdAddItem(twin);
        // The picked-up item is destroyed and its durability of 3 is read; the clone stays in the
        // scene and, as the count below shows, is not added.
        Assert.True(rock && twin && !item && inventory.GetDurabilityOfFirstInventoryObject() == 3);
        Assert.Equal(item.name, inventory.GetFirstGameObjectInInventory().name);
        for (var i = 0; i < 3; i++) inventory.inventory.Add(new GameObject(), 1);
        log.GetStringBuilder().Clear();
        inventory.CmdAddItem(rock);
        // The item plus three entries fill the inventory, and that check comes before identifying
        // the rock, so it is the only line printed.
        Assert.Equal("Inventory is full" + Environment.NewLine, log.ToString());
        inventory.CmdRemoveFirstItem();
        Assert.Equal(3, inventory.inventory.Count);
    }

    [Fact]
    public void OnServerInitializedLogs()
    {
        net.OnServerInitialized();
        Logged("Server Initialized");
    }
}
