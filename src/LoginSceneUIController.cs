/*
 * Builds the login screen. Start sets the GME log path, forces landscape, starts a coroutine for
 * GMEMusic.m4a (the file the room screen later plays from persistentDataPath), fills the user ID
 * field and room-type dropdown from UserConfig, and shows any error left by the last room attempt.
 * The join button runs Init, which initialises GME with the typed ID and stores the ID and room
 * type. Only when Init succeeds is the home prefab created and this object destroyed, and
 * HomeSceneUIController.Start then reads those stored values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//游戏大厅UI
public class LoginSceneUIController : BaseViewController
{
    Dropdown roomTypeDropdown;
    /// <summary>
    /// Keyed by dropdown option text. Init looks up the selected label, so any label not listed
    /// here throws KeyNotFoundException.
    /// </summary>
    Dictionary<string, GME.ITMGRoomType> _RoomtypeDic;

    public override void Start()
    {
        base.Start();

        GME.ITMGContext.GetInstance().SetLogPath(Application.persistentDataPath);
        Debug.Log("LoginSceneUIController start");
        Screen.orientation = ScreenOrientation.LandscapeLeft;
       
        StartCoroutine(copyFileFromAssetsToPersistent("GMEMusic.m4a"));

        //房间类型获取  
        _RoomtypeDic = new Dictionary<string, GME.ITMGRoomType>();
        _RoomtypeDic.Add("Smooth sound quality", GME.ITMGRoomType.ITMG_ROOM_TYPE_FLUENCY);


        _RoomtypeDic.Add("Standard sound quality", GME.ITMGRoomType.ITMG_ROOM_TYPE_STANDARD);
        _RoomtypeDic.Add("High sound quality", GME.ITMGRoomType.ITMG_ROOM_TYPE_HIGHQUALITY);
        transform.Find("outroomPanel/userIDInputField").GetComponent<InputField>().text = UserConfig.GetUserID();

        roomTypeDropdown = transform.Find("outroomPanel/RoomTypeDropdown").gameObject.GetComponent<Dropdown>();
        // Dropdown index is the enum value minus one, so a stored type with value 2 selects the
        // second option. The option order has to follow the enum numbering.
        roomTypeDropdown.value = (int)UserConfig.GetRoomType() - 1;

        //进房
        Button loginBtn = transform.Find("outroomPanel/joinRoomBtn").GetComponent<Button>();
        if (loginBtn)
        {
            loginBtn.onClick.AddListener(() =>
            {
                OnClickLoginBtn();
            });
        }

        // Shows why the last room entry was refused, if it was.
        showErrorUI(HomeSceneUIController.GetErrcode());
    }

    void OnDestroy()
    {
        Debug.Log("LoginSceneUIController OnDestroy");
    }

    private void ShowWarnning(string warningContent)
    {
        Text warningLabel = transform.Find("warningLabel").GetComponent<Text>();
        if (warningLabel)
        {
            warningLabel.text = warningContent;
        }
    }

    public override void Update()
    {
        base.Update();
    }

    bool Init()
    {
        string userID = transform.Find("outroomPanel/userIDInputField").GetComponent<InputField>().text;
        if (userID == "")
        {
            ShowWarnning("UserID not empty!");
            return false;
        }
        String strAppID = UserConfig.GetAppID();
        int ret = GME.ITMGContext.GetInstance().Init(strAppID, userID);
        // An already-initialised state counts as success, so coming back from a room and logging
        // in again is not blocked.
        if (ret != GME.QAVError.OK && ret != GME.QAVError.AV_ERR_HAS_IN_THE_STATE)
        {
            ShowWarnning($"Init Failed {ret}");
            return false;
        }

        UserConfig.SetUserID(userID);

        //获取下拉框的值,房间类型
        string val = roomTypeDropdown.options[roomTypeDropdown.value].text;
        UserConfig.SetRoomType(_RoomtypeDic[val]);
        //ApplyPTTAuthbuffer, 实时对讲鉴权
        string authBuffer = UserConfig.GetAuthBuffer(UserConfig.GetAppID(), UserConfig.GetUserID(), null, UserConfig.GetAuthKey());
        GME.ITMGContext.GetInstance().GetPttCtrl().ApplyPTTAuthbuffer(authBuffer);

        int permission = (int)GME.ITMGContext.GetInstance().CheckMicPermission();
        Debug.Log(string.Format("LoginSceneUIController CheckMicPermission Code is {0}", permission));
        // A non-zero permission code only shows a warning, and the login goes ahead.
        if (permission != 0)
        {
            ShowWarnning($"LoginSceneUIController CheckMicPermission code is {permission}");
        }
        return true;
    }

    /// <summary>
    /// 点击按钮登录
    /// </summary>
    private void OnClickLoginBtn()
    {
        if (!Init())
        {
            return;
        }

         //进入主页面
        GameObject mHomeSceneUI = Resources.Load<GameObject>("Prefabs/HomeSceneUI");
        Instantiate(mHomeSceneUI);
        //销毁当前场景
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Destroys the screen and then quits the application.
    /// </summary>
    public override void closeScene()
    {
        Destroy(this.gameObject);
        // 退出应用
        Application.Quit();
    }

    public void showErrorUI(int code)
    {
        // -1 means a network error, 0 shows nothing, and any other code is reported as a room
        // entry error.
        if (code == -1)
        {
            //网络错误
            this.ShowWarnning("Connect server error, please check net");
        }
        else if (code != 0)
        {
            // 进房错误
            this.ShowWarnning($"Enter room error,code: {code}");
        }
    }
}
