/*
 * Lets the user type a message to an AI robot user and sends it as JSON through a GME context.
 * Callers must first pass the context to SetGMEContext and the robot's ID to SetAIRobotUserID.
 * Until a context is set, clicking send only clears the input. The nested serializable classes
 * define the JSON shape that JsonUtility writes, and the two text setters update labels on the
 * assigned views.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GME;

public class AIChatViewController : MonoBehaviour
{
    public GameObject titleView;
    public GameObject contentView;
    public Button sendButton;

    public InputField aiMessageInput;

    /// <summary>
    /// Marked serializable so JsonUtility writes it as the nested payload object, with each field
    /// becoming a JSON key of the same name.
    /// </summary>
    [System.Serializable]
    public class AIConversationTextMsgPayload
    {
        public string id;
        public string message;
        public long timestamp;
    }

    [System.Serializable]
    public class AIConversationTextMsg
    {
        public int type;
        public string sender;
        public string[] receiver;

        public AIConversationTextMsgPayload payload;
    }

    private ITMGContext tmgContext;
    private string aiRobotUserID;

    public virtual void Start()
    {
        if (sendButton != null)
            sendButton.onClick.AddListener(OnButtonClicked);
    }

    // Update is called once per frame
    public virtual void Update()
    {

    }

    public void UpdateTitleText(string titleText)
    {
        if (titleView)
        {
            Text textComponent = titleView.GetComponent<Text>();
            textComponent.text = titleText;
        }
        
    }

    public void UpdateContentText(string contentText)
    {
        if (contentView)
        {
            Text textComponent = contentView.GetComponent<Text>();
            textComponent.text = contentText;
        }
    }

    public void SetGMEContext(ITMGContext context)
    {
        tmgContext = context;
    }

    public void SetAIRobotUserID(string userID)
    {
        aiRobotUserID = userID;
    }


    void OnButtonClicked()
    {
        if (tmgContext != null)
        {
            // Each send gets a fresh GUID as its id and the current UTC time in Unix milliseconds
            // as its timestamp. The receiver array holds only the robot ID stored earlier.
            AIConversationTextMsg msg = new()
            {
                type = 20000,
                sender = UserConfig.GetUserID(),
                receiver = new string[] { aiRobotUserID },
                payload = new AIConversationTextMsgPayload
                {
                    id = System.Guid.NewGuid().ToString(),
                    message = aiMessageInput.text,
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                }
            };

            string json = JsonUtility.ToJson(msg);
            Debug.Log("Send AIConversation text msg:" + json);

            // 发送自定义给后台的消息
            tmgContext.SetAdvanceParams("SendAIConversationData", json);
        }
        
        // 最后清空输入框中的内容
        aiMessageInput.text = "";
    }
}
