/*
 * Checks the networked side of the voice room: the client and owned player made on login, teardown
 * when the server drops the client, a client that cannot start without its transport, owner
 * movement, and the range circle drawn around the NPC.
 */
using System.Reflection;
using GME;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void VoiceRoomConnectsAndTheServerDroppingTheClientReturnsToLogin()
    {
        World.Start();
        World.Login("10001");
        GameObject player = NetworkManager.Singleton.LocalPlayer;
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.True(player.GetComponent<GMEAiNpcController>().IsOwner);

        NetworkManager.Singleton.DisconnectByServer();
        EngineHost.Frames(2);

        Assert.Null(ITMGContext.GetInstance().RoomId);
        Assert.NotNull(World.Find("LoginSceneUI(Clone)"));
        Assert.False(NetworkManager.Singleton.IsClient);
        // Unity's overloaded equality treats a destroyed object as null, which Assert.Null,
        // comparing plain references, would not.
        Assert.True(player == null);

        // Only the new view's manager is left listening for disconnects.
        World.Login("10001");
        // The event's private backing field is read by reflection to count its handlers.
        System.Delegate handlers = (System.Delegate)typeof(NetworkManager).GetField("OnClientDisconnectCallback", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(NetworkManager.Singleton);
        Assert.Single(handlers.GetInvocationList());
    }

    [Fact]
    public void WithoutClientSecretsTheClientCannotStartAndTheViewExits()
    {
        // No frames run at start, so the transport can be removed before the first frame.
        World.Start(frames: 0);
        World.Get<UnityTransportSecure>("NetworkManager").unityTransport = null;
        EngineHost.Frames(2);
        World.Login("10001");

        Assert.False(NetworkManager.Singleton.IsClient);
        Assert.Null(ITMGContext.GetInstance().RoomId);
        Assert.Null(World.Find("HomeSceneUI(Clone)"));
        // The failed start leaves no warning text on the login view.
        Assert.Equal("", World.Get<Text>("warningLabel").text);
    }

    [Fact]
    public void TheOwnersOwnMovesStand()
    {
        World.Start();
        World.Login("10001");
        Transform player = NetworkManager.Singleton.LocalPlayer.transform;

        player.position = new Vector3(3, 0, 4);
        // Two frames later, the position set by the owner still holds.
        EngineHost.Frames(2);

        Assert.Equal(3, player.position.x);
        Assert.Equal(4, player.position.z);
    }

    [Fact]
    public void RangeCircleFollowsTheNpcAndHidesOnSettings()
    {
        World.Start();
        GameObject npc = World.Find("AINpc");
        GameObject circle = World.Find("RangeCircle(Clone)");
        Assert.Equal(0, npc.transform.position.y);
        // The circle sits 0.5 above the NPC, is scaled to 1.32 and is turned 90 degrees about x;
        // the extra argument compares to 3 decimal places.
        Assert.Equal(0.5f, circle.transform.position.y);
        Assert.Equal(1.32f, circle.transform.localScale.x, 3);
        Assert.Equal(90, circle.transform.eulerAngles.x, 3);

        npc.transform.position = new Vector3(1, 0, 2);
        EngineHost.Frame();
        Assert.Equal(1, circle.transform.position.x);
        World.Login("10001");
        World.Click("Btn_Setting");
        EngineHost.Frame();
        World.Click("btn_ai_range_off");
        EngineHost.Frame();
        Assert.False(circle.activeSelf);
        World.Click("btn_ai_range_on");
        EngineHost.Frame();
        Assert.True(circle.activeSelf);

        // Destroying the NPC also removes the circle within one frame.
        Object.Destroy(npc);
        EngineHost.Frame();
        Assert.True(circle == null);
    }
}
