/*
 * Runs a private voice room with a server-side AI for the owning player while that player is
 * within targetAreaRadius of targetAreaCenter. The owner creates a GME sub instance in Start,
 * polls it and reports its position each frame. Crossing into the area enters a freshly named
 * room; when entry completes, mic and speaker move from the main context to the sub instance and
 * the AI task starts. Leaving hands audio back and exits the room, and exit completion stops the
 * task. Room events update the chat panel's status and subtitle text, and aiConversationStatus
 * keeps start and stop requests from overlapping.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class GMEAiNpcController : NetworkBehaviour
{
    private GameObject AINpcChatView;
    public float targetAreaRadius = 0;
    public Vector3 targetAreaCenter = new Vector3(0, 0, 0);
    public int positionGain;
    /// <summary>
    /// Prefix of every room name built when entering the area.
    /// </summary>
    private string roomIDPrex = "AI_NPC";

    void Awake()
    {
        // Looked up by its full scene path, so it is null unless the home scene UI clone is
        // already loaded at Awake. Every use below checks for that.
        AINpcChatView = GameObject.Find("HomeSceneUI(Clone)/UIViews/Panel_AI_Chat");
        if (AINpcChatView != null)
        {
            Debug.Log("Find AINpcChatView success");
        }
        else
        {
            Debug.Log("Find AINpcChatView failed");
        }
    }

    /// <summary>
    /// Set on each entry into the area and later sent as the RoomId of the AI start request, so the
    /// AI joins this same room.
    /// </summary>
    private string roomID;
    /// <summary>
    /// Remembers which side of the area edge the last frame was on, so enter and exit each run once
    /// per crossing.
    /// </summary>
    private bool isInsideTargetArea = false;

    //  GME Database
    private GME.ITMGContext subGMEContext;
    
    //  AI conversation
    private string aiConversationTaskId;
    /// <summary>
    /// Moves Idle → Starting (request sent) → Running (task id known) → Idle (stop sent or start
    /// failed). Start and Stop check it to avoid duplicate requests.
    /// </summary>
    private AIConversation.AIConversationStatus aiConversationStatus = AIConversation.AIConversationStatus.Idle;
    
    
    // Start is called before the first frame update
    void Start()
    {
        // Only the owning client builds a sub instance and subscribes to events. On other clients
        // subGMEContext stays null, so OnDestroy skips the teardown.
        if (IsOwner)
        {
            Debug.Log($"Create GME SubInstance appID:{UserConfig.GetAppID()}, userID:{UserConfig.GetUserID()}");
            subGMEContext = GME.ITMGContext.GetInstance().CreateSubInstance();
            subGMEContext.Init(UserConfig.GetAppID(), UserConfig.GetUserID());

            subGMEContext.SetAdvanceParams("setPrivateConfig",
                "{\"configs\":[{\"key\":\"Liteav.Audio.common.force.system.volume.type\",\"value\":\"2\",\"default\":\"0\"}]}");

            subGMEContext.SetAdvanceParams("setPrivateConfig",
                "{\"configs\":[{\"default\":\"0\",\"key\":\"Liteav.Audio.common.dsp.version\",\"value\":\"2\"},{\"default\":\"0\",\"key\":\"Liteav.Audio.common.smart.3a.strategy.flag\",\"value\":\"16\"}]}");

            subGMEContext.OnEnterRoomCompleteEvent += OnEnterRoomComplete;
            subGMEContext.OnExitRoomCompleteEvent += OnExitRoomComplete;
            subGMEContext.onEventCallBack += OnEventCallBack;
            subGMEContext.OnEndpointsUpdateInfoEvent += OnEndpointsUpdateInfo;
            SettingViewScript.configChangedCallback += HandleConfigChanged;

            if (AINpcChatView != null)
            {
                AINpcChatView.GetComponent<AIChatViewController>().SetGMEContext(subGMEContext);
            }
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (subGMEContext != null)
        {
            // The room exit completes only after the handlers below are gone, so a running AI
            // task is stopped here.
            StopAIConversation();
            subGMEContext.ExitRoom();
            subGMEContext.OnEnterRoomCompleteEvent -= OnEnterRoomComplete;
            subGMEContext.OnExitRoomCompleteEvent -= OnExitRoomComplete;
            subGMEContext.onEventCallBack -= OnEventCallBack;
            subGMEContext.OnEndpointsUpdateInfoEvent -= OnEndpointsUpdateInfo;
            subGMEContext.Uninit();
            GME.ITMGContext.GetInstance().DestroySubInstance(subGMEContext);
            SettingViewScript.configChangedCallback -= HandleConfigChanged;
        }
    }

    /// <summary>
    /// Subscribed only on the owner after the sub instance exists, which is why subGMEContext is
    /// used here without a null check.
    /// </summary>
    private void HandleConfigChanged(GMEConfigType configType, bool enable)
    {
        if (configType == GMEConfigType.SpatializerAudio)
        {
            subGMEContext.GetAudioCtrl().EnableSpatializer(enable);
        }
        else if (configType == GMEConfigType.Microphone)
        {
            subGMEContext.GetAudioCtrl().EnableMic(enable);
        }
        else if (configType == GMEConfigType.Speaker)
        {
            subGMEContext.GetAudioCtrl().EnableSpeaker(enable);
        }
    }

    void Update()
    {
        if (IsOwner)
        {
            if (subGMEContext != null)
            {
                subGMEContext.Poll();
                UpdateSelfPosition();
            }

            // Only this object's height is dropped; with targetAreaCenter at y 0 the test is a
            // flat circle. Example: radius 3, position (2, 5, 2) and center at the origin give
            // distance ≈ 2.83, which is inside. A distance of exactly 3 also counts as inside.
            var channelPosition = transform.position;
            channelPosition.y = 0;

            var distance = Vector3.Distance(channelPosition, targetAreaCenter);

            if (distance <= targetAreaRadius && !isInsideTargetArea)
            {
                if (!isInsideTargetArea)
                {
                    isInsideTargetArea = true;
                    OnEnterTargetArea();
                }
            }
            else if (distance > targetAreaRadius && isInsideTargetArea)
            {
                if (isInsideTargetArea)
                {
                    isInsideTargetArea = false;
                    OnExitTargetArea();
                }
            }
        }
    }

    void UpdateSelfPosition()
    {
        // Positions are scaled by positionGain and truncated to whole units, with height always 0.
        // Example: gain 100 and position (1.239, 4, -2.5) give x 123 and z -250, sent as {z, x, y}
        // = {-250, 123, 0}.
        int x = (int)(gameObject.transform.position.x * positionGain);
        int y = 0;
        int z = (int)(gameObject.transform.position.z * positionGain);

        float rotationX = gameObject.transform.eulerAngles.x;
        float rotationY = gameObject.transform.eulerAngles.y;
        float rotationZ = gameObject.transform.eulerAngles.z;

        Quaternion rotation = Quaternion.Euler(rotationX, rotationY, rotationZ);
        Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);

        // The arrays reorder Unity's x-right, y-up, z-forward axes into forward, right, up. Each
        // axis is a column of the rotation matrix (column 2 is forward, 0 is right, 1 is up), with
        // its components reordered the same way.
        float[] position = { z, x, y };
        float[] axisForward = { rotationMatrix.m22, rotationMatrix.m02, rotationMatrix.m12 };
        float[] axisRight = { rotationMatrix.m20, rotationMatrix.m00, rotationMatrix.m10 };
        float[] axisUp = { rotationMatrix.m21, rotationMatrix.m01, rotationMatrix.m11 };

        subGMEContext.GetRoom().UpdateSelfPosition(position, axisForward, axisRight, axisUp);
    }

    void OnEnterTargetArea()
    {
        Debug.Log("OnEnterTargetArea");
        if (AINpcChatView != null)
        {
            AINpcChatView.SetActive(true);
        }
        if (subGMEContext != null)
        {
            GME.ITMGRoomType roomType = UserConfig.GetRoomType();
            // Each entry gets a new random name, so a re-entry does not reuse the previous room
            // name. Random.Range with ints excludes the upper bound, giving suffixes 0 to 1999999.
            roomID = $"{roomIDPrex}_{UserConfig.GetUserID()}_{Random.Range(0, 2000000)}";
            string authBuffer = UserConfig.GetAuthBuffer(UserConfig.GetAppID(),
                UserConfig.GetUserID(), roomID, UserConfig.GetAuthKey());
            Debug.Log($"Enter AIConversation Room appID:{UserConfig.GetAppID()} userID:{UserConfig.GetUserID()} roomID:{roomID} roomType:{roomType}");

            subGMEContext.EnterRoom(roomID, UserConfig.GetRoomType(), authBuffer);
            subGMEContext.SetAdvanceParams("setPrivateConfig",
                "{\"configs\":[{\"key\":\"Liteav.Audio.common.bandwidth.saving.mode\",\"value\":\"0\",\"default\":\"0\"},{\"key\":\"Liteav.Audio.common.enable.send.eos.packet.in.dtx\",\"value\":\"0\",\"default\":\"0\"}]}");
        }
    }

    void OnExitTargetArea()
    {
        Debug.Log("OnExitTargetArea");
        if (AINpcChatView != null)
        {
            AINpcChatView.SetActive(false);
        }
        if (subGMEContext != null)
        {
            Debug.Log("Call ExitRoom");
            // Audio goes back to the main context with the user's saved mic and speaker settings
            // before the sub instance is silenced and leaves. Exit completion then triggers the AI
            // stop.
            var mainGMEContext = GME.ITMGContext.GetInstance();
            mainGMEContext.GetAudioCtrl().EnableMic(UserConfig.GetMicStatus());
            mainGMEContext.GetAudioCtrl().EnableSpeaker(UserConfig.GetSpeakerStatus());
            subGMEContext.GetAudioCtrl().EnableMic(false);
            subGMEContext.GetAudioCtrl().EnableSpeaker(false);
            subGMEContext.ExitRoom();
        }
    }

    private void UpateAIChatStatus(string statusText)
    {
        if (AINpcChatView != null)
        {
            var aiChatViewContoller = AINpcChatView.GetComponent<AIChatViewController>();
            if (aiChatViewContoller != null)
            {
                aiChatViewContoller.UpdateTitleText(statusText);
            }
        }
    }

    private void UpateAIChatContent(string contentText)
    {
        if (AINpcChatView != null)
        {
            var aiChatViewContoller = AINpcChatView.GetComponent<AIChatViewController>();
            if (aiChatViewContoller != null)
            {
                aiChatViewContoller.UpdateContentText(contentText);
            }
        }
    }

    void OnEnterRoomComplete(int err, string errInfo)
    {
        Debug.Log($"OnEnterRoomComplete err:{err}, errInfo:{errInfo}");
        if (err == GME.QAVError.OK)
        {
            UpateAIChatStatus("AI 聆听中 ...");
            // On success the main context is muted and the sub instance takes the user's mic and
            // speaker settings, which is the reverse of OnExitTargetArea.
            var mainGMEContext = GME.ITMGContext.GetInstance();
            mainGMEContext.GetAudioCtrl().EnableMic(false);
            mainGMEContext.GetAudioCtrl().EnableSpeaker(false);
            subGMEContext.GetAudioCtrl().EnableMic(UserConfig.GetMicStatus());
            subGMEContext.GetAudioCtrl().EnableSpeaker(UserConfig.GetSpeakerStatus());
            subGMEContext.GetAudioCtrl().EnableSpatializer(true);
            subGMEContext.SetAdvanceParams("SetSpatializerAttenuationCurve", "30");
            // Receive range uses the same scaling as the positions in UpdateSelfPosition. For
            // example, radius 3 and gain 100 give 300.
            subGMEContext.GetRoom().UpdateSpatializerRecvRange(targetAreaRadius * positionGain);
            // Clears the previous subtitle before the new AI task starts.
            UpateAIChatContent("");
            //ai start
            StartAIConversation();
        }
        else
        {
            UpateAIChatStatus("AI 连接失败！");
        }
    }

    void OnExitRoomComplete()
    {
        Debug.Log($"OnExitRoomComplete");
        // The AI task is stopped after the room exit completes; StopAIConversation does nothing
        // unless the status is Running, and a start still pending stops when it succeeds.
        StopAIConversation();
    }

    [System.Serializable]
    public class CustomDataCallbackInfo
    {
        public int sub_type; // Sub type. What value you pass in with the sendCustomMessage API, you'll get back
        public string content; // What you pass in with the sendCustomMessage API as the content parameter, you'll get back
        public string sender_id; // what member ID is sending the sendCustomMessage message
    }

    void OnEventCallBack(int type, int subType, string data)
    {
        if (type == 1092 && subType == 1) // ai消息通道
        {
            var parsedMessage = GME.JsonParser.FromJson<CustomDataCallbackInfo>(data);
            if (parsedMessage != null)
            {
                // Content is parsed twice: first into the minimal shape to read type, then into
                // the full subtitle shape. All other message types are ignored.
                var messageType = JsonUtility.FromJson<AIConversation.AIConversationMessageData>(parsedMessage.content).type;
                if (messageType == 10000) // 字幕消息
                {
                    var conversationMessage =
                        JsonUtility.FromJson<AIConversation.SubtitleMessageData>(parsedMessage.content);
                    string subtitleText = conversationMessage.payload.text;
                    UpateAIChatContent(subtitleText);
                }
            }
        }
    }

    private void OnEndpointsUpdateInfo(int eventID, int count, string[] userIDList)
    {
        Debug.Log($"eventID:{eventID} count:{count}");
        switch (eventID)
        {
            case 1: // 说话状态更新
                // The AI participant is recognised only by "robot" appearing in its user ID.
                for (int i = 0; i < count; i++)
                {
                    if (userIDList[i].Contains("robot"))
                    {
                        Debug.Log("机器人:" + userIDList[i] + " 进入了房间");
                        // Pins the AI at targetAreaCenter, using the same scaled {z, x, y} order
                        // as UpdateSelfPosition, so it sits at the centre of the area in room
                        // coordinates.
                        float[] position = { targetAreaCenter.z * positionGain, targetAreaCenter.x * positionGain, 0 };
                        subGMEContext.GetRoom().UpdateOtherPosition(userIDList[i], position);
                        if (AINpcChatView != null)
                        {
                            AINpcChatView.GetComponent<AIChatViewController>().SetAIRobotUserID(userIDList[i]);
                        }
                    }
                }

                break;
            case 5: // 开始说话
                for (int i = 0; i < count; i++)
                {
                    if (userIDList[i].Contains("robot"))
                    {
                        Debug.Log("机器人:" + userIDList[i] + " 在说话");
                        UpateAIChatStatus("AI 讲话中 ...");
                    }
                }

                break;
            case 6: // 停止说话
                for (int i = 0; i < count; i++)
                {
                    if (userIDList[i].Contains("robot"))
                    {
                        Debug.Log("机器人:" + userIDList[i] + " 停止说话");
                        UpateAIChatStatus("AI 聆听中 ...");
                    }
                }

                break;
        }
    }

    void StartAIConversation()
    {
        Debug.Log("StartAIConversation");

        if (GetAIConversationStatus() != AIConversation.AIConversationStatus.Idle)
        {
            Debug.Log("StartAIConversation is running return");
            return;
        } 
        
        // The scene defaults to 1001 for any UserConfig value other than the two names checked. It
        // is passed as the start request's role argument.
        int aiScene = 1001;
        string ai_scene = UserConfig.GetAIScene();
        if (ai_scene == "ai_scene_libai")
        {
            aiScene = 1002;
        } else if (ai_scene == "ai_scene_shenqi")
        {
            aiScene = 1003;
        }
        
        string requestId = System.Guid.NewGuid().ToString();
        // This signature is built with an empty room name, unlike the auth buffer used for
        // entering the room.
        var userSig = UserConfig.GetAuthBuffer(UserConfig.GetAppID(), UserConfig.GetUserID(), "",
            UserConfig.GetAuthKey());
        StartCoroutine(AIConversation.StartAIConversation(
            requestId,
            roomID,
            UserConfig.GetUserID(),
            UserConfig.GetWelcomeMessage(),
            aiScene,
            userSig,
            (taskId, requestId) =>
            {
                SetAIConversationStatus(AIConversation.AIConversationStatus.Running);
                aiConversationTaskId = taskId;
                Debug.Log("对话启动成功，TaskID: " + taskId);
                // The player left the area while the start was pending, so the task stops now.
                if (!isInsideTargetArea)
                {
                    StopAIConversation();
                }
            },
            (code, message) =>
            {
                // Returns to Idle so the next room entry can try again.
                SetAIConversationStatus(AIConversation.AIConversationStatus.Idle);
                Debug.LogError("启动失败: code:" + code + " - message:" + message);
                UpateAIChatContent("AI robot 启动失败: code:" + code + " - message:" + message);
            }
        ));
        
        // Setting this after StartCoroutine returns works because the coroutine pauses at the web
        // request before either callback can run.
        SetAIConversationStatus(AIConversation.AIConversationStatus.Starting);
    }

    void StopAIConversation()
    {
        if (GetAIConversationStatus() != AIConversation.AIConversationStatus.Running)
        {
            return;
        } 
        
        // Idle is set before the request is sent, so a later start is not blocked by a pending or
        // failed stop. A repeated stop call returns early.
        SetAIConversationStatus(AIConversation.AIConversationStatus.Idle);
        var requestId = System.Guid.NewGuid().ToString();
        // Copied into a local so the callback logs this task even if the field changes later.
        var taskId = aiConversationTaskId;
        StartCoroutine(AIConversation.StopAIConversation(
            requestId,
            taskId,
            (requestId) =>
            {
                Debug.Log("停止AI会话成功，TaskID: " + taskId);
            },
            (code, message) =>
            {
                Debug.LogError("停止AI启动失败: code:" + code + " - message:" + message);
            }
        ));
    }

    void SetAIConversationStatus(AIConversation.AIConversationStatus status)
    {
        Debug.Log($"SetAIConversationStatus，currentStatus:{aiConversationStatus} newStatus:{status}");
        aiConversationStatus = status;
    }

    AIConversation.AIConversationStatus GetAIConversationStatus()
    {
        return aiConversationStatus;
    }
}
