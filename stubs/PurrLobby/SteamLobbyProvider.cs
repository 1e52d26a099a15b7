// Stand-in for the lobby add-on's Steam provider (PurrLobby): lobby calls on the Steam stand-in, and the lobby it follows.
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace PurrLobby.Providers
{
    public class SteamLobbyProvider : MonoBehaviour
    {
        [SerializeField] private int maxPlayers = 4;

        // The Steam lobby the local user is in; nil (0) when in none.
        public CSteamID CurrentLobbyID { get; internal set; }

        internal void Create() => SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, maxPlayers);

        internal void Leave()
        {
            SteamMatchmaking.LeaveLobby(CurrentLobbyID);
            CurrentLobbyID = default;
        }

        internal static bool IsMember(CSteamID lobby)
        {
            for (var i = 0; i < SteamMatchmaking.GetNumLobbyMembers(lobby); i++)
                if (SteamMatchmaking.GetLobbyMemberByIndex(lobby, i) == SteamUser.GetSteamID())
                    return true;
            return false;
        }

        internal bool IsReady(CSteamID member) => SteamMatchmaking.GetLobbyMemberData(CurrentLobbyID, member, "ready") == "1";

        internal void ToggleReady() => SteamMatchmaking.SetLobbyMemberData(CurrentLobbyID, "ready", IsReady(SteamUser.GetSteamID()) ? "0" : "1");

        // The current lobby as Steam reports it now.
        internal Lobby Read()
        {
            var lobby = new Lobby
            {
                LobbyId = CurrentLobbyID.ToString(),
                IsOwner = SteamMatchmaking.GetLobbyOwner(CurrentLobbyID) == SteamUser.GetSteamID(),
                Members = new List<LobbyUser>(),
            };
            for (var i = 0; i < SteamMatchmaking.GetNumLobbyMembers(CurrentLobbyID); i++)
            {
                var id = SteamMatchmaking.GetLobbyMemberByIndex(CurrentLobbyID, i);
                lobby.Members.Add(new LobbyUser { Id = id.ToString(), DisplayName = SteamFriends.GetFriendPersonaName(id), IsReady = IsReady(id) });
            }
            return lobby;
        }
    }
}
