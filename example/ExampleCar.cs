using System.Collections.Generic;
using UnityEngine;

// The example's car prefab, built in code as a Unity prefab holds it: an inactive template to instantiate.
// A front-engined, rear-wheel-drive road car of about 1250 kg and 150 kW (180 kW at the turbo's full boost); the arcade variant drives on IRDSSimplePhysics.
public static class ExampleCar
{
    public const int CarLayer = 8;                 // the cars' own layer: the ground stays on Default (0)
    const float WheelRadius = 0.32f, Travel = 0.2f, Track = 0.78f, Axle = 1.3f;
    const float WheelTop = WheelRadius + Travel * 0.5f;  // the wheel's suspension top: mid travel at rest on the ground (y = 0)

    // Builds the template (inactive, out of play until instantiated and activated, as a prefab is).
    public static GameObject Build(bool arcade = false)
    {
        var car = new GameObject(arcade ? "ExampleCarArcade" : "ExampleCar");
        car.SetActive(false);
        car.tag = "Player";
        car.layer = CarLayer;

        var body = car.AddComponent<Rigidbody>();
        body.mass = 1250f;
        var box = car.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.8f, 0.05f);
        box.size = new Vector3(1.78f, 1.2f, 4.4f);
        car.AddComponent<MeshFilter>().mesh = BoxMesh(box.center, box.size);
        car.AddComponent<MeshRenderer>();

        Transform centerOfMass = Child(car, "CenterOfMass", new Vector3(0f, 0.4f, 0.13f)).transform;
        var fuel = Child(car, "FuelTank", new Vector3(0f, 0.35f, -1.0f)).AddComponent<Rigidbody>();
        fuel.mass = 40f;                           // kg of fuel; the tank moves with the car
        fuel.isKinematic = true;

        IRDSWheel fl = Wheel(car, "FL", -Track, Axle), fr = Wheel(car, "FR", Track, Axle);
        IRDSWheel rl = Wheel(car, "RL", -Track, -Axle), rr = Wheel(car, "RR", Track, -Axle);
        IRDSWheel[] wheels = { fl, fr, rl, rr };

        var input = car.AddComponent<IRDSCarControllInput>();
        input.wheels = wheels;
        input.centerOfMass = centerOfMass;

        var drivetrain = car.AddComponent<IRDSDrivetrain>();
        drivetrain.poweredIRDSWheels = new[] { rl, rr };
        drivetrain.gearRatios = new[] { -3.3f, 0f, 3.6f, 2.1f, 1.45f, 1.1f, 0.87f, 0.72f };
        drivetrain.finalDriveRatio = 3.9f;
        drivetrain.minRPM = 850f;
        drivetrain.maxRPM = 6800f;
        drivetrain.maxTorque = 300f;
        drivetrain.torqueRPM = 4200f;
        drivetrain.maxPower = 150000f;             // W
        drivetrain.powerRPM = 6000f;
        drivetrain.PSI = 3f;                       // a small turbo: up to 1.2 x maxPower at full boost
        drivetrain.engineInertia = 0.2f;
        drivetrain.differentialLockCoefficient = 10f;
        drivetrain.gear = 1;                       // neutral
        drivetrain.automatic = true;
        drivetrain.fuelTank = fuel.transform;
        drivetrain.fuelTankBody = fuel;

        var ai = car.AddComponent<IRDSCarControllerAI>();   // brings IRDSNavigateTWaypoints; IRDSPlaceCars enables both
        ai.enabled = false;
        car.GetComponent<IRDSNavigateTWaypoints>().enabled = false;
        car.AddComponent<IRDSPlayerControls>();

        car.AddComponent<IRDSAerodynamicResistance>().coefficients = new Vector3(3f, 4f, 0.7f);   // z: Cd 0.32 x 2.2 m2
        AntiRollBar(car, fl, fr, 6000f);
        AntiRollBar(car, rl, rr, 4000f);
        Child(car, "Wing", new Vector3(0f, 1.3f, -2.1f)).AddComponent<IRDSWing>().liftCoefficient = 0.3f;

        var sound = car.AddComponent<IRDSSoundController>();
        sound.extraAudioClips = new List<IRDSSoundController.IRDSAudioClips>();
        sound.audioWithMaterialsIndex = new List<int>();
        sound.engine = Clip("engine");
        sound.skid = Clip("skid");
        sound.wind = Clip("wind");
        sound.gears = Clip("gears");
        sound.startEngine = Clip("startEngine");
        sound.crashLowSpeedSound = Clip("crashLow");
        sound.crashHighSpeedSound = Clip("crashHigh");
        sound.breakSound = Clip("brake");
        sound.turbo = Clip("turbo");
        sound.blowOffValve = Clip("blowOff");
        sound.backFire = Clip("backFire");

