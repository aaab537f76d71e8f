// Stand-in for the Unity engine's value types and static services (math, Debug, Screen, Application, Resources,
// Input, Time, JsonUtility, audio and rendering components), written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }

        public override string ToString()
        {
            return $"({x:F2}, {y:F2}, {z:F2})";
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        // Degrees, applied about z, then x, then y, as in Unity.
        public static Quaternion Euler(float x, float y, float z)
        {
            float rad = MathF.PI / 360f;
            float sx = MathF.Sin(x * rad), cx = MathF.Cos(x * rad);
            float sy = MathF.Sin(y * rad), cy = MathF.Cos(y * rad);
            float sz = MathF.Sin(z * rad), cz = MathF.Cos(z * rad);
            return new Quaternion(sx * cy * cz + cx * sy * sz, cx * sy * cz - sx * cy * sz,
                cx * cy * sz - sx * sy * cz, cx * cy * cz + sx * sy * sz);
        }

        public Vector3 eulerAngles
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, this, Vector3.one);
                float cosX = MathF.Sqrt(m.m10 * m.m10 + m.m11 * m.m11);
                float ex = MathF.Atan2(-m.m12, cosX);
                // Looking straight up or down, y and z turn about the same axis: all of it goes to y.
                float ey = cosX < 1e-4f ? MathF.Atan2(-m.m20, m.m00) : MathF.Atan2(m.m02, m.m22);
                float ez = cosX < 1e-4f ? 0 : MathF.Atan2(m.m10, m.m11);
                return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
            }
        }

        private static float Degrees(float radians)
        {
            return (radians * 180f / MathF.PI % 360f + 360f) % 360f;
        }
    }

    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return new Matrix4x4
            {
                m00 = (1 - 2 * (q.y * q.y + q.z * q.z)) * s.x,
                m01 = 2 * (q.x * q.y - q.w * q.z) * s.y,
                m02 = 2 * (q.x * q.z + q.w * q.y) * s.z,
                m03 = pos.x,
                m10 = 2 * (q.x * q.y + q.w * q.z) * s.x,
                m11 = (1 - 2 * (q.x * q.x + q.z * q.z)) * s.y,
                m12 = 2 * (q.y * q.z - q.w * q.x) * s.z,
                m13 = pos.y,
                m20 = 2 * (q.x * q.z - q.w * q.y) * s.x,
                m21 = 2 * (q.y * q.z + q.w * q.x) * s.y,
                m22 = (1 - 2 * (q.x * q.x + q.y * q.y)) * s.z,
                m23 = pos.z
            };
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1, 1, 1, 1); }
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Goes to standard output with an "[Error] " prefix, not to Unity's console as an error
        /// entry.
        /// </summary>
        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }
    }

    public static class Time
    {
        public static float time;
        /// <summary>
        /// A fixed thirtieth of a second here, unlike Unity, where deltaTime is read-only and gives
        /// each frame's measured duration.
        /// </summary>
        public const float deltaTime = 1f / 30f;
    }

    public enum ScreenOrientation
    {
        Portrait,
        LandscapeLeft,
        LandscapeRight
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation;
        public static bool fullScreen;
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub; in Unity, width and height are read-only and report
        /// the actual screen or window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; }

        // The project's StreamingAssets folder, found above the running program.
        public static string streamingAssetsPath
        {
            get
            {
                for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "StreamingAssets");
                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
                return Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            }
        }

        public static void Quit()
        {
            // Logs and sets EngineHost.QuitRequested instead of ending the player as Unity does,
            // so the code after the call keeps running.
            Debug.Log("Application.Quit");
            EngineHost.QuitRequested = true;
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Func<GameObject>> builders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out GameObject prefab) && builders.TryGetValue(path, out Func<GameObject> builder))
            {
                prefab = EngineHost.Prefab(builder);
                loaded[path] = prefab;
            }
            return prefab as T;
        }

        internal static void Clear()
        {
            builders.Clear();
            loaded.Clear();
        }
    }

    public enum KeyCode
    {
        None, Escape, Space, Return,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static KeyCode down;

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key != KeyCode.None && key == down;
        }

        internal static void SetKeys(KeyCode[] heldKeys, KeyCode pressed)
        {
            held.Clear();
            held.UnionWith(heldKeys);
            held.Add(pressed);
            down = pressed;
        }
    }

    // Public fields of [Serializable] classes, nesting and arrays, through System.Text.Json.
    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity's JsonUtility, which writes public fields and private fields marked
        /// [SerializeField] but no properties, these options also write public properties and skip
        /// private [SerializeField] fields.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad,
        BeforeSceneLoad
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute
    {
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public Bounds bounds;
    }

    /// <summary>
    /// Derives from MonoBehaviour here, while Unity's AudioSource is a built-in component; Play
    /// makes no sound and only sets isPlaying, which then stays true until Pause instead of also
    /// turning false when the clip ends.
    /// </summary>
    public class AudioSource : MonoBehaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // Only the namespace is used by the scripts.
    internal static class SceneManagementNamespace
    {
    }
}

namespace UnityEngine.InputSystem
{
    // Only the namespace is used by the scripts.
    internal static class InputSystemNamespace
    {
    }
}
