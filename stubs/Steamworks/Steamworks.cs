// Stand-in for the platform's friends and lobby service (Steamworks): ids, friends, lobbies in memory, callbacks queued until RunCallbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using static Steamworks.SteamState;

namespace Steamworks
{
    /// <summary>
    /// Lacks the real struct's other fields, such as the response code sent on entering a lobby.
    /// </summary>
    public record struct CSteamID(ulong m_SteamID)
    {
        public override string ToString() => m_SteamID.ToString();
    }

    public record struct AppId_t(uint m_AppId);

    // The app id sits in the low 24 bits of a game id.
    public record struct CGameID(ulong m_GameID)
    {
        public AppId_t AppID() => new AppId_t((uint)(m_GameID & 0xFFFFFF));
    }

    public struct FriendGameInfo_t { public CGameID m_gameID; }
    public struct SteamAPICall_t { public ulong m_SteamAPICall; }
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
    public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic }
    [Flags] public enum EFriendFlags { k_EFriendFlagNone = 0, k_EFriendFlagImmediate = 4 }
    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; }
    public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDUserChanged; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }
    public struct SteamServersConnected_t { }
    public struct SteamServerConnectFailure_t { public EResult m_eResult; }
    public struct SteamServersDisconnected_t { }

    // A lobby: members in join order, so the owner is always the first.
    internal sealed class LobbyInfo
    {
        internal ulong id;
        internal int max;
        internal readonly List<ulong> members = new List<ulong>();
        internal readonly Dictionary<string, string> data = new Dictionary<string, string>();
        internal readonly Dictionary<(ulong, string), string> memberData = new Dictionary<(ulong, string), string>();
        internal ulong Owner => members.Count > 0 ? members[0] : 0;
    }

    // All of the service's state; SteamPeers.Reset clears it.
    internal static class SteamState
    {
        internal const ulong FirstUser = 76561197960265729UL, FirstLobby = 109775241000000000UL;
        internal static ulong nextUser = FirstUser, nextLobby = FirstLobby, nextCall = 1, localId;
        internal static int initCount;
        internal static readonly List<Action> queue = new List<Action>();
        internal static readonly List<Delegate> handlers = new List<Delegate>();
        internal static readonly List<object> callResults = new List<object>();
        internal static readonly List<ulong> friends = new List<ulong>();
        internal static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
        internal static readonly Dictionary<ulong, LobbyInfo> lobbies = new Dictionary<ulong, LobbyInfo>();

        internal static ulong LocalId => localId != 0 ? localId : (localId = nextUser++);
        internal static LobbyInfo Find(CSteamID id) => lobbies.GetValueOrDefault(id.m_SteamID);
        internal static LobbyInfo LobbyOf(ulong user) => lobbies.Values.FirstOrDefault(l => l.members.Contains(user));
        // A handler whose target is a destroyed engine object is skipped.
        internal static bool Alive(Delegate d) => !(d.Target is UnityEngine.Object o && !o);
        internal static SteamAPICall_t NewCall() => new SteamAPICall_t { m_SteamAPICall = nextCall++ };
        internal static void Post<T>(T data) where T : struct => queue.Add(() => Callback<T>.Dispatch(data));

        // Lobby callbacks reach the local user only about a lobby it is in.
        internal static void PostToMembers<T>(LobbyInfo lobby, T data) where T : struct
        {
            if (lobby.members.Contains(LocalId))
                Post(data);
        }

        internal static LobbyInfo NewLobby(ulong id, int max, ulong owner)
        {
            var lobby = lobbies[id] = new LobbyInfo { id = id, max = max };
            Add(lobby, owner);
            return lobby;
        }

        // A user is in at most one lobby here: joining one leaves the other.
        internal static void Add(LobbyInfo lobby, ulong user)
        {
            if (LobbyOf(user) is LobbyInfo old && old != lobby)
                Remove(old, user);
            if (!lobby.members.Contains(user))
                lobby.members.Add(user);
        }

        internal static void Remove(LobbyInfo lobby, ulong user)
        {
            if (!lobby.members.Remove(user))
                return;
            foreach (var key in lobby.memberData.Keys.Where(k => k.Item1 == user).ToList())
                lobby.memberData.Remove(key);
            if (lobby.members.Count == 0)
                lobbies.Remove(lobby.id);
            PostToMembers(lobby, new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDUserChanged = user });
        }

        internal static void SetMemberData(LobbyInfo lobby, ulong user, string key, string value)
        {
            if (!lobby.members.Contains(user) || lobby.memberData.GetValueOrDefault((user, key)) == value)
                return;
            lobby.memberData[(user, key)] = value;
            PostToMembers(lobby, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDMember = user });
        }
    }

    public static class SteamAPI
    {
        // Counts its callers: the service stays up until each Init has had its Shutdown.
        public static bool Init()
        {
            // Init always returns true in this stub, even with no client running, unlike the real
            // SteamAPI.Init, which returns false when the client is not running.
            if (initCount++ == 0)
                Post(new SteamServersConnected_t());
            return true;
        }

        public static bool IsSteamRunning() => initCount > 0;
        public static void Shutdown() => initCount = Math.Max(0, initCount - 1);

        // Delivers the callbacks queued before this call, in order.
        public static void RunCallbacks()
        {
            if (initCount == 0)
                return;
            var batch = queue.ToList();
            queue.Clear();
            foreach (var deliver in batch)
            {
                try
                {
                    deliver();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError($"[Steam] {e.GetType().Name} in a callback: {e.Message}");
                }
            }
            handlers.RemoveAll(d => !Alive(d));
        }
    }

    public sealed class Callback<T> where T : struct
    {
        public static Callback<T> Create(Action<T> handler)
        {
            handlers.Add(handler);
            // The returned Callback holds nothing, so there is no Unregister or Dispose as on the
            // real Callback<T>. A handler stays registered until its target engine object is
            // destroyed or SteamPeers.Reset clears the list.
            return new Callback<T>();
        }

        internal static void Dispatch(T data)
        {
            foreach (var handler in handlers.OfType<Action<T>>().ToList())
                if (Alive(handler))
                    handler(data);
        }
    }

    // Receives the one result of the call it was last Set to.
    public sealed class CallResult<T> where T : struct
    {
        Action<T, bool> handler;
        ulong call;

        public static CallResult<T> Create(Action<T, bool> handler = null)
        {
            var result = new CallResult<T> { handler = handler };
            callResults.Add(result);
            return result;
        }

        public void Set(SteamAPICall_t apiCall, Action<T, bool> newHandler = null)
        {
            call = apiCall.m_SteamAPICall;
            handler = newHandler ?? handler;
        }

        internal static void Post(SteamAPICall_t apiCall, T data) => queue.Add(() =>
        {
            foreach (var r in callResults.OfType<CallResult<T>>().Where(r => r.call == apiCall.m_SteamAPICall).ToList())
            {
                r.call = 0;
                if (r.handler != null && Alive(r.handler))
                    r.handler(data, false);
            }
        });
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(LocalId);
    }

    public static class SteamUtils
    {
        // The app id the client launched the game with (SteamAppId), else the test app 480.
        public static AppId_t GetAppID() => new AppId_t(uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out var id) ? id : 480);
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Reads the STEAM_NAME variable, else the operating-system user name, where the real call
        /// returns the signed-in user's persona name.
        /// </summary>
        public static string GetPersonaName() => Environment.GetEnvironmentVariable("STEAM_NAME") is string { Length: > 0 } name ? name : Environment.UserName;
        public static string GetFriendPersonaName(CSteamID id) => id.m_SteamID == LocalId ? GetPersonaName() : names.GetValueOrDefault(id.m_SteamID, "");
        // Every peer the host added is an immediate friend.
        public static int GetFriendCount(EFriendFlags flags) => flags.HasFlag(EFriendFlags.k_EFriendFlagImmediate) ? friends.Count : 0;
        public static CSteamID GetFriendByIndex(int index, EFriendFlags flags) =>
            index >= 0 && index < GetFriendCount(flags) ? new CSteamID(friends[index]) : default;

        // Friends (and the local user) all play this game.
        public static bool GetFriendGamePlayed(CSteamID id, out FriendGameInfo_t info)
        {
            var known = id.m_SteamID == LocalId || friends.Contains(id.m_SteamID);
            info = new FriendGameInfo_t { m_gameID = new CGameID(known ? SteamUtils.GetAppID().m_AppId : 0) };
            return known;
        }

        /// <summary>
        /// Only logs in this stub; the real call opens the overlay's invite dialog.
        /// </summary>
        public static void ActivateGameOverlayInviteDialog(CSteamID lobby) => UnityEngine.Debug.Log($"[Steam] Invite overlay opened for lobby {lobby}");
    }

    public static class SteamMatchmaking
    {
        // The result goes to the CallResult Set to the returned call; LobbyEnter_t to every callback.
        public static SteamAPICall_t CreateLobby(ELobbyType type, int maxMembers)
        {
            var call = NewCall();
            // The lobby type is ignored in this stub; the real service uses it to decide who may
            // see and join the lobby.
            var lobby = maxMembers > 0 ? NewLobby(nextLobby++, maxMembers, LocalId) : null;
            CallResult<LobbyCreated_t>.Post(call, new LobbyCreated_t { m_eResult = lobby != null ? EResult.k_EResultOK : EResult.k_EResultFail, m_ulSteamIDLobby = lobby?.id ?? 0 });
            if (lobby != null)
                Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.id });
            return call;
        }

        // Joining the lobby one is in only repeats LobbyEnter_t.
        public static SteamAPICall_t JoinLobby(CSteamID id)
        {
            var lobby = Find(id);
            if (lobby == null || (!lobby.members.Contains(LocalId) && lobby.members.Count >= lobby.max))
                UnityEngine.Debug.LogWarning($"[Steam] Cannot join lobby {id}: {(lobby == null ? "no such lobby" : "it is full")}");
            else
            {
                Add(lobby, LocalId);
                Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.id });
            }
            // The returned call never gets a result in this stub, and a failed join posts nothing;
            // the real JoinLobby delivers LobbyEnter_t as that call's result, with a response
            // code, also on failure.
            return NewCall();
        }

        public static void LeaveLobby(CSteamID id)
        {
            if (Find(id) is LobbyInfo lobby)
                Remove(lobby, LocalId);
        }

        public static CSteamID GetLobbyOwner(CSteamID id) => new CSteamID(Find(id)?.Owner ?? 0);
        public static int GetNumLobbyMembers(CSteamID id) => Find(id)?.members.Count ?? 0;
        public static CSteamID GetLobbyMemberByIndex(CSteamID id, int index) =>
            new CSteamID(Find(id) is LobbyInfo l && index >= 0 && index < l.members.Count ? l.members[index] : 0);

        // Only the owner sets lobby data.
        public static bool SetLobbyData(CSteamID id, string key, string value)
        {
            var lobby = Find(id);
            if (lobby == null || lobby.Owner != LocalId)
                return false;
            if (lobby.data.GetValueOrDefault(key) != value)
            {
                lobby.data[key] = value;
                PostToMembers(lobby, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDMember = lobby.id });
            }
            return true;
        }

        public static string GetLobbyData(CSteamID id, string key) => Find(id)?.data.GetValueOrDefault(key) ?? "";

        public static void SetLobbyMemberData(CSteamID id, string key, string value)
        {
            if (Find(id) is LobbyInfo lobby)
                SetMemberData(lobby, LocalId, key, value);
        }

        public static string GetLobbyMemberData(CSteamID id, CSteamID member, string key) =>
            Find(id)?.memberData.GetValueOrDefault((member.m_SteamID, key)) ?? "";

        public static bool InviteUserToLobby(CSteamID id, CSteamID invitee)
        {
            var ok = Find(id) != null && friends.Contains(invitee.m_SteamID);
            if (ok)
                UnityEngine.Debug.Log($"[Steam] Invited {SteamFriends.GetFriendPersonaName(invitee)} to lobby {id}");
            return ok;
        }
    }
}
