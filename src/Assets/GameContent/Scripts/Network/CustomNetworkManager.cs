/*
 * Runs the game's single persistent Mirror network manager: it spawns player objects in the lobby,
 * collects ready votes and moves everyone to the game scene once all players are ready, and sends
 * host or client sessions back to the main menu. OnServerSceneChanged is the hub of its state. It
 * records which scene is loaded, which OnServerConnect reads to decide whether to spawn a joining
 * player. It also empties the ready-vote set and the per-netId scene-ready map, so each scene
 * starts with fresh votes. The disconnect paths also leave the lobby through the SteamScript
 * component on the same object.
 */
using JetBrains.Annotations;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CustomNetworkManager : NetworkManager
{
    [Scene] public string lobbyScene;
    [Scene] public string gameScene;

    [Scene] public string mainMenuScene;

    private string _currentLoadedScene;

    /// <summary>
    /// Connections that have voted ready; being a HashSet, a repeated ready call from one
    /// connection counts once.
    /// </summary>
    private readonly HashSet<NetworkConnection> readyPlayers = new();

    /// <summary>
    /// Scene-ready flags keyed by player netId, written by MarkClientSceneReady and read by
    /// IsClientReady; entries are only ever set to true.
    /// </summary>
    private readonly Dictionary<uint, bool> clientSceneReadyStates = new();

    private SteamScript _steamScript;

    public static CustomNetworkManager Instance { get; private set; }

    public override void Awake()
    {
        base.Awake();
        _steamScript = GetComponent<SteamScript>();
        // The first manager becomes the persistent singleton; any later one logs an error and
        // destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        else
        {
            Debug.LogError("Found more than one Network Manager instance in the scene.");
            Destroy(gameObject);
        }
    }

    public void OnServerInitialized()
    {
        Debug.Log("Server Initialized");
    }

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        base.OnServerAddPlayer(conn);
        Debug.Log($"SERVER: Player joined with ID: {conn.connectionId}");
    }

    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        Debug.Log("On Server Connect");
        // _currentLoadedScene is set only by OnServerSceneChanged, so until the server has changed
        // to the lobby scene a joining connection is not spawned here.
        if (_currentLoadedScene == lobbyScene)
        {
            Debug.Log("Confirmed Lobby Scene. Spawning newly joined player.");
            // DelayedSpawnPlayer checks conn.identity again after the half-second wait, so a
            // player spawned in the meantime is not duplicated.
            StartCoroutine(DelayedSpawnPlayer(conn, 0.5f));
        }
        else
        {
            Debug.Log("Active scene not lobby or player connected is host. Skipping spawn player.");
        }
        base.OnServerConnect(conn);
    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        readyPlayers.Remove(conn);
        Debug.Log("Server was disconnected");

        // The netId is read here, before the base call, while the connection's identity is still
        // attached.
        if (conn.identity != null)
        {
            clientSceneReadyStates.Remove(conn.identity.netId);
            DisconnectClient(conn);
        }
        
        base.OnServerDisconnect(conn);
    }

    public override void OnClientDisconnect()
    {
        Debug.Log("Client was disconnected");
        // Every client disconnect, expected or not, sends this client back to the main menu.
        ReturnToMainMenu();
        base.OnClientDisconnect();
    }

    public override void OnClientConnect()
    {
        Debug.Log("Client has connected.");
        base.OnClientConnect();
    }

    public void DisconnectHost()
    {
        // Does nothing unless this process is running a server.
        if(!NetworkServer.active) return;

        Debug.Log("Host is disconnecting - shutting down server");

        // Only ready connections are disconnected here, because DisconnectClient ignores the rest.
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if(conn != null && conn.isReady)
            {
                Debug.Log("disconnect client from DisconnectHost");
                DisconnectClient(conn);
            }
        }
        // ReturnToMainMenu runs before StopHost so that NetworkClient.localPlayer can still be
        // looked up for its scene handler.
        ReturnToMainMenu();
        StopHost();
        _steamScript?.LeaveLobby();
    }

    public void DisconnectClient(NetworkConnection conn)
    {
        // Null or not-ready connections are left alone.
        if (conn != null && conn.isReady)
        {
            Debug.Log($"Disconnecting client: {conn.identity?.netId}...");
            conn.Disconnect();
            
            // When the disconnected connection owns the local player, this process also leaves the
            // lobby.
            if (conn.identity?.isLocalPlayer == true)
            {
                _steamScript?.LeaveLobby();
            }
        }
    }

    #region Scene Management

    public override void OnServerSceneChanged(string sceneName)
    {
        base.OnServerSceneChanged(sceneName);
        // Ready votes and scene-ready flags belong to one scene, so both are emptied on every
        // server scene change; after a return to the lobby, everyone must ready up again.
        clientSceneReadyStates.Clear();
        readyPlayers.Clear();

        if (sceneName == lobbyScene)
        {
            _currentLoadedScene = lobbyScene;
            Debug.Log("Lobby scene loaded");
            // Gives each connection that still lacks a player object a new one.
            SpawnAllPlayers();
            return;
        }

        // Any scene other than the lobby or the game scene leaves _currentLoadedScene unchanged.
        if (sceneName == gameScene)
        {
            _currentLoadedScene = gameScene;
            var dungeonHandler = FindFirstObjectByType<DungeonHandler>();
            if (dungeonHandler != null)
            {
                Debug.Log("Dungeon Handler Found.");
                // The DungeonHandler is told the scene has loaded, if one exists in it.
                dungeonHandler.OnServerSceneLoaded();
            }
        }
    }
    
    [Server]
    public void SpawnAllPlayers()
    {
        // Check for missing player objects
        foreach (var conn in NetworkServer.connections.Values)
        {
            // If connection has no player object
            if (conn.identity == null)
            {
                // Each missing player is placed at GetStartPosition and registered with
                // AddPlayerForConnection, which binds the object to that connection.
                Transform startPoint = GetStartPosition();
                GameObject player = Instantiate(playerPrefab, startPoint.position, startPoint.rotation);

                // Add player for the connection and assure authority
                NetworkServer.AddPlayerForConnection(conn, player);
            }
        }
    }

    [Server]
    public IEnumerator DelayedSpawnAllPlayers()
    {
        // Does the same spawning as SpawnAllPlayers, but only after a half-second wait when run as
        // a coroutine.
        yield return new WaitForSeconds(0.5f);
        // Check for missing player objects
        foreach (var conn in NetworkServer.connections.Values)
        {
            // If connection has no player object
            if (conn.identity == null)
            {
                Transform startPoint = GetStartPosition();
                GameObject player = Instantiate(playerPrefab, startPoint.position, startPoint.rotation);

                // Add player for the connection and assure authority
                NetworkServer.AddPlayerForConnection(conn, player);
            }
        }
    }

    [Server]
    public IEnumerator DelayedSpawnPlayer(NetworkConnectionToClient conn, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Checked after the wait, so a connection that got a player object during the delay is
        // skipped.
        if (conn.identity == null)
        {
            Transform startPoint = GetStartPosition();
            GameObject player = Instantiate(playerPrefab, startPoint.position, startPoint.rotation);

            // Add player for the connection and assure authority
            NetworkServer.AddPlayerForConnection(conn, player);
            Debug.Log($"Spawned player object for connection: {conn.connectionId}");
        }
    }
    #endregion

    #region Return to Lobby
    [Server]
    public void ReturnToPlayerHub()
    {
        // Going back to the lobby triggers OnServerSceneChanged, which clears all ready state and
        // spawns players who lack an object.
        ServerChangeScene(lobbyScene);
    }

    private void ReturnToMainMenu()
    {
        // Prefers the local player's PlayerSceneHandler. With no local player it loads the main
        // menu scene directly, and with a local player lacking that component nothing happens.
        var localPlayerIdentity = NetworkClient.localPlayer;
        if (localPlayerIdentity != null)
        {
            var playerSceneHandler = localPlayerIdentity.GetComponent<PlayerSceneHandler>();
            playerSceneHandler?.GoToMainMenu();
        }
        else
        {
            Debug.Log("Could not find Player Scene Handler");
            SceneManager.LoadScene(mainMenuScene);
        }
    }
    #endregion

    #region Customized Server Code

    [Server]
    public void SetPlayerReady(NetworkConnection conn, bool isReady)
    {
        // Adding an already-ready connection or removing an absent one leaves the count unchanged,
        // but readiness is still rechecked.
        if (isReady)
        {
            readyPlayers.Add(conn);
            Debug.Log($"Player {conn.identity.netId} has readied up. Waiting for: {readyPlayers.Count}/{numPlayers} players to ready up.");

        }
        else
        {
            readyPlayers.Remove(conn);
            Debug.Log($"Player {conn.identity.netId} has unreadied up. Waiting for: {readyPlayers.Count}/{numPlayers} players to ready up.");
        }

        CheckAllPlayersReady();
    }

    [Server]
    private void CheckAllPlayersReady()
    {
        // The numPlayers > 0 test keeps an empty server from matching zero of zero. For example,
        // with 3 players the third ready call makes 3 == 3, which loads the game scene and so
        // clears readyPlayers.
        if (readyPlayers.Count == numPlayers && numPlayers > 0)
        {
            Debug.Log("All players ready. Loading game scene.");
            ServerChangeScene(gameScene);
        }
    }

    [Server]
    public void MarkClientSceneReady(uint netId)
    {
        // Overwrites any earlier flag; flags are reset only by a scene change or by the player's
        // disconnect.
        clientSceneReadyStates[netId] = true;
        Debug.Log($"Client {netId} reported scene ready.");
    }

    [Server]
    public bool IsClientReady(uint netId)
    {
        // An unknown netId reads as not ready.
        return clientSceneReadyStates.TryGetValue(netId, out var ready) && ready;
    }
    #endregion
}
