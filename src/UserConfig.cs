using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The user's settings, kept in memory for this run.
/// </summary>
public static class UserConfig
{
    // Placeholders: put in the GME app's own app ID and auth key (see README).
    private const string AppID = "1400000000";
    private const string AuthKey = "00000000000000000000000000000000";

    private const string RoomID = "2025";
    private const string WelcomeMessage = "你好，我是AI助手，有什么可以帮你的吗？";

    private static string sUserID = "";
    private static GME.ITMGRoomType sRoomType = GME.ITMGRoomType.ITMG_ROOM_TYPE_FLUENCY;
    private static bool sMicStatus = false;
    private static bool sSpeakerStatus = true;
    private static string sAIScene = "";

    public static string GetAppID()
    {
        return AppID;
    }

    public static string GetAuthKey()
    {
        return AuthKey;
    }

    public static string GetRoomID()
    {
        return RoomID;
    }

    public static string GetWelcomeMessage()
    {
        return WelcomeMessage;
    }

    public static string GetUserID()
    {
        return sUserID;
    }

    public static void SetUserID(string userID)
    {
        sUserID = userID;
    }

    public static GME.ITMGRoomType GetRoomType()
    {
        return sRoomType;
    }

    public static void SetRoomType(GME.ITMGRoomType roomType)
    {
        sRoomType = roomType;
    }

    public static bool GetMicStatus()
    {
        return sMicStatus;
    }

    public static void SetMicStatus(bool status)
    {
        sMicStatus = status;
    }

    public static bool GetSpeakerStatus()
    {
        return sSpeakerStatus;
    }

    public static void SetSpeakerStatus(bool status)
    {
        sSpeakerStatus = status;
    }

    public static string GetAIScene()
    {
        return sAIScene;
    }

    public static void SetAIScene(string aiScene)
    {
        sAIScene = aiScene;
    }

    /// <summary>
    /// Signs the app ID, user ID and room ID with the auth key (HMAC-SHA256, Base64). The room ID may be null
    /// or empty, as for the PTT auth buffer.
    /// </summary>
    public static string GetAuthBuffer(string appId, string userId, string roomId, string authKey)
    {
        using HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(authKey));
        byte[] signature = hmac.ComputeHash(Encoding.UTF8.GetBytes($"{appId}:{userId}:{roomId ?? ""}"));
        return Convert.ToBase64String(signature);
    }
}
