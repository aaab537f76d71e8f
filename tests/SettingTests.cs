/*
 * Drives the toggles of the settings panel after login, and checks each one's effect on the SDK
 * context, the saved user config, the background music and the configChangedCallback events.
 * OpenSettings opens the panel, subscribes to that callback and returns the list the events land
 * in.
 */
using System.Collections.Generic;
using GME;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingTests
{
    private static ITMGContext Gme => ITMGContext.GetInstance();

    /// <summary>
    /// The handler is added only after the panel has opened and had a frame, so events raised while
    /// it opens are not recorded.
    /// </summary>
    private static List<(GMEConfigType, bool)> OpenSettings()
    {
        World.Click("Btn_Setting");
        EngineHost.Frame();
        List<(GMEConfigType, bool)> heard = new List<(GMEConfigType, bool)>();
        SettingViewScript.configChangedCallback += (type, enable) => heard.Add((type, enable));
        return heard;
    }

    [Fact]
    public void LanguageTogglesSetTheLanguageOfLaterToasts()
    {
        World.Start();
        World.Login("10001");
        LanguageDataManager.Instancce.SetCurrentLanguageValue(Language.English);
        OpenSettings();
        // Opening settings leaves the language as Chinese, even though English was set just
        // before.
        Assert.Equal(Language.Chinese, LanguageDataManager.Instancce.currentLanguage);

        World.Click("select_language_English");
        World.Click("Btn_Mic");
        // After the English toggle, a later toast appears in English.
        Assert.Equal("Mic on", World.Get<Text>("TipText").text);
        World.Click("select_language_Chinese");
        Assert.Equal(Language.Chinese, LanguageDataManager.Instancce.currentLanguage);
    }

    [Fact]
    public void MusicTogglesPauseAndResumeTheBackgroundMusic()
    {
        World.Start();
        World.Login("10001");
        OpenSettings();
        AudioSource music = World.Get<AudioSource>("BackGroundMusic");

        World.Click("btn_music_off");
        Assert.False(music.isPlaying);
        World.Click("btn_music_on");
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void RangeTogglesWidenAndNarrowTheReceiveRange()
    {
        World.Start();
        World.Login("10001");
        List<(GMEConfigType, bool)> heard = OpenSettings();

        // Selecting range on while it is already on, either by click or by invoking the event with
        // true, records no event.
        World.Click("btn_Range_sound_on");
        World.Get<Toggle>("btn_Range_sound_on").onValueChanged.Invoke(true);
        Assert.Empty(heard);
        World.Click("btn_Range_sound_off");
        // Turning range off widens the plain receive range from 500 to 500000 and sets the
        // spatializer receive range to 500.
        Assert.Equal(500000, Gme.GetRoom().AudioRecvRange);
        Assert.Equal(500, Gme.GetRoom().SpatializerRecvRange);
        World.Click("btn_Range_sound_on");
        Assert.Equal(500, Gme.GetRoom().AudioRecvRange);
        Assert.Equal(new[] { (GMEConfigType.RangeAudio, false), (GMEConfigType.RangeAudio, true) }, heard);
    }

    [Fact]
    public void ThreeDTogglesFollowGmeAndReachTheAiRoom()
    {
        World.Start();
        World.Login("10001");
        EngineHost.Frame();
        // 3D voice is turned off on the SDK directly before settings open, so the off toggle being
        // on shows that the panel reads the SDK state.
        Gme.GetAudioCtrl().EnableSpatializer(false);
        List<(GMEConfigType, bool)> heard = OpenSettings();
        Assert.True(World.Get<Toggle>("btn_3D_sound_off").isOn);

        World.Click("btn_3D_sound_on");
        Assert.True(Gme.GetAudioCtrl().IsEnableSpatializer());
        // The first sub-instance of the context gets the same setting.
        Assert.True(ITMGContext.SubInstances[0].GetAudioCtrl().IsEnableSpatializer());
        World.Click("btn_3D_sound_off");
        Assert.False(Gme.GetAudioCtrl().IsEnableSpatializer());
        Assert.Equal(new[] { (GMEConfigType.SpatializerAudio, true), (GMEConfigType.SpatializerAudio, false) }, heard);
    }

    [Fact]
    public void VoiceChangerUnlocksTheDropdownAndRestoresTheOriginalVoice()
    {
        World.Start();
        World.Login("10001");
        OpenSettings();
        Dropdown voices = World.Get<Dropdown>("VoiceTypeDropdown");
        // The dropdown lists 12 voices and stays locked until the changer is switched on.
        Assert.Equal(12, voices.options.Count);
        Assert.False(voices.interactable);

        World.Click("change_voice_on");
        Assert.True(voices.interactable);
        // Index 2 maps to the LOLITA voice type.
        voices.value = 2;
        Assert.Equal(ITMG_VOICE_TYPE.ITMG_VOICE_TYPE_LOLITA, Gme.GetAudioEffectCtrl().VoiceType);
        World.Click("change_voice_off");
        Assert.False(voices.interactable);
        // Switching off resets the dropdown to index 0 and the SDK to the original voice.
        Assert.Equal(0, voices.value);
        Assert.Equal(ITMG_VOICE_TYPE.ITMG_VOICE_TYPE_ORIGINAL_SOUND, Gme.GetAudioEffectCtrl().VoiceType);
    }

    [Fact]
    public void AiSceneTogglesSaveTheSceneAndShowTheSavedOne()
    {
        World.Start();
        World.Login("10001");
        UserConfig.SetAIScene("ai_scene_shenqi");
        OpenSettings();
        // The saved scene is shown as the selected toggle when the panel opens.
        Assert.True(World.Get<Toggle>("btn_ai_scene_shenqi").isOn);

        World.Click("btn_ai_scene_daji");
        Assert.Equal("ai_scene_daji", UserConfig.GetAIScene());
        // Picking another scene saves it and unselects the previous toggle.
        Assert.False(World.Get<Toggle>("btn_ai_scene_shenqi").isOn);
        World.Click("btn_ai_scene_libai");
        Assert.Equal("ai_scene_libai", UserConfig.GetAIScene());
    }
}
