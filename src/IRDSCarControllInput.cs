/*
 * Collects driver or AI inputs through the setters, filters them each physics step and passes them
 * to the drivetrain, the wheels and an optional trailer. Awake measures the car's collider bounds
 * and Start finds the wheels, labels them by corner, shares the car's weight between them, sets
 * center of mass and inertia and works out the top speed. Each FixedUpdate reads the body's local
 * velocity into carSpeed and then runs carController, which applies traction control, the
 * automatic gearbox, steering help, ABS and stability braking before writing to the wheels. When
 * no IRDSDrivetrain is found the car runs in third-party mode, where gear changes only move
 * targetGearExtarnelPhysics and the wheels still receive brake and steering.
 */
using System;
using UnityEngine;

//This script handles input and main function for all of the scripts needed for the vehicle.
public class IRDSCarControllInput : MonoBehaviour
{
    /// <summary>
    /// Wheels driven by this controller; when left empty in the inspector, Start fills it with
    /// every IRDSWheel below this object.
    /// </summary>
    public IRDSWheel[] wheels;
    public float handbrake = 0;
    public Transform centerOfMass;

    public float inputSteer;
    private float dummy1;
    private float slipVelo;
    public bool carPilot = false;
    [Obsolete("Please use the property GoPits on IRDSNavigateTWaypoints instead", true)]
    private bool goPits = false;
    public float topSpeed;
    private float driftAngle;

    private Transform myTransform;
    private float slip;
    private float carSpeed;
    private float lastShiftTime;
    private float resetTime;
    private float resetTimer;
    private IRDSDrivetrain drivetrain;

    public float maxSteerLock;
    public bool controllerInputDigital = false;
    private int wheelFL;
    private int wheelFR;
    private int wheelRL;
    private int wheelRR;
    public float inputSteerP;
    public bool absTriggered;
    public bool escTriggered;
    public bool tclTriggered;
    public bool steerHelpTriggered;
    public float ABSSlip = 0.45f;
    public float TCLSlip = 0.8f;
    public float TCLminSPD = 0.001f;
    public float escFactor = 0.5f;
    public float steerHelp = 0.5f;
    /// <summary>
    /// Steering correction that persists between steps; SteerHelp moves it by 0.01 per step while
    /// the tires slide and decays it by 0.1 per step otherwise.
    /// </summary>
    public float clampFactor;
    public float shiftSpeed = 0.8f;
    public float inputClutch = 0;
    public float inertiaFactor = 1f;

    public bool startEngine = false;

    public bool grassSound = false;

    public bool gravelSound = false;

    public IRDSSoundController soundController;

    private IRDSWing[] wings; //Car Wing
    private IRDSCarVisuals carVisuals;//Car visuals.

    private IRDSAerodynamicResistance airResistance;//Aerodynamic resistance.
    private IRDSAntiRollBar[] antirollbars;//Anti roll bars.

    private IRDSCarDamage carDamage;//Car damage.
    private IRDSPlayerControls playerControls;//Player controler.


    public Rigidbody body;//Rigidbody of car.
    public Vector3 bodyVelocity;//Velocity of rigid body.
    public bool auto1;
    public bool auto2;
    public bool auto3;
    public bool activateNitro;//Boolean value for nitro control of all vehicle.
    public bool activatePoliceSiren;//Boolean value for police siren lights/sound control of vehicle.

    public bool isTopSpeedLimited; //Boolean value to check if car has a speed limit.
    public IRDSCarControllInput trailer; //Script that controls the attached trailer.
    public Bounds carSize; //Bounds of a car.

    public int targetGearExtarnelPhysics;//Target gear that an external physics system calculates. For GoKart for example.
    public float rpmExternalPhysics;//rpm that an external physics system calculates. For GoKart for example.
    public float maxRpmExternalPhysics;//max rpm that an external physics system calculates. For GoKart for example.
    public int gearRatiosLengthExternalPhysics;//Number of gears that an external physics system calculates. For GoKart for example.
    public float[] gearSpeedsExternalCarPhysics;//Speeds for gears that an external physics system calculates. For GoKart for example.
    public bool allTiresOffGround = false; //Check if all tires are off ground.
    public bool overrideBrake = false; //An override to stop brake
    /// <summary>
    /// Set in Start when no drivetrain is present; shiftUp and shiftDown then only change
    /// targetGearExtarnelPhysics.
    /// </summary>
    private bool isThirdPartyPhysics = false;//If the physics system is not inbuilt, this is true.
    private float actualInputTorque;
    /// <summary>
    /// The setter stores the raw request in _inputTorque, while the getter returns the value
    /// filtered in carController, so reading it right after setting it gives the previous step's
    /// result.
    /// </summary>
    public float inputTorque
    {
        get
        {
            return actualInputTorque;
        }

        set
        {
            _inputTorque = value;
        }
    }

