using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Pit stops and sub-tracks in the example's races: the navigation's pit lane (GoPits) and its track switching (SwitchTrack).
public class PitAndSubTrackTests
{
    readonly ITestOutputHelper output;
    public PitAndSubTrackTests(ITestOutputHelper output) { this.output = output; }

    // The example's race loaded (its settings changed by configure, if given), with the player's car first on the grid, at the wheel
    // through the analogue axes (no steering aid)
    internal static IRDSCarControllerAI LoadRace(RaceSettings settings, out IRDSCarControllerAI[] cars, Action<IRDSLevelLoadVariables> configure = null)
    {
        settings.player = true;
        // A one-second countdown; StartEngine spends half of it holding the button.
        settings.startCounterTime = 1;
        cars = RaceScene.Load(settings, configure).GetAllDrivers();
        IRDSCarControllerAI player = Array.Find(cars, c => c.IsPlayer);
        // Analogue axes with no steering aid, so steering comes only from the axes set in Drive.
        player.GetCarInputs().PlayerControls.controlType = IRDSPlayerControls.ControlType.Analogue;
        player.GetCarInputs().controllerInputDigital = false;
        player.autoSteering = false;
        return player;
    }

    // The countdown runs, the player starts the engine
    internal static void StartEngine()
    {
        Input.SetButton("StartEngine", true);
        // The button is held through half a second of frames, then released.
        Engine.Run(0.5f);
        Input.SetButton("StartEngine", false);
    }

    // The player at the wheel: steers for the target and keeps to the speed
    static void Drive(IRDSCarControllerAI car, Vector3 target, float speed)
    {
        Vector3 local = car.transform.InverseTransformPoint(target);
        // local.x / magnitude is the sine of the bearing to the target. Doubled, it reaches full
        // lock at 30 degrees (sin 30° = 0.5); a 45-degree bearing gives 1.41, clamped to 1.
        Input.SetAxis("Horizontal", Mathf.Clamp(2f * local.x / local.magnitude, -1f, 1f));
        // Throttle below the speed, brake above it plus 1 m/s, and coasting in between.
        Input.SetAxis("Vertical1", car.GetCarSpeed() < speed ? 1f : 0f);
        Input.SetAxis("Vertical2", car.GetCarSpeed() > speed + 1f ? 1f : 0f);
    }

    // The player follows the racing line of its track at 0.6 g in the tightest corner of the next 40 m, up to 25 m/s
    internal static void DriveOn(IRDSCarControllerAI car)
    {
        IRDSNavigateTWaypoints nav = car.NavigateTWaypoints;
        float radius = float.MaxValue;
        // Tightest radius over the next 8 waypoints, wrapping past the last one.
        for (int k = 0; k < 8; k++)
            radius = Math.Min(radius, nav.radius[(nav.currentWaypointS + k) % nav.radius.Length]);
        // v = sqrt(a r) with a = 6 m/s² (0.6 g): a 50 m radius gives about 17.3 m/s, and 25 m/s is
        // reached from about 104 m. Steering aims at the look-ahead waypoint, not the current one.
        Drive(car, nav.waypoints[nav.currentWaypoint].position, Math.Min(25f, Mathf.Sqrt(6f * radius)));
    }

    class Stop
    {
        /// <summary>
        /// stopped stays -1 until the car first pits; entered and left stay 0 until the pit-lane
        /// events.
        /// </summary>
        public float entered, stopped = -1, left, maxSpeed, maxSpeedLane, fuel, grip;
        public Vector3 at;
        public int pitStops, entrance, exit;
    }

