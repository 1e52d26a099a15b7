using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DG.Tweening;
using PurrNet;
using Steamworks;
using TinyGiantStudio.Text;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: registers the scenes, loads the first one and turns typed commands into
/// input, peers' actions and steps of the loop.
/// </summary>
public static class Game
{
    public static Scenes scenes;
    static ushort nextRemotePlayer = 10;

    /// <summary>Starts a new game: "--scene MainScene" starts there, "--local-test" sets Boot.localTestMode.</summary>
    public static void Start(params string[] args)
    {
        Engine.Reset();
        SteamPeers.Reset();
        NetworkManager.ResetStandIn();
        DOTween.KillAll();
        scenes = new Scenes { localTestMode = args.Contains("--local-test") };
        Engine.RegisterScene("BootStrap", scenes.BuildBootStrap);
        Engine.RegisterScene("MainScene", scenes.BuildMainScene);
        int i = Array.IndexOf(args, "--scene");
        Engine.LoadSceneNow(i >= 0 && i + 1 < args.Length ? args[i + 1] : "BootStrap");
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static GameObject Find(string name) => Engine.Find(name) ?? throw new ArgumentException($"no object '{name}'");

    /// <summary>Runs one command line; see README for the list.</summary>
    public static void Exec(string line)
    {
        var hash = line.IndexOf('#');
        var words = (hash >= 0 ? line.Substring(0, hash) : line).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        Console.WriteLine("> " + string.Join(' ', words));
        try
        {
            // The player sees the first frame, and every due Start has run, before a command reaches the game;
            // a peer is another machine and may act before it.
            if (words[0] != "peer" && Time.time == 0f)
                Engine.Step();
            Engine.RunStarts();
            Run(words);
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine("? " + e.Message);
        }
    }

    static void Run(string[] w)
    {
        switch (w[0])
        {
            case "wait":
                Engine.Run(F(w[1]));
                break;
            case "key":
                Keyboard.current[w[1]].Set(w[2] == "down");
                break;
            case "press":
                Keyboard.current[w[1]].Set(true);
                Engine.Step();
                Keyboard.current[w[1]].Set(false);
                break;
            case "mouse":
                var button = w[1] == "left" ? Mouse.current.leftButton : w[1] == "right" ? Mouse.current.rightButton : Mouse.current.middleButton;
                button.Set(w[2] == "down");
                break;
            case "move":
                Mouse.current.delta.value = new Vector2(F(w[1]), F(w[2]));
                break;
            case "scroll":
                Mouse.current.scroll.value = new Vector2(0, F(w[1]));
                break;
            case "click":
                Find(w[1]).SendMessage("OnMouseDown");
                break;
            case "button":
                Find(w[1]).GetComponent<Button>().onClick.Invoke();
                break;
            case "slider":
                Find(w[1]).GetComponent<Slider>().value = F(w[2]);
                break;
            case "type":
                var field = Find(w[1]).GetComponent<TMP_InputField>();
                field.text = string.Join(' ', w.Skip(2));
                field.onEndEdit.Invoke(field.text);
                break;
            case "peer":
                Peer(w);
                break;
            case "spawn":
                Spawn(w);
                break;
            case "dump":
                foreach (var go in w.Length > 1 ? new[] { Find(w[1]) } : Engine.SceneObjects().Where(o => o.transform.parent == null))
                    Dump(go, "");
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                throw new ArgumentException($"unknown command '{w[0]}'");
        }
    }

    static void Peer(string[] w)
    {
        switch (w[1])
        {
            case "join": SteamPeers.Join(w[2]); break;
            case "ready": SteamPeers.ToggleReady(w[2]); break;
            case "invite": SteamPeers.Invite(w[2]); break;
            case "host": SteamPeers.Host(w[2], ulong.Parse(w[3])); break;
            default: throw new ArgumentException($"unknown peer action '{w[1]}'");
        }
    }

    /// <summary>Objects another peer made, arriving over the network owned by that peer.</summary>
    static void Spawn(string[] w)
    {
        if (w[1] == "map")
        {
            Own(UnityEngine.Object.Instantiate(scenes.mapPrefab), new PlayerID(1));
            return;
        }
        var position = w.Length > 5 ? new Vector3(F(w[3]), F(w[4]), F(w[5])) : new Vector3(0, 0.9f, 3);
        var player = UnityEngine.Object.Instantiate(scenes.playerPrefab, position, Quaternion.identity);
        Own(player, new PlayerID(nextRemotePlayer++));
        player.netIdentity.playerName.value = w.Length > 2 ? w[2] : "Guest";
    }

    static void Own(Component root, PlayerID owner)
    {
        foreach (var identity in root.GetComponentsInChildren<NetworkIdentity>())
            identity.GiveOwnership(owner);
    }

    // ---- dump ----

    static void Dump(GameObject go, string indent)
    {
        var rotation = go.transform.rotation;
        var sb = new StringBuilder($"{indent}{go.name}{(go.activeSelf ? "" : " (inactive)")} {go.transform.position}{(rotation.w > 0.9999f ? "" : " rot " + rotation)}");
        foreach (var c in go.GetComponents<Component>())
        {
            var state = Describe(c);
            if (state != null)
                sb.Append($" [{c.GetType().Name} {state}]");
        }
        Console.WriteLine(sb);
        foreach (Transform child in go.transform)
            Dump(child.gameObject, indent + "  ");
    }

    static string Describe(Component c) => c switch
    {
        TMP_InputField f => $"'{f.text}'",
        TMP_Text t => $"'{t.text}'",
        Modular3DText t => $"'{t.Text}' {t.Material?.name}",
        Image i => $"fill {i.fillAmount:0.##}{(i.enabled ? "" : " off")}",
        Slider s => $"{s.value:0.###}",
        Canvas cv => cv.enabled ? "on" : "off",
        BoxCollider b => $"size {b.size}{(b.enabled ? "" : " off")}",
        Rigidbody r => $"mass {r.mass:0.##} v {r.linearVelocity}{(r.isKinematic ? " kinematic" : "")}",
        Animator a => $"{a.GetCurrentAnimatorClipInfo(0)[0].clip.name} speed {a.GetFloat("speed"):0.##} {string.Join(' ', new[] { "inAir", "hammer", "drill", "saw" }.Where(a.GetBool))}{(a.enabled ? "" : " off")}",
        LineRenderer l => $"points {l.positionCount}",
        Health h => $"{h.health:0.#}",
        PlayerNet p => $"name '{p.playerName.value}' owner {p.owner}",
        BuildingItem b => $"{b.buildingMaterial}{(b.isStatic ? " static" : "")} scale {b.tartgetScale.value:0.##}",
        Nail n => $"{n.connectedBuildings?.FirstOrDefault()?.name}-{n.connectedBuildings?.LastOrDefault()?.name}",
        HingeJoint j => $"to {j.connectedBody?.name}",
        CinemachineBasicMultiChannelPerlin p => $"amplitude {p.AmplitudeGain:0.###} frequency {p.FrequencyGain:0.###}",
        CinemachineCamera cam => $"priority {cam.Priority}",
        _ => null,
    };
}