    private float actualBrake;
    /// <summary>
    /// Works like inputTorque: the setter keeps the raw value in _brake and the getter returns
    /// actualBrake, which ABS may set to zero.
    /// </summary>
    public float brake
    {
        get
        {
            return actualBrake;
        }

        set
        {
            _brake = value;
        }
    }
    /// <summary>
    /// Raw, unfiltered throttle and brake requests, read by carController at the start of each
    /// step.
    /// </summary>
    private float _inputTorque;
    private float _brake;

    public bool useSimplePhysics;


    public float GetTopSpeed()
    {
        return topSpeed;
    }
    public float GetCarSpeed()
    {
        return carSpeed;
    }
    public void SetCarSpeed(float speed)
    {
        carSpeed = speed;
    }
    public float GetTCLSlip()
    {
        return TCLSlip;
    }
    public void SetTCLSlip(float tclSlip)
    {
        TCLSlip = tclSlip;
    }
    public float GetABSSlip()
    {
        return ABSSlip;
    }
    public void SetABSSlip(float absSlip)
    {
        ABSSlip = absSlip;
    }
    public float GetTCLMinSPD()
    {
        return TCLminSPD;
    }
    public void SetTCLMinSPD(float tclMinSPD)
    {
        TCLminSPD = tclMinSPD;
    }
    public float GetescFactor()
    {
        return escFactor;
    }
    public void SetescFactor(float escfactor)
    {
        escFactor = escfactor;
    }
    public float GetSteerHelpFactor()
    {
        return steerHelp;
    }
    public void SetSteerHelpFactor(float SteerHelpfactor)
    {
        steerHelp = SteerHelpfactor;
    }
    public void SetDigitalControl(bool digital)
    {
        controllerInputDigital = digital;
    }
    public bool GetDigitalControl()
    {
        return controllerInputDigital;
    }
    public float GetSlipVelo()
    {
        return slipVelo;
    }
    public float GetBrakeInput()
    {
        return actualBrake;
    }
    public float GetMaxRpms()
    {
        // Reads through the Drivetrain property, so these gearbox getters need an IRDSDrivetrain
        // on the same object.
        return Drivetrain.maxRPM;
    }

    public float GetRpms()
    {
        return Drivetrain.rpm;
    }
    public float GetLastShiftTime()
    {
        return lastShiftTime;
    }
    public bool GetCarPilot()
    {
        return carPilot;
    }
    public void SetCarPilot(bool flag)
    {
        carPilot = flag;
    }

    //Brake input
    public void setBrakeInput(float brake1)
    {
        // Writes through the brake property, so the value takes effect at the next carController
        // step after clamping to 0..1.
        brake = Mathf.Clamp01(brake1);
    }

    //Throttle input
    public void setThrottleInput(float throttle)
    {
        // Same path as the brake: the clamped value becomes _inputTorque and is filtered before it
        // reaches the drivetrain.
        inputTorque = Mathf.Clamp01(throttle);
    }

    //Steer input
    public void setSteerInput(float SteerInput)
    {
        inputSteer = Mathf.Clamp(SteerInput, -1, 1);
    }
    //hand brake
    public void setHandBrakeInput(float Hbrake)
    {
        handbrake = Mathf.Clamp01(Hbrake);
    }

    //Clutch input
    public void setClutchInput(float clutch)
    {
        inputClutch = Mathf.Clamp01(clutch);
    }

    //Start the engine of car.
    public void StartEngine()
    {
        Drivetrain.StartEngine();
    }
    [Obsolete("Please use the property Drivetrain instead", true)]
    public IRDSDrivetrain GetDrivetrain()
    {
        return Drivetrain;
    }

    public float CarSpeed
    {
        get
        {
            return carSpeed;
        }
    }
    /// <summary>
    /// Looks up the IRDSDrivetrain on first use and caches it; it returns null for third-party
    /// setups, which Start uses to pick the mode.
    /// </summary>
    public IRDSDrivetrain Drivetrain
    {
        get
        {
            if (drivetrain == null)
            {
                drivetrain = GetComponent(typeof(IRDSDrivetrain)) as IRDSDrivetrain;
            }
            return drivetrain;
        }
    }
    public IRDSWheel[] GetIRDSWheels()
    {
        return wheels;
    }
    [Obsolete("Please use the property GoPits on IRDSNavigateTWaypoints instead", true)]
    public bool GetGoPits()
    {
        return goPits;
    }
    [Obsolete("Please use the property GoPits on IRDSNavigateTWaypoints instead", true)]
    public void SetGoPits(bool _goPits)
    {
        goPits = _goPits;
    }
    public float GetSteerInput()
    {
        return inputSteer;
    }
    public float GetThrottleInput()
    {
        return actualInputTorque;
    }
    public float GetHandBrakeInput()
    {
        return handbrake;
    }
    public float GetClutchInput()
    {
        return inputClutch;
    }
    public int GetGearInput()
    {
        return Drivetrain.gear;
    }
    public void SetTopSpeedExternalPhysics(float value)
    {
        topSpeed = value;
    }

    public bool GetOnGround()
    {
        return onGround;
    }
    public bool GetOnTrack()
    {
        return onTrack;
    }
    public IRDSSoundController GetSoundController()
    {
        return soundController;
    }
    [Obsolete("Please use the property Wings instead", true)]
    public IRDSWing[] GetWings()
    {
        return Wings;
    }

