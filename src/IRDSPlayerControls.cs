/*
 * Each frame this reads the player's input from keyboard keys or from Unity axes and buttons and
 * passes it to the car's IRDSCarControllInput, found in Awake. When the controller is digital, the
 * values are ramped rather than applied at once. The steer, clutch and handbrake fields and the
 * CarPedals values carry each ramp's current value from frame to frame. Steering, throttle and
 * brake are sent only while their auto2, auto3 and auto1 flags are off. Gears come from shift
 * buttons or from a held gear-shifter button, followed by the engine start, nitro and siren.
 */
using System.Collections.Generic;
using UnityEngine;

//Reads the player's input (keyboard or analogue) and drives the car through IRDSCarControllInput.
public class IRDSPlayerControls : MonoBehaviour
{
    public enum ControlType
    {
        Keyboard,
        Analogue
    }

    [System.Serializable]
    public class IRDSAnalogueRawInputs
    {
    }

    public class CarPedals
    {
        public float Brake;
        public float Throttle;
        public float ThrottleInput;
    }

    /// <summary>
    /// Ramped brake and throttle, plus the unramped throttle, kept between frames so each Update
    /// continues its ramp from the previous value.
    /// </summary>
    public CarPedals Car = new CarPedals();
    public ControlType controlType = ControlType.Keyboard;
    public bool isAISystemActive = true;

    public string steeringAxis = "Horizontal";
    public string throttleAxis = "Vertical1";
    public string brakeAxis = "Vertical2";
    public bool overrideBrakeAxis;
    public bool combinedAxisPedals;
    public bool overrideThrottleAxis;
    public string steeringButtonLeft = "Horizontal";
    public string steeringButtonRight = "Horizontal";
    public string throttleButton = "Vertical1";
    public string brakeButton = "Vertical2";
    public string shiftUpButton = "ShiftUp";
    public string shiftDownButton = "ShiftDown";
    public string handbrakeButton = "Jump";
    public string clutchAxis = "Clutch";
    public string startEngineButton = "StartEngine";
    public string nitroButton = "Nitro";
    public string activateSirenButton = "Siren";

    public KeyCode activateSirenKey = KeyCode.E;
    public KeyCode nitroKey = KeyCode.LeftControl;
    public KeyCode throttleKey = KeyCode.UpArrow;
    public KeyCode altThrottleKey = KeyCode.LeftShift;
    public KeyCode brakesKey = KeyCode.DownArrow;
    public KeyCode leftKey = KeyCode.LeftArrow;
    public KeyCode rightKey = KeyCode.RightArrow;
    public KeyCode handbrakeKey = KeyCode.Space;
    public KeyCode shiftUpKey = KeyCode.A;
    public KeyCode shiftDownKey = KeyCode.Z;
    public KeyCode clutchKey = KeyCode.S;
    public KeyCode startEngineKey = KeyCode.Q;

    public IRDSAnalogueRawInputs brakeRawInput = new IRDSAnalogueRawInputs();
    public IRDSAnalogueRawInputs steerRawInput = new IRDSAnalogueRawInputs();
    public IRDSAnalogueRawInputs throttleRawInput = new IRDSAnalogueRawInputs();
    public IRDSAnalogueRawInputs clutchRawInput = new IRDSAnalogueRawInputs();

    /// <summary>
    /// Divides the steering ramp time when the input points against the current steer, so
    /// counter-steering is faster than turning in.
    /// </summary>
    public float steerCorrectionFactor = 4f;
    public float steerReleaseTime = 0.6f;
    public float steerTime = 1.2f;
    /// <summary>
    /// Seconds added to the steering release time per unit of GetCarSpeed; at 0, the release time
    /// does not depend on speed.
    /// </summary>
    public float veloSteerReleaseTime;
    public float veloSteerTime = 0.1f;
    public float throttleReleaseTime = 0.5f;
    public float throttleTime = 1f;
    /// <summary>
    /// Used in place of throttleTime and throttleReleaseTime while tclTriggered is set: 10 s to
    /// reach full throttle, 0.1 s to let go.
    /// </summary>
    public float throttleTimeTraction = 10f;
    public float throttleReleaseTimeTraction = 0.1f;
    public float clutchTime = 1f;
    public float clutchReleaseTime = 0.5f;
    public float handbrakeTime = 1f;
    public float handbrakeReleaseTime = 1f;

    public int mobileControlSelected;
    public List<string> gearShifterButtons = new List<string>();
    public bool useGearShifter;

    private IRDSCarControllInput carInputs;
    private float steer;
    private float clutch;
    private float handbrake;

    void Awake()
    {
        carInputs = GetComponent<IRDSCarControllInput>();
    }