    [Fact]
    public void AICarsLowOnFuelOrTyresAndAPlayerWithGoPitsStopInTheirBoxesAndRejoin()
    {
        IRDSCarControllerAI[] cars;
        IRDSCarControllerAI player = LoadRace(new RaceSettings { aiCars = 2, laps = 3 }, out cars);
        IRDSCarControllerAI fuel = Array.Find(cars, c => c != player), tyres = Array.FindLast(cars, c => c != player);
        // one AI car on a reserve of fuel, one on tyres worn below what its driver changes them at; the game sends the player in
        fuel.GetComponent<IRDSDrivetrain>().fuelTankBody.mass = 5f;
        tyres.SetTyrechangePorcentage(0.7f);
        foreach (IRDSWheel wheel in tyres.GetCarInputs().wheels)
            wheel.b[2] = wheel.originalB2 * 0.6f;
        player.NavigateTWaypoints.GoPits = true;
        // the camera follows the player, turned as the waypoints are: on the pit lane, the pit waypoints
        foreach (IRDSCameraPosition view in player.GetComponentsInChildren<IRDSCameraPosition>())
            view.getRotationFromWaypoints = true;
        StartEngine();

        Dictionary<IRDSCarControllerAI, Stop> stops = new Dictionary<IRDSCarControllerAI, Stop>();
        foreach (IRDSCarControllerAI car in cars)
        {
            IRDSCarControllerAI c = car;
            Stop stop = stops[c] = new Stop();
            // True on entering the pit lane and false on leaving it; the track waypoint is kept
            // for each.
            c.NavigateTWaypoints.OnOverrideMaxSpeed += pitLane =>
            {
                if (pitLane)
                {
                    stop.entered = Time.time;
                    stop.entrance = c.NavigateTWaypoints.currentWaypointS;
                }
                else
                {
                    stop.left = Time.time;
                    stop.exit = c.NavigateTWaypoints.currentWaypointS;
                }
            };
            c.NavigateTWaypoints.OnPitsStop += () => stop.pitStops++;
        }

        IRDSWPManager wp = IRDSWPManager.Instance;
        List<Transform> pits = IRDSWPManager.waypointsPits;
        Vector3 playerBox = pits[player.MyPit].position + pits[player.MyPit].right * IRDSWPManager.pitoffset;
        // Index of the pit waypoint 30 m in; the cast truncates.
        Transform lane = pits[(int)(30 / ExampleTrack.PitSpacing)];   // 30 m in, past the entry's S-bend
        Assert.True(Engine.RunUntil(() =>
        {
            // the player slows for the pit entrance, drives down the lane into its box, and on after the stop
            IRDSNavigateTWaypoints nav = player.NavigateTWaypoints;
            if (!nav.onPits)
            {
                // Down to 8 m/s for the last 40 m before the entrance.
                if (nav.GoPits && nav.GetWaypointDistance(IRDSWPManager.pitEntrance) < 40f)
                    Drive(player, nav.waypoints[nav.currentWaypoint].position, 8f);
                else
                    DriveOn(player);
            }
            else if (stops[player].pitStops == 0 && nav.currentWaypointPit >= player.MyPit - 2 * IRDSWPManager.pitStopSector)
            {
                // Metres the box is still ahead, along the box's own forward axis.
                float toBox = -pits[player.MyPit].InverseTransformPoint(player.transform.position).z;
                // Speed is 0.4 per metre to the box, kept within 1 to 8 m/s: 10 m out gives 4 m/s,
                // 30 m gives 8.
                Drive(player, playerBox + pits[player.MyPit].forward * (6f - toBox), Mathf.Clamp(0.4f * toBox, 1f, 8f));
            }
            else
                Drive(player, pits[nav.currentWaypointPit].position, 12f);
            foreach (IRDSCarControllerAI car in cars)
            {
                Stop stop = stops[car];
                if (car.NavigateTWaypoints.onPits)
                    stop.maxSpeed = Math.Max(stop.maxSpeed, car.GetCarSpeed());
                // Counted only past the lane waypoint, so braking into the entry's bends does not
                // count against the lane limit.
                if (car.NavigateTWaypoints.onPits && lane.InverseTransformPoint(car.transform.position).z > 0f)
                    stop.maxSpeedLane = Math.Max(stop.maxSpeedLane, car.GetCarSpeed());
                // Taken once, on the first frame the car is pitting.
                if (car.isPitting && stop.stopped < 0)
                {
                    stop.stopped = Time.time;
                    stop.at = car.transform.position;
                    stop.fuel = car.GetComponent<IRDSDrivetrain>().fuelTankBody.mass;
                    stop.grip = car.GetCarInputs().wheels[0].b[2];
                }
            }
            // Done once every car has been out of the pit lane for more than 3 s, within 150 s.
            return Array.TrueForAll(cars, c => stops[c].left > 0 && Time.time > stops[c].left + 3f);
        }, 150f));

        foreach (IRDSCarControllerAI car in cars)
        {
            Stop stop = stops[car];
            IRDSNavigateTWaypoints nav = car.NavigateTWaypoints;
            Vector3 box = pits[car.MyPit].position + pits[car.MyPit].right * IRDSWPManager.pitoffset;
            output.WriteLine(car.GetDriverName() + ": pit lane " + stop.entered + " - " + stop.left + " s, stopped at " + stop.stopped + " s " + (stop.at - box).magnitude + " m from its box, up to "
                + stop.maxSpeed + " m/s, " + stop.maxSpeedLane + " past the entry; out at waypoint " + stop.exit + "; fuel " + stop.fuel + " -> " + car.GetComponent<IRDSDrivetrain>().fuelTankBody.mass + " kg, grip " + stop.grip + " -> " + car.GetCarInputs().wheels[0].b[2]
                + "; now lap " + nav.Lap + " waypoint " + nav.currentWaypointS + " at " + car.GetCarSpeed() + " m/s");
            // in at the entrance and out at the exit, the pit speed limit kept, stopped in its own box
            Assert.True(stop.entered > 0 && stop.left > stop.stopped && stop.stopped > stop.entered);
            Assert.Equal(wp.pitEntrance1, stop.entrance);
            Assert.InRange(stop.maxSpeed, 1f, IRDSWPManager.pitMaxSpeed * 1.1f);   // braking into the entry's bends
            Assert.InRange(stop.maxSpeedLane, 1f, IRDSWPManager.pitMaxSpeed);
            Assert.InRange((stop.at - box).magnitude, 0f, 1.5f);
            // back on the racing line after the exit, the lap counted in the pit lane, ready for another stop
            Assert.False(nav.onPits || nav.GoPits || car.alreadyPit || car.isPitting);
            Assert.Equal(0, nav.currentWaypointPit);
            Assert.Equal(2, nav.Lap);
            // Out within one waypoint of the pit exit.
            Assert.InRange(stop.exit, wp.pitExit1 - 1, wp.pitExit1 + 1);
            Assert.True(nav.currentWaypointS > wp.pitExit1 + 5);   // and on round the track
        }
        Assert.InRange(fuel.GetComponent<IRDSDrivetrain>().fuelTankBody.mass, 74f, 75.1f);   // filled up: the tank holds 75 kg
        // Grip is back above the 0.7 threshold, so the tyres were changed.
        Assert.True(tyres.GetCarInputs().wheels[0].b[2] > tyres.GetCarInputs().wheels[0].originalB2 * 0.7f);
        // the player's stop comes from the navigation (OnPitsStop), once, in its box; the AI's from its own pit logic
        Assert.Equal(new[] { 1, 0, 0 }, new[] { stops[player].pitStops, stops[fuel].pitStops, stops[tyres].pitStops });
        Assert.Equal(0, Engine.exceptionCount);
    }

