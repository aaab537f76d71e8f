/*
 * At startup, passes the server common name and CA from SecureParameters to the assigned
 * UnityTransport, but only when that transport already has encryption switched on.
 */
using UnityEngine;
using Unity.Netcode.Transports.UTP;

public class UnityTransportSecure : MonoBehaviour
{
    public UnityTransport unityTransport;
    // Start is called before the first frame update
    void Start()
    {
        if(unityTransport != null)
        {
            if(unityTransport.UseEncryption == true)
            {
                unityTransport.SetClientSecrets(SecureParameters.ServerCommonName, SecureParameters.MyGameClientCA);
            }
        }
    }
}
