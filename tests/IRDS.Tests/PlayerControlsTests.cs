/*
 * Checks that player input drives a car: keyboard keys with the manual gearbox, analogue axes and
 * a button with the automatic gearbox, and keyboard throttle while the AI steers. Each test resets
 * the engine, spawns one car through Spawn, sets keys, axes or buttons on Input and advances
 * simulated time with Engine.Frame, Run or RunUntil. It then asserts on gear, speed, heading
 * change, steer and pedal inputs or wheel spin. A key set on Input stays set until the test clears
 * it, so the order of SetKey calls and the run lengths between them decide what the car does.
 * Tests that change the static IRDSStatistics.canRace put it back in a finally block.
 */
using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The player drives the example's car on the example's track through IRDSPlayerControls: keys or axes set on the stand-in's Input.
public class PlayerControlsTests
{
    readonly ITestOutputHelper output;
    public PlayerControlsTests(ITestOutputHelper output) { this.output = output; }

    // One player-driven car on the first grid slot of the example's track (with a statistics manager), the AI not driving it.
    static IRDSCarControllInput Spawn(bool automatic, IRDSPlayerControls.ControlType controlType, bool digital)
    {
        // Assigned inside the Engine.Load callback and read only after Load returns.
        GameObject car = null;
        Engine.Load(() =>
        {
            GameObject root = new GameObject("IRDS");
            IRDSWPManager wp = ExampleTrack.Build(root);
            root.AddComponent<IRDSStatistics>().startCounterTime = 0;
            // The grid is found as a sibling of the waypoint manager, under the track root's
            // parent.
            Transform slot = wp.transform.parent.Find("Grid").Find("Slot1");
            GameObject template = ExampleCar.Build();
            // One flag sets both the gearbox and the clutch, so the manual test also works its own
            // clutch.
            template.GetComponent<IRDSDrivetrain>().automatic = automatic;
            template.GetComponent<IRDSDrivetrain>().automaticClucth = automatic;
            template.GetComponent<IRDSPlayerControls>().controlType = controlType;
            // The copy is placed 0.05 above the slot with the slot's rotation; Instantiate returns
            // an Object, hence the cast.
            car = (GameObject)UnityEngine.Object.Instantiate(template, slot.position + Vector3.up * 0.05f, slot.rotation);
            car.SetActive(true);
        });
        var input = car.GetComponent<IRDSCarControllInput>();
        input.carPilot = true;
        input.controllerInputDigital = digital;
        return input;
    }

    /// <summary>
    /// Yaw in degrees, measured from +z towards +x: a forward of (1, 0, 0) gives 90.
    /// </summary>
    static float Heading(IRDSCarControllInput car) { Vector3 f = car.transform.forward; return Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg; }

    /// <summary>
    /// Signed turn wrapped into [-180, 180]; positive is a right turn. From 170 to -170: d = -340 %
    /// 360 = -340, below -180, so the result is +20.
    /// </summary>
    static float Turn(float from, float to) { float d = (to - from) % 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }

    // Presses a key for one frame.
    static void Tap(KeyCode key) { Input.SetKey(key, true); Engine.Frame(); Input.SetKey(key, false); Engine.Frame(); }

