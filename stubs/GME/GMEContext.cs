// Stand-in for the GME voice SDK, written from its callers (the Unity scripts in src/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace GME
{
    public class ITMGContext
    {
        // Stand-in only: while non-zero, every EnterRoom fails with this code.
        public static int RefuseEnterRoomCode;

        // Room ID -> members (ITMGContext or GMEPeer), shared by all contexts.
        private static readonly Dictionary<string, List<object>> rooms = new();
        private static readonly List<ITMGContext> subs = new();
        private static ITMGContext main;

        private readonly List<Action> queue = new();
        private readonly Dictionary<string, string> advanceParams = new();
        private readonly ITMGRoom room = new();
        private readonly ITMGAudioCtrl audio = new();
        private readonly ITMGAudioEffectCtrl effect = new();
        private readonly ITMGPTT ptt = new();

        private ITMGContext()
        {
        }

        public event QAVEnterRoomComplete OnEnterRoomCompleteEvent;
        public event QAVExitRoomComplete OnExitRoomCompleteEvent;
        public event QAVEndpointsUpdateInfo OnEndpointsUpdateInfoEvent;
        public event QAVEventCallBack onEventCallBack;

        public bool IsInitialised { get; private set; }
        public string UserId { get; private set; }
        public string RoomId { get; private set; }
        public bool IsPaused { get; private set; }
        public string LogPath { get; private set; }
        public int TeamId { get; private set; }
        public ITMG_RANGE_AUDIO_MODE RangeMode { get; private set; }
        public IReadOnlyDictionary<string, string> AdvanceParams => advanceParams;
        public static IReadOnlyList<ITMGContext> SubInstances => subs;

        public static ITMGContext GetInstance() => main ??= new ITMGContext();

        public ITMGContext CreateSubInstance()
        {
            ITMGContext sub = new();
            subs.Add(sub);
            return sub;
        }

        public void DestroySubInstance(ITMGContext sub)
        {
            if (subs.Remove(sub))
            {
                sub.LeaveRoom();
            }
        }

        public static void ResetAll()
        {
            main = null;
            subs.Clear();
            rooms.Clear();
            GMEPeer.Peers.Clear();
            RefuseEnterRoomCode = 0;
        }

        public int Init(string appId, string userId)
        {
            if (IsInitialised)
            {
                return QAVError.AV_ERR_HAS_IN_THE_STATE;
            }
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(userId) || !userId.All(c => c >= '0' && c <= '9'))
            {
                return QAVError.AV_ERR_INVALID_ARGUMENT;
            }
            IsInitialised = true;
            UserId = userId;
            return QAVError.OK;
        }

        public int Uninit()
        {
            LeaveRoom();
            IsInitialised = false;
            return QAVError.OK;
        }

        /// <summary>
        /// Only checks that the auth buffer is not empty and never verifies it, unlike GME, whose
        /// server checks the signature against the app's auth key, so a wrongly signed buffer still
        /// enters the room here.
        /// </summary>
        public int EnterRoom(string roomId, ITMGRoomType roomType, string authBuffer)
        {
            int code = QAVError.OK;
            string info = "";
            if (!IsInitialised)
            {
                (code, info) = (QAVError.AV_ERR_NOT_INITIALISED, "not initialised");
            }
            else if (string.IsNullOrEmpty(roomId) || string.IsNullOrEmpty(authBuffer))
            {
                (code, info) = (QAVError.AV_ERR_INVALID_ARGUMENT, "empty room ID or auth buffer");
            }
            else if (RefuseEnterRoomCode != 0)
            {
                (code, info) = (RefuseEnterRoomCode, "refused by the stand-in");
            }
            queue.Add(() => OnEnterRoomCompleteEvent?.Invoke(code, info));
            if (code == QAVError.OK)
            {
                LeaveRoom();
                object[] before = Join(roomId, this);
                RoomId = roomId;
                Notify(before, 1, UserId);
                if (before.Length > 0)
                {
                    Notify(new object[] { this }, 1, before.Select(IdOf).ToArray());
                }
            }
            return code;
        }

        public int ExitRoom()
        {
            if (RoomId == null)
            {
                return QAVError.AV_ERR_NOT_IN_ROOM;
            }
            LeaveRoom();
            queue.Add(() => OnExitRoomCompleteEvent?.Invoke());
            return QAVError.OK;
        }

        public void Poll()
        {
            Action[] due = queue.ToArray();
            queue.Clear();
            foreach (Action action in due)
            {
                action();
            }
        }

        /// <summary>
        /// Only sets IsPaused; no audio is stopped, unlike the SDK's Pause, which pauses its audio
        /// engine.
        /// </summary>
        public int Pause()
        {
            IsPaused = true;
            return QAVError.OK;
        }

        public int Resume()
        {
            IsPaused = false;
            return QAVError.OK;
        }

        /// <summary>
        /// The path is only stored and no log file is written, unlike the SDK, which writes its
        /// logs there.
        /// </summary>
        public int SetLogPath(string path)
        {
            LogPath = path;
            return QAVError.OK;
        }

        /// <summary>
        /// The team ID is only stored for Describe; nothing here limits whom a member hears, unlike
        /// the SDK, where the team ID and range mode decide which voices reach the user.
        /// </summary>
        public int SetRangeAudioTeamID(int teamID)
        {
            TeamId = teamID;
            return QAVError.OK;
        }

        public int SetRangeAudioMode(ITMG_RANGE_AUDIO_MODE mode)
        {
            RangeMode = mode;
            return QAVError.OK;
        }

        /// <summary>
        /// Always reports 0 without looking at the device, unlike the SDK, which reports the
        /// microphone permission it finds.
        /// </summary>
        public int CheckMicPermission() => 0;

        public int SetAdvanceParams(string key, string value)
        {
            advanceParams[key] = value;
            if (key != "SendAIConversationData")
            {
                return QAVError.OK;
            }
            if (RoomId == null)
            {
                return QAVError.AV_ERR_NOT_IN_ROOM;
            }
            SendCustom(this, RoomId, value, UserId);
            return QAVError.OK;
        }

        public ITMGRoom GetRoom() => room;

        public ITMGAudioCtrl GetAudioCtrl() => audio;

        public ITMGAudioEffectCtrl GetAudioEffectCtrl() => effect;

        public ITMGPTT GetPttCtrl() => ptt;

        // Stand-in only: the state of the main context and each sub-instance.
        public static string Describe()
        {
            StringBuilder text = new(main == null ? "main: not created\n" : "");
            main?.DescribeTo(text, "main");
            for (int i = 0; i < subs.Count; i++)
            {
                subs[i].DescribeTo(text, "sub " + (i + 1));
            }
            return text.ToString().TrimEnd();
        }

        internal static object[] Members(string roomId) => rooms.TryGetValue(roomId, out List<object> list) ? list.ToArray() : Array.Empty<object>();

        internal static object[] Join(string roomId, object member)
        {
            object[] before = Members(roomId);
            rooms[roomId] = before.Append(member).ToList();
            return before;
        }

        internal static object[] Leave(string roomId, object member)
        {
            if (rooms.TryGetValue(roomId, out List<object> list) && list.Remove(member) && list.Count == 0)
            {
                rooms.Remove(roomId);
            }
            return Members(roomId);
        }

        internal static void Notify(object[] members, int eventId, params string[] ids)
        {
            foreach (ITMGContext c in members.OfType<ITMGContext>())
            {
                c.queue.Add(() => c.OnEndpointsUpdateInfoEvent?.Invoke(eventId, ids.Length, ids));
            }
        }

        // Event 1092/1 to the other contexts; peers hear only contexts.
        internal static void SendCustom(object sender, string roomId, string content, string senderId)
        {
            string data = JsonSerializer.Serialize(new { sub_type = 1, content = content, sender_id = senderId });
            foreach (object member in Members(roomId))
            {
                if (member is ITMGContext c && c != sender)
                {
                    c.queue.Add(() => c.onEventCallBack?.Invoke(1092, 1, data));
                }
                else if (member is GMEPeer peer && sender is ITMGContext)
                {
                    peer.Receive(content);
                }
            }
        }

        private static string IdOf(object member) => member is GMEPeer peer ? peer.UserId : ((ITMGContext)member).UserId;

        private static string OnOff(bool on) => on ? "on" : "off";

        private void LeaveRoom()
        {
            if (RoomId != null)
            {
                Notify(Leave(RoomId, this), 2, UserId);
                RoomId = null;
            }
        }

        private void DescribeTo(StringBuilder text, string name)
        {
            string where = RoomId == null ? "not in a room" : $"room {RoomId} [{string.Join(", ", Members(RoomId).Select(IdOf))}]";
            string music = string.Join(", ", effect.PlayingMusic.Select(m => $"{m.Key}: {m.Value} (loop {effect.Loops[m.Key]})"));
            text.AppendLine($"{name}: user {UserId ?? "-"}, initialised {IsInitialised}, paused {IsPaused}, {where}");
            text.AppendLine($"  team {TeamId}, range mode {RangeMode.ToString().Substring(22)}, mic {OnOff(audio.IsMicEnabled)}, speaker {OnOff(audio.IsSpeakerEnabled)}, 3D {OnOff(audio.IsEnableSpatializer())}");
            text.AppendLine($"  recv range {room.AudioRecvRange}, spatializer range {room.SpatializerRecvRange}, voice type {(int)effect.VoiceType}, music {(music == "" ? "none" : music)}, log path {LogPath ?? "-"}");
        }
    }

    // A remote user (another player or the AI robot); it acts at once, with no Poll.
    public class GMEPeer
    {
        internal static readonly Dictionary<string, GMEPeer> Peers = new();

        private GMEPeer(string userId) => UserId = userId;

        public string UserId { get; }
        public string RoomId { get; private set; }
        public List<string> Received { get; } = new();

        public static GMEPeer Get(string userId) => Peers.TryGetValue(userId, out GMEPeer peer) ? peer : Peers[userId] = new(userId);

        public void EnterRoom(string roomId)
        {
            if (RoomId != null)
            {
                ExitRoom();
            }
            RoomId = roomId;
            ITMGContext.Notify(ITMGContext.Join(roomId, this), 1, UserId);
            Say("entered room " + roomId);
        }

        public void ExitRoom()
        {
            if (InRoom())
            {
                ITMGContext.Notify(ITMGContext.Leave(RoomId, this), 2, UserId);
                Say("left room " + RoomId);
                RoomId = null;
            }
        }

        public void Talk(bool on)
        {
            if (InRoom())
            {
                ITMGContext.Notify(ITMGContext.Members(RoomId), on ? 5 : 6, UserId);
                Say((on ? "started" : "stopped") + " talking in room " + RoomId);
            }
        }

        public void Send(string json)
        {
            if (InRoom())
            {
                ITMGContext.SendCustom(this, RoomId, json, UserId);
                Say("sent: " + json);
            }
        }

        internal void Receive(string content)
        {
            Received.Add(content);
            Say("received: " + content);
        }

        private void Say(string text) => Console.WriteLine($"[GME] peer {UserId} {text}");

        private bool InRoom()
        {
            if (RoomId == null)
            {
                Say("is not in a room");
            }
            return RoomId != null;
        }
    }
}
