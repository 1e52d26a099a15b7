// Stand-in for the other users of the platform service (Steamworks): the host's API for peers, and Reset.
using System.Collections.Generic;
using UnityEngine;
using static Steamworks.SteamState;

namespace Steamworks
{
    // Other users, driven by the example and tests. A named peer is a friend playing this game.
    public static class SteamPeers
    {
        const int PeerLobbySize = 4;

        // The friend with that persona name, added on first use.
        public static CSteamID Friend(string name)
        {
            _ = LocalId; // the local user takes the first id
            foreach (var id in friends)
                if (names[id] == name)
                    return new CSteamID(id);
            var added = nextUser++;
            names[added] = name;
            friends.Add(added);
            return new CSteamID(added);
        }

        // The friend joins the lobby the local user is in.
        public static void Join(string name)
        {
            var peer = Friend(name).m_SteamID;
            var lobby = LobbyOf(LocalId);
            if (lobby == null || lobby.members.Contains(peer) || lobby.members.Count >= lobby.max)
            {
                Debug.LogWarning($"[Steam] {name} cannot join: your lobby is missing, full or has them already");
                return;
            }
            Add(lobby, peer);
            Debug.Log($"[Steam] {name} joined lobby {lobby.id}");
            PostToMembers(lobby, new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDUserChanged = peer });
        }

        // The friend flips its member data "ready" between "1" and "0".
        public static void ToggleReady(string name)
        {
            var peer = Friend(name).m_SteamID;
            if (LobbyOf(peer) is not LobbyInfo lobby)
            {
                Debug.LogWarning($"[Steam] {name} is in no lobby");
                return;
            }
            var ready = lobby.memberData.GetValueOrDefault((peer, "ready")) == "1";
            SetMemberData(lobby, peer, "ready", ready ? "0" : "1");
            Debug.Log($"[Steam] {name} is {(ready ? "not ready" : "ready")}");
        }

        // The friend owns a new lobby with that id.
        public static void Host(string name, ulong lobbyId)
        {
            var peer = Friend(name).m_SteamID;
            if (lobbyId == 0 || lobbies.ContainsKey(lobbyId))
            {
                Debug.LogWarning($"[Steam] {name} cannot host lobby {lobbyId}: empty or taken");
                return;
            }
            NewLobby(lobbyId, PeerLobbySize, peer);
            Debug.Log($"[Steam] {name} hosts lobby {lobbyId}");
        }

        // The friend invites the local user to its lobby (made now if it is in none): GameLobbyJoinRequested_t.
        public static void Invite(string name)
        {
            var peer = Friend(name);
            var lobby = LobbyOf(peer.m_SteamID) ?? NewLobby(nextLobby++, PeerLobbySize, peer.m_SteamID);
            Debug.Log($"[Steam] {name} invites you to lobby {lobby.id}");
            Post(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby.id), m_steamIDFriend = peer });
        }

        // The friend's game server runs: its lobby publishes its id as "address" and "serverRunning" = "1".
        public static void RunServer(string name)
        {
            var peer = Friend(name).m_SteamID;
            if (LobbyOf(peer) is not LobbyInfo lobby || lobby.Owner != peer)
            {
                Debug.LogWarning($"[Steam] {name} owns no lobby");
                return;
            }
            lobby.data["address"] = peer.ToString();
            lobby.data["serverRunning"] = "1";
            PostToMembers(lobby, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDMember = lobby.id });
        }

        // Clears every lobby, friend, callback, queued result and the SteamManager, for a clean start.
        public static void Reset()
        {
            (nextUser, nextLobby, nextCall, localId, initCount) = (FirstUser, FirstLobby, 1, 0, 0);
            queue.Clear();
            handlers.Clear();
            callResults.Clear();
            friends.Clear();
            names.Clear();
            lobbies.Clear();
            SteamManager.ResetState();
        }
    }
}
