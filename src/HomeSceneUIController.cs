/*
 * Runs the in-room screen. Start reads the app, user and room settings from UserConfig, sets the
 * range-audio team and audio options, enters the GME voice room, and starts the network client
 * through a PlayerNetworkManager it adds at runtime. Update has to keep calling Poll, because that
 * is how the GME room events reach OnEnterRoomComplete, OnExitRoomComplete and
 * OnEndpointsUpdateInfo. The mic and speaker buttons flip flags stored in UserConfig;
 * UpdateMicStatus and UdatedateSpeakerStatue then push those flags to GME, swap the button sprites
 * and show a toast. A failed entry or a finished exit rebuilds the login UI from a prefab and
 * destroys this object, and the entry code is left in sCode for the login screen.
 */
using StarterAssets;
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class HomeSceneUIController : MonoBehaviour
{
    public GameObject Btn_Mic;
    public GameObject Btn_Speak;
    public GameObject Btn_FullScreen;
    public Sprite Spr_MicClose;
    public Sprite Spr_MicOpen;
    public GameObject Panel_Help;
    public GameObject Panel_Setting;
    /// <summary>
    /// Prefab cloned under Content for every join or leave line, so it must carry a Text component
    /// on its root.
    /// </summary>
    public GameObject Itme_Openid;
    public GameObject Content;

    public GameObject Panel_Help_chinese;

    public GameObject Inputs_Joysticks;

    public GameObject MovingGuide;

    public GameObject NonWeb;

    /// <summary>
    /// The one toast on screen at a time. ShowToastUI destroys it before creating the next, so
    /// toasts replace each other instead of stacking.
    /// </summary>
    private GameObject mToastObject;
    /// <summary>
    /// Tracks whether background track 1 was started, so OnPlayMusicButtonDown alternates between
    /// starting and stopping it.
    /// </summary>
    private bool isPlayMusic = false;


    public Sprite Spr_SpeakOpen;
    public Sprite Spr_SpeakClose;
    public Sprite Spr_FullScreen;
    public Sprite Spr_ExitFullScreen;

    public Button _btnEnsure; //确认按钮
    public Image _maskImage;
    /// <summary>
    /// Static so the value outlives this object. After a failed entry destroys the screen,
    /// LoginSceneUIController reads it through GetErrcode.
    /// </summary>
    private static int sCode = 0;

    void Awake()
    {
        if (Inputs_Joysticks != null)
        {
            // The joysticks start hidden, and nothing in this class turns them on again.
            Inputs_Joysticks.SetActive(false);
        }
    }

    /// <summary>
    /// Receive range handed to UpdateAudioRecvRange once room entry succeeds.
    /// </summary>
    int fDistance = 500; // 距离

    /// <summary>
    /// Snapshot of Screen.fullScreen taken on button press and read on release.
    /// </summary>
    bool isFullScreen;

    PlayerNetworkManager playerNetworkManager;

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("HomeSceneUIController Start");
        // Cleared so that the login screen sees no stale code until the entry callback sets a new
        // one.
        sCode = 0;

        string appId = UserConfig.GetAppID();
        string userId = UserConfig.GetUserID();
        string roomId = UserConfig.GetRoomID();
        // The auth buffer is bound to app, user, room and key, so it must be built from the same
        // values EnterRoom receives below.
        string authBuffer = UserConfig.GetAuthBuffer(appId, userId, roomId, UserConfig.GetAuthKey());
        GME.ITMGRoomType roomType = UserConfig.GetRoomType(); // 房间类型

        // The team ID and range mode are set before EnterRoom, like the advance parameters that
        // follow.
        EnableRangeAudio();

        GME.ITMGContext.GetInstance().SetAdvanceParams("AudienceAudioCategory", "1"); // -- 模式（AudienceAudioCategory）-- 需在进房前设置。曲线降噪功能：1 回声消除、2 降噪 3 回声消除+降噪
        GME.ITMGContext.GetInstance().SetAdvanceParams("HowlingFlag", "1"); // -- 啸叫检测（HowlingFlag）-- 需在进房前设置。啸叫检测开关：0 关闭啸叫检测、1 开启啸叫检测
        GME.ITMGContext.GetInstance().SetAdvanceParams("setPrivateConfig", "{\"configs\":[{\"key\":\"Liteav.Audio.common.force.system.volume.type\",\"value\":\"2\",\"default\":\"0\"}]}"); // -- 音量调节方式（setPrivateConfig）-- 需在进房前设置。系统音量调节方式，0：输出和打断均使用媒体音量 1：输出和打断均使用通话音量 2：输出使用通话音量，打断使用媒体音量

        // A second setPrivateConfig call with further keys, also made before entering the room.
        GME.ITMGContext.GetInstance().SetAdvanceParams("setPrivateConfig", "{\"configs\":[{\"default\":\"0\",\"key\":\"Liteav.Audio.common.dsp.version\",\"value\":\"2\"},{\"default\":\"0\",\"key\":\"Liteav.Audio.common.smart.3a.strategy.flag\",\"value\":\"16\"}]}");

        Debug.Log($"EnterRoom appID:{appId} userID:{userId} roomID:{roomId} roomType:{roomType}");
        GME.ITMGContext.GetInstance().EnterRoom(roomId, roomType, authBuffer);

        // Subscribing after EnterRoom still catches its result, because GME delivers callbacks
        // only inside Poll, which Update first runs on a later frame.
        GME.ITMGContext.GetInstance().OnEnterRoomCompleteEvent += new GME.QAVEnterRoomComplete(OnEnterRoomComplete); // 进入房间回调
        GME.ITMGContext.GetInstance().OnExitRoomCompleteEvent += new GME.QAVExitRoomComplete(OnExitRoomComplete); // 退出房间回调
        GME.ITMGContext.GetInstance().OnEndpointsUpdateInfoEvent += new GME.QAVEndpointsUpdateInfo(OnEndpointsUpdateInfo); // 用户进服务器回调

        LanguageDataManager.Instancce.SetCurrentLanguageValue(Language.Chinese);

        // Added to this same object, so it is destroyed with it. Its quit event is wired before
        // ConnectServer, so a client that fails to start also leaves the voice room.
        playerNetworkManager = gameObject.AddComponent<PlayerNetworkManager>();
        playerNetworkManager.OnQuitGameCallback += OnExitButtonDown;

        playerNetworkManager.ConnectServer();
    }

    // Update is called once per frame
    void Update()
    {
        // Without this call every frame, none of the GME callbacks above would ever fire.
        GME.ITMGContext.GetInstance().Poll();

        // Holding B and then pressing M toggles the background music.
        if (Input.GetKey(KeyCode.B) && Input.GetKeyDown(KeyCode.M))
        {
            OnPlayMusicButtonDown();
        }
    }

    // 进入房间回调
    private void OnEnterRoomComplete(int err, string errInfo)
    {
        Debug.Log($"OnEnterRoomComplete err:{err} errorInfo:{errInfo}");
        // The code is stored whether entry succeeded or not.
        sCode = err;
        if (err != GME.QAVError.OK)
        {
            //进房失败
            //弹出登录框，显示接入失败。
            GameObject mLoginSceneUI = Resources.Load<GameObject>("Prefabs/LoginSceneUI");
            // On failure the login prefab is rebuilt. There, showErrorUI turns this code into a
            // warning.
            Instantiate(mLoginSceneUI);
            //销毁当前场景
            Destroy(this.gameObject);
            return;
        }
        else
        {
            // With the spatializer on, the stored speaker and mic flags are applied without toasts
            // (false), and only then is the receive range set.
            Enable3D();// 设置3D音效
            UdatedateSpeakerStatue(false);
            UpdateMicStatus(false);
            GME.ITMGContext.GetInstance().GetRoom().UpdateAudioRecvRange(fDistance); // 设置3D距离
            // Music starts by itself only for user IDs that IsGmePersonUin accepts; anyone else
            // can still use the B+M shortcut.
            if (ThirdPersonController.IsGmePersonUin(UserConfig.GetUserID()))
            {
                //播放背景音乐
                OnPlayMusicButtonDown();
            }
        }
    }

    public static int GetErrcode()
    {
        return sCode;
    }

    // 设置3D音效
    public void Enable3D()
    {
        int ret = GME.ITMGContext.GetInstance().GetAudioCtrl().EnableSpatializer(true);
        if (ret != GME.QAVError.OK)
        {
            Debug.Log($"EnableSpatializer FALSE, ret: {ret}");
        }
    }

    // 设置分队信息，启用语音分队功能
    public void EnableRangeAudio()
    {
        // Random.Next returns a non-negative int below int.MaxValue, so each session almost surely
        // gets a team no one else shares.
        int teamID = new System.Random().Next();
        print("teamI：" + teamID);
        int ret = GME.ITMGContext.GetInstance().SetRangeAudioTeamID(teamID);
        if (ret != GME.QAVError.OK)
        {
            Debug.Log($"SetRangeAudioTeamID error: {ret}");
            return;
        }

        // 3d 音效
        ret = GME.ITMGContext.GetInstance().SetRangeAudioMode(GME.ITMG_RANGE_AUDIO_MODE.ITMG_RANGE_AUDIO_MODE_SND_PROX_REC_PROX);
        Debug.Log($"SetRangeAudioMod, ret: {ret}");
    }

    // 说话
    public void OnMicButtonDown()
    {
        // The stored flag is flipped first, because SettingViewScript and UpdateMicStatus both
        // read the new value back from UserConfig.
        UserConfig.SetMicStatus(!UserConfig.GetMicStatus());
        //开启/关闭 麦克风
        SettingViewScript.EnableMicrophone(UserConfig.GetMicStatus());
        UpdateMicStatus(true);
    }

    public void UpdateMicStatus(bool showToast)
    {
        // Offset from the top-right corner of the mic button's parent, since ShowToastUI anchors
        // the toast there.
        Vector3 toastPos = new Vector3(-100, -60, 0);
        GameObject parentGo = Btn_Mic.transform.parent.gameObject;
        if (UserConfig.GetMicStatus() == false)
        {
            // GME is told on every call, including the silent call after entry, so this is also
            // how the stored state first reaches the engine.
            GME.ITMGContext.GetInstance().GetAudioCtrl().EnableMic(false);
            Debug.Log("OnMicButtonDown EnableMic false");
            Btn_Mic.GetComponent<Image>().sprite = Spr_MicClose;
            if (showToast)
            {
                string msg = LanguageDataManager.Instancce.GetTotastTip("totast_micOff");
                ShowToastUI(msg, toastPos, parentGo.transform);
            }
        }
        else
        {
            GME.ITMGContext.GetInstance().GetAudioCtrl().EnableMic(true);
            Debug.Log("OnMicButtonDown EnableMic true");
            Btn_Mic.GetComponent<Image>().sprite = Spr_MicOpen;
            if (showToast)
            {
                string msgMicOn = LanguageDataManager.Instancce.GetTotastTip("totast_micOn");
                ShowToastUI(msgMicOn, toastPos, parentGo.transform);
            }
        }
    }

    // 扬声器
    public void OnSpeakButtonDown()
    {
        // Same order as the mic toggle: persist the flag, then let both readers pick it up.
        UserConfig.SetSpeakerStatus(!UserConfig.GetSpeakerStatus());
        //开启/关闭扬声器 
        SettingViewScript.EnableSpeaker(UserConfig.GetSpeakerStatus());
        UdatedateSpeakerStatue(true);
    }

    public void UdatedateSpeakerStatue(bool showToast)
    {
        Vector3 toastPos = new Vector3(-154, -60, 0);
        GameObject parentGo = Btn_Speak.transform.parent.gameObject;
        if (UserConfig.GetSpeakerStatus() == false)
        {
            Debug.Log("OnSpeakButtonDown EnableSpeaker false");
            GME.ITMGContext.GetInstance().GetAudioCtrl().EnableSpeaker(false);
            Btn_Speak.GetComponent<Image>().sprite = Spr_SpeakClose;
            if (showToast)
            {
                string msg = LanguageDataManager.Instancce.GetTotastTip("totast_speakOff");
                ShowToastUI(msg, toastPos, parentGo.transform);
            }

        }
        else
        {
            Debug.Log("OnSpeakButtonDown EnableSpeaker true");
            GME.ITMGContext.GetInstance().GetAudioCtrl().EnableSpeaker(true);
            Btn_Speak.GetComponent<Image>().sprite = Spr_SpeakOpen;
            if (showToast)
            {
                string msgSpeakOn = LanguageDataManager.Instancce.GetTotastTip("totast_speakOn");
                ShowToastUI(msgSpeakOn, toastPos, parentGo.transform);
            }
        }
    }

    // 全屏
    public void OnFullScreebButtonDown()
    {
        // Press and release together act as a toggle. If the window is windowed, the press
        // switches to fullscreen with isFullScreen false, and the release does nothing. If it is
        // already fullscreen, the press does nothing and the release returns to windowed.
        isFullScreen = Screen.fullScreen;
        if (!isFullScreen)
        {
            Screen.fullScreen = true;
        }
    }

    public void OnFullScreebButtonUp()
    {
        if (isFullScreen)
        {
            Screen.fullScreen = false;
        }
    }

    // 退出房间
    public void OnExitButtonDown()
    {
        print("OnExitButtonDown");
        // ExitRoom only asks to leave. The scene teardown waits for OnExitRoomComplete, which Poll
        // delivers.
        GME.ITMGContext.GetInstance().ExitRoom();
        //退出房间时 ， 如果提示音在播放中，设置为暂停
        if (SettingViewScript.EnterRoom_audio != null)
        {
            if (SettingViewScript.EnterRoom_audio.isPlaying)
            {
                SettingViewScript.EnterRoom_audio.Pause();
            }
        }
        // The shared reference is cleared even when nothing was playing.
        SettingViewScript.EnterRoom_audio = null;
    }

    // 退出房间回调
    private void OnExitRoomComplete()
    {
        print("OnExitRoomComplete");
        // The team ID is reset to 0 before the login UI takes over.
        GME.ITMGContext.GetInstance().SetRangeAudioTeamID(0);
        GameObject mLoginSceneUI = Resources.Load<GameObject>("Prefabs/LoginSceneUI");
        Instantiate(mLoginSceneUI);
        //销毁当前场景
        Destroy(this.gameObject);
    }

    // 帮助
    public void OnHelpButtonDown()
    {
        // Help and Setting are mutually exclusive: opening either one closes the other.
        Panel_Help.SetActive(!Panel_Help.activeSelf);
        if (Panel_Setting.activeSelf)
        {
            Panel_Setting.SetActive(false);
        }
    }

    // 设置
    public void OnSetButtonDown()
    {
        if (Panel_Help.activeSelf)
        {
            Panel_Help.SetActive(false);
        }

        Panel_Setting.SetActive(!Panel_Setting.activeSelf);
    }

    // 背景音乐
    public void OnPlayMusicButtonDown()
    {
        if (isPlayMusic)
        {
            GME.ITMGContext.GetInstance().GetAudioEffectCtrl().StopPlayMusic(1);
            isPlayMusic = false;
            return;
        }

        //播放背景音乐。
        int ret;
        string musicPath = "GMEMusic.m4a";//背景音文件
        // Played from persistentDataPath, where LoginSceneUIController starts copying GMEMusic.m4a
        // at launch.
        musicPath = Application.persistentDataPath + "/" + musicPath;
        //循环播放背景音 ，播放的次数; //loopBack: -1:loop continuously, 0:play once, n:play n+1 times

        ret = GME.ITMGContext.GetInstance().GetAudioEffectCtrl().StartPlayMusic(1, musicPath, -1);//背景音编号, musicPath:播放的文件路径，填写相对路径或者绝对路径都可以  
        Debug.Log("acc  ret:" + ret);
        isPlayMusic = true;
    }

    private void OnDestroy()
    {
        Debug.Log("HomeSceneUIController OnDestroy");
        // C# delegate removal matches target and method, so these new instances remove the
        // handlers that Start added.
        GME.ITMGContext.GetInstance().OnEnterRoomCompleteEvent -= new GME.QAVEnterRoomComplete(OnEnterRoomComplete); // 进入房间回调
        GME.ITMGContext.GetInstance().OnExitRoomCompleteEvent -= new GME.QAVExitRoomComplete(OnExitRoomComplete); // 退出房间回调
        GME.ITMGContext.GetInstance().OnEndpointsUpdateInfoEvent -= new GME.QAVEndpointsUpdateInfo(OnEndpointsUpdateInfo); // 用户进服务器回调


        if (playerNetworkManager != null)
        {
            playerNetworkManager.OnQuitGameCallback -= OnExitButtonDown;
        }
    }

    private void OnEndpointsUpdateInfo(int eventID, int count, string[] openIdList)
    {
        RefreshMemberList(openIdList, eventID);
    }

    public void Add3DBlackList(string userid)
    {
    }

    /// <summary>
    /// ++/-- 进入/退出 房间显示
    /// </summary>
    /// <param name="memberList"></param>
    /// <param name="eventID"></param>
    void RefreshMemberList(String[] memberList, int eventID)
    {
        // Event 1 lists users who joined and event 2 users who left. The local user is skipped
        // only on joins. Each ID adds a new line under Content, and nothing here ever removes
        // those lines.
        if (eventID == 1)
        {
            foreach (var item in memberList)
            {
                if (item != UserConfig.GetUserID())
                {
                    GameObject gameObject = Instantiate(Itme_Openid, Content.transform, false);
                    // LanguageUIText receives the same ID with the same event code as the line
                    // built here.
                    LanguageUIText.SetEnterRoomText($"UserID: {item}", 1);
                    gameObject.GetComponent<Text>().text = "UserID:" + item + " have entered";
                }
            }
        }
        if (eventID == 2)
        {
            foreach (var item in memberList)
            {
                GameObject gameObject = Instantiate(Itme_Openid, Content.transform, false);
                gameObject.GetComponent<Text>().text = "UserID:" + item + " have exited";
                LanguageUIText.SetEnterRoomText($"UserID: {item}", 2);
            }
        }
    }

    public void SetGuideActive(bool active)
    {
        if (_maskImage != null)
        {
            _maskImage.gameObject.SetActive(active);
        }
    }

    private void SetImageWH()
    {
        // 获取屏幕的宽度和高度
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        // 获取父级挂载组件的 RectTransform 组件
        RectTransform parentRectTransform = _maskImage.transform.parent.gameObject.GetComponent<RectTransform>();
        if (parentRectTransform == null)
        {
            print("parentRectTransform null: ");
            return;
        }

        // 获取挂载组件的 RectTransform 组件
        RectTransform rectTransform = _maskImage.GetComponent<RectTransform>();

        //锚点设置为右上角
        _maskImage.transform.GetComponent<RectTransform>().anchorMin = new Vector2(1, 1);
        _maskImage.transform.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);

        // 调整挂载组件的位置
        rectTransform.anchoredPosition3D = new Vector3(-parentRectTransform.rect.width / 2, -parentRectTransform.rect.height / 2, 1f);

        print("w: " + screenWidth.ToString() + " h: " + screenHeight.ToString());
        // 调整挂载组件的大小
        rectTransform.sizeDelta = new Vector2(parentRectTransform.rect.width, parentRectTransform.rect.height);
    }

    long GetCurrentTimeMS()
    {
        long ticks = System.DateTime.Now.Ticks;
        DateTime unixStartTime = new DateTime(1970, 01, 01, 0, 0, 0, 0);
        return (ticks - unixStartTime.Ticks) / 10000;
    }
    /// <summary>
    /// 显示流程提示UI
    /// </summary>
    /// <param name="str"></param>
    public void ShowToastUI(string str, Vector3 position, Transform trans)
    {
        // A Unity object tests false once destroyed, so a toast that already timed out is not
        // destroyed twice.
        if (mToastObject)
        {
            Destroy(mToastObject);
        }

        GameObject mPrefabResource = Resources.Load<GameObject>("Prefabs/ToastView");

        mToastObject = Instantiate(mPrefabResource);
        // SetParent keeps world position by default, so the scale is reset to 1 in the parent's
        // space.
        mToastObject.transform.SetParent(trans);
        mToastObject.transform.localScale = Vector3.one;

        RectTransform rt = mToastObject.transform.GetComponent<RectTransform>();
        Image bg = mToastObject.transform.Find("TipImage").GetComponent<Image>();
        if (bg)
        {
            bg.color = new Color(0, 0, 0, 0.6f);

            RectTransform bgImg = bg.transform.GetComponent<RectTransform>();
            Text mText = bg.transform.Find("TipText").GetComponent<Text>();
            if (mText == null)
            {
                Debug.Log("tip s is null");
                return;
            }

            if (LanguageDataManager.Instancce.currentLanguage == Language.Chinese)
            {
                // Width comes from character count times font size. For Chinese text of 4
                // characters at size 24: 4×24+20 = 116 wide and 24+20 = 44 high.
                bgImg.sizeDelta = new Vector2(str.Length * mText.fontSize + 20, mText.fontSize + 20);
            }
            else
            {

                // Other languages assume narrower glyphs. For 10 characters at size 24:
                // 240/2.22+30 ≈ 138.1 wide, 44 high.
                bgImg.sizeDelta = new Vector2(str.Length * mText.fontSize / 2.22f + 30, mText.fontSize + 20);
            }

            if (mText)
            {
                mText.text = str;
            }

            // With a top-right anchor, the position passed in is an offset from the parent's
            // top-right corner.
            rt.transform.GetComponent<RectTransform>().anchorMin = new Vector2(1, 1);
            rt.transform.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);

            rt.anchoredPosition3D = position;
        }


        // The toast removes itself after 3 seconds unless a newer one replaces it first.
        Destroy(mToastObject, 3);
    }
}
