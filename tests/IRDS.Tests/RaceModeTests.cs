/*
 * Plays each race mode of the example race scene and checks its outcome through navigation events,
 * per-car fields and the standings. Load forces a one-second countdown and returns IRDSManager's
 * car list, cops included; Standings refreshes and returns the ranked drivers. Tests hang per-car
 * handlers on OnRaceEnded or OnLapCompletedValue, or poll fields inside Engine.RunUntil, whose
 * boolean result reports whether the condition was met within the given time limit. The Contacts
 * component records which cars hit a car. Every test ends by requiring Engine.exceptionCount to be
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Each race mode in the example's race scene (its race-mode setting, or a small part of the set-up code):
// IRDSPlaceCars places the cars, the AI drives them, the navigation ends their race, IRDSStatistics ranks them.
public class RaceModeTests
{
    // The example's race scene with a one-second countdown; the cars as IRDSPlaceCars placed them (cops too)
    static IRDSCarControllerAI[] Load(RaceSettings settings)
    {
        // Writes into the caller's settings object before loading.
        settings.startCounterTime = 1;
        RaceScene.Load(settings);
        // Copied, so later changes to the manager's list do not change the array the test holds.
        return IRDSManager.Instance.OpponentsVar.ToArray();
    }

    static IRDSCarControllerAI[] Standings()
    {
        IRDSStatistics.ForceStandingsUpdate();
        return IRDSStatistics.Instance.GetAllDrivers();
    }

    // Records the cars that ran into this one
    class Contacts : MonoBehaviour
    {
        /// <summary>
        /// May hold null entries when the other collider's root has no car controller, as with the
        /// track.
        /// </summary>
        public List<IRDSCarControllerAI> by = new List<IRDSCarControllerAI>();
        /// <summary>
        /// Only the first contact point is read; the root transform is used so that a hit on a
        /// child collider of a car still names that car.
        /// </summary>
        void OnCollisionEnter(Collision hit) { by.Add(hit.contacts[0].otherCollider.transform.root.GetComponent<IRDSCarControllerAI>()); }
    }

    /// <summary>
    /// Sprint and an open track both cut the race to one lap whatever laps says. On the open track
    /// each car ends at the last waypoint still moving, then brakes to a stop.
    /// </summary>
    [Fact]
    public void SprintIsOneLapAndOnAnOpenTrackEndsAtTheLastWaypointWhereTheCarsBrakeToAStop()
    {
        Load(new RaceSettings { aiCars = 2, laps = 3, raceMode = IRDSManager.RaceModes.Sprint });
        Assert.Equal(1, IRDSStatistics.totalLaps);

        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 2, laps = 3, openTrack = true });
        Assert.Equal(1, IRDSStatistics.totalLaps);
        // Index of the last waypoint, where every car's race must end on the open track.
        int last = IRDSWPManager.Instance.waypointsSerialized.Count - 1;
        Dictionary<IRDSCarControllerAI, int> endedAt = new Dictionary<IRDSCarControllerAI, int>();
        Dictionary<IRDSCarControllerAI, float> speedAtEnd = new Dictionary<IRDSCarControllerAI, float>();
        foreach (IRDSCarControllerAI car in cars)
        {
            IRDSCarControllerAI c = car;
            // Records the waypoint and speed at the moment the race ends, before any braking.
            c.NavigateTWaypoints.OnRaceEnded += () => { endedAt[c] = c.NavigateTWaypoints.currentWaypointS; speedAtEnd[c] = c.GetCarSpeed(); };
        }
        Assert.True(Engine.RunUntil(() => cars.All(c => c.GetEndRace()), 70));
        Assert.All(cars, c => Assert.Equal(last, endedAt[c]));
        Assert.All(cars, c => Assert.Equal(1, c.NavigateTWaypoints.Lap));
        IRDSCarControllerAI[] standings = Standings();
        Assert.True(standings[0].GetTotalTime() <= standings[1].GetTotalTime());
        // Above 10 m/s at the end, so the race ends while the cars are moving. The 8 s that follow
        // must bring every car below 0.5 m/s.
        Assert.All(cars, c => Assert.True(speedAtEnd[c] > 10));

        Engine.Run(8);
        Assert.All(cars, c => Assert.True(c.GetCarSpeed() < 0.5f, c.GetDriverName() + " still at " + c.GetCarSpeed() + " m/s"));
        Assert.Equal(0, Engine.exceptionCount);
    }

    /// <summary>
    /// With three cars, the last car of each lap is out and stops, and the last man standing keeps
    /// driving.
    /// </summary>
    [Fact]
    public void LastManStandingTheLastCarOfEachLapIsOutAndStops()
    {
        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 3, laps = 5, raceMode = IRDSManager.RaceModes.LastManStanding });
        Assert.Equal(2, IRDSStatistics.totalLaps);  // a lap for each car but one
        List<IRDSCarControllerAI> lap1 = new List<IRDSCarControllerAI>();
        foreach (IRDSCarControllerAI car in cars)
        {
            IRDSCarControllerAI c = car;
            // Each car enters lap1 once: when it completes a lap, or in the handler below when its
            // race ends on lap 1.
            c.NavigateTWaypoints.OnLapCompletedValue += lap => lap1.Add(c);
            c.NavigateTWaypoints.OnRaceEnded += () => { if (c.NavigateTWaypoints.Lap == 1) lap1.Add(c); };
        }
        // The third car entered is the one whose race ended on lap 1 instead of completing it.
        Assert.True(Engine.RunUntil(() => lap1.Count == 3, 60));
        IRDSCarControllerAI outFirst = lap1[2];
        Assert.True(outFirst.GetEndRace());
        Assert.False(outFirst.enabled);           // CheckRaceStatus stopped it
        Assert.All(lap1.Take(2), c => Assert.False(c.GetEndRace()));

        Assert.True(Engine.RunUntil(() => cars.All(c => c.GetEndRace()), 60));
        IRDSCarControllerAI[] standings = Standings();
        Assert.Same(outFirst, standings[2]);
        Assert.True(standings[0].enabled);        // the last man standing drives on
        Assert.False(standings[1].enabled);
        // The second car out fell on lap 2, the final lap.
        Assert.Equal(2, standings[1].NavigateTWaypoints.Lap);
        Assert.True(standings[0].GetTotalTime() < standings[1].GetTotalTime());
        Assert.True(outFirst.GetCarSpeed() < 1f);
        Assert.Equal(0, Engine.exceptionCount);
    }

    /// <summary>
    /// By time: once the first car completes a lap, any car that has not completed it within
    /// lastManStandingCounterTime is out.
    /// </summary>
    [Fact]
    public void LastManStandingByTimeACarThatDoesNotCompleteTheLapInTheCounterTimeIsOut()
    {
        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 3, laps = 5, raceMode = IRDSManager.RaceModes.LastManStanding });
        // Set on both the level variables and the manager after loading, so the scene's running
        // values change.
        IRDSLevelLoadVariables.Instance.lastManStandingIsByTime = true;
        IRDSManager.Instance.lastManStandingIsByTime = true;
        IRDSManager.Instance.lastManStandingCounterTime = 0.1f;
        Dictionary<IRDSCarControllerAI, float> lapDone = new Dictionary<IRDSCarControllerAI, float>(), ended = new Dictionary<IRDSCarControllerAI, float>();
        foreach (IRDSCarControllerAI car in cars)
        {
            IRDSCarControllerAI c = car;
            c.NavigateTWaypoints.OnLapCompletedValue += lap => lapDone[c] = Time.time;
            c.NavigateTWaypoints.OnRaceEnded += () => ended[c] = Time.time;
        }
        // Waits until each of the three cars has either completed the lap or been put out.
        Assert.True(Engine.RunUntil(() => lapDone.Count + ended.Count == 3, 60));
        // The first lap completion opens the 0.1 s window.
        float first = lapDone.Values.Min();
        Assert.True(ended.Count > 0);
        foreach (IRDSCarControllerAI car in cars)
        {
            if (ended.ContainsKey(car))
            {
                // A car put out ends at first + 0.1 s, within ±0.03 s.
                Assert.InRange(ended[car], first + 0.1f - 0.03f, first + 0.1f + 0.03f);
                Assert.False(car.enabled);
            }
            else
                Assert.True(lapDone[car] <= first + 0.1f + 0.03f);
        }
        Assert.Equal(0, Engine.exceptionCount);
    }

    /// <summary>
    /// Checkpoint mode with a 6 s starting time and 4 s for each checkpoint. The AI runs out at 6
    /// s; the player, after one checkpoint, has 6 + 4 = 10 s and runs out at 10 s.
    /// </summary>
    [Fact]
    public void CheckPointsTheTimerCountsDownEachCheckpointAddsTimeAndWhenItRunsOutTheCarStops()
    {
        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 1, player = true, raceMode = IRDSManager.RaceModes.CheckPoints });
        IRDSManager.Instance.checkPointStartTime = 6;
        foreach (IRDSCheckPoints checkPoint in IRDSWPManager.Instance.checkPoints)
            checkPoint.checkPointExtraTime = 4;
        // the player holds the throttle key and does not steer (no auto-steering): straight along the first straight
        IRDSCarControllerAI player = cars.Single(c => c.IsPlayer), ai = cars.Single(c => !c.IsPlayer);
        player.autoSteering = false;
        // Throttle held with steering off, so the player goes straight along the first straight.
        Input.SetKey(KeyCode.UpArrow, true);
        // 1.1 s passes the one-second countdown.
        Engine.Run(1.1f);
        Assert.True(IRDSStatistics.canRace);
        Assert.Equal(0, player.currentCheckPoint);

        Assert.True(Engine.RunUntil(() => ai.GetEndRace(), 7));
        // The AI ends 6 s after the race start, within one decimal place.
        Assert.Equal(6, Time.time - IRDSStatistics.raceStartTime, 1);
        Assert.True(ai.checkPointTimeLeft <= 0);
        Assert.False(ai.enabled);                 // CheckRaceStatus stopped it
        Assert.Equal(10, player.checkPointTimer); // the checkpoint on the first straight
        Assert.Equal(1, player.currentCheckPoint);
        Assert.False(player.GetEndRace());
        // Its time left then is 10 − 6 = 4 s, within ±0.1.
        Assert.InRange(player.checkPointTimeLeft, 3.9f, 4.1f);

        Assert.True(Engine.RunUntil(() => player.GetEndRace(), 5));
        Assert.Equal(10, Time.time - IRDSStatistics.raceStartTime, 1);
        Assert.False(player.enabled);
        // When its time runs out, the player's car pilot is switched off as well as the
        // controller.
        Assert.False(player.GetCarInputs().carPilot);
        Assert.Equal(0, Engine.exceptionCount);

        // a lap at the wheel: each checkpoint's time is gained as the car's body reaches it (its front at the checkpoint,
        // its centre about 2.5 m before), not as its obstacle sensor, 2 to 62 m ahead, does
        player = PitAndSubTrackTests.LoadRace(new RaceSettings { aiCars = 0, raceMode = IRDSManager.RaceModes.CheckPoints }, out cars);
        PitAndSubTrackTests.StartEngine();
        List<float> before = new List<float>();
        // The clock starts at the start time; each rise of checkPointTimer marks the moment a
        // checkpoint's time was added.
        float clock = IRDSManager.Instance.checkPointStartTime;
        Engine.RunUntil(() =>
        {
            PitAndSubTrackTests.DriveOn(player);
            if (player.checkPointTimer > clock)
            {
                clock = player.checkPointTimer;
                // The car's position in the checkpoint's own frame, negated so that a car short of
                // the checkpoint gives a positive distance. before.Count picks the checkpoint, so
                // they must be reached in list order.
                before.Add(-IRDSWPManager.Instance.checkPoints[before.Count].transform.InverseTransformPoint(player.transform.position).z);
            }
            return before.Count == RaceModeScene.CheckPoints.Length;
        }, 60);
        Assert.Equal(RaceModeScene.CheckPoints.Length, before.Count);
        // 2 to 5 m short: the car's centre, not its obstacle sensor, triggers the time.
        Assert.All(before, d => Assert.InRange(d, 2f, 5f));
        Assert.Equal(0, Engine.exceptionCount);
    }

    [Fact]
    public void SpeedTrapTheSpeedAtEachCheckpointAddsPointsAndTheStandingsGoByPoints()
    {
        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 3, laps = 1, raceMode = IRDSManager.RaceModes.SpeedTrap });
        // Each car's list records every distinct value of speedTrapPoints, starting with its value
        // before the race.
        Dictionary<IRDSCarControllerAI, List<float>> points = cars.ToDictionary(c => c, c => new List<float>());
        Assert.True(Engine.RunUntil(() =>
        {
            foreach (IRDSCarControllerAI c in cars)
                if (points[c].Count == 0 || points[c].Last() != c.speedTrapPoints)
                    points[c].Add(c.speedTrapPoints);
            return cars.All(c => c.GetEndRace());
        }, 70));
        foreach (IRDSCarControllerAI car in cars)
        {
            // one step for each checkpoint, each the car's speed there
            Assert.Equal(RaceModeScene.CheckPoints.Length + 1, points[car].Count);
            for (int i = 1; i < points[car].Count; i++)
                Assert.InRange(points[car][i] - points[car][i - 1], 10, 70);
        }
        IRDSCarControllerAI[] standings = Standings();
        for (int i = 1; i < standings.Length; i++)
            Assert.True(standings[i - 1].speedTrapPoints >= standings[i].speedTrapPoints);
        Assert.Equal(0, Engine.exceptionCount);
    }

    /// <summary>
    /// The flag starts at its waypoint and every car hunts it. The first car to reach it carries
    /// it. A car that rams the carrier steals it, and whoever holds it at the end ranks first.
    /// </summary>
    [Fact]
    public void CaptureTheFlagTheFlagIsPickedUpStolenByRammingAndItsCarrierEndsFirst()
    {
        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 2, laps = 1, raceMode = IRDSManager.RaceModes.CaptureTheFlag });
        // Unity names an instantiated copy of an object named Flag "Flag(Clone)".
        GameObject flag = GameObject.Find("Flag(Clone)");
        Transform flagWaypoint = IRDSWPManager.Instance.waypointsSerialized[IRDSLevelLoadVariables.Instance.flagInitialWaypoint];
        // Within two decimal places of the flag's starting waypoint.
        Assert.Equal(0, (flag.transform.position - flagWaypoint.position).magnitude, 2);
        Assert.All(cars, c => Assert.True(c.copMode));                 // everybody hunts the flag
        Assert.Equal(2, Standings().Length);

        Assert.True(Engine.RunUntil(() => cars.Any(c => c.haveTheFlag), 10));
        IRDSCarControllerAI first = cars.Single(c => c.haveTheFlag);
        Assert.Same(first.transform, flag.transform.parent);
        Assert.False(first.copMode);
        // Parented to its carrier, with its collider off and the carrier out of cop mode while it
        // carries the flag.
        Assert.False(flag.GetComponent<Collider>().enabled);

        // the other car behind the carrier (held back until the carrier is ahead), then a slow carrier for it to ram
        IRDSCarControllerAI other = cars.Single(c => c != first);
        // The chaser is held to speed 3 until first.Position drops more than 10 below
        // other.Position.
        other.speedOverride = 3;
        Assert.True(Engine.RunUntil(() => first.Position < other.Position - 10, 20));
        other.speedOverride = 0;
        // The chaser is released (0 clears the override) and the carrier slowed to 5, so the
        // chaser catches and rams it.
        first.speedOverride = 5;
        Assert.True(Engine.RunUntil(() => !first.haveTheFlag, 30));
        first.speedOverride = 0;
        // Single: exactly one car holds the flag after the theft, and the loser is back in cop
        // mode.
        IRDSCarControllerAI thief = cars.Single(c => c.haveTheFlag);
        Assert.Same(thief.transform, flag.transform.parent);
        Assert.True(first.copMode);
        Assert.False(thief.copMode);

        Assert.True(Engine.RunUntil(() => cars.All(c => c.GetEndRace()), 70));
        IRDSCarControllerAI carrier = cars.Single(c => c.haveTheFlag);
        Assert.Same(carrier, Standings()[0]);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // With the cars preloaded by path, capture the flag's cops come from the AI cars' list, not from the cops' list
    [Fact]
    public void CaptureTheFlagTurnsTheAICarsIntoCopsFromTheAICarsList()
    {
        // No car list; with preloading on, the cars come from a car path and a cop path, each
        // registered with Resources.Add.
        RaceScene.Load(new RaceSettings { aiCars = 3, raceMode = IRDSManager.RaceModes.CaptureTheFlag }, race =>
        {
            GameObject car = ExampleCar.Build(), police = ExampleCar.Build();
            // Renamed so the car name tells a car from the car list apart from a cop.
            police.name = "PoliceCar";
            Resources.Add("Cars/ExampleCar", car);
            Resources.Add("Cops/PoliceCar", police);
            race.CarsForRace = new GameObject[0];
            race.preloadCarsEnabled = true;
            race.preloadedCarsPath.Add(new IRDSLevelLoadVariables.IRDSCarsPaths { preloadedCarsPath = new List<string> { "Cars/ExampleCar" } });
            race.preloadedCopsCarsPath.Add(new IRDSLevelLoadVariables.IRDSCarsPaths { preloadedCarsPath = new List<string> { "Cops/PoliceCar" } });
        });
        IRDSCarControllerAI[] cars = IRDSManager.Instance.OpponentsVar.ToArray();
        Assert.Equal(3, cars.Length);
        Assert.All(cars, c => Assert.True(c.copMode));
        // All three are named ExampleCar and are in cop mode, so the capture-the-flag cops were
        // taken from the car path.
        Assert.All(cars, c => Assert.Equal("ExampleCar", c.GetCarName()));
    }

    [Fact]
    public void CopsChaseTheirTargetsBrakeCheckAndRamThem()
    {
        // Five AI cars, two of them cops, so three race.
        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 5, laps = 1, cops = 2 });
        IRDSCarControllerAI[] cops = cars.Where(c => c.copMode).ToArray();
        Assert.Equal(2, cops.Length);
        Assert.Equal(3, Standings().Length);                          // dontAddCops: the cops are not racing
        Assert.All(cops, c => Assert.NotNull(c.currentTrail));        // SetCopModeSettings
        foreach (IRDSCarControllerAI car in cars)
            car.gameObject.AddComponent<Contacts>();
        // Each flag latches through |= once its behaviour has been seen by any cop.
        bool chase = false, siren = false, brakeCheck = false, ram = false, trail = false, offTrack = false;
        Assert.True(Engine.RunUntil(() =>
        {
            foreach (IRDSCarControllerAI cop in cops)
            {
                IRDSCarControllerAI target = cop.copCurrentTarget;
                chase |= target != null && !target.copMode;
                siren |= cop.GetCarInputs().activatePoliceSiren;
                brakeCheck |= cop.copHitBrakes;
                ram |= target != null && target.GetComponent<Contacts>().by.Contains(cop);
                trail |= cop.copTrail.Count > 1;                          // following an off-track target's trail
                // Once chase, siren, brake check and ram have all been seen, the current target is
                // moved 20 m sideways a single time, so a cop then has to follow its trail.
                if (chase && siren && brakeCheck && ram && !offTrack && target != null)
                {
                    target.transform.position += target.transform.right * 20f;   // the target leaves the track
                    offTrack = true;
                }
            }
            return chase && siren && brakeCheck && ram && trail;
        }, 45), "chase " + chase + " siren " + siren + " brake check " + brakeCheck + " ram " + ram + " trail " + trail);
        Assert.Equal(0, Engine.exceptionCount);
    }

    [Fact]
    public void RollingStartTheCarsRollAtTheRestrictedSpeedBeforeTheStart()
    {
        IRDSCarControllerAI[] cars = Load(new RaceSettings { aiCars = 3, laps = 1, rollingStart = true });
        float limit = IRDSLevelLoadVariables.Instance.rollingStartSpeedRestriction;
        Transform grid = IRDSPlaceCars.Instance.gridPositionsCarsRollingStart;
        Assert.All(cars, c => Assert.True(c.rollingStart));
        // Each car starts within 1 m of a rolling-start slot; the grid transform is excluded
        // because GetComponentsInChildren also returns it.
        Assert.All(cars, c => Assert.Contains(grid.GetComponentsInChildren<Transform>(), slot => slot != grid && (slot.position - c.transform.position).magnitude < 1));
        Engine.Run(0.9f);
        Assert.False(IRDSStatistics.canRace);
        // At 0.9 s, before the start, each car rolls at 75% to 105% of the speed restriction.
        Assert.All(cars, c => Assert.InRange(c.GetCarSpeed(), limit * 0.75f, limit * 1.05f));
        Assert.True(Engine.RunUntil(() => IRDSStatistics.canRace, 1));
        Engine.Run(8);
        Assert.All(cars, c => Assert.Equal(0, c.speedOverride));
        // Eight seconds after the start, no override is left, and the fastest car is above 130% of
        // the restriction, still on lap 1.
        Assert.True(cars.Max(c => c.GetCarSpeed()) > limit * 1.3f);
        Assert.All(cars, c => Assert.Equal(1, c.NavigateTWaypoints.Lap));
        Assert.Equal(0, Engine.exceptionCount);
    }
}
