// Stand-in for the networking library (PurrNet): the manager that starts as host or client, player ids, the packer start-up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;

namespace PurrNet
{
    // A connected player's id: a number, printable, compared by value.
    public readonly struct PlayerID : IEquatable<PlayerID>
    {
        public readonly int id;

        public PlayerID(int id) => this.id = id;
        public bool Equals(PlayerID other) => id == other.id;
        public override bool Equals(object obj) => obj is PlayerID other && Equals(other);
        public override int GetHashCode() => id;
        public static bool operator ==(PlayerID a, PlayerID b) => a.id == b.id;
        public static bool operator !=(PlayerID a, PlayerID b) => a.id != b.id;
        public override string ToString() => "PlayerID:" + id;
    }

    // The running network; no second peer: a host is server and client, RPCs run where called.
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager main { get; private set; }
        public static bool isServerStatic => main && main.isServer;
        public static bool packersRegistered { get; private set; }

        internal static readonly List<NetworkIdentity> pending = new List<NetworkIdentity>();

        public readonly PlayersModule players = new PlayersModule();
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }
        public bool isHost => isServer && isClient;
        public PlayerID localPlayer { get; private set; }
        public ConnectionState clientState { get; private set; } = ConnectionState.Disconnected;

        public event Action<ConnectionState> onClientConnectionState;

        // Clears the running manager, the identities waiting to spawn and the id counters.
        public static void ResetStandIn()
        {
            main = null;
            pending.Clear();
            NetworkIdentity.nextId = 0;
        }

        void Start()
        {
            var holder = FindObjectOfType<PurrLobby.LobbyDataHolder>();
            var lobby = holder != null ? holder.CurrentLobby : default;
            bool joinedOthers = (object)lobby != null && lobby.Members != null && lobby.Members.Any() && !lobby.IsOwner;
            if (joinedOthers)
                StartClient();
            else
                StartHost();
        }

        public void StartHost() => Begin(true);
        public void StartClient() => Begin(false);
        void Begin(bool asServer)
        {
            if (clientState != ConnectionState.Disconnected)
                return;
            RegisterAllPackers();
            main = this;
            isServer = asServer;
            isClient = true;
            SetState(ConnectionState.Connecting);
            var server = players.Join();
            localPlayer = asServer ? server : players.Join();
            var transport = GetComponent<Steam.SteamTransport>();
            Debug.Log(asServer
                ? $"[PurrNet] started as host, local {localPlayer}"
                : $"[PurrNet] connected as client to '{transport?.address}', local {localPlayer}, server {server}");
            SetState(ConnectionState.Connected);
        }

        void SetState(ConnectionState state)
        {
            clientState = state;
            onClientConnectionState?.Invoke(state);
        }

        void OnDestroy()
        {
            if (main != this)
                return;
            main = null;
            isServer = isClient = false;
            SetState(ConnectionState.Disconnected);
        }

        // Called by the engine once a step: identities waiting for a running network get OnSpawned.
        public static void StepAll()
        {
            pending.RemoveAll(i => !i);
            if (!main || pending.Count == 0)
                return;
            var batch = pending.ToList();
            pending.Clear();
            foreach (var identity in batch)
                if (identity)
                    identity.Spawn();
        }

        // Runs every [RegisterPackers] static method of the loaded assemblies, by order, once per process.
        public static void RegisterAllPackers()
        {
            if (packersRegistered)
                return;
            packersRegistered = true;
            var stubs = typeof(NetworkManager).Assembly;
            var methods = new List<(int order, MethodInfo method)>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != stubs && asm.GetReferencedAssemblies().All(n => n.Name != stubs.GetName().Name))
                    continue;
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RegisterPackersAttribute>() is RegisterPackersAttribute a && m.GetParameters().Length == 0)
                            methods.Add((a.order, m));
            }
            foreach (var (_, m) in methods.OrderBy(p => p.order).ThenBy(p => p.method.DeclaringType.FullName))
                m.Invoke(null, null);
        }
    }
}

namespace PurrNet.Transports
{
    public enum ConnectionState
    {
        Connecting,
        Connected,
        Disconnecting,
        Disconnected
    }
}

namespace PurrNet.Modules
{
    // The players known to the network: ids are handed out in joining order from 1.
    public sealed class PlayersModule
    {
        readonly List<PlayerID> _players = new List<PlayerID>();

        public IReadOnlyList<PlayerID> players => _players;

        // A new player joins: returns its fresh id (use it to own objects of a remote peer).
        public PlayerID Join()
        {
            var id = new PlayerID(_players.Count == 0 ? 1 : _players.Max(p => p.id) + 1);
            _players.Add(id);
            return id;
        }

        public void Add(PlayerID id)
        {
            if (!_players.Contains(id))
                _players.Add(id);
        }
    }
}

namespace PurrNet.Steam
{
    // The platform transport: the address a client connects to (the lobby owner's id).
    public class SteamTransport : MonoBehaviour
    {
        public string address;
    }
}

namespace PurrNet.Logging
{
    public static class PurrLogger
    {
        public static void Log(string message) => Debug.Log("[PurrNet] " + message);
    }
}