    /// <summary>
    /// Keys in this test: Q starts the engine, S holds the clutch, A and Z shift up and down, the
    /// arrows give throttle, brake and steering, and Space is the handbrake.
    /// </summary>
    [Fact]
    public void KeyboardDrivesTheCarWithTheManualGearbox()
    {
        Engine.Reset();
        IRDSCarControllInput car = Spawn(false, IRDSPlayerControls.ControlType.Keyboard, true);
        IRDSDrivetrain drivetrain = car.Drivetrain;
        // Two idle seconds without Q must leave the engine off.
        Engine.Run(2f);
        Assert.False(drivetrain.engineStarted);

        Tap(KeyCode.Q);
        Engine.Run(1.5f);
        output.WriteLine("started " + drivetrain.engineStarted + " rpm " + drivetrain.rpm + " gear " + drivetrain.gear);
        Assert.True(drivetrain.engineStarted);

        // clutch down, first gear, throttle, clutch up
        Input.SetKey(KeyCode.S, true);
        Engine.Run(1.1f);
        Tap(KeyCode.A);
        Engine.Run(0.5f);
        output.WriteLine("gear " + drivetrain.gear + " clutch " + drivetrain.clutchInput);
        // Gear 1 is neutral, so one upshift from it gives 2, first gear.
        Assert.Equal(2, drivetrain.gear);
        // Throttle goes on with the clutch still down, and the clutch is released half a second
        // later.
        Input.SetKey(KeyCode.UpArrow, true);
        Engine.Run(0.5f);
        Input.SetKey(KeyCode.S, false);
        Engine.Run(0.3f);
        float speed0 = car.GetCarSpeed();
        Engine.Run(2.5f);
        output.WriteLine("first gear: " + speed0 + " -> " + car.GetCarSpeed() + " m/s, rpm " + drivetrain.rpm);
        // The car must gain more than 8 m/s in 2.5 s of first gear.
        Assert.True(car.GetCarSpeed() > speed0 + 8f);

        // clutch down, shift up to second, clutch up; then down to first and up again
        Input.SetKey(KeyCode.S, true);
        Engine.Run(0.8f);
        Tap(KeyCode.A);
        Engine.Run(0.8f);
        // Gear 3 is second gear; the Z and A taps then go down to first and back up, all with the
        // clutch held.
        Assert.Equal(3, drivetrain.gear);
        Tap(KeyCode.Z);
        Engine.Run(0.8f);
        Assert.Equal(2, drivetrain.gear);
        Tap(KeyCode.A);
        Engine.Run(0.8f);
        Assert.Equal(3, drivetrain.gear);
        Input.SetKey(KeyCode.S, false);
        Engine.Run(2f);
        output.WriteLine("second gear: " + car.GetCarSpeed() + " m/s, rpm " + drivetrain.rpm);

        // steering is ramped: a fraction of the lock after a frame, then the car turns right, then left
        float h0 = Heading(car);
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.Frame();
        Engine.Frame();
        output.WriteLine("steer after a frame " + car.GetSteerInput());
        // Two frames of a digital key must give only a small part of full lock, between 0.001 and
        // 0.1.
        Assert.InRange(car.GetSteerInput(), 0.001f, 0.1f);
        Engine.Run(1.5f);
        Input.SetKey(KeyCode.RightArrow, false);
        float right = Turn(h0, Heading(car));
        h0 = Heading(car);
        Input.SetKey(KeyCode.LeftArrow, true);
        Engine.Run(2f);
        Input.SetKey(KeyCode.LeftArrow, false);
        float left = Turn(h0, Heading(car));
        Engine.Run(1f);
        output.WriteLine("turned right " + right + " deg, then left " + left + " deg; speed " + car.GetCarSpeed() + " steer " + car.GetSteerInput());
        Assert.True(right > 20f);
        Assert.True(left < -20f);
        // One second after the key is released, the steer input is back to exactly zero.
        Assert.Equal(0f, car.GetSteerInput());

        // the brake slows the car
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.DownArrow, true);
        speed0 = car.GetCarSpeed();
        Engine.Run(1.5f);
        Input.SetKey(KeyCode.DownArrow, false);
        output.WriteLine("braked: " + speed0 + " -> " + car.GetCarSpeed() + " m/s");
        Assert.True(car.GetCarSpeed() < speed0 - 5f);

        // the handbrake locks the rear wheels, the car stops in gear and the engine stalls
        Input.SetKey(KeyCode.UpArrow, true);
        Engine.Run(1.5f);
        Input.SetKey(KeyCode.UpArrow, false);
        // Space is never released; it stays held through the stop and the restart.
        Input.SetKey(KeyCode.Space, true);
        Engine.Run(1.2f);
        IRDSWheel[] wheels = car.GetIRDSWheels();
        output.WriteLine("handbrake: speed " + car.GetCarSpeed() + " wheels " + wheels[0].angularVelocity + " " + wheels[1].angularVelocity + " " + wheels[2].angularVelocity + " " + wheels[3].angularVelocity);
        Assert.True(car.GetCarSpeed() > 3f);
        // Indices 2 and 3 are the rear wheels: they are nearly locked while the car still does
        // over 3 m/s, and the front wheels 0 and 1 keep turning.
        Assert.True(Math.Abs(wheels[2].angularVelocity) < 1f && Math.Abs(wheels[3].angularVelocity) < 1f);
        Assert.True(wheels[0].angularVelocity > 8f && wheels[1].angularVelocity > 8f);
        // RunUntil must see the car below 0.1 m/s within 10 s.
        Assert.True(Engine.RunUntil(() => car.GetCarSpeed() < 0.1f, 10f));
        Engine.Run(1f);
        output.WriteLine("stopped: started " + drivetrain.engineStarted + " rpm " + drivetrain.rpm);
        // Stopped in gear with the clutch up, the engine must have stalled.
        Assert.False(drivetrain.engineStarted);

