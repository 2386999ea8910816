using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the scene that the start builds and keeps what the game logs.</summary>
public sealed class Play : IDisposable
{
    public readonly Scene Scene;
    public readonly List<string> Logs = new(), Exceptions = new();

    /// <summary>With debug, the game starts as soon as the pools are ready; autoPickups keeps AIDebug's timer.</summary>
    public Play(bool debug, bool autoPickups = false)
    {
        Application.logMessageReceived += OnLog;
        Scene = Scene.Build(debug);
        if (debug && !autoPickups) Scene.AIDebug.AutoFirePickupEventDuration = 0;
        if (debug) Assert.True(RunUntil(() => Logs.Contains("Game Started !"), 20));
    }

    void OnLog(string message, string stackTrace, LogType type) => (type == LogType.Exception ? Exceptions : Logs).Add(message);

    public void Dispose() => Application.logMessageReceived -= OnLog;

    /// <summary>Runs frames, pressing the keys on each, until done.</summary>
    public bool RunUntil(Func<bool> done, int maxFrames, params KeyCode[] keys)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Scene.Run(1, keys);
        return done();
    }

    public static void Pickups(AICompetencies competency, int count)
    {
        for (int i = 0; i < count; i++) AI.Events.Fire_OnItemPickup(competency);
    }

    public Transform Player => Scene.Character.transform;

    public PoolableObject ItemAt(int x, int y)
    {
        var chunk = Scene.CoolGrid.GetChunkFromPos(x, y, out var corner);
        return chunk.Items[(int)(x - corner.x), (int)(y - corner.y)];
    }

    public int ItemsIn(int minX, int maxX, int minY, int maxY) =>
        Enumerable.Range(minX, maxX - minX).Sum(x => Enumerable.Range(minY, maxY - minY).Count(y => ItemAt(x, y) != null));
}
