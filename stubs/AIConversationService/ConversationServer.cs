// Stand-in for the AI conversation HTTP service that AIConversation calls. It keeps the conversation tasks in
// memory; no AI runs here (the robot is played by the example's `peer` commands).
// Usage: AIConversationService ADDRESS PORT (a loopback address).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public class ConversationServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, string> tasks = new Dictionary<string, string>();

    public static void Main(string[] args)
    {
        ConversationServer server = new ConversationServer();
        server.Start(args[0], int.Parse(args[1]));
        Console.WriteLine($"AIConversationService listening on http://{args[0]}:{args[1]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start(string address, int port)
    {
        listener.Prefixes.Add($"http://{address}:{port}/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] reply = Encoding.UTF8.GetBytes(Handle(body));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }

    // Answers one request: {"Response":{...,"RequestId":…,"Error":{"Code":"","Message":""}}}, with Code set on
    // failure.
    public string Handle(string body)
    {
        JsonObject request;
        try
        {
            request = JsonNode.Parse(body) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            request = new JsonObject();
        }
        string action = Text(request["Action"]);
        string requestId = Text(request["RequestId"]);
        JsonObject response = new JsonObject { ["RequestId"] = requestId };
        string code = "";
        string message = "";
        lock (tasks)
        {
            if (action == "StartAIConversationForDemo")
            {
                string roomId = Text(request["RoomId"]);
                string targetUserId = Text(request["AgentConfig"]?["TargetUserId"]);
                if (roomId == "" || targetUserId == "" || Text(request["UserSig"]) == "")
                {
                    code = "MissingParameter";
                    message = "RoomId, UserSig and AgentConfig.TargetUserId are required";
                }
                else
                {
                    string taskId = Guid.NewGuid().ToString("N");
                    tasks[taskId] = roomId;
                    response["TaskId"] = taskId;
                    message = $"TaskId={taskId} RoomId={roomId} TargetUserId={targetUserId} Role={request["Role"]}";
                }
            }
            else if (action == "StopAIConversationForDemo")
            {
                string taskId = Text(request["TaskId"]);
                if (!tasks.Remove(taskId))
                {
                    code = "TaskNotFound";
                    message = $"no running task {taskId}";
                }
                else
                {
                    message = $"TaskId={taskId}";
                }
            }
            else
            {
                code = "UnsupportedAction";
                message = $"unknown Action {action}";
            }
        }
        Console.WriteLine($"{action} {(code == "" ? "ok" : "error " + code)}: {message}");
        response["Error"] = new JsonObject { ["Code"] = code, ["Message"] = code == "" ? "" : message };
        return new JsonObject { ["Response"] = response }.ToJsonString();
    }

    private static string Text(JsonNode node)
    {
        return node is JsonValue value && value.TryGetValue(out string text) ? text : "";
    }
}