    /// <summary>
    /// Like the other component properties below, fetches the component lazily the first time and
    /// returns the cached reference afterwards.
    /// </summary>
    public IRDSWing[] Wings
    {
        get
        {
            if (wings == null)
            {
                wings = GetComponents<IRDSWing>();
            }
            return wings;
        }
    }
    [Obsolete("Please use the property CarVisuals instead", true)]
    public IRDSCarVisuals GetCarVisuals()
    {
        return carVisuals;
    }

    public IRDSCarVisuals CarVisuals
    {
        get
        {
            if (carVisuals == null)
            {
                carVisuals = GetComponent<IRDSCarVisuals>();
            }
            return carVisuals;
        }
    }
    [Obsolete("Please use the property AirResistance instead", true)]
    public IRDSAerodynamicResistance GetAerodynamicResistance()
    {
        return airResistance;
    }

    public IRDSAerodynamicResistance AirResistance
    {
        get
        {
            if(airResistance == null)
            {
                airResistance = GetComponent<IRDSAerodynamicResistance>();
            }
            return airResistance;
        }
    }
    [Obsolete("Please use the property Antirollbars instead", true)]
    public IRDSAntiRollBar[] GetAntiRollBars()
    {
        return antirollbars;
    }

    public IRDSAntiRollBar[] Antirollbars
    {
        get
        {
            if (antirollbars == null)
            {
                antirollbars = GetComponents<IRDSAntiRollBar>();
            }
            return antirollbars;
        }
    }
    [Obsolete("Please use the property CarDamage instead", true)]
    public IRDSCarDamage GetCarDamage()
    {
        return carDamage;
    }

    public IRDSCarDamage CarDamage
    {
        get
        {
            if (carDamage == null)
            {
                carDamage = GetComponent<IRDSCarDamage>();
            }
            return carDamage;
        }
    }
    [Obsolete("Please use the property PlayerControls instead", true)]
    public IRDSPlayerControls GetPlayerControls()
    {
        return playerControls;
    }

    public IRDSPlayerControls PlayerControls
    {
        get
        {
            if (playerControls == null)
            {
                playerControls = GetComponent<IRDSPlayerControls>();
            }
            return playerControls;
        }
    }
    /// <summary>
    /// Called at the end of each drivetrain step with the steering, filtered throttle, brake after
    /// ABS and handbrake values.
    /// </summary>
    public delegate void OnInputsUpdate(float steering, float throttle, float brake, float handBrake);

    public OnInputsUpdate onInputsUpdate;
    private IRDSSimplePhysics simplePhysics;

    public IRDSSimplePhysics SimplePhysics
    {
        get
        {
            if (simplePhysics == null)
            {
                simplePhysics = GetComponent<IRDSSimplePhysics>();
            }
            return simplePhysics;
        }
    }
    /// <summary>
    /// Starts far in the past so the first engine start request passes the crank-time check in
    /// carController at once.
    /// </summary>
    public float lastEngineStart = -100;
    /// <summary>
    /// Compared with carSpeed, the absolute forward speed from the rigidbody velocity, only when
    /// isTopSpeedLimited is set.
    /// </summary>
    public float topSpeedLimit = 100;

    private void Awake()
    {
        if (body == null)
        {
            body = GetComponent<Rigidbody>();
        }

        myTransform = transform;

        // Measured here, before Start runs, so SetCenterOfMass can use the bounds for damage sizes
        // and the inertia tensor.
        carSize = CarSize();

        if (trailer != null)
        {
            // Unparents the trailer so it moves under its own physics; carController then copies
            // the inputs to it each step.
            trailer.transform.parent = null;
        }
    }

    //This function sets the general control settings of the car.
    public void SetPlayerSettings(IRDSPlayerSettings playerSettings)
    {
        controllerInputDigital = playerSettings.controlDigital;
        absEnable = playerSettings.enableABS;
        ABSSlip = playerSettings.abs;
        tclEnable = playerSettings.enableTCL;
        TCLSlip = playerSettings.tcl;
        TCLminSPD = playerSettings.tclMinSpd;
        escEnable = playerSettings.enableESC;
        escFactor = playerSettings.esc;
        steerHelpEnable = playerSettings.enableSteerHelp;
        steerHelp = playerSettings.steerHelp;
        startEngine = playerSettings.startEngineOnStart;
    }

