// Stand-in for Steamworks.NET's lobbies: there is no Steam client here, so leaving a lobby is printed.
using System;

namespace Steamworks;

public struct CSteamID
{
    public ulong m_SteamID;
}

public static class SteamMatchmaking
{
    /// <summary>
    /// Only prints here; Steamworks leaves the lobby through Steam.
    /// </summary>
    public static void LeaveLobby(CSteamID steamIDLobby) => Console.WriteLine($"Steam: left lobby {steamIDLobby.m_SteamID}");
}
