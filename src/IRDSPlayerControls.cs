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

    public float steerCorrectionFactor = 4f;
    public float steerReleaseTime = 0.6f;
    public float steerTime = 1.2f;
    public float veloSteerReleaseTime;
    public float veloSteerTime = 0.1f;
    public float throttleReleaseTime = 0.5f;
    public float throttleTime = 1f;
    public float throttleTimeTraction = 10f;
    public float throttleReleaseTimeTraction = 0.1f;
    public float clutchTime = 1f;
    public float clutchReleaseTime = 0.5f;
    public float handbrakeTime = 1f;
    public float handbrakeReleaseTime = 1f;

    public int mobileControlSelected;
    public List<string> gearShifterButtons = new List<string>();
    public bool useGearShifter;
}
