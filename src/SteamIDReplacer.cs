/*
 * On Awake, sets the Steam transport's address to the ID of the first member of the current
 * PurrLobby lobby, but only when this instance is not the lobby owner. An owner leaves the address
 * unchanged. If no transport is assigned in the inspector, the one on this object is used.
 */
using Steamworks;
using UnityEngine;

public class SteamIDReplacer : MonoBehaviour
{
    [SerializeField] private PurrNet.Steam.SteamTransport transport;
    private PurrLobby.LobbyDataHolder lobbyDataHolder;

    private void Awake()
    {
        lobbyDataHolder = FindObjectOfType<PurrLobby.LobbyDataHolder>();
        if (!transport)
            transport = GetComponent<PurrNet.Steam.SteamTransport>();

        if(lobbyDataHolder.CurrentLobby.IsOwner)
            return;
        
        transport.address = lobbyDataHolder.CurrentLobby.Members[0].Id;
    }
}
