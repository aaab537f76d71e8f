/*
 * xUnit tests that drive the simulated world through the AI NPC feature: logging in, moving the
 * local player into and out of the NPC's area, and stepping frames, then checking the extra voice
 * context, the chat panel's texts and the captured console log. One ConversationServer on a free
 * loopback port is shared by every test through a static field, and each test instance points
 * AI_CONVERSATION_URL at it and redirects Console output into a StringWriter. Waits on
 * asynchronous work poll that log with World.RunUntil until an expected line appears. Dispose puts
 * back the console and clears the variable.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GME;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AiTests : IDisposable
{
    /// <summary>
    /// Static, so the server is started once for the class; the constructor still re-sets the
    /// variable each time because some tests overwrite it with an unreachable address.
    /// </summary>
    private static readonly string ServiceUrl = StartService();
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter stdout = Console.Out;

    public AiTests()
    {
        Environment.SetEnvironmentVariable("AI_CONVERSATION_URL", ServiceUrl);
        // Every console write goes through one lock, since the code under test may write from more
        // than one thread while the test reads the buffer.
        Console.SetOut(TextWriter.Synchronized(log));
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Environment.SetEnvironmentVariable("AI_CONVERSATION_URL", null);
    }

    private static string StartService()
    {
        // Binding port 0 lets the OS choose a free port; the probe is stopped right away so
        // ConversationServer can bind the same number.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        new ConversationServer().Start("127.0.0.1", port);
        return $"http://127.0.0.1:{port}/";
    }

    /// <summary>
    /// The first extra voice context, the one the tests expect to hold the AI room.
    /// </summary>
    private static ITMGContext Sub => ITMGContext.SubInstances[0];

    private static string Title => World.Get<Text>("AIChatTitle").text;

    private static string Content => World.Get<Text>("AIChatContent").text;

    // Logs in as 10001 and walks into the AI NPC's area.
    private static void EnterArea(string aiScene = "")
    {
        World.Start();
        UserConfig.SetAIScene(aiScene);
        World.Login("10001");
        // A spot inside the NPC's area; the two frames let the scene react before callers assert.
        NetworkManager.Singleton.LocalPlayer.transform.position = new Vector3(18, 0, 13);
        EngineHost.Frames(2);
    }

    [Fact]
    public void EnteringTheAreaMovesVoiceToTheAiRoomAndStartsTheConversation()
    {
        EnterArea("ai_scene_libai");

        Assert.NotNull(World.Find("Panel_AI_Chat"));
        Assert.StartsWith("AI_NPC_10001_", Sub.RoomId);
        Assert.False(ITMGContext.GetInstance().GetAudioCtrl().IsSpeakerEnabled);
        Assert.True(Sub.GetAudioCtrl().IsSpeakerEnabled);
        Assert.False(Sub.GetAudioCtrl().IsMicEnabled);
        Assert.True(Sub.GetAudioCtrl().IsEnableSpatializer());
        Assert.Equal("30", Sub.AdvanceParams["SetSpatializerAttenuationCurve"]);
        Assert.Equal(500, Sub.GetRoom().SpatializerRecvRange);
        Assert.Equal("AI 聆听中 ...", Title);
        World.RunUntil(() => log.ToString().Contains("对话启动成功"));
        Assert.Contains($"RoomId={Sub.RoomId} TargetUserId=10001 Role=1002", log.ToString());
    }

    [Fact]
    public void StartFailuresShowInTheChatView()
    {
        // Set after the constructor, so the start request to this loopback address fails and the
        // chat view shows NETWORK_ERROR.
        Environment.SetEnvironmentVariable("AI_CONVERSATION_URL", "http://127.0.0.1:1/");
        EnterArea();
        World.RunUntil(() => Content != "");
        Assert.StartsWith("AI robot 启动失败: code:NETWORK_ERROR - message:", Content);

        // Leaves the area, then re-enters with a refusal code set on ITMGContext, so entering the
        // AI room fails and the title shows the connection failure.
        NetworkManager.Singleton.LocalPlayer.transform.position = Vector3.zero;
        EngineHost.Frames(2);
        ITMGContext.RefuseEnterRoomCode = 7015;
        NetworkManager.Singleton.LocalPlayer.transform.position = new Vector3(20, 0, 10);
        EngineHost.Frames(2);
        Assert.Equal("AI 连接失败！", Title);
    }

    [Fact]
    public void TheRobotIsPlacedAndShowsItsTalkAndSubtitles()
    {
        EnterArea();
        GMEPeer robot = GMEPeer.Get("robot_1");

        robot.EnterRoom(Sub.RoomId);
        EngineHost.Frame();
        Assert.Equal(new float[] { 1000, 2000, 0 }, Sub.GetRoom().OtherPositions["robot_1"]);
        robot.Talk(true);
        EngineHost.Frame();
        Assert.Equal("AI 讲话中 ...", Title);
        robot.Talk(false);
        EngineHost.Frame();
        Assert.Equal("AI 聆听中 ...", Title);

        // A type 10000 message with end true; the assertion expects its payload text to become the
        // chat content.
        robot.Send("{\"type\":10000,\"sender\":\"robot_1\",\"payload\":{\"text\":\"你好\",\"start_time_ms\":1766050000000,\"end_time_ms\":1766050001000,\"end\":true}}");
        EngineHost.Frame();
        Assert.Equal("你好", Content);
    }

    [Fact]
    public void TypedTextGoesToTheRobotAndTheInputClears()
    {
        EnterArea();
        GMEPeer robot = GMEPeer.Get("robot_1");
        robot.EnterRoom(Sub.RoomId);
        EngineHost.Frame();

        World.Get<InputField>("AIMessageInput").text = "hello";
        World.Click("Btn_Send");

        // Assert.Single also proves exactly one message reached the robot.
        AIChatViewController.AIConversationTextMsg sent = JsonUtility.FromJson<AIChatViewController.AIConversationTextMsg>(Assert.Single(robot.Received));
        Assert.Equal(20000, sent.type);
        Assert.Equal("10001", sent.sender);
        Assert.Equal(new[] { "robot_1" }, sent.receiver);
        Assert.Equal("hello", sent.payload.message);
        Assert.Equal("", World.Get<InputField>("AIMessageInput").text);
    }

    [Fact]
    public void WithNoContextNothingIsSentButTheInputClears()
    {
        // Joining through the button without moving leaves the player outside the area, so no AI
        // context exists when Btn_Send is clicked.
        World.Start();
        World.Get<InputField>("userIDInputField").text = "10001";
        World.Click("joinRoomBtn");
        EngineHost.Frame();

        World.Get<InputField>("AIMessageInput").text = "hello";
        World.Click("Btn_Send");

        Assert.Equal("", World.Get<InputField>("AIMessageInput").text);
        Assert.DoesNotContain("SendAIConversationData", ITMGContext.GetInstance().AdvanceParams.Keys);
    }

    [Fact]
    public void LeavingTheAreaRestoresTheMainVoiceAndStopsTheConversation()
    {
        EnterArea();
        World.RunUntil(() => log.ToString().Contains("对话启动成功"));

        NetworkManager.Singleton.LocalPlayer.transform.position = Vector3.zero;
        EngineHost.Frame();
        Assert.Null(World.Find("Panel_AI_Chat"));
        Assert.True(ITMGContext.GetInstance().GetAudioCtrl().IsSpeakerEnabled);
        Assert.False(Sub.GetAudioCtrl().IsSpeakerEnabled);
        // Leaving the area clears the AI room's id on the extra context.
        Assert.Null(Sub.RoomId);
        World.RunUntil(() => log.ToString().Contains("停止AI会话成功"));
        Assert.Contains("StopAIConversationForDemo ok", log.ToString());
    }

    [Fact]
    public void TheConversationStopsWhenThePlayerLeavesBeforeItStartsOrIsDespawned()
    {
        World.Start();
        World.Login("10001");
        Transform player = NetworkManager.Singleton.LocalPlayer.transform;
        // Enters and leaves within two frames, before the start can complete; the stop must still
        // be logged.
        player.position = new Vector3(20, 0, 10);
        EngineHost.Frame();
        player.position = Vector3.zero;
        EngineHost.Frame();
        World.RunUntil(() => log.ToString().Contains("StopAIConversationForDemo ok"));

        // Empties the captured log so the next wait can't match the stop line from the first
        // round.
        log.GetStringBuilder().Clear();
        player.position = new Vector3(20, 0, 10);
        World.RunUntil(() => log.ToString().Contains("对话启动成功"));
        // Despawning the local player ends the second conversation the same way leaving the area
        // does.
        NetworkManager.Singleton.DisconnectByServer();
        World.RunUntil(() => log.ToString().Contains("StopAIConversationForDemo ok"));
    }

    [Fact]
    public void WithoutTheChatPanelTheAiRoomIsStillEntered()
    {
        World.Start();
        World.Get<InputField>("userIDInputField").text = "10001";
        World.Click("joinRoomBtn");
        // The panel is deactivated before the frames run, so the AI room is entered with no chat
        // panel active.
        World.Find("Panel_AI_Chat").SetActive(false);
        EngineHost.Frames(3);

        NetworkManager.Singleton.LocalPlayer.transform.position = new Vector3(20, 0, 10);
        EngineHost.Frames(2);
        Assert.StartsWith("AI_NPC_10001_", Sub.RoomId);
    }

    [Fact]
    public void AFailedStopIsLogged()
    {
        EnterArea();
        World.RunUntil(() => log.ToString().Contains("对话启动成功"));
        // Redirected only after the start succeeded, so only the stop request fails.
        Environment.SetEnvironmentVariable("AI_CONVERSATION_URL", "http://127.0.0.1:1/");

        NetworkManager.Singleton.LocalPlayer.transform.position = Vector3.zero;
        World.RunUntil(() => log.ToString().Contains("停止AI启动失败: code:NETWORK_ERROR"));
    }

    [Fact]
    public void PositionAndSettingsReachTheAiRoom()
    {
        EnterArea();
        Transform player = NetworkManager.Singleton.LocalPlayer.transform;
        player.position = new Vector3(19.5f, 0, 12);
        EngineHost.Frame();
        // The expected values swap and scale the axes: world z 12 gives 1200 first and world x
        // 19.5 gives 1950 second.
        Assert.Equal(new float[] { 1200, 1950, 0 }, Sub.GetRoom().SelfPosition);

        // From the state set on entry (mic off, speaker on), Btn_Mic turns the AI room's mic on
        // and Btn_Speak its speaker off.
        World.Click("Btn_Mic");
        World.Click("Btn_Speak");
        Assert.True(Sub.GetAudioCtrl().IsMicEnabled);
        Assert.False(Sub.GetAudioCtrl().IsSpeakerEnabled);
    }
}
