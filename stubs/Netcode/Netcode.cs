// Stand-in for Unity Netcode for GameObjects (Unity.Netcode, .Components, .Transports.UTP), written from the
// scripts' calls. There is no game server here: the client "connects" at once, and DisconnectByServer plays the
// server dropping it.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; internal set; }

        public virtual void OnDestroy()
        {
        }
    }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkManager : MonoBehaviour
    {
        public NetworkConfig NetworkConfig = new NetworkConfig();

        public static NetworkManager Singleton { get; private set; }

        public bool IsClient { get; private set; }

        public ulong LocalClientId { get; private set; }

        // Stand-in only: the local client's player object.
        public GameObject LocalPlayer { get; private set; }

        public event Action<ulong> OnClientDisconnectCallback;

        void Awake()
        {
            Singleton = this;
        }

        // Spawns the player prefab owned by the local client.
        public bool StartClient()
        {
            UnityTransport transport = GetComponent<UnityTransport>();
            if (IsClient || (transport != null && transport.UseEncryption && transport.caCertificate == null))
            {
                Debug.Log($"[Netcode] StartClient refused: {(IsClient ? "the client is already running" : "encryption is on but there are no client secrets")}");
                return false;
            }
            IsClient = true;
            LocalClientId = 1;
            // The player is made on the client at once, while in Netcode the server spawns the
            // player object and the client receives it.
            LocalPlayer = Instantiate(NetworkConfig.PlayerPrefab);
            foreach (NetworkBehaviour behaviour in LocalPlayer.components.OfType<NetworkBehaviour>())
            {
                behaviour.IsOwner = true;
            }
            Debug.Log($"[Netcode] client {LocalClientId} started, player {LocalPlayer.name} spawned");
            return true;
        }

        public void Shutdown()
        {
            if (IsClient)
            {
                IsClient = false;
                Destroy(LocalPlayer);
                Debug.Log("[Netcode] client shut down, player despawned");
            }
        }

        // Stand-in only: the game server drops this client.
        public void DisconnectByServer()
        {
            if (IsClient)
            {
                Debug.Log($"[Netcode] the server dropped client {LocalClientId}");
                OnClientDisconnectCallback?.Invoke(LocalClientId);
                Shutdown();
            }
        }
    }
}

namespace Unity.Netcode.Components
{
    // The owner's own moves stand only when the transform is not server authoritative; otherwise they go back to
    // the last server state.
    public class NetworkTransform : NetworkBehaviour
    {
        private Vector3 serverPosition;
        private Quaternion serverRotation;
        private bool hasState;

        protected virtual bool OnIsServerAuthoritative()
        {
            return true;
        }

        /// <summary>
        /// No server state ever arrives here: the stored state is the transform as first seen, so a
        /// non-owner or server-authoritative object is held there, while Netcode keeps updating it
        /// from the server.
        /// </summary>
        void Update()
        {
            if (!hasState || (IsOwner && !OnIsServerAuthoritative()))
            {
                serverPosition = transform.position;
                serverRotation = transform.rotation;
                hasState = true;
            }
            else
            {
                transform.position = serverPosition;
                transform.rotation = serverRotation;
            }
        }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        protected virtual bool OnIsServerAuthoritative()
        {
            return true;
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public bool UseEncryption;
        internal X509Certificate2 caCertificate;

        public void SetClientSecrets(string serverCommonName, string caCertificate)
        {
            this.caCertificate = X509Certificate2.CreateFromPem(caCertificate);
            Debug.Log($"[Netcode] UnityTransport took the client secrets: ServerCommonName {serverCommonName}, CA {this.caCertificate.Subject}");
        }
    }
}
