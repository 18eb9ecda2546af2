using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Cars moved by hand along the example's track, the race started: the navigation follows them, counts their laps and ends their race.
public class NavigationTests
{
    /// <summary>
    /// Drive moves the car this far between frames, so a crossing of the line always falls within a
    /// single frame.
    /// </summary>
    const float Step = 2f; // metres a frame (100 m/s)
    IRDSWPManager wp;
    IRDSStatistics statistics;

    float[] Distances { get { return wp.SegmentDistanceFromStart1; } }
    /// <summary>
    /// The last cumulative distance is back at waypoint 0, so it is the length of one lap.
    /// </summary>
    float Lap { get { return Distances[Distances.Length - 1]; } }

    // The example's track, a statistics manager and cars on the first grid slots (behind the line), then the race started
    List<IRDSCarControllerAI> StartRace(int cars, int laps)
    {
        Engine.Reset();
        List<IRDSCarControllerAI> list = new List<IRDSCarControllerAI>();
        Engine.Load(() =>
        {
            GameObject root = new GameObject("IRDS");
            wp = ExampleTrack.Build(root);
            statistics = root.AddComponent<IRDSStatistics>();
            statistics.startCounterTime = 0;
            for (int i = 0; i < cars; i++)
                list.Add(Car("Car" + i, wp.transform.parent.Find("Grid").GetChild(i)));
        });
        IRDSManager.Instance.OpponentsVar.AddRange(list);
        statistics.InitializeDriverList();
        IRDSStatistics.totalLaps = laps;
        Engine.Frame();
        statistics.StartTheRace();
        Assert.True(IRDSStatistics.canRace);
        return list;
    }

    // A player car with no drivetrain (external physics): nothing moves it but the test
    static IRDSCarControllerAI Car(string name, Transform slot)
    {
        GameObject go = new GameObject(name);
        go.transform.position = slot.position;
        go.AddComponent<Rigidbody>().isKinematic = true;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(1.8f, 1.2f, 4.2f);
        box.center = new Vector3(0, 0.6f, 0);
        IRDSCarControllerAI ai = go.AddComponent<IRDSCarControllerAI>(); // brings the navigation and the inputs
        ai.isExternalCarPhysics = true;
        ai.rollingStart = false;
        ai.respawn = false;
        ai.SetFrictionExtaernalPhysics(new float[] { 1, 1 });
        IRDSCarControllInput inputs = go.GetComponent<IRDSCarControllInput>();
        inputs.carPilot = true; // a player: the AI drives it only once its race is over
        inputs.gearSpeedsExternalCarPhysics = new float[] { 0, 0, 100 };
        inputs.gearRatiosLengthExternalPhysics = 3;
        return ai;
    }

    /// <summary>
    /// Maps any distance into [0, Lap). C#'s % keeps the sign of the dividend: with Lap 1000, -6 %
    /// 1000 is -6, adding 1000 gives 994, and the second % brings 1000 or more back down.
    /// </summary>
    float Wrap(float s) { return (s % Lap + Lap) % Lap; }

    // Puts the car at distance s along the racing line (any lap), `side` metres to its right, facing along it
    void Place(IRDSCarControllerAI car, float s, float side)
    {
        s = Wrap(s);
        List<Transform> w = wp.waypointsSerialized;
        // Starts at 1 so that i - 1 is a waypoint. Wrap keeps s below the last distance, so the
        // search stops before the end.
        int i = 1;
        while (Distances[i] < s) i++;
        // Fraction of the way between the two waypoints. Equal neighbouring distances would give
        // no finite fraction.
        float t = (s - Distances[i - 1]) / (Distances[i] - Distances[i - 1]);
        Quaternion q = Quaternion.Lerp(w[i - 1].rotation, w[i].rotation, t);
        car.transform.rotation = q;
        // A negative side puts the car to the left of the line.
        car.transform.position = Vector3.Lerp(w[i - 1].position, w[i].position, t) + q * Vector3.right * side;
    }

