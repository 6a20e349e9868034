/*
 * Runs one host session end to end: builds the scenes, starts the host, opens the lobby, joins a
 * client, readies both so the game loads, walks, picks up the test item, then returns to the lobby
 * and shuts down. Each PlayerLoop.Frame advances time, so delayed spawns can fire.
 */
using Mirror;
using UnityEngine;

// One host session of the game, as Unity and the players would drive it.
var net = Scenes.Build();
// A second manager, which the tests show logs a warning and destroys itself.
new GameObject().AddComponent<CustomNetworkManager>();
net.StartHost();
net.OnServerInitialized();
net.ReturnToPlayerHub();
var host = NetworkServer.connections[0];
var client = NetworkServer.Connect();
PlayerLoop.Frame(0.5f);
net.SetPlayerReady(host, true);
net.SetPlayerReady(client, true);
PlayerLoop.Frame(0.5f);
net.MarkClientSceneReady(host.identity.netId);
Debug.Log($"Host scene ready: {net.IsClientReady(host.identity.netId)}");

var player = host.identity.gameObject;
player.SendMessage("GetUpAnimationFinished");
player.SendMessage("PlayFootstepSound");
client.identity.gameObject.SendMessage("CmdPlayFootstepSound", client.identity.transform.position);
PlayerLoop.Frame(0.2f);

var inventory = player.GetComponent<Inventory>();
inventory.CmdAddItem(Object.FindFirstObjectByType<SmallItem>().gameObject);
Debug.Log($"Inventory: {inventory.GetFirstGameObjectInInventory().name} ({inventory.GetDurabilityOfFirstInventoryObject()})");

net.ReturnToPlayerHub();
NetworkServer.Disconnected(client);
net.DisconnectHost();
PlayerLoop.Frame(0);