        var visuals = car.AddComponent<IRDSCarVisuals>();
        var brakeLights = Child(car, "BrakeLights", new Vector3(0f, 0.9f, -2.2f)).AddComponent<MeshRenderer>();
        brakeLights.sharedMaterials = new[] { new Material() };   // one material for every car, as a prefab's
        visuals.brakeLightsTransform = new[] { brakeLights.transform };
        GameObject exhaust = Child(car, "Exhaust", new Vector3(0.5f, 0.3f, -2.25f));
        exhaust.AddComponent<IRDSBackFireFinder>();
        visuals.backfireSystem = Child(exhaust, "BackFire", Vector3.zero).AddComponent<ParticleSystem>();
        visuals.nitroParticleSystem = Child(exhaust, "Nitro", Vector3.zero).AddComponent<ParticleSystem>();
        visuals.useBackFireForNitro = false;       // the nitro's own particles
        visuals.skidEffectsThreshold = 0.25f;      // marks from 3.6 m/s of tyre slip: the ABS-limited slip of hard braking leaves them too
        var damage = car.AddComponent<IRDSCarDamage>();
        damage.demolutionRange = 1.5f;             // the placeholder mesh has only its 8 corners: a hit at a face's middle reaches them
        damage.optionalTransformList = new[]
        {
            Child(car, "BumperFront", new Vector3(0f, 0.5f, 2.2f)).transform,
            Child(car, "BumperRear", new Vector3(0f, 0.5f, -2.15f)).transform,
        };

        CameraView(car, "ExteriorViewFar", new Vector3(0f, 2.2f, -6.5f), 2.2f, 6.5f);
        CameraView(car, "ExteriorViewNear", new Vector3(0f, 1.7f, -5f), 1.7f, 5f);
        CameraView(car, "InteriorView", new Vector3(-0.35f, 1.15f, 0.1f), 0f, 0f);

        GameObject sensor = Child(car, "ObstacleSensor", Vector3.zero);
        sensor.layer = 2;                          // Ignore Raycast: the wheels' rays pass through it
        var sensorBox = sensor.AddComponent<BoxCollider>();
        sensorBox.isTrigger = true;
        sensorBox.center = new Vector3(0f, 1.0f, 32f);            // 2 to 62 m ahead: the AI sees an obstacle in time to steer round it or brake
        sensorBox.size = new Vector3(8f, 1.0f, 60f);
        sensor.AddComponent<IRDSObstacleSensor>().obstacleSensor = sensorBox;

        if (arcade)
        {
            var simple = car.AddComponent<IRDSSimplePhysics>();
            simple.steerSpeed = 2f;
            car.AddComponent<IRDSDriftAssistant>();
            GameObject groundCheck = Child(car, "GroundCheck", Vector3.zero);
            var checkBox = groundCheck.AddComponent<BoxCollider>();
            checkBox.isTrigger = true;
            checkBox.center = new Vector3(0f, 0.2f, 0.05f);   // reaches below the body's box, into the ground it rests on
            checkBox.size = new Vector3(1.6f, 0.2f, 4.0f);
            groundCheck.AddComponent<IRDSGroundCheck>();
            damage.ignoreLayer = 1 << 0;           // resting and sliding on the ground (Default layer) is no crash
        }

        return car;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.layer = parent.layer;
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        return go;
    }

    // A wheel at the top of its suspension travel: tyre model and caliper children, road-car tyre, brakes and springs.
    static IRDSWheel Wheel(GameObject car, string position, float x, float z)
    {
        GameObject go = Child(car, "Wheel" + position, new Vector3(x, WheelTop, z));
        bool front = z > 0f;
        var wheel = go.AddComponent<IRDSWheel>();
        wheel.wheelPosition = position;
        wheel.radius = WheelRadius;
        wheel.suspensionTravel = Travel;
        wheel.maxSteeringAngle = front ? 32f : 0f;
        wheel.brakeFrictionTorque = front ? 2000f : 1200f;
        wheel.handbrakeFrictionTorque = front ? 0f : 2500f;
        wheel.cCoefficients = new float[0];        // the wheel makes its default aligning-torque coefficients
        wheel.model = Child(go, "Tyre", Vector3.zero);
        wheel.modelCalliper = Child(go, "Caliper", Vector3.zero);
        wheel.layers = ~(1 << 2 | 1 << ExampleTrack.TriggerLayer);   // ground rays skip Ignore Raycast (the obstacle sensors) and the track's triggers
        // oldSuspension = false: IRDSWheel's own spring, about mid travel at rest under a quarter of the car
        wheel.newSuspensionSpring = 200000f;
        wheel.newSuspensionBounce = 5000f;
        wheel.newSuspensionRebound = 8000f;
        return wheel;
    }

    static void AntiRollBar(GameObject car, IRDSWheel left, IRDSWheel right, float coefficient)
    {
        var bar = car.AddComponent<IRDSAntiRollBar>();
        bar.wheel1 = left;
        bar.wheel2 = right;
        bar.coefficient = coefficient;
    }

    static void CameraView(GameObject car, string name, Vector3 localPosition, float height, float distance)
    {
        var view = Child(car, name, localPosition).AddComponent<IRDSCameraPosition>();
        view.height = height;
        view.distance = distance;
        view.heightDamping = 2f;
        view.rotationDamping = 3f;
    }

    static AudioClip Clip(string name) { return new AudioClip { name = name, length = 1f }; }

    // The art placeholder: a blank box mesh the size of the body.
    static Mesh BoxMesh(Vector3 center, Vector3 size)
    {
        var vertices = new Vector3[8];
        for (int i = 0; i < 8; i++)
            vertices[i] = center + new Vector3(((i & 1) == 0 ? -0.5f : 0.5f) * size.x, ((i & 2) == 0 ? -0.5f : 0.5f) * size.y, ((i & 4) == 0 ? -0.5f : 0.5f) * size.z);
        return new Mesh
        {
            name = "CarBody",
            vertices = vertices,
            triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 },
        };
    }
}
