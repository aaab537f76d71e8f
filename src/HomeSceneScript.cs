/*
 * Shows the login UI prefab on start and keeps the screen awake. When app focus changes, it
 * resumes or pauses the GME context unless IsGmePersonUin accepts the current user ID.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using StarterAssets;

public class HomeSceneScript : MonoBehaviour
{
    // Start is called before the first frame update.
    void Start()
    {
        Debug.Log("HomeSceneScript Start");
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/LoginSceneUI"));
        // 禁止设备休眠
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnDestroy()
    {
        Debug.Log("HomeSceneScript OnDestroy");
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // The user ID is read on each focus change, so an ID set after Start still counts.
        if (!ThirdPersonController.IsGmePersonUin(UserConfig.GetUserID()))
        {
            if (hasFocus)
            {
                // 前台，恢复音视频
                GME.ITMGContext.GetInstance().Resume();
            }
            else
            {
                // 后台，暂停音视频
                GME.ITMGContext.GetInstance().Pause();
            }
        }
    }


}
