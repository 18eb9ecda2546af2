using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The driving aids on the example's track, each in a race of one AI car (or as said): obstacles, unstuck and respawn,
// the speed restriction, dynamic difficulty, trailer towing and external car physics.
public class DrivingAidsTests
{
    readonly Xunit.Abstractions.ITestOutputHelper output;
    public DrivingAidsTests(Xunit.Abstractions.ITestOutputHelper output) { this.output = output; }
    static IRDSCarControllerAI OneCar(Action<IRDSLevelLoadVariables> configure = null)
    {
        return RaceScene.Load(new RaceSettings { aiCars = 1, startCounterTime = 1 }, configure).GetAllDrivers()[0];
    }

    static GameObject Box(string tag, Vector3 position, Vector3 size)
    {
        GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        box.tag = tag;
        box.transform.position = position;
        box.transform.localScale = size;
        return box;
    }

    // Runs the loop for `seconds`, calling `step` after each frame
    static void Run(float seconds, Action step)
    {
        float end = Time.time + seconds;
        while (Time.time < end - 0.001f)
        {
            Engine.Frame();
            step();
        }
    }

    // An IRDSObstacle tagged "obstacle" on the racing line of the first straight: the car's sensor sees it and the AI steers round it;
    // a box tagged "obstacle" without one, off the track beyond the first corner, the sensor passes by; an obstacle on a cart's box
    // moves with the cart's body, on the cart's root as on a car
    [Fact]
    public void TheAISteersRoundAnObstacleOnTheRacingLine()
    {
        IRDSCarControllerAI car = OneCar();
        GameObject crate = Box("obstacle", new Vector3(0f, 0.75f, 200f), new Vector3(1.5f, 1.5f, 1.5f));
        crate.AddComponent<IRDSObstacle>();
        Box("obstacle", new Vector3(0f, 0.75f, 245f), new Vector3(1.5f, 1.5f, 1.5f));
        GameObject cart = new GameObject("Cart");
        cart.transform.position = new Vector3(-60f, 5f, 0f);
        Rigidbody cartBody = cart.AddComponent<Rigidbody>();
        cartBody.useGravity = false;
        cartBody.velocity = new Vector3(0f, 0f, 3f);
        GameObject load = Box("obstacle", cart.transform.position, Vector3.one);
        load.transform.parent = cart.transform;
        IRDSObstacle loadObstacle = load.AddComponent<IRDSObstacle>();
        bool seen = false, hit = false;
        float sideAtCrate = 0, minSpeed = float.MaxValue;
        Run(8f, () =>
        {
            seen |= car.obstacleVars.Contains(crate.GetComponent<IRDSObstacle>());
            float z = car.transform.position.z;
            if (z > 197f && z < 203f)
            {
                sideAtCrate = Mathf.Max(sideAtCrate, Mathf.Abs(car.transform.position.x));
                minSpeed = Mathf.Min(minSpeed, car.GetCarSpeed());
            }
            Bounds a = car.GetComponent<Collider>().bounds, b = crate.GetComponent<Collider>().bounds;
            hit |= Mathf.Abs(a.center.x - b.center.x) < (a.size.x + b.size.x) / 2f && Mathf.Abs(a.center.z - b.center.z) < (a.size.z + b.size.z) / 2f;
        });
        output.WriteLine("crate seen by the sensor " + seen + ", hit " + hit + "; passing it " + sideAtCrate.ToString("F2") + " m off its centre at " + minSpeed.ToString("F1") + " m/s or more; at " + Time.time.ToString("F1") + " s the car is at (" + car.transform.position.x.ToString("F1") + ", " + car.transform.position.z.ToString("F1") + ")");
        Assert.True(seen);
        Assert.False(hit);
        Assert.True(sideAtCrate > 0.75f + car.CarWidth / 2f, "passes beside the crate, " + sideAtCrate + " m off its centre");
        Assert.True(minSpeed > 15f);
        Assert.True(car.transform.position.z > 225f, "drove on into the first corner");
        Assert.DoesNotContain(null, car.obstacleVars);
        Assert.False(loadObstacle.isStatic);
        Assert.Equal(3f, loadObstacle.Speed.z, 2);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // A wall (no obstacle) across the track: the car hits it and stands; after unstuckTime it reverses (OnUnstuck, OnUnStucked), then drives on
    [Fact]
    public void AStuckCarReversesOutAndDrivesOn()
    {
        IRDSCarControllerAI car = OneCar(race => race.unstuckTime = 2f);
        GameObject wall = Box("Untagged", new Vector3(0f, 1f, 200f), new Vector3(14f, 2f, 1f));
        float unstuck = -1, unstucked = -1;
        car.OnUnstuck += () => unstuck = Time.time;
        car.OnUnStucked += () => unstucked = Time.time;
        float stopped = -1, reverse = 0;
        Run(12f, () =>
        {
            if (stopped < 0 && car.transform.position.z > 190f && car.GetCarSpeed() < 0.5f)
                stopped = Time.time;
            if (car.GetStucked())
                reverse = Mathf.Min(reverse, car.GetCarInputs().bodyVelocity.z);
        });
        output.WriteLine("stopped " + stopped + " unstuck " + unstuck + " unstucked " + unstucked + " reverse " + reverse);
        Assert.True(stopped > 0);
        Assert.InRange(unstuck - stopped, 1.8f, 2.6f);
        Assert.True(reverse < -3f, "backs away at " + -reverse + " m/s");
        Assert.True(unstucked > unstuck);
        UnityEngine.Object.Destroy(wall);
        Engine.Run(4f);
        output.WriteLine("wall removed; 4 s later the car is at z " + car.transform.position.z.ToString("F1") + ", " + car.GetCarSpeed().ToString("F1") + " m/s");
        Assert.True(car.transform.position.z > 210f);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // Upside down for respawnTime: FlipCar puts it back on its wheels at its waypoint (OnRespawn); FlipCar and RespawnAtWaypoint by call
    [Fact]
    public void AFlippedCarIsPutBackOnItsWheelsAtItsWaypoint()
    {
        IRDSCarControllerAI car = OneCar(race => race.respawnTime = 3f);
        List<float> respawns = new List<float>();
        Vector3 respawnedAt = Vector3.zero, waypointAt = Vector3.zero;
        car.OnRespawn += () =>
        {
            respawns.Add(Time.time);
            respawnedAt = car.transform.position;
            waypointAt = car.NavigateTWaypoints.waypoints[car.NavigateTWaypoints.currentWaypointS].position;
        };
        Engine.Run(5f);
        car.transform.position += Vector3.up * 1.5f;
        car.transform.rotation = car.transform.rotation * Quaternion.Euler(0, 0, 180);
        float flipped = Time.time;
        Engine.Run(3.2f);
        output.WriteLine("flipped at " + flipped.ToString("F2") + " s, OnRespawn at " + respawns[0].ToString("F2") + " s at (" + respawnedAt.x.ToString("F2") + ", " + respawnedAt.y.ToString("F2") + ", " + respawnedAt.z.ToString("F2") + "), its waypoint at (" + waypointAt.x.ToString("F2") + ", " + waypointAt.y.ToString("F2") + ", " + waypointAt.z.ToString("F2") + ")");
        Assert.Single(respawns);
        Assert.InRange(respawns[0] - flipped, 2.9f, 3.2f);
        Assert.Equal(waypointAt + Vector3.up * car.respawnHeight, respawnedAt);
        Engine.Run(1f);
        output.WriteLine("1 s later: up " + car.transform.up.y.ToString("F3") + ", " + car.GetCarSpeed().ToString("F1") + " m/s");
        Assert.True(Vector3.Dot(car.transform.up, Vector3.up) > 0.98f, "on its wheels");
        Assert.True(car.GetCarSpeed() > 1f);

        Assert.True(car.FlipCar());
        Assert.Equal(car.NavigateTWaypoints.waypoints[car.NavigateTWaypoints.currentWaypointS].position + Vector3.up * car.respawnHeight, car.transform.position);
        Assert.Equal(2, respawns.Count);

        car.RespawnAtWaypoint(100, false, true);
        Assert.Equal(car.NavigateTWaypoints.waypoints[100].position + Vector3.up * car.respawnHeight, car.transform.position);
        Engine.Run(3f);
        output.WriteLine("RespawnAtWaypoint(100): 3 s later at waypoint " + car.NavigateTWaypoints.currentWaypointS + ", " + car.NavigateTWaypoints.RelativeWaypointPositionSideways.x.ToString("F2") + " m off the line, " + car.GetCarSpeed().ToString("F1") + " m/s");
        Assert.InRange(car.NavigateTWaypoints.currentWaypointS, 101, 115);
        Assert.True(Mathf.Abs(car.NavigateTWaypoints.RelativeWaypointPositionSideways.x) < 3f);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // respawnOutOfLimitMaxDistance (10 m): a car 6 m outside the right limit drives back; one 18 m outside is respawned at its waypoint
    [Fact]
    public void ACarFartherThanTheMaxDistanceOutsideTheLimitsIsRespawned()
    {
        IRDSCarControllerAI car = OneCar(race => race.respawnOutOfLimitMaxDistance = 10f);
        Assert.Equal(10f, car.respawnOutOfLimitMaxDistance);
        int respawns = 0;
        car.OnRespawn += () => respawns++;
        Engine.Run(5f);
        car.transform.position += car.transform.right * (ExampleTrack.HalfWidth + 6f);
        Engine.Run(0.5f);
        output.WriteLine("6 m outside the right limit: " + respawns + " respawn, now " + (car.NavigateTWaypoints.RelativeWaypointPositionRightOnCar.x).ToString("F1") + " m outside");
        Assert.Equal(0, respawns);
        car.transform.position += car.transform.right * 12f;
        Engine.Run(0.1f);
        output.WriteLine("moved 12 m farther out: " + respawns + " respawn, now " + car.NavigateTWaypoints.RelativeWaypointPositionSideways.x.ToString("F2") + " m off the line at waypoint " + car.NavigateTWaypoints.currentWaypointS);
        Assert.Equal(1, respawns);
        Assert.True(Mathf.Abs(car.NavigateTWaypoints.RelativeWaypointPositionSideways.x) < 1f);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // EnableSpeedRestriction on waypoints 40-52 of the long straight: at most the limit inside the zone from its first waypoint, faster before and after it;
    // a hairpin on a crest: the lower of the two limits, the corner's
    [Fact]
    public void TheSpeedRestrictionHoldsInsideItsZoneOnly()
    {
        // a driver of the example's range at 0.93 (at 0.87, its ABS holds the brake off in a downshift just before the zone, and it enters at 13.4 m/s)
        IRDSCarControllerAI car = OneCar(race => race.driverSettings = new[] { new DriversSettings { CorneringSpeedFactorMin = 0.93f, CorneringSpeedFactorMax = 0.93f } });
        car.EnableSpeedRestriction(40, 52, false, 12f);
        // the hairpin's waypoints on a gentle crest too (its limit, 140 m/s, above the corner's)
        for (int i = 0; i < car.NavigateTWaypoints.radius.Length; i++)
            if (car.NavigateTWaypoints.radius[i] < 20f) car.NavigateTWaypoints.radiusHill[i] = 2000f;
        float inside = 0, before = 0, after = 0, hairpin = 0;
        Run(32f, () =>
        {
            int s = car.NavigateTWaypoints.currentWaypointS;
            if (s >= 40 && s <= 52) inside = Mathf.Max(inside, car.GetCarSpeed());
            if (s >= 30 && s < 40) before = Mathf.Max(before, car.GetCarSpeed());
            if (s > 52 && s < 75) after = Mathf.Max(after, car.GetCarSpeed());
            if (car.NavigateTWaypoints.radiusHill[s] == 2000f) hairpin = Mathf.Max(hairpin, car.GetCarSpeed());
        });
        output.WriteLine("limit 12 m/s on waypoints 40-52: top speed on waypoints 30-39 " + before.ToString("F1") + ", on 40-52 " + inside.ToString("F1") + ", on 53-74 " + after.ToString("F1") + " m/s; in the hairpin on a crest " + hairpin.ToString("F1") + " m/s");
        Assert.True(inside <= 12.5f, "inside " + inside);
        Assert.True(before > 20f, "before " + before);
        Assert.True(after > 18f, "after " + after);
        Assert.True(hairpin < 20f, "hairpin " + hairpin);   // about 18 m/s, as without the crest
        car.DisableSpeedRestriction();
        Assert.Equal(0f, car.spdLimit);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // enableDAC: an AI car far ahead of player 1 corners slower and brakes earlier, one far behind corners faster and brakes later
    [Fact]
    public void DynamicDifficultyFollowsTheGapToPlayerOne()
    {
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 3, startCounterTime = 1 }, race =>
        {
            race.enableDAC = true;
            race.driverSettings[0].trgtDistFromPlayerMin = race.driverSettings[0].trgtDistFromPlayerMax = 15f;   // each AI aims 15 m behind player 1
        });
        Engine.Run(9f);
        IRDSCarControllerAI[] cars = statistics.GetAllDrivers();
        IRDSCarControllerAI player1 = cars.Single(c => c.playerNumber == 0);
        IRDSCarControllerAI ahead = cars.First(c => c != player1), behind = cars.Last(c => c != player1);
        int s = player1.NavigateTWaypoints.currentWaypointS;
        ahead.RespawnAtWaypoint(s + 16, false, false);
        behind.RespawnAtWaypoint(s - 16, false, false);
        Engine.Run(0.5f);
        foreach (var c in cars) output.WriteLine(c.GetDriverName() + " P" + c.racePosition + " idx " + c.player1IndexDAC + " -> " + (c.player1IndexDAC >= 0 ? c.OpponentsVar[c.player1IndexDAC].GetDriverName() : "") + " p1 " + (c == player1) + " gap " + (c.Position - player1.Position) + " corner " + c.CorneringSpeedFactorDAC + " [" + c.minCorneringSpeedFactorDAC + "," + c.maxCorneringSpeedFactorDAC + "] aggr " + c.AggressivenessOnBrake + " [" + c.minAgressivenesOnBrakeDAC + "," + c.maxAgressivenesOnBrakeDAC + "]");
        Assert.True(ahead.Position - player1.Position < -ahead.targetDistanceFromPlayerThreshold);
        Assert.True(ahead.racePosition < player1.racePosition && behind.racePosition > player1.racePosition);
        Assert.True(behind.Position - player1.Position > behind.targetDistanceFromPlayer + behind.targetDistanceFromPlayerThreshold);
        Assert.Equal(ahead.minCorneringSpeedFactorDAC, ahead.CorneringSpeedFactorDAC, 3);
        Assert.Equal(ahead.maxAgressivenesOnBrakeDAC, ahead.AggressivenessOnBrake, 3);
        Assert.Equal(behind.maxCorneringSpeedFactorDAC, behind.CorneringSpeedFactorDAC, 3);
        Assert.Equal(behind.minAgressivenesOnBrakeDAC, behind.AggressivenessOnBrake, 3);
        Assert.True(behind.CorneringSpeedFactorDAC > ahead.CorneringSpeedFactorDAC && behind.AggressivenessOnBrake < ahead.AggressivenessOnBrake);
        Assert.False(player1.enableDAC);
        Assert.Equal(1f, player1.CorneringSpeedFactorDAC);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // A trailer (IRDSCarControllInput) in the car prefab, hitched by a joint: detached at Awake, towed round the first corner with the
    // car's inputs, carried along by a respawn
    [Fact]
    public void TheTrailerFollowsItsCarWithItsInputs()
    {
        IRDSCarControllerAI car = OneCar(race =>
        {
            race.driverSettings[0].CorneringSpeedFactorMin = race.driverSettings[0].CorneringSpeedFactorMax = 0.6f;   // towing: slower corners
            Towing.AddTrailer(race.CarsForRace[0]);
        });
        IRDSCarControllInput trailer = car.GetCarInputs().trailer;
        Assert.True(trailer.transform.parent == null);
        Assert.NotEqual(car.GetComponent<Rigidbody>(), trailer.GetComponent<Rigidbody>());
        float maxOffset = 0, brakeDifference = 0, maxBrake = 0;
        Run(17f, () =>
        {
            Vector3 local = car.transform.InverseTransformPoint(trailer.transform.position);
            maxOffset = Mathf.Max(maxOffset, Mathf.Max(Mathf.Abs(local.z + 4.7f), Mathf.Abs(local.x)));
            maxBrake = Mathf.Max(maxBrake, car.GetCarInputs().brake);
            brakeDifference = Mathf.Max(brakeDifference, Mathf.Abs(trailer.brake - car.GetCarInputs().brake));
        });
        output.WriteLine("car " + car.transform.position.x + "," + car.transform.position.z + " maxOffset " + maxOffset + " maxBrake " + maxBrake + " brakeDiff " + brakeDifference);
        Assert.True(car.transform.position.x > 120f, "round the first corner and along the straight");
        Assert.True(maxOffset < 0.6f, "trailer within " + maxOffset + " m of its place behind the car");
        Assert.True(maxBrake > 0.5f);
        Assert.Equal(0f, brakeDifference);
        Assert.Equal(car.GetCarInputs().inputSteer, trailer.inputSteer, 3);

        int back = car.NavigateTWaypoints.currentWaypointS - 10;   // 50 m back on the same straight
        car.RespawnAtWaypoint(back, false, false);
        Assert.Equal(car.NavigateTWaypoints.waypoints[back].position + Vector3.up * car.respawnHeight, car.transform.position);
        output.WriteLine("respawn local " + car.transform.InverseTransformPoint(trailer.transform.position).x + "," + car.transform.InverseTransformPoint(trailer.transform.position).z);
        Assert.True(trailer.transform.parent == null);
        Assert.True((car.transform.InverseTransformPoint(trailer.transform.position) - new Vector3(0, 0, -4.7f)).magnitude < 1f);
        Engine.Run(2f);
        output.WriteLine("after local " + car.transform.InverseTransformPoint(trailer.transform.position).x + "," + car.transform.InverseTransformPoint(trailer.transform.position).z + " v " + car.GetCarSpeed() + " wp " + car.NavigateTWaypoints.currentWaypointS);
        Assert.True(car.NavigateTWaypoints.currentWaypointS > back + 3);
        Assert.True((car.transform.InverseTransformPoint(trailer.transform.position) - new Vector3(0, 0, -4.7f)).magnitude < 1f);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // isExternalCarPhysics: a kart without IRDS's drivetrain and wheels; the AI writes throttle, brake, steering and target gear,
    // another physics (ToyPhysics) reads them and moves it round the first corner, shifting up and braking for the hairpin
    [Fact]
    public void TheAIDrivesAnExternalPhysicsThroughItsInputsAndTargetGear()
    {
        IRDSCarControllerAI car = OneCar(race =>
        {
            race.CarsForRace = new[] { ToyPhysics.Kart() };
            race.firstPlayerSettings.selectedCar = race.CarsForRace[0].name;
        });
        IRDSCarControllInput input = car.GetCarInputs();
        Assert.True(car.isExternalCarPhysics && input.Drivetrain == null);
        Engine.Frame();
        output.WriteLine("exceptions " + Engine.exceptionCount + " targets " + string.Join(",", ApiScene.CameraTargets().Select(c => c == null ? "null" : c.GetDriverName())) + " car " + car.GetDriverName());
        Assert.Contains(car, ApiScene.CameraTargets());
        HashSet<int> gears = new HashSet<int>();
        float maxSteer = 0, maxBrake = 0, maxSpeed = 0;
        Run(20f, () =>
        {
            gears.Add(input.targetGearExtarnelPhysics);
            maxSteer = Mathf.Max(maxSteer, input.inputSteer);
            maxSpeed = Mathf.Max(maxSpeed, car.GetCarSpeed());
            if (car.NavigateTWaypoints.currentWaypointS > 60) maxBrake = Mathf.Max(maxBrake, input.brake);
        });
        output.WriteLine("target gears written " + string.Join(",", gears.OrderBy(g => g)) + "; max steering " + maxSteer.ToString("F2") + ", top speed " + maxSpeed.ToString("F1") + " m/s, max brake before the hairpin " + maxBrake.ToString("F2") + "; now at waypoint " + car.NavigateTWaypoints.currentWaypointS + ", " + car.NavigateTWaypoints.RelativeWaypointPositionSideways.x.ToString("F2") + " m off the line");
        Assert.Subset(gears, new HashSet<int> { 1, 2, 3, 4, 5 });
        Assert.True(maxSteer > 0.05f, "steers right into the first corner");
        Assert.True(maxSpeed > 25f);
        Assert.True(maxBrake > 0.5f, "brakes for the hairpin");
        Assert.True(car.NavigateTWaypoints.currentWaypointS > 70);
        Assert.True(Mathf.Abs(car.NavigateTWaypoints.RelativeWaypointPositionSideways.x) < ExampleTrack.HalfWidth);
        Assert.NotNull(IRDSPlaceCars.Instance.AddNewAICar(IRDSLevelLoadVariables.Instance.CarsForRace[0], Color.red, "Added Kart"));
        Assert.Equal(0, Engine.exceptionCount);
    }
}

// The trailer of the towing test, and what Unity's joint would do: a tow hitch (a stiff spring-damper between the car's tow ball and
// the trailer's tongue) and the trailer's axle (no side slip; it brakes with the brake input the car copies to the trailer)
public class Towing : MonoBehaviour
{
    public Rigidbody car;
    static readonly Vector3 towBall = new Vector3(0f, 0.5f, -2.6f), tongue = new Vector3(0f, 0.5f, 2.1f), axle = new Vector3(0f, 0.3f, -0.5f);
    Rigidbody body;
    IRDSCarControllInput input;

    // A 300 kg box trailer 4.7 m behind the car, as a child of the car prefab (IRDSCarControllInput.Awake detaches it)
    public static void AddTrailer(GameObject carPrefab)
    {
        GameObject trailer = new GameObject("Trailer");
        trailer.transform.parent = carPrefab.transform;
        trailer.transform.localPosition = new Vector3(0f, 0f, -4.7f);
        trailer.layer = ExampleCar.CarLayer;
        trailer.AddComponent<Rigidbody>().mass = 300f;
        BoxCollider box = trailer.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.7f, 0f);
        box.size = new Vector3(1.6f, 1f, 3f);
        IRDSCarControllInput input = trailer.AddComponent<IRDSCarControllInput>();
        input.centerOfMass = new GameObject("CenterOfMass").transform;
        input.centerOfMass.parent = trailer.transform;
        input.wheels = new IRDSWheel[0];
        trailer.AddComponent<Towing>().car = carPrefab.GetComponent<Rigidbody>();
        carPrefab.GetComponent<IRDSCarControllInput>().trailer = input;
    }

    void Start()
    {
        body = GetComponent<Rigidbody>();
        input = GetComponent<IRDSCarControllInput>();
    }

    void FixedUpdate()
    {
        Vector3 a = car.transform.TransformPoint(towBall), b = transform.TransformPoint(tongue);
        Vector3 pull = (a - b) * 30000f + (car.GetPointVelocity(a) - body.GetPointVelocity(b)) * 3000f;
        body.AddForceAtPosition(pull, b);
        car.AddForceAtPosition(-pull, a);
        Vector3 p = transform.TransformPoint(axle), v = body.GetPointVelocity(p);
        float grip = body.mass * 9.81f, perStep = body.mass / Time.fixedDeltaTime;
        float side = Mathf.Clamp(-Vector3.Dot(v, transform.right) * perStep * 0.5f, -grip, grip);
        float brake = -Mathf.Clamp(Vector3.Dot(v, transform.forward) * perStep, -grip, grip) * input.brake * 0.8f;
        body.AddForceAtPosition(transform.right * side + transform.forward * brake, p);
    }
}

// Another car physics for isExternalCarPhysics (a plain kinematic kart): it gives the AI its grip, brake deceleration, steering lock,
// front wheels, gears and top speed through the AI's external-physics setters, and moves the car from the inputs and target gear the AI writes
public class ToyPhysics : MonoBehaviour
{
    public Transform[] frontWheels;
    float speed;
    IRDSCarControllInput input;
    Rigidbody body;

    public static GameObject Kart()
    {
        GameObject kart = new GameObject("Kart");
        kart.SetActive(false);
        kart.tag = "Player";
        kart.layer = ExampleCar.CarLayer;
        kart.AddComponent<Rigidbody>().mass = 300f;
        BoxCollider box = kart.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.4f, 0f);
        box.size = new Vector3(1.4f, 0.6f, 2.6f);
        IRDSCarControllInput input = kart.AddComponent<IRDSCarControllInput>();
        input.centerOfMass = Child(kart, "CenterOfMass", Vector3.zero);
        input.wheels = new IRDSWheel[0];
        IRDSCarControllerAI ai = kart.AddComponent<IRDSCarControllerAI>();
        ai.isExternalCarPhysics = true;
        ai.enabled = false;
        Child(kart, "ExteriorViewFar", new Vector3(0f, 2f, -5f)).gameObject.AddComponent<IRDSCameraPosition>();
        kart.AddComponent<ToyPhysics>().frontWheels = new[] { Child(kart, "FL", new Vector3(-0.6f, 0.2f, 1f)), Child(kart, "FR", new Vector3(0.6f, 0.2f, 1f)) };
        return kart;
    }

    static Transform Child(GameObject parent, string name, Vector3 localPosition)
    {
        Transform child = new GameObject(name).transform;
        child.parent = parent.transform;
        child.localPosition = localPosition;
        return child;
    }

    void Awake()
    {
        input = GetComponent<IRDSCarControllInput>();
        body = GetComponent<Rigidbody>();
        IRDSCarControllerAI ai = GetComponent<IRDSCarControllerAI>();
        ai.SetFrictionExtaernalPhysics(new float[] { 1f, 1f });
        ai.SetMaxSteerLockExternalPhysics(30f);
        ai.tireBrakeForce = 9f;
        ai.SetIRDSWheelsCenter(frontWheels);
        input.gearRatiosLengthExternalPhysics = 6;
        input.gearSpeedsExternalCarPhysics = new float[] { 10f, 0f, 12f, 20f, 28f, 36f };
    }

    void Start()
    {
        input.SetTopSpeedExternalPhysics(45f);
    }

    void FixedUpdate()
    {
        int gear = input.targetGearExtarnelPhysics;   // 0 reverse, 1 neutral, 2.. forward
        float top = input.gearSpeedsExternalCarPhysics[gear] * 1.15f;
        float drive = gear == 1 ? 0f : input.inputTorque * (gear == 0 ? -4f : 7f * Mathf.Clamp01(1f - Mathf.Abs(speed) / top));
        speed += (drive - input.brake * 9f * Mathf.Sign(speed) - 0.0005f * speed * speed) * Time.fixedDeltaTime;
        float yaw = speed / 2.6f * Mathf.Tan(input.inputSteer * 30f * Mathf.Deg2Rad);
        body.velocity = transform.forward * speed + Vector3.up * body.velocity.y;
        body.angularVelocity = new Vector3(0f, yaw, 0f);
    }
}