    //Calculate the mass of car and sets.
    private void CalcMassFraction()
    {
        // The Drivetrain property fills the drivetrain field; the other lookups cache the
        // components that Start and carController later read through their fields without the lazy
        // properties, such as carVisuals, playerControls and simplePhysics.
        if (Drivetrain)
        {
            if(drivetrain == null)
            {
                drivetrain = GetComponent(typeof(IRDSDrivetrain)) as IRDSDrivetrain;
            }
            if(wings == null)
            {
                wings = GetComponents<IRDSWing>();
            }
            if(carVisuals == null)
            {
                carVisuals = GetComponent<IRDSCarVisuals>();
            }
            if(airResistance == null)
            {
                airResistance = GetComponent<IRDSAerodynamicResistance>();
            }
            if(antirollbars == null)
            {
                antirollbars = GetComponents<IRDSAntiRollBar>();
            }
            if(carDamage == null)
            {
                carDamage = GetComponent<IRDSCarDamage>();
            }
            if(playerControls == null)
            {
                playerControls = GetComponent<IRDSPlayerControls>();
            }
            if(simplePhysics == null)
            {
                simplePhysics = GetComponent<IRDSSimplePhysics>();
            }
            var massSumF = 0f;
            var massSumR = 0f;
            var nrF = 0;
            var nrR = 0;
            foreach (var w in wheels)
            {
                if (w.wheelPosition == "FR" || w.wheelPosition == "FL")
                {
                    // Distance along the car's length from the center of mass to an axle wheel,
                    // taken from the center-of-mass transform's local space.
                    massSumF = Mathf.Abs(centerOfMass.InverseTransformPoint(w.transform.position).z);
                    nrF++;
                }

                if (w.wheelPosition == "RR" || w.wheelPosition == "RL")
                {
                    massSumR = Mathf.Abs(centerOfMass.InverseTransformPoint(w.transform.position).z);
                    nrR++;
                }
            }

            var massSum = massSumF + massSumR;

            // Normalizes both distances so they sum to 1; for example a front distance of 1.0 and
            // a rear of 1.5 give 0.4 and 0.6.
            massSumF /= massSum;
            massSumR /= massSum;

            foreach (var w in wheels)
            {
                if (w.wheelPosition == "FR" || w.wheelPosition == "FL")
                {
                    // Lever rule: each axle carries the share of the other axle's distance, split
                    // over its wheels, so with 0.4 and 0.6 two front wheels get 0.3 each and two
                    // rear wheels 0.2 each.
                    w.massFraction = massSumR / nrF;
                }

                if (w.wheelPosition == "RR" || w.wheelPosition == "RL")
                {
                    w.massFraction = massSumF / nrR;
                }

                // Runs after massFraction is set so each wheel can set up its suspension from its
                // share of the weight.
                w.SetSuspension();
            }
        }
    }

    public bool tclEnable = true;
    public bool absEnable = true;
    public bool escEnable = true;
    public bool steerHelpEnable = true;

    //Setup references
    void Start()
    {
        if (wheels == null || wheels.Length == 0)
        {
            // Uses myTransform, which Awake assigns, so this relies on Awake having run first.
            wheels = myTransform.GetComponentsInChildren<IRDSWheel>();
        }
        if (soundController == null)
        {
            soundController = GetComponent<IRDSSoundController>();
        }

        if (Drivetrain != null)
        {
            // Wheel labels must exist before CalcMassFraction, which picks front and rear wheels
            // by those labels.
            findIRDSWheelsPosition();
            CalcMassFraction();

            if (drivetrain.automatic)
            {
                if (!drivetrain.automaticClucth)
                {
                    // An automatic gearbox always uses the automatic clutch, so carController's
                    // manual clutch input is bypassed for it.
                    drivetrain.automaticClucth = true;
                }
            }

            SetCenterOfMass();

            foreach(var wheel in wheels)
            {
                // Keeps the steering angle of the last wheel in the array whose angle is non-zero;
                // rear wheels with zero angle leave it unchanged.
                maxSteerLock = (wheel.maxSteeringAngle != 0) ? wheel.maxSteeringAngle : maxSteerLock;
            }

            // Engine speed at the rev limit divided by final drive and top gear gives wheel
            // revolutions per minute, times circumference and 60/1000 gives kilometres per hour if
            // the radius is in metres; 7000 rpm, 3.5 final drive, 0.8 top ratio and a 0.33 radius
            // give about 311.
            topSpeed = (drivetrain.maxRPM / (drivetrain.finalDriveRatio * drivetrain.gearRatios[drivetrain.gearRatios.Length - 1])) * wheels[0].radius * 2 * Mathf.PI * 60 / 1000;

            if (useSimplePhysics)
            {
                carVisuals.useSimplePhysics = true;
                drivetrain.useSimplePhysics = true;
            }
            else
            {
                carVisuals.useSimplePhysics = false;
                drivetrain.useSimplePhysics = false;
            }
        }
        else
        {
            // Without a drivetrain the top speed comes from the inspector or
            // SetTopSpeedExternalPhysics, with 10 as a default when neither set it.
            if (topSpeed == 0) topSpeed = 10f;
            isThirdPartyPhysics = true;
        }

    }

