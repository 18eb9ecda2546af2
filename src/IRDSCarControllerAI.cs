/*
 * Drives a race car automatically and also assists a human driver. Each physics step it measures
 * speed, grip, drift and G-force, looks at opponents and obstacles, and writes throttle, brake,
 * steering and gear into the IRDSCarControllInput component: every channel for AI cars, but only
 * the enabled aids when a player drives. Corner speeds come from a friction-and-banking formula
 * cached per waypoint in maxSpeed, and braking scans ahead along the IRDSNavigateTWaypoints path
 * with a stopping distance built from the brake constant c and the drag coefficient d. Lateral
 * placement is the sum of several persistent offsets (overtaking, side contact, track edges,
 * obstacles, off-track recovery) that grow in small steps and decay back toward zero. Awake must
 * run before Start, and Start before the first FixedUpdate, because Start fills the size,
 * friction, opponent arrays and constants that the per-step code indexes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Both components are fetched with GetComponent and then used without null checks, so these
/// attributes are what keeps those lookups from failing.
/// </summary>
[RequireComponent(typeof(IRDSNavigateTWaypoints))]
[RequireComponent(typeof(IRDSCarControllInput))]
public class IRDSCarControllerAI : MonoBehaviour
{
    #region Public_Variables

    /// <summary>
    /// Compared with a pit-section index in FindMyPitWaypointNumber to choose which pit waypoint
    /// becomes MyPit.
    /// </summary>
    public int pitNumber = 5;
    /// <summary>
    /// Set in Start when carInputs.carPilot is true; Update uses it to hand control back to the
    /// human at the start and to hold the car once racing stops.
    /// </summary>
    public bool IsPlayer { get; set; } //If this is access through the player
    /// <summary>
    /// Steering targets use currentWaypoint, while speed limits, braking and respawn use
    /// currentWaypointS.
    /// </summary>
    public int CurrentWaypoint { get { return NavigateTWaypoints.currentWaypoint; } }
    public int CurrentWaypointS { get { return NavigateTWaypoints.currentWaypointS; } }
    /// <summary>
    /// Recomputed by VerifyOnTrack at the start of every FixedUpdate; it is true while the car sits
    /// between the left and right edge markers.
    /// </summary>
    public bool OnTrack { get; protected set; }
    /// <summary>
    /// CarDepth, CarWidth and CarHeight are the z, x and y sizes of carInputs.carSize, set once in
    /// CarSize.
    /// </summary>
    public float CarDepth { get; protected set; }
    public float CarWidth { get; protected set; }
    public float CarHeight { get; protected set; }
    /// <summary>
    /// Read for both this car and each opponent in CheckOpponentState to get their gap along the
    /// lap; Initialize resets it to 0.
    /// </summary>
    public float myDistance = 0.0f;
    /// <summary>
    /// Multiplies the kinematic part of GetBreakingDistance, so a larger value starts braking
    /// further from a slow corner. DoDac overwrites it every step while DAC is on.
    /// </summary>
    public float AggressivenessOnBrake = 1.2f;
    public float speedSteeringFactor = 3.5f;
    /// <summary>
    /// Scales the speed term of GetLookahead and the mass correction in GetSteer.
    /// </summary>
    public float LOOKAHEAD_FACTOR = 0.33f;
    /// <summary>
    /// Folded into mu = kFriction[0] * CorneringSpeedFactor each step, so lowering it lowers every
    /// computed corner speed. OnRaceEnded forces it to 0.8.
    /// </summary>
    public float CorneringSpeedFactor = 0.85f;
    public float maxDriftAngle = 0.00001f;
    /// <summary>
    /// Weight of the drift correction in SteeringCalculation. For example, DriftAngle 10 with
    /// maxSteerLock 40 adds 0.25 * 0.5 = 0.125 to the steering value.
    /// </summary>
    public float steeringDriftFactor = 0.5f;
    public float DriftAngle { get; protected set; }
    /// <summary>
    /// Time constant in seconds for cutting throttle when grip is exceeded: each step loses
    /// fixedDeltaTime / 0.5, i.e. 2 of throttle per second.
    /// </summary>
    public float driftingThrotleFactor = 0.5f;
    /// <summary>
    /// sideAvoidingFactor, collisionSideFactor and overtakeFactor weight their filters inside
    /// CalculateAISteeringOffset.
    /// </summary>
    public float sideAvoidingFactor = 0.33f;
    public float collisionSideFactor = 0.33f;
    public float overtakeFactor = 0.33f;
    /// <summary>
    /// Added to the opponent's speed in CheckOpponentState, so a car counts as worth passing only
    /// when this car is at least that much faster.
    /// </summary>
    public float overtakeSpeedDiference = 1.0f;
    /// <summary>
    /// Upper bound of the random term added to throttle in GetAccel; it also widens to ±humanError
    /// when easing off.
    /// </summary>
    public float humanError = 0.05f;
    /// <summary>
    /// Clamp range for the per-step offset step computed in CalculateOvertakeOffsetIncrement and in
    /// the side filters.
    /// </summary>
    public float overtakeOffsetIncrementMin = 0.005f;
    public float overtakeOffsetIncrementMax = 0.030f;
    /// <summary>
    /// Fraction of a gear's top speed below which DoGearShifting steps down.
    /// </summary>
    public float shifFactor = 0.4f;
    /// <summary>
    /// Fuel is measured as the fuel tank body's rigidbody mass. A pit stop is requested below
    /// fuelTankCapacity * fuelloadPorcentage (75 * 0.5 = 37.5), or when tyre grip drops below
    /// originalB2 * tyrechangePorcentage.
    /// </summary>
    public float fuelTankCapacity = 75;
    public float tyrechangePorcentage = 0.5f;
    public float fuelloadPorcentage = 0.5f;
    /// <summary>
    /// Margin used by GetAccel: full throttle only while the allowed speed exceeds current speed
    /// plus this margin, and lift once speed is above allowed speed minus it.
    /// </summary>
    public float FullAccelMaring = 2.0f;
    /// <summary>
    /// Opponents further than frontCollDist ahead or backCollDist behind are skipped by
    /// CheckOpponentState.
    /// </summary>
    public float frontCollDist = 300.0f;
    public float backCollDist = 50.0f;
    /// <summary>
    /// Extra clearance added to half the car width when keeping away from track edges, opponents
    /// and obstacles.
    /// </summary>
    public float sideMargin = 1.5f;
    public float heightMargin = 5.0f;
    /// <summary>
    /// Added to every stopping distance, and scaled by the speed margin when deciding whether an
    /// opponent is close enough to pass.
    /// </summary>
    public float LENGTH_MARGIN = 2f;
    /// <summary>
    /// Side gap below which a car alongside triggers a sideways push; it also scales that push's
    /// step size.
    /// </summary>
    public float SIDE_MARGIN = 1f;
    public IRDSWing wing;
    /// <summary>
    /// Previous body velocity and the smoothed G-force derived from it in CalculateGforce.
    /// </summary>
    Vector3 lastVelocity = Vector3.zero;
    Vector2 totalGForce = Vector2.zero;
    public string driverName = "Player";
    /// <summary>
    /// All per-opponent arrays share indices with OpponentsVar and must be resized through
    /// UpdateOppQuantity or UpdateOppVarsQty whenever the list changes.
    /// </summary>
    public bool[] opponentInFront;
    public bool[] opponentInRight;
    public bool[] opponentInLeft;
    public bool[] opponentColl;
    /// <summary>
    /// Two-entry grip summary from GetFriction: [0] is the lowest non-zero peak friction among the
    /// wheels (used for cornering mu) and [1] is the wheel-averaged friction (used for the brake
    /// constant c).
    /// </summary>
    float[] kFriction;
    public bool[] overTakeOP;
    public IRDSWheel[] wheels;
    /// <summary>
    /// Per-waypoint corner speed cache; a value of 0 or less means "not computed yet", and the
    /// lookups fill it lazily. InitializeMaxSpeeds sizes it to the longest waypoint list among the
    /// managers.
    /// </summary>
    public float[] maxSpeed;
    /// <summary>
    /// Other driveable cars, rebuilt by GetOpponents; the per-opponent arrays use the same indices.
    /// </summary>
    public List<IRDSCarControllerAI> OpponentsVar = new List<IRDSCarControllerAI>();
    /// <summary>
    /// An opponent whose playerNumber is 0 is taken as the reference player for DAC.
    /// </summary>
    public int playerNumber = -1;
    /// <summary>
    /// Seconds at low speed before the car is declared stuck; the unstuck phases are also timed as
    /// multiples of it.
    /// </summary>
    private float unstuckTime = 1.0f;
    public bool respawn = true;
    public bool respawnAtWP = true;
    public float resetTime = 1;
    public bool chargeFuel = true;
    public bool changeFrontTires = true;
    public bool changeRearTires = true;
    /// <summary>
    /// Amount every lateral offset moves back toward zero per call when its trigger is gone.
    /// </summary>
    public float backToLineIncrement = 0.01f;
    public bool pitsAutopilot = true;
    public float pitsTime = 15;
    /// <summary>
    /// Ride-height factor and total lift coefficient feeding CA. For external physics, h is set
    /// from outside and reshaped in Start.
    /// </summary>
    private float h = 0.2f, cl = 0.3f;
    public List<Transform> waypointsPits;

    /// <summary>
    /// Makes the race-start block in Update run only once after IRDSStatistics.canRace becomes
    /// true.
    /// </summary>
    private bool justOnceTimeStart = false;
    private bool endRace = false;

    /// <summary>
    /// Accumulates seconds spent upside down (or stopped, with alwaysRespawn); a respawn follows
    /// once it exceeds resetTime.
    /// </summary>
    public float resetTimer = 0.0f;
    public float fastestLapTime = 0.0f;
    public bool yellowFlag = false;
    public bool blueFlag = false;
    /// <summary>
    /// Waypoint range and speed used by GetOverrideSpeed and GetBrakeOnTrack while a speed
    /// restriction is active; spdLimit 0 disables it.
    /// </summary>
    public int firstWaypointSpdRest = 0;
    public int lastWaypointSpdRest = 0;
    public float spdLimit = 0.0f;
    public bool driveThroughPits = false;
    /// <summary>
    /// When true, and more than 10 s after raceStartTime, OpponentOvertake stops decaying the
    /// overtake offset once no car is being passed, so the car keeps its line.
    /// </summary>
    public bool threeWideStyle = false;
    /// <summary>
    /// Time each opponent was last flagged for passing; the flag is held for 2 s after that.
    /// </summary>
    public float[] lastOvertakeTime;
    private bool wrongWay = false;
    /// <summary>
    /// Sum of the per-wheel brake forces divided by mass; when it is smaller than c it replaces c
    /// for external physics, and it sets the upper clamp of brake outputs.
    /// </summary>
    public float tireBrakeForce = 0f;
    /// <summary>
    /// Drag coefficient taken from IRDSAerodynamicResistance.coefficients.z; it is part of the
    /// speed-squared deceleration d.
    /// </summary>
    public float CW;
    /// <summary>
    /// Set when any wheel's |UnitSlip + UnitAngle| exceeds 1; each AI step then trims throttle.
    /// </summary>
    bool tireSlipAngle = false;
    /// <summary>
    /// Set when any wheel's |UnitSlip + UnitAngle| exceeds 0.3; GetSteer then amplifies steering
    /// through steerF.
    /// </summary>
    public bool tireSlipRatio = false;
    /// <summary>
    /// Driver aids: each lets the AI write that channel even while carInputs.carPilot is true.
    /// </summary>
    public bool autoSteering = false;
    public bool autoThrottle = false;
    public bool autoBrake = false;
    public int racePosition = 0;
    public int myGridPosition = 0;

    //Cop Mode
    public bool copMode = false;
    /// <summary>
    /// Set in GetOpponentsAvoidance when a cop has picked a lapped or non-cop target; it makes
    /// CollisionPreventBrakeFilter brake hard and OpponentOvertake steer straight at the target.
    /// </summary>
    public bool copTargetBehind = false;
    /// <summary>
    /// Set by OpponentOvertake when the target is just behind and in line within copBrakeRange; it
    /// is consumed by one full-brake step.
    /// </summary>
    public bool copHitBrakes = false;
    public bool copPatrolMode = false;
    public IRDSCarControllerAI copCurrentTarget;
    /// <summary>
    /// Holds a squared distance, so it is compared with squares such as copLockOnDistance *
    /// copLockOnDistance.
    /// </summary>
    public float copTargetDist = 0.0f;
    public float copAgressivenessMultiplier = 1f;
    public float copBrakeRange = 10f;
    public float copPatrolSpeed = 27f;
    public float copLockOnDistance = 5f;
    /// <summary>
    /// Helper transform placed on the oldest trail point; it measures whether this car has passed
    /// that point.
    /// </summary>
    public Transform currentTrail;
    /// <summary>
    /// Snapshot of a chased car's pose and speed. The speed is float.MaxValue when the car was
    /// steering less than 0.2, so straights put no cap on the chase speed.
    /// </summary>
    public struct IRDSCopTrails
    {
        public Vector3 position;
        public Quaternion rotation;
        public float speed;
        public IRDSCopTrails(Vector3 pos, Quaternion rot, float spd)
        {
            position = pos;
            speed = spd;
            rotation = rot;
        }
    }
    /// <summary>
    /// Breadcrumb trail of the chased car, used only while that car is off track and further away
    /// than the lock-on distance.
    /// </summary>
    public List<IRDSCopTrails> copTrail = new List<IRDSCopTrails>();

    //Check Point Mode
    public float raceStartTime = 0.0f;
    /// <summary>
    /// Checkpoint mode: the starting time comes from the manager, each checkpoint hit in order adds
    /// its extra time, and currentCheckPoint is the next one expected.
    /// </summary>
    public float checkPointTimeLeft;
    public float checkPointTimer = 50.0f;
    public int currentCheckPoint = 0;

    //Last Man Standing Mode
    public float lastManStandingTimeLeft = 0.0f;

    //Speed Trap Mode
    public float speedTrapPoints = 0.0f;

    //Capture the Flag Mode
    public bool haveTheFlag = false;
    /// <summary>
    /// DAC fields: DoDac maps the gap to the reference player onto a 0..1 value that blends between
    /// these min and max brake and cornering settings.
    /// </summary>
    public float targetDistanceFromPlayer = 15f;
    public float minAgressivenesOnBrakeDAC = 0.5f;
    public float maxAgressivenesOnBrakeDAC = 1f;
    public float minCorneringSpeedFactorDAC = 1f;
    public float maxCorneringSpeedFactorDAC = 2f;
    public float CorneringSpeedFactorDAC = 1f;
    public GameObject flag;
    public int player1IndexDAC = -1;
    public float targetDistanceFromPlayerThreshold = 25f;
    public bool enableDAC = false;

    /// <summary>
    /// Fraction of a gear's top speed at which the AI shifts up.
    /// </summary>
    public float shiftUpFactor = 0.95f;
    public bool alwaysRespawn = false;
    public float respawnSpeed = 15;
    /// <summary>
    /// Base lookahead distance to which a speed-dependent term is added in GetLookahead.
    /// </summary>
    public float LookAheadConst = 10f;
    public float offTrackThrottleMulpilier = 1f;
    public float jumpThrottleMulpilier = 1f;
    /// <summary>
    /// Time.time of the last airborne step while racing; throttle stays scaled by
    /// jumpThrottleMulpilier for jumpThrottleTime seconds after landing.
    /// </summary>
    public float jumpThrottleTimer = 0.0f;
    public bool wasJumping = false;
    public float jumpThrottleTime = 0.5f;
    public bool overrideNitroInput = false;
    public float respawnHeight = 0.5f;
    /// <summary>
    /// Copy of autoBrake from Start; Update restores it at race start after the pre-start code
    /// forced autoBrake on.
    /// </summary>
    public bool originalAutoBrake = false;
    /// <summary>
    /// alreadyPit becomes true once service is finished for this visit; isPitting is true while the
    /// car is held in its box.
    /// </summary>
    public bool alreadyPit = false;
    public bool isPitting = false;
    public float captureTheFlagHitStrength = 1f;
    public bool rollingStart = true;
    public float lookAheadDistance = 0f;
    public bool isNetworkCar = false;
    public bool isExternalCarPhysics = false;
    public Texture2D myIcon;
    /// <summary>
    /// Above 0, going further than this beyond either edge marker triggers a respawn.
    /// </summary>
    public float respawnOutOfLimitMaxDistance;
    /// <summary>
    /// Obstacles that entered range; OnTriggerExit removes them, and CheckObstacleState turns them
    /// into obstaclesInRange every step.
    /// </summary>
    public List<IRDSObstacle> obstacleVars = new List<IRDSObstacle>();
    public float lastTimeWithFlag = 0.0f;
    /// <summary>
    /// Steering multiplier that rises by 0.01 per GetSteer call while tireSlipRatio is set, up to
    /// 2, and falls back toward 1 otherwise.
    /// </summary>
    float steerF = 1f;
    public bool ignoreBankedAngle = false;
    /// <summary>
    /// When above 0, caps the allowed speed wherever it is lower than the corner limit; a rolling
    /// start sets it and the race-start block clears it.
    /// </summary>
    public float speedOverride = 0;
    public string carNumber;

    public event OnRaceStartEvent OnRaceStart;
    [System.Obsolete("Moved this to IRDSNavigateTWaypoints class", true)]
    public void TriggerOnLapCompleted()
    {

    }
    public event OnRespawnEvent OnRespawn;
    public event OnUnstuckEvent OnUnstuck;
    public event OnUnStuckedEvent OnUnStucked;
    public event OnPositionChangedEvent OnPositionChanged;
    #endregion

    #region Private_Variables
    /// <summary>
    /// Stored as a positive magnitude, because it is multiplied into speeds and distances.
    /// </summary>
    float gravity = -Physics.gravity.y;
    #endregion

    #region Vars	

    // For Comportamento()
    Rigidbody myBody;
    IRDSNavigateTWaypoints navigateTWaypoint;
    #endregion

    #region Avoidance
    /// <summary>
    /// While true, FixedUpdate stops copying autoBrake into carInputs.auto1, so that the gear-0
    /// branch of ProcessAICore can hold auto1 on for a player in automatic.
    /// </summary>
    bool overrideAutoBrake = false;
    int currentBrakeWaypoint = 0;
    /// <summary>
    /// Indices into obstaclesInRange, or -1: the nearest obstacle ahead, the nearest on a collision
    /// course, and the nearest alongside.
    /// </summary>
    int nearestObstacleIndex = -1;
    int nearestCollObstacleIndex = -1;
    int nearestSideObstacleIndex = -1;
    float obstacleAvoidOffset = 0f;
    float obstacleSidesAvoidOffset = 0f;
    public LayerMask obstacleLayer;
    /// <summary>
    /// Bounds on the combined lateral offset; AvoidObstacles relaxes them every call toward the
    /// float range.
    /// </summary>
    float globalClampL = 0f, globalClampR = 0f;
    /// <summary>
    /// Rebuilt from obstacleVars at the start of every AI step.
    /// </summary>
    public List<IRDSobstaclesInRange> obstaclesInRange = new List<IRDSobstaclesInRange>();
    #endregion

    #region Controllers
    /// <summary>
    /// Stucked marks active reversing; justUnstucked marks the short brake-and-settle phase after
    /// it.
    /// </summary>
    bool Stucked = false;
    bool justUnstucked = false;
    bool opponentToOvertake = false;
    /// <summary>
    /// Count of opponent slots; a value of 0 makes the avoidance and overtake filters do nothing.
    /// </summary>
    int opponentsQty = 0;
    float targetAngleS = 0.0f;
    /// <summary>
    /// CA is the total downforce coefficient from CalculateTotalDownForceCoefficient, or from h and
    /// cl for external physics.
    /// </summary>
    float CA, unstuckTimer = 0.0f;
    // Result of Comportamento
    float angleSteer = 0.0f, maxSpeedPit = 0.0f;
    /// <summary>
    /// Lateral offsets in metres along the waypoint's right vector; each persists between steps and
    /// is summed in CalculateAISteeringOffset.
    /// </summary>
    float overtakeOffsetIncrement = 0f,
          overtakeOffsetX = 0f, oppSideCollisionOffsetX = 0f, trackSidesOffsetX = 0f, offTrackOffsetX = 0f,// Offsets for overtaking and side collition prevention
          timerTyreChange = 0f, tyreWear = 0f;
    /// <summary>
    /// maxSteerLock is the largest absolute wheel steering angle in degrees, used to turn a -1..1
    /// steering value back into an angle.
    /// </summary>
    float inputTorque = 0f, maxSteerLock = 0.0f;

    #endregion

    #region Start & amp;Update
    /// <summary>
    /// Body mass plus the fuel tank mass (drivetrain cars), refreshed every step by
    /// CalculateTotalMass.
    /// </summary>
    float mass;// Mass of car
    /// <summary>
    /// d is the coefficient of the speed-squared part of deceleration, (CA * friction + CW) / mass;
    /// wingca is the rear-wing downforce coefficient.
    /// </summary>
    float currentSpeedSqr = 0.0f, d = 0f, wingca = 0f;
    float mu;
    /// <summary>
    /// Constant braking deceleration used by every stopping-distance formula.
    /// </summary>
    float c;// g*Umax
    /// <summary>
    /// Per-opponent measurements refreshed by CheckOpponentState: gap along the lap, projected
    /// width, speed, lateral offsets.
    /// </summary>
    float[] frontDistance, width, oppSpeed, radius, sidedist, catchdist;
    float halfCarWidth, halfCarDepth;
    Transform myTransform;
    /// <summary>
    /// carup is the hidden pit lift cube; center marks the car's bounds centre and wheelsCenter the
    /// midpoint of the front wheels.
    /// </summary>
    GameObject carup;
    GameObject center;
    GameObject wheelsCenter;
    /// <summary>
    /// AI outputs for the current step plus lap and race timing; startTime is the lap start,
    /// totalTime the final race time.
    /// </summary>
    float brake = 0.0f, throttle = 0.0f, steering = 0.0f, startTime = 0f, totalTime = 0.0f;
    #endregion

    #region Main
    IRDSWPManager waypointscharged;
    IRDSCarControllInput carInputs;
    IRDSDrivetrain drivetrain;
    #endregion
    #region IRDSStatistics
    public IRDSStatistics stats;
    #endregion

    [System.Obsolete("Not used anymore, there is a property called MyPit that should be used instead", true)]
    public int GetMyPit()
    {
        return MyPit;
    }

    [System.Obsolete("Not used anymore, Access this field directly from IRDSDrivetrain class", true)]
    public float GetMaxRpms()
    {
        if (drivetrain)
            return drivetrain.maxRPM;
        else
            return 1;

    }

    /// <summary>
    /// Clears every steering offset so the car goes back to the racing line at once instead of
    /// decaying toward it.
    /// </summary>
    public void ResetOvertakeOffsets()
    {
        overtakeOffsetX = 0f;
        oppSideCollisionOffsetX = 0f;
        trackSidesOffsetX = 0f;
        offTrackOffsetX = 0f;
    }
    [System.Obsolete("Not used anymore, there is a property called Lap on IRDSNavigateTWaypoints that should be used instead", true)]
    public int GetLap()
    {
        return 0;
    }
    [System.Obsolete("Not used anymore, there is a property called Position that should be used instead", true)]
    public float GetPosition()
    {
        return Position;
    }

    public void SetPosition(float position)
    {
        Position = position;
    }
    [System.Obsolete("Not used anymore, there is a property called ellapsedTime that should be used instead", true)]
    public float GetEllapsedTime()
    {
        return EllapsedTime;
    }

    public string GetEllapsedTimeString()
    {
        return Extensions.TimeFormat(EllapsedTime);
    }
    /// <summary>
    /// Counts from raceStartTime while racing; after endRace it returns the stored totalTime
    /// instead.
    /// </summary>
    public float GetCurrentTotalRaceTime()
    {
        if (!endRace)
            return Time.time - raceStartTime;
        else
            return totalTime;
    }
    public string GetCurrentTotalRaceTimeString()
    {
        if (!endRace)
            return Extensions.TimeFormat(Time.time - raceStartTime);
        else
            return Extensions.TimeFormat(totalTime);
    }
    public float GetTotalTime()
    {
        return totalTime;
    }
    public string GetTotalTimeString()
    {
        return Extensions.TimeFormat(totalTime);
    }
    /// <summary>
    /// Running lap time until endRace, then the last EllapsedTime.
    /// </summary>
    public float GetCurrentLapTime()
    {
        if (!endRace)
            return Time.time - startTime;
        else
            return EllapsedTime;
    }
    public string GetCurrentLapTimeString()
    {
        if (!endRace)
            return Extensions.TimeFormat(Time.time - startTime);
        else
            return Extensions.TimeFormat(EllapsedTime);
    }
    public void SetTotalTime(float time)
    {
        totalTime = time;
    }
    public float GetStartTime()
    {
        return startTime;
    }
    public string GetStartTimeString()
    {
        return Extensions.TimeFormat(startTime);
    }
    public IRDSWheel[] GetIRDSWheels()
    {
        return wheels;
    }
    [System.Obsolete("Not used anymore, this have a reference to IRDSNavigateTWaypoints, access it directly from that class instacnce instead", true)]
    public int GetCurrentWaypoint()
    {
        return NavigateTWaypoints.currentWaypoint;
    }

    [System.Obsolete("Not used anymore, this have a reference to IRDSNavigateTWaypoints, access it directly from that class instacnce instead", true)]
    public int GetCurrentWaypointS()
    {
        return NavigateTWaypoints.currentWaypointS;
    }

    /// <summary>
    /// Uses currentWaypoint, the steering target, not currentWaypointS; the entry may still be 0 if
    /// that waypoint has not been computed.
    /// </summary>
    public float GetMaxSpeed()
    {
        return maxSpeed[NavigateTWaypoints.currentWaypoint];
    }
    public float GetMaxSpeedEspec(int i)
    {
        return maxSpeed[i];
    }

    public bool GetEndRace()
    {
        return endRace;
    }

    public void SetEndRace(bool flag)
    {
        endRace = flag;
    }
    public Transform GetCenter()
    {
        return (center != null) ? center.transform : null;
    }

    public float GetCarDepth()
    {
        return CarDepth;
    }
    public float GetCarWidth()
    {
        return CarWidth;
    }
    public float GetCarSpeed()
    {
        return carInputs.GetCarSpeed();
    }

    public float GetTopSpeed()
    {
        return carInputs.GetTopSpeed();
    }
    public IRDSCarControllInput GetCarInputs()
    {
        return carInputs;
    }
    [System.Obsolete("Laps can't be modified externally, there is a property Lap on IRDSNavigateTWaypoints if you need to access that info", true)]
    public void SetLap(int lap)
    {
    }

    /// <summary>
    /// Unity appends "(Clone)" to instantiated objects; it is removed so spawned cars show their
    /// prefab name.
    /// </summary>
    public string GetCarName()
    {
        return myTransform.name.Replace("(Clone)", "");
    }

    public string GetDriverName()
    {
        return driverName;
    }
    public void SetUnstuckTime(float time)
    {
        unstuckTime = time;
    }
    public void SetRespawnTimer(float time)
    {
        resetTime = time;
    }
    /// <summary>
    /// Sets both the lap start and the race start to the same time.
    /// </summary>
    public void SetStartTime(float time)
    {
        startTime = time;
        raceStartTime = time;
    }
    public float GetFastestLapTime()
    {
        return fastestLapTime;
    }
    public string GetFastestLapTimeString()
    {
        return Extensions.TimeFormat(fastestLapTime);
    }
    public float GetAggressivenessOnBrake()
    {
        return AggressivenessOnBrake;
    }
    public void SetAggressivenessOnBrake(float aggressivenessOnBrake)
    {
        AggressivenessOnBrake = aggressivenessOnBrake;
    }
    public float GetSpeedSteeringFactor()
    {
        return speedSteeringFactor;
    }
    public void SetSpeedSteeringFactor(float speedSteeringFac)
    {
        speedSteeringFactor = speedSteeringFac;
    }
    public float GetLookahead_factor()
    {
        return LOOKAHEAD_FACTOR;
    }
    public void SetLookahead_factor(float Lookahead_factor)
    {
        LOOKAHEAD_FACTOR = Lookahead_factor;
    }
    public float GetCorneringSpeedFactor()
    {
        return CorneringSpeedFactor;
    }
    public void SetCorneringSpeedFactor(float corneringSpeedFactor)
    {
        CorneringSpeedFactor = corneringSpeedFactor;
    }
    public float GetMaxDriftAngle()
    {
        return maxDriftAngle;
    }
    public void SetMaxDriftAngle(float maxDriftAng)
    {
        maxDriftAngle = maxDriftAng;
    }
    public float GetSteeringDriftFactor()
    {
        return steeringDriftFactor;
    }
    public void SetSteeringDriftFactor(float steeringDriftFac)
    {
        steeringDriftFactor = steeringDriftFac;
    }
    public float GetCollisionSideFactor()
    {
        return collisionSideFactor;
    }
    public void SetCollisionSideFactor(float collisionSideFac)
    {
        collisionSideFactor = collisionSideFac;
    }
    public float GetOvertakeFactor()
    {
        return overtakeFactor;
    }
    public void SetOvertakeFactor(float overtakeFac)
    {
        overtakeFactor = overtakeFac;
    }
    public float GetOvertakeSpeedDiference()
    {
        return overtakeSpeedDiference;
    }
    public void SetOvertakeSpeedDiference(float overtakeSpeedDif)
    {
        overtakeSpeedDiference = overtakeSpeedDif;
    }
    public float GetHumanError()
    {
        return humanError;
    }
    public void SetHumanError(float humanErr)
    {
        humanError = humanErr;
    }
    public float GetOvertakeOffsetIncrementMin()
    {
        return overtakeOffsetIncrementMin;
    }
    public void SetOvertakeOffsetIncrementMin(float overtakeOffsetIncMin)
    {
        overtakeOffsetIncrementMin = overtakeOffsetIncMin;
    }
    public float GetOvertakeOffsetIncrementMax()
    {
        return overtakeOffsetIncrementMax;
    }
    public void SetOvertakeOffsetIncrementMax(float overtakeOffsetIncMax)
    {
        overtakeOffsetIncrementMax = overtakeOffsetIncMax;
    }
    public float GetShifFactor()
    {
        return shifFactor;
    }
    public void SetShifFactor(float shifFac)
    {
        shifFactor = shifFac;
    }
    public float GetFuelTankCapacity()
    {
        return fuelTankCapacity;
    }
    public void SetFuelTankCapacity(float fuelTankCap)
    {
        fuelTankCapacity = fuelTankCap;
    }
    public float GetTyrechangePorcentage()
    {
        return tyrechangePorcentage;
    }
    public void SetTyrechangePorcentage(float tyrechangePorcent)
    {
        tyrechangePorcentage = tyrechangePorcent;
    }
    public float GetFuelloadPorcentage()
    {
        return fuelloadPorcentage;
    }
    public void SetFuelloadPorcentage(float fuelloadPorcent)
    {
        fuelloadPorcentage = fuelloadPorcent;
    }
    public float GetFullAccelMaring()
    {
        return FullAccelMaring;
    }
    public void SetFullAccelMaring(float fullAccelMaring)
    {
        FullAccelMaring = fullAccelMaring;
    }
    public float GetFrontCollDist()
    {
        return frontCollDist;
    }
    public void SetFrontCollDist(float frontCollD)
    {
        frontCollDist = frontCollD;
    }
    public float GetBackCollDist()
    {
        return backCollDist;
    }
    public void SetBackCollDist(float backCollD)
    {
        backCollDist = backCollD;
    }
    public float GetSideMargin()
    {
        return sideMargin;
    }
    public void SetSideMargin(float sideMar)
    {
        sideMargin = sideMar;
    }
    public float GetHeightMargin()
    {
        return heightMargin;
    }
    public void SetHeightMargin(float heightMar)
    {
        heightMargin = heightMar;
    }
    public float GetLength_Margin()
    {
        return LENGTH_MARGIN;
    }
    public void SetLength_Margin(float length_margin)
    {
        LENGTH_MARGIN = length_margin;
    }
    public float GetSide_Margin()
    {
        return SIDE_MARGIN;
    }
    public void SetSide_Margin(float Side_Margin)
    {
        SIDE_MARGIN = Side_Margin;
    }

    /// <summary>
    /// True if any opponent is currently flagged for passing.
    /// </summary>
    public bool GetIsOvertaking()
    {
        foreach (bool overtaking in overTakeOP)
        {
            if (overtaking)
                return true;
        }
        return false;

    }

    public bool GetIsAvoidingOpponentSideways()
    {
        foreach (bool avoidingOpponentsInLeft in opponentInLeft)
        {
            if (avoidingOpponentsInLeft)
                return true;
        }

        foreach (bool avoidingOpponentsInRight in opponentInRight)
        {
            if (avoidingOpponentsInRight)
                return true;
        }

        return false;
    }

    public bool GetIsBrakingOnOpponent()
    {
        foreach (bool brakingOnOpponents in opponentColl)
        {
            if (brakingOnOpponents)
                return true;
        }

        return false;
    }

    public bool GetWrongWay() { return wrongWay; }
    public bool GetStucked() { return Stucked; }
    public void SetStucked(bool val) { Stucked = val; }
    public float GetDriftAngle() { return DriftAngle; }
    public void SetMaxSteerLockExternalPhysics(float value) { maxSteerLock = value; }
    public float GetMaxSteerLockExternalPhysics() { return maxSteerLock; }
    public void SetGravity(float value) { gravity = value; }
    public void SetDriverName(string newName) { driverName = newName; }
    /// <summary>
    /// Returns a 0..1 fraction, not a percentage: waypoint 50 of 200 gives 0.25.
    /// </summary>
    public float GetLapCompletionPercentage()
    {
        return ((float)(NavigateTWaypoints.currentWaypointS) / IRDSWPManager.waypoints.Count);
    }
    /// <summary>
    /// Setters used with external physics to supply the grip, aero and wear values that GetFriction
    /// and Start would otherwise derive from wheels and wings.
    /// </summary>
    public void SetFrictionExtaernalPhysics(float[] value) { kFriction = value; }
    public void SetHFactorExternalPhysics(float value) { h = value; }
    public void SetClFactorExternalPhysics(float value) { cl = value; }
    public void SetCWFactorExternalPhysics(float value) { CW = value; }
    public void SetWingaFactorExternalPhysics(float value) { wingca = value; }
    public void SetTireSlipAngleExternalPhysics(bool value) { tireSlipAngle = value; }
    public void SetTyreWearExternalPhysics(float value) { tyreWear = value; }

    [System.Obsolete("Moved this to IRDSNavigateTWaypoints class", true)]
    public delegate void OnWrongWay(bool wrongWay);

    #region Events
    public delegate void OnRaceStartEvent();
    public delegate void OnRaceEndEvent();
    public delegate void OnRespawnEvent();
    public delegate void OnUnstuckEvent();
    public delegate void OnUnStuckedEvent();
    public delegate void OnPositionChangedEvent();

    /// <summary>
    /// Raises OnPositionChanged only when there are subscribers, so calling it with none is
    /// harmless.
    /// </summary>
    public void TriggerOnPositionChanged()
    {
        if (OnPositionChanged != null)
            OnPositionChanged();
    }

    [System.Obsolete("Moved this to IRDSNavigateTWaypoints class", true)]
    public event OnRaceEndEvent OnRaceEnd;
    #endregion

    #region GettersAndSetters
    /// <summary>
    /// Gets the current car navigateTWaypoints to analyse current track status
    /// </summary>
    /// <value>The navigate T waypoints.</value>
    public IRDSNavigateTWaypoints NavigateTWaypoints
    {
        // Looks up and caches the navigator on first read. OnEnable reads it before Start runs,
        // which fills the navigateTWaypoint field that the rest of the code uses directly.
        get
        {
            if (navigateTWaypoint == null)
            {
                navigateTWaypoint = (IRDSNavigateTWaypoints)GetComponent(typeof(IRDSNavigateTWaypoints));
                return navigateTWaypoint;
            }
            else
            {
                return navigateTWaypoint;
            }
        }
    }

    [System.Obsolete("Use now the property NavigateTWaypoints instead", true)]
    public IRDSNavigateTWaypoints GetNavigateTWaypoints()
    {
        return NavigateTWaypoints;
    }
    public int MyPit { get; private set; }
    public float Position { get; private set; }
    public float EllapsedTime { get; private set; }
    public float ExternalSteerOffset { get; set; }

    #endregion

    #region Inicializacion

    /// <summary>
    /// Resets race and steering state, then reruns Awake and Start by hand so references, waypoint
    /// caches and physics constants are rebuilt for a new race.
    /// </summary>
    public void Initialize()
    {

        NavigateTWaypoints.Initialize();

        //steering Initializations
        myDistance = 0.0f;
        overtakeOffsetIncrement = 0.0f;
        tireSlipAngle = false;
        tyreWear = 0.0f;
        inputTorque = 0.0f;
        Stucked = false;
        justUnstucked = false;
        unstuckTimer = 0.0f;
        angleSteer = 0.0f;
        maxSpeedPit = 0.0f;
        opponentToOvertake = false;

        // Result of Comportamento
        overtakeOffsetX = 0.0f;
        oppSideCollisionOffsetX = 0.0f;
        trackSidesOffsetX = 0.0f;
        offTrackOffsetX = 0.0f;
        timerTyreChange = 0.0f;
        startTime = 0.0f;
        EllapsedTime = 0.0f;
        totalTime = 0.0f;
        OnTrack = true;

        justOnceTimeStart = false;
        endRace = false;
        overrideMaxSpeed = false;
        resetTimer = 0.0f;
        fastestLapTime = 0.0f;
        yellowFlag = false;
        blueFlag = false;
        racePosition = 0;

        //CP init
        checkPointTimeLeft = 0.0f;
        currentCheckPoint = 0;

        //LMS init
        lastManStandingTimeLeft = 0.0f;

        //ST init
        speedTrapPoints = 0.0f;

        //CTF init
        haveTheFlag = false;

        //Jumping init
        jumpThrottleTimer = 0.0f;
        wasJumping = false;

        lastTimeWithFlag = 0.0f;
        alreadyPit = false;
        isPitting = false;
        lookAheadDistance = 0.0f;
        Awake();
        Start();
    }

    /// <summary>
    /// References must come first, because InitializeMaxSpeeds needs waypointscharged and
    /// InitializeWheels needs drivetrain and carInputs.
    /// </summary>
    void Awake()
    {
        GetComponentsReferences();
        InitializeMaxSpeeds();
        InitializeWheels();
    }

    void WrongWay(bool newWrongWay)
    {
        wrongWay = newWrongWay;
    }
    bool overrideMaxSpeed;
    void OnOverrideMaxSpeed(bool _override)
    {
        overrideMaxSpeed = _override;

    }

    /// <summary>
    /// If waypointscharged is null, maxSpeed keeps its previous array.
    /// </summary>
    void InitializeMaxSpeeds()
    {

        if (waypointscharged != null)
        {
            // Sized to the longest waypoint list among all managers, so a currentWaypointS from
            // any track stays inside the array; e.g. 400 main and 520 side waypoints give 520
            // entries.
            int maxWaypoints = waypointscharged.waypointsSerialized.Count;
            if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager.Count > 0)
            {
                for (int i = 0; i < IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager.Count; i++)
                {
                    if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager[i].waypointsSerialized.Count > maxWaypoints)
                    {
                        maxWaypoints = IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager[i].waypointsSerialized.Count;
                    }
                }
            }
            maxSpeed = new float[maxWaypoints];
        }
    }

    /// <summary>
    /// Only drivetrain cars have wheels collected here; external-physics cars get their values from
    /// setters.
    /// </summary>
    void InitializeWheels()
    {
        if (drivetrain)
        {
            wheels = carInputs.wheels;
            List<Transform> FrontWheelsList = new List<Transform>();

            foreach (IRDSWheel wheel in wheels)
            {
                if (wheel.wheelPosition == "FR" || wheel.wheelPosition == "FL")
                {
                    FrontWheelsList.Add(wheel.transform);
                }
                // Keeps the largest non-zero steering angle as an absolute value.
                maxSteerLock = wheel.maxSteeringAngle != 0f && wheel.maxSteeringAngle > maxSteerLock ? Mathf.Abs(wheel.maxSteeringAngle) : maxSteerLock;

                // Tyre wear is switched off when pits are inactive, since there would be no way to
                // change tyres.
                if (waypointscharged != null && !waypointscharged.pitsActive)
                {
                    wheel.wear = false;
                }

            }

            // The front-wheel midpoint becomes the origin for steering targets in
            // GetTargetPointInLocalPosition.
            SetIRDSWheelsCenter(FrontWheelsList.ToArray());

        }

    }

    /// <summary>
    /// Subscriptions made here are removed in OnDisable, so a disabled car (for example after
    /// StopNow) no longer reacts to navigator events.
    /// </summary>
    void OnEnable()
    {
        NavigateTWaypoints.OnWrongWay += WrongWay;
        NavigateTWaypoints.OnOverrideMaxSpeed += OnOverrideMaxSpeed;
        NavigateTWaypoints.OnPitsStop += OnPitsStop;
        NavigateTWaypoints.OnRaceEnded += OnRaceEnded;

        // Only drivetrain cars can stall, so only they listen for the engine turning off.
        if (drivetrain != null)
            drivetrain.OnEngineTurnedOff += TryToRestartEngine;
    }

    void OnDisable()
    {
        NavigateTWaypoints.OnWrongWay -= WrongWay;
        NavigateTWaypoints.OnOverrideMaxSpeed -= OnOverrideMaxSpeed;
        NavigateTWaypoints.OnPitsStop -= OnPitsStop;
        NavigateTWaypoints.OnRaceEnded -= OnRaceEnded;

        if (drivetrain != null)
            drivetrain.OnEngineTurnedOff -= TryToRestartEngine;
    }
    void GetComponentsReferences()
    {
        myBody = this.GetComponent<Rigidbody>();
        stats = IRDSMonobehaviorSingleton<IRDSStatistics>.Instance;
        drivetrain = GetComponent<IRDSDrivetrain>();
        myTransform = transform;
        carInputs = (IRDSCarControllInput)GetComponent(typeof(IRDSCarControllInput));
        waypointscharged = IRDSMonobehaviorSingleton<IRDSWPManager>.Instance;

    }

    /// <summary>
    /// The trail and the pit lift are parented to the manager, not the car, so they are destroyed
    /// here explicitly; center and wheelsCenter are children and go with the car.
    /// </summary>
    void OnDestroy()
    {
        if (currentTrail != null)
        {
            GameObject trailGO = currentTrail.gameObject;
            Destroy(trailGO);
        }
        if (carup != null)
            Destroy(carup);
    }

    /// <summary>
    /// Builds the per-race constants: size, the checkpoint timer, aero coefficients, opponents and
    /// their arrays, the pit setup, the starting lateral offset, and then grip-based mu, c and d.
    /// </summary>
    void Start()
    {
        CarSize();
        SetCheckPointInitialTimer();
        if (drivetrain || isExternalCarPhysics)
        {
            if (drivetrain)
            {
                // Only drivetrain cars allocate kFriction here. External-physics cars must already
                // have it from SetFrictionExtaernalPhysics, since GetFriction returns early and
                // kFriction is indexed a few lines below.
                kFriction = new float[2];
                // AI cars use manual gearbox control with automatic clutch, ABS on and ABS slip
                // capped at 0.45, so DoGearShifting alone picks gears.
                if (!carInputs.carPilot)
                {
                    carInputs.steerHelp = 0;
                    drivetrain.automatic = false;
                    carInputs.startEngine = true;
                    carInputs.absEnable = true;
                    if (carInputs.ABSSlip > 0.45f)
                        carInputs.ABSSlip = 0.45f;
                    drivetrain.automaticClucth = true;
                }
                // A rolling start begins in gear 2 and a standing start in gear 1; Update switches
                // standing-start cars to 2 when racing begins.
                if (rollingStart)
                {
                    drivetrain.gear = 2;
                    drivetrain.gearWanted = 2;
                }
                else
                {
                    drivetrain.gear = 1;
                    drivetrain.gearWanted = 1;
                }
                // The fuel tank is a separate rigidbody, so its mass is added to the body mass.
                mass = myBody.mass + drivetrain.fuelTank.GetComponent<Rigidbody>().mass;

                CalculateAreodynamicsContributionParameters();
            }
            else
            {
                mass = myBody.mass;
                if (rollingStart)
                {
                    carInputs.targetGearExtarnelPhysics = 2;
                }

                // The same reshaping GetRideHeight applies to summed suspension travel: h 0.4
                // becomes 0.6, then 0.36, then 0.1296, then 2 * e^-0.389 ≈ 1.36.
                h *= 1.5f;
                h *= h;
                h *= h;
                h = 2.0f * Mathf.Exp(-3 * h);
                CA = h * cl + 4 * wingca;
            }

            // Opponents must be gathered before UpdateOppQuantity sizes their arrays and InitDAC
            // checks the player index.
            GetOpponents();
            InitDAC();
            UpdateOppQuantity();
            SetPitsStopSettings();
            // Starts the off-track offset at the car's current lateral position, so it holds its
            // grid slot instead of snapping to the line.
            offTrackOffsetX = IRDSWPManager.waypoints[navigateTWaypoint.currentWaypointS].InverseTransformPoint(myTransform.position).x;


            // On the first frame, wheel contact data may not be meaningful yet, so the wheels'
            // stored friction values are used instead of the load-based calculation.
            GetFriction(CalculateFirstTimeFriction);

            // A human driver without autoThrottle gets the raw grip for mu; otherwise grip is
            // scaled by CorneringSpeedFactor. GeneralCalculations later rescales mu every step
            // anyway.
            if (carInputs.carPilot && !autoThrottle)
                mu = kFriction[0];
            else
                mu = kFriction[0] * CorneringSpeedFactor;
            // c = friction * g; for example 1.1 * 9.81 ≈ 10.8. It is capped by tireBrakeForce when
            // the brakes are the weaker limit.
            c = kFriction[1] * gravity;

            if (drivetrain != null && tireBrakeForce < c)
                c = tireBrakeForce;

            // Speed-squared drag per unit mass; it is used with c in the logarithmic stopping
            // distance of CollisionPreventBrakeFilter.
            d = (CA * kFriction[1] + CW) / mass;

            if (carInputs.carPilot)
                IsPlayer = true;

            // During a rolling start even a human's car is driven by the AI; Update gives control
            // back when canRace first becomes true.
            if (rollingStart)
                carInputs.carPilot = false;

        }
        originalAutoBrake = autoBrake;
    }

    /// <summary>
    /// DAC needs a reference player from GetOpponents; without one it is switched off whatever the
    /// inspector setting.
    /// </summary>
    void InitDAC()
    {
        if (player1IndexDAC == -1)
            enableDAC = false;
    }

    void CalculateAreodynamicsContributionParameters()
    {
        h = GetRideHeight();
        wingca = GetWingDownForceCoefficient();
        cl = GetWingsLiftCoefficient();
        CA = CalculateTotalDownForceCoefficient();
        CW = GetAerodynamicResistanceCoefficient();
    }
    /// <summary>
    /// Requires an IRDSAerodynamicResistance component on the car; a NaN coefficient becomes 0 (no
    /// drag).
    /// </summary>
    float GetAerodynamicResistanceCoefficient()
    {
        float value = GetComponent<IRDSAerodynamicResistance>().coefficients.z;
        if (float.IsNaN(value))
            value = 0;

        return value;
    }
    /// <summary>
    /// NaN becomes 0.01 and an exact 0 becomes 1, so CA never feeds NaN or zero into d.
    /// </summary>
    float CalculateTotalDownForceCoefficient()
    {
        float downForce = h * cl + 4 * wingca;
        if (float.IsNaN(downForce))
        {
            downForce = 0.01f;
        }
        if (downForce == 0) downForce = 1;

        return downForce;
    }

    /// <summary>
    /// The lift coefficients of all child wings are summed and the magnitude is taken, so negative
    /// (downforce) coefficients count positively.
    /// </summary>
    float GetWingsLiftCoefficient()
    {
        float value = 0;
        IRDSWing[] wings = GetComponentsInChildren<IRDSWing>();
        foreach (IRDSWing aWing in wings)
        {
            value += aWing.liftCoefficient;
        }
        return Mathf.Abs(value);
    }
    /// <summary>
    /// The sum of suspension travel is scaled by 1.5, raised to the fourth power and mapped through
    /// 2 * e^(-3x). More travel gives a smaller factor: sum 0.4 → ≈1.36, sum 0.8 → ≈0.07.
    /// </summary>
    float GetRideHeight()
    {
        float _h = 0;
        foreach (IRDSWheel wheel in wheels)
        {
            _h += wheel.suspensionTravel;
        }

        _h *= 1.5f;
        _h *= _h;
        _h *= _h;
        _h = 2.0f * Mathf.Exp(-3 * _h);
        return _h;
    }
    float GetWingDownForceCoefficient()
    {
        float _wingca;
        // An assigned wing is used directly; otherwise the last child wing found behind the car's
        // origin (local z < 0) is stored in wing and used.
        if (wing)
            _wingca = wing.GetDownforceCoefficient();
        else
        {
            _wingca = 0;
            IRDSWing[] wings = GetComponentsInChildren<IRDSWing>();
            foreach (IRDSWing aWing in wings)
            {
                if (myTransform.InverseTransformPoint(aWing.transform.position).z < 0)
                {
                    wing = aWing;
                    _wingca = wing.GetDownforceCoefficient();

                }
            }
        }
        return _wingca;
    }
    /// <summary>
    /// Only checkpoint races replace the default timer with the manager's start time.
    /// </summary>
    void SetCheckPointInitialTimer()
    {
        if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes == IRDSManager.RaceModes.CheckPoints)
            checkPointTimer = IRDSMonobehaviorSingleton<IRDSManager>.Instance.checkPointStartTime;
    }
    void SetCopModeSettings()
    {
        if (IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.activateCopMode)
        {
            CreateCopTargetTrail();

            // Capture the flag removes the patrol speed cap, so cops chase at full corner speed.
            if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes == IRDSManager.RaceModes.CaptureTheFlag)
                copPatrolSpeed = float.MaxValue;
        }
    }
    /// <summary>
    /// Created once and parented to the manager; OnDestroy removes it.
    /// </summary>
    void CreateCopTargetTrail()
    {
        if (currentTrail == null)
        {
            currentTrail = new GameObject().transform;
            currentTrail.name = name + "_TargetTrail";
            currentTrail.parent = IRDSMonobehaviorSingleton<IRDSManager>.Instance.transform;
        }
    }

    /// <summary>
    /// Without active pits, fuel use is switched off so the car cannot run dry with nowhere to
    /// refuel.
    /// </summary>
    void SetPitsStopSettings()
    {

        if (waypointscharged.pitsActive)
        {
            // Network cars create their lift but do not resolve or alter a pit waypoint.
            if (!isNetworkCar)
                SetupMyPitWaypoint();
            CreatePitsStopCarUpObject();
        }
        else
        {
            if (drivetrain)
                drivetrain.fuelConsume = false;
        }
    }

    /// <summary>
    /// An invisible cube sized to the car with its collider disabled; TyreChange moves it under the
    /// car and enables it to lift it, then parks it again.
    /// </summary>
    void CreatePitsStopCarUpObject()
    {
        if (carup == null)
            carup = GameObject.CreatePrimitive(PrimitiveType.Cube);
        BoxCollider col = carup.GetComponent<BoxCollider>();
        col.enabled = false;
        if (!isExternalCarPhysics)
        {
            // The collider height comes from the first wheel's radius for drivetrain cars, and
            // from half the car height for external physics.
            col.size = new Vector3(CarWidth, wheels[0].radius * 2.5f, CarDepth);
        }
        else
        {
            col.size = new Vector3(CarWidth, CarHeight / 2f, CarDepth);
        }

        carup.transform.position = Vector3.zero;

        carup.GetComponent<Renderer>().enabled = false;
        // The instance ID keeps the name unique when several copies of the same car are present.
        carup.transform.name = myTransform.GetInstanceID() + " " + myTransform.name + "MyPitLift";
        carup.transform.localPosition = new Vector3(0, 1.0f, 0);

        if (IRDSMonobehaviorSingleton<IRDSManager>.Instance != null)
            carup.transform.parent = IRDSMonobehaviorSingleton<IRDSManager>.Instance.transform;

    }


    #endregion

    #region On_Specific_Events
    /// <summary>
    /// Handles only race start and finish transitions; driving itself happens in FixedUpdate.
    /// </summary>
    void Update()
    {
        // Skipped while paused, so no start is triggered with time stopped.
        if (Time.timeScale != 0)
        {
            if (drivetrain || isExternalCarPhysics)//If this is an AI car controller
            {
                // Human-driven car with no throttle or steering aid: enforce the pit speed limit
                // and, before racing or after it ends, hold the car with gear 1, handbrake and
                // brake.
                if (IsPlayer && carInputs.carPilot && !autoThrottle && !autoSteering)
                {

                    if (navigateTWaypoint.GoPits && carInputs.GetCarSpeed() > IRDSWPManager.pitMaxSpeed)
                        throttle = 0;

                    //When a racer finishes
                    if (!IRDSStatistics.canRace)
                    {
                        autoBrake = true;
                        if (!isExternalCarPhysics)
                        {
                            if (drivetrain.gear != 1)
                            {
                                drivetrain.gearWanted = 1;
                                drivetrain.gear = 1;
                            }
                        }
                        else
                        {
                            if (carInputs.targetGearExtarnelPhysics != 1)
                                carInputs.targetGearExtarnelPhysics = 1;
                        }
                        carInputs.handbrake = 1.0f;
                        carInputs.brake = 1.0f;
                    }
                }


                // Runs once when racing first becomes possible: releases the brakes, restores the
                // player's aid setting and the human's control, clears timers and any
                // rolling-start speed cap.
                if (IRDSStatistics.canRace && !justOnceTimeStart)
                {
                    if (IsPlayer && !endRace)
                        carInputs.carPilot = true;

                    autoBrake = originalAutoBrake;
                    justOnceTimeStart = true;
                    carInputs.handbrake = 0.0f;
                    resetTimer = 0.0f;
                    unstuckTimer = 0.0f;
                    carInputs.brake = 0.0f;
                    carInputs.setThrottleInput(1.0f);
                    speedOverride = 0;

                    // AI cars, and players with autoThrottle or an automatic gearbox, need gear 2
                    // to pull away from a standing start; rolling starts are already in gear.
                    if (!carInputs.GetCarPilot() || autoThrottle || (drivetrain != null && drivetrain.automatic))
                    {
                        if (!isExternalCarPhysics)
                        {
                            if (!rollingStart)
                            {
                                drivetrain.gearWanted = 2;
                                drivetrain.gear = 2;
                            }
                        }
                        else
                        {
                            if (!rollingStart)
                                carInputs.targetGearExtarnelPhysics = 2;
                        }
                    }

                    // OnRaceStart fires once, at the same moment the pedals are released.
                    if (OnRaceStart != null)
                        OnRaceStart();
                }
            }
        }
    }

    /// <summary>
    /// Order matters: aid flags are pushed first, then on-track state and lookahead, then friction
    /// and the per-step constants, and only then the AI core that uses them all.
    /// </summary>
    void FixedUpdate()
    {

        // Skipped while overrideAutoBrake holds auto1 on for the automatic-gear case in
        // ProcessAICore.
        if (!overrideAutoBrake)
            carInputs.auto1 = autoBrake;

        carInputs.overrideBrake = autoBrake;

        carInputs.auto2 = autoSteering;
        carInputs.auto3 = autoThrottle;
        VerifyOnTrack();
        lookAheadDistance = GetLookahead();
        if (drivetrain || isExternalCarPhysics)
        {
            // Load-based friction needs wheel contact data, which only drivetrain cars have;
            // external physics relies on its setters.
            if (!isExternalCarPhysics)
                GetFriction(CalculateMinFriction);
            //Every frame functions
            GeneralCalculations();
            CalculateGforce(carInputs.bodyVelocity);
            Check_If_Car_Is_Flipped();
            CalculateDriftAngle(carInputs.bodyVelocity);
            //AI Core
            if (!carInputs.carPilot || autoBrake || autoSteering || autoThrottle)
            {
                // Network cars still get their measurements each step, but no AI inputs are
                // written for them here.
                if (!isNetworkCar)
                    ProcessAICore();
            }
        }
    }
    /// <summary>
    /// Only AI cars not held by autoBrake restart themselves; a human restarts their own engine.
    /// </summary>
    void TryToRestartEngine()
    {
        if (carInputs.carPilot == false && !isNetworkCar && autoBrake == false)
            carInputs.startEngine = true;
    }
    /// <summary>
    /// Heading of the velocity in its x–z plane in degrees, 0 when moving straight along +z: a
    /// velocity of (2, 0, 20) gives about 5.7°.
    /// </summary>
    void CalculateDriftAngle(Vector3 velocity)
    {
        DriftAngle = Mathf.Atan2(velocity.x, velocity.z) * Mathf.Rad2Deg;
    }
    void CalculateGforce(Vector3 velocity)
    {
        // Takes a fraction fixedDeltaTime * 10 of the change in velocity since the last step: with
        // a 0.02 s step, a 0.5 change becomes 0.1.
        totalGForce.x = Mathf.Lerp(0.0f, velocity.x - lastVelocity.x, Time.fixedDeltaTime * 10.0f);
        totalGForce.y = Mathf.Lerp(0.0f, velocity.z - lastVelocity.z, Time.fixedDeltaTime * 10.0f);
        // Dividing by gravity expresses the value in g; 0.1 / 9.81 ≈ 0.01. NaN parts are zeroed so
        // the grip check in ProcessAICore stays valid.
        totalGForce /= gravity;
        if (float.IsNaN(totalGForce.x))
            totalGForce.x = 0;
        if (float.IsNaN(totalGForce.y))
            totalGForce.y = 0;
        // Stored for the next step's difference.
        lastVelocity = velocity;
    }

    /// <summary>
    /// Copies the cop tuning from the level settings and creates the chase trail if cop mode is
    /// active there.
    /// </summary>
    public void SetCopSettings(bool enable)
    {
        copMode = enable;
        copAgressivenessMultiplier = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.agresivenessMultiplier;
        copBrakeRange = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.copBrakeRange;
        copPatrolSpeed = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.copPatrolSpeed;
        copLockOnDistance = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.copLockOnDistance;
        SetCopModeSettings();
    }

    /// <summary>
    /// Returns false when the level settings singleton is missing, so the caller knows nothing was
    /// applied.
    /// </summary>
    public bool SetRollingStartSettings()
    {
        if (IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance != null)
        {
            if (IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.raceStartType == IRDSLevelLoadVariables.RaceStartType.Rolling)
            {
                rollingStart = true;
                // A rolling start gives the car its starting speed straight away and caps its
                // allowed speed through speedOverride until the race starts.
                myBody.velocity = myTransform.forward * IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.rollingStartInitialSpeed;
                speedOverride = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.rollingStartSpeedRestriction;
            }
            else
            {
                rollingStart = false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Copies the respawn, cop, damage, fuel and nitro settings from the level; returns false if
    /// there are none.
    /// </summary>
    public bool SetGeneralSettings()
    {
        if (IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance != null)
        {
            overrideNitroInput = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.overrideNitroInputPlayer;
            respawnHeight = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.respawnHeight;
            respawnOutOfLimitMaxDistance = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.respawnOutOfLimitMaxDistance;
            captureTheFlagHitStrength = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.captureTheFlagHitStrength;
            copMode = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.firstPlayerSettings.imACop;
            SetRespawnTimer(IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.respawnTime);
            SetUnstuckTime(IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.unstuckTime);
            respawnAtWP = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.respawnAtWP;
            respawn = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.respwanActive;
            alwaysRespawn = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.alwaysRespawnPlayers;
            respawnSpeed = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.respawnSpeed;
            SetCopModeSettings();
            if (!isExternalCarPhysics)
            {
                carInputs.CarDamage.disableDamage = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.disableDamage;
                carInputs.Drivetrain.fuelConsumptionMultiplier = IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.fuelComsumptionMultiplier;
                // Nitro fuel is removed unless nitro is enabled both globally and for players.
                if (!IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.activateNitro ||
                     !IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance.activateNitroForPlayers)
                    carInputs.Drivetrain.nitroFuel = 0;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Applies a player's name and aid choices; gearbox options only exist for drivetrain cars.
    /// </summary>
    public bool SetPlayerSettings(IRDSPlayerSettings settings)
    {
        if (IRDSMonobehaviorSingleton<IRDSLevelLoadVariables>.Instance != null)
        {
            driverName = settings.playerName;
            pitsAutopilot = settings.pitsAutoPilot;
            autoBrake = settings.autoBrake;
            autoSteering = settings.autoSteering;
            autoThrottle = settings.autoThrottle;
            if (!isExternalCarPhysics)
            {
                carInputs.Drivetrain.automatic = settings.automaticGearShifting;
                carInputs.Drivetrain.automaticClucth = settings.automaticClutch;
            }
            return true;
        }
        else
            return false;
    }
    /// <summary>
    /// Removes this car from every opponent's list so they stop avoiding it, then moves it and all
    /// its children to the DNF layer.
    /// </summary>
    void MakeMeInvisible()
    {
        for (int i = 0; i < OpponentsVar.Count; i++)
        {
            OpponentsVar[i].OpponentsVar.Remove(this);
        }

        gameObject.layer = waypointscharged.dnfLayer;
        foreach (Transform t in gameObject.GetComponentsInChildren<Transform>())
        {
            t.gameObject.layer = waypointscharged.dnfLayer;
        }
    }

    /// <summary>
    /// Called from OnRaceEnded to apply what the race mode requires of a car that has finished.
    /// </summary>
    void CheckRaceStatus()
    {

        switch (IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes)
        {
            // Circuit races leave the car driving on under AI control.
            case IRDSManager.RaceModes.Circuit:
                return;
            // In last man standing, every car behind the leader is stopped; the winner keeps
            // driving and a human winner's car is handed to the AI from its current lateral
            // position.
            case IRDSManager.RaceModes.LastManStanding:
                ApplyRaceEndSettings();
                if (racePosition > 1)
                {
                    StopNow();
                }
                else
                if (carInputs.carPilot)
                {
                    carInputs.carPilot = false;
                    offTrackOffsetX = NavigateTWaypoints.RelativeWaypointPositionSideways.x;
                }

                break;
            // In checkpoint mode every finisher is stopped at once.
            case IRDSManager.RaceModes.CheckPoints:
                ApplyRaceEndSettings();
                StopNow();
                break;
        }

    }
    /// <summary>
    /// Leaves light brake and handbrake applied, then disables this component, which stops
    /// FixedUpdate and triggers OnDisable.
    /// </summary>
    void StopNow()
    {
        //Required to stop this car
        autoBrake = true;
        autoThrottle = true;
        throttle = 0;
        brake = 0;
        carInputs.inputTorque = 0;
        carInputs.brake = .1f;
        carInputs.handbrake = .1f;
        this.enabled = false;
    }
    /// <summary>
    /// Drivetrain cars get automatic clutch with manual gears so the AI can keep shifting, and the
    /// sound controller is told the race ended.
    /// </summary>
    void ApplyRaceEndSettings()
    {
        if (!isExternalCarPhysics)
        {
            drivetrain.automaticClucth = true;
            drivetrain.automatic = false;
            carInputs.soundController.raceEnded = true;
        }
        if (waypointscharged.dnfCarsOnOtherLayer)
            MakeMeInvisible();
    }

    /// <summary>
    /// Dynamic difficulty: the gap to the reference player is mapped onto t in 0..1; higher t
    /// lowers brake aggressiveness and raises the cornering speed factor.
    /// </summary>
    void DoDac()
    {
        float t = 0f;

        //first, let's assess how close we are to the player, interpolate between the min and max, 
        //and use the result as the value to feed the brake and cornering speed adjustment
        float distanceFromPlayer = this.Position - OpponentsVar[player1IndexDAC].Position;


        // Ahead of the target gap in the matching race-position order: t = 0.5 + excess / (2 *
        // threshold). With target 15 and threshold 25, a gap of 40 gives 0.5 + 25 / 50 = 1.
        if (distanceFromPlayer >= targetDistanceFromPlayer &&
            ((racePosition >= OpponentsVar[player1IndexDAC].racePosition && targetDistanceFromPlayer >= 0) ||
             (racePosition <= OpponentsVar[player1IndexDAC].racePosition && targetDistanceFromPlayer < 0)))
        {
            t = 0.5f + ((distanceFromPlayer - targetDistanceFromPlayer) / (targetDistanceFromPlayerThreshold * 2));
        }
        else if (distanceFromPlayer < targetDistanceFromPlayer)
        {
            // Below the target gap, t falls from 0.5; a gap of -10 gives 0.5 - 25 / 50 = 0.
            // Mathf.Lerp clamps t, so values outside 0..1 act as the ends.
            t = 0.5f - Mathf.Abs((distanceFromPlayer - targetDistanceFromPlayer) / (targetDistanceFromPlayerThreshold * 2));
        }
        else if (NavigateTWaypoints.Lap < OpponentsVar[player1IndexDAC].NavigateTWaypoints.Lap)
        {
            // A gap at or above the target with the race positions not matching, while a lap down,
            // gets full catch-up; any other case keeps t = 0.
            t = 1;
        }

        // At t = 0 this gives the max aggressiveness and min cornering factor; at t = 1 the min
        // aggressiveness and max cornering factor.
        this.AggressivenessOnBrake = Mathf.Lerp(maxAgressivenesOnBrakeDAC, minAgressivenesOnBrakeDAC, t);
        this.CorneringSpeedFactorDAC = Mathf.Lerp(minCorneringSpeedFactorDAC, maxCorneringSpeedFactorDAC, t);
    }
    /// <summary>
    /// Sets angleSteer and steering; in the pit lane it always steers, on track only when the AI or
    /// autoSteering is in charge.
    /// </summary>
    void SteeringCalculation(int[] o)
    {

        // In the pit lane the car is treated as on track and follows the pit waypoints.
        if (navigateTWaypoint.onPits)
        {
            OnTrack = true;

            float xOffset = 0f;
            float xOffset2 = 0f;
            Vector3 tPos = IRDSWPManager.waypointsPits[navigateTWaypoint.currentWaypointPit].position;
            // Clamped so the first pit waypoint uses itself as its previous point.
            int previous = Mathf.Clamp(navigateTWaypoint.currentWaypointPit - 1, 0, IRDSWPManager.waypointsPits.Count - 1);
            Vector3 tPos0 = IRDSWPManager.waypointsPits[previous].position;
            // Window from pitStopSector before MyPit to twice pitStopSector after it;
            // drive-through pits never move toward the box.
            bool nearMyPit = !driveThroughPits && (navigateTWaypoint.currentWaypointPit + IRDSWPManager.pitStopSector) >= MyPit && navigateTWaypoint.currentWaypointPit <= (MyPit + IRDSWPManager.pitStopSector * 2);
            if (nearMyPit)
            {
                // Sideways shift toward the box along a sine ramp: with sector 4 and MyPit 20,
                // waypoint 18 gives sin(π/4) ≈ 0.71 of pitoffset, waypoint 20 the full offset, and
                // 24 onward 0 again.
                xOffset = IRDSWPManager.pitoffset * Mathf.Clamp01(Mathf.Sin((Mathf.PI / 2.0f) * (navigateTWaypoint.currentWaypointPit - (MyPit - IRDSWPManager.pitStopSector)) / IRDSWPManager.pitStopSector));
                xOffset2 = IRDSWPManager.pitoffset * Mathf.Clamp01(Mathf.Sin((Mathf.PI / 2.0f) * (previous - (MyPit - IRDSWPManager.pitStopSector)) / IRDSWPManager.pitStopSector));
                tPos += IRDSWPManager.waypointsPits[navigateTWaypoint.currentWaypointPit].transform.right * xOffset;
                tPos0 += IRDSWPManager.waypointsPits[navigateTWaypoint.currentWaypointPit].transform.right * xOffset2;
            }

            angleSteer = GetSteer(tPos, tPos0, o, true, nearMyPit);
            steering = angleSteer;
            // Track offsets ease toward zero in the pit lane instead of snapping, so leaving the
            // lane does not jerk the steering.
            overtakeOffsetX = Mathf.Lerp(overtakeOffsetX, 0, Time.deltaTime * 0.5f);
            oppSideCollisionOffsetX = Mathf.Lerp(oppSideCollisionOffsetX, 0, Time.deltaTime * 0.5f);
            trackSidesOffsetX = Mathf.Lerp(trackSidesOffsetX, 0, Time.deltaTime * 0.5f);
            offTrackOffsetX = Mathf.Lerp(offTrackOffsetX, 0, Time.deltaTime * 0.5f);
        }
        else
        {
            if (!carInputs.carPilot || autoSteering)
            {

                float targetSteer = 0;
                // Normal steering is used unless a cop has a target that is off track; the
                // breadcrumb trail is cleared in that case.
                if (!copMode || (copMode && copCurrentTarget == null) || (copMode && copCurrentTarget != null && copCurrentTarget.OnTrack))
                {
                    copTrail.Clear();
                    targetSteer = GetSteer(navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypoint].position, navigateTWaypoint.waypoints[navigateTWaypoint.previousWaypointSteer].position, o, true);
                }
                else
                    if (copTargetDist > copLockOnDistance * copLockOnDistance)
                {
                    // With at most one breadcrumb, a new one is added at the target and the car
                    // steers straight at the first one.
                    if (copTrail.Count <= 1)
                    {

                        copTrail.Add(new IRDSCopTrails(copCurrentTarget.transform.position, copCurrentTarget.transform.rotation, Mathf.Abs(copCurrentTarget.steering) > 0.2f ? copCurrentTarget.GetCarSpeed() : float.MaxValue));
                        targetSteer = GetSteer(copTrail[0].position, o, false);
                        oppSideCollisionOffsetX = 0;
                        trackSidesOffsetX = 0;
                        offTrackOffsetX = 0;
                    }
                    else
                    {
                        // A new breadcrumb is added only once the target has moved more than 5
                        // units (25 squared) from the last one.
                        if ((copTrail[copTrail.Count - 1].position - copCurrentTarget.transform.position).sqrMagnitude > 25)
                        {
                            copTrail.Add(new IRDSCopTrails(copCurrentTarget.transform.position, copCurrentTarget.transform.rotation, Mathf.Abs(copCurrentTarget.steering) > 0.2f ? copCurrentTarget.GetCarSpeed() : float.MaxValue));
                        }

                        oppSideCollisionOffsetX = 0;
                        trackSidesOffsetX = 0;
                        offTrackOffsetX = 0;
                        // Steers along the segment from the oldest breadcrumb to the next one,
                        // with no lateral offsets.
                        targetSteer = GetSteer(copTrail[1].position, copTrail[0].position, o, false, false);
                        currentTrail.position = copTrail[0].position;
                        currentTrail.rotation = copTrail[0].rotation;
                        // The oldest breadcrumb is dropped once the car is within
                        // lookAheadDistance of passing it in the trail's own frame.
                        if (currentTrail.InverseTransformPoint(center.transform.position).z > -lookAheadDistance)
                            copTrail.Remove(copTrail[0]);
                    }

                }
                else if (copTargetDist <= copLockOnDistance * copLockOnDistance)
                {
                    // Inside lock-on range the cop steers straight at the target and drops the
                    // trail.
                    targetSteer = GetSteer(copCurrentTarget.transform.position, o, false);
                    oppSideCollisionOffsetX = 0;
                    trackSidesOffsetX = 0;
                    offTrackOffsetX = 0;
                    copTrail.Clear();
                }

                angleSteer = targetSteer;
                // Steers into the slide by the drift angle as a fraction of full lock times
                // steeringDriftFactor, clamped to -1..1.
                angleSteer = Mathf.Clamp(angleSteer + (Mathf.Clamp(DriftAngle / maxSteerLock, -1, 1) * steeringDriftFactor), -1.0f, 1.0f);
                steering = angleSteer;

            }

        }
    }

    /// <summary>
    /// Sets maxSpeedPit for the pit lane: zero while being serviced, a ramp toward pitMaxSpeed
    /// after service, a slow approach near the box, and a corner-limited speed elsewhere.
    /// </summary>
    void GetMaxSpeedForPits()
    {
        float rSpeed = GetCarSpeed();
        // sTemp is the higher of current speed and the last pit limit, so the ramps start from no
        // lower than the car is going.
        float sTemp = rSpeed > maxSpeedPit ? rSpeed : maxSpeedPit;
        // Past the box: the waypoint index has reached MyPit and the car is ahead of that waypoint
        // in its local z.
        if (!driveThroughPits && navigateTWaypoint.currentWaypointPit >= MyPit && IRDSWPManager.waypointsPits[MyPit].InverseTransformPoint(myTransform.position).z > 0)
        {
            if (!alreadyPit)
            {
                // Service starts only when aligned with the box within 3 degrees, already pitting,
                // or past the box index; Pitting() is evaluated only then and performs one service
                // step.
                if ((Quaternion.Angle(myTransform.localRotation, IRDSWPManager.waypointsPits[MyPit].localRotation) < 3f || isPitting || navigateTWaypoint.currentWaypointPit > MyPit) && Pitting())
                {
                    isPitting = true;
                    maxSpeedPit = 0;
                    unstuckTimer = 0.0f;
                    Stucked = false;
                }
            }
            else
            {
                isPitting = false;
                // After service, the limit is the corner speed divided by 1.5, or a blend toward
                // pitMaxSpeed when the navigator overrides max speed.
                if (!overrideMaxSpeed)
                    maxSpeedPit = GetMaxSpeed(navigateTWaypoint.currentWaypointPit, IRDSWPManager.radiusPit[navigateTWaypoint.currentWaypointPit], ref IRDSWPManager.waypointsPits) / 1.5f;
                else
                    maxSpeedPit = Mathf.Lerp(sTemp, IRDSWPManager.pitMaxSpeed, Time.deltaTime);

                // Values above pitMaxSpeed are kept; lower values are blended toward pitMaxSpeed.
                maxSpeedPit = maxSpeedPit > IRDSWPManager.pitMaxSpeed ? maxSpeedPit : Mathf.Lerp(maxSpeedPit, IRDSWPManager.pitMaxSpeed, Time.deltaTime);
            }
        }
        else
        {
            // Away from the box the tyre-change timer is reset so the next stop starts from zero.
            timerTyreChange = 0f;
            // Inside the approach sector before the box, an override blends toward at most 8 or
            // half of pitMaxSpeed, whichever is lower.
            if (!driveThroughPits && navigateTWaypoint.currentWaypointPit + IRDSWPManager.pitStopSector >= MyPit && navigateTWaypoint.currentWaypointPit <= MyPit)
            {
                if (!overrideMaxSpeed)
                    maxSpeedPit = GetMaxSpeed(navigateTWaypoint.currentWaypointPit, IRDSWPManager.radiusPit[navigateTWaypoint.currentWaypointPit], ref IRDSWPManager.waypointsPits) / 1.5f;
                else
                    maxSpeedPit = Mathf.Lerp(sTemp, Mathf.Min(8f, IRDSWPManager.pitMaxSpeed / 2f), Time.deltaTime);
            }
            else
            {
                // Elsewhere in the lane, the corner limit is divided by 1.1 instead of 1.5.
                if (!overrideMaxSpeed)
                    maxSpeedPit = GetMaxSpeed(navigateTWaypoint.currentWaypointPit, IRDSWPManager.radiusPit[navigateTWaypoint.currentWaypointPit], ref IRDSWPManager.waypointsPits) / 1.1f;
                else
                    maxSpeedPit = Mathf.Lerp(sTemp, IRDSWPManager.pitMaxSpeed, Time.deltaTime * 0.01f);

                maxSpeedPit = maxSpeedPit > IRDSWPManager.pitMaxSpeed ? maxSpeedPit : Mathf.Lerp(sTemp, IRDSWPManager.pitMaxSpeed, Time.deltaTime * 0.01f);
            }
        }
    }

    /// <summary>
    /// Only AI-driven cars shift here, and only once racing has started or during a rolling start.
    /// </summary>
    void DoGearShifting()
    {
        if (IRDSStatistics.canRace || rollingStart)
        {
            if (!carInputs.carPilot)
            {
                if (!isExternalCarPhysics)
                {
                    // Shifts up at shiftUpFactor of the gear's top speed (gearSpeed 30 * 0.95 =
                    // 28.5), never from gear 0 or the top gear, and not before ShiftSpeed seconds
                    // since the last shift.
                    if (((carInputs.GetCarSpeed() >= drivetrain.gearSpeed[drivetrain.gear] * shiftUpFactor) && (drivetrain.gear != 0) &&
                        (drivetrain.gear < drivetrain.gearRatios.Length - 1) && ((Time.time - drivetrain.lastTimeShifted) > drivetrain.ShiftSpeed)))
                    {
                        carInputs.shiftUp();
                    }
                    else
                    {
                        // UL starts at the current gear and is stepped down to the target gear.
                        int UL = drivetrain.gear;


                        // A downshift is considered with low throttle below shifFactor of the
                        // gear's speed, or at any throttle below 40% of it.
                        if (((carInputs.inputTorque < drivetrain.maxThrottleToShiftDown && (carInputs.GetCarSpeed() <= drivetrain.gearSpeed[UL] * shifFactor)) ||
                            (carInputs.GetCarSpeed() <= drivetrain.gearSpeed[UL] * 0.4f)) && drivetrain.gear >= 1)
                        {


                            // Steps down while still below shifFactor of the lower gear's speed,
                            // never below gear 2. With gear speeds 15/25/35/45 for gears 2–5,
                            // shifFactor 0.4 and speed 12, gear 5 drops to 3.
                            while ((carInputs.GetCarSpeed() <= drivetrain.gearSpeed[UL] * shifFactor) && (UL > 2))
                            {
                                UL--;
                            }
                            // The gear change respects the same minimum interval as upshifts.
                            if ((Time.time - drivetrain.lastTimeShifted) > drivetrain.ShiftSpeed)
                            {
                                drivetrain.changeGearToTarget(UL, drivetrain.ShiftSpeed);
                            }

                        }

                    }
                }
                else
                {

                    // External physics: same thresholds on the supplied gear speeds, without
                    // timing; downshifts only from gears above 2.
                    if (((carInputs.GetCarSpeed() >= carInputs.gearSpeedsExternalCarPhysics[carInputs.targetGearExtarnelPhysics] * shiftUpFactor) && (carInputs.targetGearExtarnelPhysics != 0) &&
                    (carInputs.targetGearExtarnelPhysics < carInputs.gearRatiosLengthExternalPhysics - 1)))
                    {
                        carInputs.targetGearExtarnelPhysics = carInputs.targetGearExtarnelPhysics + 1;
                    }
                    else
                    {
                        int UL = carInputs.targetGearExtarnelPhysics;
                        if ((carInputs.GetCarSpeed() <= carInputs.gearSpeedsExternalCarPhysics[UL] * shifFactor) && (carInputs.targetGearExtarnelPhysics > 2))
                        {
                            while ((carInputs.GetCarSpeed() <= carInputs.gearSpeedsExternalCarPhysics[UL] * shifFactor) && (UL > 2))
                            {
                                UL--;
                            }
                            carInputs.targetGearExtarnelPhysics = UL;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// One AI step. The order matters: DAC, opponent and obstacle scans, stuck check, throttle, the
    /// brake filters, grip and jump trims, gears, steering, pit decision, unstuck and pre-start
    /// overrides, and finally writing to carInputs.
    /// </summary>
    void ProcessAICore()
    {
        // DAC stops at race end; CorneringSpeedFactorDAC is then held at 1 so it no longer scales
        // corner speeds.
        if (enableDAC && !endRace)
        {
            DoDac();
        }
        else
        {
            if (CorneringSpeedFactorDAC != 1)
                CorneringSpeedFactorDAC = 1;
        }
        //First get all the bools
        int[] o = GetOpponentsAvoidance();
        // o holds the nearest colliding opponent ahead, the nearest alongside and the best car to
        // pass, each -1 if none; obstacles are gathered next.
        ProcessObstacleAvoidance();

        // The stuck check runs for AI cars, and for players only when both autoThrottle and
        // autoBrake are on.
        if (!carInputs.carPilot || (autoThrottle && autoBrake))
            CheckDirection(o);


        // While stuck, UnstuckCar's full-throttle settings are left alone, and no new throttle or
        // steering is computed.
        if (!Stucked)
        {
            inputTorque = Mathf.Clamp01(GetAccel());
            // In capture the flag, throttle is halved when IRDSStatistics.racePositionFlag is
            // larger than this car's racePosition.
            if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes ==
                IRDSManager.RaceModes.CaptureTheFlag && IRDSStatistics.racePositionFlag > racePosition)
                inputTorque = inputTorque / 2f;

            //Set throttle based on "inputTorque"
            if (inputTorque == 1)
                inputTorque++;
            // A full request is bumped to 2 just above so this branch keeps ramping up. Throttle
            // rises at 1 per second in the pit lane and 5 per second on track, and falls at 100
            // per second.
            if (inputTorque > throttle)
            {
                throttle += Time.fixedDeltaTime / (navigateTWaypoint.onPits ? 1.0f : 0.2f);
            }
            else
                throttle -= Time.fixedDeltaTime / 0.01f;

            // Brake from the path ahead, then raised if an opponent or a colliding obstacle needs
            // it; each filter may also cut throttle.
            float br = GetObstacleCollisionPrevent(CollisionPreventBrakeFilter(GetBrake(), o));
            brake = Mathf.Clamp01(br);

            // If the G-force exceeds the average of both grip values at speeds above 2, throttle
            // drops by fixedDeltaTime / driftingThrotleFactor; a slipping tyre cuts it again
            // below.
            if (totalGForce.magnitude > (kFriction[0] + kFriction[1]) / 2 && carInputs.GetCarSpeed() > 2)
            {
                throttle -= Time.fixedDeltaTime / driftingThrotleFactor;
            }
            if (tireSlipAngle)
            {
                throttle -= Time.fixedDeltaTime / driftingThrotleFactor;
            }

            // Off track, throttle is scaled down except for cops, which chase across any surface.
            if (!OnTrack && !copMode)
                throttle *= offTrackThrottleMulpilier;

            // The airborne time is recorded each step in the air while racing; after landing,
            // throttle stays scaled until jumpThrottleTime has passed.
            if (!carInputs.GetOnGround() && IRDSStatistics.GetCanRace())
            {
                jumpThrottleTimer = Time.time;
                wasJumping = true;
            }
            else if (wasJumping && (Time.time - jumpThrottleTimer) < jumpThrottleTime)
            {
                throttle *= jumpThrottleMulpilier;
            }
            else
                wasJumping = false;


            // Earlier steps may push throttle outside 0..1, so it is clamped last.
            throttle = Mathf.Clamp01(throttle);

            // Gears are chosen from this step's throttle, and steering after the brake filters
            // have updated the overtake state.
            DoGearShifting();
            SteeringCalculation(o);
        }

        // The pit decision needs the fuel tank and wheel wear, so it applies only to drivetrain
        // cars driven by the AI or by autoSteering with pitsAutopilot.
        if (!isExternalCarPhysics)
        {
            if (!carInputs.GetCarPilot() || (autoSteering && pitsAutopilot))
            {
                //Waypoints that make cars go to pits
                if (waypointscharged.pitsActive)
                {
                    // Low fuel, or the first wheel's grip below its share of the original value,
                    // sends the car to the pits unless it is on the final lap.
                    if ((drivetrain.fuelTankBody.mass < fuelTankCapacity * fuelloadPorcentage) ||
                        (tyreWear < (wheels[0].originalB2 * tyrechangePorcentage)))
                    {
                        if (navigateTWaypoint.Lap != IRDSStatistics.totalLaps)
                            navigateTWaypoint.GoPits = true;
                    }
                }
            }
        }
        // After reversing out, the car holds full brake and straight wheels for unstuckTime / 1.5
        // seconds (0.67 s for 1 s), then goes back to gear 2.
        if (justUnstucked)
        {
            unstuckTimer += Time.deltaTime;

            throttle = 0f;
            brake = 1f;
            steering = 0;
            // When the phase ends, the car leaves the stuck states and resumes normal driving from
            // gear 2.
            if (unstuckTimer > unstuckTime / 1.5f)
            {
                justUnstucked = false;
                Stucked = false;
                unstuckTimer = 0.0f;
                brake = 0f;
                if (!isExternalCarPhysics)
                {
                    drivetrain.gear = 2;
                    drivetrain.gearWanted = 2;
                }
                else
                {
                    carInputs.targetGearExtarnelPhysics = 2;
                }
            }
        }
        else
        {
            steering = Mathf.Clamp(steering, -1, 1);
        }
        // Before the start of a standing-start race, or after finishing when the manager does not
        // close the race, the car is held in gear 1 with full brake and stuck timers cleared.
        if (((!IRDSStatistics.canRace && !rollingStart)) || (!waypointscharged.AutoClose && endRace && !rollingStart))
        {
            if (!waypointscharged.AutoClose && endRace)
            {
                throttle = 0;
            }
            brake = 1f;
            steering = 0;
            if (!isExternalCarPhysics)
            {
                drivetrain.gear = 1;
                drivetrain.gearWanted = 1;
            }
            else
            {
                carInputs.targetGearExtarnelPhysics = 1;
            }

            unstuckTimer = 0;
            Stucked = false;
        }
        // AI cars get all three pedals and steering; for a human driver only the channels with an
        // aid enabled are overwritten.
        if (!carInputs.carPilot)
        {
            carInputs.inputSteer = steering;
            carInputs.brake = brake;
            carInputs.inputTorque = throttle;
        }//If the player has control
        else
        {
            // Each aid replaces exactly one of the player's inputs.
            if (autoSteering)
            {
                carInputs.inputSteer = steering;
            }
            if (autoBrake)
            {
                carInputs.brake = brake;
            }
            // With autoThrottle and autoBrake together, the AI throttle is used directly.
            if (autoThrottle)
            {
                if (autoBrake)
                {
                    carInputs.inputTorque = throttle;
                }
                else
                {
                    if (isExternalCarPhysics)
                    {
                        carInputs.inputTorque = throttle;
                    }
                    else
                    {
                        // Throttle without autoBrake: the player's own pedals win, and the AI
                        // throttle is applied only while both pedals are released.
                        float tbrake = carInputs.PlayerControls.Car.Brake;
                        float ttorque = carInputs.PlayerControls.Car.Throttle;
                        if (carInputs.PlayerControls.controlType == IRDSPlayerControls.ControlType.Analogue)
                            ttorque = carInputs.PlayerControls.Car.ThrottleInput;
                        //Autothrottle without autoBrake is the "Slow German" mode
                        carInputs.inputTorque = (ttorque == 0 && tbrake == 0) ? throttle : 0;//If the player enables autothrottle but no autobrake, then use the throttle for him/her

                        // Automatic gearbox in gear 0: the throttle pedal passes through, and the
                        // brake comes from the pedal, or from the AI throttle when the pedals are
                        // idle; auto1 is forced on while overrideAutoBrake is set.
                        if (IRDSStatistics.canRace || rollingStart)
                        {
                            if (drivetrain.automatic && drivetrain.gear == 0)
                            {
                                carInputs.inputTorque = ttorque;
                                carInputs.brake = (ttorque == 0 && tbrake == 0) ? throttle : tbrake;

                                // auto1 is forced on only if the player had not chosen autoBrake;
                                // the branch below undoes it once the gear changes.
                                if (!originalAutoBrake && !carInputs.auto1)
                                {
                                    carInputs.auto1 = true;
                                    overrideAutoBrake = true;
                                }

                            }
                            else if (!originalAutoBrake && carInputs.auto1)
                            {
                                carInputs.auto1 = false;
                                overrideAutoBrake = false;
                            }
                            // From gear 0 or 1 at almost no speed with the AI asking for throttle,
                            // the gearbox is put into 2 so the car moves off.
                            if (drivetrain.automatic && drivetrain.gear <= 1)
                            {
                                if ((((ttorque == 0 && tbrake == 0) ? throttle : 0) > 0) && carInputs.GetCarSpeed() < 1f)
                                {
                                    drivetrain.gear = 2;
                                    drivetrain.gearWanted = 2;
                                }
                            }
                        }
                    }
                }


            }
        }

        // Unless nitro is controlled elsewhere, an AI car fires it only at full throttle while
        // racing and not leading.
        if (!overrideNitroInput)
        {
            if (!carInputs.carPilot && throttle >= 1 && IRDSStatistics.canRace && racePosition != 1)
            {
                carInputs.activateNitro = true;
            }
            else
            {
                carInputs.activateNitro = false;
            }
        }
    }


    #endregion

    #region Collition_Detection
    /// <summary>
    /// Flag steal: only the current holder reacts, after the race is still running, and only to a
    /// hit from a car whose root is tagged Player.
    /// </summary>
    void OnCollisionEnter(Collision hit)
    {
        if (endRace || !haveTheFlag || hit.contacts.Length <= 0)
            return;
        if (hit.contacts[0].otherCollider.transform.root.gameObject.CompareTag("Player"))
        {
            Vector3 hitterVelocity = hit.contacts[0].otherCollider.transform.root.GetComponent<Rigidbody>().velocity;
            // The hitter must be faster, with its squared speed above this car's squared speed
            // times captureTheFlagHitStrength.
            if (hitterVelocity.sqrMagnitude > carInputs.body.velocity.sqrMagnitude * captureTheFlagHitStrength)
            {
                IRDSCarControllerAI hitter = hit.contacts[0].otherCollider.transform.root.gameObject.GetComponent<IRDSCarControllerAI>();
                // lastTimeWithFlag is stamped on the car that loses the flag, so a car cannot take
                // it back within one second of losing it.
                if ((Time.time - hitter.lastTimeWithFlag) > 1f)
                {
                    // Roles swap: this car becomes a cop chasing the new holder, and the flag
                    // object is moved to the rear top of the hitter.
                    haveTheFlag = false;
                    copMode = true;
                    hitter.haveTheFlag = true;
                    hitter.copMode = false;
                    hitter.flag = flag;
                    flag = null;
                    hitter.flag.transform.parent = hitter.myTransform;
                    hitter.flag.transform.localPosition = new Vector3(0, CarHeight / 2f, -hitter.CarDepth / 2);
                    hitter.flag.transform.localRotation = Quaternion.identity;
                    lastTimeWithFlag = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Handles triggers for track switching, checkpoint and speed-trap scoring, and flag pickup;
    /// disabled cars ignore them.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!enabled)
            return;
        {
            // Only human-driven cars, or any car in speed-trap mode, score checkpoints and switch
            // tracks here; AI cars are handled by the navigator.
            if (carInputs.carPilot || IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes == IRDSManager.RaceModes.SpeedTrap)
            {//if it's an player controled car, or the race mode is speed trap
                if (!autoSteering)
                {
                    // Entering a branch entrance switches tracks: the first nine characters of the
                    // parent's name are dropped and the rest is parsed as the 1-based track
                    // number.
                    if (carInputs.carPilot && other.transform.name.Contains("myEntrance"))
                    {
                        int currentTrack = Convert.ToInt32(other.transform.parent.name.Substring(9, other.transform.parent.name.Length - 9));
                        if (currentTrack != NavigateTWaypoints.currentTrack)
                            NavigateTWaypoints.SwitchTrack(currentTrack, false, IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager[currentTrack - 1].myEntranceWP);
                    }
                    // Checkpoints count only in order; each correct one adds its extra time to
                    // checkPointTimer.
                    if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes == IRDSManager.RaceModes.CheckPoints
                            && other.transform.name.Contains("CheckPoint") && !endRace)
                    {
                        IRDSCheckPoints checkPoint = other.GetComponent<IRDSCheckPoints>();
                        if (currentCheckPoint == checkPoint.myCheckPointNumber)
                        {
                            checkPointTimer += checkPoint.checkPointExtraTime;
                            currentCheckPoint++;
                        }

                        // On the main track (currentTrack 0), the checkpoint index wraps to 0
                        // after the last one so the next lap repeats them.
                        if (NavigateTWaypoints.currentTrack == 0 && currentCheckPoint >= IRDSMonobehaviorSingleton<IRDSManager>.Instance.waypointsManager.checkPoints.Count)
                        {
                            currentCheckPoint = 0;
                        }
                    }
                    // Speed trap: each in-order checkpoint adds the car's speed at that moment to
                    // its points.
                    if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes == IRDSManager.RaceModes.SpeedTrap
                            && other.transform.name.Contains("CheckPoint") && !endRace)
                    {
                        IRDSCheckPoints checkPoint = other.GetComponent<IRDSCheckPoints>();
                        if (currentCheckPoint == checkPoint.myCheckPointNumber)
                        {
                            currentCheckPoint++;
                            speedTrapPoints += GetCarSpeed();
                        }

                        if (NavigateTWaypoints.currentTrack == 0 && currentCheckPoint >= IRDSMonobehaviorSingleton<IRDSManager>.Instance.waypointsManager.checkPoints.Count)
                        {
                            currentCheckPoint = 0;
                        }
                    }
                }
            }
        }
        // Picking up a loose flag requires the flag to be within one car width, compared as
        // squared distances.
        if (other.CompareTag("flag"))
        {
            if ((other.transform.position - myTransform.position).sqrMagnitude < Mathf.Pow(CarWidth, 2))
            {
                // The flag's controller, if any, is removed from every opponent list so nobody
                // avoids or chases it as a car.
                IRDSCarControllerAI copTemp = other.GetComponent<IRDSCarControllerAI>();

                OpponentsVar.Remove(copTemp);
                for (int i = 0; i < OpponentsVar.Count; i++)
                {
                    OpponentsVar[i].OpponentsVar.Remove(copTemp);
                }
                other.gameObject.GetComponent<Collider>().enabled = false;
                other.transform.parent = myTransform;
                flag = other.gameObject;
                other.transform.localPosition = new Vector3(0, CarHeight / 2, -halfCarDepth);
                other.transform.rotation = Quaternion.identity;
                haveTheFlag = true;
                copMode = false;
                // OpponentsVar changed, so the per-opponent arrays are rebuilt to match its new
                // length.
                UpdateOppVarsQty();
            }
        }
    }

    /// <summary>
    /// Raised by the navigator when the car reaches its pit stop; service runs in a coroutine so it
    /// can span many frames.
    /// </summary>
    void OnPitsStop()
    {
        StartCoroutine(StartPitting());
    }

    /// <summary>
    /// Calls Pitting once per frame while it reports service in progress, then ends the stop.
    /// </summary>
    IEnumerator StartPitting()
    {
        isPitting = true;

        while (isPitting)
        {
            if (!alreadyPit && Pitting())
            {
                yield return null;
            }
            else
            {
                isPitting = false;
                // Moves the pit trigger's center to 50 units below, the same position
                // AddComponentsToMyPitWaypoint gives it, so the same stop is not detected again.
                IRDSWPManager.waypointsPits[MyPit].gameObject.GetComponent<BoxCollider>().center = new Vector3(0f, -50, 0);//change pit entrance so it cannot be detected as valid
            }
        }
    }

    /// <summary>
    /// Obstacles and flags that leave the trigger are removed from obstacleVars, looking for
    /// IRDSObstacle on the object first and then on its root.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (!enabled)
            return;
        if (other.CompareTag("obstacle") || other.CompareTag("flag"))
        {
            IRDSObstacle obst = other.transform.GetComponent<IRDSObstacle>();
            if (obst == null)
            {
                obst = other.transform.root.GetComponent<IRDSObstacle>();
            }
            obstacleVars.Remove(obst);
        }
        // A player driving manually who leaves their own pit trigger gets the tyre timer reset, so
        // a stop cut short starts over next time.
        if (waypointscharged.pitsActive && carInputs.carPilot && !autoSteering && !autoThrottle && other.name == IRDSWPManager.waypointsPits[MyPit].gameObject.name)
            timerTyreChange = 0f;
    }
    #endregion

    #region Behavior(Comportamento)
    /// <summary>
    /// Stuck-detection state machine: count time at near-zero speed, reverse with UnstuckCar, then
    /// hand over to the justUnstucked brake phase in ProcessAICore.
    /// </summary>
    void CheckDirection(int[] o)
    {
        // While reversing, the stop condition is checked before the next UnstuckCar step.
        if (Stucked && !justUnstucked)//if we're stucked for certain time and we're not unstucking
        {
            // Stops reversing after unstuckTime once moving faster than 5, or unconditionally
            // after 3 * unstuckTime; with 1 s that is at most 3 s of reversing.
            if ((unstuckTimer > unstuckTime && GetCarSpeed() > 5f) || unstuckTimer > unstuckTime * 3)
            {
                unstuckTimer = 0.0f;
                Stucked = false;
                if (!isExternalCarPhysics)
                {
                    drivetrain.gearWanted = 2;
                }
                else
                {
                    carInputs.targetGearExtarnelPhysics = 2;
                }
                justUnstucked = true;
                steering = 0;

                if (OnUnStucked != null)
                    OnUnStucked();
            }
            else
            {//If unstucking now!
                UnstuckCar(o);
            }
        }
        else
        {//If we're not
            // Time below speed 1 accumulates; any faster step resets it.
            if (GetCarSpeed() < 1f && !justUnstucked)
            {
                unstuckTimer += Time.deltaTime;
            }
            else if (!justUnstucked) unstuckTimer = 0.0f;

            // After unstuckTime seconds stopped, the car becomes stuck, starts reversing at once,
            // and OnUnstuck fires.
            if (unstuckTimer > unstuckTime && !justUnstucked)
            {
                //if we are not justunstucked recently, check for stucked status for unstucking!
                unstuckTimer = 0.0f;
                Stucked = true;
                UnstuckCar(o);

                if (OnUnstuck != null)
                    OnUnstuck();
            }
        }
    }

    /// <summary>
    /// One reversing step: gear 0, full throttle, no brake, straight wheels; it also advances
    /// unstuckTimer, which CheckDirection reads.
    /// </summary>
    void UnstuckCar(int[] o)
    {
        steering = 0;
        if (!isExternalCarPhysics)
        {
            if (drivetrain.gear != 0)
            {
                drivetrain.gearWanted = 0;
            }

        }
        else
        {
            if (carInputs.targetGearExtarnelPhysics != 0)
            {
                carInputs.targetGearExtarnelPhysics = 0;
            }
        }
        //set the pedals to do moron unstucking stuff
        throttle = 1f;
        inputTorque = 1f;
        brake = 0f;

        unstuckTimer += Time.deltaTime;

    }

    /// <summary>
    /// Corner speed limit at waypoint i, including banking; an index outside the list returns
    /// float.MaxValue, meaning no limit.
    /// </summary>
    public float GetMaxSpeed(int i, float Radius, ref List<Transform> Waypoints, ref float[] bankedAngle)
    {

        if (i >= 0 && i < Waypoints.Count)
        {
            // Calculations of theorical max speed with aerodynamics aceleration
            float MAXS = 0f;

            // probably better if moved to check-point dynamic
            if (!navigateTWaypoint.GoPits)
            {
                // Crest limit: a car leaves the road over a hill of radius r above sqrt(g * r). It
                // is skipped while heading to the pits, and a NaN becomes unlimited.
                MAXS = Mathf.Sqrt(gravity * navigateTWaypoint.radiusHill[i]);
            }
            else
            {
                MAXS = float.MaxValue;
            }
            if (float.IsNaN(MAXS))
            {
                MAXS = float.MaxValue;
            }

            // calculation of Max instant cornering speed
            float bankAngle = 0f;
            // Uses the navigator's bank-angle table when it covers i, and otherwise the waypoint's
            // own z rotation.
            if (bankedAngle != null && i < bankedAngle.Length)
            {
                bankAngle = bankedAngle[i];
            }
            else
            {
                bankAngle = Waypoints[i].localEulerAngles.z;
            }

            // A NaN radius (for example a straight) places no limit.
            if (float.IsNaN(Radius))
                return float.MaxValue;

            float ang = bankAngle * Mathf.Deg2Rad;
            // Banked-curve limit v = sqrt(R g (tan θ + μ) / (1 − μ tan θ)). With R 50, g 9.81 and
            // μ 1: flat gives ≈22.1, 10° of bank ≈26.5.
            float rs = Mathf.Sqrt(Radius * gravity * ((Mathf.Tan(ang) + mu) / (1 - (mu * Mathf.Tan(ang)))));

            // A negative value under the root (steep bank with high μ) gives NaN, which is treated
            // as no limit.
            if (float.IsNaN(rs))
            {
                rs = float.MaxValue;
            }
            // The lower of the crest and cornering limits wins.
            return Mathf.Min(MAXS, rs);

        }
        else
        {
            return float.MaxValue;
        }
    }
    /// <summary>
    /// Same limit with no banking, used for pit waypoints and lazy track lookups: v = sqrt(R g μ),
    /// so R 50 with μ 1 gives ≈22.1.
    /// </summary>
    public float GetMaxSpeed(int i, float Radius, ref List<Transform> Waypoints)
    {

        if (i >= 0 && i < Waypoints.Count)
        {
            // Calculations of theorical max speed with aerodynamics aceleration
            float MAXS = 0f;

            // probably better if moved to check-point dynamic
            if (!navigateTWaypoint.GoPits)
            {
                MAXS = Mathf.Sqrt(gravity * navigateTWaypoint.radiusHill[i]);
            }
            else
            {
                MAXS = float.MaxValue;
            }
            if (float.IsNaN(MAXS))
            {
                MAXS = float.MaxValue;
            }

            // calculation of Max instant cornering speed
            float bankAngle = 0f;

            if (float.IsNaN(Radius))
                return float.MaxValue;

            float ang = bankAngle * Mathf.Deg2Rad;
            float rs = Mathf.Sqrt(Radius * gravity * ((Mathf.Tan(ang) + mu) / (1 - (mu * Mathf.Tan(ang)))));

            if (float.IsNaN(rs))
            {
                rs = float.MaxValue;
            }
            return Mathf.Min(MAXS, rs);

        }
        else
        {
            return float.MaxValue;
        }
    }

    /// <summary>
    /// Throttle request from the allowed speed: full while the limit is more than FullAccelMaring
    /// above current speed plus the margin, zero once within the margin of the limit, else
    /// proportional.
    /// </summary>
    float GetAccel()
    {
        // The pit lane uses the pit speed logic; the track uses the cached corner speed.
        float MAXSPEED = navigateTWaypoint.onPits ? GetMaxSpeedOnPits() : GetMaxSpeedOnRaceTrack();

        float tCarSpeed = GetCarSpeed();
        // Speed overrides and restriction zones are applied before the margins are computed, and
        // the cop caps after.
        MAXSPEED = GetOverrideSpeed(MAXSPEED);
        float speedSum = Mathf.Clamp(carInputs.GetCarSpeed() + FullAccelMaring, 0, float.MaxValue);
        float speedSub = Mathf.Clamp(MAXSPEED - FullAccelMaring, 0, float.MaxValue);
        MAXSPEED = GetCopModeMaxSpeed(MAXSPEED);

        // Limit 30, speed 20, margin 2: speedSum 22, so the result is clamp01(30 − 22 + noise) =
        // 1.
        if (MAXSPEED > speedSum)
        {
            return Mathf.Clamp01(MAXSPEED - speedSum + UnityEngine.Random.Range(0.0f, humanError));
        }
        else
        {
            // Limit 30, speed 29: speedSub is 28, and 29 is above it, so throttle is 0.
            if (tCarSpeed > speedSub && MAXSPEED != 0)
            {
                return 0f;
            }
            else if (MAXSPEED != 0)
                return Mathf.Clamp01(1 - (MAXSPEED / tCarSpeed) + UnityEngine.Random.Range(-humanError, humanError));
            else
                return 0f;
        }
    }

    /// <summary>
    /// Both caps can only lower the limit; the restriction applies between firstWaypointSpdRest and
    /// lastWaypointSpdRest inclusive.
    /// </summary>
    float GetOverrideSpeed(float MAXSPEED)
    {
        if (speedOverride > 0 && speedOverride < MAXSPEED)
            MAXSPEED = speedOverride;
        if (spdLimit > 0 && spdLimit < MAXSPEED && navigateTWaypoint.currentWaypointS >= firstWaypointSpdRest && navigateTWaypoint.currentWaypointS <= lastWaypointSpdRest) MAXSPEED = spdLimit;
        return MAXSPEED;
    }

    /// <summary>
    /// A patrolling cop is capped at copPatrolSpeed; a cop chasing an off-track target uses 1.2
    /// times the next breadcrumb's speed, at least 10.
    /// </summary>
    float GetCopModeMaxSpeed(float MAXSPEED)
    {
        if (copMode && copPatrolMode && MAXSPEED > copPatrolSpeed)
            MAXSPEED = copPatrolSpeed;
        else if (copMode && !OnTrack && copTrail.Count > 1)
            MAXSPEED = copTrail[1].speed > 10f ? copTrail[1].speed * 1.2f : 10f;
        return MAXSPEED;
    }
    /// <summary>
    /// Reads the cached corner speed for currentWaypointS scaled by the DAC factor, and fills the
    /// cache on first use.
    /// </summary>
    float GetMaxSpeedOnRaceTrack()
    {
        float maxS = maxSpeed[navigateTWaypoint.currentWaypointS] * CorneringSpeedFactorDAC;

        if (maxS <= 0.0f)
        {
            maxS = maxSpeed[navigateTWaypoint.currentWaypointS] = GetMaxSpeed(navigateTWaypoint.currentWaypointS, navigateTWaypoint.radius[navigateTWaypoint.currentWaypointS], ref navigateTWaypoint.waypoints);
        }
        return maxS;
    }
    /// <summary>
    /// Uses the next pit waypoint's corner speed divided by 1.1, wrapping to index 1 at the end of
    /// the lane; during an override or service, maxSpeedPit is used instead.
    /// </summary>
    float GetMaxSpeedOnPits()
    {
        GetMaxSpeedForPits();

        float speed;
        int MAXindex = navigateTWaypoint.currentWaypointPit;
        if (navigateTWaypoint.currentWaypointPit + 1 < IRDSWPManager.waypointsPits.Count)
            speed = GetMaxSpeed(navigateTWaypoint.currentWaypointPit + 1, IRDSWPManager.radiusPit[navigateTWaypoint.currentWaypointPit + 1], ref IRDSWPManager.waypointsPits) / 1.1f;
        else
        {
            MAXindex = 1;
            speed = GetMaxSpeed(MAXindex, IRDSWPManager.radiusPit[MAXindex], ref IRDSWPManager.waypointsPits) / 1.1f;
        }

        if (overrideMaxSpeed || isPitting)
        {
            speed = maxSpeedPit;
        }
        return speed;
    }
    /// <summary>
    /// Gets the brake value for the current position, on track or on pits.
    /// </summary>
    /// <returns>The brake.</returns>
    float GetBrake()
    {
        // Brake request for this step; a reported speed of exactly 0 is set to 1 through
        // carInputs.SetCarSpeed before any ratios are taken.
        if (carInputs.GetCarSpeed() == 0.0f)
            carInputs.SetCarSpeed(1.0f);

        float MAXSPEED = 0f;

        // currentWaypointB is the look-ahead cursor that the braking scans walk forward from
        // currentWaypointS.
        navigateTWaypoint.currentWaypointB = navigateTWaypoint.currentWaypointS;
        if (navigateTWaypoint.currentWaypointB >= navigateTWaypoint.waypoints.Count) navigateTWaypoint.currentWaypointB = 0;

        if (copMode && !OnTrack && copTrail.Count > 1)
            MAXSPEED = copTrail[1].speed > 10f ? copTrail[1].speed * 1.2f : 10f;

        // The pit lane and the track use separate scans.
        if (navigateTWaypoint.onPits)
        {
            return GetBrakeOnPits(MAXSPEED);
        }
        else
        {
            return GetBrakeOnTrack(MAXSPEED);
        }
    }

    /// <summary>
    /// Brakes immediately if already over the next waypoint's limit; otherwise walks ahead five
    /// waypoints at a time, up to the braking horizon, and brakes for the first point it cannot
    /// reach slowly enough.
    /// </summary>
    float GetBrakeOnTrack(float MAXSPEED)
    {
        // The limit of the next waypoint is used; past the last one the cursor wraps to waypoint
        // 1.
        MAXSPEED = maxSpeed[navigateTWaypoint.currentWaypointS];
        //Get max speed
        if (navigateTWaypoint.currentWaypointS + 1 < navigateTWaypoint.waypoints.Count) MAXSPEED = maxSpeed[navigateTWaypoint.currentWaypointS + 1];
        else
        {
            navigateTWaypoint.currentWaypointB = 1; MAXSPEED = maxSpeed[1];
        }
        // An uncomputed entry is filled with the banked limit; it is stored under
        // currentWaypointS.
        if (MAXSPEED <= 0.0f)
        {
            MAXSPEED = maxSpeed[navigateTWaypoint.currentWaypointS] =
            GetMaxSpeed(navigateTWaypoint.currentWaypointS, navigateTWaypoint.radius[navigateTWaypoint.currentWaypointS], ref navigateTWaypoint.waypoints, ref navigateTWaypoint.bankedAngle);

        }
        float MaxDistanceToBrake = GetMaxBrakingDistance();

        if (speedOverride > 0 && speedOverride < MAXSPEED)
        {
            MAXSPEED = speedOverride;
        }
        if (spdLimit > 0 && spdLimit < MAXSPEED && navigateTWaypoint.currentWaypointB >= firstWaypointSpdRest && navigateTWaypoint.currentWaypointB <= lastWaypointSpdRest) MAXSPEED = spdLimit;
        // Upper clamp for brake output, equal to the ratio c / tireBrakeForce; it is 1 for
        // external physics.
        float mod = isExternalCarPhysics ? 1f : ((tireBrakeForce < c) ? c / tireBrakeForce : 1 / (tireBrakeForce / c));

        float distanceToTarget = center.transform.InverseTransformPoint(navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypointB].position).z;
        // Already too fast: the brake is half the overspeed, clamped to 0..1 and then to mod + 0.1
        // (speed 27 with limit 26 gives 0.5), and throttle is reduced by the same fraction.
        if (carInputs.GetCarSpeed() >= MAXSPEED)
        {
            float brk = Mathf.Clamp(Mathf.Clamp01(Mathf.Abs((carInputs.GetCarSpeed() - maxSpeed[navigateTWaypoint.currentWaypointB]) / 2.0f)), 0, mod + 0.1f);
            throttle *= (1 - brk);
            return brk;
        }



        // checkedWaypoints stops the scan after one full lap; pitWaypointIndex walks the pit lane
        // when the scan passes the pit entrance.
        int checkedWaypoints = 0;
        int pitWaypointIndex = 0;

        if (obstaclesInRange.Count > 0 && nearestObstacleIndex != -1)
        {
            IRDSobstaclesInRange t = obstaclesInRange[nearestObstacleIndex];
            t.waypointIndex = navigateTWaypoint.currentWaypointB;
        }

        // While scanning, the waypoint closest to the nearest obstacle is recorded as its
        // waypointIndex for AvoidObstacles.
        float minSqrDistance = float.MaxValue;
        // Walks ahead until the target lies beyond the maximum braking distance or every waypoint
        // has been checked.
        while (distanceToTarget < MaxDistanceToBrake && checkedWaypoints < navigateTWaypoint.waypoints.Count)
        {
            checkedWaypoints++;

            if (obstaclesInRange.Count > 0 && nearestObstacleIndex != -1)
            {
                float sqrDistance = (obstaclesInRange[nearestObstacleIndex].vars.MyTransform.position -
                            navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypointB].position).sqrMagnitude;
                IRDSobstaclesInRange t;
                if (sqrDistance < minSqrDistance)
                {
                    minSqrDistance = sqrDistance;
                    t = obstaclesInRange[nearestObstacleIndex];
                    t.waypointIndex = navigateTWaypoint.currentWaypointB;
                    obstaclesInRange[nearestObstacleIndex] = t;
                }
            }

            //we increase the size of the index to check for far waypointsSerialized
            //varying, this distances depending if the car is going for pits or not
            navigateTWaypoint.currentWaypointB += 5;//increase the checkPoint(Always greater than the carPoint)

            // The cursor wraps past the end of the lap.
            if (navigateTWaypoint.currentWaypointB >= navigateTWaypoint.waypoints.Count) navigateTWaypoint.currentWaypointB -= navigateTWaypoint.waypoints.Count;
            MAXSPEED = maxSpeed[navigateTWaypoint.currentWaypointB];
            // Waypoint limits are cached as they are visited, so later scans reuse them.
            if (MAXSPEED <= 0.0f) MAXSPEED = maxSpeed[navigateTWaypoint.currentWaypointB] = GetMaxSpeed(navigateTWaypoint.currentWaypointB, navigateTWaypoint.radius[navigateTWaypoint.currentWaypointB], ref navigateTWaypoint.waypoints, ref navigateTWaypoint.bankedAngle);
            if (speedOverride > 0 && speedOverride < MAXSPEED)
            {
                MAXSPEED = speedOverride;
            }
            if (spdLimit > 0 && spdLimit < MAXSPEED && navigateTWaypoint.currentWaypointB >= firstWaypointSpdRest && navigateTWaypoint.currentWaypointB <= lastWaypointSpdRest)
            {
                MAXSPEED = spdLimit;
                //brake for the zone's first waypoint, not for the step of the look-ahead into the zone
                if (navigateTWaypoint.currentWaypointB - 5 < firstWaypointSpdRest) navigateTWaypoint.currentWaypointB = firstWaypointSpdRest;
            }
            // When heading to the pits and past the pit entrance, the scan follows pit waypoints
            // with their corner limits divided by 1.1; when they run out, the previous brake value
            // is kept.
            if (navigateTWaypoint.GoPits && navigateTWaypoint.currentWaypointB > IRDSWPManager.pitEntrance)
            {
                if (pitWaypointIndex < IRDSWPManager.waypointsPits.Count)
                {
                    MAXSPEED = GetMaxSpeed(pitWaypointIndex, IRDSWPManager.radiusPit[pitWaypointIndex], ref IRDSWPManager.waypointsPits) / 1.1f;
                    distanceToTarget = center.transform.InverseTransformPoint(IRDSWPManager.waypointsPits[pitWaypointIndex].position).z;
                }
                else
                    return brake;

                pitWaypointIndex++;
            }
            else
            {
                // On track, distance is measured by the navigator to the cursor waypoint.
                distanceToTarget = navigateTWaypoint.GetWaypointDistance(navigateTWaypoint.currentWaypointB);
            }

            // Brakes only if this point's limit is below current speed and the distance needed to
            // slow to it is at least the distance available.
            if ((carInputs.GetCarSpeed() >= MAXSPEED))
            {
                float v2 = MAXSPEED * MAXSPEED;
                float distanceToBrake = GetBreakingDistance(currentSpeedSqr - v2);
                //if close To Brake
                if (distanceToBrake >= distanceToTarget)
                {
                    // Speed 30 toward limit 20, needing 57 and having 50: brk = clamp01(10 / 2 *
                    // (1 − 50 / 57)) ≈ 0.61, and throttle is cut by the same fraction.
                    float brk = Mathf.Clamp01(Mathf.Abs((carInputs.GetCarSpeed() - MAXSPEED) / 2.0f) * (1.0f - (distanceToTarget / distanceToBrake)));
                    throttle = Mathf.Clamp01(throttle * (1f - brk));
                    return Mathf.Clamp(brk, 0, mod);
                }
            }
        }

        // Nothing ahead needs braking.
        return 0f;
    }
    /// <summary>
    /// The scan horizon is the distance needed to stop completely, extended to the nearest obstacle
    /// when that is further away.
    /// </summary>
    float GetMaxBrakingDistance()
    {
        float MaxDistanceToBrake = GetBreakingDistance(currentSpeedSqr);

        if (obstaclesInRange.Count > 0 && nearestObstacleIndex != -1 && MaxDistanceToBrake < obstaclesInRange[nearestObstacleIndex].distanceWeight)
        {
            MaxDistanceToBrake = obstaclesInRange[nearestObstacleIndex].distanceWeight;
        }

        return MaxDistanceToBrake;
    }
    /// <summary>
    /// Kinematic distance Δ(v²) / (2c) scaled by AggressivenessOnBrake, plus 0.9 s of travel at
    /// current speed: Δv² 500, c 10, aggressiveness 1.2, speed 30 gives 30 + 27 = 57.
    /// </summary>
    float GetBreakingDistance(float speedSqr)
    {
        return (speedSqr / (2.0f * c)) * AggressivenessOnBrake + 0.9f * GetCarSpeed();
    }
    /// <summary>
    /// Pit-lane version of the braking scan, with the box zone capped at 8 or half the limit.
    /// </summary>
    float GetBrakeOnPits(float MAXSPEED)
    {
        int MAXindex = navigateTWaypoint.currentWaypointPit;
        if (navigateTWaypoint.currentWaypointPit + 1 < IRDSWPManager.waypointsPits.Count)
            MAXSPEED = GetMaxSpeed(navigateTWaypoint.currentWaypointPit + 1, IRDSWPManager.radiusPit[navigateTWaypoint.currentWaypointPit + 1], ref IRDSWPManager.waypointsPits) / 1.1f;
        else
        {
            MAXindex = 1;
            MAXSPEED = GetMaxSpeed(MAXindex, IRDSWPManager.radiusPit[MAXindex], ref IRDSWPManager.waypointsPits) / 1.1f;
        }

        if (overrideMaxSpeed && MAXSPEED > maxSpeedPit || isPitting)
        {
            MAXSPEED = maxSpeedPit;
        }
        // Approaching the box, the limit is at most 8 or half the computed limit, whichever is
        // lower, so the car crawls into it.
        if (!driveThroughPits && (navigateTWaypoint.currentWaypointPit + IRDSWPManager.pitStopSector) >= MyPit && navigateTWaypoint.currentWaypointPit <= MyPit)
        {//Here does the car stop on their pit box
            MAXSPEED = Mathf.Min(8f, MAXSPEED / 2.0f);
        }

        //If the speed is too high and we should brake
        if (carInputs.GetCarSpeed() > MAXSPEED)
        {
            // Over the limit: brake (1 − limit / speed) * 2, e.g. limit 8 at speed 12 gives ≈0.67;
            // ProcessAICore clamps it afterwards.
            return ((1.0f - (MAXSPEED / carInputs.GetCarSpeed())) * 2.0f);
        }
        float distanceToTarget = center.transform.InverseTransformPoint(IRDSWPManager.waypointsPits[MAXindex].position).z;
        float distanceToBrake = currentSpeedSqr / (2.0f * c) * AggressivenessOnBrake + 0.9f * GetCarSpeed();
        float modPits = isExternalCarPhysics ? 1f : ((tireBrakeForce < c) ? c / tireBrakeForce : 1 / (tireBrakeForce / c));

        // A zero limit (service in progress) means full brake within the clamp.
        if (MAXSPEED == 0)
            return Mathf.Clamp(1, 0, modPits);

        if ((carInputs.GetCarSpeed() > MAXSPEED))
        {
            return Mathf.Clamp(Mathf.Clamp01((Mathf.Abs((carInputs.GetCarSpeed() - MAXSPEED) / 2.0f) * distanceToBrake / distanceToTarget)), 0, modPits);
        }

        else if ((carInputs.GetCarSpeed() >= MAXSPEED))
        {
            float brk = Mathf.Clamp(Mathf.Clamp01(Mathf.Abs((carInputs.GetCarSpeed() - maxSpeed[MAXindex]) / 2.0f)), 0, modPits + 0.1f);
            throttle *= (1 - brk);
            return brk;
        }

        // Walks pit waypoints one at a time, stopping at the last, until the target lies beyond
        // the braking distance.
        int waypointCounter = 0;
        while (distanceToTarget < distanceToBrake && waypointCounter < IRDSWPManager.waypointsPits.Count)
        {
            waypointCounter++;

            MAXindex++;

            if (MAXindex >= IRDSWPManager.waypointsPits.Count)
                MAXindex = IRDSWPManager.waypointsPits.Count - 1;
            // Waypoints within pitStopSector of the box take the crawl speed based on pitMaxSpeed.
            if (!driveThroughPits && MAXindex + IRDSWPManager.pitStopSector >= MyPit && MAXindex < MyPit + IRDSWPManager.pitStopSector)
            {//Here does the car stop on their pit box
                MAXSPEED = Mathf.Min(8f, IRDSWPManager.pitMaxSpeed / 2.0f);
            }
            else
                if (overrideMaxSpeed)
            {
                MAXSPEED = IRDSWPManager.pitMaxSpeed;
            }
            else
            {
                MAXSPEED = GetMaxSpeed(MAXindex, IRDSWPManager.radiusPit[MAXindex], ref IRDSWPManager.waypointsPits) / 1.1f;
            }

            distanceToTarget = center.transform.InverseTransformPoint(IRDSWPManager.waypointsPits[MAXindex].position).z;

            if (carInputs.GetCarSpeed() >= MAXSPEED)
            {
                float v2 = MAXSPEED * MAXSPEED;
                float distanceToBreak = GetBreakingDistance(currentSpeedSqr - v2);
                if (distanceToBreak >= distanceToTarget)
                {
                    // Unlike the track scan, the brake grows with the ratio of needed to available
                    // distance, and the clamp applies.
                    float brk = Mathf.Clamp01(Mathf.Abs((carInputs.GetCarSpeed() - MAXSPEED) / 2.0f) * distanceToBreak / distanceToTarget);
                    throttle = Mathf.Clamp01(throttle * (1f - brk));
                    return Mathf.Clamp(brk, 0, modPits);
                }
            }
        }
        return 0f;
    }

    /// <summary>
    /// Gets the steer from the target point.
    /// </summary>
    /// <returns>The steer.</returns>
    /// <param name="targetPoint">Target point.</param>
    float GetSteer(Vector3 targetPoint, int[] o, bool useOvertakes)
    {
        // Steers at a single point by using it as both ends of the segment.
        return GetSteer(targetPoint, targetPoint, o, useOvertakes);
    }

    /// <summary>
    /// Shifts the target segment sideways by the summed offsets, blends along it by the lookahead,
    /// and turns the result into a -1..1 steering value.
    /// </summary>
    float GetSteer(Vector3 targetPoint, Vector3 previousT, int[] o, bool useOvertakes, bool onPits = false)
    {

        // The offset is applied to both ends so the whole path moves parallel to itself.
        Vector3 xOffset = CalculateAISteeringOffset(useOvertakes, o);

        targetPoint += xOffset;
        previousT += xOffset;

        //Transformation from global world targetpoint to local car space
        Vector2 point = GetTargetPointInLocalPosition(targetPoint, previousT, onPits);

        // Light cars steer a little less and heavy ones a little more: mass 1200 gives clamp(1.25)
        // and, with LOOKAHEAD_FACTOR 0.33, 1 + 0.25 * 0.0825 ≈ 1.02.
        float carSpeedFactor = Mathf.Lerp(1, Mathf.Clamp(1500f / mass, .7f, 2f), LOOKAHEAD_FACTOR / 4);
        // The sideways part of the unit vector to the target: point (3, 20) with factor 1.02 gives
        // 3 / 20.22 / 1.02 ≈ 0.145.
        float steerA = point.x / (point.magnitude * carSpeedFactor);
        // While tyres are slipping, steering grows by 1% per call up to double, then falls back 1%
        // per call.
        if (tireSlipRatio)
        {
            steerF += 0.01f;
            if (steerF > 2f) steerF = 2f;
            steerA *= steerF;
        }
        else
        {
            if (steerF > 1.01f)
                steerF -= 0.01f;
            else
                steerF = 1f;
        }
        return steerA;
    }
    /// <summary>
    /// Picks a point on the segment from prev to Point that is lookAheadDistance ahead, and
    /// expresses it relative to the front-wheel midpoint.
    /// </summary>
    Vector2 GetTargetPointInLocalPosition(Vector3 Point, Vector3 prev, bool onPits)
    {
        // In the pit lane, the segment length is the distance between consecutive pit waypoints,
        // and near the box the lookahead is clamped between half and three car lengths.
        if (navigateTWaypoint.onPits)
        {
            int previous = Mathf.Clamp(navigateTWaypoint.currentWaypointPit - 1, 0, IRDSWPManager.waypointsPits.Count - 1);

            float ahead = onPits ? Mathf.Clamp(lookAheadDistance / 3f, halfCarDepth, CarDepth * 3f) : lookAheadDistance;
            // Vector3.Lerp clamps the blend, so once the lookahead passes the segment length the
            // previous point is used.
            Point = Vector3.Lerp(prev, Point, (1f - (Mathf.Abs(ahead + navigateTWaypoint.RelativeWaypointPosition.z) / IRDSWPManager.waypointsPits[previous].InverseTransformPoint(IRDSWPManager.waypointsPits[navigateTWaypoint.currentWaypointPit].position).z)));

        }
        else
            Point = Vector3.Lerp(prev, Point, (1.0f - (Mathf.Abs(lookAheadDistance + navigateTWaypoint.RelativeWaypointPosition.z) / (navigateTWaypoint.SegmentDistanceFromStart[navigateTWaypoint.currentWaypoint] - navigateTWaypoint.SegmentDistanceFromStart[(navigateTWaypoint.currentWaypoint - 1) >= 0 ? (navigateTWaypoint.currentWaypoint - 1) : (navigateTWaypoint.waypoints.Count - 1)]))));

        // Segment 20, lookahead 15, waypoint relative z −10 blends 75% toward the current
        // waypoint. The target is taken at the wheels' own height so slopes do not tilt it.
        Vector3 relativePos = wheelsCenter.transform.InverseTransformPoint(Point.x, wheelsCenter.transform.position.y, Point.z);// We need something to steer without the steer wheels to make another transformation

        // The navigator's current waypoint marker is moved to the blended point, so anything
        // reading it sees the actual aim point.
        navigateTWaypoint.CurrentWaypointTransform.position = Point;

        Vector2 point = new Vector2(relativePos.x, relativePos.z);
        Debug.DrawLine(wheelsCenter.transform.position, wheelsCenter.transform.TransformPoint(new Vector3(point.x, relativePos.y, point.y)), Color.green);
        return point;
    }
    /// <summary>
    /// Returns the combined lateral shift along the current waypoint's right vector.
    /// </summary>
    Vector3 CalculateAISteeringOffset(bool useOvertakes, int[] o)
    {
        float Xoffset = 0.0f;

        if (useOvertakes)
        {
            // Evaluated left to right: AvoidObstacles relaxes the global clamps first, and
            // GetSteerCorrection subtracts the overtake and side offsets already updated by the
            // earlier terms.
            Xoffset = AvoidObstacles(o) + OpponentOvertake(o) * overtakeFactor + SteerFilterSCollition(o[1]) * collisionSideFactor + GetSteerCorrection() + SteerSideFilter() * sideAvoidingFactor + ExternalSteerOffset;
            // Clamped to the global bounds, which stay effectively unlimited unless obstacle
            // avoidance narrows them.
            Xoffset = Mathf.Clamp(Xoffset, globalClampL, globalClampR);
        }
        else
        {
            // Cop chasing and lock-on steer with no offsets, and the off-track offset is cleared
            // so it cannot pull the car later.
            Xoffset = 0f;
            offTrackOffsetX = 0;
        }

        Vector3 steerDirection = navigateTWaypoint.onPits ? IRDSWPManager.waypointsPits[navigateTWaypoint.currentWaypointPit].transform.right : navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypoint].transform.right;
        return steerDirection * Xoffset;
    }
    /// <summary>
    /// Off-track recovery offset: it tracks the car's real position while airborne or before the
    /// start, and otherwise eases back toward the line.
    /// </summary>
    float GetSteerCorrection()
    {
        // The pit lane keeps the stored value so it can ease out in SteeringCalculation.
        if (navigateTWaypoint.onPits)
            return offTrackOffsetX;
        if (IRDSStatistics.canRace || rollingStart)
        {
            // With all tyres in the air, it is set so the summed offsets equal the car's actual
            // lateral position, preventing a sudden steer on landing.
            if (carInputs.allTiresOffGround)
                offTrackOffsetX = NavigateTWaypoints.waypoints[NavigateTWaypoints.currentWaypointS].InverseTransformPoint(myTransform.position).x -
                overtakeOffsetX - oppSideCollisionOffsetX - trackSidesOffsetX;

            // Once on track and within 0.02 of the line it snaps to 0; otherwise it moves
            // backToLineIncrement per call toward overtakeOffsetIncrementMin.
            if (OnTrack && Mathf.Abs(offTrackOffsetX / 2) < 0.01f)
                offTrackOffsetX = 0f;
            else
            if (offTrackOffsetX > overtakeOffsetIncrementMin)
            {
                if (IRDSStatistics.canRace || rollingStart)
                    offTrackOffsetX -= backToLineIncrement;
            }
            else
            if (offTrackOffsetX < overtakeOffsetIncrementMin && (IRDSStatistics.canRace || rollingStart))
            {
                offTrackOffsetX += backToLineIncrement;
            }
        }
        else
        {
            // Before the start, the car holds its current lateral position instead of aiming at
            // the racing line.
            offTrackOffsetX = NavigateTWaypoints.waypoints[NavigateTWaypoints.currentWaypointS].InverseTransformPoint(myTransform.position).x;
        }

        // Off track, the other offsets are dropped so recovery alone steers back.
        if (!OnTrack)
        {
            overtakeOffsetX = 0f;
            oppSideCollisionOffsetX = 0f;
            trackSidesOffsetX = 0f;
        }
        return offTrackOffsetX;
    }

    /// <summary>
    /// Lookahead grows with speed squared up to top speed: LookAheadConst 10, speed 30, top 60 and
    /// factor 0.33 give 10 + 30 * 0.33 * 0.5 ≈ 14.95.
    /// </summary>
    public float GetLookahead()
    {
        float _carSpeed = carInputs.GetCarSpeed();
        return LookAheadConst + _carSpeed * LOOKAHEAD_FACTOR * Mathf.Clamp((_carSpeed / carInputs.GetTopSpeed()), 0.1f, 1f);
    }

    /// <summary>
    /// Raises brake and cuts throttle when the nearest opponent ahead on a collision course is
    /// within the stopping distance.
    /// </summary>
    float CollisionPreventBrakeFilter(float brake, int[] o)
    {
        if (opponentsQty > 0)
        {
            // A cop whose target is just behind, off its nose and slower, or that has been told to
            // hit the brakes, brakes fully for one step so the target runs into it.
            if (o[2] != -1 && copMode && !OpponentsVar[o[2]].copMode && copTargetBehind && GetCarSpeed() > oppSpeed[o[2]] && OnTrack || copHitBrakes)
            {
                throttle = 0;
                copTargetBehind = false;
                copHitBrakes = false;
                unstuckTimer = 0;
                return 1;
            }
            else
                copTargetBehind = false;
            if (o[0] != -1)
            {

                // Cops and their targets do not brake for each other; a cop closing on a non-cop
                // just keeps its brake.
                if (copMode && waypointscharged.copModeActive && !OpponentsVar[o[0]].copMode || (!copMode && waypointscharged.copModeActive && OpponentsVar[o[0]].copMode))
                {
                    return brake;
                }

            }

            if (o[0] != -1)
            {
                // Stopping from current speed down to the opponent's speed with deceleration c + d
                // v²: distance = −ln((c + d vo²) / (c + d v²)) / (2d) + LENGTH_MARGIN. c 10, d
                // 0.001, 30 to 20 gives ≈23.5 + 2.
                if (!waypointscharged.copModeActive || OpponentsVar[o[0]].copMode || !copMode)
                {
                    //o[0] is the index of the closest opponent in front
                    float oSqr = OpponentsVar[o[0]].currentSpeedSqr;
                    //the speed of that opponent

                    float oSpeed = OpponentsVar[o[0]].carInputs.GetCarSpeed();

                    // In the pit lane with an override, the opponent's speed squared is divided by
                    // 3, so cars keep more distance.
                    if (navigateTWaypoint.onPits && overrideMaxSpeed)
                        oSqr /= 3.0f;
                    //in order to stop within the front distance of the opponent, it needs to get in contact with the sum of both speeds.
                    float distanceToStop = -Mathf.Log((c + (oSqr * d)) / (c + currentSpeedSqr * d)) / (2.0f * d) + LENGTH_MARGIN;

                    // Closing fast (more than 10 faster), or approaching a near-stopped car, adds
                    // up to one second of travel: at 40 against 25, 0.5 * 40 = 20.
                    if (GetCarSpeed() - oSpeed > 10 || (oSpeed < 10 && GetCarSpeed() > 1))
                        distanceToStop += Mathf.Clamp01(GetCarSpeed() / 80) * GetCarSpeed();

                    //if we are reducing pit box speed, this will prevent driving very close to the opponents.
                    if (navigateTWaypoint.onPits && !OpponentsVar[o[0]].isPitting)
                        distanceToStop +=
                                Mathf.Lerp(CarDepth * 3.0f,
                                           CarDepth,
                                           oSpeed / Mathf.Max(1, GetCarSpeed()) - Mathf.Clamp((2.0f / Mathf.Max(1, GetCarSpeed())), 0, 0.5f));

                    //if this is true, then the the opponent is in distance
                    if (distanceToStop >= frontDistance[o[0]])
                    {
                        // The weight grows as the gap shrinks relative to the stopping distance,
                        // and doubles when a crawling car is ahead while this one is fast.
                        float speedWeight = (1f - (frontDistance[o[0]] / distanceToStop)) + (GetCarSpeed() / oSpeed == 0f ? 1f : oSpeed);
                        if (OpponentsVar[o[0]].GetCarSpeed() < 5f && GetCarSpeed() > 10f)
                            speedWeight *= 2f;
                        // Throttle is divided by ten times the weight even when the brake is not
                        // raised.
                        throttle = Mathf.Clamp01(throttle * (1f / (speedWeight * 10)));

                        // If closing slower than 5, only throttle is reduced; the path brake is
                        // kept.
                        if (GetCarSpeed() - oSpeed < 5) return brake;

                        if (brake > speedWeight)
                            speedWeight = brake;

                        // The brake is clamped to the same c / tireBrakeForce ratio the path
                        // braking uses.
                        float mod = tireBrakeForce < c ? c / tireBrakeForce : 1 / (tireBrakeForce / c);
                        return Mathf.Clamp(speedWeight, 0, mod);

                    }
                }

            }

        }
        return brake;
    }

    /// <summary>
    /// Refreshes each opponent's state and returns three indices: nearest colliding car ahead,
    /// nearest car alongside, and the best car to pass; each is -1 if none.
    /// </summary>
    int[] GetOpponentsAvoidance()
    {
        int[] r = { -1, -1, -1 };
        float minFrontDistance = float.MaxValue, minSideDistance = float.MaxValue, pdiv = 0, minpDiv = float.MaxValue;
        float distF = 0f;
        float distS;
        // Cops patrol by default; CheckOpponentState switches patrol off and the siren on when a
        // non-cop is in range.
        if (copMode)
        {
            copPatrolMode = true;
        }
        else
        {
            copPatrolMode = false;
            carInputs.activatePoliceSiren = false;
        }

        if (opponentsQty != 0)
        {
            for (int i = 0; i < OpponentsVar.Count; i++)
            {
                CheckOpponentState(i);

                // When both cars are in the pit lane, the lane is judged by geometry: a car within
                // 100 ahead, inside the combined width plus 1 and within 60 degrees, counts as in
                // front and colliding, which also resets stuck time.
                if (waypointscharged.pitsActive && navigateTWaypoint.onPits && OpponentsVar[i].navigateTWaypoint.onPits)
                {
                    Vector3 relativePos = center.transform.InverseTransformPoint(OpponentsVar[i].GetCenter().position);
                    float heading = Mathf.Abs(Mathf.Atan2(relativePos.x, relativePos.z) * Mathf.Rad2Deg);
                    frontDistance[i] = relativePos.z;
                    float colWidth = halfCarWidth + OpponentsVar[i].halfCarWidth + 1;

                    if ((heading < 60 && Mathf.Abs(relativePos.x) < colWidth) || frontDistance[i] < CarDepth + 10)
                    {
                        if (frontDistance[i] > 0 && frontDistance[i] < 100 && Mathf.Abs(relativePos.x) < colWidth)
                        {
                            opponentInFront[i] = true;
                            opponentColl[i] = true;
                            unstuckTimer = 0;
                        }
                        else
                        {
                            opponentInFront[i] = false;
                            opponentColl[i] = false;
                        }
                    }
                    else
                    {
                        opponentInFront[i] = false;
                        opponentColl[i] = false;
                    }
                }
                else
                {
                    // On the way into the pits, cars on track no longer count as in front.
                    if (navigateTWaypoint.currentWaypointPit > 0 && navigateTWaypoint.GoPits)
                    {
                        opponentInFront[i] = false;
                    }
                }

                // The nearest colliding car ahead is the one with the smallest frontDistance.
                if (opponentInFront[i] && opponentColl[i])
                {
                    distF = frontDistance[i];
                    if (distF < minFrontDistance)
                    {
                        minFrontDistance = distF;
                        r[0] = i;
                    }
                }
                // The nearest car alongside is picked by the smallest absolute lateral gap.
                if (opponentInRight[i] || opponentInLeft[i])
                {
                    distS = Mathf.Abs(catchdist[i]);
                    if (distS < minSideDistance)
                    {
                        minSideDistance = distS;
                        r[1] = i;
                    }
                }
                //OpponentStuff
                if (opponentInFront[i] && overTakeOP[i] && !yellowFlag)
                {//If is an opponent in front of this car


                    // Pass score = opponent speed / (own speed + 1) * gap; the lowest wins, so
                    // slow, close cars are chosen first. A stopped car uses 0.001 to keep the
                    // score positive.
                    float div = oppSpeed[i] != 0 ? oppSpeed[i] : 0.001f;
                    pdiv = div / (carInputs.GetCarSpeed() + 1) * frontDistance[i];
                    if (pdiv < minpDiv)
                    {
                        minpDiv = pdiv;
                        r[2] = i;
                        opponentToOvertake = true;
                    }
                }

                // Under blue flag, or as a cop, cars flagged for passing but not ahead are also
                // scored, provided they are a lap ahead (or this car is a cop).
                if (blueFlag || (copMode && !OpponentsVar[i].copMode))
                {
                    if (!opponentInFront[i] && overTakeOP[i])
                    {//if there is no opp in front, but the opp needs to be overtaken
                        // Here the score is inverted, own speed / theirs * gap, and a cop on track
                        // marks its target as behind.
                        if (NavigateTWaypoints.Lap < OpponentsVar[i].NavigateTWaypoints.Lap || copMode)
                        {//If the opponent is is a lap behind of this car
                            float mul = (GetCarSpeed() + 1f);
                            float div = oppSpeed[i] != 0 ? oppSpeed[i] : 0.001f;
                            pdiv = mul / div * frontDistance[i];
                            if (pdiv < minpDiv)
                            {
                                minpDiv = pdiv;
                                r[2] = i;
                                opponentToOvertake = true;
                                copTargetBehind = copMode && OnTrack;
                            }
                        }
                    }
                }
            }
        }

        return r;
    }
    /// <summary>
    /// Same stopping-distance test as CollisionPreventBrakeFilter, for the nearest obstacle on a
    /// collision course, using the obstacle's forward speed.
    /// </summary>
    float GetObstacleCollisionPrevent(float brake)
    {
        if (obstaclesInRange.Count > 0 && nearestCollObstacleIndex != -1)
        {
            if (obstaclesInRange[nearestCollObstacleIndex].coll)
            {
                // Speed.z is the obstacle's forward speed, used as the speed to slow down to.
                float oSpeed = obstaclesInRange[nearestCollObstacleIndex].vars.Speed.z;
                float oSqr = oSpeed * oSpeed;
                //the speed of that opponent
                //in order to stop within the front distance of the opponent, it needs to get in contact with the sum of both speeds.
                float distanceToStop = -Mathf.Log((c + (oSqr * d)) / (c + currentSpeedSqr * d)) / (2.0f * d) + LENGTH_MARGIN;

                //if this is true, then the the opponent is in distance
                if (distanceToStop >= obstaclesInRange[nearestCollObstacleIndex].distanceWeight)
                {
                    float speedWeight = (1f - (obstaclesInRange[nearestCollObstacleIndex].distanceWeight / distanceToStop));
                    throttle = Mathf.Clamp01(throttle * (1f / (speedWeight * 10)));

                    if (brake > speedWeight)
                        speedWeight = brake;

                    float mod = tireBrakeForce < c ? c / tireBrakeForce : 1 / (tireBrakeForce / c);
                    return Mathf.Clamp(speedWeight, 0, mod);
                }
            }

        }

        return brake;
    }

    /// <summary>
    /// Rebuilt from scratch every step: CheckObstacleState fills the list and picks the nearest
    /// ahead, then MergeObstacles groups neighbours around it.
    /// </summary>
    void ProcessObstacleAvoidance()
    {

        obstaclesInRange.Clear();

        CheckObstacleState();

        MergeObstacles();

    }

    /// <summary>
    /// Finds the nearest colliding and nearest side obstacles, and widens the nearest obstacle's
    /// extent with neighbours close enough that the car cannot fit between them.
    /// </summary>
    void MergeObstacles()
    {
        if (obstaclesInRange.Count == 0)
            return;
        // The nearest obstacle's group links are cleared before being rebuilt from this step's
        // list.
        if (nearestObstacleIndex != -1)
        {
            IRDSobstaclesInRange t = obstaclesInRange[nearestObstacleIndex];
            t.obstacleToLeftIndex = -1;
            t.obstacleToRightIndex = -1;
            t.leftMostObstacleDinstance = 0f;
            t.rightMostObstacleDinstance = 0f;
            obstaclesInRange[nearestObstacleIndex] = t;

        }
        float minFrontDistance = float.MaxValue, minSideDistance = float.MaxValue;

        // Colliding obstacles are ranked by distanceWeight and side obstacles by sideWeight.
        nearestSideObstacleIndex = nearestCollObstacleIndex = -1;
        for (int i = 0; i < obstaclesInRange.Count; i++)
        {
            if (obstaclesInRange[i].coll && obstaclesInRange[i].distanceWeight < minFrontDistance)
            {//If is an obstacle in front of this car
                minFrontDistance = obstaclesInRange[i].distanceWeight;
                nearestCollObstacleIndex = i;
            }

            if (obstaclesInRange[i].inLeft || obstaclesInRange[i].inRight)
            {
                if (obstaclesInRange[i].sideWeight < minSideDistance)
                {
                    minSideDistance = obstaclesInRange[i].sideWeight;
                    nearestSideObstacleIndex = i;
                }

            }
            // Neighbours count when the depth gap is under two car depths and the width gap is
            // under one car width plus sideMargin.
            if (i != nearestObstacleIndex && nearestObstacleIndex != -1)
            {
                bool behind = obstaclesInRange[nearestObstacleIndex].obstacleDistance.z - obstaclesInRange[i].obstacleDistance.z < 0;
                bool onLeft = (obstaclesInRange[nearestObstacleIndex].obstacleDistance.x - obstaclesInRange[i].obstacleDistance.x) > 0;

                int leftObstacleIndex = (obstaclesInRange[nearestObstacleIndex].obstacleToLeftIndex != -1 ? obstaclesInRange[nearestObstacleIndex].obstacleToLeftIndex : nearestObstacleIndex);
                int rightObstacleIndex = (obstaclesInRange[nearestObstacleIndex].obstacleToRightIndex != -1 ? obstaclesInRange[nearestObstacleIndex].obstacleToRightIndex : nearestObstacleIndex);
                // Gaps are measured between facing edges: each centre is moved by half its depth
                // or width toward the other.
                float centreDepthDif = obstaclesInRange[i].obstacleDistance.z + (behind ? 1 : -1) * obstaclesInRange[i].depth / 2f -
                    (obstaclesInRange[nearestObstacleIndex].obstacleDistance.z - (behind ? -1 : 1) * obstaclesInRange[nearestObstacleIndex].depth / 2f);
                float centreWidthDif = obstaclesInRange[i].obstacleDistance.x + (onLeft ? 1 : -1) * obstaclesInRange[i].width / 2f -
                    ((onLeft ? -1 : 1) * obstaclesInRange[onLeft ? leftObstacleIndex : rightObstacleIndex].obstacleDistance.x + obstaclesInRange[onLeft ? leftObstacleIndex : rightObstacleIndex].width / 2f);

                // The leftmost and rightmost edges reached by grouped neighbours are stored on the
                // nearest obstacle, along with their indices.
                if (centreDepthDif < CarDepth * 2 && centreWidthDif < CarWidth + sideMargin)
                {
                    IRDSobstaclesInRange t = obstaclesInRange[nearestObstacleIndex];
                    if (onLeft)
                    {
                        float val = obstaclesInRange[i].obstacleDistance.x - obstaclesInRange[i].width / 2f;
                        if (obstaclesInRange[nearestObstacleIndex].leftMostObstacleDinstance > val)
                        {
                            t.leftMostObstacleDinstance = val;
                            Debug.DrawLine(myTransform.position, myTransform.position + myTransform.right * t.leftMostObstacleDinstance, Color.red);
                            t.obstacleToLeftIndex = i;
                        }

                    }
                    else
                    {
                        float val = obstaclesInRange[i].obstacleDistance.x + obstaclesInRange[i].width / 2f;
                        if (obstaclesInRange[nearestObstacleIndex].rightMostObstacleDinstance < val)
                        {
                            t.rightMostObstacleDinstance = val;
                            Debug.DrawLine(myTransform.position, myTransform.position + myTransform.right * t.rightMostObstacleDinstance, Color.yellow);
                            t.obstacleToRightIndex = i;
                        }
                    }

                    obstaclesInRange[nearestObstacleIndex] = t;

                }

            }
        }
    }
    /// <summary>
    /// Converts each tracked obstacle into an IRDSobstaclesInRange entry in the car's centre frame,
    /// with front, side and collision flags, and picks the nearest ahead.
    /// </summary>
    void CheckObstacleState()
    {
        float minFrontDistance = float.MaxValue, minSideDistance = float.MaxValue;

        nearestObstacleIndex = -1;

        // Entries are added in the same order as obstacleVars, so indices match this step only.
        for (int i = 0; i < obstacleVars.Count; i++)
        {
            IRDSobstaclesInRange t = new IRDSobstaclesInRange();
            t.vars = obstacleVars[i];

            t.obstacleDistance = center.transform.InverseTransformPoint(t.vars.Center.position);


            // Signed distance: its magnitude is the full distance and its sign says ahead or
            // behind.
            float distF = t.obstacleDistance.magnitude * Mathf.Sign(t.obstacleDistance.z);
            float distS = Mathf.Abs(t.obstacleDistance.x);

            //used to detect if it will hit the obstacle
            Vector3 carCenter = Extensions.RotateAroundPoint(t.obstacleDistance, Vector3.zero, Quaternion.Euler(0, -steering * maxSteerLock, 0));
            // Half the car's width plus half the obstacle's width; the obstacle's width is filled
            // in further down.
            float colWidth = halfCarWidth + t.width / 2f;

            // The nearest must be ahead by more than half a car length and beat the current best
            // on both distance and lateral gap.
            if (t.obstacleDistance.z > halfCarDepth && distF < minFrontDistance && distS < minSideDistance)
            {
                minFrontDistance = distF;
                minSideDistance = distS;
                nearestObstacleIndex = i;
            }

            t.distanceWeight = distF;
            // Projected footprint: a parallel obstacle (dot 1) shows its width across and its
            // depth along; a perpendicular one swaps them.
            float ab = Mathf.Abs(Vector3.Dot(myTransform.forward, t.vars.MyTransform.forward));
            t.width = Mathf.Abs(t.vars.CarWidth * ab + t.vars.CarDepth * (1.0f - ab));
            t.depth = Mathf.Abs(t.vars.CarDepth * ab + t.vars.CarWidth * (1.0f - ab));
            // Ahead of the rear half of the car: in front when still beyond the combined half
            // depths, otherwise alongside until it is two combined depths behind.
            if (distF > -halfCarDepth)
            {//If this is an obstacle in front of this car
                float depthCombined = t.vars.CarDepth / 2f + halfCarDepth;

                t.sideWeight = t.obstacleDistance.x;
                distF -= depthCombined;

                if (distF >= -halfCarDepth)
                {
                    t.inFront = true;
                    t.freeSpaceOnLeft = true;
                    t.freeSpaceOnRight = true;


                    // The obstacle position is rotated by the current steering angle; if it then
                    // falls within the combined half widths, the car is on course to hit it.
                    if (Mathf.Abs(carCenter.x) < colWidth)
                    {//will hit the obstacle?
                        if (t.obstacleDistance.z > 0)
                        {
                            t.coll = true;
                        }
                    }
                }
                else
                {
                    // Passed by more than twice the combined depth means the obstacle is cleared.
                    if (distF < -depthCombined * 2)
                    {//We are away enough to be considered avoided
                        t.coll = false;
                        t.inFront = false;
                        t.freeSpaceOnLeft = false;
                        t.freeSpaceOnRight = false;
                    }
                    else
                    {
                        if (t.sideWeight < 0)
                        {//The obstacle is in the left side
                            t.inLeft = true;
                            t.inRight = false;
                        }
                        else if (t.sideWeight > 0)
                        {//The ostable is in the right side
                            t.inLeft = false;
                            t.inRight = true;
                        }
                    }
                }
            }
            else
            {//if not
                t.coll = false;
                t.inLeft = false;
                t.inRight = false;
                t.inFront = false;
                t.freeSpaceOnLeft = false;
                t.freeSpaceOnRight = false;
            }

            obstaclesInRange.Add(t);
        }
    }
    /// <summary>
    /// Refreshes opponent i's flags: gap along the lap, passing intent, collision course and side
    /// position. It clears the sound flags first so they reflect only this step.
    /// </summary>
    void CheckOpponentState(int i)
    {//Check if this opponent is in conditions of being in front, or has been passed
        // All flags are cleared first, and each return below leaves only what was set before it.
        opponentColl[i] = false;
        opponentInLeft[i] = false;
        opponentInRight[i] = false;
        opponentInFront[i] = false;
        if (!isExternalCarPhysics)
        {
            carInputs.soundController.avoidingLeft = false;
            carInputs.soundController.avoidingRight = false;
            carInputs.soundController.avoiding = false;
            carInputs.soundController.overtaking = false;
            carInputs.soundController.overtakingLeft = false;
            carInputs.soundController.overtakingRight = false;
        }
        // Passing intent is held for 2 s after it was last set, then cleared.
        float lastOvertake = Time.time - lastOvertakeTime[i];
        if (lastOvertake > 2)
            overTakeOP[i] = false;

        // An opponent without a center marker (Start not run yet) is skipped.
        if (OpponentsVar[i].GetCenter() == null)
        {
            Debug.Log("Null center");
            return;
        }

        Vector3 relativePos = center.transform.InverseTransformPoint(OpponentsVar[i].GetCenter().position);
        float distF = relativePos.magnitude * Mathf.Sign(relativePos.z);

        // Gap from the lap distances of both cars, considering the lap-wrap alternative and taking
        // the smaller result; myDistance 150 against 100 gives +50.
        if (NavigateTWaypoints.currentWaypointS < OpponentsVar[i].NavigateTWaypoints.currentWaypointS)
        {
            float relativeSpace = -OpponentsVar[i].myDistance + myDistance;
            //loop around case
            float absoluteSpace = -myDistance + (NavigateTWaypoints.LapLength + OpponentsVar[i].myDistance);
            if (absoluteSpace < relativeSpace)
            {
                frontDistance[i] = -absoluteSpace;
            }
            else
            {
                frontDistance[i] = relativeSpace;
            }
        }
        else
        {
            // With myDistance 100 against 150, the path above gives −50.
            float relativeSpace = NavigateTWaypoints.LapLength + myDistance - OpponentsVar[i].myDistance;
            //loop around case
            float absoluteSpace = -myDistance + OpponentsVar[i].myDistance;
            if (absoluteSpace < relativeSpace)
            {
                frontDistance[i] = -absoluteSpace;
            }
            else
            {
                frontDistance[i] = relativeSpace;
            }
        }

        // On a different track, or off track, the straight-line signed distance is used instead.
        if (NavigateTWaypoints.currentTrack != OpponentsVar[i].NavigateTWaypoints.currentTrack || !OnTrack)
        {
            frontDistance[i] = distF;
        }

        // Outside the front and back range, the opponent is left with all flags cleared.
        if (distF > frontCollDist || distF < -backCollDist)
            return;


        if (frontDistance[i] > -backCollDist && frontDistance[i] < frontCollDist)
        {
            // A cop sees a non-cop in range: patrol stops and the siren starts.
            if (copMode && !OpponentsVar[i].copMode)
            {
                copPatrolMode = false;
                carInputs.activatePoliceSiren = true;
            }
            float depthCombined = OpponentsVar[i].CarDepth / 2f + halfCarDepth;
            Vector3 dirVector = relativePos.normalized;
            sidedist[i] = relativePos.x;
            oppSpeed[i] = OpponentsVar[i].carInputs.GetCarSpeed();

            frontDistance[i] -= depthCombined;
            width[i] = OpponentsVar[i].GetCalculatedWidth();
            float colWidth = halfCarWidth + width[i] / 2f;

            // Speed advantage over the opponent plus overtakeSpeedDiference, at least 1.5; it
            // scales the closing margins below.
            float speedMargin = Mathf.Clamp(GetCarSpeed() - (oppSpeed[i] + overtakeSpeedDiference), 1.5f, float.MaxValue);
            // Distance to shed the speed difference at deceleration c, plus margin times
            // advantage; dragCoefSpeedAdapted scales it by the advantage clamped to 0..1.
            float dragCoef = ((currentSpeedSqr - oppSpeed[i] * oppSpeed[i]) / (2f * c) + LENGTH_MARGIN * speedMargin);
            float dragCoefSpeedAdapted = dragCoef * Mathf.Clamp01(speedMargin);
            // At low own speed, a fixed 20 is used so cars queue at a distance.
            float tsfMarginCoef = GetCarSpeed() < 5 ? 20 : LENGTH_MARGIN * Mathf.Max(1.5f, speedMargin);
            // An opponent slower than 2 counts as 0; otherwise its speed plus the required
            // advantage.
            float oSpd = oppSpeed[i] < 2 ? 0 : oppSpeed[i] + overtakeSpeedDiference;
            // The opponent counts as at its limit when its speed is at or below its waypoint's
            // corner speed (1 in the pits).
            bool oMaxSpd = oppSpeed[i] <= (OpponentsVar[i].navigateTWaypoint.onPits ? 1 : maxSpeed[OpponentsVar[i].navigateTWaypoint.currentWaypointS]);
            // In front and within either closing margin, and either slower, or this car is easing
            // off below its limit, or the opponent is at its limit.
            if (frontDistance[i] > 0 && (frontDistance[i] < dragCoefSpeedAdapted || frontDistance[i] < tsfMarginCoef) && (oSpd <= carInputs.GetCarSpeed() ||
                 (carInputs.inputTorque < 0.9f && GetMaxSpeed() > GetCarSpeed()) || oMaxSpd))
            {//If is an opponent in front of this car
                // Passing is allowed only 10 s after the lap timer started, after lap one, or
                // against a human car.
                if (Time.time - startTime > 10 || NavigateTWaypoints.Lap > 1 || OpponentsVar[i].carInputs.carPilot)
                {
                    overTakeOP[i] = true;
                    if (!isExternalCarPhysics)
                        carInputs.soundController.overtaking = true;
                }

                opponentInFront[i] = true;
                // The lateral gap at this moment is kept as catchdist for the side filters.
                lastOvertakeTime[i] = Time.time;
                catchdist[i] = sidedist[i];
            }
            else
            {
                if (lastOvertake > 2)
                {
                    overTakeOP[i] = false;
                    if (!isExternalCarPhysics)
                        carInputs.soundController.overtaking = false;

                }
                opponentInFront[i] = false;
            }



            // Not yet passed: check whether the current steering leads into it.
            if (frontDistance[i] >= -halfCarDepth)
            {//If has not passed and is in front or 
                opponentInFront[i] = true;
                // Same steering-rotated test as for obstacles, using the combined half widths.
                Vector3 carCenter = Extensions.RotateAroundPoint(relativePos, Vector3.zero, Quaternion.Euler(0, -steering * maxSteerLock, 0));

                if (dirVector.z > 0 && Mathf.Abs(carCenter.x) < colWidth)
                {//If is going to crash

                    frontDistance[i] = distF - depthCombined;
                    opponentColl[i] = true;
                    // Closer than three LENGTH_MARGINs on a collision course: the car commits to
                    // passing and stops evaluating.
                    float fdiv = LENGTH_MARGIN * 3;
                    if (frontDistance[i] < fdiv)
                    {
                        if (!isExternalCarPhysics)
                            carInputs.soundController.overtaking = true;
                        overTakeOP[i] = true;
                        lastOvertakeTime[i] = Time.time;
                        return;
                    }
                }
                else
                {
                    opponentColl[i] = false;
                    if (lastOvertake > 2)
                    {
                        overTakeOP[i] = false;
                        return;
                    }

                }

            }
            else
            {
                // More than two combined depths behind counts as passed, but the passing flag
                // stays set until its 2 s hold runs out.
                if (frontDistance[i] < -depthCombined * 2)
                {
                    opponentColl[i] = false;
                    overTakeOP[i] = true;
                    opponentInFront[i] = false;
                    return;
                }
                // Alongside: the lateral direction decides left or right, and the sound controller
                // is told to avoid toward the other side.
                overTakeOP[i] = true;
                catchdist[i] = sidedist[i];
                sidedist[i] = dirVector.x;
                if (sidedist[i] < 0)//If the car is in our left
                {
                    if (!isExternalCarPhysics)
                    {
                        carInputs.soundController.avoidingRight = true;
                        carInputs.soundController.avoiding = true;
                    }
                    opponentInLeft[i] = true;
                    opponentInRight[i] = false;
                }
                else if (sidedist[i] > 0)//If the car is in our right
                {
                    if (!isExternalCarPhysics)
                    {
                        carInputs.soundController.avoidingLeft = true;
                        carInputs.soundController.avoiding = true;
                    }
                    opponentInLeft[i] = false;
                    opponentInRight[i] = true;
                }
            }
        }
        else
        {//If is not any of the above, it means that this car have been overcome safely
            opponentColl[i] = false;
            opponentInLeft[i] = false;
            opponentInRight[i] = false;
            opponentInFront[i] = false;
            if (lastOvertake > 2)
            {
                if (!isExternalCarPhysics)
                    carInputs.soundController.overtaking = false;
                overTakeOP[i] = false;
            }
        }
    }
    /// <summary>
    /// Filters the side collition for other cars.
    /// </summary>
    /// <returns>The side collition.</returns>
    float SteerFilterSCollition(int o)
    {
        // Side-contact offset: moves away from a car alongside when the gap is small or the paths
        // converge, if there is room to the track edge, and decays otherwise.
        if (opponentsQty != 0)
        {
            if (o != -1 && (IRDSStatistics.canRace || rollingStart))
            {
                // left and right are the edge markers' x positions relative to the navigator's
                // waypoints; curMargin is the clearance the car needs to an edge.
                float left = navigateTWaypoint.relativeLWPosition.x; float right = navigateTWaypoint.relativeRWPosition.x;
                float curMargin = sideMargin + halfCarWidth;
                float combinedW = halfCarWidth + width[o] / 2f;
                // catchdist becomes the gap between the two cars' sides, never negative.
                catchdist[o] = Mathf.Clamp(Mathf.Abs(catchdist[o]) - combinedW, 0, float.MaxValue);
                // Step size grows as the gap shrinks (SIDE_MARGIN / gap) within the min and max; a
                // zero gap gives the max.
                float st = Mathf.Clamp(overtakeOffsetIncrement * Mathf.Abs(SIDE_MARGIN / catchdist[o]), overtakeOffsetIncrementMin, overtakeOffsetIncrementMax);


                // The y of the cross product of both velocities shows whether the cars' paths are
                // turning toward each other; beyond ±5 the push happens even with a wider gap.
                float colDir = Vector3.Cross(myBody.velocity, OpponentsVar[o].myBody.velocity).y;

                // Normal cars, or any car when cop mode is off, move away from the other car.
                if (!copMode || !waypointscharged.copModeActive || OpponentsVar[o].copMode)
                {
                    if (opponentInRight[o])
                    {
                        if (catchdist[o] < SIDE_MARGIN || colDir < -5)
                            if (left > curMargin && navigateTWaypoint.RelativeWaypointPositionLeftOnCar.x > curMargin)
                            {
                                oppSideCollisionOffsetX -= st;
                            }

                    }
                    if (opponentInLeft[o])
                    {
                        if (catchdist[o] < SIDE_MARGIN || colDir > 5)
                            if (right < -curMargin && navigateTWaypoint.RelativeWaypointPositionRightOnCar.x < -curMargin)
                            {
                                oppSideCollisionOffsetX += st;
                            }

                    }
                }
                else if (copMode && waypointscharged.copModeActive && !OpponentsVar[o].copMode)
                {
                    // A cop moves toward its non-cop target instead, scaled by
                    // copAgressivenessMultiplier, to bump it.
                    if (opponentInRight[o])
                    {
                        oppSideCollisionOffsetX += st * copAgressivenessMultiplier;
                    }
                    else if (opponentInLeft[o])
                    {
                        oppSideCollisionOffsetX -= st * copAgressivenessMultiplier;
                    }

                }
            }
            else
            {
                // With no car alongside or before the start, the offset returns by
                // backToLineIncrement per call and snaps to 0 once within one step.
                if (oppSideCollisionOffsetX > backToLineIncrement)
                {
                    oppSideCollisionOffsetX -= backToLineIncrement;
                }
                else if (oppSideCollisionOffsetX < -backToLineIncrement)
                {
                    oppSideCollisionOffsetX += backToLineIncrement;
                }
                else
                {
                    oppSideCollisionOffsetX = 0f;
                }
            }
        }
        else
        {
            oppSideCollisionOffsetX = 0f;
        }

        // Clamped to the navigator's allowed lateral range for this point.
        oppSideCollisionOffsetX = Mathf.Clamp(oppSideCollisionOffsetX, -navigateTWaypoint.clampOffsetL, navigateTWaypoint.clampOffsetR);

        return oppSideCollisionOffsetX;
    }
    /// <summary>
    /// Keeps the car away from the track edges, first using the edge markers at the car and then
    /// those at the target waypoint.
    /// </summary>
    float SteerSideFilter()
    {
        float left = navigateTWaypoint.RelativeWaypointPositionLeftOnCar.x; float right = navigateTWaypoint.RelativeWaypointPositionRightOnCar.x;
        float sideLeft = navigateTWaypoint.relativeLWPosition.x; float sideRight = navigateTWaypoint.relativeRWPosition.x;
        float curMargin = sideMargin + halfCarWidth;
        if (IRDSStatistics.canRace || rollingStart)
        {
            // Too close to the left-at-car marker pushes one way, the right the other; only one
            // edge is handled per call, in this priority.
            if (left < curMargin)
            {
                trackSidesOffsetX += overtakeOffsetIncrement;
            }
            else if (right > -curMargin)
            {
                trackSidesOffsetX -= overtakeOffsetIncrement;
            }
            else if (sideLeft < curMargin)
            {
                trackSidesOffsetX += overtakeOffsetIncrement;
            }
            else if (sideRight > -curMargin)
            {
                trackSidesOffsetX -= overtakeOffsetIncrement;
            }
            else
            {
                // Clear of both edges: decay toward the line by backToLineIncrement.
                if (trackSidesOffsetX > backToLineIncrement)
                {
                    trackSidesOffsetX -= backToLineIncrement;
                }
                else if (trackSidesOffsetX < -backToLineIncrement)
                {
                    trackSidesOffsetX += backToLineIncrement;
                }
                else
                {
                    trackSidesOffsetX = 0f;
                }
            }
        }
        else
        {
            trackSidesOffsetX = 0f;
        }

        trackSidesOffsetX = Mathf.Clamp(trackSidesOffsetX, -navigateTWaypoint.clampOffsetL, navigateTWaypoint.clampOffsetR);

        return trackSidesOffsetX;
    }

    /// <summary>
    /// Sideways push away from an obstacle alongside, built like the side-contact filter but
    /// without the convergence test.
    /// </summary>
    float SteerFilterSideObstacleCollision()
    {
        if (obstaclesInRange.Count != 0)
        {
            if (nearestSideObstacleIndex != -1)
            {
                float left = navigateTWaypoint.relativeLWPosition.x;
                float right = navigateTWaypoint.relativeRWPosition.x;
                float curMargin = sideMargin + halfCarWidth;
                float combinedW = halfCarWidth + obstaclesInRange[nearestSideObstacleIndex].width / 2f;
                // Gap between the sides of the car and the obstacle, never negative.
                float distance = Mathf.Clamp(Mathf.Abs(obstaclesInRange[nearestSideObstacleIndex].sideWeight) - combinedW, 0, float.MaxValue);
                // The step uses the raw centre distance rather than the side gap, within the min
                // and max.
                float st = Mathf.Clamp(overtakeOffsetIncrement * Mathf.Abs(SIDE_MARGIN / Mathf.Abs(obstaclesInRange[nearestSideObstacleIndex].sideWeight)),
                                       overtakeOffsetIncrementMin, overtakeOffsetIncrementMax);

                if (obstaclesInRange[nearestSideObstacleIndex].inRight)
                {
                    // Moves away only when the gap is under SIDE_MARGIN and the car has room to
                    // that edge.
                    if (distance < SIDE_MARGIN) if (left > curMargin && navigateTWaypoint.RelativeWaypointPositionLeftOnCar.x > curMargin)
                        {//If we are in a place where obstacle avoid is needed
                            obstacleSidesAvoidOffset -= st;
                        }

                }
                else if (obstaclesInRange[nearestSideObstacleIndex].inLeft)
                {
                    if (distance < SIDE_MARGIN) if (right < -curMargin && navigateTWaypoint.RelativeWaypointPositionRightOnCar.x < -curMargin)
                        {
                            obstacleSidesAvoidOffset += st;
                        }
                }
            }
            else
            {
                if (obstacleSidesAvoidOffset > backToLineIncrement)
                {
                    obstacleSidesAvoidOffset -= backToLineIncrement;
                }
                else if (obstacleSidesAvoidOffset < -backToLineIncrement)
                {
                    obstacleSidesAvoidOffset += backToLineIncrement;
                }
                else
                {
                    obstacleSidesAvoidOffset = 0f;
                }
            }

        }
        else
        {
            obstacleSidesAvoidOffset = 0f;
        }

        obstacleSidesAvoidOffset = Mathf.Clamp(obstacleSidesAvoidOffset, -navigateTWaypoint.clampOffsetL, navigateTWaypoint.clampOffsetR);
        return obstacleSidesAvoidOffset;
    }


    //this function just detects obstacles that require avoiding
    float AvoidObstacles(int[] o)
    {


        // The global clamps drift back toward the float limits every call.
        globalClampR = Mathf.Lerp(globalClampR, float.MaxValue, Time.deltaTime);
        globalClampL = Mathf.Lerp(globalClampL, float.MinValue, Time.deltaTime);

        // Avoidance works around the nearest obstacle ahead, using the group extent from
        // MergeObstacles and the waypoint recorded during braking.
        if (obstaclesInRange.Count > 0 && nearestObstacleIndex != -1)
        {
            Color c = Color.magenta;
            //draw the cols
            float cw = halfCarWidth, csm = SIDE_MARGIN + cw + cw / 2f;
            bool gcl = false, gcr = false;
            float roomOnLeft = 0f, roomOnRight = 0f, obstacleHalfWidth = obstaclesInRange[nearestObstacleIndex].width / 2.0f;

            // The waypoint index recorded for the obstacle during the braking scan; the
            // navigator's left and right edge tables are looked up with it.
            int fobsID = obstaclesInRange[nearestObstacleIndex].waypointIndex;

            int w0 = navigateTWaypoint.managerCurrentWaypointLeft[fobsID], w1 = navigateTWaypoint.managerCurrentWaypointRight[fobsID];

            // ao is the obstacle's position relative to that waypoint, so ao.x is its offset from
            // the line.
            Vector3 ao = navigateTWaypoint.waypoints[fobsID].InverseTransformPoint(obstaclesInRange[nearestObstacleIndex].vars.MyTransform.position);

            int leftObstacleIndex = obstaclesInRange[nearestObstacleIndex].obstacleToLeftIndex == -1 ? nearestObstacleIndex : obstaclesInRange[nearestObstacleIndex].obstacleToLeftIndex,
                rightObstacleIndex = obstaclesInRange[nearestObstacleIndex].obstacleToRightIndex == -1 ? nearestObstacleIndex : obstaclesInRange[nearestObstacleIndex].obstacleToRightIndex;

            // The group's left member is measured against the right edge and its right member
            // against the left edge.
            Vector3 leftObstaclePos = navigateTWaypoint.waypointsRight[w1].InverseTransformPoint(obstaclesInRange[leftObstacleIndex].vars.MyTransform.position),
                rightObstaclePos = navigateTWaypoint.waypointsLeft[w0].InverseTransformPoint(obstaclesInRange[rightObstacleIndex].vars.MyTransform.position);

            // Acted on only while the group lies between the edges.
            if (rightObstaclePos.x > 0 && leftObstaclePos.x < 0)
            {
                c = Color.yellow;
                float nintersectL = ao.x - obstaclesInRange[leftObstacleIndex].width / 2.0f - sideMargin - CarWidth - SIDE_MARGIN,
                      nintersectR = ao.x + obstaclesInRange[rightObstacleIndex].width / 2.0f + sideMargin + CarWidth + SIDE_MARGIN;

                if (gcl)
                    globalClampL = nintersectR;

                if (gcr)
                    globalClampR = nintersectL;

                // Room between the group's side and each edge after its half width and sideMargin;
                // negative room counts as 0.
                roomOnLeft = Mathf.Abs(Mathf.Clamp(rightObstaclePos.x - (obstacleHalfWidth + sideMargin), 0, float.MaxValue));

                roomOnRight = Mathf.Abs(Mathf.Clamp(leftObstaclePos.x + (obstacleHalfWidth + sideMargin), float.MinValue, 0));

                float margin = 0f;

                // Step size grows as the obstacle gets closer and as speed falls: increment * (100
                // / distance) * 50 / speed, within the min and max.
                margin = Mathf.Clamp(overtakeOffsetIncrement * (100f / obstaclesInRange[nearestObstacleIndex].distanceWeight) * 50f / GetCarSpeed(), overtakeOffsetIncrementMin, overtakeOffsetIncrementMax);


                // An obstacle marked hitObject pulls the offset toward its lateral position,
                // stopping once the offset reaches ao.x − offTrackOffsetX.
                if (obstaclesInRange[nearestObstacleIndex].vars.hitObject)
                {
                    obstacleAvoidOffset += margin * Mathf.Sign(ao.x);
                    if (Mathf.Abs(obstacleAvoidOffset) > Mathf.Abs(ao.x - offTrackOffsetX))
                    {
                        obstacleAvoidOffset = ao.x - offTrackOffsetX;
                    }
                    return obstacleAvoidOffset;
                }

                // wD is the lateral gap between the car's line and the obstacle minus the
                // collision width; sD says which side of the car the obstacle lies on.
                float centerD = ao.x,
                          relativeX = navigateTWaypoint.RelativeWaypointPositionSideways.x,
                          colW = SIDE_MARGIN + cw + obstacleHalfWidth,
                          wD = Mathf.Abs(centerD - relativeX) - colW,
                          sD = centerD - relativeX;

                // Acts when the car's line, or either group member, overlaps within the collision
                // width.
                if (wD < colW || Mathf.Abs(obstaclesInRange[leftObstacleIndex].sideWeight) < colW || Mathf.Abs(obstaclesInRange[rightObstacleIndex].sideWeight) < colW)
                {
                    sD += obstaclesInRange[rightObstacleIndex].sideWeight;
                    c = Color.red;
                    // For sD ≤ 0 the positive direction is tried first, preferring a side with
                    // enough room and no car alongside; a new direction starts with at least the
                    // maximum step.
                    if (sD <= 0 && !gcr)
                    {
                        c = Color.cyan;
                        if (roomOnRight > csm && (o[1] == -1 || !opponentInRight[o[1]]))
                        {
                            if (obstacleAvoidOffset <= 0)
                                obstacleAvoidOffset += margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset += margin;
                        }
                        else if (roomOnLeft > csm && !gcl && (o[1] == -1 || !opponentInLeft[o[1]]))
                        {
                            if (obstacleAvoidOffset >= 0)
                                obstacleAvoidOffset -= margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset -= margin;
                        }
                        else if (roomOnRight > csm)
                        {
                            if (obstacleAvoidOffset <= 0)
                                obstacleAvoidOffset += margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset += margin;
                        }
                        else if (roomOnLeft > csm && !gcl)
                        {
                            if (obstacleAvoidOffset >= 0)
                                obstacleAvoidOffset -= margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset -= margin;
                        }
                    }
                    else if (sD > 0 && !gcl)
                    {
                        // For sD > 0 the same choices are made with the directions reversed.
                        c = Color.white;
                        if (roomOnLeft > csm && (o[1] == -1 || !opponentInLeft[o[1]]))
                        {
                            if (obstacleAvoidOffset >= 0)
                                obstacleAvoidOffset -= margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset -= margin;
                        }
                        else if (roomOnRight > csm && !gcr && (o[1] == -1 || !opponentInRight[o[1]]))
                        {
                            if (obstacleAvoidOffset <= 0)
                                obstacleAvoidOffset += margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset += margin;
                        }
                        else if (roomOnLeft > csm)
                        {
                            if (obstacleAvoidOffset >= 0)
                                obstacleAvoidOffset -= margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset -= margin;
                        }
                        else if (roomOnRight > csm && !gcr)
                        {
                            if (obstacleAvoidOffset <= 0)
                                obstacleAvoidOffset += margin > overtakeOffsetIncrementMax ? margin : overtakeOffsetIncrementMax;
                            else
                                obstacleAvoidOffset += margin;
                        }

                    }
                }
            }
            else
            {
                // With no overlap, the offset decays back toward the line.
                if (obstacleAvoidOffset > backToLineIncrement)
                {
                    obstacleAvoidOffset -= backToLineIncrement;
                }
                else if (obstacleAvoidOffset < -backToLineIncrement)
                {
                    obstacleAvoidOffset += backToLineIncrement;
                }
                else
                {
                    obstacleAvoidOffset = 0f;
                }
            }
            Debug.DrawLine(myTransform.position, obstaclesInRange[nearestObstacleIndex].vars.MyTransform.position, c);
        }
        else
        {
            if (obstacleAvoidOffset > backToLineIncrement)
            {
                obstacleAvoidOffset -= backToLineIncrement;
            }
            else if (obstacleAvoidOffset < -backToLineIncrement)
            {
                obstacleAvoidOffset += backToLineIncrement;
            }
            else
            {
                obstacleAvoidOffset = 0f;
            }
        }
        // Clamped to the navigator's lateral range, then the side-obstacle push is added.
        float cL = -navigateTWaypoint.clampOffsetL, cR = navigateTWaypoint.clampOffsetR;

        obstacleAvoidOffset = Mathf.Clamp(obstacleAvoidOffset, cL, cR);

        return (obstacleAvoidOffset + SteerFilterSideObstacleCollision());
    }

    /// <summary>
    /// Overtaking offset: picks a side of the chosen car that has room and moves toward it step by
    /// step. For cops it also tracks and rams the target.
    /// </summary>
    float OpponentOvertake(int[] o)
    {
        float roomLeftOfOpponent = 0f, roomRightOfOpponent = 0f;
        bool sclamp = false;
        // copHitBrakes is cleared every call and set again below only when the target is right
        // behind.
        this.copHitBrakes = false;
        // A cop follows its target onto a side track: it queues that track before the branch
        // point, or switches at the nearest waypoint before copEntranceWP.
        if (copCurrentTarget != null && copMode)
        {
            if (copCurrentTarget.NavigateTWaypoints.currentTrack != NavigateTWaypoints.currentTrack &&
                copCurrentTarget.NavigateTWaypoints.currentTrack != 0 &&
                NavigateTWaypoints.currentTrack == IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager[copCurrentTarget.NavigateTWaypoints.currentTrack - 1].myMainTrackInitial)
            {
                if (NavigateTWaypoints.currentWaypoint <= IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager[copCurrentTarget.NavigateTWaypoints.currentTrack - 1].mainTrackInitialWaypoint)
                    NavigateTWaypoints.nextTrackPath.Add(copCurrentTarget.NavigateTWaypoints.currentTrack);
                else
                if (NavigateTWaypoints.currentWaypointS <= IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager[copCurrentTarget.NavigateTWaypoints.currentTrack - 1].copEntranceWP)
                {
                    NavigateTWaypoints.SwitchTrack(copCurrentTarget.NavigateTWaypoints.currentTrack, false, IRDSUtility.GetNearestWayppoint(IRDSMonobehaviorSingleton<IRDSManager>.Instance.mainManager[copCurrentTarget.NavigateTWaypoints.currentTrack - 1].waypointsSerialized, myTransform));
                }
            }
            // Squared distance to the target; beyond frontCollDist squared the target is dropped.
            copTargetDist = (copCurrentTarget.transform.position - myTransform.position).sqrMagnitude;

            if (copTargetDist > frontCollDist * frontCollDist)
                copCurrentTarget = null;
        }
        else
        {
            copTargetDist = 0;
            copCurrentTarget = null;
        }

        // Active only when there is a car to pass; otherwise the offset decays.
        if (opponentsQty != 0 && o[2] != -1)
        {//if should overtake an opponent

            float halfWidth = halfCarWidth;
            float halfOppWidth = width[o[2]] / 2f;
            float colWidth = sideMargin + halfWidth;
            float minHeight = CarDepth + sideMargin;

            // Never tries to pass the flag object itself, and only once racing has started.
            if ((flag == null || OpponentsVar[o[2]].transform != flag.transform) && opponentToOvertake && IRDSStatistics.canRace)
            {
                // The opponent must be driveable and on track, unless this car is a cop.
                if ((OpponentsVar[o[2]].carInputs.Drivetrain || OpponentsVar[o[2]].isExternalCarPhysics) &&
                    (OpponentsVar[o[2]].OnTrack || copMode))
                {
                    //This is the Xoffset to the waypoints left position of the car being overtaken, if it's positive, it's in the left of the opponent
                    roomLeftOfOpponent = Mathf.Abs(Mathf.Clamp(OpponentsVar[o[2]].NavigateTWaypoints.RelativeWaypointPositionLeftOnCar.x - halfOppWidth, 0, float.MaxValue));
                    //This is the Xoffset to the waypoints right position of the car being overtaken, if it's negative, it's in the right of the opponent
                    roomRightOfOpponent = Mathf.Abs(Mathf.Clamp(OpponentsVar[o[2]].NavigateTWaypoints.RelativeWaypointPositionRightOnCar.x + halfOppWidth, float.MinValue, 0));
                    // opponentToOvertake is consumed here and set again by GetOpponentsAvoidance
                    // on the next step.
                    opponentToOvertake = false;


                    float st = 0f;
                    // Around slow cars the step grows, up to twice the maximum: speed 0 gives
                    // increment * 5.
                    if (oppSpeed[o[2]] < 5)
                    {
                        st = Mathf.Clamp(overtakeOffsetIncrement * (5 / (oppSpeed[o[2]] + 1)), overtakeOffsetIncrementMin, overtakeOffsetIncrementMax * 2);
                    }
                    else
                    {
                        st = overtakeOffsetIncrement;
                    }
                    float oRSHeight = OpponentsVar[o[2]].NavigateTWaypoints.RelativeWaypointPositionSideways.x;
                    float rSHeight = NavigateTWaypoints.RelativeWaypointPositionSideways.x;
                    // Lateral separation needed to pass: SIDE_MARGIN plus both half widths, the
                    // opponent's width taken as the larger of projected and real.
                    float nctShDist = SIDE_MARGIN + halfWidth + (halfOppWidth < OpponentsVar[o[2]].halfCarWidth ? OpponentsVar[o[2]].halfCarWidth : halfOppWidth);

                    float rpospD = Mathf.Abs(oRSHeight - rSHeight) - nctShDist;
                    float rDif = OpponentsVar[o[2]].NavigateTWaypoints.RelativeWaypointPositionSideways.x - NavigateTWaypoints.RelativeWaypointPositionSideways.x;
                    // Cars overlapping laterally set sclamp, which limits how far the offset may
                    // move past the opponent.
                    if (rpospD < 0)
                    {
                        sclamp = true;
                    }

                    bool copScape = false;
                    // A cop makes the car it is passing its target, and rams it when more than 5
                    // faster or when it is behind.
                    if (copMode && !OpponentsVar[o[2]].copMode)
                    {
                        copCurrentTarget = OpponentsVar[o[2]];
                        if (GetCarSpeed() > oppSpeed[o[2]] + 5)
                        {
                            copScape = true;
                        }
                    }
                    if (copScape || copTargetBehind)
                    {
                        st *= copAgressivenessMultiplier;
                        unstuckTimer = 0;
                    }
                    // A target just behind within copBrakeRange, in line and moving, tells the cop
                    // to brake so it is hit.
                    if (frontDistance[o[2]] < 0 && frontDistance[o[2]] > -copBrakeRange && Mathf.Abs(catchdist[o[2]]) < halfWidth && OpponentsVar[o[2]].GetCarSpeed() > 5 && OnTrack)
                    {
                        this.copHitBrakes = true;
                    }
                    // Ramming sets the offset straight to the target's lateral position.
                    if (copScape || copTargetBehind)
                    {
                        overtakeOffsetX = OpponentsVar[o[2]].NavigateTWaypoints.RelativeWaypointPositionSideways.x;

                        return overtakeOffsetX;
                    }

                    // Moves sideways only while the cars overlap laterally or the remembered side
                    // gap is below the passing separation.
                    if (rpospD < halfWidth || Mathf.Abs(catchdist[o[2]]) < nctShDist)
                    {
                        float rLeftSidewaysPos = navigateTWaypoint.relativeLWPosition.x;
                        float rRightSidewaysPos = navigateTWaypoint.relativeRWPosition.x;
                        //If Xoffset in the opponent left waypoint is greater than the margin, then overtake to the right
                        if (rDif <= 0)
                        {
                            // The room beside the opponent must exceed one car length plus margin,
                            // and this car must keep its edge clearance both ahead and at its own
                            // position.
                            if (roomRightOfOpponent > minHeight && rRightSidewaysPos < -colWidth && navigateTWaypoint.RelativeWaypointPositionRightOnCar.x < -colWidth)
                            {

                                // Starting a pass of a slow car in a new direction jumps by at
                                // least the maximum step.
                                if (overtakeOffsetX <= 0 && oppSpeed[o[2]] < 5)
                                    overtakeOffsetX += st > overtakeOffsetIncrementMax ? st : overtakeOffsetIncrementMax;
                                else
                                    overtakeOffsetX += st;
                                if (!isExternalCarPhysics)
                                    carInputs.soundController.overtakingRight = true;

                            }
                            else if (roomLeftOfOpponent > minHeight && rLeftSidewaysPos > colWidth && navigateTWaypoint.RelativeWaypointPositionLeftOnCar.x > colWidth)
                            {

                                if (overtakeOffsetX >= 0 && oppSpeed[o[2]] < 5)
                                    overtakeOffsetX -= st > overtakeOffsetIncrementMax ? st : overtakeOffsetIncrementMax;
                                else
                                    overtakeOffsetX -= st;
                                if (!isExternalCarPhysics)
                                    carInputs.soundController.overtakingLeft = true;

                            }

                        }
                        else
                        {//If is on the opposite side of the opponent, invert the direction of the overtake
                            if (roomLeftOfOpponent > minHeight && rLeftSidewaysPos > colWidth && navigateTWaypoint.RelativeWaypointPositionLeftOnCar.x > colWidth)
                            {
                                if (overtakeOffsetX >= 0 && oppSpeed[o[2]] < 5)
                                    overtakeOffsetX -= st > overtakeOffsetIncrementMax ? st : overtakeOffsetIncrementMax;
                                else
                                    overtakeOffsetX -= st;
                                if (!isExternalCarPhysics)
                                    carInputs.soundController.overtakingLeft = true;
                            }
                            else if (roomRightOfOpponent > minHeight && rRightSidewaysPos < -colWidth && navigateTWaypoint.RelativeWaypointPositionRightOnCar.x < -colWidth)
                            {

                                if (overtakeOffsetX <= 0 && oppSpeed[o[2]] < 5)
                                    overtakeOffsetX += st > overtakeOffsetIncrementMax ? st : overtakeOffsetIncrementMax;
                                else
                                    overtakeOffsetX += st;
                                if (!isExternalCarPhysics)
                                    carInputs.soundController.overtakingRight = true;
                            }

                        }
                    }
                }
            }
            else
            {
                // Not allowed to pass: decay, and clear the intent once back on the line.
                if (overtakeOffsetX > backToLineIncrement)
                {
                    overtakeOffsetX -= backToLineIncrement;
                }
                else if (overtakeOffsetX < -backToLineIncrement)
                {
                    overtakeOffsetX += backToLineIncrement;
                }
                else
                {
                    overtakeOffsetX = 0f;
                    opponentToOvertake = false;
                }
            }

        }
        else if (!threeWideStyle || Time.time - raceStartTime < 10)
        {

            // With no one to pass, the offset decays, unless three-wide mode holds the line after
            // the opening 10 s.
            if (overtakeOffsetX > backToLineIncrement)
            {
                overtakeOffsetX -= backToLineIncrement;
            }
            else if (overtakeOffsetX < -backToLineIncrement)
            {
                overtakeOffsetX += backToLineIncrement;
            }

        }
        float cL = -navigateTWaypoint.clampOffsetL, cR = navigateTWaypoint.clampOffsetR;

        // With a car to pass, the offset stays within passing distance of that car and within the
        // navigator's range.
        if (o[2] != -1)
        {
            float tL = 0, tR = 0, combW = width[o[2]] / 2f + halfCarWidth;
            if (OpponentsVar[o[2]].carInputs.Drivetrain || OpponentsVar[o[2]].isExternalCarPhysics)
            {
                // Overlapping laterally: the bounds are the opponent's line ± combined half widths
                // + SIDE_MARGIN. A near-stopped opponent frees the whole range.
                if (sclamp)
                {
                    tL = OpponentsVar[o[2]].NavigateTWaypoints.RelativeWaypointPositionSideways.x - combW - SIDE_MARGIN;
                    tR = OpponentsVar[o[2]].NavigateTWaypoints.RelativeWaypointPositionSideways.x + combW + SIDE_MARGIN;
                    if (OpponentsVar[o[2]].GetCarSpeed() < 5)
                    {
                        tL = cL;
                        tR = cR;
                    }
                }
                else
                {
                    tL = cL;
                    tR = cR;
                }
                // A car alongside widens the limit on that side by one car width.
                if (o[1] != -1)
                {
                    if (opponentInLeft[o[1]])
                    {
                        tL -= CarWidth;
                    }
                    if (opponentInRight[o[1]])
                    {
                        tR += CarWidth;
                    }
                }

                // Final clamp: the tighter of the opponent bounds and the navigator range on each
                // side.
                overtakeOffsetX = Mathf.Clamp(overtakeOffsetX, tL > cL ? tL : cL, tR < cR ? tR : cR);
            }
        }
        else
        {
            overtakeOffsetX = Mathf.Clamp(overtakeOffsetX, cL, cR);
        }

        return overtakeOffsetX;
    }
    #endregion

    #region Pits(Checkings)

    /// <summary>
    /// One refuelling step: drivetrain cars gain 8 units of tank mass per second of fixedDeltaTime,
    /// and the car is locked in place. Returns true only for external physics.
    /// </summary>
    bool TryLoadFuel()
    {
        bool res = false;
        if (!isExternalCarPhysics)
        {
            drivetrain.fuelTankBody.mass += 8.0f * Time.fixedDeltaTime;
        }
        else
        {
            res = true;
        }
        // Freezing X and Z position and all rotation holds the car in the box while letting it
        // move vertically on the lift.
        RigidbodyConstraints pitConstraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
        if (myBody.constraints != pitConstraints)
            myBody.constraints = pitConstraints;

        return res;
    }
    /// <summary>
    /// One tyre-change step: the lift rises under the car, and after pitsTime the wheels are reset
    /// and the car is released. Returns true when done.
    /// </summary>
    bool TyreChange()
    {
        // The timer gains four times fixedDeltaTime per call, so pitsTime 15 takes about 188 calls
        // at a 0.02 step.
        timerTyreChange += Time.fixedDeltaTime * 4;
        if (timerTyreChange < 1)
        {
            RigidbodyConstraints pitConstraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
            if (myBody.constraints != pitConstraints) myBody.constraints = pitConstraints;
            // At the start, the lift is placed 0.8 below the pit waypoint's height under the car's
            // centre, turned like the car, and its collider enabled.
            carup.transform.position =
                        new Vector3(center.transform.position.x,
                                    IRDSWPManager.waypointsPits[MyPit].position.y - 0.8f,
                                    center.transform.position.z);
            carup.transform.rotation = myTransform.rotation;
            carup.GetComponent<Collider>().enabled = true;
        }
        // The lift rises 0.05 per call until just above wheel radius over the pit floor, and only
        // during the early part of the timer.
        if (timerTyreChange < 3 && carup.transform.position.y < (IRDSWPManager.waypointsPits[MyPit].position.y - 0.5f + wheels[0].radius + 0.2f))
        {
            carup.transform.Translate(new Vector3(0, .05f, 0), Space.Self);
            carup.transform.position = new Vector3(center.transform.position.x, carup.transform.position.y, center.transform.position.z);

        }
        // When finished, wheel grip b[2] is set to 80% of originalB2 and temperatures are reset on
        // the chosen axles; the car is then unlocked and the lift parked.
        if (timerTyreChange > pitsTime)
        {
            if (!isExternalCarPhysics)
            {
                for (int i = 0; i < wheels.Length; i++)
                {
                    if ((changeFrontTires && wheels[i].wheelPosition.StartsWith("F")) ||
                        (changeRearTires && wheels[i].wheelPosition.StartsWith("R")))
                    {
                        wheels[i].b[2] = wheels[i].originalB2 * 0.8f;
                        wheels[i].tyreTemp = 0f;
                        wheels[i].tyreHot = 0f;
                    }

                }
            }
            myBody.constraints = RigidbodyConstraints.None;
            carInputs.SetCenterOfMass();
            carup.transform.position = new Vector3(0, 0, 0);
            carup.GetComponent<Collider>().enabled = false;
            return true;

        }
        return false;
    }
    /// <summary>
    /// Runs one service step and returns true while service continues; once fuel and tyres are both
    /// done it returns false and sets alreadyPit.
    /// </summary>
    bool Pitting()
    {
        bool done = false;
        // Fuel counts as still loading while chargeFuel is on and the tank is below capacity.
        if (chargeFuel)
        {
            if (isExternalCarPhysics || drivetrain.fuelTankBody.mass < fuelTankCapacity)
            {
                done = !TryLoadFuel();
            }
            else
            {
                done = false;
            }
        }
        else
        {
            done = false;
        }

        // An unfinished tyre change keeps service going; external physics always reports it as
        // ongoing, so for such cars the stop ends through FinishPitting.
        done = (isExternalCarPhysics || !TyreChange()) ? true : done;

        // On completion, constraints are released and the centre of mass is restored.
        alreadyPit = !done;
        if (alreadyPit)
        {
            myBody.constraints = RigidbodyConstraints.None;
            carInputs.SetCenterOfMass();
        }
        return done;
    }

    /// <summary>
    /// Ends a stop from outside; has effect only while the car is being serviced.
    /// </summary>
    public void FinishPitting()
    {
        if (isPitting)
        {
            alreadyPit = true;
            myBody.constraints = RigidbodyConstraints.None;
            carInputs.SetCenterOfMass();
        }
    }


    #endregion

    #region Other_Functions
    /// <summary>
    /// The car is off track when the left marker lies to its negative x or the right marker to its
    /// positive x.
    /// </summary>
    void VerifyOnTrack()
    {
        if (NavigateTWaypoints.RelativeWaypointPositionLeftOnCar.x < 0 || NavigateTWaypoints.RelativeWaypointPositionRightOnCar.x > 0)
        {
            OnTrack = false;
        }
        else
        {
            OnTrack = true;
        }
    }

    /// <summary>
    /// On finishing, the AI takes over at reduced cornering speed, keeping a human's current
    /// lateral position so the car does not swerve.
    /// </summary>
    void OnRaceEnded()
    {
        CorneringSpeedFactor = .8f;

        if (carInputs.carPilot)
        {
            offTrackOffsetX = NavigateTWaypoints.RelativeWaypointPositionSideways.x;
        }
        carInputs.carPilot = false;
        endRace = true;
        if (!isExternalCarPhysics)
        {
            drivetrain.automaticClucth = true;
            drivetrain.automatic = false;
            carInputs.soundController.raceEnded = true;
        }

        // In capture the flag, the holder finishing ends the race for every opponent.
        if ((IRDSMonobehaviorSingleton<IRDSManager>.Instance.raceModes == IRDSManager.RaceModes.CaptureTheFlag) && haveTheFlag == true)
        {
            for (int i = 0; i < OpponentsVar.Count; i++)
            {
                OpponentsVar[i].SetEndRace(true);
            }
        }

        // Standings are refreshed before the race mode decides whether this car stops.
        IRDSStatistics.ForceStandingsUpdate();
        CheckRaceStatus();
    }


    /// <summary>
    /// Order matters: d uses c and mass, so both are refreshed before it; c is derived from
    /// kFriction[1].
    /// </summary>
    void GeneralCalculations()
    {
        CalculateOvertakeOffsetIncrement();
        mu = kFriction[0] * CorneringSpeedFactor;
        CalculateFrictionConstant();
        CalculateTotalMass();
        // c / gravity recovers the averaged friction, or the brake-force cap expressed the same
        // way.
        d = (CA * (c / gravity) + CW) / mass;
        CalculateCurrentSpeedSqr();
    }

    /// <summary>
    /// External physics caps braking at tireBrakeForce when that is lower.
    /// </summary>
    private void CalculateFrictionConstant()
    {
        float c1 = kFriction[1] * gravity;
        c = isExternalCarPhysics && tireBrakeForce < c1 ? tireBrakeForce : c1;
    }
    void CalculateTotalMass()
    {
        mass = isExternalCarPhysics ? myBody.mass :
            (myBody.mass + drivetrain.fuelTankBody.mass);
    }
    void CalculateCurrentSpeedSqr()
    {
        currentSpeedSqr = carInputs.GetCarSpeed() * carInputs.GetCarSpeed();
    }
    /// <summary>
    /// Step size falls with speed: 1 / (speed * 3.6 * 3), so speed 5 gives ≈0.0185 and speed 20
    /// ≈0.0046, which the clamp raises to the 0.005 minimum.
    /// </summary>
    void CalculateOvertakeOffsetIncrement()
    {
        overtakeOffsetIncrement = Mathf.Clamp(1 / (carInputs.GetCarSpeed() * 3.6f * 3f), overtakeOffsetIncrementMin, overtakeOffsetIncrementMax);
    }

    /// <summary>
    /// Labels each wheel FL, FR, RL or RR by its quadrant around the car centre; a wheel exactly on
    /// an axis keeps its label.
    /// </summary>
    void FindIRDSWheelsPosition()
    {
        int i = 0;
        foreach (IRDSWheel wheel in wheels)
        {
            float wheelRelativeXPosition = center.transform.InverseTransformPoint(wheel.transform.position).x;
            float wheelRelativeZPosition = center.transform.InverseTransformPoint(wheel.transform.position).z;
            if (wheelRelativeXPosition < 0 && wheelRelativeZPosition > 0)
            {
                wheels[i].wheelPosition = "FL";
            }
            else if (wheelRelativeXPosition > 0 && wheelRelativeZPosition > 0)
            {
                wheels[i].wheelPosition = "FR";
            }
            else if (wheelRelativeXPosition < 0 && wheelRelativeZPosition < 0)
            {
                wheels[i].wheelPosition = "RL";
            }
            else if (wheelRelativeXPosition > 0 && wheelRelativeZPosition < 0)
            {
                wheels[i].wheelPosition = "RR";
            }
            i++;
        }
    }
    /// <summary>
    /// Creates the Center child at the car's bounds centre by setting the transform to the origin
    /// with no rotation, so the bounds position becomes the local offset, then restores it.
    /// </summary>
    void CarSize()
    {

        Bounds bounds = carInputs.carSize;
        Quaternion oldRot = myTransform.rotation;
        Vector3 oldPosition = myTransform.position;
        myTransform.rotation = Quaternion.Euler(Vector3.zero);
        myTransform.position = Vector3.zero;
        center = new GameObject();
        center.transform.position = Vector3.zero;
        center.transform.eulerAngles = Vector3.zero;
        center.transform.position = bounds.center;
        center.transform.parent = myTransform;
        center.name = "Center";

        CarDepth = bounds.size.z;
        CarWidth = bounds.size.x;
        CarHeight = bounds.size.y;
        halfCarWidth = CarWidth / 2f;
        halfCarDepth = CarDepth / 2f;
        // The original pose is put back after the child is attached.
        myTransform.rotation = oldRot;
        myTransform.position = oldPosition;


    }
    /// <summary>
    /// Uniform Catmull-Rom interpolation over a point list with one extra control point at each
    /// end; t in 0..1 covers all sections.
    /// </summary>
    Vector3 Interp(float t, Vector3[] pts)
    {
        int numSections = pts.Length - 3;
        // With 7 points there are 4 sections: t 0.6 falls in section 2 at u 0.4; t 1 is held in
        // the last section at u 1.
        int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
        float u = t * numSections - currPt;
        Vector3 a = pts[currPt];
        Vector3 b = pts[currPt + 1];
        Vector3 c = pts[currPt + 2];
        Vector3 d = pts[currPt + 3];
        return .5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }

    /// <summary>
    /// The pit waypoint index must be found before a trigger is added to that waypoint.
    /// </summary>
    void SetupMyPitWaypoint()
    {
        FindMyPitWaypointNumber();
        AddComponentsToMyPitWaypoint();
    }

    /// <summary>
    /// Only human-driven cars get a trigger on their pit waypoint, sized to the car and offset 50
    /// units down.
    /// </summary>
    void AddComponentsToMyPitWaypoint()
    {
        if (carInputs.carPilot)
        {
            IRDSWPManager.waypointsPits[MyPit].gameObject.AddComponent<BoxCollider>();
            IRDSWPManager.waypointsPits[MyPit].gameObject.GetComponent<BoxCollider>().size = new Vector3(1, 1, 1);
            IRDSWPManager.waypointsPits[MyPit].gameObject.GetComponent<BoxCollider>().size = new Vector3(CarWidth, CarHeight, CarDepth);
            IRDSWPManager.waypointsPits[MyPit].gameObject.GetComponent<BoxCollider>().center = new Vector3(IRDSMonobehaviorSingleton<IRDSWPManager>.Instance.pitoffset1, -50, 0);
            IRDSWPManager.waypointsPits[MyPit].gameObject.GetComponent<BoxCollider>().isTrigger = true;
        }
    }
    /// <summary>
    /// Maps pitNumber to a pit waypoint with the same section mapping Interp uses, treating the
    /// container's transforms as control points.
    /// </summary>
    void FindMyPitWaypointNumber()
    {
        Transform[] pits = IRDSMonobehaviorSingleton<IRDSWPManager>.Instance.waypointPitsContainer.GetComponentsInChildren<Transform>();
        int pitsSegments = IRDSWPManager.numsegmentsPit;
        // GetComponentsInChildren includes the container itself; two is added to match Interp's
        // point count.
        int p_length = pits.Length + 2;
        for (int i = 0; i < pitsSegments; i++)
        {
            float fIndex = (float)i / (float)pitsSegments;

            // With 10 transforms (p_length 12) and 90 segments, rIndex = floor(i * 9 / 90);
            // pitNumber 5 first matches at i = 50, which becomes MyPit.
            int rIndex = Mathf.Min(Mathf.FloorToInt(fIndex * (p_length - 3)), p_length - 3 - 1);
            if (rIndex == pitNumber)
            {
                MyPit = i;
                break;
            }

        }


    }

    /// <summary>
    /// Creates the front-wheel midpoint child with the same zero-pose technique as CarSize, using
    /// the combined renderer bounds of the given wheels.
    /// </summary>
    public void SetIRDSWheelsCenter(Transform[] frontWheels)
    {
        // Without front wheels there is no steering origin, so the method logs an error and does
        // nothing.
        if (frontWheels == null || frontWheels.Length == 0)
        {
            Debug.LogError("[IRDSCarControllerAI] Front wheels array can't be empty!");
            return;
        }

        Quaternion oldRot = myTransform.rotation;
        Vector3 oldPosition = myTransform.position;
        myTransform.rotation = Quaternion.Euler(Vector3.zero);
        myTransform.position = Vector3.zero;
        wheelsCenter = new GameObject();
        wheelsCenter.transform.position = Vector3.zero;
        wheelsCenter.transform.eulerAngles = Vector3.zero;
        Bounds bounds = Extensions.GetTransformsRenderersBound(frontWheels);

        wheelsCenter.transform.position = bounds.center;
        wheelsCenter.transform.parent = myTransform;
        wheelsCenter.name = "FrontIRDSWheelsCenter";
        myTransform.rotation = oldRot;
        myTransform.position = oldPosition;
    }

    /// <summary>
    /// Width the car takes across the track: aligned with the waypoint it is CarWidth, sideways it
    /// is CarDepth; a dot of 0.8 gives 0.8 * width + 0.2 * depth.
    /// </summary>
    public float GetCalculatedWidth()
    {

        float p1 = Mathf.Abs(Vector3.Dot(navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypointS].forward, myTransform.forward));

        return Mathf.Abs(CarWidth * p1 + CarDepth * (1 - p1));
    }


    /// <summary>
    /// Rebuilds OpponentsVar from the manager's cars, leaving out this car and any car that can't
    /// drive; opponentsQty counts every other car.
    /// </summary>
    void GetOpponents()
    {
        OpponentsVar = new List<IRDSCarControllerAI>();
        opponentsQty = 0;
        if (IRDSMonobehaviorSingleton<IRDSManager>.Instance.OpponentsVar.Count != 0)
        {
            foreach (IRDSCarControllerAI opponent in IRDSMonobehaviorSingleton<IRDSManager>.Instance.OpponentsVar)
            {
                // Instance IDs identify this car's own entry in the manager's list.
                if (gameObject.GetInstanceID() != opponent.gameObject.GetInstanceID())
                {
                    //do not add opponents that cannot drive!
                    if (opponent.carInputs.Drivetrain || opponent.isExternalCarPhysics)
                    {
                        // The reference player's index is its position in OpponentsVar, for DAC.
                        if (opponent.playerNumber == 0)
                            player1IndexDAC = OpponentsVar.Count;
                        OpponentsVar.Add(opponent);
                    }

                    opponentsQty++;
                }
            }

        }
    }
    /// <summary>
    /// Starts the lap timer; UpdateEllapsedTime reads from this.
    /// </summary>
    public void TimerStart()
    {
        startTime = Time.time;
    }

    public void UpdateEllapsedTime()
    {
        EllapsedTime = Time.time - startTime;
    }

    /// <summary>
    /// Per-wheel friction rule passed to GetFriction: it receives the running minimum and a wheel
    /// index and returns the new minimum, adding to kFriction as a side effect.
    /// </summary>
    delegate float CalculateFriction(float minFriction, int index);
    /// <summary>
    /// Recomputes grip from all wheels: averaged friction into kFriction[1], lowest non-zero peak
    /// into kFriction[0], slip flags, brake force per mass, and the lowest tyre grip into tyreWear.
    /// </summary>
    void GetFriction(CalculateFriction calculateFriction)
    {
        // External physics and cars without a drivetrain keep the values from their setters.
        if (drivetrain == null || isExternalCarPhysics)
        {
            return;
        }
        float minFriction = float.MaxValue;
        float minTyreWear = float.MaxValue;
        kFriction[0] = 0f; kFriction[1] = 0f;
        tireSlipAngle = false;
        tireSlipRatio = false;
        float weight = 0f;
        for (int i = 0; i < wheels.Length; i++)
        {

            weight += wheels[i].GetNormalForce();

            // The slip flags are ORed across wheels, so any single wheel sets them.
            tireSlipAngle = (Mathf.Abs(wheels[i].UnitSlip + wheels[i].UnitAngle) > 1.0f) || tireSlipAngle;
            tireSlipRatio = (Mathf.Abs(wheels[i].UnitSlip + wheels[i].UnitAngle) > 0.3f) || tireSlipRatio;

            minFriction = calculateFriction(minFriction, i);

            tireBrakeForce += (wheels[i].brakeFrictionTorque / wheels[i].radius) / Mathf.Max(wheels[i].radius / wheels[i].inertia / 0.09f, 0.95f);
            // tyreWear ends as the smallest b[2] among the wheels.
            tyreWear = wheels[i].b[2];
            if (tyreWear < minTyreWear) minTyreWear = tyreWear;

        }

        tireBrakeForce /= mass;
        //It's also the same division for normal force, so we avoid dividing to improve performance
        kFriction[1] /= wheels.Length;
        // The callbacks overwrite kFriction[0] per wheel, so the tracked minimum is written back
        // at the end.
        kFriction[0] = minFriction;
        tyreWear = minTyreWear;
    }

    /// <summary>
    /// Load-based grip for one wheel: peak (a) and sliding (b) force coefficients times normal load
    /// and surface friction, divided back by load.
    /// </summary>
    float CalculateMinFriction(float minFriction, int index)
    {
        float minwheelFriction;
        // Static normal load from the wheel's mass fraction, scaled by 1e-3.
        float leftWheelNormal = wheels[index].massFraction * myBody.mass * gravity * 1.0e-3f;
        float leftWheelCPa = wheels[index].b[1] * leftWheelNormal + wheels[index].b[2];
        // The surface's PhysicMaterial dynamicFriction is used, or 1 when there is none.
        if (wheels[index].GetHit().collider != null && wheels[index].GetHit().collider.sharedMaterial != null)
            minwheelFriction = wheels[index].GetHit().collider.sharedMaterial.dynamicFriction;
        else minwheelFriction = 1;
        float leftForce = leftWheelCPa * leftWheelNormal * minwheelFriction;
        float leftCPbdRobust = wheels[index].a[1] * leftWheelNormal + wheels[index].a[2];
        float leftForceMax = leftCPbdRobust * leftWheelNormal * minwheelFriction;

        // Both ratios reduce to (coefficient * load + constant) * surfaceFriction / 1000: sliding
        // values are summed for averaging, peak values replace kFriction[0].
        kFriction[1] += (leftForce / (leftWheelNormal * 1000));
        kFriction[0] = (leftForceMax / (leftWheelNormal * 1000));

        if (kFriction[0] < minFriction && kFriction[0] != 0) minFriction = kFriction[0];
        return minFriction;
    }

    /// <summary>
    /// First-step version using each wheel's stored friction values instead of contact data.
    /// </summary>
    float CalculateFirstTimeFriction(float minFriction, int index)
    {
        kFriction[1] += wheels[index].friction1;
        kFriction[0] = wheels[index].friction;

        if (kFriction[0] < minFriction && kFriction[0] != 0) minFriction = kFriction[0];

        return minFriction;
    }

    /// <summary>
    /// Respawn trigger: counts time rolled past 80–280 degrees (or stopped, with alwaysRespawn), or
    /// respawns at once when the car is too far outside the edges.
    /// </summary>
    private void Check_If_Car_Is_Flipped()
    {
        // Cars with respawn off never run this check.
        if (!respawn) return;

        if (alwaysRespawn)
        {
            // With alwaysRespawn, also counts time at speed below 1 while racing and not in the
            // pit box.
            if (!isPitting && IRDSStatistics.GetCanRace() && ((GetCarSpeed() < 1f && !endRace) || (myTransform.localEulerAngles.z > 80 && myTransform.localEulerAngles.z < 280)))
                resetTimer += Time.deltaTime;
            else
                resetTimer = 0;
        }
        else
        {
            if (myTransform.localEulerAngles.z > 80 && myTransform.localEulerAngles.z < 280)
            {
                resetTimer += Time.deltaTime;
            }
            else
            {
                resetTimer = 0;
            }
        }

        // Respawn after resetTime seconds, or when the distance limit is set and exceeded on
        // either side.
        if (resetTimer > resetTime || respawnOutOfLimitMaxDistance > 0 && (navigateTWaypoint.RelativeWaypointPositionLeftOnCar.x < -respawnOutOfLimitMaxDistance || navigateTWaypoint.RelativeWaypointPositionRightOnCar.x > respawnOutOfLimitMaxDistance))
        {
            FlipCar();

            // alwaysRespawn cars are given respawnSpeed forward after the respawn.
            if (alwaysRespawn)
            {
                myBody.velocity = myTransform.forward * respawnSpeed;
            }
        }
    }

    /// <summary>
    /// Respawn this instance from the last marked waypoint
    /// </summary>
    /// <returns>if the car was successfully respawned</returns>
    public bool FlipCar()
    {
        // OnRespawn fires whether or not the move happened; the result tells callers which.
        bool res = CheckFlipCar();

        if (OnRespawn != null)
            OnRespawn();

        return res;
    }

    /// <summary>
    /// Moves the car onto its last waypoint unless another car occupies the spot; on success it
    /// resets motion, gears and offsets.
    /// </summary>
    private bool CheckFlipCar()
    {
        Vector3 finalWayPointPosition = Vector3.zero;

        // The pit lane uses the pit waypoint; waypoint 0 uses the last waypoint of the lap, raised
        // a fixed 0.5.
        if (respawnAtWP)
        {
            if (navigateTWaypoint.onPits)
                finalWayPointPosition = IRDSWPManager.waypointsPits[navigateTWaypoint.currentWaypointPit].position + Vector3.up * respawnHeight;
            else if (navigateTWaypoint.currentWaypointS > 0)
                finalWayPointPosition = navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypointS].position + Vector3.up * respawnHeight;
            else
                finalWayPointPosition = navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypointS + navigateTWaypoint.waypoints.Count - 1].position + Vector3.up * 0.5f;
        }
        else
        {
            finalWayPointPosition += Vector3.up * respawnHeight;
        }

        bool done = false;
        while (!done)
        {
            done = true;
            // A sphere of 1.2 car lengths is swept down from 5 above the spot to look for another
            // car whose root is tagged Player.
            RaycastHit[] hits = Physics.SphereCastAll(finalWayPointPosition + Vector3.up * 5f, CarDepth * 1.2f, -Vector3.up, 10.0f + respawnHeight);
            bool somebodyThere = false;
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.transform.root.CompareTag("Player") && hits[i].collider.transform.root != myTransform)
                {
                    somebodyThere = true;
                }
            }
            if (somebodyThere)
            {
                // Blocked: resetTimer is set just under resetTime, so the check fires again on the
                // next steps until the spot is clear.
                resetTimer = resetTime - .1f;
                Stucked = false;
                return false;
            }
        }

        // A trailer is parented during the move so it comes along aligned, then released below.
        if (carInputs.trailer != null)
        {
            carInputs.trailer.transform.parent = myTransform;
            carInputs.trailer.transform.localRotation = Quaternion.identity;
        }
        myTransform.position = finalWayPointPosition;

        // The car faces the same waypoint it is placed on.
        if (navigateTWaypoint != null)
        {
            if (navigateTWaypoint.onPits)
                myTransform.rotation = Quaternion.LookRotation(IRDSWPManager.waypointsPits[navigateTWaypoint.currentWaypointPit].forward);
            else if (navigateTWaypoint.currentWaypointS > 0)
                myTransform.rotation = Quaternion.LookRotation(navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypointS].forward);
            else
                myTransform.rotation = Quaternion.LookRotation(navigateTWaypoint.waypoints[navigateTWaypoint.currentWaypointS + navigateTWaypoint.waypoints.Count - 1].forward);
        }
        else
        {
            myTransform.rotation = Quaternion.LookRotation(myTransform.forward);
        }

        // Motion, timers and stuck state are cleared and gear 2 is selected so the car can pull
        // away immediately.
        myBody.velocity = Vector3.zero;
        myBody.angularVelocity = Vector3.zero;
        resetTimer = 0;
        unstuckTimer = 0f;
        Stucked = false;
        inputTorque = 0;
        if (!isExternalCarPhysics)
        {
            drivetrain.gearWanted = 2;
            drivetrain.gear = 2;
        }
        else
        {
            carInputs.targetGearExtarnelPhysics = 2;
        }
        overtakeOffsetX = 0f;
        oppSideCollisionOffsetX = 0f;
        trackSidesOffsetX = 0f;
        offTrackOffsetX = 0f;

        if (carInputs.trailer != null)
        {
            carInputs.trailer.transform.parent = null;
        }
        return true;
    }
    /// <summary>
    /// Respawn this instance from the selected waypoint
    /// </summary>
    public void RespawnAtWaypoint(int waypointToRespawn, bool useRelativePosition, bool resetSpeedToZero)
    {
        // Respawns at a given waypoint, optionally keeping the lateral position and speed, then
        // syncs the navigator's indices to that waypoint.
        Vector3 finalWayPointPosition = Vector3.zero;

        // Out-of-range indices are clamped to the lap's waypoint list.
        waypointToRespawn = Mathf.Clamp(waypointToRespawn, 0, navigateTWaypoint.waypoints.Count - 1);

        finalWayPointPosition = navigateTWaypoint.waypoints[waypointToRespawn].position + Vector3.up * respawnHeight;

        // useRelativePosition keeps the current sideways offset from the line; otherwise all
        // offsets are cleared.
        if (useRelativePosition)
        {
            finalWayPointPosition += navigateTWaypoint.waypoints[waypointToRespawn].right * NavigateTWaypoints.RelativeWaypointPositionSideways.x;
        }
        else
        {
            overtakeOffsetX = 0f;
            oppSideCollisionOffsetX = 0f;
            trackSidesOffsetX = 0f;
            offTrackOffsetX = 0f;
        }

        bool done = false;
        while (!done)
        {
            done = true;
            // Same occupancy check as CheckFlipCar; if blocked, nothing moves.
            RaycastHit[] hits = Physics.SphereCastAll(finalWayPointPosition + Vector3.up * 5f, CarDepth * 1.2f, -Vector3.up, 10.0f + respawnHeight);
            bool somebodyThere = false;
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.transform.root.CompareTag("Player") && hits[i].collider.transform.root != myTransform)
                {
                    somebodyThere = true;
                }
            }
            if (somebodyThere)
            {
                resetTimer = resetTime - .1f;
                Stucked = false;
                return;
            }
        }

        if (carInputs.trailer != null)
        {
            carInputs.trailer.transform.parent = myTransform;
            carInputs.trailer.transform.localRotation = Quaternion.identity;
        }
        myTransform.position = finalWayPointPosition;

        if (navigateTWaypoint != null)
        {
            myTransform.rotation = Quaternion.LookRotation(navigateTWaypoint.waypoints[waypointToRespawn].forward);
        }

        if (resetSpeedToZero)
        {
            myBody.velocity = Vector3.zero;
            myBody.angularVelocity = Vector3.zero;
            if (!isExternalCarPhysics)
            {
                drivetrain.gearWanted = 2;
                drivetrain.gear = 2;
            }
            else
            {
                carInputs.targetGearExtarnelPhysics = 2;
            }
        }
        else
        {
            // Without a speed reset, the current speed is redirected along the new heading.
            myBody.velocity = myTransform.forward * GetCarSpeed();
        }

        // Every navigator cursor is set to the respawn waypoint so laps, steering and braking
        // agree.
        navigateTWaypoint.previousWaypointSteer = navigateTWaypoint.previousWaypoint = navigateTWaypoint.currentWaypointB = navigateTWaypoint.currentWaypointS
                                                            = navigateTWaypoint.currentWaypointLaps = waypointToRespawn;

        // Steering aims two waypoints ahead, wrapping to 2 near the end of the lap.
        navigateTWaypoint.currentWaypoint = ((navigateTWaypoint.currentWaypointS + 2) < navigateTWaypoint.waypoints.Count) ? navigateTWaypoint.currentWaypointS + 2 : 2;


        // Edge markers for the car's position and for the target are looked up in the manager
        // tables.
        navigateTWaypoint.currentWaypointLeftOnCar = navigateTWaypoint.managerCurrentWaypointLeft[navigateTWaypoint.currentWaypointS];

        navigateTWaypoint.currentWaypointRightOnCar = navigateTWaypoint.managerCurrentWaypointRight[navigateTWaypoint.currentWaypointS];

        navigateTWaypoint.currentWaypointLeft = navigateTWaypoint.managerCurrentWaypointLeft[navigateTWaypoint.currentWaypoint];

        navigateTWaypoint.currentWaypointRight = navigateTWaypoint.managerCurrentWaypointRight[navigateTWaypoint.currentWaypoint];
        if (carInputs.trailer != null)
        {
            carInputs.trailer.transform.parent = null;
        }
    }
    #endregion
    #region External Physics Build
    /// <summary>
    /// Speed restriction zone, e.g. under yellow: braking and throttle cap speed at speedLimit
    /// between the two waypoints inclusive.
    /// </summary>
    public void EnableSpeedRestriction(int firstWaypoint, int lastWaypoint, bool flag, float speedLimit)
    {
        firstWaypointSpdRest = firstWaypoint; lastWaypointSpdRest = lastWaypoint; yellowFlag = flag; spdLimit = speedLimit;
    }
    public void DisableSpeedRestriction() { firstWaypointSpdRest = 0; lastWaypointSpdRest = 0; yellowFlag = false; spdLimit = 0; }
    /// <summary>
    /// Sizes every per-opponent array to the manager's car count minus this car.
    /// </summary>
    public void UpdateOppQuantity()
    {
        opponentsQty = IRDSMonobehaviorSingleton<IRDSManager>.Instance.OpponentsVar.Count - 1;

        width = new float[opponentsQty];
        opponentInRight = new bool[opponentsQty];
        opponentInLeft = new bool[opponentsQty];
        opponentInFront = new bool[opponentsQty];
        opponentColl = new bool[opponentsQty];
        overTakeOP = new bool[opponentsQty];
        catchdist = new float[opponentsQty];
        frontDistance = new float[opponentsQty];
        oppSpeed = new float[opponentsQty];
        sidedist = new float[opponentsQty];
        lastOvertakeTime = new float[opponentsQty];
    }

    /// <summary>
    /// Resizes the arrays to OpponentsVar's current length after it changed; opponentsQty is only
    /// ever raised here, never lowered.
    /// </summary>
    public void UpdateOppVarsQty()
    {
        opponentColl = new bool[OpponentsVar.Count];
        opponentInLeft = new bool[OpponentsVar.Count];
        opponentInRight = new bool[OpponentsVar.Count];
        opponentInFront = new bool[OpponentsVar.Count];
        width = new float[OpponentsVar.Count];
        overTakeOP = new bool[OpponentsVar.Count];
        catchdist = new float[OpponentsVar.Count];
        frontDistance = new float[OpponentsVar.Count];
        oppSpeed = new float[OpponentsVar.Count];
        sidedist = new float[OpponentsVar.Count];
        lastOvertakeTime = new float[OpponentsVar.Count];

        if (opponentsQty < OpponentsVar.Count)
            opponentsQty = OpponentsVar.Count;

    }

    #endregion

}
