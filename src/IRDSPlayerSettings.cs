/*
 * Holds plain serializable player data with no methods. IRDSControlAsigment keeps input bindings
 * as axis and button names, KeyCodes, timing values and raw analogue input settings.
 * IRDSPlayerSettings keeps one player's identity, driving-aid toggles and strengths, and an
 * IRDSControlAsigment. IRDSOtherPlayers is an empty type marked Obsolete with error set to true,
 * so any code that refers to it fails to compile.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 *  <summary>
 *      This class stores the input bindings of a player.
 *  </summary>
 */
[System.Serializable]
public class IRDSControlAsigment
{
    /// <summary>
    /// veloSteerReleaseTime has no initializer and starts at 0, while the related veloSteerTime
    /// defaults to 0.1.
    /// </summary>
    public float veloSteerReleaseTime;
    public bool overrideThrottleAxis;
    public bool overrideBrakeAxis;
    public int mobileControlSelected;
    public bool useGearShifter;
    public bool useCarInputControls;
    public bool combinedAxisPedals;
    public float throttleTime = 1f;
    public float throttleTimeTraction = 10f;
    public float throttleReleaseTime = 0.5f;
    public float throttleReleaseTimeTraction = 0.1f;
    public float steerTime = 1.2f;
    public float veloSteerTime = 0.1f;
    public float steerReleaseTime = 0.6f;
    public float steerCorrectionFactor = 4f;
    public IRDSPlayerControls.ControlType controlType = IRDSPlayerControls.ControlType.Keyboard;
    /// <summary>
    /// The left and right steering button names default to the same string as the steering axis.
    /// Each throttle and brake axis and button pair likewise shares one default name.
    /// </summary>
    public string steeringAxis = "Horizontal";
    public string steeringButtonLeft = "Horizontal";
    public string steeringButtonRight = "Horizontal";
    public string throttleAxis = "Vertical1";
    public string throttleButton = "Vertical1";
    public string brakeAxis = "Vertical2";
    public string brakeButton = "Vertical2";
    public string shiftUpButton = "ShiftUp";
    public string shiftDownButton = "ShiftDown";
    public string handbrakeButton = "Jump";
    public string clutchAxis = "Clutch";
    public string clutchButton = "Clutch";
    public KeyCode throttleKey = KeyCode.UpArrow;
    public KeyCode altThrottleKey = KeyCode.LeftShift;
    public KeyCode brakesKey = KeyCode.DownArrow;
    public KeyCode leftKey = KeyCode.LeftArrow;
    public KeyCode rightKey = KeyCode.RightArrow;
    public KeyCode handbrakeKey = KeyCode.Space;
    public KeyCode shiftUpKey = KeyCode.A;
    public KeyCode shiftDownKey = KeyCode.Z;
    public KeyCode clutchKey = KeyCode.S;
    public float clutchTime = 1f;
    public float clutchReleaseTime = 0.5f;
    public float handbrakeTime = 1f;
    public float handbrakeReleaseTime = 1f;
    public KeyCode startEngineKey = KeyCode.Q;
    public string startEngineButton = "StartEngine";
    public KeyCode nitroKey = KeyCode.LeftControl;
    public string nitroButton = "Nitro";
    public KeyCode activateSirenKey = KeyCode.E;
    public string activateSirenButton = "Siren";
    /// <summary>
    /// Each of the four raw input fields is created with its own instance, so in a new binding set
    /// they are not null and do not share one object.
    /// </summary>
    [SerializeField]
    public IRDSPlayerControls.IRDSAnalogueRawInputs steerRawInput = new IRDSPlayerControls.IRDSAnalogueRawInputs();
    [SerializeField]
    public IRDSPlayerControls.IRDSAnalogueRawInputs throttleRawInput = new IRDSPlayerControls.IRDSAnalogueRawInputs();
    [SerializeField]
    public IRDSPlayerControls.IRDSAnalogueRawInputs brakeRawInput = new IRDSPlayerControls.IRDSAnalogueRawInputs();
    [SerializeField]
    public IRDSPlayerControls.IRDSAnalogueRawInputs clutchRawInput = new IRDSPlayerControls.IRDSAnalogueRawInputs();
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<string> gearShifterButtons = new List<string>();
}

[System.Obsolete("Please use IRDSPlayersSettings class instead", true)]
public class IRDSOtherPlayers
{
}

/**
 *  <summary>
 *      This class stores the settings of a single player.
 *  </summary>
 */
[System.Serializable]
public class IRDSPlayerSettings
{
    public string playerName;
    /// <summary>
    /// selectedCarColor and controlAsigments have no initializer, so a settings object made with
    /// new starts with both null.
    /// </summary>
    public Color32[] selectedCarColor;
    public string carNumber;
    public bool controlDigital;
    public bool automaticGearShifting;
    public bool pitsAutoPilot;
    public bool autoSteering;
    public bool autoBrake;
    public bool autoThrottle;
    public int gridPosNumber;
    public bool imACop;
    [SerializeField]
    public IRDSControlAsigment controlAsigments;
    public string selectedCar = "";
    public bool automaticClutch = true;
    public bool startEngineOnStart = true;
    public string preferredCameraView = "";
    /// <summary>
    /// Each driver aid is a toggle followed by its strength, and all are enabled by default: TCL at
    /// 0.45 with tclMinSpd 1, ABS at 0.4, ESC at 1 and steering help at 0.01.
    /// </summary>
    public bool enableTCL = true;
    public float tcl = 0.45f;
    public float tclMinSpd = 1f;
    public bool enableABS = true;
    public float abs = 0.4f;
    public bool enableESC = true;
    public float esc = 1f;
    public bool enableSteerHelp = true;
    public float steerHelp = 0.01f;
}
