using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The presentation jobs through the real classes: camera, sound, visuals with skid marks, damage.
public class PresentationTests
{
    readonly ITestOutputHelper output;
    public PresentationTests(ITestOutputHelper output) { this.output = output; }

    // The chase view: the camera behind and above the current car through a part of a lap, its field of view growing with speed;
    // changeView and changeTarget / changeTargetbyPosition switch the view and the car, and the current car follows.
    [Fact]
    public void CameraFollowsTheCurrentCarAndChangesViewAndTarget()
    {
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 2, laps = 1, startCounterTime = 1 });
        IRDSCarCamera camera = UnityEngine.Object.FindObjectOfType<IRDSCarCamera>();
        Camera view = camera.GetComponent<Camera>();
        // Camera position in the current car's local space: z below 0 is behind, y is above, x is
        // to the side.
        Func<Vector3> relative = () => IRDSStatistics.CurrentCar.transform.InverseTransformPoint(camera.transform.position);
        float slow = float.MaxValue, slowFov = 0, fast = 0, fastFov = 0;
        Engine.Run(3f);   // the camera rises from where it stood to its height behind the car
        while (Time.time < 18f)
        {
            Engine.Run(0.5f);
            Vector3 r = relative();
            // 5 to 8 m behind, 2 to 6 m up and within 3 m sideways, sampled every half second up
            // to 18 s.
            Assert.True(r.z < -5f && r.z > -8f && r.y > 2f && r.y < 6f && Math.Abs(r.x) < 3f, "camera at " + r.x + ", " + r.y + ", " + r.z);
            float speed = IRDSStatistics.CurrentCar.GetCarInputs().GetCarSpeed();
            // The field of view is recorded at the slowest and fastest samples; these must differ
            // by over 15 m/s and 4 degrees.
            if (speed < slow) { slow = speed; slowFov = view.fieldOfView; }
            if (speed > fast) { fast = speed; fastFov = view.fieldOfView; }
        }
        Assert.True(fast > slow + 15f && fastFov > slowFov + 4f);

        IRDSCarControllerAI first = IRDSStatistics.CurrentCar;
        // changeView by name returns that view's transform; after 0.1 s the camera must sit on it
        // to within 1 cm.
        Assert.Equal("InteriorView", camera.changeView("InteriorView").name);
        Engine.Run(0.1f);
        Assert.True((camera.transform.position - first.transform.Find("InteriorView").position).magnitude < 0.01f);
        Assert.Equal(first.transform, camera.changeView());   // on to the first view, ExteriorViewFar: the camera looks at the car
        Engine.Run(1f);
        Assert.True(relative().z < -5f);

        // With no argument, the target moves to another car.
        camera.changeTarget();
        Assert.NotEqual(first, IRDSStatistics.CurrentCar);
        Engine.Run(2f);
        Assert.True(relative().z < -5f && relative().z > -8f);
        // Standings are forced and a frame is run so that racePosition is current.
        IRDSStatistics.ForceStandingsUpdate();
        Engine.Frame();
        // With two cars the index is racePosition % 2: from position 1 this picks index 1, from
        // position 2 index 0.
        IRDSCarControllerAI behind = statistics.GetAllDrivers()[IRDSStatistics.CurrentCar.racePosition % 2];
        camera.changeTargetbyPosition();
        Assert.Equal(behind, IRDSStatistics.CurrentCar);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // The engine clip's pitch follows the rpm up through the gears of the start and down at each upshift.
    [Fact]
    public void EnginePitchRisesWithRpm()
    {
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 1, laps = 1, startCounterTime = 1 });
        IRDSCarControllerAI car = statistics.GetAllDrivers()[0];
        IRDSDrivetrain drivetrain = car.GetComponent<IRDSDrivetrain>();
        Engine.Frame();
        AudioSource engine = car.GetComponent<IRDSSoundController>().GetEngineSource();
        float lastRpm = 0, lastPitch = 0;
        int topGear = 0, frames = 0;
        while (Time.time < 12f)
        {
            Engine.Frame();
            // Only frames where the rpm moves by more than 50 are checked, and never the first
            // (lastRpm 0); over 50 such frames are required.
            if (Math.Abs(drivetrain.rpm - lastRpm) > 50f && lastRpm > 0)
            {
                Assert.Equal(Math.Sign(drivetrain.rpm - lastRpm), Math.Sign(engine.pitch - lastPitch));
                frames++;
            }
            lastRpm = drivetrain.rpm;
            lastPitch = engine.pitch;
            topGear = Math.Max(topGear, drivetrain.gear);
        }
        Assert.True(topGear >= 4 && frames > 50);   // up to third gear (gear 1 is neutral)
        Assert.Equal(0, Engine.exceptionCount);

        // Each wheel's bumps from its own source; an extra clip entry without its clip; the master volume over an rpm-dependent extra clip.
        car = RaceScene.Load(new RaceSettings { aiCars = 1, laps = 1, startCounterTime = 1 }).GetAllDrivers()[0];
        IRDSSoundController sound = car.GetComponent<IRDSSoundController>();
        // One clip is given, so every wheel's bump source has to play it when crossing the kerb.
        sound.tireBump = new AudioClip { name = "tireBump", length = 0.2f };
        GameObject kerb = new GameObject("Kerb");   // 5 cm high, across the track 15 m ahead of the car
        kerb.transform.position = car.transform.position + car.transform.forward * 15f;
        kerb.transform.rotation = car.transform.rotation;
        kerb.AddComponent<BoxCollider>().size = new Vector3(12f, 0.1f, 0.4f);
        // At the rpm clip's top, 0.25 x (0.2 + 0.8 x 1) = 0.25, inside the 0.2 to 0.3 window
        // checked below.
        sound.masterVolume = 0.25f;
        var rpmClip = new IRDSSoundController.IRDSAudioClips { audio = sound.engine, audioName = "rpm", loop = true, play = true,
            volOpt = IRDSSoundController.IRDSAudioVolumeOptions.RpmDependent, minVol = 0.2f, maxVol = 0.8f, events = new List<IRDSSoundController.IRDSAudioEvents>() };
        // This entry has no audio set; the run must still finish without an exception.
        sound.extraAudioClips.Add(new IRDSSoundController.IRDSAudioClips { audioName = "noClip", events = new List<IRDSSoundController.IRDSAudioEvents>() });
        sound.extraAudioClips.Add(rpmClip);
        float loudest = 0;
        while (Time.time < 10f)
        {
            Engine.Frame();
            loudest = Math.Max(loudest, rpmClip.source.volume);
        }
        // Each wheel's bump source got its own volume from the kerb.
        Assert.All(sound.GetTireBumpSource(), source => Assert.True(source.volume > 0f));
        Assert.True(loudest > 0.2f && loudest < 0.3f, "rpm clip at " + loudest);   // a quarter of 0.2 + 0.8 x the rpm's share of maxRPM (at most a little over 1)
        Assert.Equal(0, Engine.exceptionCount);
    }

    // Skid marks laid next to the car where it brakes hard or slides, none on a straight at constant speed;
    // the wheel models turning and steering with their wheels.
    [Fact]
    public void VisualsLaySkidMarksWhereTheCarSlidesAndTurnTheWheelModels()
    {
        IRDSStatistics statistics = RaceScene.Load(new RaceSettings { aiCars = 1, laps = 1, startCounterTime = 1 });
        Mesh marks = UnityEngine.Object.FindObjectOfType<IRDSSkidmarks>().GetComponent<MeshFilter>().mesh;
        IRDSCarControllerAI car = statistics.GetAllDrivers()[0];
        IRDSCarControllInput input = car.GetCarInputs();
        int braking = 0, sliding = 0, steady = 0, steadyMarks = 0, count = 0;
        float lastSpeed = 0, steered = 0;
        while (Time.time < 45f)
        {
            Engine.Frame();
            // Each mark adds two triangles, so six indices: 60 indices mean 10 marks. `added`
            // holds this frame's new marks.
            int added = marks.triangles.Length / 6 - count;
            count += added;
            // Acceleration comes from the speed change over this frame.
            float speed = input.GetCarSpeed(), acceleration = (speed - lastSpeed) / Time.deltaTime;
            lastSpeed = speed;
            if (added > 0)
            {
                int[] triangles = marks.triangles;
                // The newest mark's last vertex must lie within 3 m of the car.
                Assert.True((marks.vertices[triangles[triangles.Length - 1]] - car.transform.position).magnitude < 3f);
            }
            // Each frame's marks go to one bucket only: hard braking first, then a slip velocity
            // over 7, then a steady straight.
            if (input.GetBrakeInput() > 0.5f) braking += added;
            else if (input.wheels.Max(w => w.slipVelo) > 7f) sliding += added;
            else if (input.GetBrakeInput() == 0 && speed > 10 && Math.Abs(acceleration) < 1f
                && IRDSWPManager.waypoints.OrderBy(w => (w.position - car.transform.position).sqrMagnitude).First().CompareTag("STR"))
            {
                steady++;
                steadyMarks += added;
            }
            foreach (IRDSWheel w in input.wheels)
            {
                // Expected model rotation: the wheel's spin (radians to degrees) about x, and its
                // steer, maxSteeringAngle x steering, about y.
                Quaternion turned = Quaternion.Euler(w.rotation * Mathf.Rad2Deg, w.maxSteeringAngle * w.steering, 0);
                Assert.True(Quaternion.Angle(w.model.transform.localRotation, turned) < 0.1f);
                // The angle to the spin alone is the steer part; it must pass 10 degrees
                // somewhere.
                steered = Math.Max(steered, Quaternion.Angle(w.model.transform.localRotation, Quaternion.Euler(w.rotation * Mathf.Rad2Deg, 0, 0)));
            }
        }
        output.WriteLine("marks " + count + ": braking hard " + braking + ", sliding " + sliding + ", on a straight at constant speed " + steadyMarks + " in " + steady + " frames");
        Assert.True(braking > 0 && sliding > 0 && steady > 20);
        Assert.Equal(0, steadyMarks);
        Assert.True(steered > 10f);   // the front models steered
        Assert.Equal(0, Engine.exceptionCount);

        // Two cars' brake lights (the prefab's one material, its colour set): each lit while its own car brakes, dark 30 frames after.
        IRDSCarControllerAI[] cars = RaceScene.Load(new RaceSettings { aiCars = 2, laps = 1, startCounterTime = 1 }).GetAllDrivers();
        IRDSCarVisuals[] visuals = cars.Select(c => c.GetComponent<IRDSCarVisuals>()).ToArray();
        foreach (IRDSCarVisuals v in visuals) { v.shaderParameterType = IRDSCarVisuals.ShaderParameterType.Color; v.propertyName = "_Color"; }
        // Starts at 99 so that neither car counts as just braked at the start.
        int[] since = { 99, 99 };
        while (Time.time < 30f)
        {
            Engine.Frame();
            for (int k = 0; k < 2; k++)
            {
                since[k] = cars[k].GetCarInputs().GetBrakeInput() > 0 ? 0 : since[k] + 1;
                bool lit = !visuals[k].brakeLightRenderers[0].material.color.Equals(visuals[k].brakeOffColor);
                // Lit on any braking frame; either state is allowed 1 to 30 frames after; beyond
                // 30 it must be dark.
                Assert.True(since[k] == 0 ? lit : since[k] <= 30 || !lit, "car " + k + ", " + since[k] + " frames after its braking, lit " + lit);
            }
        }

        // The track's emitter without tyre smoke; a surface without particles listed before one with; a second brake light
        // with a lens flare, the first with none: the flare lit while braking.
        car = RaceScene.Load(new RaceSettings { aiCars = 1, laps = 1, startCounterTime = 1 }).GetAllDrivers()[0];
        IRDSSkidmarks skidmarks = UnityEngine.Object.FindObjectOfType<IRDSSkidmarks>();
        // The emitter is kept but its tyre smoke is removed.
        skidmarks.trackPhysicMaterial.newParticlesEmitters[0].shurikenTire = null;
        // Kerb lists no particle emitters and comes before Gravel, which lists one.
        skidmarks.physicsMaterials.Add(new IRDSSkidmarks.PhysicMaterialSettings { physicsMaterials = new PhysicMaterial { name = "Kerb" } });
        skidmarks.physicsMaterials.Add(new IRDSSkidmarks.PhysicMaterialSettings { physicsMaterials = new PhysicMaterial { name = "Gravel" },
            newParticlesEmitters = { new IRDSSkidmarks.ParticlesEmitter() } });
        IRDSCarVisuals carVisuals = car.GetComponent<IRDSCarVisuals>();
        GameObject secondLight = new GameObject("BrakeLight2");
        secondLight.transform.parent = car.transform;
        LensFlare flare = secondLight.AddComponent<LensFlare>();
        // The first light keeps no flare; only the added second light has a LensFlare.
        carVisuals.brakeLightsTransform = new[] { carVisuals.brakeLightsTransform[0], secondLight.transform };
        int litFrames = 0;
        while (Time.time < 20f)
        {
            Engine.Frame();
            // The flare must be on in every braking frame and off by the end.
            if (car.GetCarInputs().GetBrakeInput() > 0) { Assert.True(flare.enabled); litFrames++; }
        }
        Assert.True(litFrames > 0 && !flare.enabled);
        Assert.Equal(0, Engine.exceptionCount);

        // The arcade car without calipers, on a track surface (friction 1) and then on grass, the grass sound playing there.
        car = RaceScene.Load(new RaceSettings { aiCars = 1, laps = 1, startCounterTime = 1, arcade = true }).GetAllDrivers()[0];
        skidmarks = UnityEngine.Object.FindObjectOfType<IRDSSkidmarks>();
        skidmarks.trackPhysicMaterial.newParticlesEmitters[0].shurikenTire = null;
        // Grass friction is 0.9, against the track's 1.
        skidmarks.grassPhysicMaterial.physicsMaterials = new PhysicMaterial { name = "Grass", dynamicFriction = 0.9f };
        Collider ground = UnityEngine.Object.FindObjectOfType<IRDSWPManager>().transform.parent.Find("Ground").GetComponent<Collider>();
        ground.sharedMaterial = new PhysicMaterial { name = "Track", dynamicFriction = 1f };
        // Calipers are removed from all wheels.
        foreach (IRDSWheel w in car.GetCarInputs().wheels) w.modelCalliper = null;
        bool grass = false;
        while (Time.time < 12f)
        {
            Engine.Frame();
            // From 6 s on, the ground takes the grass material; the grass sound must come on at
            // least once.
            if (Time.time > 6f) ground.sharedMaterial = skidmarks.grassPhysicMaterial.physicsMaterials;
            grass |= car.GetCarInputs().grassSound;
        }
        Assert.True(grass);
        Assert.Equal(0, Engine.exceptionCount);
    }

    // Mean displacement of the body mesh's vertices at one end (front: z > 0) from where they were.
    static float Dent(Vector3[] before, GameObject car, bool front)
    {
        Vector3[] after = car.GetComponent<MeshFilter>().mesh.vertices;
        return Enumerable.Range(0, before.Length).Where(i => before[i].z > 0 == front).Average(i => (after[i] - before[i]).magnitude);
    }

    /// <summary>
    /// Distance of a named child from a given local position.
    /// </summary>
    static float Moved(GameObject car, string part, Vector3 from) { return (car.transform.Find(part).localPosition - from).magnitude; }

    // Car a, on the example track's start straight, driven at full throttle from `gap` metres into the back of car b, which stands still;
    // with meshCollider, the body's mesh also a MeshCollider of the cars.
    float[] RearEnd(float gap, bool repair, bool meshCollider = false)
    {
        Engine.Reset();
        IRDSStatistics.canRace = true;   // the automatic gearbox shifts once the race runs
        try
        {
            GameObject a = null, b = null;
            Mesh body = null;   // the cars' MeshCollider mesh: the prefab's, shared
            Engine.Load(() =>
            {
                // First grid slot of the track, raised 0.05 m.
                Vector3 slot = ExampleTrack.Build(new GameObject("IRDS")).transform.parent.Find("Grid").Find("Slot1").position + Vector3.up * 0.05f;
                RaceScene.Skidmarks();
                GameObject template = ExampleCar.Build();
                if (meshCollider)
                    template.AddComponent<MeshCollider>().sharedMesh = body = template.GetComponent<MeshFilter>().mesh;
                a = (GameObject)UnityEngine.Object.Instantiate(template, slot, Quaternion.identity);
                // b stands 4.4 + gap metres ahead of a, so a gap of 3 puts it 7.4 m ahead.
                b = (GameObject)UnityEngine.Object.Instantiate(template, slot + Vector3.forward * (4.4f + gap), Quaternion.identity);
                a.SetActive(true);
                b.SetActive(true);
            });
            Engine.Run(1f);
            // Vertices are captured after settling and before the hit, as the baseline for Dent.
            Vector3[] meshA = a.GetComponent<MeshFilter>().mesh.vertices, meshB = b.GetComponent<MeshFilter>().mesh.vertices;
            // Taken from a but used for b too, since both are copies of one template.
            Vector3 bumperFront = a.transform.Find("BumperFront").localPosition, bumperRear = a.transform.Find("BumperRear").localPosition;
            var input = a.GetComponent<IRDSCarControllInput>();
            IRDSCarDamage damageA = a.GetComponent<IRDSCarDamage>(), damageB = b.GetComponent<IRDSCarDamage>();
            input.StartEngine();
            Engine.Run(1.5f);
            input.setThrottleInput(1f);
            float speed = 0;
            // Full throttle until a's damage first rises, within 10 s, keeping the top speed for
            // the output.
            Assert.True(Engine.RunUntil(() => { speed = Math.Max(speed, input.GetCarSpeed()); return damageA.totalDamage > 0; }, 10f));
            // Throttle off and brake on after the contact, then 0.5 s more before measuring.
            input.setThrottleInput(0f);
            input.setBrakeInput(1f);
            Engine.Run(0.5f);
            // Order: dents of a's front, b's rear, a's rear and b's front, then the bumpers in the
            // same order. The asserts index the array in this order.
            float[] dents = { Dent(meshA, a, true), Dent(meshB, b, false), Dent(meshA, a, false), Dent(meshB, b, true),
                Moved(a, "BumperFront", bumperFront), Moved(b, "BumperRear", bumperRear), Moved(a, "BumperRear", bumperRear), Moved(b, "BumperFront", bumperFront) };
            output.WriteLine("hit at " + speed + " m/s: damage " + damageA.totalDamage + " / " + damageB.totalDamage + "; dents (a front, b rear, a rear, b front, bumpers likewise) " + string.Join(", ", dents.Select(d => d.ToString("F3"))));
            if (repair)
            {
                // Read before the repair, so that afterwards this copy can be checked as
                // destroyed.
                Mesh dented = meshCollider ? a.GetComponent<MeshCollider>().sharedMesh : null;
                damageA.repair = true;
                Engine.Run(3f);
                // After 3 s of repair, a's front and front bumper must be exactly back where they
                // were, and the repair flag must have cleared.
                Assert.Equal(0f, Dent(meshA, a, true));
                Assert.Equal(0f, Moved(a, "BumperFront", bumperFront));
                Assert.False(damageA.repair);
                if (meshCollider)
                    Assert.True(dented == null && body != null);   // the dented copy destroyed when the repair replaced it, not the prefab's mesh
            }
            Assert.Equal(0, Engine.exceptionCount);
            return dents;
        }
        finally { IRDSStatistics.canRace = false; }
    }

    [Fact]
    public void DamageDentsTheCarsNearTheContactHarderHitsMoreAndRepairs()
    {
        // Soft hit from 3 m, hard hit from 20 m; only the hard run repairs.
        float[] soft = RearEnd(3f, false), hard = RearEnd(20f, true);
        RearEnd(20f, true, true);   // the cars with a MeshCollider too
        RearEnd(38f, true);   // at 19 m/s the front bumper comes back from below 0 degrees: its repair ends too
        foreach (float[] d in new[] { soft, hard })
        {
            Assert.True(d[0] > 0.1f && d[1] > 0.1f && d[4] > 0.05f && d[5] > 0.05f);   // a's front and b's rear, where they touched
            Assert.True(d[2] == 0f && d[3] == 0f && d[6] == 0f && d[7] == 0f);          // the far ends untouched
        }
        // The harder hit must dent both ends by over 0.1 more and move both bumpers further.
        Assert.True(hard[0] > soft[0] + 0.1f && hard[1] > soft[1] + 0.1f && hard[4] > soft[4] && hard[5] > soft[5]);
    }
}