    // closingSegment: the oval's racing line and limits end a waypoint before the start line, which the track closes to
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OnTheShortcutTrackTheAITakesTheFasterRouteThePlayerSwitchesAtTheEntranceAndBothRejoin(bool closingSegment)
    {
        IRDSCarControllerAI[] cars;
        IRDSCarControllerAI player = LoadRace(new RaceSettings { shortcut = true, aiCars = 1, laps = 2 }, out cars, race =>
        {
            // Without closingSegment, the track is used as loaded.
            if (!closingSegment)
                return;
            IRDSWPManager track = race.GetComponent<IRDSManager>().waypointsManager;
            foreach (string line in new[] { "RacingLine", "trackLimitLeft", "trackLimitRight" })
            {
                Transform container = track.transform.parent.Find(line);
                // The last waypoint of each line is removed, and the track data is then processed
                // again from what remains.
                UnityEngine.Object.DestroyImmediate(container.GetChild(container.childCount - 1).gameObject);
            }
            track.ProcessTrackData();
        });
        StartEngine();
        IRDSCarControllerAI ai = Array.Find(cars, c => c != player);
        IRDSManager.IRDSSubTrackData shortcut = IRDSManager.Instance.mainManager[0];
        // The branch waypoint on the main track, from which the metres before the branch are
        // measured.
        Transform branch = IRDSWPManager.Instance.waypointsSerialized[shortcut.mainTrackInitialWaypoint];

        // the track switches of each car in its race: { new track, its waypoint there, metres before the branch point };
        // the most the standings key (what is left of the race) goes back in a step
        Dictionary<IRDSCarControllerAI, List<float[]>> switches = new Dictionary<IRDSCarControllerAI, List<float[]>>();
        // The standings key from the frame before, and the largest rise of it in one frame.
        Dictionary<IRDSCarControllerAI, float> position = new Dictionary<IRDSCarControllerAI, float>(), backwards = new Dictionary<IRDSCarControllerAI, float>();
        foreach (IRDSCarControllerAI car in cars)
        {
            switches[car] = new List<float[]>();
            position[car] = car.Position;
            backwards[car] = 0;
        }
        bool toShortcut = false;
        bool ended = Engine.RunUntil(() =>
        {
            // the player turns into the shortcut at its branch point and follows its waypoints up to the entrance trigger
            IRDSNavigateTWaypoints nav = player.NavigateTWaypoints;
            // Latches once the player is within 20 m before the branch, and holds until the switch
            // takes it off track 0.
            toShortcut = nav.currentTrack == 0 && (toShortcut || (nav.currentWaypointS <= shortcut.mainTrackInitialWaypoint && nav.GetWaypointDistance(shortcut.mainTrackInitialWaypoint) < 20f));
            int i = 0;
            // The first shortcut waypoint more than 8 m ahead of the player, or the last one.
            while (i < shortcut.waypointsSerialized.Count - 1 && shortcut.waypointsSerialized[i].InverseTransformPoint(player.transform.position).z > -8f)
                i++;
            if (toShortcut)
                Drive(player, shortcut.waypointsSerialized[i].position, Mathf.Sqrt(6f * 20f));
            else
                DriveOn(player);

            foreach (IRDSCarControllerAI car in cars)
            {
                IRDSNavigateTWaypoints n = car.NavigateTWaypoints;
                List<float[]> list = switches[car];
                // A switch is any change from the last track recorded, starting from track 0,
                // before the car's race ends.
                if (!car.GetEndRace() && n.currentTrack != (list.Count > 0 ? list[list.Count - 1][0] : 0))
                    list.Add(new float[] { n.currentTrack, n.currentWaypointS, -branch.InverseTransformPoint(car.transform.position).z });
                if (IRDSStatistics.canRace && !car.GetEndRace())
                    backwards[car] = Math.Max(backwards[car], car.Position - position[car]);
                position[car] = car.Position;
            }
            return Array.TrueForAll(cars, c => c.GetEndRace());
        }, 120f);
        // The standings are brought up to date before racePosition is read.
        IRDSStatistics.ForceStandingsUpdate();
        foreach (IRDSCarControllerAI car in cars)
        {
            output.WriteLine(car.GetDriverName() + ": P" + car.racePosition + " lap " + car.NavigateTWaypoints.Lap + " total " + car.GetTotalTime() + " fastest " + car.GetFastestLapTime()
                + ", standings key up to " + backwards[car] + " m back in a step; switches (track, waypoint, metres before the branch):");
            foreach (float[] f in switches[car])
                output.WriteLine("  " + string.Join(", ", f));
        }
        Assert.True(ended);

        // on both laps: onto the shortcut, the AI as it brakes for it before the branch point, the player at the entrance
        // trigger on the shortcut; back onto the main track at the shortcut's end
        foreach (IRDSCarControllerAI car in cars)
        {
            List<float[]> list = switches[car];
            // Onto the shortcut and back, on each of the two laps.
            Assert.Equal(4, list.Count);
            for (int k = 0; k < 4; k += 2)
            {
                Assert.Equal(1, list[k][0]);
                if (car == ai)
                    Assert.True(list[k][1] == 0 && list[k][2] > 0 && list[k][2] < 50);
                else
                    Assert.InRange(list[k][1], shortcut.myEntranceWP - 3, shortcut.myEntranceWP);
                Assert.Equal(new float[] { 0, shortcut.mainTrackEndWaypoint }, new[] { list[k + 1][0], list[k + 1][1] });
            }
            // both laps counted, the race finished; the standings follow the cars on the shortcut too
            Assert.True(car.GetEndRace());
            Assert.Equal(2, car.NavigateTWaypoints.Lap);
            // Up to 1 m back in one frame is allowed.
            Assert.InRange(backwards[car], 0f, 1f);
        }
        // a lap through the shortcut is about 408 m
        Assert.InRange(ai.GetFastestLapTime(), 408f / 30f, 408f / 12f);
        Assert.Equal(0, Engine.exceptionCount);
    }
}
