using System;
using UnityEngine;

// The race settings a menu would choose; RaceScene hands them to IRDSLevelLoadVariables.
public class RaceSettings
{
    public int aiCars = 3;                                               // AI-driven cars, the demo car included
    public int laps = 2;
    public IRDSManager.RaceModes raceMode = IRDSManager.RaceModes.Circuit;
    public bool player;                                                  // AIcarDemo off: the first car is the player's
    public bool arcade;                                                  // the car's arcade physics variant (IRDSSimplePhysics)
    public int startCounterTime = 3;                                     // seconds of countdown
    public int cops;                                                     // AI cars that are cops chasing the others (activateCopMode)
    public bool rollingStart;                                            // the cars start rolling, from the rolling start's grid
    public bool openTrack;                                               // the track is not closed (AutoClose off): a sprint to its end
    public bool shortcut;                                                // the small track with a shortcut (a sub-track) instead of the circuit
    public float fuel;                                                   // kg of fuel in every car at the start (0: the car's own 40 kg)
}

// The example's race scene, as a Unity race scene holds it: the track with its IRDSManager, IRDSStatistics,
// IRDSLevelLoadVariables with the race settings, the car prefab, a Camera with IRDSCarCamera, and IRDSPlaceCars
// created last: its Awake places the cars on the grid; the camera's Start starts the countdown.
public static class RaceScene
{
    public static readonly string[] DriverNames = { "Ana Ruiz", "Ben Okafor", "Chloe Martin", "Dev Patel", "Elena Rossi", "Finn Larsen", "Greta Novak", "Hiro Tanaka" };

    // A new world with the race scene loaded (the engine's statics that src/ keeps between races cleared first), its race
    // settings changed by configure if given, as a menu would; the race starts with the first frames. Returns the scene's IRDSStatistics.
    public static IRDSStatistics Load(RaceSettings settings, Action<IRDSLevelLoadVariables> configure = null)
    {
        Engine.Reset();
        IRDSStatistics.canRace = false;
        IRDSStatistics.raceStartTime = 0;
        IRDSStatistics.racePositionFlag = 0;
        IRDSStatistics.CurrentCar = null;
        IRDSStatistics statistics = null;
        Engine.Load(() =>
        {
            statistics = Build(settings);
            if (configure != null)
                configure(statistics.GetComponent<IRDSLevelLoadVariables>());
        });
        return statistics;
    }

    // Builds the scene's objects with their fields set; call it inside Engine.Load.
    public static IRDSStatistics Build(RaceSettings settings)
    {
        GameObject root = new GameObject("IRDS");
        IRDSWPManager wp = settings.shortcut ? ShortcutTrack.Build(root) : ExampleTrack.Build(root);
        Physics.IgnoreLayerCollision(2, ExampleTrack.TriggerLayer);       // as the physics settings: the obstacle sensors (Ignore Raycast) do not touch the checkpoints and entrances
        Skidmarks();
        IRDSStatistics statistics = root.AddComponent<IRDSStatistics>();
        statistics.startCounterTime = settings.startCounterTime;

        GameObject car = ExampleCar.Build(settings.arcade);                // the prefab: inactive, instantiated by IRDSPlaceCars
        if (settings.fuel > 0)
            car.GetComponent<IRDSDrivetrain>().fuelTankBody.mass = settings.fuel;   // below the driver's reserve the AI stops in the pits
        IRDSLevelLoadVariables race = root.AddComponent<IRDSLevelLoadVariables>();
        race.CarsForRace = new[] { car };
        race.AIcarDemo = !settings.player;
        int cars = Math.Min(settings.aiCars + (settings.player ? 1 : 0), settings.shortcut ? ShortcutTrack.GridSlots : ExampleTrack.GridSlots);
        race.numberOfAiCars = cars - 1;                                  // IRDSPlaceCars adds the first player's car, AI-driven in the demo
        race.driversNames = new string[race.numberOfAiCars];
        Array.Copy(DriverNames, 1, race.driversNames, 0, race.numberOfAiCars);
        // the AI's cornering speed is the tyre grip it reads from the wheels (1.69 for the example car) times this factor:
        // the default 1.5-1.6 asks for 2.5 g and the car holds about 1.5 g, so the cars would run wide in every corner
        race.driverSettings = new[] { new DriversSettings { CorneringSpeedFactorMin = 0.85f, CorneringSpeedFactorMax = 0.95f } };
        // the player drives with the keyboard, the automatic gearbox and the auto-steering aid
        race.firstPlayerSettings = new IRDSPlayerSettings { playerName = settings.player ? "Player" : DriverNames[0], selectedCar = car.name,
            controlAsigments = new IRDSControlAsigment(), automaticGearShifting = true, autoSteering = settings.player };
        race.laps = settings.laps;
        race.raceModes = settings.raceMode;
        race.initialPreviewOnRace = false;

        GameObject camera = new GameObject("Camera");                     // after IRDSStatistics: its Start starts the countdown
        camera.transform.parent = root.transform;                          // where IRDSPlaceCars finds it to add and remove its targets
        camera.AddComponent<Camera>();
        camera.AddComponent<IRDSCarCamera>();

        GameObject placeCars = new GameObject("PlaceCars");
        placeCars.transform.parent = root.transform;
        IRDSPlaceCars place = placeCars.AddComponent<IRDSPlaceCars>();
        place.gridPositionsCars = wp.transform.parent.Find("Grid");
        RaceModeScene.Add(wp, race, settings, place);                    // checkpoints, flag, cops, rolling start, open track
        return statistics;
    }

    // The scene's one IRDSSkidmarks, with the tyre smoke, smoke and sparks particle systems under it; the ground has no
    // physic material: the default surface is the track's (skid marks and smoke). Call it inside Engine.Load.
    public static IRDSSkidmarks Skidmarks()
    {
        GameObject go = new GameObject("Skidmarks");
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        IRDSSkidmarks skidmarks = go.AddComponent<IRDSSkidmarks>();
        skidmarks.defaulNoPhysicMaterial.useTrackParticles = true;
        skidmarks.trackPhysicMaterial.newParticlesEmitters.Add(new IRDSSkidmarks.ParticlesEmitter { shurikenTire = Particles(go, "TireSmoke"), shuriken = Particles(go, "Smoke") });
        Particles(go, "Sparks");
        return skidmarks;
    }

    static ParticleSystem Particles(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<ParticleSystem>();
    }
}
