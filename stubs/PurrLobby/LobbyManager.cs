// Stand-in for the lobby add-on (PurrLobby): the lobby manager, its lobby and members, and the holder that keeps the lobby across scenes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PurrLobby.Providers;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

namespace PurrLobby
{
    public class LobbyUser
    {
        public string Id { get; internal set; } // Steam id in decimal
        public string DisplayName { get; internal set; }
        public bool IsReady { get; internal set; }
    }

    // A snapshot of a lobby; the manager reads a new one from Steam at each change.
    public class Lobby
    {
        public string LobbyId { get; internal set; }
        public List<LobbyUser> Members { get; internal set; } // join order: the owner first
        public bool IsOwner { get; internal set; }
    }

    public class LobbyDataHolder : MonoBehaviour
    {
        static LobbyDataHolder s_instance;

        public Lobby CurrentLobby { get; set; } // null when in no lobby

        // Kept across scenes; a newer holder (the menu loaded again) replaces the older.
        void Awake()
        {
            if (s_instance && s_instance != this)
                DestroyImmediate(s_instance.gameObject);
            s_instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    // Follows the Steam lobby the local user is in, whichever path joined it.
    public class LobbyManager : MonoBehaviour
    {
        public SteamLobbyProvider provider;
        public LobbyDataHolder dataHolder;
        public UnityEvent<Lobby> OnRoomJoined = new UnityEvent<Lobby>();
        public UnityEvent<Lobby> OnRoomUpdated = new UnityEvent<Lobby>();
        public UnityEvent OnAllReady = new UnityEvent();
        public UnityEvent OnAllReadyCanceled = new UnityEvent();
        bool allReady;

        public Lobby CurrentLobby { get; private set; } // null when in no lobby

        void Awake()
        {
            Callback<LobbyEnter_t>.Create(OnLobbyEnter);
            Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
            Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
        }

        // Makes a room when in none; a menu opened again follows the lobby the user is still in.
        void Start()
        {
            if (CurrentLobby != null)
                return;
            if (SteamState.LobbyOf(SteamState.LocalId) is LobbyInfo stillIn)
                Enter(new CSteamID(stillIn.id));
            else
                CreateRoom();
        }

        public void CreateRoom()
        {
            LeaveLobby();
            provider.Create();
        }

        // Joins by decimal Steam id, leaving the current lobby first; the lobby one is in stays as it is.
        public void JoinLobby(string id)
        {
            var lobby = new CSteamID(ulong.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value : 0);
            if (SteamLobbyProvider.IsMember(lobby))
            {
                if (provider.CurrentLobbyID != lobby)
                    Enter(lobby);
                return;
            }
            if (SteamMatchmaking.GetNumLobbyMembers(lobby) == 0)
            {
                Debug.LogWarning($"[LobbyManager] No lobby {id}");
                return;
            }
            LeaveLobby();
            SteamMatchmaking.JoinLobby(lobby);
        }

        public void LeaveLobby()
        {
            if (CurrentLobby == null && provider.CurrentLobbyID == default)
                return;
            provider.Leave();
            CurrentLobby = null;
            if (dataHolder)
                dataHolder.CurrentLobby = null;
            SetAllReady(false);
        }

        public void ToggleLocalReady()
        {
            if (CurrentLobby != null)
                provider.ToggleReady();
        }

        // An enter that a later leave or join overtook is stale.
        void OnLobbyEnter(LobbyEnter_t e)
        {
            if (SteamLobbyProvider.IsMember(new CSteamID(e.m_ulSteamIDLobby)))
                Enter(new CSteamID(e.m_ulSteamIDLobby));
        }

        void OnLobbyDataUpdate(LobbyDataUpdate_t e) => OnLobbyChanged(e.m_ulSteamIDLobby);
        void OnLobbyChatUpdate(LobbyChatUpdate_t e) => OnLobbyChanged(e.m_ulSteamIDLobby);

        void OnLobbyChanged(ulong lobbyId)
        {
            if (CurrentLobby != null && provider.CurrentLobbyID.m_SteamID == lobbyId)
                Refresh(false);
        }

        void Enter(CSteamID lobby)
        {
            provider.CurrentLobbyID = lobby;
            Refresh(true);
        }

        void Refresh(bool entered)
        {
            CurrentLobby = provider.Read();
            if (dataHolder)
                dataHolder.CurrentLobby = CurrentLobby;
            if (entered)
                OnRoomJoined.Invoke(CurrentLobby);
            OnRoomUpdated.Invoke(CurrentLobby);
            SetAllReady(CurrentLobby.Members.Count > 0 && CurrentLobby.Members.All(m => m.IsReady));
        }

        // OnAllReady once when everyone becomes ready, OnAllReadyCanceled when that ends.
        void SetAllReady(bool value)
        {
            if (value == allReady)
                return;
            allReady = value;
            (value ? OnAllReady : OnAllReadyCanceled).Invoke();
        }
    }
}
