/*
 * Wraps Steamworks setup, friend queries and a friends-only lobby flow for the Root. Init
 * registers the Steam callbacks only when SteamManager is initialized and SteamAPI.Init succeeds.
 * Lobby creation, joins, entries and member changes then arrive through those callbacks. The owner
 * publishes its Steam ID as lobby data "address", and members are read for a "ready" flag.
 * OnLobbyDataUpdate opens the loading UI once every member is ready. After the owner sets
 * "serverRunning", non-owners copy the address into hostAdress. OnDestroy shuts the Steam API
 * down.
 */
using Steamworks;
using Unity.VisualScripting;
using UnityEngine;

public class SteamAdapter : MonoBehaviour
{
    private Root _root;
    
    protected Callback<SteamServersConnected_t> steamServersConnected;
    protected Callback<SteamServerConnectFailure_t> steamServerConnectFailure;
    protected Callback<SteamServersDisconnected_t> steamServersDisconnected;

    private CallResult<LobbyCreated_t> m_LobbyCreatedCallResult;
    private Callback<LobbyDataUpdate_t> m_LobbyDataUpdateCallback;
    private Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;
    private Callback<LobbyEnter_t> m_LobbyEnterCallback;
    private Callback<LobbyChatUpdate_t> m_LobbyMemberUpdate;

    public CSteamID lobbyId;
    private bool isLobbyOwner;
    public int maxPlayerCount = 100;
    public string hostAdress = "";
    public string myUserName = "Placeholder";

    public void Init(Root root)
    {
        _root = root;
        // Returning here, before SteamAPI.Init, leaves every callback and call-result field null.
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("Steam not initialized");
            return;
        }

