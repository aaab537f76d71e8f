using Unity.Netcode.Components;
using UnityEngine;

/// <summary>
/// Used for syncing a transform with client side changes.
/// Client owner write mode.
/// </summary>
[DisallowMultipleComponent]
public class ClientNetworkTransform : NetworkTransform
{
    /// <summary>
    /// Returning false lets the owning client write its own transform.
    /// </summary>
    protected override bool OnIsServerAuthoritative() => false;
}
