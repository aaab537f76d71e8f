// The host's part of the Unity project: the start scene and the prefabs, built in code.
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
    // The AI NPC's area, away from the spawn point at the origin.
    public static readonly Vector3 AiAreaCenter = new Vector3(20, 0, 10);
    /// <summary>
    /// AINpc's range circle and each player's GMEAiNpcController both read this and AiAreaCenter,
    /// so they always share one area.
    /// </summary>
    public const int AiAreaRadius = 5;

    // Registers the prefabs and builds the start scene.
    public static void Load()
    {
        // Only the builders are registered under these paths; no UI object is created on these
        // lines.
        EngineHost.RegisterResource("Prefabs/LoginSceneUI", BuildLoginSceneUI);
        EngineHost.RegisterResource("Prefabs/HomeSceneUI", BuildHomeSceneUI);
        EngineHost.RegisterResource("Prefabs/ToastView", BuildToastView);

        new GameObject("HomeScene").AddComponent<HomeSceneScript>();

        GameObject network = new GameObject("NetworkManager");
        // The player prefab is the template that Netcode spawns for each connected player.
        network.AddComponent<NetworkManager>().NetworkConfig.PlayerPrefab = EngineHost.Prefab(BuildPlayer);
        UnityTransport transport = network.AddComponent<UnityTransport>();
        transport.UseEncryption = true;
        network.AddComponent<UnityTransportSecure>().unityTransport = transport;

        GameObject music = new GameObject("BackGroundMusic");
        // BackGroundMusicHelper finds this AudioSource through GetComponent, so both must sit on
        // the same object.
        music.AddComponent<AudioSource>().Play();
        music.AddComponent<BackGroundMusicHelper>();

        GameObject npc = new GameObject("AINpc");
        npc.transform.position = AiAreaCenter;
        DrawRangeCircle circle = npc.AddComponent<DrawRangeCircle>();
        circle.showCircle = true;
        circle.circleRadius = AiAreaRadius;
        circle.rangeCirclePrefab = EngineHost.Prefab(() =>
        {
            GameObject go = new GameObject("RangeCircle");
            // The 10 by 10 size is twice AiAreaRadius 5. These bounds are fixed, so they do not
            // follow a change of the radius.
            go.AddComponent<Renderer>().bounds = new Bounds(Vector3.zero, new Vector3(10, 10, 0));
            return go;
        });
    }

    static GameObject BuildPlayer()
    {
        GameObject player = new GameObject("Player");
        player.AddComponent<ClientNetworkTransform>();
        player.AddComponent<ClientNetworkAnimator>();
        GMEAiNpcController npc = player.AddComponent<GMEAiNpcController>();
        npc.targetAreaCenter = AiAreaCenter;
        npc.targetAreaRadius = AiAreaRadius;
        npc.positionGain = 100;
        return player;
    }

    static GameObject BuildLoginSceneUI()
    {
        GameObject root = new GameObject("LoginSceneUI");
        root.AddComponent<LoginSceneUIController>();
        // These names are the ones the example's commands use, as in "type userIDInputField 123"
        // or "click joinRoomBtn".
        GameObject panel = Child(root, "outroomPanel");
        Child(panel, "userIDInputField").AddComponent<InputField>();
        Dropdown roomType = Child(panel, "RoomTypeDropdown").AddComponent<Dropdown>();
        // The order of the options sets their indices: "select RoomTypeDropdown 2" picks "High
        // sound quality".
        roomType.AddOptions(new System.Collections.Generic.List<Dropdown.OptionData>
        {
            new Dropdown.OptionData("Smooth sound quality"),
            new Dropdown.OptionData("Standard sound quality"),
            new Dropdown.OptionData("High sound quality")
        });
        // The null action means AddButton adds no listener to this button.
        AddButton(panel, "joinRoomBtn", null);
        Child(root, "warningLabel").AddComponent<Text>();
        return root;
    }

    static GameObject BuildHomeSceneUI()
    {
        GameObject root = new GameObject("HomeSceneUI");
        HomeSceneUIController home = root.AddComponent<HomeSceneUIController>();
        // These sprites carry only a name, so show reports the mic and speaker state as
        // "sprite=Spr_MicOpen" and so on.
        home.Spr_MicOpen = new Sprite { name = "Spr_MicOpen" };
        home.Spr_MicClose = new Sprite { name = "Spr_MicClose" };
        home.Spr_SpeakOpen = new Sprite { name = "Spr_SpeakOpen" };
        home.Spr_SpeakClose = new Sprite { name = "Spr_SpeakClose" };
        home.Spr_FullScreen = new Sprite { name = "Spr_FullScreen" };
        home.Spr_ExitFullScreen = new Sprite { name = "Spr_ExitFullScreen" };

        GameObject bar = Child(root, "TopBar");
        home.Btn_Mic = AddButton(bar, "Btn_Mic", home.OnMicButtonDown).gameObject;
        // The mic starts closed and the speaker open, the same as the defaults of sMicStatus and
        // sSpeakerStatus in UserConfig.
        home.Btn_Mic.GetComponent<Image>().sprite = home.Spr_MicClose;
        home.Btn_Speak = AddButton(bar, "Btn_Speak", home.OnSpeakButtonDown).gameObject;
        home.Btn_Speak.GetComponent<Image>().sprite = home.Spr_SpeakOpen;
        // Unlike the other top-bar buttons, this one has no Button component. Its handlers run on
        // pointer down and up through PointerRelay, with their names kept as spelled.
        home.Btn_FullScreen = Child(bar, "Btn_FullScreen");
        home.Btn_FullScreen.AddComponent<Image>().sprite = home.Spr_FullScreen;
        PointerRelay relay = home.Btn_FullScreen.AddComponent<PointerRelay>();
        relay.down = home.OnFullScreebButtonDown;
        relay.up = home.OnFullScreebButtonUp;
        AddButton(bar, "Btn_Music", home.OnPlayMusicButtonDown);
        AddButton(bar, "Btn_Help", home.OnHelpButtonDown);
        AddButton(bar, "Btn_Setting", home.OnSetButtonDown);
        AddButton(bar, "Btn_Exit", home.OnExitButtonDown);

        home.Panel_Help = Child(root, "Panel_Help");
        home.Panel_Help.AddComponent<Text>().text = "Walk to the AI NPC to talk to it.";
        home.Panel_Help_chinese = Child(home.Panel_Help, "Panel_Help_chinese");
        home.Panel_Help_chinese.AddComponent<Text>().text = "走到AI NPC身边和它对话。";
        // The panel starts inactive, so Find and show in Program do not see it or its child until
        // it is turned on.
        home.Panel_Help.SetActive(false);
        home.Panel_Setting = BuildSettingPanel(root);

        home.Content = Child(Child(root, "MemberList"), "Content");
        // Text and LanguageUIText sit on the same object because LanguageUIText.Start writes the
        // next queued notice into this object's Text.
        home.Itme_Openid = EngineHost.Prefab(() =>
        {
            GameObject item = new GameObject("Itme_Openid");
            item.AddComponent<Text>();
            item.AddComponent<LanguageUIText>();
            return item;
        });
        home.Inputs_Joysticks = Child(root, "Inputs_Joysticks");
        home.MovingGuide = Child(root, "MovingGuide");
        home.NonWeb = Child(root, "NonWeb");
        home._maskImage = Child(root, "GuideMask").AddComponent<Image>();
        // Btn_Ensure is a child of GuideMask, and clicking it calls SetGuideActive(false).
        home._btnEnsure = AddButton(home._maskImage.gameObject, "Btn_Ensure", () => home.SetGuideActive(false));

        GameObject chat = Child(Child(root, "UIViews"), "Panel_AI_Chat");
        AIChatViewController chatView = chat.AddComponent<AIChatViewController>();
        chatView.titleView = Child(chat, "AIChatTitle");
        chatView.titleView.AddComponent<Text>();
        chatView.contentView = Child(chat, "AIChatContent");
        chatView.contentView.AddComponent<Text>();
        chatView.aiMessageInput = Child(chat, "AIMessageInput").AddComponent<InputField>();
        // No listener is added here.
        chatView.sendButton = AddButton(chat, "Btn_Send", null);
        return root;
    }

    static GameObject BuildSettingPanel(GameObject root)
    {
        GameObject panel = Child(root, "Panel_Setting");
        SettingViewScript setting = panel.AddComponent<SettingViewScript>();
        // The last argument picks the toggle that starts on. For language, false turns on Chinese,
        // the same as the default in LanguageDataManager.
        AddToggles(panel, "select_language_English", "select_language_Chinese", false);
        AddToggles(panel, "btn_music_on", "btn_music_off", true);
        AddToggles(panel, "btn_Range_sound_on", "btn_Range_sound_off", true);
        AddToggles(panel, "btn_3D_sound_on", "btn_3D_sound_off", true);
        AddToggles(panel, "change_voice_on", "change_voice_off", false);
        AddToggles(panel, "btn_ai_range_on", "btn_ai_range_off", true);
        ToggleGroup scenes = Child(panel, "AIScenes").AddComponent<ToggleGroup>();
        // allowSwitchOff lets all three scene toggles be off at once. Each change is reported to
        // AIScene_ToggleOnValueChanged.
        scenes.allowSwitchOff = true;
        foreach (string name in new[] { "btn_ai_scene_libai", "btn_ai_scene_daji", "btn_ai_scene_shenqi" })
        {
            Toggle toggle = Child(scenes.gameObject, name).AddComponent<Toggle>();
            toggle.group = scenes;
            toggle.onValueChanged.AddListener(setting.AIScene_ToggleOnValueChanged);
        }
        Child(panel, "VoiceTypeDropdown").AddComponent<Dropdown>();
        // The toggles are set up first, and then the whole settings panel starts inactive.
        panel.SetActive(false);
        return panel;
    }

    // An on/off pair in one ToggleGroup.
    static void AddToggles(GameObject panel, string onName, string offName, bool on)
    {
        // The group object is named after the "on" toggle plus "_group", and both toggles become
        // its children.
        ToggleGroup group = Child(panel, onName + "_group").AddComponent<ToggleGroup>();
        foreach (string name in new[] { onName, offName })
        {
            Toggle toggle = Child(group.gameObject, name).AddComponent<Toggle>();
            toggle.group = group;
            // With on true, onName gets true==true, so it is on, and offName gets false==true, so
            // it is off. With on false, offName gets false==false and is the one that is on.
            toggle.isOn = (name == onName) == on;
        }
    }

    static GameObject BuildToastView()
    {
        GameObject root = new GameObject("ToastView");
        GameObject tip = Child(root, "TipImage");
        tip.AddComponent<Image>();
        Child(tip, "TipText").AddComponent<Text>();
        return root;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    static Button AddButton(GameObject parent, string name, UnityAction onClick)
    {
        GameObject go = Child(parent, name);
        // Every button gets an Image, so the mic and speaker buttons have a slot to set their
        // sprite in.
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }
}

// Hands pointer down and up on Btn_FullScreen to the view's handlers, as an event trigger does in the editor.
public class PointerRelay : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// down and up must be set before any pointer event, because both are called without a null
    /// check.
    /// </summary>
    public UnityAction down;
    public UnityAction up;

    public void OnPointerDown(PointerEventData eventData)
    {
        down();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        up();
    }
}