    //Set the center of mass of car.
    public void SetCenterOfMass()
    {
        if (centerOfMass)
        {
            // Multiplies the marker's local position by the car's scale so the rigidbody receives
            // it at the object's actual size.
            body.centerOfMass = new Vector3(centerOfMass.localPosition.x * transform.localScale.x, centerOfMass.localPosition.y * transform.localScale.y, centerOfMass.localPosition.z * transform.localScale.z);
        }

        if (carDamage != null)
        {
            carDamage.carDepth = carSize.size.z;
            carDamage.carWidth = carSize.size.x;
            carDamage.carHeight = carSize.size.y;
        }

        var m = body.mass;
        // Treats the car as a solid box of its bounds, using m/12 times the sum of two squared
        // side lengths; 1200 kg with 1.8 width and 4.5 depth gives 100 × 23.49 ≈ 2349.
        var Ix = 1f / 12f * m * (carSize.size.x * carSize.size.x + carSize.size.z * carSize.size.z);
        var Iy = 1f / 12f * m * (carSize.size.y * carSize.size.y + carSize.size.z * carSize.size.z);
        var Iz = 1f / 12f * m * (carSize.size.y * carSize.size.y + carSize.size.x * carSize.size.x);
        body.inertiaTensor = new Vector3(Iy, Ix, Iz);
        // inertiaFactor scales all three moments, so values above 1 make the car slower to rotate
        // on every axis.
        body.inertiaTensor *= inertiaFactor;
    }

    //Calculate the speed of car.
    void FixedUpdate()
    {
        if (body)
        {
            // Velocity in the car's own axes: z is forward, x is sideways; SteerHelp and escFilter
            // read the drift angle from it.
            bodyVelocity = myTransform.InverseTransformDirection(body.velocity);
            // Only the absolute forward component counts, so reversing also gives a positive speed
            // and pure sideslip gives zero.
            carSpeed = Mathf.Abs(bodyVelocity.z);
        }
        else
        {
            carSpeed = 0;
        }

        //Run controller of car.
        carController();
    }
    public void shiftUp()
    {
        if (isThirdPartyPhysics)
        {
            targetGearExtarnelPhysics++;
            return;
        }
        lastShiftTime = Time.time;
        if (drivetrain.autoHeel_ToeBrakeTech)
        {
            // With heel-toe enabled, clears the raw throttle request during an upshift; the caller
            // has to send throttle again afterwards.
            inputTorque = 0;
        }
        drivetrain.ShiftUp();
    }
    public void shiftDown()
    {
        if (isThirdPartyPhysics)
        {
            targetGearExtarnelPhysics--;
            return;
        }
        lastShiftTime = Time.time;
        drivetrain.ShiftDown();
    }

