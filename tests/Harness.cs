using System;
using System.Collections;
using System.IO;
using System.Reflection;
using EngineStandIn;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does, on a fresh device, and steps its frames at once.</summary>
static class Harness
{
    public const float Frame = 1 / 30f;

    /// <summary>A new device (empty data folder, no server unless given), the lobby loaded and started.</summary>
    public static void StartLobby(string server = "127.0.0.2")
    {
        Runtime.Reset();
        Device.OpenedUrls.Clear();
        Ads.NoFill = false;
        Store.Pays = false;
        typeof(SceneStack).GetField("sceneNames", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new System.Collections.Generic.List<string>());
        SceneStack.initialSceneSet = false;
        string folder = Path.Combine(Path.GetTempPath(), "holdem-test-" + Guid.NewGuid().ToString("N"));
        Host.Program.Start(folder, server);
        Steps(3);
    }

    public static void Steps(int frames)
    {
        for (int i = 0; i < frames; i++) Runtime.Step(Frame);
    }

    public static void Run(float seconds) => Runtime.Run(seconds, Frame);

    /// <summary>Runs a host command script (tap, drag, type) frame by frame.</summary>
    public static void Do(IEnumerator command)
    {
        while (command.MoveNext()) Runtime.Step(Frame);
        Runtime.Step(Frame);
    }

    public static void Tap(string name)
    {
        Assert.True(Host.Commands.Find(name) != null, "nothing to tap named " + name);
        Do(Host.Commands.Tap(name));
    }

    public static string Look() => Host.Commands.Look();

    public static T Find<T>() where T : Component
    {
        foreach (var go in Runtime.AllObjects())
            if (go.activeInHierarchy && go.GetComponent<T>() != null) return go.GetComponent<T>();
        return null;
    }

    public static void NoErrors()
    {
        Assert.True(Runtime.Errors.Count == 0, Runtime.Errors.Count == 0 ? "" : Runtime.Errors[0].ToString());
    }
}
