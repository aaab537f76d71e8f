/*
 * Starts the Netcode client and reports its loss through OnQuitGameCallback. ConnectServer shuts
 * down any running client before StartClient. A failed start or a disconnect of the local client
 * shuts the manager down and raises the event. OnDestroy removes the handler and shuts down as
 * well.
 */
using Unity.Netcode;
using UnityEngine;

public delegate void QuitGameCallback();

public class PlayerNetworkManager : MonoBehaviour
{
    public event QuitGameCallback OnQuitGameCallback;

    public void ConnectServer()
    {
        if (NetworkManager.Singleton != null)
        {
            if (NetworkManager.Singleton.IsClient)
            {
                NetworkManager.Singleton.Shutdown();
            }
            // The handler is removed before it is added, so repeated connects leave exactly one
            // subscription.
            var clientStarted = NetworkManager.Singleton.StartClient();
            // Subscribed once however often this connects; OnDestroy removes the handler.
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnectCallback;
            NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnectCallback;
            if (!clientStarted && OnQuitGameCallback != null)
            {
                NetworkManager.Singleton.Shutdown();
                OnQuitGameCallback();
            }
        }
    }

    private void OnClientDisconnectCallback(ulong clientId)
    {
        // Disconnects reported for other client IDs are ignored. Only the local client leaving
        // ends the game.
        if (clientId == NetworkManager.Singleton.LocalClientId && OnQuitGameCallback != null)
        {
            NetworkManager.Singleton.Shutdown();
            OnQuitGameCallback();
        }
    }

    private void OnDestroy()
    {
        if (NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnectCallback;
            // Shutting down on destroy keeps the client from outliving the room screen that owns
            // it.
            NetworkManager.Singleton.Shutdown();
        }
    }
}