    //Reads the player's input each frame and writes it to the car, leaving to the AI what the player's aids give it.
    void Update()
    {
        // Without carPilot nothing is read or written, and the ramped values stay where they were
        // until control returns.
        if (!carInputs.carPilot)
            return;

        float steerInput, throttleInput, brakeInput, clutchInput, handbrakeInput;
        bool shiftUpPressed, shiftDownPressed, startEnginePressed, nitroHeld, sirenPressed;
        if (controlType == ControlType.Keyboard)
        {
            steerInput = (Input.GetKey(rightKey) ? 1f : 0f) - (Input.GetKey(leftKey) ? 1f : 0f);
            throttleInput = (Input.GetKey(throttleKey) || Input.GetKey(altThrottleKey)) ? 1f : 0f;
            brakeInput = Input.GetKey(brakesKey) ? 1f : 0f;
            clutchInput = Input.GetKey(clutchKey) ? 1f : 0f;
            handbrakeInput = Input.GetKey(handbrakeKey) ? 1f : 0f;
            shiftUpPressed = Input.GetKeyDown(shiftUpKey);
            shiftDownPressed = Input.GetKeyDown(shiftDownKey);
            startEnginePressed = Input.GetKeyDown(startEngineKey);
            nitroHeld = Input.GetKey(nitroKey);
            sirenPressed = Input.GetKeyDown(activateSirenKey);
        }
        else
        {
            steerInput = Input.GetAxis(steeringAxis);
            throttleInput = Input.GetAxis(throttleAxis);
            brakeInput = Input.GetAxis(brakeAxis);
            //One axis for both pedals: throttle forward, brake backward
            if (combinedAxisPedals)
                brakeInput = -throttleInput;
            //A button instead of the pedal's axis
            if (overrideThrottleAxis)
                throttleInput = Input.GetButton(throttleButton) ? 1f : 0f;
            if (overrideBrakeAxis)
                brakeInput = Input.GetButton(brakeButton) ? 1f : 0f;
            clutchInput = Input.GetAxis(clutchAxis);
            handbrakeInput = Input.GetButton(handbrakeButton) ? 1f : 0f;
            shiftUpPressed = Input.GetButtonDown(shiftUpButton);
            shiftDownPressed = Input.GetButtonDown(shiftDownButton);
            startEnginePressed = Input.GetButtonDown(startEngineButton);
            nitroHeld = Input.GetButton(nitroButton);
            sirenPressed = Input.GetButtonDown(activateSirenButton);
        }
        // Keyboard values are already 0 or 1; the clamp matters for axes, which can go negative.
        throttleInput = Mathf.Clamp01(throttleInput);
        brakeInput = Mathf.Clamp01(brakeInput);

        //Digital input is ramped: pressing takes the *Time, releasing the *ReleaseTime (seconds from 0 to full)
        float speed = carInputs.GetCarSpeed();
        // Example: steerTime 1.2 plus 0.1 × speed 20 is 3.2 s from centre to full lock, and 0.8 s
        // when reversing direction with the factor 4.
        float steerRampTime = steerTime + veloSteerTime * speed;
        if (steerInput * steer < 0)
            steerRampTime /= steerCorrectionFactor;
        steer = Ramp(steer, steerInput, steerRampTime, steerReleaseTime + veloSteerReleaseTime * speed);
        if (carInputs.tclTriggered)
            Car.Throttle = Ramp(Car.Throttle, throttleInput, throttleTimeTraction, throttleReleaseTimeTraction);
        else
            Car.Throttle = Ramp(Car.Throttle, throttleInput, throttleTime, throttleReleaseTime);
        // The brake ramps with the throttle's times, not with times of its own.
        Car.Brake = Ramp(Car.Brake, brakeInput, throttleTime, throttleReleaseTime);
        // The raw clamped pedal, so other code can read what the player asks for before ramping.
        Car.ThrottleInput = throttleInput;
        clutch = Ramp(clutch, clutchInput, clutchTime, clutchReleaseTime);
        handbrake = Ramp(handbrake, handbrakeInput, handbrakeTime, handbrakeReleaseTime);

        if (!carInputs.auto2)
            carInputs.setSteerInput(steer);
        if (!carInputs.auto3)
            carInputs.setThrottleInput(Car.Throttle);
        if (!carInputs.auto1)
            carInputs.setBrakeInput(Car.Brake);
        carInputs.setHandBrakeInput(handbrake);
        //The drivetrain's clutch is its engagement (1 engaged): the pedal pressed disengages it
        carInputs.setClutchInput(1f - clutch);

        if (useGearShifter)
        {
            //gearShifterButtons[i] held selects gear i (0 reverse, 1 neutral, 2 first...); none held is neutral
            int gearSelected = 1;
            // Several buttons held: the highest index wins, because the loop keeps overwriting
            // gearSelected.
            for (int i = 0; i < gearShifterButtons.Count; i++)
            {
                if (Input.GetButton(gearShifterButtons[i]))
                    gearSelected = i;
            }
            // Only one shift call is made per frame, so a jump of several gears is reached over
            // several frames.
            if (carInputs.Drivetrain.gearWanted < gearSelected)
                carInputs.shiftUp();
            else if (carInputs.Drivetrain.gearWanted > gearSelected)
                carInputs.shiftDown();
        }
        else
        {
            if (shiftUpPressed)
                carInputs.shiftUp();
            if (shiftDownPressed)
                carInputs.shiftDown();
        }
        if (startEnginePressed)
            carInputs.StartEngine();
        carInputs.activateNitro = nitroHeld;
        // A press toggles the siren, so holding the button does not flip it every frame.
        if (sirenPressed)
            carInputs.activatePoliceSiren = !carInputs.activatePoliceSiren;
    }

    /// <summary>
    /// Moves current toward target by at most deltaTime divided by the press or release time, so 0
    /// to 1 takes that many seconds. For example, with deltaTime 0.02 and time 1, the step is 0.02,
    /// or 50 frames. Release times apply only when the target is exactly 0. Analogue controllers
    /// skip the ramp and return target.
    /// </summary>
    private float Ramp(float current, float target, float time, float releaseTime)
    {
        if (!carInputs.controllerInputDigital)
            return target;
        float step = Time.deltaTime / (target != 0 ? time : releaseTime);
        return current + Mathf.Clamp(target - current, -step, step);
    }
}
