using System;
using System.IO;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The tests share the stand-ins' static scene and server: each starts from a clean one, in this one class.
public class JobTests
{
    private readonly StringWriter log = new();
    private readonly CustomNetworkManager net;
    private NetworkConnectionToClient host, client;

    public JobTests()
    {
        if (CustomNetworkManager.Instance) Object.Destroy(CustomNetworkManager.Instance.gameObject);
        NetworkServer.active = false;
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
}
