/*
 * On server scene load, starts the manager's delayed spawning of every player.
 */
using Mirror;

public class DungeonHandler : NetworkBehaviour
{
    [Server]
    public void OnServerSceneLoaded()
    {
        StartCoroutine(CustomNetworkManager.Instance.DelayedSpawnAllPlayers());
    }
}
