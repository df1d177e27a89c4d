// Stand-in for the game's netcode. Server and client are one process, so an RPC is a plain call,
// a network variable holds its value, and the host sets IsServer and calls OnNetworkSpawn.
using UnityEngine;

namespace Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer { get; set; }
        public NetworkObject NetworkObject { get { return GetComponent<NetworkObject>(); } }
        public virtual void OnNetworkSpawn() { }
    }

    public sealed class NetworkObject : Component { }

    public sealed class NetworkManager { }

    public sealed class NetworkVariable<T>
    {
        public NetworkVariable(T value = default) { Value = value; }
        public T Value { get; set; }
    }

    public struct NetworkObjectReference
    {
        readonly NetworkObject networkObject;
        public NetworkObjectReference(NetworkObject networkObject) { this.networkObject = networkObject; }

        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            networkObject = this.networkObject;
            return networkObject != null;
        }
    }
}
