// Stand-in for the networking library (PurrNet): identities, ownership, OnSpawned, SyncVar, RPC attributes, UnityProxy, modules.
using System;
using System.Collections.Generic;
using PurrNet.Packing;
using UnityEngine;

namespace PurrNet
{
    public readonly struct NetworkID
    {
        public readonly int value;
        public NetworkID(int value) => this.value = value;
        public override string ToString() => "NetworkID:" + value;
    }

    // Awake queues it; the next StepAll with a running network calls OnSpawned. Owner is not copied by Instantiate.
    public class NetworkIdentity : MonoBehaviour
    {
        internal static int nextId;

        public NetworkID id { get; private set; }
        public PlayerID? owner { get; private set; }
        public bool isSpawned { get; private set; }

        public bool hasOwner => owner.HasValue;
        public PlayerID? localPlayer => NetworkManager.main ? NetworkManager.main.localPlayer : (PlayerID?)null;
        public bool isOwner => owner.HasValue && owner == localPlayer;
        public bool isHost => NetworkManager.main && NetworkManager.main.isHost;
        public bool isServer => NetworkManager.main && NetworkManager.main.isServer;

        // Found by the engine on this base type, since game classes don't declare Awake.
        private void Awake()
        {
            id = new NetworkID(++nextId);
            NetworkManager.pending.Add(this);
        }

        public void GiveOwnership(PlayerID? player, bool silent = false)
        {
            owner = player;
            if (player.HasValue && NetworkManager.main)
                NetworkManager.main.players.Add(player.Value);
        }

        internal void Spawn()
        {
            isSpawned = true;
            try
            {
                OnSpawned();
            }
            catch (Exception e)
            {
                Debug.LogError($"{e.GetType().Name} in {GetType().Name}.OnSpawned: {e.Message}");
            }
        }

        protected virtual void OnSpawned()
        {
        }

        protected virtual void OnDestroy()
        {
            NetworkManager.pending.Remove(this);
            isSpawned = false;
        }
    }

    public class NetworkBehaviour : NetworkIdentity
    {
    }

    public class PlayerIdentity<T> : NetworkIdentity where T : PlayerIdentity<T>
    {
    }

    public class NetworkTransform : NetworkIdentity
    {
    }

    public static class UnityProxy
    {
        // Instantiate, then every identity in the copy is owned by the local player.
        public static T Instantiate<T>(T original) where T : UnityEngine.Object => Own(UnityEngine.Object.Instantiate(original));

        public static T Instantiate<T>(T original, Transform parent) where T : UnityEngine.Object =>
            Own(UnityEngine.Object.Instantiate(original, parent));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : UnityEngine.Object =>
            Own(UnityEngine.Object.Instantiate(original, position, rotation));

        static T Own<T>(T copy) where T : UnityEngine.Object =>
            Own(copy, NetworkManager.main ? NetworkManager.main.localPlayer : (PlayerID?)null);

        static T Own<T>(T copy, PlayerID? owner) where T : UnityEngine.Object
        {
            var go = (copy as GameObject) ?? (copy as Component)?.gameObject;
            foreach (var identity in go.GetComponentsInChildren<NetworkIdentity>(true))
                identity.GiveOwnership(owner, true);
            return copy;
        }
    }

    // A synced value: set raises onChanged when it differs; Instantiate copies the value.
    [Serializable]
    public class SyncVar<T>
    {
        [SerializeField] T _value;

        public event Action<T> onChanged;

        public SyncVar()
        {
        }

        public SyncVar(T initial)
        {
            _value = initial;
        }

        public T value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                onChanged?.Invoke(value);
            }
        }

        public static implicit operator T(SyncVar<T> syncVar) => syncVar._value;
        public override string ToString() => _value?.ToString() ?? "null";
    }

    // There is no second peer: an RPC runs where it is called, so these only mark the methods.
    [AttributeUsage(AttributeTargets.Method)] public sealed class ServerRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ObserversRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class PurrSceneAttribute : Attribute { }

    public struct RPCInfo
    {
        public PlayerID sender;
        public bool asServer;
    }

    public struct ChildRPCPacket
    {
        public int rpcId;
    }

    // A module that receives RPCs: the base counts what reached it.
    public class NetworkModule
    {
        public int receivedRpcs { get; private set; }

        public virtual void OnReceivedRpc(int id, BitPacker stream, ChildRPCPacket packet, RPCInfo info, bool asServer)
        {
            receivedRpcs++;
        }
    }
}