    // Moves the car frame by frame from s to `to`, checking where the navigation puts it; returns the times it crossed the line
    List<float> Drive(IRDSCarControllerAI car, ref float s, float to, float side)
    {
        List<float> crossings = new List<float>();
        IRDSNavigateTWaypoints nav = car.NavigateTWaypoints;
        // The sign of the step sets the direction. lastPosition holds the standings key from the
        // frame before.
        float step = to > s ? Step : -Step, lastPosition = car.Position;
        int n = Distances.Length;
        while (step > 0 ? s < to : s > to)
        {
            // Decided before s moves: a forward step that takes s past a multiple of Lap, as 999 +
            // 2 with Lap 1000. Backward crossings are never counted.
            bool crosses = step > 0 && Math.Floor((s + step) / Lap) > Math.Floor(s / Lap);
            s += step;
            Place(car, s, side);
            Engine.Frame();
            // Timed after the frame, so it can be compared exactly with times taken in the
            // navigation's events of that frame.
            if (crosses)
                crossings.Add(Time.time);

            // the waypoint passed last (waypoint n - 1 is waypoint 0 again), away from the waypoints themselves
            int at = 0;
            while (at + 2 < n && Distances[at + 1] <= Wrap(s)) at++;
            // Within 5 cm of a waypoint either index may be reported, so the check is skipped
            // there.
            if (Wrap(s) - Distances[at] > 0.05f && Distances[at + 1] - Wrap(s) > 0.05f)
                Assert.Equal(at, nav.currentWaypointS);
            // the look-ahead: the first waypoint at least lookAheadDistance (10 m standing) ahead, in its own frame
            float toPrevious = -wp.waypointsSerialized[nav.previousWaypointSteer].InverseTransformPoint(car.transform.position).z;
            Assert.True(-nav.RelativeWaypointPosition.z >= car.lookAheadDistance);
            Assert.True(nav.previousWaypointSteer == nav.currentWaypointS || toPrevious < car.lookAheadDistance);
            // Distance along the line to the steering waypoint, wrapped across the line: Lap 1000,
            // s 995 and a waypoint at 8 give 13.
            Assert.InRange(Wrap(Distances[nav.currentWaypoint] - Wrap(s)), car.lookAheadDistance - 3, car.lookAheadDistance + 8);
            // on the track: inside both limits, on the racing line's side the car is on
            Assert.True(nav.RelativeWaypointPositionLeftOnCar.x > 0 && nav.RelativeWaypointPositionRightOnCar.x < 0);
            // On the line itself (side 0) the sign is not checked.
            Assert.True(side == 0 || Math.Sign(side) == Math.Sign(nav.RelativeWaypointPositionSideways.x));
            // The standings key is what is left of the race, so it must fall on every forward
            // frame until the race ends.
            if (step > 0 && !car.GetEndRace())
                Assert.True(car.Position < lastPosition, "Position at " + s + ": " + car.Position + " after " + lastPosition);
            lastPosition = car.Position;
        }
        return crossings;
    }

    [Fact]
    public void LapsAreCountedOnceAndTheRaceEndsAfterTheLastOne()
    {
        IRDSCarControllerAI car = StartRace(1, 2)[0];
        IRDSNavigateTWaypoints nav = car.NavigateTWaypoints;
        List<float> lapAt = new List<float>(), lapTimes = new List<float>();
        List<int> laps = new List<int>();
        int ends = 0;
        float endAt = 0;
        nav.OnLapCompletedValue += lap => { laps.Add(lap); lapAt.Add(Time.time); lapTimes.Add(car.EllapsedTime); };
        // the finished car is handed to the AI, which has no wheels to steer here
        nav.OnRaceEnded += () => { ends++; endAt = Time.time; car.enabled = false; };
        // The race start is read before driving, for the lap and total times. The car starts 6 m
        // behind the line.
        float start = car.raceStartTime, s = -6;

        // the grid is behind the line: its first crossing starts lap 1, then two laps, then on round once more
        List<float> crossings = Drive(car, ref s, 3 * Lap + 20, -3);

        // Crossings at 0, Lap, 2 Lap and 3 Lap.
        Assert.Equal(4, crossings.Count);
        // Only one lap event, valued 2. The first crossing starts lap 1 and the second completes
        // it. The third ends the race instead, and the fourth comes after the end.
        Assert.Equal(new List<int> { 2 }, laps);
        Assert.Equal(crossings[1], lapAt[0]);
        Assert.Equal(crossings[1] - start, lapTimes[0], 3);
        Assert.Equal(1, ends);
        Assert.Equal(crossings[2], endAt);
        Assert.Equal(2, nav.Lap);
        Assert.True(car.GetEndRace());
        Assert.Equal(crossings[2] - start, car.GetTotalTime(), 3);
        // EllapsedTime here covers the second lap alone, from the second crossing to the third.
        Assert.Equal(crossings[2] - crossings[1], car.EllapsedTime, 3);
        // The fastest lap is the shorter of the two.
        Assert.Equal(Math.Min(lapTimes[0], car.EllapsedTime), car.fastestLapTime);
        Assert.Equal(0, Engine.exceptionCount);
    }

