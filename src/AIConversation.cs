/*
 * Starts and stops a server-side AI conversation for a voice room through JSON POST requests to
 * ConversationUrl. Each public method builds a request object, serializes it with JsonUtility and
 * yields SendRequest, so the caller must run the returned enumerator as a coroutine. SendRequest
 * passes the raw body to a parsing lambda when the HTTP request succeeds, and otherwise reports
 * NETWORK_ERROR. The lambda calls onError when the response carries an error code, has no Response
 * or fails to parse, and calls onSuccess in every other case. Nothing is kept between calls.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// AI对话管理器，处理与服务器端的交互
/// </summary>
public class AIConversation
{
    // 请求数据结构
    [System.Serializable]
    private class AgentConfigData
    {
        /// <summary>
        /// JsonUtility writes public fields under their exact names. Renaming any field in these
        /// request and response classes changes the JSON the server receives, or stops a response
        /// key from being read.
        /// </summary>
        public string TargetUserId;
        public string WelcomeMessage;
        public int TurnDetectionMode; // 0-半自动 1-全自动
        public int InterruptSpeechDuration;
        public int InterruptMode; // 0-等AI讲完再采纳用户的流式ASR 1-立即采纳用户的流式ASR
    }

    [System.Serializable]
    private class STTConfigData
    {
        public string Language;
        public int VadSilenceTime;
    }

    [System.Serializable]
    private class StartRequestData
    {
        public string Action;
        public string RequestId;
        public string RoomId;
        public int RoomIdType; // RTC房间号
        public AgentConfigData AgentConfig;
        public STTConfigData STTConfig;
        public string ExperimentalParams; // 空字符串或透传数据
        public int Role; // 上行音频必须固定0，不允许修改
        public string UserSig;
    }

    [System.Serializable]
    private class StopRequestData
    {
        public string Action;
        public string RequestId;
        public string TaskId;
    }

    // 响应数据结构
    [System.Serializable]
    private class StartResponseData
    {
        public ResponseContent Response;

        [System.Serializable]
        public class ResponseContent
        {
            public string TaskId;
            public string RequestId;
            public ErrorInfo Error;
        }

        [System.Serializable]
        public class ErrorInfo
        {
            public string Code;
            public string Message;
        }
    }

    [System.Serializable]
    private class StopResponseData
    {
        public ResponseContent Response;

        [System.Serializable]
        public class ResponseContent
        {
            public ErrorInfo Error;
            public string RequestId;
        }

        [System.Serializable]
        public class ErrorInfo
        {
            public string Code;
            public string Message;
        }
    }

    /// <summary>
    /// Filled by JsonUtility from incoming subtitle messages. Field names must match the JSON keys
    /// exactly, including lowercase, and a key missing from the JSON leaves its field at the
    /// default value.
    /// </summary>
    [System.Serializable]
    public class SubtitlePayload
    {
        public string text;               // 实际文本内容
        public string start_time;         // 人类可读起始时间（perf_counter标准，如 "304787358.906"。）
        public string end_time;           // 人类可读结束时间（perf_counter标准，如 "304787358.906"。）
        /// <summary>
        /// long, as real millisecond timestamps do not fit in an int.
        /// </summary>
        public long start_time_ms;       // 本次文字起始时间戳（Q服务器上的标准时间戳，单位毫秒）
        public long end_time_ms;         // 本次文字结束时间戳
        public bool end;                // 是否为最后一句
        public string roundid;      // 当前轮次的唯一标识
        public int audio_timestamp; // 音频同步时间戳（单位通常与 start_time 一致，毫秒）
        public string taskid;       // AI 任务唯一 ID
    }

    /// <summary>
    /// This shape is used only to read type before the full message is parsed. JsonUtility skips
    /// keys that have no matching field, such as payload.
    /// </summary>
    [System.Serializable]
    public class AIConversationMessageData
    {
        public int type;
        public string sender;
    }

    [System.Serializable]
    public class SubtitleMessageData
    {
        public int type;
        public string sender;
        public SubtitlePayload payload; // payload 是一个带 text 字段的对象
    }


    // 回调类型定义
    public delegate void StartCallback(string taskId, string requestId);

    public delegate void StopCallback(string requestId);

    public delegate void ErrorCallback(string errorCode, string errorMessage);

    public enum AIConversationStatus
    {
        Idle,
        Starting,
        Running,
        Stopping,
        Error
    }

    private const string AI_CONVERSATION_URL = "https://conversation-service.example";

    /// <summary>
    /// The setting AI_CONVERSATION_URL (environment) replaces the constant's address when it is set.
    /// </summary>
    private static string ConversationUrl
    {
        // The variable is read on every request, so changing it affects the next call.
        get
        {
            string url = Environment.GetEnvironmentVariable("AI_CONVERSATION_URL");
            return string.IsNullOrEmpty(url) ? AI_CONVERSATION_URL : url;
        }
    }

    /// <summary>
    /// 进入对话
    /// </summary>
    public static IEnumerator StartAIConversation(string requestId, string roomId, string targetUserId, string welcomeMessage, int role,
        string userSig, StartCallback onSuccess, ErrorCallback onError)
    {
        // 语音拒打断
        int interruptMode = 0; // 0-等AI讲完再采纳用户的流式ASR,1-立即采纳用户的流式ASR
        const int roomIdType = 1; // RTC房间号
        var requestData = new StartRequestData
        {
            Action = "StartAIConversationForDemo",
            RequestId = requestId,
            RoomId = roomId,
            RoomIdType = roomIdType,
            AgentConfig = new AgentConfigData
            {
                TargetUserId = targetUserId,
                WelcomeMessage = welcomeMessage,
                TurnDetectionMode = 0, // 半自动打断
                InterruptSpeechDuration = 500, // 判断用户说话的时间阈值
                InterruptMode = interruptMode
            },
            STTConfig = new STTConfigData
            {
                Language = "zh", // 中文
                VadSilenceTime = 1000 // 语音打断的时间阈值
            },
            ExperimentalParams = "", // 空字符串或透传数据
            Role = role, // 上行音频必须固定0，不允许修改
            UserSig = userSig
        };

        // The response lambda runs only when the HTTP request itself succeeded. Transport failures
        // and non-2xx statuses go straight to onError from SendRequest with NETWORK_ERROR.
        yield return SendRequest(ConversationUrl, JsonUtility.ToJson(requestData), (responseJson) =>
        {
            try
            {
                var responseData = JsonUtility.FromJson<StartResponseData>(responseJson);

                if (responseData?.Response != null)
                {
                    // A non-empty error code takes precedence, even if the response also carries a
                    // TaskId. Only an empty or missing code counts as success.
                    if (!string.IsNullOrEmpty(responseData.Response.Error.Code))
                    {
                        onError?.Invoke(responseData.Response.Error.Code, responseData.Response.Error.Message);
                    }
                    else
                    {
                        onSuccess?.Invoke(responseData.Response.TaskId, responseData.Response.RequestId);
                    }
                }
                else
                {
                    // The raw body is passed as the message so the caller can see what actually
                    // came back.
                    onError?.Invoke("Response content is error", responseJson);
                }
            }
            catch (Exception e)
            {
                // The try also covers both callbacks. An exception thrown inside onSuccess or
                // onError is therefore reported to onError as a parse error as well.
                Debug.Log(e);
                onError?.Invoke("Parse response json data error", responseJson);
            }
        }, onError);
    }

    /// <summary>
    /// 退出对话
    /// </summary>
    public static IEnumerator StopAIConversation(string requestId, string taskId, StopCallback onSuccess, ErrorCallback onError)
    {
        var requestData = new StopRequestData
        {
            Action = "StopAIConversationForDemo",
            RequestId = requestId,
            TaskId = taskId
        };

        yield return SendRequest(ConversationUrl, JsonUtility.ToJson(requestData), (responseJson) =>
        {
            try
            {
                // Handled the same way as the start response, except that success reports only the
                // RequestId read from the response.
                var responseData = JsonUtility.FromJson<StopResponseData>(responseJson);

                if (responseData?.Response != null)
                {
                    if (!string.IsNullOrEmpty(responseData.Response.Error.Code))
                    {
                        onError?.Invoke(responseData.Response.Error.Code, responseData.Response.Error.Message);
                    }
                    else
                    {
                        onSuccess?.Invoke(responseData.Response.RequestId);
                    }
                }
                else
                {
                    onError?.Invoke("Response content is error", responseJson);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                onError?.Invoke("Parse response json data error", responseJson);
            }
        }, onError);
    }

    /// <summary>
    /// 发起访问
    /// </summary>
    private static IEnumerator SendRequest(string url, string jsonData, Action<string> onSuccess, ErrorCallback onError)
    {
        Debug.Log($"SendRequest url:{url} requestData:{jsonData}");
        // The body is sent as raw UTF-8 bytes under a JSON content type, not as form data.
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);

        // using var disposes the request when the enumerator finishes or is disposed.
        using var request = new UnityWebRequest(url, "POST");
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // Timeout is in seconds. A request that runs longer fails and ends up in the NETWORK_ERROR
        // branch.
        request.timeout = 10;

        yield return request.SendWebRequest();

        // Only Result.Success counts as success. Connection, protocol (HTTP error status) and
        // data-processing errors all take the else branch, with request.error as the message.
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log($"Http request success response is: {request.downloadHandler.text}");
            onSuccess?.Invoke(request.downloadHandler.text);
        }
        else
        {
            Debug.Log($"Http request failed");
            onError?.Invoke("NETWORK_ERROR", request.error);
        }
    }
}
