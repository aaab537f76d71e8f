/*
 * Sets up the settings panel at startup. It finds on/off toggle pairs by scene object name, tints
 * the side that is on, and wires each pair to a handler that drives the voice SDK through
 * ITMGContext, the background music, or the language manager. Other components hear about changes
 * through one static ConfigChangedDelegate, so whichever code registers last receives the
 * microphone, speaker, 3D, range and AI-range events. The static fields sVoiceList and
 * EnterRoom_audio are shared across instances and filled in Start, so the handlers that use them
 * expect Start to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using GME;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using StarterAssets;

/// <summary>
/// Signature for the single settings listener: which setting changed and its new on/off state.
/// </summary>
public delegate void ConfigChangedDelegate(GMEConfigType configType, bool bEnable);
/// <summary>
/// The constructor gives defaults that callers can read before any data arrives: result is -1,
/// voice_list is an empty array rather than null, and bAdd is false.
/// </summary>
public class VoiceList
{
    public int result;
    public string[] voice_list;
	public bool bAdd;
    public VoiceList()
    {
		bAdd = false;
        result = -1;
        voice_list = new string[0];
    }
}
public class SettingViewScript : MonoBehaviour
{
    /// <summary>
    /// Each array holds an on/off pair found by name in Start. Index 0 is the "on" toggle and is
    /// the only one given a listener.
    /// </summary>
    private Toggle[] sel_Language;
    private Toggle[] threeD_voice;
    private Toggle[] change_voice;
    private Toggle[] range_voice;
    private Toggle[] backGroundMusic;
    private Toggle[] ai_range;
    /// <summary>
    /// Tracks the range-voice state last applied without error. It starts true, so switching to
    /// "on" before any "off" makes no SDK call.
    /// </summary>
    private bool bEnableRange = true;
    /// <summary>
    /// Holds only one listener, because SetConfigChangedDelegate replaces rather than adds. Every
    /// raise checks for null, so nothing is sent until a listener is set.
    /// </summary>
    public static ConfigChangedDelegate configChangedCallback;
    /// <summary>
    /// Used as both the normal and selected tint of a toggle that is on; toggles that are off get
    /// white.
    /// </summary>
    private Color selectedColor = new Color(0.07058824f, 0.6862745f, 0.84313726f, 1);

    /// <summary>
    /// Static, so the list outlives any one panel instance; SetVoiceList swaps in the caller's
    /// object.
    /// </summary>
    public static VoiceList sVoiceList;
    /// <summary>
    /// Taken from BackGroundMusicHelper in Start and driven by the music toggle pair.
    /// </summary>
    public static AudioSource EnterRoom_audio;

    public static void SetConfigChangedDelegate(ConfigChangedDelegate callback)
    {
        configChangedCallback = callback;
    }
    /// <summary>
    /// Forwards to the registered listener; with no listener registered the call does nothing.
    /// </summary>
    public static void EnableMicrophone(bool enable)
    {
        if (configChangedCallback != null)
        {
            configChangedCallback(GMEConfigType.Microphone, enable);
        }
    }

    /// <summary>
    /// Same forwarding as EnableMicrophone, tagged as Speaker.
    /// </summary>
    public static void EnableSpeaker(bool enable)
    {
        if (configChangedCallback != null)
        {
            configChangedCallback(GMEConfigType.Speaker, enable);
        }
    }

    /// <summary>
    /// Each pair's state is read or set and its colors refreshed before its listener is attached,
    /// so the initial values do not trigger any handler.
    /// </summary>
    void Start()
    {
        if (sVoiceList == null)
        {
            sVoiceList = new VoiceList();
        }

        EnterRoom_audio = BackGroundMusicHelper.getInstanceGroundMusicHelper().getAudioSoucre();
        //语言设置开关
        sel_Language = new Toggle[2];
        sel_Language[0] = GameObject.Find("select_language_English").GetComponent<Toggle>();
        sel_Language[1] = GameObject.Find("select_language_Chinese").GetComponent<Toggle>();
        refreshToggleColor(sel_Language[0]);
        refreshToggleColor(sel_Language[1]);
        //注册监听方法
        Lan_ToggleOnValueChanged(sel_Language[0].isOn ? "en" : "cn");
        // Only toggle 0 is listened to: isOn true means English and false means Chinese. Picking
        // the other toggle counts only if it turns toggle 0 off, and the music, range, 3D,
        // voice-change and AI-range pairs follow the same pattern.
        sel_Language[0].onValueChanged.AddListener(isOn =>
        {
            refreshToggleColor(sel_Language[0]);
            refreshToggleColor(sel_Language[1]);
            Lan_ToggleOnValueChanged(isOn ? "en" : "cn");
        });

        backGroundMusic = new Toggle[2];
        backGroundMusic[0] = GameObject.Find("btn_music_on").GetComponent<Toggle>();
        backGroundMusic[1] = GameObject.Find("btn_music_off").GetComponent<Toggle>();
        refreshToggleColor(backGroundMusic[0]);
        refreshToggleColor(backGroundMusic[1]);
        backGroundMusic[0].onValueChanged.AddListener(isOn =>
        {
            refreshToggleColor(backGroundMusic[0]);
            refreshToggleColor(backGroundMusic[1]);
            BackGroundMusic_ToggleOnValueChanged(isOn);
        });
        //语音设置开关
        range_voice = new Toggle[2];
        range_voice[0] = GameObject.Find("btn_Range_sound_on").GetComponent<Toggle>();
        range_voice[1] = GameObject.Find("btn_Range_sound_off").GetComponent<Toggle>();
        refreshToggleColor(range_voice[0]);
        refreshToggleColor(range_voice[1]);
        range_voice[0].onValueChanged.AddListener(isOn =>
        {
            refreshToggleColor(range_voice[0]);
            refreshToggleColor(range_voice[1]);
            RangeVoice_ToggleOnValueChanged(isOn);
        });

        threeD_voice = new Toggle[2];
        threeD_voice[0] = GameObject.Find("btn_3D_sound_on").GetComponent<Toggle>();
        threeD_voice[1] = GameObject.Find("btn_3D_sound_off").GetComponent<Toggle>();

        // The 3D pair is set from the SDK's current spatializer state rather than the scene's
        // defaults. Both sides are written so they stay opposite.
        bool enable3d = ITMGContext.GetInstance().GetAudioCtrl().IsEnableSpatializer();
        Debug.Log("enable3d: " + enable3d);
        threeD_voice[0].isOn = enable3d;
        threeD_voice[1].isOn = !enable3d;

        refreshToggleColor(threeD_voice[0]);
        refreshToggleColor(threeD_voice[1]);
        threeD_voice[0].onValueChanged.AddListener(isOn =>
        {
            refreshToggleColor(threeD_voice[0]);
            refreshToggleColor(threeD_voice[1]);
            threeD_ToggleOnValueChanged(isOn);
        });
        
        // Restores the saved AI scene by turning its toggle on. An unrecognized or empty value
        // leaves every scene toggle as the scene set it.
        var currentScene = UserConfig.GetAIScene();
        if (currentScene == "ai_scene_libai")
        {
            GameObject.Find("btn_ai_scene_libai").GetComponent<Toggle>().isOn = true;
        }
        else if (currentScene == "ai_scene_daji")
        {
            GameObject.Find("btn_ai_scene_daji").GetComponent<Toggle>().isOn = true;
        }
        else if (currentScene == "ai_scene_shenqi")
        {
            GameObject.Find("btn_ai_scene_shenqi").GetComponent<Toggle>().isOn = true;
        }

        // Locks the voice type dropdown and puts it back at index 0 until voice change is switched
        // on.
        switch_VT_state(false);
        change_voice = new Toggle[2];
        change_voice[0] = GameObject.Find("change_voice_on").GetComponent<Toggle>();
        change_voice[1] = GameObject.Find("change_voice_off").GetComponent<Toggle>();
        refreshToggleColor(change_voice[0]);
        refreshToggleColor(change_voice[1]);
        change_voice[0].onValueChanged.AddListener(isOn =>
        {
            refreshToggleColor(change_voice[0]);
            refreshToggleColor(change_voice[1]);
            changeVoice_ToggleOnValueChanged(isOn);
        });
        // AI range circle on/off
        ai_range = new Toggle[2];
        ai_range[0] = GameObject.Find("btn_ai_range_on").GetComponent<Toggle>();
        ai_range[1] = GameObject.Find("btn_ai_range_off").GetComponent<Toggle>();
        refreshToggleColor(ai_range[0]);
        refreshToggleColor(ai_range[1]);
        ai_range[0].onValueChanged.AddListener(isOn =>
        {
            refreshToggleColor(ai_range[0]);
            refreshToggleColor(ai_range[1]);
            // This pair only notifies the listener; it makes no SDK call.
            if (configChangedCallback != null)
            {
                configChangedCallback(GMEConfigType.ShowAiRage, isOn);
            }
        });
        //体验人员设置
        if (ThirdPersonController.IsGmePersonUin(UserConfig.GetUserID()))
        {
            threeD_voice[0].interactable = false;
            threeD_voice[1].interactable = false;
            range_voice[0].interactable = false;
            range_voice[1].interactable = false;
        }

        // The handler casts the selected index straight to ITMG_VOICE_TYPE, so option 3 requests
        // the enum value 3. Reordering or inserting entries changes which effect each label
        // selects.
        Dropdown changevoice_te = GameObject.Find("VoiceTypeDropdown").GetComponent<Dropdown>();
        if (changevoice_te != null)
        {
            //添加数据
            List<Dropdown.OptionData> datas = new List<Dropdown.OptionData>();
            datas.Add(new Dropdown.OptionData("原声"));
            datas.Add(new Dropdown.OptionData("幼稚园"));
            datas.Add(new Dropdown.OptionData("萝莉"));
            datas.Add(new Dropdown.OptionData("大叔"));
            datas.Add(new Dropdown.OptionData("重金属"));
            datas.Add(new Dropdown.OptionData("感冒"));
            datas.Add(new Dropdown.OptionData("歪果仁"));
            datas.Add(new Dropdown.OptionData("困兽"));
            datas.Add(new Dropdown.OptionData("死肥宅"));
            datas.Add(new Dropdown.OptionData("强电流"));
            datas.Add(new Dropdown.OptionData("重机器"));
            datas.Add(new Dropdown.OptionData("空灵"));

            //触发1  清空数据
            changevoice_te.ClearOptions();
            //触发2  添加数据
            changevoice_te.AddOptions(datas);
            //设置默认值
            changevoice_te.value = 0;
            GameObject.Find("VoiceTypeDropdown").GetComponent<Dropdown>().onValueChanged.AddListener(delegate (int value) {
                // The SDK result is only printed; a failing code still leaves the dropdown showing
                // the chosen index.
                int ret = ITMGContext.GetInstance().GetAudioEffectCtrl().SetVoiceType((ITMG_VOICE_TYPE)value);
                print("voice type: " + value + " ret: " + ret);
            });
        }
    }

    void refreshToggleColor(Toggle toggle)
    {
        // ColorBlock is a struct, so this copy is edited and then assigned back. Without the final
        // assignment the tint would not change.
        var colors = toggle.colors;
        if (toggle.isOn)
        {
            colors.normalColor = selectedColor;
            colors.selectedColor = selectedColor;
        }
        else
        {
            colors.normalColor = Color.white;
            colors.selectedColor = Color.white;
        }

        toggle.colors = colors;
    }

    void Update()
    {

    }

    public static void SetVoiceList(VoiceList voiceList)
    {
        if (sVoiceList == null)
        {
            sVoiceList = new VoiceList();
        }
        // Stores the caller's object itself, so later changes made through that reference show up
        // in sVoiceList.
        sVoiceList = voiceList;
    }

    // 语言切换
    void Lan_ToggleOnValueChanged(string language)
    {
        print("language: " + language);
        // Only "en" and "cn" switch the language; any other code is printed and ignored.
        if (language == "en")
            SetLanguage(Language.English);
        else if (language == "cn")
            SetLanguage(Language.Chinese);
    }

    void BackGroundMusic_ToggleOnValueChanged(bool enable)
    {
        // Acts only when the shared audio source exists. "On" starts playback only if it is not
        // already playing, "off" pauses rather than stops, and a repeated call in the same state
        // does nothing.
        if (EnterRoom_audio)
        {
            if (enable)
            {
                if (!EnterRoom_audio.isPlaying)
                {
                    EnterRoom_audio.Play();
                }
            }
            else
            {
                if (EnterRoom_audio.isPlaying)
                {
                    EnterRoom_audio.Pause();
                }
            }
        }
    }

    void threeD_ToggleOnValueChanged(bool enable)
    {
        Debug.Log("threeD_ToggleOnValueChanged enable: " + enable);
        // Returns early when the SDK already matches the request, which avoids a redundant
        // EnableSpatializer call and a duplicate notification.
        if (ITMGContext.GetInstance().GetAudioCtrl().IsEnableSpatializer() == enable)
        {
            return;
        }
        // Both branches make the same call and differ only in their log text. A failure is logged,
        // but the listener below is still told the requested state.
        if (enable)
        {
            int error = ITMGContext.GetInstance().GetAudioCtrl().EnableSpatializer(enable);
            if (error != QAVError.OK)
            {
                Debug.Log("Open Spatializer fail ret: " + error);
            }
        }
        else
        {
            int error = ITMGContext.GetInstance().GetAudioCtrl().EnableSpatializer(enable);
            if (error != QAVError.OK)
            {
                Debug.Log("Close Spatializer fail ret: " + error);
            }
        }

        if (configChangedCallback != null)
        {
            configChangedCallback(GMEConfigType.SpatializerAudio, enable);
        }
    }

    // 范围语音开关
    void RangeVoice_ToggleOnValueChanged(bool enable)
    {
        Debug.Log("RangeVoice_ToggleOnValueChanged enable: " + enable);

        if (enable)
        {
            // "On" does nothing when range voice is already active; otherwise it narrows the
            // receive range to 500 and records the new state only if the call succeeds.
            if (bEnableRange == true)
            {
                return;
            }
            int error = ITMGContext.GetInstance().GetRoom().UpdateAudioRecvRange(500);
            if (error != QAVError.OK)
            {
                Debug.Log("SetRangeAudioMode to ITMG_RANGE_AUDIO_MODE_SND_PROX_REC_PROX  error: " + error);
                return;
            }
            else
            {
                bEnableRange = true;
            }
        }
        else
        {
            // Off means a very large receive range, with 3D audio still limited to 500. Both calls
            // are made, and the first failure decides.
            int error = ITMGContext.GetInstance().GetRoom().UpdateAudioRecvRange(500000);
            int spatializerError = ITMGContext.GetInstance().GetRoom().UpdateSpatializerRecvRange(500);
            if (error == QAVError.OK)
            {
                error = spatializerError;
            }

            if (error != QAVError.OK)
            {
                Debug.Log("SetRangeAudioMode to ITMG_RANGE_AUDIO_MODE_SND_ALL_REC_ALL error: " + error);
                return;
            }
            else
            {
                bEnableRange = false;
            }
        }

        // Reached only after a change is applied without error. It reports bEnableRange rather
        // than the toggle value, so the listener hears the state actually in effect.
        if (configChangedCallback != null)
        {
            configChangedCallback(GMEConfigType.RangeAudio, bEnableRange);
        }
    }

    // 变声开关
    void changeVoice_ToggleOnValueChanged(bool enable)
    {
        print("changeVoice_ToggleOnValueChanged " + enable);
        // "Off" resets and locks the dropdown, clears sVoiceList.bAdd and asks the SDK for the
        // original voice. That explicit request still applies when the dropdown was already at
        // index 0 and resetting it raised no change event. "On" resets the dropdown to index 0 and
        // unlocks it, so a new option must be picked.
        if (!enable)
        {
            print(" voice change false");
            switch_VT_state(false);
			sVoiceList.bAdd = false;
            int ret = ITMGContext.GetInstance().GetAudioEffectCtrl().SetVoiceType(ITMG_VOICE_TYPE.ITMG_VOICE_TYPE_ORIGINAL_SOUND);
            print("changeVoice_ToggleOnValueChanged ret: " + ret);
        }
        else
        {
            switch_VT_state(true);
        }
    }

    void switch_VT_state(bool swittch)
    {
        // Every call resets the dropdown to index 0 and then sets whether it can be used. If the
        // object or its Dropdown is missing, the call does nothing.
        GameObject voiceTypeModle = GameObject.Find("VoiceTypeDropdown");
        if (voiceTypeModle == null)
        {
            return;
        }
        Dropdown VT_dropdown = voiceTypeModle.GetComponent<Dropdown>();
        if (VT_dropdown == null)
            return;
        VT_dropdown.value = 0;
        if (VT_dropdown)
            VT_dropdown.interactable = swittch;
    }

    void SetLanguage(Language language)
    {
        // Without a LanguageDataManager instance, the request is dropped silently.
        if (LanguageDataManager.Instancce == null)
        {
            return;
        }

        Debug.Log("SetLanguage :" + language);
        LanguageDataManager.Instancce.SetCurrentLanguageValue(language);
    }

    // AIScene onValueChanged事件处理方法
    public void AIScene_ToggleOnValueChanged(bool isOn)
    {
        // 获取current Toggle
        Toggle currentToggle = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.GetComponent<Toggle>();
        // The scene is worked out from the event system's currently selected object, not from an
        // argument, and only a toggle turning on is acted upon. The off event from the previously
        // chosen toggle is ignored, and an unknown toggle name leaves the stored scene unchanged.
        if (currentToggle != null && isOn)
        {
            Debug.Log($"Toggle[{currentToggle.name}]状态变为: {isOn}");
            if (currentToggle.name == "btn_ai_scene_libai")
            {
                UserConfig.SetAIScene("ai_scene_libai");
            }
            else if (currentToggle.name == "btn_ai_scene_daji")
            {
                UserConfig.SetAIScene("ai_scene_daji");
            }
            else if (currentToggle.name == "btn_ai_scene_shenqi")
            {
                UserConfig.SetAIScene("ai_scene_shenqi");
            }
            Debug.Log("当前 AI Scene is " + UserConfig.GetAIScene());
        }
    }
}
