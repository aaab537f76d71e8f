/// <summary>
/// What the client needs to trust the game server over an encrypted transport.
/// </summary>
public static class SecureParameters
{
    // The common name in the game server's certificate.
    public static readonly string ServerCommonName = "voiceroom.game.server";

    // The CA certificate that signed the game server's certificate (made for this project with openssl; its
    // private key is not kept here).
    public static readonly string MyGameClientCA =
@"-----BEGIN CERTIFICATE-----
MIIBjTCCATOgAwIBAgIULuotKQC+8zf/2ofeNwSi4DgP0N8wCgYIKoZIzj0EAwIw
HDEaMBgGA1UEAwwRVm9pY2VSb29tIEdhbWUgQ0EwHhcNMjYxMjE4MTEyMDQ5WhcN
MzYxMjE1MTEyMDQ5WjAcMRowGAYDVQQDDBFWb2ljZVJvb20gR2FtZSBDQTBZMBMG
ByqGSM49AgEGCCqGSM49AwEHA0IABMOSn7NbROBOLdr8XrrrZWBMtEFO1BnGWhpT
2gRGp+KOMC6HOiF/vzRt/pCUMk/S//99gQAb8kIXHZq6E9cQ05ejUzBRMB0GA1Ud
DgQWBBSiJ++9ws2VsM2vd9EiuGXbXfO1zjAfBgNVHSMEGDAWgBSiJ++9ws2VsM2v
d9EiuGXbXfO1zjAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIElh
0tX/1W3JOP8pqiVZHx5UuOQVgmgpwFbzQQxa6AkTAiEAwt/oxDJY+bajrH9AwwUs
h5XrvEG3oIFsJmKDmcH88Jg=
-----END CERTIFICATE-----";
}
