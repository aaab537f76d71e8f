using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GME;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tests share the engine's and the SDK's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Boots the game as the example does, on a fresh engine, GME and user state.
public static class World
{
    public static void Start(string gmePersonUins = null, int frames = 2)
    {
        EngineHost.Reset(Path.Combine(Path.GetTempPath(), "voiceroom-tests", Guid.NewGuid().ToString("N")));
        ITMGContext.ResetAll();
        Environment.SetEnvironmentVariable("GME_PERSON_UINS", gmePersonUins);
        UserConfig.SetUserID("");
        UserConfig.SetRoomType(ITMGRoomType.ITMG_ROOM_TYPE_FLUENCY);
        UserConfig.SetMicStatus(false);
        UserConfig.SetSpeakerStatus(true);
        UserConfig.SetAIScene("");
        LanguageDataManager.Instancce.SetCurrentLanguageValue(Language.Chinese);
        SettingViewScript.configChangedCallback = null;
        EngineHost.RunInitializeOnLoadMethods(typeof(TMGAutoLoader).Assembly);
        Scene.Load();
        EngineHost.Frames(frames);
    }

    // Logs in from the login view and lets the voice room view enter the room.
    public static void Login(string userId)
    {
        Get<InputField>("userIDInputField").text = userId;
        Click("joinRoomBtn");
        EngineHost.Frames(3);
    }

    public static GameObject Find(string name)
    {
        return GameObject.Find(name);
    }

    public static T Get<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    public static void Click(string name)
    {
        EngineHost.Click(GameObject.Find(name));
    }

    // Runs frames until the condition holds, for replies that come over HTTP.
    public static void RunUntil(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(15))
        {
            EngineHost.Frame();
            Thread.Sleep(5);
        }
        Assert.True(condition());
    }
}
