using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on: the pools, the competency counts and the noise map.</summary>
public class RuleTests
{
    [Fact]
    public void Pools_HandOutLockCloseAndTakeBack()
    {
        using var play = new Play(debug: false);
        bool ready = false;
        var pools = play.Scene.PoolManager;
        pools.OnPoolingReady += () => ready = true;
        Assert.True(play.RunUntil(() => ready, 20));

        // Nothing once every object is locked.
        foreach (var _ in pools.GetPool(PoolName.Shapes).Objects) pools.GetPoolable(PoolName.Shapes, float.MaxValue).Lock();
        Assert.Null(pools.GetPoolable(PoolName.Shapes, float.MaxValue));

        // Once all are out, the unlocked one handed out longest ago comes again.
        var first = pools.GetPoolable(PoolName.Ability, float.MaxValue);
        play.Scene.Run(1);
        for (int i = 1; i < pools.GetPool(PoolName.Ability).Count; i++) Assert.NotSame(first, pools.GetPoolable(PoolName.Ability, float.MaxValue));
        Assert.Same(first, pools.GetPoolable(PoolName.Ability, float.MaxValue));

        // A closed pool takes back what is out, locked or not, and hands out nothing more.
        int pushedBack = 0;
        var locked = pools.GetPoolable(PoolName.Color, float.MaxValue);
        locked.Lock();
        var unlocked = pools.GetPoolable(PoolName.Color, float.MaxValue);
        locked.OnPushBacktoPool += () => pushedBack++;
        unlocked.OnPushBacktoPool += () => pushedBack++;
        pools.GetPool(PoolName.Color).Close(true, true);
        Assert.Equal(2, pushedBack);
        Assert.False(locked.GameObject.activeSelf || unlocked.GameObject.activeSelf);
        Assert.Null(pools.GetPoolable(PoolName.Color, float.MaxValue));

        // An object goes back by itself when its lifetime runs out.
        var timed = pools.GetPoolable(PoolName.Audio, 0.5f);
        play.Scene.Run(20);
        Assert.True(timed.GameObject.activeSelf);
        play.Scene.Run(10);
        Assert.False(timed.GameObject.activeSelf);
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void Competencies_CountOnlyLivePickupsOfTheirOwn()
    {
        using var play = new Play(debug: true);
        var changes = new List<(AICompetencies, int, int)>();
        AI.Events.OnCompetencyStateChange += (c, o, n) => changes.Add((c, o, n));

        Play.Pickups(AICompetencies.Shapes, 2);
        Play.Pickups((AICompetencies)0, 5);
        Assert.Empty(changes);
        Play.Pickups(AICompetencies.Shapes, 1);
        Assert.Equal((AICompetencies.Shapes, 0, 1), Assert.Single(changes));

        Play.Pickups(AICompetencies.Shapes, 9);
        Play.Pickups(AICompetencies.Shapes, 3);
        Assert.Equal(4, changes.Count);
        Assert.Equal(4, AI.CompetencyManager.Competencies[AICompetencies.Shapes].State);
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void NoiseMap_IsSeededAndJoinsTheNeighbouringChunks()
    {
        float[,] Map(int seed, Vector2 offset) => GeneratedNoise.GenerateNoiseMap(100, 100, seed, 25, 4, 0.5f, 2, offset);
        var map = Map(7, Vector2.zero);
        Assert.Equal(map, Map(7, Vector2.zero));
        Assert.NotEqual(map, Map(8, Vector2.zero));

        // Chunks are 99 apart, so the edge cells of neighbours sample the same noise.
        var east = Map(7, new Vector2(99, 0));
        var north = Map(7, new Vector2(0, 99));
        for (int i = 0; i < 100; i++)
        {
            Assert.Equal(map[99, i], east[0, i]);
            Assert.Equal(map[i, 0], north[i, 99]);
        }
    }
}
