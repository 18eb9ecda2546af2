/*
 * Drives the example car on the example track through its input setters and checks the physics
 * results. After settling, each wheel's suspension compression must lie within 0.1 to 0.9 and the
 * car must stay on its slot. Under throttle it must gain rpm, speed and gears, braking must stop
 * it within 10 s, and steering one way then the other must turn it over 30 degrees each way. Spawn
 * and ParkOnIce build the scene inside Engine.Load, and time moves only through Engine.Run, Frame
 * and RunUntil. Each test starts with Engine.Reset and sets the static IRDSStatistics.canRace,
 * clearing it in finally because the flag outlives the test.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The example's car driven through its own input (IRDSCarControllInput's setters), the AI not driving it.
public class CarPhysicsTests
{
    readonly ITestOutputHelper output;
    public CarPhysicsTests(ITestOutputHelper output) { this.output = output; }

    // The example's track with one car on its first grid slot, facing the start line along +z (its wheels with their WheelColliders, as a prefab may hold them).
    static GameObject Spawn(bool arcade, bool oldSuspension, bool wheelColliders = false)
    {
        // Assigned inside the Engine.Load callback and read after Load returns.
        GameObject car = null;
        Engine.Load(() =>
        {
            IRDSWPManager wp = ExampleTrack.Build(new GameObject("IRDS"));
            Transform slot = wp.transform.parent.Find("Grid").Find("Slot1");
            GameObject template = ExampleCar.Build(arcade);
            // The template is edited before Instantiate, so the scene copy inherits the suspension
            // choice and any added WheelColliders.
            if (!oldSuspension)
                foreach (IRDSWheel w in template.GetComponent<IRDSCarControllInput>().wheels) w.oldSuspension = false;
            if (wheelColliders)
                foreach (IRDSWheel w in template.GetComponent<IRDSCarControllInput>().wheels) w.gameObject.AddComponent<WheelCollider>();
            // Placed 5 cm above the slot, so the car starts clear of the ground and must settle
            // onto its suspension.
            car = (GameObject)UnityEngine.Object.Instantiate(template, slot.position + Vector3.up * 0.05f, slot.rotation);
            car.SetActive(true);
        });
        return car;
    }

    // A car built without a fuel tank, parked on the second grid slot on a frictionless patch that the scene's skid marks list.
    static GameObject ParkOnIce()
    {
        GameObject car = null;
        Engine.Load(() =>
        {
            // Zero dynamic friction makes the patch frictionless; listing it in the skid marks'
            // materials makes it a surface the scene knows.
            var ice = new PhysicMaterial { dynamicFriction = 0f };
            RaceScene.Skidmarks().physicsMaterials.Add(new IRDSSkidmarks.PhysicMaterialSettings { physicsMaterials = ice });
            var patch = new GameObject("Ice").AddComponent<BoxCollider>();
            // The patch spans x 1.5 to 4.5 and z 117 to 123, and its top is at -0.04 + 0.05 =
            // 0.01, just under the car placed at y 0.06.
            patch.transform.position = new Vector3(3f, -0.04f, 120f);
            patch.size = new Vector3(3f, 0.1f, 6f);
            patch.sharedMaterial = ice;
            GameObject template = ExampleCar.Build();
            // Destroyed immediately and both drivetrain references cleared, so the copy has no
            // fuel tank at all; the later exception count checks the car copes without one.
            UnityEngine.Object.DestroyImmediate(template.transform.Find("FuelTank").gameObject);
            template.GetComponent<IRDSDrivetrain>().fuelTank = null;
            template.GetComponent<IRDSDrivetrain>().fuelTankBody = null;
            car = (GameObject)UnityEngine.Object.Instantiate(template, new Vector3(3f, 0.06f, 120f), Quaternion.identity);
            car.SetActive(true);
        });
        return car;
    }

    static string V(Vector3 v) { return "(" + v.x.ToString("F2") + ", " + v.y.ToString("F2") + ", " + v.z.ToString("F2") + ")"; }

    /// <summary>
    /// Signed heading change wrapped into -180 to 180. From 170 to -170, C#'s % keeps the sign,
    /// giving -340, which is below -180, so the result is +20.
    /// </summary>
    static float Turn(float from, float to) { float d = (to - from) % 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }

    /// <summary>
    /// Yaw in degrees: 0 along +z and 90 along +x, so a right turn seen from above gives a positive
    /// Turn.
    /// </summary>
    static float Heading(GameObject car) { Vector3 f = car.transform.forward; return Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg; }

    /// <summary>
    /// Three cases: the old suspension with and without WheelColliders on the wheels, and the new
    /// suspension without them.
    /// </summary>
    [Theory]
    [InlineData(true, false)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void FullPhysicsCarSettlesAcceleratesShiftsBrakesAndTurns(bool oldSuspension, bool wheelColliders)
    {
        Engine.Reset();
        IRDSStatistics.canRace = true;   // the automatic gearbox shifts once the race runs
        try
        {
            GameObject car = Spawn(false, oldSuspension, wheelColliders);
            // A second car, parked on the ice; only its first wheel is checked.
            IRDSWheel parked = ParkOnIce().GetComponent<IRDSCarControllInput>().wheels[0];
            var input = car.GetComponent<IRDSCarControllInput>();
            var drivetrain = car.GetComponent<IRDSDrivetrain>();
            var body = car.GetComponent<Rigidbody>();

            // Three seconds for both cars to drop onto their suspension and come to rest.
            Engine.Run(3f);
            foreach (IRDSWheel w in input.wheels)
            {
                output.WriteLine(w.wheelPosition + " compression " + w.compression + " normal " + w.GetNormalForce());
                Assert.InRange(w.compression, 0.1f, 0.9f);
            }
            Assert.Equal(0, Engine.exceptionCount);   // the parked car woke without its fuel tank
            Assert.InRange(parked.compression, 0.1f, 0.9f);
            // Fails if the damping-ratio round trip does not return within 5 s, rather than
            // letting the test hang.
            Assert.True(Task.Run(() => parked.SetDampingRatio(parked.GetDampingRatio())).Wait(5000));   // its suspension set up anew on the ice
            output.WriteLine("rest y " + car.transform.position.y + " v " + body.velocity.magnitude + " pos " + V(car.transform.position));
            Assert.True(body.velocity.magnitude < 0.05f);
            Vector3 start = car.transform.position;
            // The slot lies at x -3, z 124; the car must rest within 5 cm of it horizontally.
            Assert.True(new Vector2(start.x - -3f, start.z - 124f).magnitude < 0.05f);   // not drifting off its slot
            Assert.InRange(car.transform.position.y, -0.1f, 0.1f);   // body's box bottom 0.2 m above the root: clear of the ground

            input.StartEngine();
            Engine.Run(1.5f);
            Assert.True(drivetrain.engineStarted);
            float idle = drivetrain.rpm;
            output.WriteLine("idle rpm " + idle);

            input.setThrottleInput(1f);
            float maxRpm = 0f;
            int maxGear = 0;
            // 500 frames, which the log below calls 10 s; gear and rpm are tracked as maximums
            // because both fall back after each shift.
            for (int i = 0; i < 500; i++)
            {
                Engine.Frame();
                maxRpm = Math.Max(maxRpm, drivetrain.rpm);
                maxGear = Math.Max(maxGear, drivetrain.gear);
            }
            // Velocity in the car's own frame: z is forward speed and x is side slip.
            Vector3 local = car.transform.InverseTransformDirection(body.velocity);
            output.WriteLine("after 10 s throttle: velocity " + V(local) + " gear " + drivetrain.gear + " max gear " + maxGear + " max rpm " + maxRpm + " pos " + V(car.transform.position));
            Assert.True(maxRpm > idle + 2000f);
            Assert.True(input.wheels[2].angularVelocity > 20f);
            Assert.True(local.z > 25f);
            Assert.True(Math.Abs(local.x) < 1f);
            Assert.True(maxGear >= 4);
            Assert.True(car.transform.position.z - start.z > 100f);

            input.setThrottleInput(0f);
            input.setBrakeInput(1f);
            float z0 = car.transform.position.z, t0 = Time.time;
            // RunUntil's result is asserted, so the stop below 0.3 m/s must come within its 10 s
            // limit.
            Assert.True(Engine.RunUntil(() => body.velocity.magnitude < 0.3f, 10f));
            output.WriteLine("from " + local.z + " m/s stopped in " + (Time.time - t0) + " s, " + (car.transform.position.z - z0) + " m");

            input.setBrakeInput(0f);
            input.setThrottleInput(0.5f);
            // Not asserted; it only brings the car above 12 before the throttle drops for the
            // turns.
            Engine.RunUntil(() => input.GetCarSpeed() > 12f, 10f);
            input.setThrottleInput(0.3f);
            float h0 = Heading(car);
            input.setSteerInput(1f);
            Engine.Run(2f);
            // Two seconds of full right steer, measured as a signed heading change; the left turn
            // is measured from the heading reached here.
            float right = Turn(h0, Heading(car));
            h0 = Heading(car);
            input.setSteerInput(-1f);
            Engine.Run(2f);
            float left = Turn(h0, Heading(car));
            output.WriteLine("turned right " + right + " deg, then left " + left + " deg; speed " + input.GetCarSpeed());
            Assert.True(right > 30f);
            Assert.True(left < -30f);
            Assert.Equal(0, Engine.exceptionCount);
        }
        finally { IRDSStatistics.canRace = false; }
    }

    [Fact]
    public void ArcadeCarRestsOnTheGroundDrivesAndTurns()
    {
        Engine.Reset();
        IRDSStatistics.canRace = true;
        try
        {
            // The arcade car, using IRDSSimplePhysics, with the old suspension and no
            // WheelColliders.
            GameObject car = Spawn(true, true);
            var input = car.GetComponent<IRDSCarControllInput>();
            var simple = car.GetComponent<IRDSSimplePhysics>();
            var drivetrain = car.GetComponent<IRDSDrivetrain>();
            var body = car.GetComponent<Rigidbody>();
            var road = new PhysicMaterial { dynamicFriction = 1f };
            // A material on the ground only, so the contactMaterial assertion can tell the road
            // from the trigger, which has none.
            GameObject.Find("Ground").GetComponent<BoxCollider>().sharedMaterial = road;
            var checkPoint = new GameObject("CheckPoint").AddComponent<BoxCollider>();   // a trigger across the track on the track's trigger layer, where the car stands
            checkPoint.gameObject.layer = ExampleTrack.TriggerLayer;
            checkPoint.isTrigger = true;
            checkPoint.transform.position = car.transform.position;
            checkPoint.size = new Vector3(20f, 3f, 1f);

            Engine.Run(2f);
            output.WriteLine("rest " + V(car.transform.position) + " onGround " + simple.onGround + " v " + body.velocity.magnitude);
            Assert.True(simple.onGround);
            Assert.Same(road, simple.contactMaterial);   // the road's surface, not the trigger's
            Assert.True(body.velocity.magnitude < 0.05f);
            Assert.InRange(car.transform.position.y, -0.25f, -0.15f);   // the body's box on the ground

            input.StartEngine();
            Engine.Run(1.5f);
            Assert.True(drivetrain.engineStarted);
            input.setThrottleInput(1f);
            int maxGear = 0;
            // 400 frames, which the log calls 8 s, at full throttle.
            for (int i = 0; i < 400; i++) { Engine.Frame(); maxGear = Math.Max(maxGear, drivetrain.gear); }
            Vector3 local = car.transform.InverseTransformDirection(body.velocity);
            output.WriteLine("after 8 s throttle: velocity " + V(local) + " max gear " + maxGear + " rpm " + drivetrain.rpm + " pos " + V(car.transform.position));
            Assert.True(local.z > 15f);
            Assert.True(Math.Abs(local.x) < 1f);
            // 124 is the slot's z, the same value checked in the full-physics test.
            Assert.True(car.transform.position.z - 124f > 50f);
            Assert.True(maxGear >= 3);

            input.setThrottleInput(0.4f);
            float h0 = Heading(car);
            // Half steer for 1.5 s each way, still asked to turn more than 30 degrees.
            input.setSteerInput(0.5f);
            Engine.Run(1.5f);
            float right = Turn(h0, Heading(car));
            h0 = Heading(car);
            input.setSteerInput(-0.5f);
            Engine.Run(1.5f);
            float left = Turn(h0, Heading(car));
            output.WriteLine("turned right " + right + " deg, then left " + left + " deg; speed " + input.GetCarSpeed() + " onGround " + simple.onGround + " y " + car.transform.position.y);
            Assert.True(right > 30f);
            Assert.True(left < -30f);

            input.setSteerInput(0f);
            input.setThrottleInput(0f);
            input.setBrakeInput(1f);
            Assert.True(Engine.RunUntil(() => body.velocity.magnitude < 0.3f, 10f));
            Assert.Equal(0, Engine.exceptionCount);
        }
        finally { IRDSStatistics.canRace = false; }
    }
}
