using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-ins hold static state (clock, scenes, devices, Steam), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example program as a player would: its commands, its scenes, its peers.</summary>
public abstract class Play
{
    protected static void Do(params string[] lines)
    {
        foreach (var line in lines)
            Game.Exec(line);
    }

    protected static T Get<T>(string objectName) => Engine.Find(objectName).GetComponent<T>();
    protected static Boot Boot => UnityEngine.Object.FindObjectOfType<Boot>();
    protected static Player Me => Boot.playersFactory.myPlayer;

    protected static string Captured(params string[] lines) => Captured(() => Do(lines));

    protected static string Captured(Action act)
    {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            act();
        }
        finally
        {
            Console.SetOut(old);
        }
        return writer.ToString();
    }

    protected static void StartMenu()
    {
        Game.Start();
        Do("wait 0.5");
    }

    /// <summary>Menu, a friend, both ready, the countdown: MainScene as host.</summary>
    protected static void EnterMapAsHost()
    {
        StartMenu();
        Do("peer join Ann", "wait 0.1", "click Ready", "peer ready Ann", "wait 6");
    }

    /// <summary>MainScene alone in local test mode, the player spawned by the UI button.</summary>
    protected static void StartLocalMap()
    {
        Game.Start("--scene", "MainScene", "--local-test");
        Do("button Spawn", "wait 0.5");
    }

    protected static void GrabHammer() => Do("move 0 -300", "wait 0.1", "press e", "wait 0.1", "move 0 300", "wait 0.1");
    protected static void GrabSaw() => Do("move 0 -350", "wait 0.1", "press e", "wait 0.1", "move 0 350", "wait 0.1");
}
