using System;
using System.Collections;
using System.Collections.Generic;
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
        RestoreStatics();
        Device.OpenedUrls.Clear();
        Ads.NoFill = false;
        Store.Pays = false;
        // The ad SDK's singleton would otherwise keep the handlers of earlier runs' managers.
        typeof(GoogleMobileAds.Api.RewardBasedVideoAd).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        string folder = Path.Combine(Path.GetTempPath(), "holdem-test-" + Guid.NewGuid().ToString("N"));
        Host.Program.Start(folder, server);
        Steps(3);
    }

    static Dictionary<FieldInfo, object> initialStatics;

    /// <summary>Puts every static field of the game's own classes back to its value at the first
    /// start, as a new launch of the app would have it.</summary>
    static void RestoreStatics()
    {
        bool first = initialStatics == null;
        if (first) initialStatics = new Dictionary<FieldInfo, object>();
        foreach (var type in typeof(Game).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters) continue;
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsLiteral || f.IsInitOnly) continue;
                if (first) initialStatics[f] = Copy(f.GetValue(null));
                else f.SetValue(null, Copy(initialStatics[f]));
            }
        }
    }

    static object Copy(object v)
    {
        if (v is Array a) return a.Clone();
        if ((v is IList || v is IDictionary) && v.GetType().IsGenericType) return Activator.CreateInstance(v.GetType(), v);
        return v;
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
