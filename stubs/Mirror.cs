// Stand-in for Mirror: one process that is the host; commands and RPCs are plain calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror;

public class SceneAttribute : Attribute;
/// <summary>
/// Nothing checks these: a [Server] method runs even when no server is active, whereas Mirror's
/// generated check warns and returns.
/// </summary>
public class ServerAttribute : Attribute;
public class ClientRpcAttribute : Attribute;

public class CommandAttribute : Attribute
{
    public bool requiresAuthority = true;
}

public class NetworkIdentity : MonoBehaviour
{
    public uint netId;
    public bool isLocalPlayer;
}

public class NetworkBehaviour : MonoBehaviour
{
    public bool isLocalPlayer => GetComponent<NetworkIdentity>()?.isLocalPlayer == true;
}

public class NetworkStartPosition : MonoBehaviour;

public class NetworkConnection
{
    public NetworkIdentity identity;
    public bool isReady = true;

    // The transport reports the loss a frame later.
    public void Disconnect()
    {
        isReady = false;
        NetworkManager.singleton.StartCoroutine(Lost());
    }

    private IEnumerator Lost()
    {
        yield return null;
        NetworkServer.Disconnected((NetworkConnectionToClient)this);
    }
}

public class NetworkConnectionToClient : NetworkConnection
{
    public int connectionId;
}

public static class NetworkClient
{
    public static NetworkIdentity localPlayer;
}

public static class NetworkServer
{
    public static bool active;
    public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();
    private static int lastId;
    private static uint lastNetId;

    // What the transport reports: a client connects, or its connection is lost.
    public static NetworkConnectionToClient Connect()
    {
        var conn = new NetworkConnectionToClient { connectionId = connections.Count == 0 ? 0 : ++lastId };
        NetworkManager.singleton.OnServerConnect(connections[conn.connectionId] = conn);
        return conn;
    }

    public static void Disconnected(NetworkConnectionToClient conn)
    {
        if (!connections.Remove(conn.connectionId)) return;
        NetworkManager.singleton.OnServerDisconnect(conn);
        if (conn.connectionId == 0) NetworkManager.singleton.OnClientDisconnect();
    }

    /// <summary>
    /// Only records the identity and a new netId; Mirror's version also spawns the player object on
    /// the clients.
    /// </summary>
    public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
    {
        conn.identity = player.GetComponent<NetworkIdentity>();
        conn.identity.netId = ++lastNetId;
        if (conn.identity.isLocalPlayer = conn.connectionId == 0) NetworkClient.localPlayer = conn.identity;
    }

    public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);
}

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton;
    public GameObject playerPrefab;
    public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

    public Transform GetStartPosition() => FindFirstObjectByType<NetworkStartPosition>()?.transform;

    public virtual void Awake()
    {
        if (!singleton) singleton = this;
    }

    public void StartHost()
    {
        NetworkServer.active = true;
        NetworkServer.connections.Clear();
        NetworkServer.Connect();
        OnClientConnect();
    }

    public void StopHost() => NetworkServer.active = false;

    /// <summary>
    /// Loads synchronously and calls OnServerSceneChanged at once; Mirror loads asynchronously and
    /// calls it only after the load finishes.
    /// </summary>
    public void ServerChangeScene(string newSceneName)
    {
        SceneManager.LoadScene(newSceneName);
        OnServerSceneChanged(newSceneName);
    }

    public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        var start = GetStartPosition();
        NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab, start?.position ?? default, start?.rotation ?? default));
    }

    public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        if (conn.identity) NetworkServer.Destroy(conn.identity.gameObject);
    }

    public virtual void OnClientConnect()
    {
        OnServerAddPlayer(NetworkServer.connections[0]);
    }

    public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
    public virtual void OnClientDisconnect() { }
    public virtual void OnServerSceneChanged(string sceneName) { }
}