    //This function sets all of the inputs of vehicle.
    private void carController()
    {
        // Starts each step from the raw brake; SteerHelp's ABS and the reverse swap below may
        // change actualBrake afterwards.
        actualBrake = _brake;
        if (drivetrain)
        {
            // Starts the engine only once the previous attempt's crank and starting time has
            // passed, then clears the request.
            if (startEngine && (Time.time - lastEngineStart > drivetrain.engineCrankTime + drivetrain.engineStartingTime))
            {
                drivetrain.StartEngine();
                startEngine = false;
                lastEngineStart = Time.time;
            }
            float IT = tractionFilter(_inputTorque);

            // Applies only 85% of the traction control cut: a request of 1 filtered down to 0.3
            // becomes 1 − 0.7 × 0.85 = 0.405.
            IT = _inputTorque - ((_inputTorque - IT) * .85f);
            IT = Mathf.Clamp01(IT);

            actualInputTorque = IT;

            if (drivetrain.automatic)
            {
                if (drivetrain.gear == 0)
                {
                    // In gear 0 the automatic swaps the two pedals, so the brake drives the car
                    // and the throttle brakes it.
                    actualInputTorque = _brake;
                    actualBrake = _inputTorque;
                }
            }

            if (drivetrain.automatic)
            {
                // An AI-driven car only changes gears automatically once IRDSStatistics allows
                // racing; player cars always do.
                if (!playerControls.isAISystemActive || (playerControls.isAISystemActive && IRDSStatistics.GetCanRace()))
                {
                    bool shiftedUp = false;
                    // Shifts up when the throttle is above its threshold and speed reaches 99% of
                    // the shift point for the gear, or at any throttle once speed passes the upper
                    // percentage; with a gear speed of 20 and shiftUpRpmPercent 0.9 that is 17.82.
                    if ((_inputTorque > drivetrain.minThrottleToShiftup && carSpeed >= drivetrain.gearSpeed[drivetrain.gear] * 0.99f * drivetrain.shiftUpRpmPercent) || carSpeed >= drivetrain.gearSpeed[drivetrain.gear] * drivetrain.maxRPMPercentageToShiftUp)
                    {
                        // No upshift from gear 0 or from the top gear, and none until ShiftSpeed
                        // seconds have passed since the last shift.
                        if ((drivetrain.gear != 0) && ((drivetrain.gear < drivetrain.gearRatios.Length - 1)) && (Time.time - drivetrain.lastTimeShifted > drivetrain.ShiftSpeed))
                        {
                            shiftUp();
                            shiftedUp = true;
                        }
                    }

                    if (!shiftedUp)
                    {
                        if ((drivetrain.gear == 1 && drivetrain.automatic) && (Time.time - drivetrain.lastTimeShifted < drivetrain.ShiftSpeed))
                        {
                            // Holds throttle at 60% in gear 1 until ShiftSpeed seconds have passed
                            // since the last shift.
                            actualInputTorque *= 0.6f;
                        }

                        var targetGear = drivetrain.gear;
                        if ((_inputTorque < drivetrain.maxThrottleToShiftDown && carSpeed <= drivetrain.gearSpeed[targetGear] * drivetrain.shiftDownRpmPercent) || carSpeed <= drivetrain.gearSpeed[targetGear] * drivetrain.minRPMPercentageToShiftDown)
                        {
                            if (drivetrain.gear > 2)
                            {
                                // Drops one gear at a time while speed is still below the lower
                                // gear's down-shift point, so one change can skip several gears
                                // but never goes below gear 2.
                                while ((carSpeed <= drivetrain.gearSpeed[targetGear] * drivetrain.shiftDownRpmPercent) && targetGear > 2)
                                {
                                    targetGear--;
                                }

                                if (Time.time - drivetrain.lastTimeShifted > drivetrain.ShiftSpeed)
                                {
                                    drivetrain.changeGearToTarget(targetGear, drivetrain.ShiftSpeed);
                                }
                            }
                        }

                        // Ramps throttle back in after a shift: with shiftSpeed 0.8, 0.4 seconds
                        // after the shift gives 0.5, and after 0.8 seconds it is full again.
                        var shiftProgress = Mathf.Clamp01((Time.time - lastShiftTime) / shiftSpeed);
                        if (drivetrain.gear > 2 && drivetrain.automatic)
                        {
                            actualInputTorque *= shiftProgress;
                        }
                    }

                    if (drivetrain.automatic && drivetrain.gear >= 1)
                    {
                        if (_brake > 0.1f && carSpeed < 1)
                        {
                            // Holding the brake above 0.1 while nearly stopped selects gear 0,
                            // where the pedal swap makes the brake drive the car.
                            drivetrain.gear = 0;
                            drivetrain.gearWanted = 0;
                        }
                    }
                    if (drivetrain.automatic && drivetrain.gear <= 1)
                    {
                        if (_inputTorque > 0.1f && carSpeed < 1)
                        {
                            // Pressing throttle above 0.1 while nearly stopped in gear 0 or 1
                            // selects gear 2, the lowest gear the automatic changes down to.
                            drivetrain.gear = 2;
                            drivetrain.gearWanted = 2;
                        }
                    }
                }
            }

            if (isTopSpeedLimited)
            {
                if (carSpeed > topSpeedLimit) actualInputTorque = 0;
            }

            // inputTorque here returns actualInputTorque, so the drivetrain gets the value after
            // all cuts above.
            drivetrain.throttle = inputTorque;
            drivetrain.useNitro = activateNitro;
            if (!drivetrain.automaticClucth) drivetrain.clutchInput = inputClutch;
            else
            {
                if (brake != 0 || handbrake != 0)
                {
                    // With the automatic clutch, any brake or handbrake input sets the clutch
                    // input to 0.3.
                    drivetrain.clutchInput = 0.3f;
                }
            }

            bool[] tWheel = new bool[wheels.Length];
            var tWheelsIndex = 0;
            // SteerHelp also runs ABS, which may zero actualBrake, so it must run before the loop
            // that hands the brake to the wheels; it reads onGround from the previous step because
            // onGround is reset on the next line.
            float steerWanted = SteerHelp(inputSteer);
            bool wheelOnTrack = false;
            onGround = true;
            allTiresOffGround = true;
            onTrack = false;
            if (!useSimplePhysics)
            {
                slipVelo = 0;
                for (var i = 0; i < wheels.Length; i++)
                {
                    // The brake getter returns actualBrake, so ABS and the pedal swap reach the
                    // wheels here.
                    wheels[i].brake = brake;
                    wheels[i].handbrake = handbrake;
                    wheels[i].steering = Mathf.Clamp(steerWanted, -1, 1);

                    slipVelo += wheels[i].slipVelo;

                    // A surface friction of exactly 1 marks the wheel as on the track surface.
                    if (wheels[i].materialFriction == 1)
                    {
                        tWheel[tWheelsIndex] = true;
                    }

                    if (tWheel[tWheelsIndex])
                    {
                        onTrack = true;
                        wheelOnTrack = true;
                    }

                    // A wheel with zero compression counts as off the ground: one such wheel
                    // clears onGround, and allTiresOffGround stays true only if every wheel has
                    // zero compression.
                    if (wheels[i].compression == 0)
                    {
                        onGround = false;
                    }
                    else allTiresOffGround = false;

                    tWheelsIndex++;
                }
                // Runs after the loop because it overwrites the brake of one rear wheel that the
                // loop has just set.
                escFilter();
                slipVelo /= wheels.Length;
            }
            else
            {
                if (simplePhysics.contactMaterial != null && simplePhysics.contactMaterial.dynamicFriction == 1)
                {
                    wheelOnTrack = true;
                }
                else
                {
                    wheelOnTrack = false;
                }
                // With simple physics the body's slip stands in for the wheel average, scaled by
                // 10.
                slipVelo = (simplePhysics.longSlip + simplePhysics.lateralSlip) * 10;
                allTiresOffGround = false;
            }

            if(trailer != null)
            {
                // The trailer gets the brake and throttle after filtering but the raw steering,
                // through the same properties it would use itself.
                trailer.brake = actualBrake;
                trailer.handbrake = handbrake;
                trailer.inputTorque = actualInputTorque;
                trailer.inputSteer = inputSteer;
            }

            if (wheelOnTrack)
            {
                // Skid sounds are allowed only while the car is on a surface with friction 1.
                soundController.isSkid = true;
            }
            else
            {
                soundController.isSkid = false;
            }
            if (onInputsUpdate != null) onInputsUpdate.Invoke(inputSteer, inputTorque, brake, handbrake);

        }
        else //Third Party Physics
        {
            // Without a drivetrain there is no traction control, gearbox or engine handling; the
            // raw throttle passes straight through.
            actualInputTorque = _inputTorque;
            if (wheels == null || wheels.Length == 0)
            {
                return;
            }
            bool[] tWheel = new bool[wheels.Length];
            var tWheelsIndex = 0;
            float steerWanted = SteerHelp(inputSteer);
            onGround = true;
            allTiresOffGround = true;
            onTrack = false;
            if (!useSimplePhysics)
            {
                slipVelo = 0;
                for (var i = 0; i < wheels.Length; i++)
                {
                    wheels[i].brake = brake;
                    wheels[i].handbrake = handbrake;
                    wheels[i].steering = Mathf.Clamp(steerWanted, -1, 1);

                    slipVelo += wheels[i].slipVelo;
                    
                    if (wheels[i].materialFriction == 1)
                    {
                        tWheel[tWheelsIndex] = true;
                    }

                    if (tWheel[tWheelsIndex])
                    {
                        onTrack = true;
                    }

                    if (wheels[i].compression == 0)
                    {
                        onGround = false;
                    }
                    else allTiresOffGround = false;

                    tWheelsIndex++;
                }
                escFilter();
                slipVelo /= wheels.Length;
            }
        }
    }