    [Fact]
    public void StandingsFollowWhoIsAheadOnTheTrackAndALappedCarStaysBehind()
    {
        List<IRDSCarControllerAI> cars = StartRace(2, 3);
        IRDSCarControllerAI a = cars[0], b = cars[1];
        // b starts 4 m further back than a.
        float sa = -6, sb = -10;
        Drive(b, ref sb, 200, 3);
        // b is driven first, so a at 100 m ends up 100 m behind b at 200 m.
        Drive(a, ref sa, 100, -3);
        Assert.Same(b, statistics.GetAllDrivers()[0]);
        Assert.Equal(new[] { 2, 1 }, new[] { a.racePosition, b.racePosition });

        // a goes round past b, on past the line, and laps it: b stays behind though 50 m ahead on the track
        Drive(a, ref sa, 300, -3);
        Assert.Same(a, statistics.GetAllDrivers()[0]);
        Drive(a, ref sa, Lap + 150, -3);
        Assert.Equal(2, a.NavigateTWaypoints.Lap);
        Assert.Equal(1, b.NavigateTWaypoints.Lap);
        Assert.Equal(new[] { 1, 2 }, new[] { a.racePosition, b.racePosition });
        // b has a full lap more to go, less the 50 m it leads on the track: with Lap 1000, about
        // 950.
        Assert.InRange(b.Position - a.Position, Lap - 55, Lap - 45);
        Assert.Equal(0, Engine.exceptionCount);
    }

    [Fact]
    public void WrongWayFiresOnTheReversalAndClearsAfterIt()
    {
        IRDSCarControllerAI car = StartRace(1, 3)[0];
        IRDSNavigateTWaypoints nav = car.NavigateTWaypoints;
        List<bool> wrongWay = new List<bool>();
        List<int> laps = new List<int>();
        nav.OnWrongWay += w => wrongWay.Add(w);
        nav.OnLapCompletedValue += lap => laps.Add(lap);
        float s = -6;

        // away over the line, back over it for a while, then on again over it: no lap yet
        Drive(car, ref s, 100, -3);
        Assert.Empty(wrongWay);
        // Reversing over the line raises wrong way once, not on every frame.
        Drive(car, ref s, -40, -3);
        Assert.Equal(new List<bool> { true }, wrongWay);
        Assert.True(car.GetWrongWay());
        // Going forward again clears it. These recrossings of the line add no lap.
        Drive(car, ref s, 200, -3);
        Assert.Equal(new List<bool> { true, false }, wrongWay);
        Assert.False(car.GetWrongWay());

        // a jump further on, as a respawn puts a car, then round to the line: one lap
        s = Distances[120] + 1;
        Drive(car, ref s, Lap + 20, -3);
        Assert.Equal(new List<bool> { true, false }, wrongWay);
        // Lap 2 comes from the crossing at Lap. The back-and-forth crossings before it added none.
        Assert.Equal(new List<int> { 2 }, laps);
        Assert.Equal(0, Engine.exceptionCount);
    }
}
