/*
 * Checks IRDSStatistics' start countdown with startCounterTime 3. StartTheRace raises
 * onStartingInitialCount at once and then raises onInitialCounting with positive counts at t0,
 * t0+1 and t0+2, with canRace still false at each of them. At t0+3 it raises onRaceStart, sets
 * canRace, and raceStartTime equals that time.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CountdownTests
{
    [Fact]
    public void CountdownFiresASecondApartThenStartsTheRace()
    {
        Engine.Reset();
        IRDSStatistics statistics = null;
        Engine.Load(() =>
        {
            GameObject root = new GameObject("IRDS");
            root.AddComponent<IRDSManager>();
            statistics = root.AddComponent<IRDSStatistics>();
            statistics.startCounterTime = 3;
        });
        Engine.Frame();

        float startingAt = -1, raceStartAt = -1;
        List<float> counts = new List<float>();
        List<bool> canRaceWhileCounting = new List<bool>();
        statistics.onStartingInitialCount += () => startingAt = Time.time;
        // Only positive counts are recorded, each with the value canRace had at that moment.
        statistics.onInitialCounting += i => { if (i > 0) { counts.Add(Time.time); canRaceWhileCounting.Add(IRDSStatistics.canRace); } };
        statistics.onRaceStart += () => raceStartAt = Time.time;

        float t0 = Time.time;
        statistics.StartTheRace();
        // Runs to just before and then just past the 3 s mark, so canRace is checked on both sides
        // of it.
        Engine.Run(2.9f);
        Assert.False(IRDSStatistics.canRace);
        Engine.Run(0.2f);

        Assert.Equal(t0, startingAt);
        Assert.Equal(3, counts.Count);
        for (int i = 0; i < 3; i++)
            Assert.Equal(t0 + i, counts[i], 2);
        Assert.DoesNotContain(true, canRaceWhileCounting);
        Assert.True(IRDSStatistics.canRace);
        Assert.Equal(t0 + 3, raceStartAt, 2);
        Assert.Equal(raceStartAt, IRDSStatistics.raceStartTime);
    }
}
