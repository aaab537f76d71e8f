/*
 * Drives the voice room view after logging in through World, and checks its effects on the GME SDK
 * context, the saved user config and the objects on screen. Each test starts from World.Start's
 * reset state and logs in as 10001. Several checks step EngineHost frames between actions before
 * asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GME;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HomeTests
{
    /// <summary>
    /// Looked up on every access instead of cached, so each test reads the context as World.Start
    /// left it.
    /// </summary>
    private static ITMGContext Gme => ITMGContext.GetInstance();

    /// <summary>
    /// Found by the name the engine gives the instantiated home prefab, so it only resolves after
    /// login has opened the voice room view.
    /// </summary>
    private static HomeSceneUIController Home => World.Get<HomeSceneUIController>("HomeSceneUI(Clone)");

    /// <summary>
    /// Returns the text of each active object parented directly to Content, in the order
    /// EngineHost.ActiveObjects yields them; every such child must carry a Text component.
    /// </summary>
    private static string[] Members()
    {
        Transform content = World.Find("Content").transform;
        return EngineHost.ActiveObjects().Where(go => go.transform.parent == content).Select(go => go.GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void RoomEntryAppliesTheSavedStateTo3DVoice()
    {
        World.Start();
        World.Login("10001");

        Assert.Equal(UserConfig.GetRoomID(), Gme.RoomId);
        Assert.NotEqual(0, Gme.TeamId);
        Assert.Equal(ITMG_RANGE_AUDIO_MODE.ITMG_RANGE_AUDIO_MODE_SND_PROX_REC_PROX, Gme.RangeMode);
        Assert.Equal("1", Gme.AdvanceParams["HowlingFlag"]);
        Assert.True(Gme.GetAudioCtrl().IsEnableSpatializer());
        Assert.False(Gme.GetAudioCtrl().IsMicEnabled);
        Assert.True(Gme.GetAudioCtrl().IsSpeakerEnabled);
        Assert.Equal("Spr_MicClose", World.Get<Image>("Btn_Mic").sprite.name);
        Assert.Equal(500, Gme.GetRoom().AudioRecvRange);
        Assert.Empty(Gme.GetAudioEffectCtrl().PlayingMusic);
    }

    [Fact]
    public void RefusedEntryReturnsToLoginWithTheCode()
    {
        World.Start();
        // Set before login so that room entry is refused with this code, which the login view then
        // shows in its warning label.
        ITMGContext.RefuseEnterRoomCode = 7015;
        World.Login("10001");

        Assert.Null(World.Find("HomeSceneUI(Clone)"));
        Assert.Equal("Enter room error,code: 7015", World.Get<Text>("warningLabel").text);
    }

    [Fact]
    public void MicAndSpeakerButtonsFlipTheSavedStateWithAToast()
    {
        World.Start();
        World.Login("10001");
        List<(GMEConfigType, bool)> heard = new List<(GMEConfigType, bool)>();
        // World.Start cleared this callback, so the list records only this test's events, in the
        // order they are raised.
        SettingViewScript.configChangedCallback += (type, enable) => heard.Add((type, enable));

        World.Click("Btn_Mic");
        Assert.True(UserConfig.GetMicStatus());
        Assert.True(Gme.GetAudioCtrl().IsMicEnabled);
        Assert.Equal("Spr_MicOpen", World.Get<Image>("Btn_Mic").sprite.name);
        Assert.Equal("麦克风已开启", World.Get<Text>("TipText").text);

        World.Click("Btn_Speak");
        EngineHost.Frame();
        Assert.False(UserConfig.GetSpeakerStatus());
        Assert.False(Gme.GetAudioCtrl().IsSpeakerEnabled);
        Assert.Equal("Spr_SpeakClose", World.Get<Image>("Btn_Speak").sprite.name);
        Assert.Equal("扬声器已关闭", World.Get<Text>("TipText").text);
        Assert.Equal(new[] { (GMEConfigType.Microphone, true), (GMEConfigType.Speaker, false) }, heard);

        // The speaker toast is still shown 81 frames after its click and is gone 12 frames later.
        EngineHost.Frames(80);
        Assert.NotNull(World.Find("ToastView(Clone)"));
        EngineHost.Frames(12);
        Assert.Null(World.Find("ToastView(Clone)"));
    }

    [Fact]
    public void FullScreenPressEntersAndReleaseLeavesOnlyFromFullScreen()
    {
        World.Start();
        World.Login("10001");

        // One press and release from windowed ends in full screen; a second pair, started from
        // full screen, ends windowed.
        EngineHost.Press(World.Find("Btn_FullScreen"));
        EngineHost.Release(World.Find("Btn_FullScreen"));
        Assert.True(Screen.fullScreen);
        EngineHost.Press(World.Find("Btn_FullScreen"));
        EngineHost.Release(World.Find("Btn_FullScreen"));
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void ExitLeavesTheRoomAndReturnsToLogin()
    {
        World.Start();
        World.Login("10001");
        // Settings are opened and given a frame before Btn_Exit is clicked, since World.Click
        // finds it with GameObject.Find, which only returns active objects.
        World.Click("Btn_Setting");
        EngineHost.Frame();

        World.Click("Btn_Exit");
        // The room is left at once, while the team reset and the return to login are checked only
        // after two more frames.
        Assert.Null(Gme.RoomId);
        Assert.False(World.Get<AudioSource>("BackGroundMusic").isPlaying);
        EngineHost.Frames(2);

        Assert.Equal(0, Gme.TeamId);
        Assert.Null(World.Find("HomeSceneUI(Clone)"));
        Assert.False(Unity.Netcode.NetworkManager.Singleton.IsClient);
        Assert.Equal("", World.Get<Text>("warningLabel").text);
    }

    [Fact]
    public void HelpAndSettingsPanelsCloseEachOther()
    {
        World.Start();
        World.Login("10001");
        // The controller is kept so the panels can be read through its fields even while they are
        // inactive, when GameObject.Find could not return them.
        HomeSceneUIController home = Home;

        World.Click("Btn_Help");
        Assert.True(home.Panel_Help.activeSelf);
        World.Click("Btn_Setting");
        Assert.False(home.Panel_Help.activeSelf);
        Assert.True(home.Panel_Setting.activeSelf);
        World.Click("Btn_Help");
        Assert.False(home.Panel_Setting.activeSelf);
        Assert.True(home.Panel_Help.activeSelf);
    }

    [Fact]
    public void MusicShortcutAndButtonStartAndStopTheTrack()
    {
        World.Start();
        World.Login("10001");
        string music = Path.Combine(Application.persistentDataPath, "GMEMusic.m4a");

        // Passing B and M as the key state for one frame starts the track, which is then listed
        // under entry 1.
        EngineHost.SetKeys(new[] { KeyCode.B }, KeyCode.M);
        EngineHost.Frame();
        Assert.Equal(music, Gme.GetAudioEffectCtrl().PlayingMusic[1]);
        World.Click("Btn_Music");
        Assert.Empty(Gme.GetAudioEffectCtrl().PlayingMusic);

        // With the track file deleted, starting it again fails, and the return code is only
        // written to Console, so output is captured around the click and restored before
        // asserting.
        File.Delete(music);
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(log);
        World.Click("Btn_Music");
        Console.SetOut(stdout);
        Assert.Contains($"acc  ret:{QAVError.AV_ERR_FILE_NOT_FOUND}", log.ToString());
    }

    [Fact]
    public void MembersEnteringAndLeavingAreListedInTheCurrentLanguage()
    {
        World.Start();
        World.Login("10001");

        GMEPeer.Get("20002").EnterRoom(UserConfig.GetRoomID());
        EngineHost.Frames(2);
        // The entry line was added while the language was still Chinese, so it stays Chinese after
        // the switch, and only the exit line comes out in English.
        LanguageDataManager.Instancce.SetCurrentLanguageValue(Language.English);
        GMEPeer.Get("20002").ExitRoom();
        EngineHost.Frames(2);

        Assert.Equal(new[] { "UserID: 20002 进入了房间", "UserID: 20002 have exited" }, Members());
    }

    [Fact]
    public void GuideMaskFollowsSetGuideActive()
    {
        World.Start();
        World.Login("10001");

        // GameObject.Find returns null for inactive objects too, so this checks that the mask is
        // hidden, not that it is destroyed.
        Home.SetGuideActive(false);
        Assert.Null(World.Find("GuideMask"));
        Home.SetGuideActive(true);
        Assert.NotNull(World.Find("GuideMask"));
    }

    [Fact]
    public void FocusPausesAndResumesGme()
    {
        World.Start();
        World.Login("10001");

        EngineHost.Focus(false);
        Assert.True(Gme.IsPaused);
        EngineHost.Focus(true);
        Assert.False(Gme.IsPaused);
    }

    [Fact]
    public void GmePersonGetsMusicOnEntryNoPauseAndLockedVoiceSettings()
    {
        // The GME person list includes 10001, the user about to log in, which brings music on
        // entry, no pause on focus loss and the locked 3D and range toggles checked below.
        World.Start("30003,10001");
        World.Login("10001");
        Assert.NotEmpty(Gme.GetAudioEffectCtrl().PlayingMusic);

        EngineHost.Focus(false);
        Assert.False(Gme.IsPaused);

        World.Click("Btn_Setting");
        EngineHost.Frame();
        Assert.False(World.Get<Toggle>("btn_3D_sound_on").interactable);
        Assert.False(World.Get<Toggle>("btn_Range_sound_off").interactable);
    }
}
