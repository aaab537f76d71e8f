// The example plays Unity's part: it boots, builds the start scene, runs about 30 frames a second, turns the
// commands typed on stdin into input, and prints the log and the screen to stdout.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GME;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    // Commands wait until the start scene has run its first frames and opened the login view.
    private static float waitUntil = 0.1f;

    public static void Main()
    {
        // The Chinese texts in the scene and in the language tips come out through this encoding.
        Console.OutputEncoding = Encoding.UTF8;
        // The folder name is fixed, so each run uses the same folder under the system temp
        // directory.
        EngineHost.Reset(Path.Combine(Path.GetTempPath(), "voiceroom-persistent"));
        // This runs ahead of Scene.Load, so these methods are called before any object of the
        // start scene exists.
        EngineHost.RunInitializeOnLoadMethods(typeof(TMGAutoLoader).Assembly);
        Scene.Load();
        // Filled by the reader thread and drained by the frame loop. The collection is
        // thread-safe, so neither side needs a lock.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Reading stdin on its own thread keeps frames running while no line arrives. IsBackground
        // keeps a blocked ReadLine from holding the process open after Main returns.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            // End of input turns into "quit", so a piped command file ends the program after its
            // last line.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        while (!EngineHost.QuitRequested)
        {
            // The order of the && matters. TryTake runs only after waitUntil has passed, so no
            // command is taken early. At most one command runs per frame, and a false from Run
            // leaves the loop.
            if (Time.time >= waitUntil && lines.TryTake(out string command) && !Run(command.Trim()))
            {
                break;
            }
            // A frame runs even when a command ran, so the command's effects show from this frame
            // on.
            EngineHost.Frame();
            // The sleep does not count the time the frame took, so the real rate is a little under
            // 30 per second.
            Thread.Sleep(33);
        }
    }

    // Runs one command; false ends the program.
    private static bool Run(string command)
    {
        // The command was trimmed, so lines of only spaces end here too, and nothing is echoed for
        // them.
        if (command == "")
        {
            return true;
        }
        Console.WriteLine("> " + command);
        // Empty entries are dropped, so words[0] always exists for a non-empty command.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest keeps the spaces inside the text after the second word: "type userIDInputField 12
        // 34" gives rest "12 34". With two words or fewer, rest is "".
        string rest = words.Length > 2 ? command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)[2] : "";
        try
        {
            switch (words[0])
            {
                case "show":
                    // Only a bare "show" prints the screen line.
                    if (words.Length == 1)
                    {
                        Console.WriteLine($"screen: fullScreen {Screen.fullScreen}, sleepTimeout {Screen.sleepTimeout}");
                    }
                    List<GameObject> active = EngineHost.ActiveObjects();
                    // With a name, only that object's subtree is printed; otherwise every active
                    // object with no parent is printed.
                    foreach (GameObject root in words.Length > 1 ? new[] { Find(words[1]) } : active.Where(go => go.transform.parent == null).ToArray())
                    {
                        Show(root.transform, "", active);
                    }
                    break;
                case "type":
                    // An object without an InputField gives a NullReferenceException, which the
                    // catch below prints.
                    Find(words[1]).GetComponent<InputField>().text = rest;
                    break;
                case "click":
                    EngineHost.Click(Find(words[1]));
                    break;
                case "select":
                    Dropdown dropdown = Find(words[1]).GetComponent<Dropdown>();
                    // On a locked dropdown the value is left as it is, with no message.
                    if (dropdown.interactable)
                    {
                        dropdown.value = int.Parse(words[2]);
                    }
                    break;
                case "press":
                    EngineHost.Press(Find(words[1]));
                    break;
                case "release":
                    EngineHost.Release(Find(words[1]));
                    break;
                case "key":
                    // Names are parsed case-insensitively, and an unknown name throws
                    // ArgumentException. A bare "key" gives an empty array, so keys[^1] throws
                    // IndexOutOfRangeException; both exceptions are caught below.
                    KeyCode[] keys = words.Skip(1).Select(key => Enum.Parse<KeyCode>(key, true)).ToArray();
                    EngineHost.SetKeys(keys, keys[^1]);
                    break;
                case "focus":
                    // Any word other than "on" counts as off.
                    EngineHost.Focus(words[1] == "on");
                    break;
                case "move":
                    // With no local player, LocalPlayer is null and the resulting
                    // NullReferenceException is caught.
                    NetworkManager.Singleton.LocalPlayer.transform.position = new Vector3(float.Parse(words[1]), 0, float.Parse(words[2]));
                    break;
                case "peer":
                    // Splitting into at most four parts keeps the whole remainder, spaces
                    // included, as one argument, so JSON with spaces survives. "peer 7 exit" has
                    // no fourth part, so FirstOrDefault gives null.
                    Peer(GMEPeer.Get(words[1]), words[2], command.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries).Skip(3).FirstOrDefault());
                    break;
                case "gme":
                    if (words.Length > 2 && words[1] == "refuse")
                    {
                        ITMGContext.RefuseEnterRoomCode = int.Parse(words[2]);
                    }
                    Console.WriteLine(ITMGContext.Describe());
                    break;
                case "disconnect":
                    NetworkManager.Singleton.DisconnectByServer();
                    break;
                case "wait":
                    waitUntil = Time.time + float.Parse(words[1]);
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("Commands: show [name], type NAME TEXT, click NAME, select NAME INDEX, press NAME, release NAME, key KEY..., focus on|off, move X Z, peer ID enter ROOM|exit|talk on|off|send JSON, gme, gme refuse CODE, disconnect, wait SECONDS, quit");
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is NullReferenceException)
        {
            Console.WriteLine($"cannot run '{command}': {e.Message}");
        }
        return true;
    }

    private static void Peer(GMEPeer peer, string action, string argument)
    {
        // An unknown action does nothing and prints nothing.
        switch (action)
        {
            case "enter":
                peer.EnterRoom(argument);
                break;
            case "exit":
                peer.ExitRoom();
                break;
            case "talk":
                peer.Talk(argument == "on");
                break;
            case "send":
                peer.Send(argument);
                break;
        }
    }

    private static GameObject Find(string name)
    {
        // A null result becomes an ArgumentException, which the filter in Run catches, so a wrong
        // name only prints a message.
        return GameObject.Find(name) ?? throw new ArgumentException($"no active object {name}");
    }

    // One line for each active object, with its UI state.
    private static void Show(Transform transform, string indent, List<GameObject> active)
    {
        GameObject go = transform.gameObject;
        StringBuilder line = new StringBuilder(indent + go.name);
        Selectable selectable = go.GetComponent<Selectable>();
        if (go.GetComponent<Text>() is Text text)
        {
            line.Append($" text=\"{text.text}\"");
        }
        if (go.GetComponent<InputField>() is InputField input)
        {
            line.Append($" input=\"{input.text}\"");
        }
        if (go.GetComponent<Toggle>() is Toggle toggle)
        {
            line.Append(toggle.isOn ? " toggle=on" : " toggle=off");
        }
        if (go.GetComponent<Dropdown>() is Dropdown dropdown)
        {
            line.Append($" dropdown={dropdown.value} options=[{string.Join(" | ", dropdown.options.Select(option => option.text))}]");
        }
        if (go.GetComponent<Button>() != null)
        {
            line.Append(" button");
        }
        // "(locked)" appears only for Selectables that are not interactable.
        if (selectable != null && !selectable.interactable)
        {
            line.Append(" (locked)");
        }
        if (go.GetComponent<AudioSource>() is AudioSource audio)
        {
            line.Append(audio.isPlaying ? " audio=playing" : " audio=paused");
        }
        // The ?. skips objects with no Image as well as Images with no sprite.
        if (go.GetComponent<Image>()?.sprite is Sprite sprite)
        {
            line.Append($" sprite={sprite.name}");
        }
        // The position is printed only when it is not the origin.
        if (transform.position.x != 0 || transform.position.y != 0 || transform.position.z != 0)
        {
            line.Append($" at {transform.position}");
        }
        Console.WriteLine(line);
        // Children are looked up in the active list, so an inactive child and its whole subtree
        // are left out. Each level adds two spaces of indent.
        foreach (GameObject child in active.Where(candidate => candidate.transform.parent == transform))
        {
            Show(child.transform, indent + "  ", active);
        }
    }
}