    private bool onGround = true; //Car on ground?
    private bool onTrack = true; //Car on track?

    //This function finds out position of a wheel.
    private void findIRDSWheelsPosition()
    {
        int i = 0;
        foreach (var w in wheels)
        {
            // Wheel positions are taken in the car's local space: negative x is left and positive
            // z is front.
            var x = myTransform.InverseTransformPoint(w.transform.position).x;
            var z = myTransform.InverseTransformPoint(w.transform.position).z;

            if (x < 0 && z > 0)
            {
                wheels[i].wheelPosition = "FL";
            }
            else if (x > 0 && z > 0)
            {
                wheels[i].wheelPosition = "FR";
            }
            else if (x < 0 && z < 0)
            {
                wheels[i].wheelPosition = "RL";
                // Only the rear indexes are recorded, for escFilter to brake one rear wheel; a
                // wheel exactly on the x = 0 or z = 0 line gets no label.
                wheelRL = i;
            }
            else if (x > 0 && z < 0)
            {
                wheels[i].wheelPosition = "RR";
                wheelRR = i;
            }
            i++;
        }
    }

    private void escFilter()
    {
        escTriggered = false;
        Vector3 localVelocity = bodyVelocity;
        // Drift angle in degrees between the heading and the direction of travel; positive when
        // the car moves toward its right side.
        driftAngle = Mathf.Atan2(localVelocity.x, localVelocity.z) * Mathf.Rad2Deg;
        if (escFactor == 0 || !escEnable)
        {
            return;
        }
        if (carSpeed > 8)
        {
            if (driftAngle > 3)
            {
                // Brakes the right rear wheel at escFactor, capped at 2000 divided by that wheel's
                // brake friction torque; with 1500 the cap is 1.33, so an escFactor of 0.5 passes
                // unchanged.
                wheels[wheelRR].brake = Mathf.Clamp(1 * escFactor, 0, (2000) / wheels[wheelRR].brakeFrictionTorque);
                escTriggered = true;
            }
            if (driftAngle < -3)
            {
                wheels[wheelRL].brake = Mathf.Clamp(1 * escFactor, 0, (2000) / wheels[wheelRL].brakeFrictionTorque);
                escTriggered = true;
            }
        }
    }