        try
        {
            if (SteamAPI.Init())
            {
                Debug.Log("Steamworks initialized successfully!");

                // Регистрация обратных вызовов
                steamServersConnected = Callback<SteamServersConnected_t>.Create(OnSteamServersConnected);
                steamServerConnectFailure = Callback<SteamServerConnectFailure_t>.Create(OnSteamServerConnectFailure);
                steamServersDisconnected = Callback<SteamServersDisconnected_t>.Create(OnSteamServersDisconnected);

                m_LobbyCreatedCallResult = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
                m_LobbyDataUpdateCallback = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
                m_GameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequested);
                m_LobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
                m_LobbyMemberUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyMemberUpdate);
            }
            else
            {
                Debug.LogError("Steamworks initialization failed!");
                enabled = false; // Отключаем скрипт, если инициализация не удалась
            }
        }
        catch (System.Exception e)
        {
            // An exception thrown during initialization is only logged with its message; it is not
            // rethrown.
            Debug.LogError($"Steamworks initialization exception: {e.Message}");
        }
    }

    public void ManualUpdate()
    {
        if (!SteamManager.Initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    // Обработчики событий
    private void OnSteamServersConnected(SteamServersConnected_t param)
    {
        Debug.Log("Connected to Steam servers!");
    }

    private void OnSteamServerConnectFailure(SteamServerConnectFailure_t param)
    {
        Debug.LogError($"Failed to connect to Steam servers: {param.m_eResult}");
    }

    private void OnSteamServersDisconnected(SteamServersDisconnected_t param)
    {
        Debug.Log("Disconnected from Steam servers!");
    }

    private void OnDestroy()
    {
        SteamAPI.Shutdown();
    }

    public ulong GetSteamID()
    {
        return SteamUser.GetSteamID().m_SteamID;
    }


    // Для хоста
    public void StartLobby()
    {
        // Requests a friends-only lobby capped at maxPlayerCount. The result arrives later in
        // OnLobbyCreated through the call-result handle.
        var apiCall = SteamMatchmaking.CreateLobby(
            ELobbyType.k_ELobbyTypeFriendsOnly,
            maxPlayerCount
        );
        m_LobbyCreatedCallResult.Set(apiCall, OnLobbyCreated);
    }

    private void OnLobbyCreated(LobbyCreated_t param, bool bIOFailure)
    {
        // An I/O failure or any non-OK result stops here, leaving lobbyId and isLobbyOwner
        // unchanged.
        if (bIOFailure || param.m_eResult != EResult.k_EResultOK)
        {
            Debug.LogError("Create lobby failed: " + param.m_eResult.ToString());
            return;
        }

        lobbyId = new CSteamID(param.m_ulSteamIDLobby);
        isLobbyOwner = true;
        // Non-owners read this "address" value in OnLobbyDataUpdate once "serverRunning" is "1".
        SteamMatchmaking.SetLobbyData(lobbyId, "address", GetSteamID().ToSafeString());
    }

    // Для хоста: отправка приглашения
    public void InviteToLobby(CSteamID friendId)
    {
        SteamMatchmaking.InviteUserToLobby(lobbyId, friendId);
    }

    private void OnLobbyDataUpdate(LobbyDataUpdate_t param)
    {
        myUserName = SteamFriends.GetPersonaName();
        
        // Nothing past the persona name refresh happens while the Root has no menu UI.
        if(!_root.menuUI)
            return;
        
        // A non-owner that sees the running flag only copies the owner's address and skips the
        // ready check.
        if (!isLobbyOwner && SteamMatchmaking.GetLobbyData(lobbyId, "serverRunning") == "1")
        {
            hostAdress = SteamMatchmaking.GetLobbyData(lobbyId, "address");
            return;
        }
        
        // isAllReady starts true and ANDs in each member's "ready" flag. For example, three
        // members with flags "1", "1" and empty give false. With zero members it stays true.
        var isAllReady = true;
        var membersCount = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
        for (var i = 0; i < membersCount; i++)
        {
            var memberId = SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i);
            var name = SteamFriends.GetFriendPersonaName(memberId);
            var isReady = SteamMatchmaking.GetLobbyMemberData(lobbyId, memberId, "ready") == "1";
            isAllReady &= isReady;
        }

        // Only the owner starts the game here, but any member that sees everyone ready opens the
        // loading UI below.
        if (isLobbyOwner & isAllReady)
        {
            // start
            StartLobbyGame();
        }

        if (isAllReady)
        {
            _root.loadingUI.Open();
        }
    }
    
    private void StartLobbyGame()
    {
    }

// Получение информации о друзьях
    public int GetFriendsCount()
    {
        // Both this count and GetFriendIdByIndex use the immediate-friends flag, so indices 0 to
        // count minus 1 line up.
        return SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
    }

    // Проверка, играет ли друг в текущую игру
    public bool IsFriendPlayingSameGame(CSteamID friendId)
    {
        SteamFriends.GetFriendGamePlayed(friendId, out var gameInfo);
        // Compares the app ID of the friend's current game with this app's own ID.
        return gameInfo.m_gameID.AppID() == SteamUtils.GetAppID();
    }

    // Получение имени друга
    public string GetFriendName(CSteamID friendId)
    {
        return SteamFriends.GetFriendPersonaName(friendId);
    }

    // Получение ID друга
    public CSteamID GetFriendIdByIndex(int index)
    {
        return SteamFriends.GetFriendByIndex(index, EFriendFlags.k_EFriendFlagImmediate);
    }

    public void OnHostIsRunning()
    {
        Debug.Log("OnHostIsRunning");
        // Setting this flag changes lobby data, which is where non-owners pick up the owner's
        // address.
        SteamMatchmaking.SetLobbyData(lobbyId, "serverRunning", "1");
    }

    // Обработчики событий
    private void OnJoinRequested(GameLobbyJoinRequested_t param)
    {
        Debug.Log("OnJoinRequested");
        // Accepting an invite joins the lobby, and OnLobbyEntered then records its ID.
        SteamMatchmaking.JoinLobby(param.m_steamIDLobby);
    }

    private void OnLobbyEntered(LobbyEnter_t param)
    {
        Debug.Log("OnLobbyEntered");
        lobbyId = new CSteamID(param.m_ulSteamIDLobby);
        // Ownership is read from Steam on each entry rather than kept from lobby creation.
        isLobbyOwner = SteamMatchmaking.GetLobbyOwner(lobbyId) == SteamUser.GetSteamID();
        Debug.Log($"Successfully entered lobby: {lobbyId}, isLobbyOwner: {isLobbyOwner}");
    }

    private void OnLobbyMemberUpdate(LobbyChatUpdate_t param)
    {
        Debug.Log("OnLobbyMemberUpdate");
        // Member joins and leaves reuse the data-update path with an empty struct. That method
        // never reads its parameter, so the checks run against the stored lobbyId.
        OnLobbyDataUpdate(new LobbyDataUpdate_t());
    }
}
