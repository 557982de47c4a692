// Stand-in for the Mirror networking library, in host mode within one process: the host's connection is local,
// and a [Command] or [ClientRpc] method runs where it is called.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public sealed class SyncVarAttribute : Attribute { }
    public sealed class CommandAttribute : Attribute { }
    public sealed class ClientRpcAttribute : Attribute { }

    public static class Channels
    {
        public const int Reliable = 0;
        public const int Unreliable = 1;
    }

    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkConnectionToClient(int networkConnectionId) => connectionId = networkConnectionId;
    }

    public class LocalConnectionToClient : NetworkConnectionToClient
    {
        public LocalConnectionToClient() : base(0) { }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isOwned { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        // In host mode every object is on the host, so it is on the server while the server is active.
        public bool isServer => NetworkServer.active;
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static LocalConnectionToClient localConnection { get; private set; }

        public static void Listen(int maxConns)
        {
            active = true;
            localConnection = new LocalConnectionToClient();
        }

        public static void Shutdown()
        {
            active = false;
            localConnection = null;
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player) => Spawn(player, conn, true);
        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null) => Spawn(obj, ownerConnection, false);

        // The host's copy is the only one: it is owned when the owner is the local connection.
        private static bool Spawn(GameObject obj, NetworkConnectionToClient owner, bool player)
        {
            if (!active) return false;
            NetworkBehaviour[] behaviours = obj.GetComponentsInChildren<NetworkBehaviour>(true);
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.isOwned = owner != null && owner == localConnection;
                behaviour.isLocalPlayer = player && behaviour.isOwned;
            }
            foreach (NetworkBehaviour behaviour in behaviours) behaviour.OnStartClient();
            foreach (NetworkBehaviour behaviour in behaviours) if (behaviour.isOwned) behaviour.OnStartAuthority();
            return true;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }
        public int maxConnections = 100;

        public virtual void Awake()
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        // The server listens, and the host's own client connects and asks for its player.
        public void StartHost()
        {
            NetworkServer.Listen(maxConnections);
            OnServerAddPlayer(NetworkServer.localConnection);
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) { }
        public virtual void ServerChangeScene(string newSceneName) => SceneManager.LoadScene(newSceneName);
    }
}
