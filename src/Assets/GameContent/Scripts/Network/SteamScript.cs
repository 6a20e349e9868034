/*
 * Leaves the current Steam lobby and resets it; a lobby ID of zero does nothing.
 */
using Steamworks;
using UnityEngine;

public class SteamScript : MonoBehaviour
{
    public CSteamID currentLobby;

    public void LeaveLobby()
    {
        if (currentLobby.m_SteamID == 0) return;
        SteamMatchmaking.LeaveLobby(currentLobby);
        currentLobby = default;
    }
}
