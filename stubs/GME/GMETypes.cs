// Stand-in for the GME voice SDK, written from its callers (the Unity scripts in src/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GME
{
    public static class QAVError
    {
        public const int OK = 0;
        public const int AV_ERR_HAS_IN_THE_STATE = 1003;
        public const int AV_ERR_INVALID_ARGUMENT = 1004;
        public const int AV_ERR_NOT_INITIALISED = 1101;
        public const int AV_ERR_NOT_IN_ROOM = 1201;
        public const int AV_ERR_FILE_NOT_FOUND = 4001;
    }

    public enum ITMGRoomType
    {
        ITMG_ROOM_TYPE_FLUENCY = 1,
        ITMG_ROOM_TYPE_STANDARD = 2,
        ITMG_ROOM_TYPE_HIGHQUALITY = 3
    }

    // Same order as the settings dropdown, whose index is cast to this enum.
    public enum ITMG_VOICE_TYPE
    {
        ITMG_VOICE_TYPE_ORIGINAL_SOUND = 0,
        ITMG_VOICE_TYPE_KINDERGARTEN,
        ITMG_VOICE_TYPE_LOLITA,
        ITMG_VOICE_TYPE_UNCLE,
        ITMG_VOICE_TYPE_HEAVY_METAL,
        ITMG_VOICE_TYPE_CATCH_COLD,
        ITMG_VOICE_TYPE_FOREIGNER,
        ITMG_VOICE_TYPE_TRAPPED_BEAST,
        ITMG_VOICE_TYPE_OTAKU,
        ITMG_VOICE_TYPE_ELECTRIC_CURRENT,
        ITMG_VOICE_TYPE_HEAVY_MACHINE,
        ITMG_VOICE_TYPE_ETHEREAL
    }

    public enum ITMG_RANGE_AUDIO_MODE
    {
        ITMG_RANGE_AUDIO_MODE_SND_PROX_REC_PROX,
        ITMG_RANGE_AUDIO_MODE_SND_ALL_REC_ALL
    }

    public delegate void QAVEnterRoomComplete(int result, string errInfo);
    public delegate void QAVExitRoomComplete();
    public delegate void QAVEndpointsUpdateInfo(int eventID, int count, string[] openIdList);
    public delegate void QAVEventCallBack(int type, int subType, string data);

    public static class JsonParser
    {
        private static readonly JsonSerializerOptions options = new() { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException)
            {
                return default;
            }
        }
    }

    public class ITMGRoom
    {
        private readonly Dictionary<string, float[]> others = new();

        public int AudioRecvRange { get; private set; }
        public float SpatializerRecvRange { get; private set; }
        public float[] SelfPosition { get; private set; }
        public IReadOnlyDictionary<string, float[]> OtherPositions => others;

        public int UpdateAudioRecvRange(int range)
        {
            AudioRecvRange = range;
            return QAVError.OK;
        }

        public int UpdateSpatializerRecvRange(float range)
        {
            SpatializerRecvRange = range;
            return QAVError.OK;
        }

        /// <summary>
        /// Only the position is kept and the three axis arrays are ignored, whereas the GME SDK
        /// uses them to orient the listener for 3D voice.
        /// </summary>
        public int UpdateSelfPosition(float[] position, float[] axisForward, float[] axisRight, float[] axisUp)
        {
            SelfPosition = position;
            return QAVError.OK;
        }

        public int UpdateOtherPosition(string openId, float[] position)
        {
            others[openId] = position;
            return QAVError.OK;
        }
    }

    public class ITMGAudioCtrl
    {
        private bool spatializer;

        public bool IsMicEnabled { get; private set; }
        public bool IsSpeakerEnabled { get; private set; }

        public int EnableMic(bool enable)
        {
            IsMicEnabled = enable;
            return QAVError.OK;
        }

        public int EnableSpeaker(bool enable)
        {
            IsSpeakerEnabled = enable;
            return QAVError.OK;
        }

        public int EnableSpatializer(bool enable)
        {
            spatializer = enable;
            return QAVError.OK;
        }

        public bool IsEnableSpatializer() => spatializer;
    }

    public class ITMGAudioEffectCtrl
    {
        private readonly Dictionary<int, string> music = new();
        internal readonly Dictionary<int, int> Loops = new();

        public ITMG_VOICE_TYPE VoiceType { get; private set; }
        public IReadOnlyDictionary<int, string> PlayingMusic => music;

        public int SetVoiceType(ITMG_VOICE_TYPE type)
        {
            VoiceType = type;
            return QAVError.OK;
        }

        public int StartPlayMusic(int id, string path, int loopCount)
        {
            if (!File.Exists(path))
            {
                return QAVError.AV_ERR_FILE_NOT_FOUND;
            }
            music[id] = path;
            Loops[id] = loopCount;
            return QAVError.OK;
        }

        public int StopPlayMusic(int id)
        {
            music.Remove(id);
            Loops.Remove(id);
            return QAVError.OK;
        }
    }

    public class ITMGPTT
    {
        public string AuthBuffer { get; private set; }

        public int ApplyPTTAuthbuffer(string authBuffer)
        {
            if (string.IsNullOrEmpty(authBuffer))
            {
                return QAVError.AV_ERR_INVALID_ARGUMENT;
            }
            AuthBuffer = authBuffer;
            return QAVError.OK;
        }
    }
}