    private float tractionFilter(float accel)
    {
        tclTriggered = false;
        // Below TCLminSPD, when disabled or in gear 1, the throttle passes through unchanged.
        if (carSpeed < TCLminSPD)
        {
            return accel; //do not do the next calculations
        }
        if (TCLSlip == 0 || !tclEnable || drivetrain.gear == 1)
        {
            return accel; //do not do the next calculations
        }
        slip = 0;
        var maxWheelSlip = float.MinValue;

        for (var i = 0; i < drivetrain.poweredIRDSWheels.Length; i++)
        {
            // A powered wheel's slip is the larger of its slip ratio and slip angle, each divided
            // by its limit; the worst wheel is kept.
            slip = Mathf.Max(Mathf.Abs(drivetrain.poweredIRDSWheels[i].slipRatio / drivetrain.poweredIRDSWheels[i].maxSlip), Mathf.Abs(drivetrain.poweredIRDSWheels[i].slipAngle / drivetrain.poweredIRDSWheels[i].maxAngle));
            if (slip > maxWheelSlip)
            {
                maxWheelSlip = slip;
            }
        }

        slip = maxWheelSlip;

        // TCLSlip sets the tolerance: at 0.8 only slip over 5 times the limit exceeds 1 after
        // scaling.
        slip = (slip * (1 - TCLSlip));

        if (slip > 1)
        {
            tclTriggered = true;
            // Once over the threshold throttle falls with slip: a scaled slip of 1.2 leaves 0.3
            // and 1.5 or more cuts it to zero.
            accel = Mathf.Clamp01(1.5f - slip);
        }

        return accel;
    }
    private float SteerHelp(float steer)
    {
        // While any wheel is off the ground there is neither steering help nor ABS.
        if (onGround == false)
        {
            return steer;
        }

        steerHelpTriggered = false;

        float unitSlip = 0;
        float slip = 0;
        int slipCountNR = 0;
        absTriggered = false;
        for (var i = 0; i < wheels.Length; i++)
        {
            unitSlip = unitSlip + (wheels[i].UnitSlip + wheels[i].UnitAngle);
            slipCountNR++;

            if (ABSSlip != 0 && absEnable)
            {
                if(actualBrake != 0)
                {
                    // ABS per wheel: with ABSSlip 0.45 a slip ratio twice the limit gives 2 × 0.55
                    // = 1.1, and above 1 at speed over 6 the brake is released for the whole car
                    // this step.
                    slip = Mathf.Abs(wheels[i].slipRatio / wheels[i].maxSlip) * (1 - ABSSlip);
                    if (slip > 1 && carSpeed > 6)
                    {
                        if (actualBrake > 0)
                        {
                            absTriggered = true;
                            actualBrake = 0;
                        }
                    }
                }
                
            }
        }

        if (steerHelp != 0 && steerHelpEnable)
        {
            if (drivetrain != null ? drivetrain.gear != 0 : true)
            {
                unitSlip /= slipCountNR;
                // Tires count as sliding when the average of slip plus angle per wheel, scaled by
                // 1 − steerHelp, exceeds 1.
                var steerHelpBool = Mathf.Abs(unitSlip) * (1f - steerHelp) > 1f;
                if (steerHelpBool && steer > 0)
                {
                    clampFactor -= 0.01f;
                    // The correction works against the steering by 0.01 per step but is held so
                    // that steer plus correction never crosses zero.
                    if (clampFactor + steer < 0)
                    {
                        clampFactor = -steer;
                    }
                }
                else if (steerHelpBool && steer < 0)
                {
                    clampFactor += 0.01f;
                    if (clampFactor + steer > 0)
                    {
                        clampFactor = -steer;
                    }
                }
                else if (clampFactor > 0.1f)
                {
                    clampFactor -= .1f;
                }
                else if (clampFactor < -0.1f)
                {
                    clampFactor += .1f;
                }
                else
                {
                    clampFactor = 0f;
                }

                clampFactor = Mathf.Clamp(clampFactor, -1, 1);

                Vector3 localVelocity = bodyVelocity;
                driftAngle = Mathf.Atan2(localVelocity.x, localVelocity.z) * Mathf.Rad2Deg;
                steer = steer + clampFactor;
                if (Mathf.Abs(driftAngle) > 1 && carSpeed > 3 && localVelocity.z > 0)
                {
                    // Counter-steers into a forward drift: a 10° drift with a maxSteerLock of 35
                    // adds 10/70 ≈ 0.14, times 0.5 when steerHelp is 0.5.
                    steer += Mathf.Clamp(driftAngle / (maxSteerLock * 2), -1, 1) * (1 - steerHelp);
                }

            }
        }

        return Mathf.Clamp(steer, -1, 1); //Input clamp


    }
    private Bounds CarSize()
    {
        Bounds total;
        Quaternion currentRotation = myTransform.rotation;
        Vector3 currentPosition = myTransform.position;
        // Zeroes rotation and position so the collider bounds come out aligned with the car's own
        // axes, then restores both afterwards.
        myTransform.rotation = Quaternion.Euler(Vector3.zero);
        myTransform.position = Vector3.zero;
        // The bounds start as a zero-size box at the origin, so the car's pivot is always inside
        // the result.
        total = new Bounds(myTransform.position, Vector3.zero);
        var colliders = GetComponentsInChildren<Collider>();
        foreach (var collider in colliders)
        {
            // Trigger colliders are ignored so only solid parts set the car size.
            if (!collider.isTrigger)
            {
                total.Encapsulate(collider.bounds);
            }
        }
        myTransform.rotation = currentRotation;
        myTransform.position = currentPosition;
        return total;
    }
}
