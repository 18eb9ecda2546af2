/*
 * Simulates an engine, clutch, gearbox and differential for a Unity rigidbody vehicle, running
 * once per physics step from FixedUpdate. Each step clamps throttle, advances any pending gear
 * change, resets the effective idle speed from fuel state, updates engine load and the automatic
 * clutch, then computes boosted torque. The engine then either spins freely or is coupled to the
 * powered wheels through the total gear ratio. Engine speed lives in engineAngularVelo and rpm is
 * derived from it, after which an idle governor, stall check and body shake torque run. Shifts
 * made through DoGearShifting or changeGearToTarget pass through gear index 1 first, and a gear
 * ratio of zero decouples the engine.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class IRDSDrivetrain : MonoBehaviour
{
    /// <summary>
    /// Scale factor shared by nitro use and fuel-tank mass drain in CalcEngineTorque.
    /// </summary>
    private const float fuelConsuption = 6.929883E-05f;

    private const float KgToGl = 3.7854118f;

    public Transform fuelTank;

    public IRDSWheel[] poweredIRDSWheels;

    public float[] gearRatios;

    /// <summary>
    /// Current boost in the same units as PSI, produced by ProcessTurbo; lastTurboAirPresure keeps
    /// the highest value reached so far.
    /// </summary>
    public float turboAirPresure;

    public float lastTurboAirPresure;

    /// <summary>
    /// Spool fraction from 0 to 1 that ProcessTurbo moves 0.05 per step toward throttle, scaling
    /// the boost curve from CalcTurbo.
    /// </summary>
    private float wastegate;

    public float differentialLockCoefficient;

    public float throttle;

    /// <summary>
    /// Idle-governor throttle written each step from rpm against calculatedMinRPM; engine torque
    /// and fuel use take the larger of this and throttle.
    /// </summary>
    public float throttleInput;

    public float rpm;

    /// <summary>
    /// FixedUpdate only ever raises this, so it holds the highest rpm seen.
    /// </summary>
    public float lastRpm;

    public float slipRatio;

    /// <summary>
    /// Engine speed state that FixedUpdate integrates or smooths each step; rpm is this value times
    /// 9.549296.
    /// </summary>
    private float engineAngularVelo;

    public float currentPower;

    /// <summary>
    /// Boosted copies of maxPower and maxTorque, recomputed by ProcessTurbo at the start of every
    /// CalcEngineTorque.
    /// </summary>
    private float calculatedPower;

    private float calculatedTorque;

    /// <summary>
    /// Effective idle speed: reset each step to minRPM, or to 0 when out of fuel or stalled, then
    /// raised by throttle in gears 0 and 2.
    /// </summary>
    private float calculatedMinRPM;

    private Rigidbody body;

    public delegate void EngineTurnedOffDelegate();

    public delegate void OnEngineSpeedUpdate(out float wheelsAngularVelocity, float engineAngularVelo);

    public delegate void OnEngineTorque(float engineTorque, float ratio);

    public float clutchInput;

    public float lastTimeShifted;

    public float lastStartEngineTime;

    public bool startEngine;

    public bool useNitro;

    public float engineTorque;

    public float[] gearSpeed;

    public float engineVacuumFriction;

    public float engineVacuumRPMFriction;

    public float engineShakeAmount;

    public float engineMaxShake;

    public float baseShake;

    public float idleRPMRoughness;

    public bool shiftingDown;

    public bool shiftingUp;

    public bool autoHeel_ToeBrakeTech;

    public bool isShiftting;

    public bool engineStarted;

    public float revLimiterRPM;

    public bool autoThrottleForShifting;

    public bool shiftingDownSoundSignal;

    public bool shiftingUpSoundSignal;

    public bool shiftingSoundSignal;

    public float throttlePlatePosition;

    public Rigidbody fuelTankBody;

    public bool useSimplePhysics;

    /// <summary>
    /// Smoothed load estimate from 0 to 1 built by GetEngineLoad and exposed through EngineLoad.
    /// </summary>
    private float engineLoad;

    private float previousThrottle;

    private float previousRpm;

    private OnEngineTorque engineTorqueHandlers;

    private OnEngineSpeedUpdate engineSpeedHandlers;

    private EngineTurnedOffDelegate engineTurnedOffHandlers;

    /// <summary>
    /// Smoothed rate terms for GetEngineLoad, stepped 0.03 and 0.05 per call toward their targets.
    /// </summary>
    private float tempRPMRatio;

    private float tempThrottleRatio;

    public bool fuelConsume = true;

    public float finalDriveRatio = 3.23f;

    public float minRPM = 800f;

    public float maxRPM = 6400f;

    public float maxTorque = 664f;

    public float torqueRPM = 4000f;

    public float PSI = 15f;

    public float turboRPM = 7000f;

    public float maxPower = 317000f;

    public float powerRPM = 5000f;

    public float engineInertia = 0.3f;

    public float engineBaseFriction = 25f;

    public float engineRPMFriction = 0.02f;

    public Vector3 engineOrientation = Vector3.forward;

    public bool automatic = true;

    public int gear = 2;

    public float shiftUpRpmPercent = 1f;

    public float shiftDownRpmPercent = 0.5f;

    public bool automaticClucth = true;

    public int gearWanted = 2;

    public float ShiftSpeed = 0.3f;

    public float engineStartingTime = 0.5f;

    public float engineCrankTime = 0.6f;

    public float fuelConsumptionMultiplier = 1f;

    public float nitroFuel = 100f;

    public float nitroBoostDurability = 0.5f;

    public float engineRevUpToqrueMultiplier = 1f;

    public float heel_toeRPMPercent = 0.85f;

    public float heel_toeMinThrottle = 0.5f;

    public float heel_toeMaxThrottle = 1f;

    public float autoThrottleForShiftingSpeed = 5f;

    public float maxThrottleToShiftDown = 0.5f;

    public float minThrottleToShiftup = 0.5f;

    public float minRPMPercentageToShiftDown = 0.4f;

    public float maxRPMPercentageToShiftUp = 1.2f;

    public bool engineCanTurnOff = true;

    private float Sqr(float x) {
        return x * x;
    }

    public float GetRPM() {
        return this.rpm;
    }

    public float GetCurrentPower() {
        return this.currentPower;
    }

    public float GetOriginalPower() {
        return this.maxPower;
    }

    public int GetGear() {
        return this.gear;
    }

    public float GetMaxPower() {
        return this.maxPower;
    }

    public float GetPowerRPM() {
        return this.powerRPM;
    }

    public float GetPSI() {
        return this.PSI;
    }

    public float[] GetGearRatios() {
        return this.gearRatios;
    }

    public float GetFinalDriveRatio() {
        return this.finalDriveRatio;
    }

    public float GetMaxRPM() {
        return this.maxRPM;
    }

    public float GetMaxTorque() {
        return this.maxTorque;
    }

    public float GetOriginalTorque() {
        return this.maxTorque;
    }

    /// <summary>
    /// Returns the effective idle speed, which includes the throttle raise, not the configured
    /// minRPM.
    /// </summary>
    public float GetMinRPM() {
        return this.calculatedMinRPM;
    }

    public float GetOriginalMinRPM() {
        return this.minRPM;
    }

    public float GetEngineBaseFriction() {
        return this.engineBaseFriction;
    }

    public float GetEngineRPMFriction() {
        return this.engineRPMFriction;
    }

    public Vector3 GetEngineOrientation() {
        return this.engineOrientation;
    }

    public float GetDifferentialLockCoefficient() {
        return this.differentialLockCoefficient;
    }

    public float GetEngineInertia() {
        return this.engineInertia;
    }

    public float GetTurboAirPresure() {
        return this.turboAirPresure;
    }

    public float GetTurboRPM() {
        return this.turboRPM;
    }

    public bool GetFuelConsume() {
        return this.fuelConsume;
    }

    public void SetEngineBaseFriction(float Value) {
        this.engineBaseFriction = Value;
    }

    public void SetEngineRPMFriction(float Value) {
        this.engineRPMFriction = Value;
    }

    public void SetEngineOrientation(Vector3 Value) {
        this.engineOrientation = Value;
    }

    public void SetDifferentialLockCoefficient(float Value) {
        // Values outside 0..100 are clamped.
        this.differentialLockCoefficient = Mathf.Clamp(Value, 0f, 100f);
    }

    public void SetEngineInertia(float Value) {
        this.engineInertia = Value;
    }

    public void SetTurboRPM(float Value) {
        this.turboRPM = Value;
    }

    public void SetFuelConsume(bool flag) {
        this.fuelConsume = flag;
    }

    public void SetTorqueRPM(float Value) {
        this.torqueRPM = Value;
    }

    public float GetTorqueRPM() {
        return this.torqueRPM;
    }

    public void SetMinRPM(float Value) {
        this.minRPM = Value;
    }

    public void SetMaxRPM(float Value) {
        this.maxRPM = Value;
    }

    public void SetFinalDriveRatio(float Value) {
        this.finalDriveRatio = Value;
    }

    /// <summary>
    /// Copies the array so later edits to the caller's array do not reach the drivetrain; gearSpeed
    /// is rebuilt only in play mode because it reads poweredIRDSWheels[0].
    /// </summary>
    public void SetGearRatios(float[] Value) {
        this.gearRatios = new float[Value.Length];
        Array.Copy(Value, this.gearRatios, Value.Length);
        if (Application.isPlaying) {
            this.InitGearSpeed();
        }
    }

    public void SetTurboPSI(float Value) {
        this.PSI = Value;
    }

    public void SetPowerRPM(float Value) {
        this.powerRPM = Value;
    }

    public void SetMaxPower(float Value) {
        this.maxPower = Value;
    }

    public void SetGear(int Value) {
        this.gear = Value;
    }

    public void SetMaxTorque(float Value) {
        this.maxTorque = Value;
    }

    public bool GetAutomatic() {
        return this.automatic;
    }

    public void SetAutomatic(bool Value) {
        this.automatic = Value;
    }

    /// <summary>
    /// Handlers live in private delegate fields and are invoked from FixedUpdate only with
    /// useSimplePhysics set and the clutch engaged.
    /// </summary>
    public event OnEngineTorque onEngineTorqueUpdate {
        add {
            this.engineTorqueHandlers = (OnEngineTorque)Delegate.Combine(this.engineTorqueHandlers, value);
        }
        remove {
            this.engineTorqueHandlers = (OnEngineTorque)Delegate.Remove(this.engineTorqueHandlers, value);
        }
    }

    public event OnEngineSpeedUpdate onEngineSpeedUpdate {
        add {
            this.engineSpeedHandlers = (OnEngineSpeedUpdate)Delegate.Combine(this.engineSpeedHandlers, value);
        }
        remove {
            this.engineSpeedHandlers = (OnEngineSpeedUpdate)Delegate.Remove(this.engineSpeedHandlers, value);
        }
    }

    /// <summary>
    /// Raised by CheckEngineStall on every step in which rpm is at or below zero while
    /// engineCanTurnOff is set.
    /// </summary>
    public event EngineTurnedOffDelegate OnEngineTurnedOff {
        add {
            this.engineTurnedOffHandlers = (EngineTurnedOffDelegate)Delegate.Combine(this.engineTurnedOffHandlers, value);
        }
        remove {
            this.engineTurnedOffHandlers = (EngineTurnedOffDelegate)Delegate.Remove(this.engineTurnedOffHandlers, value);
        }
    }

    public float EngineLoad {
        get {
            return this.engineLoad;
        }
    }

    public float Rpm {
        get {
            return this.rpm;
        }
    }

    /// <summary>
    /// Boost factor is (14.7 + PSI) / 14.7; with PSI 15 that is about 2.02, so the default 317000
    /// maxPower reports about 640500.
    /// </summary>
    public float GetMaxPowerWithTurbo() {
        float boost = (14.7f + this.PSI) / 14.7f;
        return this.maxPower * boost;
    }

    public float GetMaxTorqueWithTurbo() {
        float boost = (14.7f + this.PSI) / 14.7f;
        return this.maxTorque * boost;
    }

    /// <summary>
    /// Returns torque at the current rpm before throttle scaling, and as side effects updates turbo
    /// boost, nitro fuel, currentPower and fuel-tank mass, so it should run once per physics step.
    /// </summary>
    public float CalcEngineTorque() {
        this.ProcessTurbo();
        float torque = 0f;
        // Below torqueRPM torque follows an inverted parabola peaking at calculatedTorque: at 2000
        // rpm with torqueRPM 4000, (0.5 - 1)^2 = 0.25 gives 75% of peak, and 0 rpm gives 0.
        if (this.rpm < this.torqueRPM) {
            torque = this.calculatedTorque * (-this.Sqr(this.rpm / this.torqueRPM - 1f) + 1f);
        }
        else {
            // Torque at powerRPM implied by calculatedPower, from torque = power divided by
            // angular speed.
            float powerTorque = this.calculatedPower / (this.powerRPM * 2f * Mathf.PI / 60f);
            // The denominator equals -(powerRPM - torqueRPM)^2, so powerRPM must differ from
            // torqueRPM; the Abs on the next line restores the sign.
            float falloff = Mathf.Max(this.calculatedTorque - powerTorque, 0f) / (2f * this.torqueRPM * this.powerRPM - this.Sqr(this.powerRPM) - this.Sqr(this.torqueRPM));
            // The curve is anchored so torque equals powerTorque at powerRPM: unboosted defaults
            // give 317000 / 523.6, about 605, at 5000 rpm against a 664 peak at 4000, falling
            // further beyond and floored at 0.
            float curveTorque = this.calculatedTorque - Mathf.Abs(falloff) * this.Sqr(this.rpm - this.torqueRPM);
            torque = ((curveTorque <= 0f) ? 0f : curveTorque);
        }
        // Above the rev limiter the result is zero torque.
        if (this.rpm > this.revLimiterRPM) {
            torque = 0f;
            torque *= this.revLimiterRPM / (this.rpm * 100f);
            if (torque < 0f) {
                torque = 0f;
            }
        }
        // A nearly stopped engine, 10 rpm or less, produces no torque.
        if (this.rpm <= 10f) {
            torque = 0f;
        }
        // Nitro multiplies torque by 3 times nitroBoostDurability, at least 1.1 (1.5 at the
        // default 0.5), and drains nitroFuel in proportion to the boosted torque.
        if (this.useNitro && this.nitroFuel > 0f) {
            torque *= Mathf.Clamp(3f * this.nitroBoostDurability, 1.1f, float.MaxValue);
            this.nitroFuel -= torque * fuelConsuption * UnityEngine.Time.fixedDeltaTime * Mathf.Clamp(this.nitroBoostDurability, 0.1f, float.MaxValue) * 10;
        }
        // currentPower is torque times angular speed (2π·rpm/60) divided by 745.6999.
        this.currentPower = torque * 2f * Mathf.PI * this.rpm / 60f / 745.6999f;
        // Fuel mass drains with power times the larger throttle value; the 0.0001 floor keeps mass
        // positive, and once it is below 0.001 draining stops and FixedUpdate treats the tank as
        // empty.
        if (this.fuelTank != null && (double)this.fuelTankBody.mass >= 0.001 && this.fuelConsume) {
            this.fuelTankBody.mass = Mathf.Clamp(this.fuelTankBody.mass - this.currentPower * ((this.throttleInput < this.throttle) ? this.throttle : this.throttleInput) * fuelConsuption * UnityEngine.Time.fixedDeltaTime * this.fuelConsumptionMultiplier, 0.0001f, float.MaxValue);
        }
        if (this.nitroFuel < 0f) {
            this.nitroFuel = 0f;
        }
        return torque;
    }

    private void Awake() {
        // A zero revLimiterRPM defaults to 500 above maxRPM, 6900 with the defaults.
        if (this.revLimiterRPM == 0f) {
            this.revLimiterRPM = this.maxRPM + 500f;
        }
        // Starts with no pending shift.
        this.gearWanted = this.gear;
        // Falls back to a child named FuelTank; without one, FixedUpdate skips the whole
        // simulation.
        if (this.fuelTank == null) {
            this.fuelTank = this.transform.Find("FuelTank");
            fuelTankBody = this.fuelTank != null ? this.fuelTank.GetComponent<Rigidbody>() : null;
        }
        this.InitGearSpeed();
        this.body = this.GetComponent<Rigidbody>();
        this.rpm = 0f;
        this.calculatedMinRPM = this.minRPM;
    }

    /// <summary>
    /// Top speed per gear: maxRPM divided by the total ratio gives wheel revolutions per minute,
    /// times the first powered wheel's circumference, then times 60/1000/3.6; 6400 rpm, ratio 1,
    /// final drive 3.23 and radius 0.3 give about 62.3.
    /// </summary>
    private void InitGearSpeed() {
        this.gearSpeed = new float[this.gearRatios.Length];
        for (int i = 0; i < this.gearRatios.Length; i++) {
            this.gearSpeed[i] = this.maxRPM / (this.finalDriveRatio * this.gearRatios[i]) * this.poweredIRDSWheels[0].radius *
                                2f * Mathf.PI * 60f / 1000f / 3.6f;
            // A zero ratio divides by zero, so that gear is given float.MaxValue.
            if (float.IsNaN(this.gearSpeed[i]) || float.IsInfinity(this.gearSpeed[i])) {
                this.gearSpeed[i] = float.MaxValue;
            }
        }
    }

    private void Start() {
        this.InitWheels();
    }

    private void InitWheels() {
        foreach (IRDSWheel wheel in this.poweredIRDSWheels) {
            wheel.isPoweredWheel = true;
        }
    }

    /// <summary>
    /// Any collision switches a kinematic body back to dynamic.
    /// </summary>
    private void OnCollisionEnter() {
        if (this.body.isKinematic) {
            this.body.isKinematic = false;
        }
    }

    /// <summary>
    /// Estimates load from how fast rpm and throttle are changing plus the throttle level; inside
    /// FixedUpdate, Time.deltaTime equals the fixed step.
    /// </summary>
    private void GetEngineLoad() {
        // Rpm change per second scaled by 2 times maxRPM and centred on 0.5, so steady rpm gives
        // 0.5 and rising rpm more.
        var rpmDif = (rpm - previousRpm) / UnityEngine.Time.deltaTime / (maxRPM * 2f) + 0.5f;
        var rpmRatio = Mathf.Clamp01(rpmDif);

        if (rpmRatio > tempRPMRatio) {
            tempRPMRatio += 0.03f;
        } else if (rpmRatio < tempRPMRatio) {
            tempRPMRatio -= 0.03f;
        } else {
            tempRPMRatio = 0.5f;
        }

        var throttleRatio = Mathf.Clamp01((throttle - previousThrottle) / UnityEngine.Time.deltaTime + 0.5f);
        if (throttleRatio > tempThrottleRatio) {
            tempThrottleRatio += 0.05f;
        } else if (throttleRatio < tempThrottleRatio) {
            tempThrottleRatio -= 0.05f;
        } else {
            tempThrottleRatio = 0.5f;
        }

        // At 0.6 throttle or more, the throttle-rate term weighs 0.8 instead of 0.5.
        float throttleLoad = throttle >= 0.6f ? tempThrottleRatio * 0.8f : tempThrottleRatio * 0.5f;
        float engineLoad = throttleLoad + tempRPMRatio * 0.5f + (throttle * 0.25f);

        // SmoothStep with t at 0.5 moves exactly halfway to the new estimate each step.
        this.engineLoad = Mathf.SmoothStep(this.engineLoad, engineLoad, 0.5f);
        this.engineLoad = Mathf.Clamp01(this.engineLoad);
        previousThrottle = throttle;
        previousRpm = rpm;
    }

    private void FixedUpdate() {
        // Runs before the fuel-tank guard, so cranking torque applies even without a tank.
        this.CheckStartEngine();
        if (this.fuelTank != null) {
            // Captured before CheckFuelTankIsEmpty and CalcEngineTorque change state, and reused
            // later for the idle hold.
            bool fueltanIsNotEmpty = (double)this.fuelTankBody.mass >= 0.001;
            this.throttle = Mathf.Clamp01(this.throttle);
            // Shifting runs before the torque calculation so that a new gear, a heel-toe blip or
            // an auto-throttle cut takes effect this step.
            this.DoGearShifting();
            this.throttlePlatePosition = this.throttle;
            this.CheckFuelTankIsEmpty(fueltanIsNotEmpty);
            GetEngineLoad();
            this.ProcessAutomaticClutch();
            if (this.lastRpm < this.rpm) {
                this.lastRpm = this.rpm;
            }
            // gear indexes gearRatios directly, so it must stay within the array.
            float totalRatio = this.gearRatios[this.gear] * this.finalDriveRatio;
            // Engine inertia seen at the wheels grows with the square of the ratio: 0.3 × (3.23 ×
            // 1)^2 is about 3.13 for a 1:1 gear.
            float reflectedInertia = this.engineInertia * this.Sqr(totalRatio);
            // Friction grows with rpm, plus vacuum drag that scales with how far the throttle is
            // closed.
            float frictionTorque = this.engineBaseFriction + this.rpm * this.engineRPMFriction + (this.engineVacuumFriction + this.rpm * this.engineVacuumRPMFriction) * (1f - this.throttle);
            this.engineTorque = this.CalcEngineTorque() * ((this.throttle > this.throttleInput) ? this.throttle : this.throttleInput);
            this.slipRatio = 0f;
            // Free-revving branch: a zero ratio or a clutch below 0.3 lets the engine spin on its
            // own torque and friction, while the wheels receive no drive, inertia or friction.
            if ((double)totalRatio == 0.0 || (double)this.clutchInput < 0.3) {
                float angularAcceleration = (this.engineTorque - frictionTorque) / this.engineInertia;
                // Past the limiter outside a shift, speed snaps to 95% of revLimiterRPM; 9.549296
                // is the same factor that turns engineAngularVelo into rpm.
                if ((double)(this.engineAngularVelo * 9.549296f) > this.revLimiterRPM && !this.isShiftting) {
                    this.engineAngularVelo = this.revLimiterRPM / 9.549296f * 0.95f;
                }
                this.engineAngularVelo += angularAcceleration * UnityEngine.Time.deltaTime;
                for (int i = 0; i < this.poweredIRDSWheels.Length; i++) {
                    this.poweredIRDSWheels[i].drivetrainInertia = 0f;
                    this.poweredIRDSWheels[i].driveFrictionTorque = 0f;
                    this.poweredIRDSWheels[i].driveTorque = 0f;
                }
                // Revving unloaded twists the body opposite the engine axis.
                Vector3 reactionTorque = -this.engineOrientation * this.engineTorque;
                if (!float.IsNaN(reactionTorque.sqrMagnitude)) {
                    this.body.AddTorque(this.engineRevUpToqrueMultiplier * reactionTorque);
                }
            }
            else {
                // Near standstill with the throttle closed, no engine torque goes to the wheels.
                if (body.velocity.sqrMagnitude <= 1f && throttle == 0f) {
                    this.engineTorque = 0f;
                }
                // Torque, reflected inertia and friction are split equally across the powered
                // wheels.
                float wheelShare = 1f / (float)this.poweredIRDSWheels.Length;
                float averageWheelVelocity = 0f;
                float clutch = this.clutchInput;
                float roadTorque = 0f;
                // When the automatic clutch sits exactly at 0.3, reflected inertia and friction
                // use 0.1 instead.
                if (this.clutchInput == 0.3f && this.automaticClucth) {
                    clutch = 0.1f;
                }

                for (int j = 0; j < this.poweredIRDSWheels.Length; j++) {
                    averageWheelVelocity += this.poweredIRDSWheels[j].angularVelocity * wheelShare;
                    roadTorque += this.poweredIRDSWheels[j].roadforce * this.poweredIRDSWheels[j].radius;
                }
                float wheelsAngularVelocity = 0f;
                for (int k = 0; k < this.poweredIRDSWheels.Length; k++) {
                    // Pulls each wheel toward the average wheel speed, scaled by
                    // differentialLockCoefficient and wheel inertia; a coefficient of 0 leaves the
                    // wheels independent.
                    float differentialTorque = (averageWheelVelocity - this.poweredIRDSWheels[k].angularVelocity) * this.differentialLockCoefficient * this.poweredIRDSWheels[k].GetInertia();
                    this.poweredIRDSWheels[k].drivetrainInertia = reflectedInertia * wheelShare * clutch;
                    this.poweredIRDSWheels[k].driveFrictionTorque = frictionTorque * totalRatio * wheelShare * clutch * (1f - this.throttle);
                    this.poweredIRDSWheels[k].driveTorque = this.engineTorque * totalRatio * wheelShare;
                    // Wheel speed is integrated here, with net torque scaled by clutchInput and
                    // divided by wheel plus reflected inertia.
                    this.poweredIRDSWheels[k].angularVelocity += (this.engineTorque * totalRatio * wheelShare + differentialTorque - this.poweredIRDSWheels[k].driveFrictionTorque) * this.clutchInput * UnityEngine.Time.deltaTime / (this.poweredIRDSWheels[k].GetInertia() + this.poweredIRDSWheels[k].drivetrainInertia);
                    this.slipRatio += this.poweredIRDSWheels[k].slipRatio * wheelShare;
                    wheelsAngularVelocity += this.poweredIRDSWheels[k].angularVelocity * wheelShare;
                }
                if (this.useSimplePhysics) {
                    if (this.engineTorqueHandlers != null) {
                        this.engineTorqueHandlers(this.engineTorque, totalRatio);
                    }
                    if (this.engineSpeedHandlers != null) {
                        // The speed handler overwrites wheelsAngularVelocity through its out
                        // parameter, so in simple physics the engine follows whatever speed it
                        // reports.
                        this.engineSpeedHandlers(out wheelsAngularVelocity, this.engineAngularVelo);
                    }
                }
                if ((double)(this.engineAngularVelo * 9.549296f) > this.revLimiterRPM && !this.isShiftting) {
                    this.engineAngularVelo = this.revLimiterRPM / 9.549296f * 0.95f;
                }

                // Engine speed is pulled toward wheel speed times ratio; SmoothStep at t 0.25
                // moves about 15.6% of the gap per step.
                var calculatedWheelVelocity = wheelsAngularVelocity * totalRatio;
                this.engineAngularVelo = Mathf.SmoothStep(this.engineAngularVelo, calculatedWheelVelocity, 0.25f);
            }
            // A negative total ratio flips the sign of the averaged slip.
            this.slipRatio *= Mathf.Sign(totalRatio);
            this.rpm = this.engineAngularVelo * 9.549296f;
            // In gears 0 and 2 the idle target rises by up to maxRPM/3 at full throttle, about
            // 2133 rpm with defaults; CheckFuelTankIsEmpty reset it earlier this step, so it does
            // not pile up.
            if (this.gear == 2 || this.gear == 0) {
                this.calculatedMinRPM += this.throttle * this.maxRPM/3f;
            }
            // With a manual clutch, an engine below 10 rpm counts as stopped.
            if (rpm < 10f && !this.automaticClucth) {
                this.rpm = 0f;
            } else {
                // Every 1% below calculatedMinRPM adds 0.1 throttle, plus random roughness: 760
                // rpm against an 800 target gives 0.5, and anything at or above the target clamps
                // to 0.
                this.throttleInput = (1f - this.rpm / this.calculatedMinRPM + Random.Range(-this.idleRPMRoughness, this.idleRPMRoughness)) * 10f;
            }
            // A zero idle target with rpm at 0 divides 0 by 0, so NaN is cleared before clamping.
            if (float.IsNaN(throttleInput)) {
                this.throttleInput = 0f;
            }
            this.throttleInput = Mathf.Clamp01(this.throttleInput);
            if (this.useSimplePhysics) {
                // Simple physics holds rpm up while started and not shifting: under 1.3 times idle
                // it eases 10% per step toward half of maxRPM in gears 2 and up, or toward idle in
                // lower gears.
                if (!this.isShiftting && this.engineStarted && ((this.rpm < this.calculatedMinRPM * 1.3f && this.automaticClucth) || (this.rpm < this.calculatedMinRPM * 1.3f && !this.automaticClucth && this.throttle > 0.5f))) {
                    this.rpm = gear >= 2 ? Mathf.Lerp(this.rpm, maxRPM*0.5f, 0.1f) : Mathf.Lerp(this.rpm, this.calculatedMinRPM, 0.1f);
                }
            } else if (!this.isShiftting && this.engineStarted) {
                // Full physics eases rpm halfway to idle each step when below it, only with fuel
                // left; a manual clutch also needs throttle above 0.5.
                if (fueltanIsNotEmpty) {
                    if (rpm < calculatedMinRPM && automaticClucth || (rpm < calculatedMinRPM && !automaticClucth && throttle > 0.5f)) {
                        rpm = Mathf.Lerp(rpm, calculatedMinRPM, 0.5f);
                    }
                }
            }
            CheckEngineStall();
            ApplyEngineShakeTorqueToBody();
        }
    }

    /// <summary>
    /// Resets the idle target to minRPM while fuel remains and the engine turns or cannot stall;
    /// otherwise cuts throttle and rpm, marks the engine off and zeroes the target.
    /// </summary>
    private void CheckFuelTankIsEmpty(bool fueltankIsNotEmpty) {
        if (fueltankIsNotEmpty && (rpm >= 10f || !engineCanTurnOff)) {
            calculatedMinRPM = minRPM;
            return;
        }
        this.throttle = 0f;
        this.rpm = 0f;
        this.engineStarted = false;
        this.calculatedMinRPM = 0f;
    }

    /// <summary>
    /// Engages 0.05 per step, so it is fully engaged after 20 steps, but drops to 0 near idle, far
    /// past maxRPM, when idling with no throttle, or at the limiter with light throttle; during a
    /// shift it is held at 0.29, just under the 0.3 that decouples the engine.
    /// </summary>
    private void ProcessAutomaticClutch() {
        if (this.automaticClucth) {
            this.clutchInput += 0.05f;
            if (this.rpm <= this.calculatedMinRPM * 1.1f ||
                this.rpm > this.maxRPM * 1.3f ||
                ((this.rpm <= this.calculatedMinRPM * 1.2f && this.throttle == 0f) ||
                 (this.rpm >= ((this.revLimiterRPM > this.maxRPM) ? this.revLimiterRPM : (this.maxRPM)*1.3f) &&
                 this.throttle < this.maxThrottleToShiftDown))) {
                this.clutchInput = 0f;
            }
            if (this.isShiftting) {
                this.clutchInput = 0.29f;
            }
            this.clutchInput = Mathf.Clamp01(this.clutchInput);
        }
    }

    private void ProcessTurbo() {
        if (this.wastegate < this.throttle) {
            this.wastegate += 0.05f;
        }
        else {
            this.wastegate -= 0.05f;
        }
        this.wastegate = Mathf.Clamp01(this.wastegate);
        // Boost rises with spool fraction, from 0 at a closed wastegate to the full CalcTurbo
        // value at 1.
        this.turboAirPresure = Mathf.Lerp(0f, this.CalcTurbo(), this.wastegate);
        if (this.lastTurboAirPresure < this.turboAirPresure) {
            this.lastTurboAirPresure = this.turboAirPresure;
        }
        float boost = (14.7f + this.turboAirPresure) / 14.7f;
        this.calculatedPower = this.maxPower * boost;
        this.calculatedTorque = this.maxTorque * boost;
    }

    /// <summary>
    /// A stallable engine stops at zero rpm and fires the turned-off event; otherwise rpm is never
    /// let below the idle target.
    /// </summary>
    private void CheckEngineStall() {
        if (this.engineCanTurnOff) {
            if (this.rpm <= 0f) {
                this.rpm = 0f;
                this.engineStarted = false;
                if (this.engineTurnedOffHandlers != null) {
                    this.engineTurnedOffHandlers();
                }
            }
        }
        else if (this.rpm < this.calculatedMinRPM) {
            this.rpm = this.calculatedMinRPM;
        }
    }

    private void ApplyEngineShakeTorqueToBody() {
        // Ranges from 2 with no torque down to 1 at full boosted torque, so a lightly loaded
        // engine shakes more per rpm.
        float engineShakeRatio = Mathf.Clamp01(this.engineTorque / calculatedTorque) * -1f + 2f;
        this.engineShakeAmount = this.idleRPMRoughness * (Mathf.Clamp(-this.rpm * engineShakeRatio + Random.Range(-this.engineMaxShake, this.engineMaxShake), float.MinValue, float.MaxValue) / this.maxRPM + (Random.Range(-this.baseShake, this.baseShake) + this.throttle * this.baseShake) / this.maxRPM) * 10f;

        // Shake is applied as torque about the engine axis, scaled by the boosted torque.
        Vector3 shakeTorque = -this.engineOrientation * this.engineShakeAmount * this.calculatedTorque * Mathf.Sign(this.lastRpm - this.rpm);
        if (!float.IsNaN(shakeTorque.sqrMagnitude)) {
            this.body.AddTorque(shakeTorque);
        }
    }

    /// <summary>
    /// After StartEngine, the first engineCrankTime seconds shake the body with random torque, the
    /// next engineStartingTime seconds spin the engine up, and then it counts as started: 1.1 s
    /// with the defaults.
    /// </summary>
    private void CheckStartEngine() {
        if (this.startEngine && !this.engineStarted) {
            if ((double)(UnityEngine.Time.time - this.lastStartEngineTime) < (double)this.engineCrankTime) {
                Vector3 crankTorque = -this.engineOrientation * Random.Range(-this.calculatedTorque * 10f, this.calculatedTorque * 10f);
                if (!float.IsNaN(crankTorque.sqrMagnitude)) {
                    this.body.AddTorque(this.engineRevUpToqrueMultiplier * crankTorque);
                    return;
                }
            }
            else if ((double)(UnityEngine.Time.time - this.lastStartEngineTime) < (double)(this.engineStartingTime + this.engineCrankTime)) {
                this.engineAngularVelo += 10f;
                // Adds 10 rad/s per step, capped at 2.5 times minRPM converted to rad/s (2000 rpm,
                // about 209 rad/s, with defaults).
                this.engineAngularVelo = Mathf.Clamp(this.engineAngularVelo, 0f, this.minRPM * 2.5f / 9.549296f);
                this.throttleInput += 0.25f;
            }
            else {
                this.startEngine = false;
                this.engineStarted = true;
            }
        }
    }

    public void StartEngine() {
        // Only a stopped or nearly stopped engine that is not already running begins cranking.
        if ((double)this.rpm < 100.0 && !this.engineStarted) {
            this.startEngine = true;
            this.lastStartEngineTime = UnityEngine.Time.time;
        }
    }

    /// <summary>
    /// First call from a gear other than 1 drops to gear 1, sets the direction flags and stamps the
    /// time; a later call, after shiftSpeed has passed and with the clutch allowed, moves to the
    /// target.
    /// </summary>
    public void changeGearToTarget(int wantedGear, float shiftSpeed) {
        this.gearWanted = wantedGear;
        if (this.gear != this.gearWanted) {
            if (this.gear != 1) {
                if (this.gearWanted < this.gear) {
                    this.shiftingDownSoundSignal = true;
                    this.shiftingDown = true;
                }
                else {
                    this.shiftingUpSoundSignal = true;
                    this.shiftingUp = true;
                }
                this.gear = 1;
                this.isShiftting = true;
                this.shiftingSoundSignal = true;
                this.lastTimeShifted = UnityEngine.Time.time;
            }
            else if ((double)(UnityEngine.Time.time - this.lastTimeShifted) > (double)shiftSpeed && 
                     (this.automaticClucth || (double)this.clutchInput < 0.3)) {
                // Direction flags are set here only if this shift began at gear 1.
                if (!this.isShiftting) {
                    this.isShiftting = true;
                    this.shiftingSoundSignal = true;
                    if (this.gearWanted < this.gear) {
                        this.shiftingDownSoundSignal = true;
                        this.shiftingDown = true;
                    }
                    else {
                        this.shiftingUpSoundSignal = true;
                        this.shiftingUp = true;
                    }
                }
                this.gear = this.gearWanted;
                this.lastTimeShifted = UnityEngine.Time.time;
            }
        }
    }

    private void DoGearShifting() {
        // Once ShiftSpeed has passed, a differing target first moves the gear to 1 and restarts
        // the timer, then after another interval moves it to the target, so from any other gear a
        // shift takes at least two intervals (0.6 s at the default).
        if ((double)(UnityEngine.Time.time - this.lastTimeShifted) > (double)this.ShiftSpeed) {
            if (this.gear != this.gearWanted) {
                if (this.automaticClucth || (double)this.clutchInput < 0.3) {
                    if (this.gear != 1) {
                        this.gear = 1;
                        this.isShiftting = true;
                        this.shiftingSoundSignal = true;
                        this.lastTimeShifted = UnityEngine.Time.time;
                    }
                    else if (this.gear != this.gearWanted) {
                        if (!this.isShiftting) {
                            this.isShiftting = true;
                            this.shiftingSoundSignal = true;
                            if (this.gearWanted < this.gear) {
                                this.shiftingDownSoundSignal = true;
                                this.shiftingDown = true;
                            }
                            else {
                                this.shiftingUpSoundSignal = true;
                                this.shiftingUp = true;
                            }
                        }
                        this.gear = this.gearWanted;
                        this.lastTimeShifted = UnityEngine.Time.time;
                    }
                }
            }
            else {
                this.shiftingUp = false;
                this.shiftingDown = false;
                this.isShiftting = false;
            }
        }
        else if(this.gear == this.gearWanted) {
            this.shiftingUp = false;
            this.shiftingDown = false;
            this.isShiftting = false;
        }
        this.AutoHeelBrake();
        // Auto throttle cut eases throttle to 0 over ShiftSpeed / autoThrottleForShiftingSpeed,
        // 0.06 s with defaults; it is skipped on downshifts while heel-toe is active so the blip
        // survives.
        if (this.autoThrottleForShiftingSpeed != 0f && 
            (this.autoHeel_ToeBrakeTech == false || this.autoHeel_ToeBrakeTech && this.shiftingDown == false) &&
            this.autoThrottleForShifting && this.isShiftting && this.throttle > 0f) {
            this.throttle = Mathf.Lerp(this.throttle, 0f, (UnityEngine.Time.time - this.lastTimeShifted) / (this.ShiftSpeed / this.autoThrottleForShiftingSpeed));
        }
    }

    private void AutoHeelBrake() {
        // Acts only mid-downshift, while passing through gear 1 toward another gear.
        if (!this.autoHeel_ToeBrakeTech || !this.shiftingDown || this.gear != 1 || this.gearWanted == 1)
            return;
        // Blips to heel_toeMaxThrottle while rpm is at most 85% of maxRPM (5440 with defaults);
        // above that, throttle is capped at heel_toeMinThrottle.
        if ((double)this.rpm <= (double)this.maxRPM * (double)this.heel_toeRPMPercent) {
            this.throttle = this.heel_toeMaxThrottle;
        }
        else {
            if (this.throttle <= this.heel_toeMinThrottle)
                return;
            this.throttle = this.heel_toeMinThrottle;
        }
    }

    public void ShiftUp() {
        // Only the target changes here; DoGearShifting performs the shift, and the target is kept
        // within gearRatios.
        if (this.gearWanted < this.gearRatios.Length - 1) {
            this.gearWanted++;
            this.shiftingUp = true;
            this.shiftingUpSoundSignal = true;
        }
    }

    public void ShiftDown() {
        // The target never goes below index 0.
        if (this.gearWanted > 0) {
            this.gearWanted--;
            this.shiftingDown = true;
            this.shiftingDownSoundSignal = true;
        }
    }

    /// <summary>
    /// Boost follows an inverted parabola up to PSI at turboRPM: at 3500 rpm with turboRPM 7000 and
    /// PSI 15, (0.5 - 1)^2 = 0.25 gives 11.25; above turboRPM it stays at PSI, or 0 if PSI is not
    /// positive.
    /// </summary>
    public float CalcTurbo() {
        if (this.rpm < 0f) {
            return 0f;
        }
        if (this.rpm < this.turboRPM) {
            return this.PSI * (-this.Sqr(this.rpm / this.turboRPM - 1f) + 1f);
        }
        if (!(this.PSI > 0f)) return 0f;

        return this.PSI;
    }

    /// <summary>
    /// Counts front (FR, FL) and rear (RR, RL) wheels from IRDSCarControllInput, sizes
    /// poweredIRDSWheels for pos 0 front, 1 rear or 2 both, fills it in wheel order and returns the
    /// label; any other pos leaves the array unchanged and returns the unassigned text.
    /// </summary>
    public string SetDrivetrain(int pos) {
        string result = "Not Asigned!";
        int rearCount = 0;
        int frontCount = 0;
        IRDSCarControllInput carInput = this.GetComponent<IRDSCarControllInput>();
        if (!carInput) {
            return result;
        }
        foreach (IRDSWheel wheel in carInput.wheels) {
            if (!(wheel.wheelPosition == "FR") && !(wheel.wheelPosition == "FL")) {
                if (wheel.wheelPosition == "RR" || wheel.wheelPosition == "RL") {
                    rearCount++;
                }
            }
            else {
                frontCount++;
            }
        }
        switch (pos) {
            case 0:
                this.poweredIRDSWheels = new IRDSWheel[frontCount];
                result = "FWD";                
                break;
            case 1:
                this.poweredIRDSWheels = new IRDSWheel[rearCount];
                result = "RWD";
                break;
            case 2:
                this.poweredIRDSWheels = new IRDSWheel[rearCount + frontCount];
                result = "AWD/4x4";
                break;
        }
        int index = 0;
        foreach (IRDSWheel wheel in carInput.wheels) {
            switch (pos) {
                case 0:
                    if (wheel.wheelPosition != "FR" && wheel.wheelPosition != "FL") {
                        continue;
                    }
                    this.poweredIRDSWheels[index] = wheel;
                    index++;
                    break;
                case 1:
                    if (wheel.wheelPosition != "RR" && wheel.wheelPosition != "RL") {
                        continue;
                    }
                    this.poweredIRDSWheels[index] = wheel;
                    index++;
                    break;
                case 2:
                    this.poweredIRDSWheels[index] = wheel;
                    index++;
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Derives the label from the positions of the current powered wheels, front only, rear only or
    /// both.
    /// </summary>
    public string GetDrivetrain() {
        int frontCount = 0;
        int rearCount = 0;
        foreach (IRDSWheel wheel in this.poweredIRDSWheels) {
            if (wheel.wheelPosition == "FR" || wheel.wheelPosition == "FL") {
                frontCount++;
            }
            if (wheel.wheelPosition == "RR" || wheel.wheelPosition == "RL") {
                rearCount++;
            }
        }
        if (frontCount > 0 && rearCount == 0) {
            return "FWD";
        }
        if (frontCount == 0 && rearCount > 0) {
            return "RWD";
        }
        if (frontCount > 0 && rearCount > 0) {
            return "AWD/4x4";
        }
        return "Not Asigned!";
    }

    public void TurnOff() {
        // Zeroes both so that rpm, which FixedUpdate recomputes from engineAngularVelo, starts
        // from rest.
        this.rpm = 0f;
        this.engineAngularVelo = 0f;
    }
}