        // the start key restarts it, in neutral
        Input.SetKey(KeyCode.S, true);
        Engine.Run(0.8f);
        // Two downshifts take the car from first gear (2) to neutral (1) before the restart.
        Tap(KeyCode.Z);
        Tap(KeyCode.Z);
        Engine.Run(0.8f);
        Assert.Equal(1, drivetrain.gear);
        Tap(KeyCode.Q);
        Engine.Run(1.5f);
        output.WriteLine("restarted " + drivetrain.engineStarted + " rpm " + drivetrain.rpm);
        Assert.True(drivetrain.engineStarted);
        Assert.Equal(0, Engine.exceptionCount);
    }

    [Fact]
    public void AxesAndButtonsDriveTheCarWithTheAutomaticGearbox()
    {
        Engine.Reset();
        // canRace is static and outlives the test, so it is set false here and reset in the
        // finally block.
        IRDSStatistics.canRace = false;
        try
        {
            IRDSCarControllInput car = Spawn(true, IRDSPlayerControls.ControlType.Analogue, false);
            IRDSPlayerControls player = car.PlayerControls;
            IRDSDrivetrain drivetrain = car.Drivetrain;
            Engine.Run(2f);
            // The StartEngine button is held for 1.5 s, then released.
            Input.SetButton("StartEngine", true);
            Engine.Run(1.5f);
            Input.SetButton("StartEngine", false);
            Assert.True(drivetrain.engineStarted);

            // in an IRDS race the automatic gearbox waits for the start: the throttle does not move the car before it
            Input.SetAxis("Vertical1", 0.8f);
            Engine.Run(1f);
            output.WriteLine("before the start: gear " + drivetrain.gear + " speed " + car.GetCarSpeed() + " throttle " + player.Car.Throttle + " input " + player.Car.ThrottleInput);
            // The throttle axis is read as 0.8, yet the car stays below 0.5 m/s while canRace is
            // false.
            Assert.Equal(0.8f, car.GetThrottleInput(), 3);
            Assert.Equal(0.8f, player.Car.ThrottleInput, 3);
            Assert.True(car.GetCarSpeed() < 0.5f);

            IRDSStatistics.canRace = true;
            Engine.Run(8f);
            output.WriteLine("throttle axis: gear " + drivetrain.gear + " speed " + car.GetCarSpeed() + " rpm " + drivetrain.rpm);
            Assert.True(car.GetCarSpeed() > 20f);
            // Gear 3 or higher means at least second gear was reached on the automatic box.
            Assert.True(drivetrain.gear >= 3);

            float h0 = Heading(car);
            Input.SetAxis("Vertical1", 0.3f);
            Input.SetAxis("Horizontal", 0.6f);
            Engine.Run(0.02f);
            // An axis steers straight away: 0.6 after 0.02 s, unlike the ramped keyboard input.
            Assert.Equal(0.6f, car.GetSteerInput(), 3);
            Engine.Run(1.5f);
            float right = Turn(h0, Heading(car));
            h0 = Heading(car);
            Input.SetAxis("Horizontal", -0.6f);
            Engine.Run(1.5f);
            float left = Turn(h0, Heading(car));
            Input.SetAxis("Horizontal", 0f);
            output.WriteLine("turned right " + right + " deg, then left " + left + " deg; speed " + car.GetCarSpeed());
            Assert.True(right > 15f);
            Assert.True(left < -15f);

            // the brake axis slows the car to a stop; one combined axis does both pedals
            Input.SetAxis("Vertical1", 0f);
            // Vertical2 is the brake axis; it must give a brake of exactly 1.
            Input.SetAxis("Vertical2", 1f);
            float speed0 = car.GetCarSpeed();
            Engine.Run(1f);
            output.WriteLine("braked: " + speed0 + " -> " + car.GetCarSpeed() + " m/s, brake " + player.Car.Brake);
            Assert.Equal(1f, player.Car.Brake);
            Assert.True(car.GetCarSpeed() < speed0 - 5f);
            Input.SetAxis("Vertical2", 0f);
            // With combined pedals, Vertical1 at -1 must give full brake and no throttle.
            player.combinedAxisPedals = true;
            Input.SetAxis("Vertical1", -1f);
            Assert.True(Engine.RunUntil(() => car.GetCarSpeed() < 0.5f, 10f));
            Assert.Equal(1f, player.Car.Brake);
            Assert.Equal(0f, player.Car.Throttle);
            Assert.Equal(0, Engine.exceptionCount);
        }
        finally { IRDSStatistics.canRace = false; }
    }

    [Fact]
    public void WithAutoSteeringTheAISteersWhileTheKeysGiveThrottle()
    {
        Engine.Reset();
        try
        {
            IRDSCarControllInput input = Spawn(true, IRDSPlayerControls.ControlType.Keyboard, true);
            GameObject car = input.gameObject;
            IRDSStatistics statistics = IRDSStatistics.Instance;
            var ai = car.GetComponent<IRDSCarControllerAI>();
            var nav = car.GetComponent<IRDSNavigateTWaypoints>();
            // The engine is started through the flag rather than by a key.
            input.startEngine = true;
            // The AI controller is marked as the player's with auto steering, then enabled
            // together with the waypoint navigator.
            ai.IsPlayer = true;
            ai.autoSteering = true;
            ai.enabled = true;
            nav.enabled = true;
            // The car is listed in the manager's opponents before the statistics build their
            // driver list.
            IRDSManager.Instance.OpponentsVar.Add(ai);
            statistics.InitializeDriverList();
            // A single lap, so OnRaceEnded fires after one lap.
            IRDSStatistics.totalLaps = 1;
            Engine.Frame();
            statistics.StartTheRace();

            // the player holds the left key and gives throttle up to a speed: the AI steers round the lap, on the track
            bool ended = false;
            nav.OnRaceEnded += () => ended = true;
            // The left key is held for the whole lap; maxSteer above 0.5 (a right steer) shows the
            // AI's steering wins.
            Input.SetKey(KeyCode.LeftArrow, true);
            float minLeft = float.MaxValue, minRight = float.MaxValue, maxSteer = -1f, maxSpeed = 0f;
            // The loop is bounded by 150 s of simulated time in case the race never ends.
            while (!ended && Time.time < 150f)
            {
                // Throttle is on only below 14 m/s, so the top speed stays near it, which the
                // 13–16 m/s range checks.
                Input.SetKey(KeyCode.UpArrow, input.GetCarSpeed() < 14f);
                Engine.Frame();
                maxSteer = Math.Max(maxSteer, input.GetSteerInput());
                maxSpeed = Math.Max(maxSpeed, input.GetCarSpeed());
                minLeft = Math.Min(minLeft, nav.RelativeWaypointPositionLeftOnCar.x);
                // The right limit's x is negated so that, as for the left limit, a positive value
                // means the car is inside the track.
                minRight = Math.Min(minRight, -nav.RelativeWaypointPositionRightOnCar.x);
            }
            output.WriteLine("race ended at " + Time.time + " s: position " + ai.racePosition + " total " + ai.GetTotalTime() + " closest to the limits " + minLeft + " m left, " + minRight + " m right; steer up to " + maxSteer + ", speed up to " + maxSpeed);
            Assert.True(ended);
            Assert.True(maxSteer > 0.5f);
            Assert.InRange(maxSpeed, 13f, 16f);
            Assert.True(minLeft > -1f && minRight > -1f);   // the car's centre no more than a metre over a limit (the hairpin's apex)
            Assert.Equal(1, ai.racePosition);
            // The only driver must be in first place and first in the statistics' driver list.
            Assert.Same(ai, statistics.GetAllDrivers()[0]);
            Assert.Equal(0, Engine.exceptionCount);
        }
        finally { IRDSStatistics.canRace = false; }
    }
}
