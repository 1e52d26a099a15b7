/*
 * Routes Steam lobby invites into the lobby manager. A join request from the Steam overlay
 * callback, or from a +connect_lobby launch argument, is stored as a pending lobby id. Each frame,
 * Update pumps Steam callbacks once they are registered. If no join is running and the manager is
 * assigned, it also starts a coroutine that leaves any other current lobby, asks the manager to
 * join and records the new lobby as current. One instance survives scene loads. Callers report
 * membership through SetCurrentLobby and ClearCurrentLobby, and NotifySteamReady retries callback
 * registration if Steam was not up at Awake.
 */
using System;
using System.Collections;
using System.Globalization;
using PurrLobby;
using Steamworks;
using UnityEngine;

public class SteamInviteBridge : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake and cleared in OnDestroy only by that same instance.
    /// </summary>
    public static SteamInviteBridge Instance { get; private set; }
    
    [Header("Dependencies")]
    [SerializeField] private LobbyManager lobbyManagerBehaviour;

    [Header("Debug")]
    [SerializeField] private bool verboseLogs = true;
    /// <summary>
    /// Seconds between readiness checks while waiting for the manager; real time, so unaffected by
    /// Time.timeScale.
    /// </summary>
    [SerializeField] private float retryInterval = 0.5f;
    [SerializeField] private float maxWaitForManagerSeconds = 15f;

    /// <summary>
    /// Kept in a field for the object's lifetime so the Steam callback stays registered.
    /// </summary>
    private Callback<GameLobbyJoinRequested_t> _gameLobbyJoinRequested;
    
    private bool _steamReady;
    /// <summary>
    /// Stops Update from starting a second join coroutine on every frame while one is still
    /// running.
    /// </summary>
    private bool _isProcessingJoin;
    /// <summary>
    /// The latest queued id replaces any earlier one; it is cleared only after the join flow for
    /// that same id finishes.
    /// </summary>
    private ulong? _pendingLobbyId;
    /// <summary>
    /// Used to ignore repeat joins of the same lobby and to decide whether to leave before joining
    /// another.
    /// </summary>
    private ulong? _currentLobbyId;

    
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Launch arguments are read even when Steam is not ready, because queueing a join does not
        // need Steam.
        TryInitSteamCallbacks();
        ReadLaunchArgsForConnectLobby();
    }

    private void Update()
    {
        // Without pumping, GameLobbyJoinRequested is never delivered to OnGameLobbyJoinRequested.
        if (_steamReady)
            SteamAPI.RunCallbacks();

        // Since the coroutine starts only once the manager is ready, its wait loop normally exits
        // at once.
        if (!_isProcessingJoin && _pendingLobbyId.HasValue && IsJoinSystemReady())
            StartCoroutine(ProcessPendingJoin(_pendingLobbyId.Value));
    }
    
    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
    
    void TryInitSteamCallbacks()
    {
        try
        {
            // If Steam is not running, no callback is created; NotifySteamReady can retry later.
            if (!SteamManagerInitialized())
            {
                Log("Steam ещё не готов. Callback будет неактивен до инициализации Steam.");
                _steamReady = false;
                return;
            }

            _gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
            _steamReady = true;

            Log("SteamInviteBridge: Steam callbacks initialized.");
        }
        catch (Exception e)
        {
            Debug.LogError($"[SteamInviteBridge] Failed to init Steam callbacks: {e}");
            _steamReady = false;
        }
    }
    
    public void NotifySteamReady()
    {
        if (_steamReady)
            return;
        
        TryInitSteamCallbacks();
    }
    
    public void SetCurrentLobby(ulong steamLobbyId)
    {
        _currentLobbyId = steamLobbyId;
        Log($"Current lobby set: {steamLobbyId}");
    }

    public void ClearCurrentLobby()
    {
        Log("Current lobby cleared.");
        _currentLobbyId = null;
    }
    
    [ContextMenu("Open Steam Invite Dialog")]
    public void OpenSteamInviteDialogForCurrentLobby()
    {
        if (!_steamReady)
        {
            Debug.LogWarning("[SteamInviteBridge] Steam is not ready.");
            return;
        }

        // An id of zero is treated the same as no lobby.
        if (!_currentLobbyId.HasValue || _currentLobbyId.Value == 0)
        {
            Debug.LogWarning("[SteamInviteBridge] Current Steam lobby id is not set.");
            return;
        }

        SteamFriends.ActivateGameOverlayInviteDialog(new CSteamID(_currentLobbyId.Value));
        Log($"Opened Steam invite dialog for lobby {_currentLobbyId.Value}");
    }

    public void QueueExternalLobbyJoin(ulong steamLobbyId)
    {
        if (steamLobbyId == 0)
        {
            Debug.LogWarning("[SteamInviteBridge] Ignored empty lobby id.");
            return;
        }

        // A join of the lobby already recorded as current is dropped. Any other id overwrites the
        // pending one.
        if (_currentLobbyId.HasValue && _currentLobbyId.Value == steamLobbyId)
        {
            Log($"Already in target lobby {steamLobbyId}, ignoring duplicate join.");
            return;
        }

        _pendingLobbyId = steamLobbyId;
        Log($"Queued external Steam lobby join: {steamLobbyId}");
    }

    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t callback)
    {
        ulong lobbyId = callback.m_steamIDLobby.m_SteamID;
        // The friend's id is only logged.
        ulong friendId = callback.m_steamIDFriend.m_SteamID;

        Log($"GameLobbyJoinRequested received. Lobby={lobbyId}, Friend={friendId}");
        QueueExternalLobbyJoin(lobbyId);
    }

    private void ReadLaunchArgsForConnectLobby()
    {
        string commandLine = Environment.CommandLine;
        if (string.IsNullOrWhiteSpace(commandLine))
            return;

        if (TryExtractConnectLobby(commandLine, out ulong lobbyId))
        {
            Log($"Found +connect_lobby in launch args: {lobbyId}");
            QueueExternalLobbyJoin(lobbyId);
        }
        else
        {
            Log("No +connect_lobby found in launch args.");
        }
    }

    private bool TryExtractConnectLobby(string commandLine, out ulong lobbyId)
    {
        lobbyId = 0;

        // Matching ignores case and uses the first occurrence; for "game +connect_lobby 12345" the
        // tail is "12345" and the parse gives 12345.
        int index = commandLine.IndexOf("+connect_lobby", StringComparison.OrdinalIgnoreCase);
        if (index < 0)
            return false;

        string tail = commandLine.Substring(index + "+connect_lobby".Length).Trim();
        if (string.IsNullOrEmpty(tail))
            return false;

        // Quotes count as separators, so a quoted id such as "\"12345\"" still yields 12345.
        string[] parts = tail.Split(new[] { ' ', '\t', '\r', '\n', '"' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return false;

        // A non-numeric or out-of-range token returns false, with lobbyId left at 0.
        return ulong.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out lobbyId);
    }
    
    private IEnumerator ProcessPendingJoin(ulong targetLobbyId)
    {
        _isProcessingJoin = true;

        // With the defaults of 15 seconds and 0.5 seconds between checks, about 30 checks happen
        // before giving up.
        float startedAt = Time.realtimeSinceStartup;
        while (!IsJoinSystemReady())
        {
            if (Time.realtimeSinceStartup - startedAt > maxWaitForManagerSeconds)
            {
                Debug.LogWarning($"[SteamInviteBridge] Lobby join system was not ready in time for lobby {targetLobbyId}");
                _isProcessingJoin = false;
                yield break;
            }

            yield return new WaitForSecondsRealtime(retryInterval);
        }

        yield return JoinExternalSteamLobbyCoroutine(targetLobbyId);

        // If another id was queued during the join, it stays pending and Update picks it up on a
        // later frame.
        if (_pendingLobbyId.HasValue && _pendingLobbyId.Value == targetLobbyId)
            _pendingLobbyId = null;

        _isProcessingJoin = false;
    }
    
    private IEnumerator JoinExternalSteamLobbyCoroutine(ulong targetLobbyId)
    {
        Log($"Starting external join flow for lobby {targetLobbyId}");

        // Leaving happens only when the current lobby is a different, nonzero one.
        if (_currentLobbyId.HasValue && _currentLobbyId.Value != 0 && _currentLobbyId.Value != targetLobbyId)
        {
            Log($"Leaving current lobby {_currentLobbyId.Value} before joining {targetLobbyId}");

            if (!TryLeaveCurrentLobby())
            {
                Debug.LogWarning("[SteamInviteBridge] Could not start leave flow. Adapt TryLeaveCurrentLobby() to your LobbyManager.");
                yield break;
            }

            // Waits a fixed half second instead of waiting for confirmation, then forgets the old
            // lobby.
            yield return new WaitForSecondsRealtime(0.5f);
            _currentLobbyId = null;
        }

        if (!TryJoinLobbyBySteamId(targetLobbyId))
        {
            Debug.LogWarning("[SteamInviteBridge] Could not start join flow. Adapt TryJoinLobbyBySteamId() to your LobbyManager / Steam Provider.");
            yield break;
        }

        yield return new WaitForSecondsRealtime(0.5f);

        // After a fixed delay, without checking the manager's result, the target is recorded as
        // current, so later queues of this id are ignored.
        _currentLobbyId = targetLobbyId;
        Log($"External join flow finished for lobby {targetLobbyId}");
    }

    bool IsJoinSystemReady()
    {
        // Readiness means only that the manager reference is assigned.
        return lobbyManagerBehaviour != null;
    }

    private bool TryLeaveCurrentLobby()
    {
        lobbyManagerBehaviour.LeaveLobby();

        Log("TryLeaveCurrentLobby() called. Replace with real PurrNet leave method.");
        return true;
    }

    private bool TryJoinLobbyBySteamId(ulong steamLobbyId)
    {
        // The Steam id is passed to the manager as a decimal string.
        lobbyManagerBehaviour.JoinLobby(steamLobbyId.ToString());

        Log($"TryJoinLobbyBySteamId({steamLobbyId}) called. Replace with real PurrNet join method.");
        return true;
    }

    private bool SteamManagerInitialized()
    {
        try
        {
            // Any exception from the Steam API, such as the native library being absent, counts as
            // not initialized.
            return SteamAPI.IsSteamRunning() && SteamClientValid();
        }
        catch
        {
            return false;
        }
    }

    private bool SteamClientValid()
    {
        try
        {
            // Called only as a probe; its value is discarded and any exception means the client is
            // not usable.
            SteamUtils.GetAppID();
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void Log(string message)
    {
        // Only informational messages are gated; warnings and errors elsewhere print regardless.
        if (verboseLogs)
            Debug.Log($"[SteamInviteBridge] {message}");
    }
}
