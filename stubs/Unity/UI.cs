// Stand-in for Unity's UI, events, event system and web requests (UnityEngine.UI, .Events, .EventSystems,
// .Networking), written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// One shared instance that is never null; in Unity, current is null when the scene has no
        /// EventSystem.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();

        // The object clicked last.
        public GameObject currentSelectedGameObject { get; internal set; }
    }

    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public int fontSize = 20;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color selectedColor;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        private ToggleGroup toggleGroup;
        private bool on;

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                value?.toggles.Add(this);
            }
        }

        // Fires onValueChanged only on a change; a toggle switched on turns the others in its group off.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                if (value && toggleGroup != null)
                {
                    foreach (Toggle other in toggleGroup.toggles.ToArray())
                    {
                        if (other != this)
                        {
                            other.isOn = false;
                        }
                    }
                }
                onValueChanged.Invoke(value);
            }
        }

        internal void Click()
        {
            if (!on || toggleGroup == null || toggleGroup.allowSwitchOff)
            {
                isOn = !on;
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        private int selected;

        // Fires onValueChanged only on a change.
        public int value
        {
            get { return selected; }
            set
            {
                int clamped = Math.Clamp(value, 0, Math.Max(options.Count - 1, 0));
                if (clamped != selected)
                {
                    selected = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            selected = 0;
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
        }
    }
}

namespace UnityEngine.Networking
{
    // Real HTTP through HttpClient; timeout is in seconds.
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private readonly string url;
        private readonly string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        /// <summary>
        /// Zero or less gives 100 seconds in this stub, where Unity treats zero as no timeout.
        /// </summary>
        public int timeout;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public Result result { get; private set; }
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
                    // A body, empty if nothing was uploaded, is attached even without an upload
                    // handler; Unity sends no body when uploadHandler is null.
                    message.Content = new ByteArrayContent(uploadHandler?.data ?? new byte[0]);
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 100));
                    using HttpResponseMessage response = await client.SendAsync(message, cancel.Token);
                    string body = await response.Content.ReadAsStringAsync(cancel.Token);
                    if (downloadHandler != null)
                    {
                        downloadHandler.text = body;
                    }
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e is OperationCanceledException ? "Request timeout" : e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }

        /// <summary>
        /// Empty here, while Unity's Dispose releases the native request and its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
