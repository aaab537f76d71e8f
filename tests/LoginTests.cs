/*
 * Checks the login view: what World.Start brings up, how a freshly made view loads saved user
 * state and prepares the SDK, the checks made on join, and Escape quitting.
 */
using System.IO;
using GME;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests
{
    [Fact]
    public void StartMakesTheGmeContextAndOpensTheLoginView()
    {
        World.Start();

        Assert.NotNull(ITMGContext.GetInstance());
        Assert.NotNull(World.Find("LoginSceneUI(Clone)"));
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
    }

    [Fact]
    public void LoginShowsTheSavedStateAndPreparesGme()
    {
        World.Start();
        UserConfig.SetUserID("10001");
        UserConfig.SetRoomType(ITMGRoomType.ITMG_ROOM_TYPE_STANDARD);
        // Destroy only takes effect at the end of a frame, so a frame runs before the prefab is
        // made again, and its start then reads the user ID and room type saved just above.
        Object.Destroy(World.Find("LoginSceneUI(Clone)"));
        EngineHost.Frame();
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/LoginSceneUI"));
        EngineHost.Frames(2);

        Assert.Equal("10001", World.Get<InputField>("userIDInputField").text);
        // The standard room type shows as dropdown index 1, and index 2 below saves high quality.
        Assert.Equal(1, World.Get<Dropdown>("RoomTypeDropdown").value);
        Assert.Equal(Application.persistentDataPath, ITMGContext.GetInstance().LogPath);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "GMEMusic.m4a")));
    }

    [Fact]
    public void JoinChecksTheUserIdThenOpensTheVoiceRoom()
    {
        World.Start();
        World.Click("joinRoomBtn");
        Assert.Equal("UserID not empty!", World.Get<Text>("warningLabel").text);
        // A non-numeric ID passes the empty check but fails SDK initialisation with an invalid
        // argument.
        World.Get<InputField>("userIDInputField").text = "abc";
        World.Click("joinRoomBtn");
        Assert.Equal($"Init Failed {QAVError.AV_ERR_INVALID_ARGUMENT}", World.Get<Text>("warningLabel").text);

        World.Get<Dropdown>("RoomTypeDropdown").value = 2;
        World.Login("10001");

        Assert.Equal("10001", UserConfig.GetUserID());
        Assert.Equal(ITMGRoomType.ITMG_ROOM_TYPE_HIGHQUALITY, UserConfig.GetRoomType());
        // The push-to-talk control gets an auth buffer built from the app ID, the user ID, a null
        // third argument and the auth key.
        Assert.Equal(UserConfig.GetAuthBuffer(UserConfig.GetAppID(), "10001", null, UserConfig.GetAuthKey()), ITMGContext.GetInstance().GetPttCtrl().AuthBuffer);
        Assert.NotNull(World.Find("HomeSceneUI(Clone)"));
        Assert.Null(World.Find("LoginSceneUI(Clone)"));
    }

    [Fact]
    public void EscapeOnTheLoginViewQuits()
    {
        World.Start();
        EngineHost.SetKeys(new KeyCode[0], KeyCode.Escape);
        EngineHost.Frame();

        Assert.Null(World.Find("LoginSceneUI(Clone)"));
        Assert.True(EngineHost.QuitRequested);
    }
}
