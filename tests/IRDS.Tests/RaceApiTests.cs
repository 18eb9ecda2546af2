/*
 * Tests the race-scene API calls that restart a race and add, register or remove cars while it
 * runs. Each test loads the example race scene through RaceScene.Load with a RaceSettings,
 * advances it with Engine.Run and calls an IRDSPlaceCars or IRDSStatistics method. It then checks
 * the effect on every list that tracks cars: the statistics' drivers, each car's OpponentsVar,
 * IRDSManager's OpponentsVar and the camera's targets gathered by ApiScene. The Standings helper
 * writes positions and camera targets to the test output. Every test ends by requiring
 * Engine.exceptionCount to be zero, so an exception raised inside the scene fails the test even
 * when the other checks pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// What the game-script API and the driving aids tests read back from the example's race scene.
static class ApiScene
{
    // The cars the camera can follow, as its user finds them: changeTarget through the list
    public static List<IRDSCarControllerAI> CameraTargets()
    {
        // FindObjectOfType returns a single camera; the cast requires one to be in the scene, or
        // the changeTarget call below is made on null.
        IRDSCarCamera camera = (IRDSCarCamera)UnityEngine.Object.FindObjectOfType(typeof(IRDSCarCamera));
        List<IRDSCarControllerAI> targets = new List<IRDSCarControllerAI>();
        // Twelve steps, and each resulting car is kept only once, so the list holds the distinct
        // cars reached in order of first appearance. The tests compare its Count against the
        // driver count (5 at most here), which relies on twelve steps reaching every car.
        for (int i = 0; i < 12; i++)
        {
            // The target is read back through IRDSStatistics.CurrentCar, not the camera, so the
            // check depends on changeTarget updating that static.
            camera.changeTarget();
            if (!targets.Contains(IRDSStatistics.CurrentCar))
                targets.Add(IRDSStatistics.CurrentCar);
        }
        return targets;
    }
}

public class RaceApiTests
{
    /// <summary>
    /// xUnit injects the helper for each test instance, and WriteLine goes to that test's captured
    /// output.
    /// </summary>
    readonly Xunit.Abstractions.ITestOutputHelper output;
    public RaceApiTests(Xunit.Abstractions.ITestOutputHelper output) { this.output = output; }

    void Standings(string title, IRDSStatistics statistics)
    {
        // Refreshed first so the racePosition values printed are current at the moment of
        // printing.
        IRDSStatistics.ForceStandingsUpdate();
        // ApiScene.CameraTargets steps the camera twelve times, so writing the standings also
        // changes which car the camera follows.
        output.WriteLine(title + " (" + Time.time.ToString("F2") + " s): standings " + string.Join(", ", statistics.GetAllDrivers().Select(c => "P" + c.racePosition + " " + c.GetDriverName()))
            + "; camera targets " + string.Join(", ", ApiScene.CameraTargets().Select(c => c.GetDriverName())));
    }
    // RestartRaceAutoPositionCarsOnGrid during a race: the cars are destroyed, new ones stand on the same grid slots (the random grid drawn anew),
    // the countdown runs again; once more during that countdown: one countdown, from the last restart
    [Fact]
    public void RestartOnGridDestroysTheCarsAndPlacesNewOnesForANewCountdown()
    {
        // Three AI cars and a one-second countdown, so a single countdown raises onInitialCounting
        // once, with 1.
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 3, startCounterTime = 1 });
        // Five seconds is long enough for the countdown to end and for every car to pass waypoint
        // 3, which the next assertion requires so that a reset is visible.
        Engine.Run(5f);
        IRDSCarControllerAI[] before = statistics.GetAllDrivers();
        // Slots are saved by driver name before the restart destroys the cars; ToDictionary throws
        // if two drivers share a name.
        Dictionary<string, int> grid = before.ToDictionary(c => c.GetDriverName(), c => c.myGridPosition);
        Assert.All(before, c => Assert.True(c.NavigateTWaypoints.currentWaypointS > 3));
        List<int> counts = new List<int>();
        // Each countdown adds its value: one countdown after a restart gives [1], and [1, 1] after
        // two restarts shows that the first countdown did not continue.
        statistics.onInitialCounting += i => counts.Add(i);
        // Indexed below with myGridPosition + 1: entry 0 is not a car slot, so grid position 0 is
        // at slots[1].
        Transform[] slots = IRDSPlaceCars.Instance.GetGridPositions();

        statistics.onRaceStart += () => output.WriteLine("race start at " + Time.time.ToString("F2") + " s");
        statistics.onInitialCounting += i => output.WriteLine("countdown " + i + " at " + Time.time.ToString("F2") + " s");
        output.WriteLine("before: " + string.Join(", ", before.Select(c => c.GetDriverName() + " at waypoint " + c.NavigateTWaypoints.currentWaypointS)));

        IRDSPlaceCars.Instance.RestartRaceAutoPositionCarsOnGrid();

        // Checked without advancing a frame; UnityEngine.Object's == reports a destroyed object as
        // null even though the C# references in before remain.
        Assert.All(before, c => Assert.True(c == null));
        IRDSCarControllerAI[] after = statistics.GetAllDrivers();
        output.WriteLine("restarted: old cars destroyed " + before.All(c => c == null) + "; grid " + string.Join(", ", after.Select(c => c.GetDriverName() + " slot " + (c.myGridPosition + 1) + " (" + c.transform.position.x.ToString("F1") + ", " + c.transform.position.z.ToString("F1") + ")")));
        Assert.Equal(3, after.Length);
        Assert.False(IRDSStatistics.canRace);
        // Sorted on both sides because the grid is drawn anew: the same slots are used, but a
        // driver may land on a different one.
        Assert.Equal(grid.Values.OrderBy(p => p), after.Select(c => c.myGridPosition).OrderBy(p => p));
        foreach (IRDSCarControllerAI car in after)
        {
            // 0.1 m tolerance: a new car stands on its own slot.
            Assert.True((car.transform.position - slots[car.myGridPosition + 1].position).magnitude < 0.1f);
            Assert.Equal(1, car.NavigateTWaypoints.Lap);
        }
        // 0.9 s is still inside the one-second countdown, so the race must not have started and
        // only one countdown value is recorded.
        Engine.Run(0.9f);
        Assert.Equal(new[] { 1 }, counts);
        Assert.False(IRDSStatistics.canRace);
        Assert.All(after, c => Assert.True(c.GetCarSpeed() < 0.5f));
        // Each of the three new cars knows the other two.
        Assert.All(after, c => Assert.Equal(2, c.OpponentsVar.Count));
        IRDSPlaceCars.Instance.RestartRaceAutoPositionCarsOnGrid();      // again during the countdown: it starts anew
        // Re-read because the second restart replaced the cars again.
        after = statistics.GetAllDrivers();
        // If the first countdown had kept running, 1.8 s after it would be past its end; canRace
        // staying false shows the countdown restarted.
        Engine.Run(0.9f);
        Assert.Equal(new[] { 1, 1 }, counts);
        Assert.False(IRDSStatistics.canRace);
        // Three more seconds clear the new countdown, and the cars must then be above 5 m/s.
        Engine.Run(3f);
        output.WriteLine("3 s later: " + string.Join(", ", after.Select(c => c.GetDriverName() + " " + c.GetCarSpeed().ToString("F1") + " m/s")));
        Assert.True(IRDSStatistics.canRace);
        Assert.All(after, c => Assert.True(c.GetCarSpeed() > 5f));
        Assert.Equal(0, Engine.exceptionCount);

        // with a cop among the AI cars, which the standings leave out: the restart destroys it with the others
        RaceScene.Load(new RaceSettings { aiCars = 3, cops = 1, startCounterTime = 1 });
        Engine.Run(3f);
        IRDSPlaceCars.Instance.RestartRaceAutoPositionCarsOnGrid();
        // FindObjectsOfType counts every car controller in the scene, cop included; three means
        // neither the cop nor any old car survived the restart next to the three new ones.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType(typeof(IRDSCarControllerAI)).Length);
        Assert.Equal(3, IRDSManager.Instance.OpponentsVar.Count);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // RestartRaceWithoutDestroyingCars: the same cars, reset (lap 1, every opponent known, player 1 found again for the dynamic
    // difficulty), held until the new countdown ends; not moved
    [Fact]
    public void RestartWithoutDestroyingResetsTheSameCarsWhereTheyAre()
    {
        // The callback edits the race set-up before loading; enableDAC turns on the dynamic
        // difficulty whose player1IndexDAC is checked below.
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 3, startCounterTime = 1 }, race => race.enableDAC = true);
        Engine.Run(5f);
        IRDSCarControllerAI[] cars = statistics.GetAllDrivers();
        // Positions are saved to be compared exactly after the restart: the cars must not move at
        // all in the same frame.
        Vector3[] where = cars.Select(c => c.transform.position).ToArray();
        List<int> counts = new List<int>();
        statistics.onInitialCounting += i => counts.Add(i);

        statistics.onInitialCounting += i => output.WriteLine("countdown " + i + " at " + Time.time.ToString("F2") + " s");
        // Static call; the checks that follow run without a frame in between.
        IRDSStatistics.RestartRaceWithoutDestroyingCars();
        output.WriteLine("restarted: " + string.Join(", ", cars.Select(c => c.GetDriverName() + " lap " + c.NavigateTWaypoints.Lap + " at waypoint " + c.NavigateTWaypoints.currentWaypointS + ", " + c.OpponentsVar.Count + " opponents, " + c.GetCarSpeed().ToString("F1") + " m/s")));

        Assert.False(IRDSStatistics.canRace);
        for (int i = 0; i < cars.Length; i++)
        {
            Assert.True(cars[i] != null);
            Assert.Equal(where[i], cars[i].transform.position);
            Assert.Equal(2, cars[i].OpponentsVar.Count);
            // A car with playerNumber 0 must hold -1. Any other car's index must point into its
            // own OpponentsVar at the car whose playerNumber is 0.
            Assert.True(cars[i].playerNumber == 0 ? cars[i].player1IndexDAC == -1 : cars[i].OpponentsVar[cars[i].player1IndexDAC].playerNumber == 0);
            Assert.Equal(1, cars[i].NavigateTWaypoints.Lap);
            // Total time reset to zero along with the lap.
            Assert.Equal(0f, cars[i].GetTotalTime());
        }
        Engine.Run(0.9f);
        Assert.Equal(new[] { 1 }, counts);
        Assert.False(IRDSStatistics.canRace);
        Assert.All(cars, c => Assert.True(c.GetCarSpeed() < 20f));   // braking from about 24 m/s to wait for the start
        output.WriteLine("held: " + string.Join(", ", cars.Select(c => c.GetDriverName() + " " + c.GetCarSpeed().ToString("F1") + " m/s")));
        // Four more seconds pass the countdown's end, and the cars then accelerate past 20 m/s.
        Engine.Run(4f);
        output.WriteLine("racing again: " + string.Join(", ", cars.Select(c => c.GetDriverName() + " " + c.GetCarSpeed().ToString("F1") + " m/s")));
        Assert.True(IRDSStatistics.canRace);
        Assert.All(cars, c => Assert.True(c.GetCarSpeed() > 20f));
        Assert.Equal(0, Engine.exceptionCount);
    }

    // AddNewAICar during a race: the car drives, and it is in the standings, the camera's targets and every car's opponents;
    // RemoveCar takes it out of all of them and destroys it
    [Fact]
    public void AnAICarAddedDuringTheRaceRacesAndARemovedOneIsGoneFromEveryList()
    {
        // Two AI cars; after four seconds the race is under way when the third car is added.
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 2, startCounterTime = 1 });
        Engine.Run(4f);
        // The added car reuses the first prefab of the race's car list.
        GameObject prefab = IRDSLevelLoadVariables.Instance.CarsForRace[0];

        IRDSCarControllerAI added = IRDSPlaceCars.Instance.AddNewAICar(prefab, Color.red, "Added AI");

        Assert.Equal("Added AI", added.GetDriverName());
        Engine.Run(3f);
        Standings("AddNewAICar, 3 s later (" + added.GetCarSpeed().ToString("F1") + " m/s)", statistics);
        IRDSCarControllerAI[] all = statistics.GetAllDrivers();
        Assert.Equal(3, all.Length);
        Assert.Contains(added, all);
        // After three seconds the late car is still last, 3 of 3.
        Assert.Equal(3, added.racePosition);
        Assert.True(added.GetCarSpeed() > 5f);
        Assert.Contains(added, ApiScene.CameraTargets());
        // Every car, the added one included, knows exactly the other two.
        Assert.All(all, c => Assert.Equal(2, c.OpponentsVar.Count));
        Assert.All(all.Where(c => c != added), c => Assert.Contains(added, c.OpponentsVar));

        // all[0] is whichever driver the statistics list first.
        IRDSCarControllerAI first = all[0];
        Assert.True(IRDSPlaceCars.Instance.RemoveCar(first));
        // A tenth of a second is run because Unity's Object.Destroy takes effect only after the
        // current frame, so first == null holds only then.
        Engine.Run(0.1f);
        Standings("RemoveCar(" + first.GetDriverName() + ")", statistics);
        Assert.True(first == null);
        all = statistics.GetAllDrivers();
        Assert.Equal(2, all.Length);
        Assert.Equal(2, ApiScene.CameraTargets().Count);
        Assert.Equal(2, IRDSManager.Instance.OpponentsVar.Count);
        // With two cars left, each one's opponent list is exactly the other car.
        Assert.All(all, c => Assert.Equal(new[] { all.Single(o => o != c) }, c.OpponentsVar));
        Assert.Equal(0, Engine.exceptionCount);
    }

    // The AI's skill levels (levelOfAICarsMin..Max over the scene's three driver settings): an AI car added with its own single
    // settings leaves the scene's levels to the AI cars added after it
    [Fact]
    public void AICarsAddedAfterOneWithItsOwnSettingsDrawTheScenesSkillLevels()
    {
        RaceScene.Load(new RaceSettings { aiCars = 2, startCounterTime = 1 }, race =>
        {
            // Three scene settings whose minimum and maximum are equal (0.85, 0.9, 0.95), so a
            // car's cornering factor shows which setting it drew.
            race.driverSettings = new[] { 0.85f, 0.9f, 0.95f }.Select(f => new DriversSettings { CorneringSpeedFactorMin = f, CorneringSpeedFactorMax = f }).ToArray();
            // Level 2 is the third setting, so the range can reach 0.9 and 0.95.
            race.levelOfAICarsMax = 2;
        });
        Engine.Run(0.5f);
        GameObject prefab = IRDSLevelLoadVariables.Instance.CarsForRace[0];

        // Own settings fixed at 0.8, outside the scene's three values.
        IRDSPlaceCars.Instance.AddNewAICar(prefab, Color.red, "Own Settings", new DriversSettings { CorneringSpeedFactorMin = 0.8f, CorneringSpeedFactorMax = 0.8f });
        // Five more cars are added with no settings of their own, and each one's cornering factor
        // is recorded.
        float[] levels = Enumerable.Range(1, 5).Select(i => IRDSPlaceCars.Instance.AddNewAICar(prefab, Color.blue, "Added AI " + i).CorneringSpeedFactor).ToArray();

        output.WriteLine("cornering speed factors of the AI cars added after it: " + string.Join(", ", levels));
        // A factor above 0.85 can only come from the scene's second or third setting, so at least
        // one later car drew a scene level rather than the first car's 0.8.
        Assert.Contains(levels, f => f > 0.85f);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // AddNewCar and AddNewPlayerCar take free grid slots, RegisterNewCar lists a car the game made itself (a network car):
    // each joins the standings, the camera's targets and the racing cars' opponents; RemoveCar(car, false) keeps the object
    // and frees its slot, which the next car takes; then the grid (of 4 on the shortcut track) is full
    [Fact]
    public void CarsAddedOnTheGridAndRegisteredJoinEveryListAndLeaveItOnRemoval()
    {
        // The shortcut track's grid has four slots, and two AI cars already take two of them.
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 2, startCounterTime = 1, shortcut = true });
        Engine.Run(3f);
        IRDSCarControllerAI[] racing = statistics.GetAllDrivers();
        GameObject prefab = IRDSLevelLoadVariables.Instance.CarsForRace[0];
        Transform[] slots = IRDSPlaceCars.Instance.GetGridPositions();

        IRDSCarControllerAI car = IRDSPlaceCars.Instance.AddNewCar(prefab, true);
        IRDSCarControllerAI player = IRDSPlaceCars.Instance.AddNewPlayerCar(prefab, new IRDSPlayerSettings { playerName = "Added Player", controlAsigments = new IRDSControlAsigment() }, "Added Player");
        // Made outside the placement code at a fixed point off the grid; RegisterNewCar only lists
        // it.
        GameObject made = (GameObject)UnityEngine.Object.Instantiate(prefab, new Vector3(0f, 0.3f, 60f), Quaternion.identity);
        // Activated before it is registered.
        made.SetActive(true);
        IRDSCarControllerAI network = made.GetComponent<IRDSCarControllerAI>();
        Assert.True(IRDSPlaceCars.Instance.RegisterNewCar(network, true));
        Engine.Run(0.5f);
        Standings("AddNewCar (slot " + (car.myGridPosition + 1) + "), AddNewPlayerCar (slot " + (player.myGridPosition + 1) + "), RegisterNewCar", statistics);

        Assert.True((car.transform.position - slots[car.myGridPosition + 1].position).magnitude < 0.5f);
        Assert.True((player.transform.position - slots[player.myGridPosition + 1].position).magnitude < 0.5f);
        Assert.NotEqual(car.myGridPosition, player.myGridPosition);
        // AddNewCar took a free slot, not one held by a racing car.
        Assert.All(racing, r => Assert.NotEqual(r.myGridPosition, car.myGridPosition));
        Assert.True(player.IsPlayer && player.GetCarInputs().carPilot && player.enabled);
        Assert.True(network.isNetworkCar);
        IRDSCarControllerAI[] added = { car, player, network };
        // Two racing cars plus the three added ones.
        Assert.Equal(5, statistics.GetAllDrivers().Length);
        Assert.Equal(5, ApiScene.CameraTargets().Count);
        Assert.All(added, a => Assert.Contains(a, statistics.GetAllDrivers()));
        Assert.All(racing, r => Assert.All(added, a => Assert.Contains(a, r.OpponentsVar)));
        // The added player knows all four other cars.
        Assert.Equal(4, player.OpponentsVar.Count);

        string removed = racing[0].GetDriverName();
        // With false the object stays in the scene, and the check after a frame confirms it is not
        // destroyed.
        Assert.True(IRDSPlaceCars.Instance.RemoveCar(racing[0], false));
        Engine.Run(0.1f);
        Standings("RemoveCar(" + removed + ", false)", statistics);
        Assert.True(racing[0] != null);
        Assert.DoesNotContain(racing[0], statistics.GetAllDrivers());
        Assert.DoesNotContain(racing[0], ApiScene.CameraTargets());
        Assert.DoesNotContain(racing[0], racing[1].OpponentsVar);
        Assert.DoesNotContain(racing[0], player.OpponentsVar);
        // Its freed slot is the one the next AddNewCar takes. With racing[1], car, player and this
        // new car, all four slots are then full; the registered network car holds none.
        Assert.Equal(racing[0].myGridPosition, IRDSPlaceCars.Instance.AddNewCar(prefab, true).myGridPosition);
        // A full grid makes AddNewCar return null.
        Assert.Null(IRDSPlaceCars.Instance.AddNewCar(prefab, true));
        Assert.Equal(0, Engine.exceptionCount);
    }
}
