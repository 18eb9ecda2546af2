/*
 * Simulates one vehicle wheel on the root Rigidbody each physics step. FixedUpdate finds ground
 * contact through a WheelCollider (oldSuspension) or through raycasts, turns the contact distance
 * into compression, then calls RoadForce for the tire force and SuspensionForce for the spring
 * force before applying both to the body. Tire forces come from sine-of-arctangent curves driven
 * by the coefficient arrays a (lateral) and b (longitudinal), evaluated at slips normalized by
 * per-load peak slips; SetSuspension builds the peak-slip tables and UpdateMaxSlips interpolates
 * them. Awake must run first: it caches the body and the car input component, builds the child
 * transforms and calls SetSuspension. Ground physic materials set the friction, sink, bump and
 * rolling-resistance factors, and tyre temperature and wear rewrite a[2] and b[2] while driving.
 */
using UnityEngine;
using System;

public class IRDSWheel : MonoBehaviour
{

    #region Getters and Setters
    /// <summary>
    /// Cached in Awake; FixedUpdate reads its position and lossy scale every step, so radius and
    /// travel follow the wheel's world scale.
    /// </summary>
    private Transform wheelTransform;
    public bool debug = false;

    /// <summary>
    /// Awake matches this against "FL", "FR", "RL" and "RR" to set isLeft and isFront; any other
    /// text leaves both flags at their inspector values.
    /// </summary>
    public string wheelPosition;


    /// <summary>
    /// Only filled by WheelCollider.GetGroundHit, so it is meaningful only while oldSuspension is
    /// true.
    /// </summary>
    public WheelHit GetHit()
    {
        return hit;
    }

    /// <summary>
    /// Only filled by the raycasts in FixedUpdate, so it is meaningful only while oldSuspension is
    /// false.
    /// </summary>
    public RaycastHit GetRayHit()
    {
        return hit1;
    }

    /// <summary>
    /// Stays null until Awake has run.
    /// </summary>
    public Transform GetIRDSWheelTransform()
    {
        return wheelTransform;
    }

    /// <summary>
    /// This child is created in Awake and the tire model is parented to it; FixedUpdate takes its
    /// up vector as the suspension direction.
    /// </summary>
    public Transform GetCamberTransform()
    {
        return camberTransform;
    }

    public GameObject GetTireModel()
    {
        return model;
    }

    public GameObject GetCaliperModel()
    {
        return modelCalliper;
    }

    public void SetTireModel(GameObject Model)
    {
        model = Model;
    }

    public void SetCaliperModel(GameObject Model)
    {
        modelCalliper = Model;
    }


    public float GetTyreTemp()
    {
        return tyreTemp;
    }

    public float GetTyreWear()
    {
        return tyreWear;
    }

    public bool GetWear()
    {
        return wear;
    }

    public void SetWear(bool Wear)
    {
        wear = Wear;
    }

    public float GetTyreHardness()
    {
        return tyreHardness;
    }

    public void SetTyreHardness(float hardness)
    {
        tyreHardness = hardness;
    }

    public float GetNormalForce()
    {
        return normalForce;
    }
    public Vector3 GetLocalVelo()
    {
        return LVelocity;
    }
    public string GetWheelPosition()
    {
        return wheelPosition;
    }


    public float GetGrip()
    {
        return grip;
    }

    public void SetGrip(float Value)
    {
        grip = Value;

        
    }

    public float[] GetBCoefficients()
    {
        return b;
    }

    public float[] GetACoefficients()
    {
        return a;
    }

    public float[] GetCCoefficients()
    {
        return cCoefficients;
    }

    /// <summary>
    /// The array is grown to at least 14 slots before copying. During play, coef[2] becomes the new
    /// wear reference originalB2 and Start is run again before the copy. An array longer than 14
    /// entries is not copied.
    /// </summary>
    public void SetBCoefficients(float[] coef)
    {
        if (b.Length < 14)
        {
            b = new float[14];
        }

        if (Application.isPlaying)
        {
            if (coef.Length <= 14)
            {
                originalB2 = coef[2];

                Start();
            }
        }

        if (coef.Length <= 14)
        {
            Array.Copy(coef, b, coef.Length);
        }
    }

    /// <summary>
    /// The array is grown to at least 15 slots. During play, coef[2] becomes the new wear reference
    /// originala2 and Start is rerun. Arrays with fewer than 15 entries are ignored.
    /// </summary>
    public void SetACoefficients(float[] coef)
    {
        if (a.Length < 15)
        {
            a = new float[15];
        }

        if (Application.isPlaying)
        {
            if (coef.Length >= 15)
            {
                originala2 = coef[2];

                Start();
            }
        }

        if (coef.Length >= 15)
        {
            Array.Copy(coef, a, coef.Length);
        }
    }

    /// <summary>
    /// Arrays with fewer than 18 entries are ignored, which leaves the previous moment coefficients
    /// in place.
    /// </summary>
    public void SetCCoefficients(float[] coef)
    {
        if (coef.Length >= 18)
        {
            Array.Copy(coef, cCoefficients, coef.Length);
        }
    }


    public float GetRadius()
    {
        return radius;
    }

    /// <summary>
    /// During play the WheelCollider radius is updated too. That collider exists only in
    /// oldSuspension mode; the raycast mode reads radius directly each step.
    /// </summary>
    public void SetRadius(float Value)
    {
        radius = Value;

        if (Application.isPlaying)
        {
            if (wheelCollider != null)
            {
                wheelCollider.radius = radius;
            }
        }

    }

    public float GetSuspensionTravel()
    {
        return suspensionTravel;
    }

    /// <summary>
    /// During play this also pushes the new travel to the WheelCollider when one is attached.
    /// </summary>
    public void SetSuspensionTravel(float Value)
    {
        suspensionTravel = Value;

        if (Application.isPlaying)
        {
            if (wheelCollider != null)
            {
                wheelCollider.suspensionDistance = suspensionTravel;
            }
        }
    }

    public float GetDampingRatio()
    {
        return dampingRatio;
    }

    /// <summary>
    /// During play, SetSuspension re-derives the damper from the new ratio. It also rebuilds the
    /// peak-slip tables.
    /// </summary>
    public void SetDampingRatio(float Value)
    {
        dampingRatio = Value;

        if (Application.isPlaying)
        {
            SetSuspension();
        }
    }

    public float GetInertia()
    {
        return inertia;
    }

    public void SetInertia(float Value)
    {
        inertia = Value;
    }

    public float GetToeAngle()
    {
        return ToeAngle;
    }

    public void SetToeAngle(float Value)
    {
        ToeAngle = Value;
    }

    /// <summary>
    /// In play mode CamberAngle is overwritten every step by the steering-dependent camber in
    /// RoadForce, so the base value is kept in CamberAngleOld and returned here. In edit mode only
    /// CamberAngle exists.
    /// </summary>
    public float GetCamberAngle()
    {
        if (Application.isPlaying)
        {
            return CamberAngleOld;
        }
        else
        {
            return CamberAngle;
        }

    }

    /// <summary>
    /// Unlike GetCamberAngle, this returns the live value, which includes the steering-induced
    /// camber during play.
    /// </summary>
    public float GetCurrentCamberAngle()
    {

        return CamberAngle;
       
    }

    /// <summary>
    /// During play both fields are set, so the new base camber is visible at once, before the next
    /// step recomputes CamberAngle.
    /// </summary>
    public void SetCamberAngle(float Value)
    {
        if (Application.isPlaying)
        {
            CamberAngleOld = Value;
            CamberAngle = CamberAngleOld;
        }
        else
        {
            CamberAngle = Value;
        }
       
    }

    public float GetBrakeFrictionTorque()
    {
        return brakeFrictionTorque;
    }

    public void SetBrakeFrictionTorque(float Value)
    {
        brakeFrictionTorque = Value;
    }

    public float GetHandBrakeFrictionTorque()
    {
        return handbrakeFrictionTorque;
    }

    public void SetHandBrakeFrictionTorque(float Value)
    {
        handbrakeFrictionTorque = Value;
    }

    public float GetFrictionTorque()
    {
        return frictionTorque;
    }

    public void SetFrictionTorque(float Value)
    {
        frictionTorque = Value;
    }

    /// <summary>
    /// During play RoadForce rewrites maxSteeringAngle with the Ackermann factor, so the base limit
    /// is read from maxSteeringAngleOld.
    /// </summary>
    public float GetMaxSteeringAngle()
    {
        if (Application.isPlaying)
        {
            return maxSteeringAngleOld;
        }
        else
        {
            return maxSteeringAngle;
        }

    }

    /// <summary>
    /// During play only the base value changes. RoadForce copies it, possibly scaled by
    /// ackermanFactor, into maxSteeringAngle on the next contact step.
    /// </summary>
    public void SetMaxSteeringAngle(float Value)
    {
        if (Application.isPlaying)
        {
            maxSteeringAngleOld = Value;
        }
        else
        {
            maxSteeringAngle = Value;
        }

    }

    public float GetMassFraction()
    {
        return massFraction;
    }

    /// <summary>
    /// The mass fraction sets the static load Fn and through it the spring force, damper and slip
    /// tables, so during play SetSuspension reruns.
    /// </summary>
    public void SetMassFraction(float Value)
    {
        massFraction = Value;

        if (Application.isPlaying)
        {
            SetSuspension();
        }


    }

    public float GetAngularVelocity()
    {
        return angularVelocity;
    }

    public float GetSlipRatio()
    {
        return slipRatio;

    }

    public float GetSlipAngle()
    {
        return slipAngle;
    }

    public float GetSlipVelo()
    {
        return slipVelo;
    }

    public float GetCompression()
    {
        return compression;
    }

    public Vector3 GetWheelVelo()
    {
        return wheelVelo;
    }

    public float GetSpringForceRatio()
    {
        return springForceRatio;
    }

    /// <summary>
    /// The ratio scales fullCompressionSpringForce. That value also bounds the load range of the
    /// peak-slip tables, which SetSuspension rebuilds during play.
    /// </summary>
    public void SetSpringForceRatio(float Value)
    {
        springForceRatio = Value;

        if (Application.isPlaying)
        {
            SetSuspension();
        }
    }

    /// <summary>
    /// Compression is zeroed when there is no contact and clamped to 0..1 when there is one, so a
    /// contact with zero compression also reads as not grounded here.
    /// </summary>
    public bool GetOnGround()
    {
        if (compression == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public Vector3 GroundNormal
    {
        get { return groundNormal; }
    }

    public float UnitSlip
    {
        get { return unitSlip; }
    }

    public float UnitAngle
    {
        get { return unitAngle; }
    }
    #endregion

    #region Private Variables
    /// <summary>
    /// Base camber during play; RoadForce derives the live CamberAngle from it plus steering.
    /// </summary>
    private float CamberAngleOld;
    /// <summary>
    /// Set from the hit normal on each contact step. The camber computation in FixedUpdate reads it
    /// before it is refreshed, so it holds the previous step's normal there.
    /// </summary>
    private Vector3 groundNormal;
    /// <summary>
    /// In oldSuspension mode this is the absolute WheelHit force. In raycast mode it is a smoothed
    /// spring-minus-damper force, floored at zero.
    /// </summary>
    private float normalForce;
    private float friction2;
    private float tyreWarm;
    private Rigidbody body;
    private float oldAngle;
    private IRDSCarControllInput carVar;
    private WheelHit hit;
    /// <summary>
    /// Static load share in newtons: body mass times massFraction times gravity. It is recomputed
    /// in SetSuspension.
    /// </summary>
    private float Fn;
    /// <summary>
    /// Impulse threshold in rad/s applied each step; see frictionDeltaW in RoadForce for how torque
    /// becomes this value.
    /// </summary>
    private Vector3 suspensionForce;
    private Vector3 roadForce;
    private Vector3 up;
    private Vector3 LVelocity;
    private Transform camberTransform;
    private Vector3 velLocal;
    private WheelCollider wheelCollider;
    private KalmanTest.Kalman kalmanx;
    /// <summary>
    /// Unworn peak slip ratio and angle. UpdateMaxSlips sets them each contact step, and the wear
    /// code scales maxSlip and maxAngle from them.
    /// </summary>
    private float maxSlipLower;
    private float maxAngleLower;
    /// <summary>
    /// 100-entry tables of peak slip ratio and peak slip angle, one per load band, filled by
    /// InitSlipMaxima.
    /// </summary>
    private float[] slipR;
    private float[] slipA;
    /// <summary>
    /// Velocity state owned by Mathf.SmoothDamp for normalForce; it must persist between steps.
    /// </summary>
    private float suspRefVel;
    /// <summary>
    /// Compression beyond full travel (compression above 1). The raycast suspension feeds it to the
    /// bump stop.
    /// </summary>
    private float overtravelCompresion;
    #endregion

    #region Public Variables

    public float ToeAngle;
    public float CamberAngle;
    public float handbrakeFrictionTorque;
    /// <summary>
    /// Base steering limit during play; see GetMaxSteeringAngle.
    /// </summary>
    public float maxSteeringAngleOld;
    public GameObject model;
    public GameObject modelCalliper;
    public float[] cCoefficients;
    public float driveTorque;
    public float driveFrictionTorque;
    public float brake;
    public float handbrake;
    public float steering;
    /// <summary>
    /// Added to the wheel's own inertia whenever spin changes are computed.
    /// </summary>
    public float drivetrainInertia;
    /// <summary>
    /// Extra force added along the suspension up vector in both suspension modes.
    /// </summary>
    public float suspensionForceInput;
    /// <summary>
    /// Wheel spin in rad/s. Free rolling gives forward speed divided by radius, and the
    /// surface-speed term in RoadForce cancels the ground velocity at that rate.
    /// </summary>
    public float angularVelocity;
    /// <summary>
    /// Clamped to -1..1 and smoothed at low speed in RoadForce.
    /// </summary>
    public float slipRatio;
    public float slipVelo;
    public float compression;
    public Vector3 wheelVelo;
    /// <summary>
    /// Accumulated spin angle, integrated from angularVelocity at the end of every FixedUpdate.
    /// </summary>
    public float rotation;
    public float slipAngle;
    /// <summary>
    /// Load-normalized friction estimates written as a side effect of the lateral (friction) and
    /// longitudinal (friction1) curve evaluations.
    /// </summary>
    public float friction;
    public float friction1;
    /// <summary>
    /// Warm-up level kept in 0..1 by the wear code in FixedUpdate.
    /// </summary>
    public float tyreTemp;
    public bool wear;
    /// <summary>
    /// Tracks the warmed b[2]. Once it reaches originalB2, FixedUpdate switches from the warm-up
    /// branch to the wear branch.
    /// </summary>
    public float tyreHot;
    /// <summary>
    /// Unworn b[2], captured in Awake or SetBCoefficients. Wear clamps b[2] between 10% and 100% of
    /// this value.
    /// </summary>
    public float originalB2;
    public float maxSlip;
    public float maxAngle;

    public float radius = 0.34f;
    public float suspensionTravel = 0.2f;
    /// <summary>
    /// Derived in SetSuspension as fullCompressionSpringForce times dampingRatio; the default is
    /// replaced there.
    /// </summary>
    private float damping = 5000f;
    public float dampingRatio = 0.7f;
    public float inertia = 2.2f;
    public float grip = 1f;
    public float brakeFrictionTorque = 4000f;
    public float frictionTorque = 10f;
    public float maxSteeringAngle = 28f;
    public float massFraction = 0.25f;
    /// <summary>
    /// Lateral curve coefficients, 15 entries. Index 2 is the entry that tyre warm-up and wear
    /// rewrite.
    /// </summary>
    public float[] a = { 1.799f, 0f, 1688f, 4140f, 6.026f, 0f, -0.3589f, 1f, 0f, -0.006111f, -0.03244f, 0f, 0f, 0f, 0f };
    /// <summary>
    /// Longitudinal curve coefficients, 14 entries. Index 2 is rewritten by warm-up and wear.
    /// </summary>
    public float[] b = { 1.65f, 0f, 1688f, 0f, 229f, 0f, 0f, 0f, -10f, 0f, 0f, 0f, 0f, 0f };
    public float originala2;
    private float tyreWarma2;

    /// <summary>
    /// Static load times springForceRatio. It sets the WheelCollider spring and is also the top
    /// load of the peak-slip tables.
    /// </summary>
    private float fullCompressionSpringForce = 5000f;
    public float springForceRatio = 2f;
    private Quaternion localRotation = Quaternion.identity;
    public float tyreHardness = 10000f;
    /// <summary>
    /// Despite the initial 100, each wear step overwrites this with the amount removed from a[2]
    /// and b[2] in that step.
    /// </summary>
    private float tyreWear = 100f;
    /// <summary>
    /// Rate of compression change per second; positive while compressing.
    /// </summary>
    public float compresionRatio;
    public float ackermanFactor = 1.5f;
    public float camberSteeringFactor = 0.25f;
    public float staticFrictionCoefficient = 1f;
    public float materialFriction = 1f;
    /// <summary>
    /// Position of the ground material in skidmarks.physicsMaterials. The values -1 to -4 mark the
    /// track, grass, sand and grass-sand entries, and -5 marks no match.
    /// </summary>
    public int materialIndex = -1;
    /// <summary>
    /// Height of the car's center of mass in this wheel's space, clamped to 0.05..1.
    /// </summary>
    private float torqueDist;
    public Vector3 wheelLocalPosition;
    public bool isFront;
    public bool isLeft;
    public float materialBumpFactor;
    public float materialSinkFactor;
    public float rollingFriction;
    /// <summary>
    /// Radius minus the ground material's sink factor, used for contact distance and the
    /// WheelCollider radius.
    /// </summary>
    private float tempRadius;
    public IRDSSkidmarks skidmarks;

    /// <summary>
    /// True uses a WheelCollider for contact and spring; false uses raycasts and the spring model
    /// in SuspensionForce.
    /// </summary>
    public bool oldSuspension = true;
    public float newSuspensionRebound = 4000f;
    public float newSuspensionBounce = 2500f;
    public float newSuspensionSpring = 50000f;
    public float newSuspensionBumpStopRate = 150000f;
    public float newSuspensionSpringFactorMin = 0.1f;
    public float newSuspensionSpringFactorMax = 0.2f;
    public float newSuspensionDampFactorMin = 0.1f;
    public float newSuspensionDampFactorMax = 0.2f;

    /// <summary>
    /// Limits on normalized slip (slip over peak slip) in CombinedForce; 1 marks the curve peak.
    /// </summary>
    public float slipRatioClamp = 1.5f;
    public float slipAngleClamp = 1.5f;

    public float multiplierFY = 1f;
    public float multiplierFX = 1f;

    public Vector3 tireAngles = Vector3.zero;

    //Calculated forces

    public float roadforce;
    public float Fy, Fx;
    /// <summary>
    /// Scales the pitch torque added from longitudinal force times radius.
    /// </summary>
    public float wheelieMultiplier = 0f;
    /// <summary>
    /// 0 evaluates each curve at the combined slip and keeps per-axis signs; any other value uses
    /// each axis's own slip and directs the total along the slip velocity.
    /// </summary>
    public int tyreMode = 0;
    public PhysicMaterial currentMaterial;
    public PhysicMaterial lastMaterial;

    public bool isPoweredWheel = false;

    public float maxCamberAngle = 25f;

    public RaycastHit hit1;
    public bool realTireMode;
    /// <summary>
    /// Camber used by the lateral and moment curves. With suspensionType Old it equals CamberAngle;
    /// otherwise it comes from the ground normal.
    /// </summary>
    private float calcCamberAngle;
    /// <summary>
    /// Selects how camber is found in FixedUpdate and which lateral-force branch CalcLateralForce
    /// takes.
    /// </summary>
    public SuspensionType suspensionType;


    [Serializable]
    public class IRDSBasicSuspension
    {
        /// <summary>
        /// Chassis pivot and wheel hub of a single swinging arm, in the wheel's parent space.
        /// </summary>
        public Vector3 hinge_anchor;
        public Vector3 wheel_hub;

        private Vector3 hinge_arm;
        private float hinge_radius;

        private Vector3 hinge_anchor1;

        /// <summary>
        /// The hub is raised by displacement_fraction times travel and then pulled back to the arm
        /// length, so the wheel follows a circle around the pivot. Example: arm (0.5, 0, 0),
        /// fraction 1, travel 0.2 gives (0.5, 0.2, 0), rescaled to length 0.5 as about (0.464,
        /// 0.186, 0) from the pivot.
        /// </summary>
        public Vector3 GetWheelPosition(float displacement_fraction, float suspensionTravel)
        {
            Vector3 local_move = hinge_arm + Vector3.up * displacement_fraction * suspensionTravel;
            local_move = local_move.normalized * hinge_radius;
            return hinge_anchor1 + local_move;
        }

        /// <summary>
        /// Stores the arm vector and its length, then shifts the pivot so that the hub lands on
        /// localPos. The arm keeps its shape but moves with the wheel's actual position.
        /// </summary>
        public void Init(Vector3 localPos)
        {
            hinge_anchor1 = hinge_anchor;
            hinge_arm = wheel_hub - hinge_anchor1;
            hinge_radius = hinge_arm.magnitude;
            hinge_anchor1 += localPos - wheel_hub;
        }
    }
    [Serializable]
    public class IRDSWishboneSuspension
    {
        enum pointType
        {
            UPPER_CHASSIS,
            LOWER_CHASSIS,
            UPPER_HUB,
            LOWER_HUB
        }
        /// <summary>
        /// Rotation of the upright for the last GetWheelPosition call; it is mirrored for left
        /// wheels.
        /// </summary>
        public Quaternion mountrot;
        public Vector3 up_ch0;
        public Vector3 up_hub;
        public Vector3 lo_ch0;
        public Vector3 lo_hub;


        private Vector3 rel_uc_uh;
        private Vector3 rel_lc_lh;
        private Vector3 rel_lh_uh;

        private float rel_uc_uh_magnitude;
        private float rel_lc_lh_magnitude;

        private Vector3 localwheelpos;
        private Vector3 axiswd;
        public Vector3 rot_lo_hub;
        public Vector3 rot_up_hub;

        /// <summary>
        /// Each arm is treated as an isosceles triangle whose base is the vertical offset ele from
        /// the lower chassis pivot. This gives each arm's swing angle, signed like ele. When |ele|
        /// exceeds twice an arm's length the acos turns NaN and the angle falls back to 0. Example:
        /// arm 0.3, ele 0.1 gives acos(0.17/0.18), about 19.2 degrees. The hubs swing about axiswd,
        /// the upright tilt comes from the new hub-to-hub vector, and the height is then set
        /// straight from the travel.
        /// </summary>
        public Vector3 GetWheelPosition(float displacement_fraction, Vector3 wheelLocalPosition, float suspensionTravel,bool isLeft)
        {
            float chassis_fraction = displacement_fraction * suspensionTravel;
            float ele = chassis_fraction - (wheelLocalPosition.y - lo_ch0.y);

            float arm_angle = IRDSWheel.angle_from_sides(rel_uc_uh_magnitude, rel_uc_uh_magnitude, ele) * Mathf.Sign(ele);
            float lower_angle = IRDSWheel.angle_from_sides(rel_lc_lh_magnitude, rel_lc_lh_magnitude, ele) * Mathf.Sign(ele);

            if (Single.IsNaN(arm_angle)) arm_angle=0;
            if (Single.IsNaN(lower_angle)) lower_angle = 0;

            rot_lo_hub = IRDSWheel.RotatePointAroundPivot(lo_hub, lo_ch0, axiswd*-lower_angle*Mathf.Rad2Deg);
            rot_up_hub = IRDSWheel.RotatePointAroundPivot(up_hub, up_ch0, axiswd * -arm_angle * Mathf.Rad2Deg);

            Vector3 new_arm = rot_up_hub - rot_lo_hub;
            float new_angle = Mathf.Atan2(new_arm.x,new_arm.y)*Mathf.Rad2Deg;

            localwheelpos = IRDSWheel.RotatePointAroundPivot(wheelLocalPosition,lo_ch0,axiswd*lower_angle*Mathf.Rad2Deg);
            localwheelpos.y = (displacement_fraction-1f)* suspensionTravel;
            mountrot = Quaternion.AngleAxis(new_angle*(isLeft?-1:1), axiswd);
            return localwheelpos;
        }

        /// <summary>
        /// Caches both arm vectors and lengths and the upright. The hinge axis is the cross of the
        /// lower arm and the upright; scaling by 100 before normalizing keeps a small cross product
        /// above the magnitude below which Unity's normalized returns zero.
        /// </summary>
        public void Init()
        {
            rel_lc_lh = lo_hub - lo_ch0;
            rel_lc_lh_magnitude = rel_lc_lh.magnitude;
            rel_uc_uh = up_hub - up_ch0;
            rel_uc_uh_magnitude = rel_uc_uh.magnitude;
            rel_lh_uh = up_hub - lo_hub;
            axiswd = (Vector3.Cross(-rel_lc_lh, rel_lh_uh)*100).normalized;
        }
    }

    [Serializable]
    public class IRDSMacPhersonSuspension
    {
        /// <summary>
        /// Strut top, lower-arm end at the hub, and lower-arm chassis hinge.
        /// </summary>
        public Vector3 top;
        public Vector3 end;
        public Vector3 hinge;

        public Quaternion mountrot;
        private Vector3 hinge_end;
        private Vector3 end_top;
        private Vector3 rotaxis;
        private Vector3 localwheelpos;
        private float hinge_end_magnitude;

        public Vector3 tempEnd;
        /// <summary>
        /// The lower arm swings by the isosceles-triangle angle for the vertical offset from the
        /// hinge. A NaN result, when the offset exceeds twice the arm, becomes 0. The arm end is
        /// rotated about the axis stored by the previous call or Init, and the axis is recomputed
        /// from the moved end afterwards. The result therefore depends on the order of calls. The
        /// strut tilt comes from the top-to-end vector.
        /// </summary>
        public Vector3 GetWheelPosition(float displacement_fraction, float suspensionTravel, Vector3 wheelLocalPosition, bool isLeft)
        {
            float chassis_fraction = displacement_fraction * suspensionTravel;
            float e = chassis_fraction;
            float e1 = e - (wheelLocalPosition.y - hinge.y);
            float angle = IRDSWheel.angle_from_sides(hinge_end_magnitude,hinge_end_magnitude, e1) * Mathf.Sign(e1);

            if (Single.IsNaN(angle)) angle = 0;

            tempEnd = IRDSWheel.RotatePointAroundPivot(end,hinge,rotaxis*-angle*Mathf.Rad2Deg);
            hinge_end = tempEnd - hinge;
            rotaxis = Vector3.Cross(-hinge_end,end_top).normalized;
            Vector3 new_arm = (top-tempEnd);
            float new_angle = Mathf.Atan2(new_arm.x,new_arm.y)*Mathf.Rad2Deg;
            localwheelpos = IRDSWheel.RotatePointAroundPivot(wheelLocalPosition, hinge, rotaxis*angle*Mathf.Rad2Deg);
            localwheelpos.y = (displacement_fraction - 1f) * suspensionTravel;
            mountrot = Quaternion.AngleAxis(new_angle * (isLeft ? -1 : 1), rotaxis);
            return localwheelpos;

        }
        /// <summary>
        /// Resets the moving arm end to its rest point and derives the first rotation axis. Call it
        /// before GetWheelPosition.
        /// </summary>
        public void Init()
        {
            tempEnd = end;
            hinge_end = end - hinge;
            end_top = top - end;
            hinge_end_magnitude = hinge_end.magnitude;
            rotaxis = Vector3.Cross(-hinge_end, end_top).normalized;
        }
    }

    public enum SuspensionType
    {
        Old,
        Basic,
        MacPherson,
        Double_Whishbone
    }

    [SerializeField]
    public IRDSBasicSuspension basicSuspension = new IRDSBasicSuspension();
    [SerializeField]
    public IRDSMacPhersonSuspension macPhersonSuspension = new IRDSMacPhersonSuspension();
    [SerializeField]
    public IRDSWishboneSuspension wishBoneSuspension = new IRDSWishboneSuspension();


    /// <summary>
    /// -1 sets every bit, so the raycasts consider all layers.
    /// </summary>
    public LayerMask layers = -1;
    /// <summary>
    /// Set in Awake from the version string; it switches the WheelCollider spring and
    /// target-position scaling in SetSuspension and SuspensionForce.
    /// </summary>
    private bool isUnity5 = false;
    public enum ContactPatchType
    {
        Wheel_hub_position,
        Real_contact_patch
    }
    /// <summary>
    /// Chooses whether tire force and slip velocity are taken at the ground hit point or at the
    /// hub.
    /// </summary>
    public ContactPatchType contactPatchType = ContactPatchType.Wheel_hub_position;
    /// <summary>
    /// Child placed at the contact patch. Before each step RoadForce moves it onto the force point,
    /// and its axes define the lateral (x) and longitudinal (z) frame of the tire forces.
    /// </summary>
    private Transform CPTransform;
    private float unitSlip;
    private float unitAngle;
    /// <summary>
    /// Smoothed holding force applied in place of tire forces while the car is almost still and not
    /// driven.
    /// </summary>
    private Vector3 actualStaticForce = Vector3.zero;
    #endregion

    #region Events

    /// <summary>
    /// Unity calls this after Awake, so in oldSuspension mode the collider has already been found
    /// or added there.
    /// </summary>
    void OnEnable()
    {
        if (oldSuspension)
        {
            wheelCollider.motorTorque = 1f;
        }
    }

    /// <summary>
    /// Order matters here. The original a[2] and b[2] must be captured before the wear block lowers
    /// them, the body must be found before SetSuspension, and the tire model is re-parented under
    /// the camber transform so camber rotations move it. Disabled components return before the
    /// collider setup and SetSuspension.
    /// </summary>
    void Awake()
    {

        if (Application.unityVersion.StartsWith("5"))
        {
            isUnity5 = true;
        }

        basicSuspension.Init(transform.localPosition);
        macPhersonSuspension.Init();
        wishBoneSuspension.Init();

        if (!transform.parent)
        {
            wear = false;
        }

        wheelLocalPosition = transform.localPosition;

        switch (wheelPosition)
        {
            case "FL":
                isLeft = true;
                isFront = true;
                break;
            case "FR":
                isLeft = false;
                isFront = true;
                break;
            case "RL":
                isLeft = true;
                isFront = false;
                break;
            case "RR":
                isLeft = false;
                isFront = false;
                break;
        }

        // Sets a floor of 2.2 on inertia; there is no upper limit.
        inertia = Mathf.Clamp(inertia, 2.20f, float.MaxValue);

        if (cCoefficients.Length < 18)
        {
            GetCCoefficientsDefault();
        }

        // The camber child sits at the wheel origin with no rotation, so FixedUpdate's up vector
        // matches the wheel's until something rotates this child.
        camberTransform = new GameObject().transform;
        camberTransform.name = "CamberTransform";
        camberTransform.parent = transform;

        camberTransform.localScale = Vector3.one;
        camberTransform.localPosition = Vector3.zero;
        camberTransform.localEulerAngles = Vector3.zero;
        model.transform.parent = camberTransform;

        // Caliper parent carries the fixed tireAngles orientation, independent of the camber
        // child.
        GameObject anglesParent = new GameObject();
        anglesParent.transform.parent = transform;
        anglesParent.transform.localScale = Vector3.one;
        anglesParent.transform.localPosition = Vector3.zero;
        anglesParent.transform.localEulerAngles = tireAngles;
        anglesParent.name = "CaliperParent";
        modelCalliper.transform.parent = anglesParent.transform;

        CPTransform = new GameObject("CPTransform").transform;
        CPTransform.SetParent(transform);
        CPTransform.localScale = Vector3.one;
        // Starts one radius below the hub. RoadForce moves it to the actual force point each step.
        CPTransform.localPosition = new Vector3(0, -radius, 0);
        CPTransform.localEulerAngles = Vector3.zero;

        originalB2 = b[2];

        originala2 = a[2];

        wheelTransform = transform;

        var root = transform.root;

        if (root != null)
        {
            // The Rigidbody and the car input component are both taken from the hierarchy root, so
            // the wheel must sit under the car's root object.
            body = root.GetComponent<Rigidbody>();
        }

        carVar = root.GetComponent<IRDSCarControllInput>();

        // Uses the center of mass's height in this wheel's local space, clamped to 0.05..1.
        torqueDist = Mathf.Clamp(transform.InverseTransformPoint(carVar.centerOfMass.transform.position).y, 0.05f, 1.0f);

        if (!enabled)
        {
            return;
        }

        wheelCollider = gameObject.GetComponent<WheelCollider>();

        // Raycast mode removes any existing collider so it cannot add its own suspension, while
        // the old mode creates one when none exists.
        if (wheelCollider == null)
        {
            if (oldSuspension)
            {
                wheelCollider = gameObject.AddComponent<WheelCollider>();
            }
        }
        else if (!oldSuspension)
        {
            Destroy(wheelCollider);
        }

        // Captures the inspector values as the base steering limit and camber before RoadForce
        // starts rewriting the live fields.
        maxSteeringAngleOld = maxSteeringAngle;
        CamberAngleOld = CamberAngle;

        SetSuspension();
        
        // When radius is more than 0.095 times inertia, inertia is replaced by radius times 2.8
        // over 0.34. With the defaults, 0.34 / 2.2 / 0.095 is about 1.63, so inertia becomes 2.8.
        inertia = (radius / inertia / 0.095f) > 1f ? (radius * 2.80f / 0.34f) : inertia;
        tempRadius = radius;

        // One step runs with wear off so UpdateMaxSlips fills maxSlip and maxAngle. Then a[2],
        // b[2] and the peak slips start 10% low, and tyreWarm and tyreWarma2 hold the 10% gap that
        // warming restores. Example: b[2] 1688 becomes 1519.2 with tyreWarm 168.8.
        if (wear)
        {
            wear = false;
            FixedUpdate();
            wear = true;

            b[2] -= originalB2 * 0.1f;
            a[2] -= originala2 * 0.1f;

            tyreWarm = originalB2 - b[2];

            maxSlipLower = maxSlip;
            maxAngleLower = maxAngle;

            maxAngle -= maxAngleLower * 0.1f;
            maxSlip -= maxSlipLower * 0.1f;
            tyreWarma2 = originala2 - a[2];
        }
    }

    /// <summary>
    /// Fn is mass times massFraction times gravity; the full-compression spring force is Fn times
    /// springForceRatio, and the damper is that force times dampingRatio. Example: 1200 kg, 0.25
    /// and 9.81 m/s² give Fn 2943 N, a spring force of 5886 N and a damper of 4120. The slip tables
    /// are rebuilt at the end because their load range depends on the spring force.
    /// </summary>
    public void SetSuspension()
    {
        if (body == null)
        {
            var root = transform.root;

            if (root != null)
            {
                body = root.GetComponent<Rigidbody>();
            }
        }

        Fn = body.mass * massFraction * -Physics.gravity.y;
        fullCompressionSpringForce = Fn * springForceRatio;
        damping = fullCompressionSpringForce * dampingRatio;

        if (!enabled)
        {
            return;
        }

        // The collider's friction curves are zeroed so it only holds the car up. Every tire force
        // then comes from this script.
        if (oldSuspension)
        {
            wheelCollider.radius = radius;
            WheelFrictionCurve friction = wheelCollider.forwardFriction;
            friction.stiffness = 0;
            friction.asymptoteSlip = 0;
            friction.asymptoteValue = 0;
            friction.extremumSlip = 0;
            friction.extremumValue = 0;

            wheelCollider.forwardFriction = friction;
            wheelCollider.sidewaysFriction = friction;

            wheelCollider.suspensionDistance = suspensionTravel;

            JointSpring suspensionSpring = wheelCollider.suspensionSpring;

            // Unity 5 uses a mid-travel target and ten times the spring. Other versions keep the
            // spring and use a tenth of the damper with a zero target.
            if (isUnity5)
            {
                suspensionSpring.damper = damping;
                suspensionSpring.spring = fullCompressionSpringForce * 10.0f;
                suspensionSpring.targetPosition = 0.5f;
            }
            else
            {
                suspensionSpring.damper = damping / 10.0f;
                suspensionSpring.spring = fullCompressionSpringForce;
                suspensionSpring.targetPosition = 0.0f;
            }

            wheelCollider.suspensionSpring = suspensionSpring;
        }

        InitSlipMaxima();
    }

    /// <summary>
    /// Skidmarks come from the car controller's visuals when available, otherwise from an
    /// IRDSCarVisuals on the parent. The material lookups need them for their factors.
    /// </summary>
    void Start()
    {
        if (oldSuspension)
        {
            wheelCollider.motorTorque = 1f;
        }

        if (carVar != null && carVar.CarVisuals != null && carVar.CarVisuals.GetSkidmarks() != null)
        {
            skidmarks = carVar.CarVisuals.GetSkidmarks();
        }
        else
        {
            skidmarks = transform.parent.GetComponent<IRDSCarVisuals>().GetSkidmarks();
        }
    }

    /// <summary>
    /// Raycast mode builds the force itself and returns it together with suspensionForceInput. Old
    /// mode leaves the spring to the WheelCollider, only jitters its target and radius, and returns
    /// just suspensionForceInput along up.
    /// </summary>
    private Vector3 SuspensionForce(float tempSuspensionT)
    {

        if (!oldSuspension)
        {
            // Bounce damping applies while compressing or at rest, and rebound damping while
            // extending.
            float compFactor = newSuspensionBounce;

            if (compresionRatio < 0)
            {
                compFactor = newSuspensionRebound;
            }

            float extraForce = compresionRatio + 0.5f;
            // Lerp clamps its factor, so the damping factor is at its maximum for compression
            // rates at or below -0.5/s and at its minimum at or above 0.5/s.
            float dampF = Mathf.Lerp(newSuspensionDampFactorMax, newSuspensionDampFactorMin, extraForce);
            float supC = compression * tempSuspensionT;
            float supCFactor = Mathf.Lerp(newSuspensionSpringFactorMin, newSuspensionSpringFactorMax, compression);
            // Spring force grows with both displaced travel and a compression-weighted factor.
            // Example with the defaults: compression 0.5 and travel 0.2 give 0.1 × 0.15 × 50000 =
            // 750 N.
            float actualForce = supC * supCFactor * newSuspensionSpring;
            // Example: compressing at 1/s uses factor 0.1 and bounce 2500, giving -250.
            // Subtracting it raises the 750 N spring force to 1000 N.
            float damper = dampF * compFactor * -compresionRatio;
            float extraCompresion = overtravelCompresion * tempSuspensionT;

            // The bump stop adds stiffness only for travel past full compression.
            if (extraCompresion > 0)
            {
                actualForce += newSuspensionBumpStopRate * extraCompresion;
            }

            tempRadius = radius - materialSinkFactor;

            // The reported normal force is smoothed over about 0.1 s and floored at 0. The force
            // returned below is not smoothed.
            normalForce = Mathf.SmoothDamp(normalForce, actualForce - damper, ref suspRefVel, .1f);

            if (normalForce < 0)
            {
                normalForce = 0;
            }

            return ((actualForce - damper + suspensionForceInput) * up);
        }
        else
        {
            // Lerp clamps its factor, so the jitter grows to the full bump factor at 10 m/s
            // forward and stays 0 in reverse; it never exceeds the travel.
            float decompresion = Mathf.Clamp(Mathf.Lerp(0, materialBumpFactor, velLocal.z / 10f), 0, tempSuspensionT);
            tempRadius = radius - materialSinkFactor;
            JointSpring suspensionSpring = wheelCollider.suspensionSpring;

            if (decompresion != 0)
            {
                if (isUnity5)
                {
                    suspensionSpring.targetPosition = Mathf.Clamp01(UnityEngine.Random.Range(0.5f - decompresion, 0.5f + decompresion));
                }
                else
                {
                    suspensionSpring.targetPosition = Mathf.Clamp01(UnityEngine.Random.Range(-decompresion, decompresion));
                }

                wheelCollider.suspensionSpring = suspensionSpring;
            }

            if (wheelCollider.radius != tempRadius)
            {
                wheelCollider.radius = tempRadius;
            }

            return (suspensionForceInput * up);
        }
    }

    /// <summary>
    /// The radius parameter is not used. The result is the longitudinal slip velocity divided by
    /// the ground speed and faded in at low speed. Example at 50 Hz: 10 m/s with slip velocity -1
    /// gives 0.1 at full blend.
    /// </summary>
    float SlipRatio(float radius, float wMagnitud)
    {
        float vThreshold = 8f;
        float vm = Mathf.Abs(velLocal.z);

        if (vm == 0)
        {
            return 0f;
        }

        // The blend threshold scales with the physics step: 8 m/s at a 0.02 s step, 4 m/s at 0.01
        // s.
        float blendFactor = Mathf.Clamp01(vm / (vThreshold / (0.02f / Time.fixedDeltaTime)));
        float desWMag = Mathf.Max(wMagnitud, float.Epsilon);
        float sr = -(LVelocity.z) / desWMag;
        return (sr * blendFactor);
    }

    float SlipAngle(float wMagnitud)
    {
        float vThreshold = 2f;
        // Fades in up to 2 m/s at a 0.02 s step. The blend is applied squared below, so at 1 m/s
        // the angle is multiplied by 0.25.
        float blendFactor = Mathf.Clamp01(wMagnitud / (vThreshold / (0.02f / Time.fixedDeltaTime)));
        float vz = LVelocity.z - (angularVelocity * radius);

        // A zero longitudinal term is replaced by float.Epsilon so the division cannot fail; the
        // arctangent then gives close to ±90 degrees.
        if (vz == 0)
        {
            vz = float.Epsilon;
        }

        float sa = Mathf.Atan(LVelocity.x / vz) * blendFactor * blendFactor * Mathf.Rad2Deg;
        return sa;
    }

    /// <summary>
    /// Builds the tire's ground velocity in the contact frame and derives spin, slips and the
    /// combined tire force from it. It then updates angularVelocity and returns the force in
    /// CPTransform's local frame, x lateral and z longitudinal. It depends on normalForce and the
    /// peak slips being set for this step.
    /// </summary>
    Vector3 RoadForce(Vector3 pos1, float radius)
    {

        wheelVelo = body.GetPointVelocity(pos1);
        CPTransform.position = pos1;
        velLocal = CPTransform.InverseTransformDirection(wheelVelo);
        // The vertical component is dropped so only ground-plane velocity drives slip.
        velLocal = new Vector3(velLocal.x, 0, velLocal.z);
        float velMagnitud = velLocal.magnitude;
        float wheelInertia = inertia + drivetrainInertia;
        float rollingFrictionVal = frictionTorque;

        if (rollingFriction != 0f)
        {
            // Blends from the fixed friction torque to load-based rolling resistance as car speed
            // rises, reaching the full load-based value at 15.
            rollingFrictionVal = Mathf.Lerp(frictionTorque, rollingFriction * normalForce, carVar.GetCarSpeed() / 15);
        }

        float brakeFT = brakeFrictionTorque;
        float handBrakeFT = handbrakeFrictionTorque;

        // Brake torques are doubled at or below 3 m/s.
        if (velMagnitud <= 3)
        {
            brakeFT *= 2;
            handBrakeFT *= 2;
        }

        float totalFriction = (brakeFT * brake) + (handBrakeFT * handbrake) + rollingFrictionVal;

        float frictionImpulse = totalFriction * Time.deltaTime;

        // Torque becomes a per-step spin change. Example: full brake 4000 plus rolling 10, at a
        // 0.02 s step with inertia 2.8, removes about 28.6 rad/s per step.
        float frictionDeltaW = frictionImpulse / wheelInertia;

        // The toe offset is added to the public steering field itself, mirrored for the right
        // wheel below. While turning one way the steering limit grows by ackermanFactor, and
        // camber leans with steering from the base value. Example, left wheel: base camber -2,
        // steering -0.5 and factor 0.25 give -2 + 5.5 × 0.5 × 0.25 = -1.3125.
        if (isLeft)
        {
            if (maxSteeringAngle != 0f)
            {
                steering += ToeAngle / maxSteeringAngle;

                if (steering < 0)
                {
                    maxSteeringAngle = maxSteeringAngleOld * ackermanFactor;
                    CamberAngle = CamberAngleOld + ((Mathf.Abs(CamberAngleOld) + 3.5f) * -steering * camberSteeringFactor);
                }
                else
                {
                    maxSteeringAngle = maxSteeringAngleOld;

                    if (steering > 0)
                    {
                        CamberAngle = CamberAngleOld + ((Mathf.Abs(CamberAngleOld) + 3.5f) * -steering * camberSteeringFactor);
                    }
                    else
                    {
                        CamberAngle = CamberAngleOld;
                    }
                }
            }

        }

        if (!isLeft)
        {
            if (maxSteeringAngle != 0)
            {
                steering -= ToeAngle / maxSteeringAngle;

                if (steering > 0)
                {
                    maxSteeringAngle = maxSteeringAngleOld * ackermanFactor;
                    CamberAngle = CamberAngleOld + ((Mathf.Abs(CamberAngleOld) + 3.5f) * steering * camberSteeringFactor);
                }
                else
                {
                    maxSteeringAngle = maxSteeringAngleOld;

                    if (steering < 0)
                    {
                        CamberAngle = CamberAngleOld + ((Mathf.Abs(CamberAngleOld) + 3.5f) * steering * camberSteeringFactor);
                    }
                    else
                    {
                        CamberAngle = CamberAngleOld;
                    }
                }
            }
        }

        float steerAngle = maxSteeringAngle * steering;


        localRotation = Quaternion.Euler(0, steerAngle, 0);
        bool steeringStills = false;
        bool brakesReleased = (brake == 0 || brakeFrictionTorque == 0) && (handbrake == 0 || handbrakeFrictionTorque == 0);
        
        // The wheel rolls freely when coasting below 11 m/s with the brakes released, or when it
        // is unpowered and unbraked. Its spin is then set to the ground speed along the steered
        // direction divided by radius, and friction slows it afterwards.
        if ((carVar.inputTorque == 0 && velMagnitud < 11f && brakesReleased) || (!isPoweredWheel && brakesReleased))
        {

            steeringStills = true;

            float steerAngleRad = steerAngle * Mathf.Deg2Rad;
            angularVelocity = ((Mathf.Cos(steerAngleRad) * velLocal.z + Mathf.Sin(steerAngleRad) * velLocal.x) / radius);

            if (Mathf.Abs(angularVelocity) > frictionDeltaW)
            {
                angularVelocity -= frictionDeltaW * Mathf.Sign(angularVelocity);
            }
            else
            {
                angularVelocity = 0;
            }
        }
        // Contact slip velocity: the wheel's surface velocity along the steered backward direction
        // plus the ground velocity. It is zero when the wheel rolls without slipping.
        LVelocity = ((localRotation * -Vector3.forward) * angularVelocity * radius) + velLocal;
        // Near standstill without drive input the slip velocity is cut down; at 0.5 m/s it is
        // scaled by 0.1.
        if (velMagnitud < (1f) && carVar.inputTorque == 0)
        {
            float sf = velMagnitud / 5;
            LVelocity *= sf;
        }

        float currentSlipRatio = slipRatio;
        float currentSlipAngle = slipAngle;
        slipRatio = Mathf.Clamp(SlipRatio(radius, velMagnitud), -1, 1);
        // Lerp clamps its factor, so 85% of the change from last step's slip ratio is removed at
        // standstill or in reverse, and none of it at 2 m/s forward or more.
        float slipRatioCorrection = (slipRatio - currentSlipRatio) * 0.85f * Mathf.Lerp(1, 0, velLocal.z / 2f);
        slipRatio -= slipRatioCorrection;
        // The slip angle is damped the same way with 95%, so low-speed jitter stays small.
        slipAngle = Mathf.Clamp(SlipAngle(velMagnitud), -90, 90);
        float slipAngleCorrection = (slipAngle - currentSlipAngle) * 0.95f * Mathf.Lerp(1, 0, velLocal.z / 2f);
        slipAngle -= slipAngleCorrection;
        Vector3 forceWheel = grip * CombinedForce(normalForce, slipRatio, slipAngle);
        // Longitudinal force times radius over one step is the angular impulse that the road
        // returns to the wheel.
        roadforce = forceWheel.z * radius * Time.deltaTime;

        // While ABS is active the road does not change the wheel's spin this step.
        if (!carVar.absTriggered)
        {
            angularVelocity += -roadforce / wheelInertia;
        }

        // Driven or braked wheels lose friction spin here instead of in the free-rolling branch.
        // Spins within one step's friction stop at zero rather than reversing.
        if (!steeringStills)
        {

            if (Mathf.Abs(angularVelocity) > frictionDeltaW)
            {
                angularVelocity -= frictionDeltaW * Mathf.Sign(angularVelocity);
            }
            else
            {
                angularVelocity = 0;
            }
        }
        slipVelo = LVelocity.magnitude;
        angularVelocity -= slipRatioCorrection; //para mantener velocidad de slip ratio a 0 en ruedas
        return forceWheel;
    }

    /// <summary>
    /// Runs the whole wheel step. It finds contact, computes compression and its rate, updates the
    /// peak slips and material factors, gets the tire force and then the suspension force, applies
    /// forces to the body, and updates tyre wear. Without contact it clears the forces and only
    /// slows the spin by friction.
    /// </summary>
    void FixedUpdate()
    {
        float wradius = radius * wheelTransform.lossyScale.y;
        float suspDistT = suspensionTravel * wheelTransform.lossyScale.y;

        Vector3 wheelPos = wheelTransform.position;

        up = camberTransform.up;

        bool gHit = false;


        if (oldSuspension)
        {
            gHit = wheelCollider.GetGroundHit(out hit);
        }
        else
        {
            // Casts along the camber child's down direction, up to the travel plus the
            // sink-adjusted radius.
            gHit = Physics.Raycast(wheelPos, -up, out hit1, suspensionTravel+tempRadius, layers);

            if (!gHit)
            {
                gHit = false;

                float shortestDist = suspensionTravel + radius;
                // When the single ray finds nothing, every hit along travel plus the full radius
                // is scanned and the nearest non-trigger collider is kept.
                RaycastHit[] hits = Physics.RaycastAll(wheelPos, -up, suspensionTravel + radius, layers);

                foreach (RaycastHit ht in hits)
                {
                    if (!ht.collider.isTrigger)
                    {
                        if (ht.distance <= shortestDist)
                        {
                            hit1 = ht;
                            gHit = true;
                            shortestDist = ht.distance;
                        }
                    }
                }
            }

        }

        if (gHit)
        {
            if (suspensionType == SuspensionType.Old)
            {
                calcCamberAngle = CamberAngle;
            }
            else
            {
                // Camber is 90 degrees minus the angle between the ground normal and the camber
                // child's left, in degrees and mirrored for left wheels.
                float angle = Vector3.Dot(groundNormal, -camberTransform.right);
                calcCamberAngle = (isLeft ? -1 : 1) * (Mathf.PI / 2 - Mathf.Acos(angle)) * Mathf.Rad2Deg;
            }

            Vector3 fricpos = Vector3.zero;

            float lastCompression = compression;

            if (oldSuspension)
            {
                UpdatePhysicsMaterialFactors();

                groundNormal = hit.normal;
                fricpos = hit.point;
                normalForce = hit.force;

                if (normalForce < 0)
                {
                    normalForce = -normalForce;
                }


                // Compression is 1 minus the hub's free height above the radius, as a fraction of
                // travel. Example: travel 0.2, radius 0.34 and the hub 0.44 above the hit give 1 -
                // 0.1/0.2 = 0.5.
                compression = 1 - ((Vector3.Dot(wheelPos - hit.point, wheelTransform.up) - tempRadius) / suspDistT);


            }

            if (!oldSuspension)
            {
                UpdatePhysicsMaterialFactors(hit1);
                fricpos = hit1.point;
                groundNormal = hit1.normal; 
                // A random offset, scaled by the material bump factor and forward speed, is added
                // to the contact height to mimic a rough surface.
                float reference = Mathf.Clamp(Mathf.SmoothStep(0, materialBumpFactor, velLocal.z / 10), 0, suspDistT);
                reference = UnityEngine.Random.Range(-reference, reference) * 0.1f;
                compression = 1 - ((Vector3.Dot(wheelPos - fricpos, wheelTransform.up) - tempRadius - reference) / suspDistT);

            }

            tempRadius *= wheelTransform.lossyScale.y;

            if (compression < 0)
            {
                compression = 0;
            }

            // Travel past full compression is kept for the bump stop before compression is capped
            // at 1.
            if (compression > 1)
            {
                overtravelCompresion = compression - 1;
                compression = 1;
            }
            else
            {
                overtravelCompresion = 0;
            }

            // At load time the previous compression is ignored so the first rate is zero.
            if (Time.timeSinceLevelLoad == 0)
            {
                lastCompression = compression;
            }

            compresionRatio = (compression - lastCompression) / Time.deltaTime;


            // Runs before RoadForce so the force uses peak slips for the current load. In raycast
            // mode, normalForce still holds the previous step's value because SuspensionForce runs
            // afterwards.
            UpdateMaxSlips();
            if (contactPatchType == ContactPatchType.Real_contact_patch)
            {
                roadForce = RoadForce(fricpos, wradius);
            }
            else
            {
                roadForce = RoadForce(wheelPos, wradius);
            }

            suspensionForce = SuspensionForce(suspDistT);


            Vector3 finalRoadForce = CPTransform.TransformDirection(roadForce);

            if (debug)
            {
                Debug.DrawRay(wheelTransform.position, wheelTransform.TransformDirection(LVelocity), Color.yellow);
                Debug.DrawRay(new Vector3(wheelTransform.position.x, fricpos.y, wheelTransform.position.z), wheelTransform.right * roadForce.x / 1000, Color.magenta);
                Debug.DrawRay(new Vector3(wheelTransform.position.x, fricpos.y, wheelTransform.position.z), wheelTransform.forward * roadForce.z / 1000, Color.blue);
                Debug.DrawLine(wheelTransform.position, wheelTransform.position + Vector3.up * normalForce / 1000, Color.red);
                Debug.DrawLine(wheelTransform.position, wheelTransform.position + wheelVelo, Color.cyan);
                Debug.DrawLine(wheelTransform.position, wheelTransform.position - (wheelTransform.up * (suspensionTravel + radius)), Color.green);
            }

            // dS cancels out, so auxTorque equals the lateral force times the wheel radius. When
            // the force is applied at the hub, this roll torque stands in for applying it at
            // ground level.
            float dS = roadForce.x * torqueDist;
            float anguladorPeso = roadForce.x * (torqueDist + wradius);
            float auxTorque = anguladorPeso - dS;

            float magnitudSquared = body.velocity.sqrMagnitude;

            // Tire forces apply when the body moves, when there is drive input (with no
            // drivetrain, or in a gear index other than 1), or when steering. Otherwise a smoothed
            // holding force is used.
            if (magnitudSquared > 0.1f || ((carVar.inputTorque != 0 && (carVar.Drivetrain == null || carVar.Drivetrain.gear != 1)) || steering != 0))
            {
                if (contactPatchType == ContactPatchType.Real_contact_patch)
                {
                    body.AddForceAtPosition(finalRoadForce, fricpos);
                }
                else
                {
                    body.AddForceAtPosition(finalRoadForce, wheelPos);
                    body.AddTorque(wheelTransform.forward * auxTorque);
                }

                body.AddTorque(transform.right * -roadForce.z * radius * wheelieMultiplier);
            }
            else
            {

                // The target opposes horizontal velocity with the force that would stop this
                // wheel's share of mass (load over gravity) in one step. Example: a load of 3000 N
                // at a 0.02 s step gives a blend factor of 0.02 + 0.97 = 0.99, so the force moves
                // almost to the target at once.
                actualStaticForce = Vector3.Lerp(actualStaticForce, velLocal.magnitude / Time.deltaTime * normalForce / -Physics.gravity.y * -new Vector3(wheelVelo.x, 0, wheelVelo.z).normalized, Time.deltaTime + (1f - Mathf.Min(normalForce / 100000f,1f)));
                body.AddForceAtPosition(actualStaticForce, wheelPos);
            }

            body.AddForceAtPosition(suspensionForce, wheelTransform.position);

            // Wear runs only with wear on and material friction of 1 or more. Temperature rises
            // with slip speed divided by hardness times 100; example: slip 4 m/s and hardness
            // 10000 add 0.000001 per step.
            if (materialFriction >= 1 && wear)
            {
                tyreTemp = Mathf.Clamp(tyreTemp + (Mathf.Abs(slipVelo / 4) * (1 / (tyreHardness * 100))), 0, 1);

                // Once warm, each step removes slip speed over twice the hardness from a[2] and
                // b[2]. Both are floored at 10% of their originals, and the peak slips shrink in
                // the same proportion.
                if (tyreHot >= originalB2)
                {
                    tyreWear = Mathf.Abs(slipVelo / 2) * (1f / tyreHardness);
                    b[2] = Mathf.Clamp(b[2] - tyreWear, originalB2 * 0.1f, originalB2);
                    maxSlip = maxSlipLower * b[2] / originalB2;
                    a[2] = Mathf.Clamp(a[2] - tyreWear, originala2 * 0.1f, originala2);
                    maxAngle = maxAngleLower * a[2] / originala2;

                }

                // While warming, b[2] goes from 90% of its original at temperature 0 to 100% at
                // temperature 1, and a[2] does the same.
                if (tyreHot < originalB2)
                {
                    b[2] = (originalB2 * 0.9f) + (tyreTemp * tyreWarm);
                    tyreHot = b[2];

                    maxSlip = maxSlipLower * b[2] / originalB2;

                    a[2] = (originala2 * 0.9f) + (tyreTemp * tyreWarma2);
                    maxAngle = maxAngleLower * a[2] / originala2;
                }


            }

            // Near standstill the wheel adds a force of normalForce times the sine of the slope
            // angle. Its direction is built from the ground normal and world up and points up the
            // slope, so a parked car holds on an incline. On flat ground it is zero.
            if(magnitudSquared <= 0.2)
            {
                float angle = Vector3.Angle(groundNormal, Vector3.up) * Mathf.Deg2Rad;
                Vector3 perp1 = groundNormal;
                Vector3 perp2 = Vector3.Cross(groundNormal, Vector3.up);
                Vector3 logicForce = Vector3.Cross(perp1, perp2.normalized);
                Vector3 static1 = -logicForce.normalized.normalized * Mathf.Sin(angle) * normalForce;
                body.AddForceAtPosition(static1, wheelPos);
            }
        }
        else
        {
            Fx = 0;
            Fy = 0;
            calcCamberAngle = 0;
            normalForce = 0;
            compresionRatio = 0;
            compression = 0;
            suspensionForce = Vector3.zero;
            roadForce = Vector3.zero;
            // In the air only brake, handbrake and the fixed friction torque slow the spin; spins
            // within one step's friction stop at zero.
            float wheelInertia = inertia + drivetrainInertia;
            float totalFriction = (brakeFrictionTorque * brake) + (handbrakeFrictionTorque * handbrake) + frictionTorque;
            float frictionImpulse = totalFriction * Time.deltaTime;
            float frictionDeltaW = frictionImpulse / wheelInertia;


            if (Mathf.Abs(angularVelocity) > frictionDeltaW)
            {
                angularVelocity -= frictionDeltaW * Mathf.Sign(angularVelocity);
            }
            else
            {
                angularVelocity = 0;

            }

            slipRatio = 0;
            slipAngle = 0;
            slipVelo = 0;
        }

        rotation += angularVelocity * Time.deltaTime;
    }

    /// <summary>
    /// WheelCollider version. The skidmarks lists are searched only when the ground material
    /// changes. The user list comes first, then the track, grass, sand and grass-sand entries. An
    /// unmatched material gets the default factors, and lastMaterial is cleared so the search
    /// repeats next step. With no material the defaults also apply, or neutral values when there
    /// are no skidmarks.
    /// </summary>
    private void UpdatePhysicsMaterialFactors()
    {
        currentMaterial = hit.collider.sharedMaterial;

        if (skidmarks != null && hit.collider != null && currentMaterial != null)
        {

            // Re-searching only on a change avoids scanning the list every physics step.
            if (lastMaterial == null || (lastMaterial != null && lastMaterial != currentMaterial))
            {

                materialIndex = -5;
                lastMaterial = currentMaterial;

                for (int i = 0; i < skidmarks.physicsMaterials.Count; i++)
                {
                    if (skidmarks.physicsMaterials[i].physicsMaterials == currentMaterial)
                    {
                        materialIndex = i;
                        break;
                    }
                }

                if (materialIndex != -5)
                {
                    materialBumpFactor = skidmarks.physicsMaterials[materialIndex].bumpFactor;
                    rollingFriction = skidmarks.physicsMaterials[materialIndex].rollingResistCoef;
                    materialSinkFactor = skidmarks.physicsMaterials[materialIndex].sinkFactor;
                    materialFriction = skidmarks.physicsMaterials[materialIndex].physicsMaterials.dynamicFriction;
                }
                else
                {
                    if (currentMaterial != null)
                    {
                        if (currentMaterial == skidmarks.trackPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -1;
                            materialBumpFactor = skidmarks.trackPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.trackPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.trackPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.trackPhysicMaterial.physicsMaterials.dynamicFriction;
                        }
                        if (currentMaterial == skidmarks.grassPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -2;
                            materialBumpFactor = skidmarks.grassPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.grassPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.grassPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.grassPhysicMaterial.physicsMaterials.dynamicFriction;
                        }
                        if (currentMaterial == skidmarks.sandPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -3;
                            materialBumpFactor = skidmarks.sandPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.sandPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.sandPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.sandPhysicMaterial.physicsMaterials.dynamicFriction;
                        }
                        if (currentMaterial == skidmarks.grassSandPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -4;
                            materialBumpFactor = skidmarks.grassSandPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.grassSandPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.grassSandPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.grassSandPhysicMaterial.physicsMaterials.dynamicFriction;
                        }

                        {
                            if (materialIndex == -5)
                            {
                                lastMaterial = null;
                                materialBumpFactor = skidmarks.defaulNoPhysicMaterial.bumpFactor;
                                rollingFriction = skidmarks.defaulNoPhysicMaterial.rollingResistCoef;
                                materialSinkFactor = skidmarks.defaulNoPhysicMaterial.sinkFactor;
                                materialFriction = skidmarks.defaulNoPhysicMaterial.noMaterialFriction;
                            }
                        }
                    }
                    else
                    {
                        materialIndex = -5;
                        materialBumpFactor = skidmarks.defaulNoPhysicMaterial.bumpFactor;
                        rollingFriction = skidmarks.defaulNoPhysicMaterial.rollingResistCoef;
                        materialSinkFactor = skidmarks.defaulNoPhysicMaterial.sinkFactor;
                        materialFriction = skidmarks.defaulNoPhysicMaterial.noMaterialFriction;
                    }
                }

            }

        }
        else
        {

            // A material with no skidmarks reference keeps the factors of the last surface.
            if (currentMaterial == null)
            {
                lastMaterial = null;
                if (skidmarks != null)
                {
                    materialIndex = -5;
                    materialBumpFactor = skidmarks.defaulNoPhysicMaterial.bumpFactor;
                    rollingFriction = skidmarks.defaulNoPhysicMaterial.rollingResistCoef;
                    materialSinkFactor = skidmarks.defaulNoPhysicMaterial.sinkFactor;
                    materialFriction = skidmarks.defaulNoPhysicMaterial.noMaterialFriction;
                }
                else
                {
                    materialFriction = 1;
                    materialSinkFactor = 0;
                    rollingFriction = 0;
                    materialBumpFactor = 0;
                }
            }
        }
    }

    /// <summary>
    /// Raycast version, the same as the other overload except for unmatched materials. These keep
    /// the previous factors, and lastMaterial is cleared only when the material's dynamic friction
    /// is not 1. An unmatched material with friction 1 is therefore remembered and not searched
    /// again.
    /// </summary>
    private void UpdatePhysicsMaterialFactors(RaycastHit hit)
    {
        currentMaterial = hit.collider.sharedMaterial;

        if (skidmarks != null && hit.collider != null && currentMaterial != null)
        {

            if (lastMaterial == null || (lastMaterial != null && lastMaterial != currentMaterial))
            {

                materialIndex = -5;
                lastMaterial = currentMaterial;

                for (int i = 0; i < skidmarks.physicsMaterials.Count; i++)
                {
                    if (skidmarks.physicsMaterials[i].physicsMaterials == currentMaterial)
                    {
                        materialIndex = i;
                        break;
                    }
                }

                if (materialIndex != -5)
                {
                    materialBumpFactor = skidmarks.physicsMaterials[materialIndex].bumpFactor;
                    rollingFriction = skidmarks.physicsMaterials[materialIndex].rollingResistCoef;
                    materialSinkFactor = skidmarks.physicsMaterials[materialIndex].sinkFactor;
                    materialFriction = skidmarks.physicsMaterials[materialIndex].physicsMaterials.dynamicFriction;
                }
                else
                {
                    if (currentMaterial != null)
                    {
                        if (currentMaterial == skidmarks.trackPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -1;
                            materialBumpFactor = skidmarks.trackPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.trackPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.trackPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.trackPhysicMaterial.physicsMaterials.dynamicFriction;
                        }
                        if (currentMaterial == skidmarks.grassPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -2;
                            materialBumpFactor = skidmarks.grassPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.grassPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.grassPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.grassPhysicMaterial.physicsMaterials.dynamicFriction;
                        }
                        if (currentMaterial == skidmarks.sandPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -3;
                            materialBumpFactor = skidmarks.sandPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.sandPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.sandPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.sandPhysicMaterial.physicsMaterials.dynamicFriction;
                        }
                        if (currentMaterial == skidmarks.grassSandPhysicMaterial.physicsMaterials)
                        {
                            materialIndex = -4;
                            materialBumpFactor = skidmarks.grassSandPhysicMaterial.bumpFactor;
                            rollingFriction = skidmarks.grassSandPhysicMaterial.rollingResistCoef;
                            materialSinkFactor = skidmarks.grassSandPhysicMaterial.sinkFactor;
                            materialFriction = skidmarks.grassSandPhysicMaterial.physicsMaterials.dynamicFriction;
                        }

                        {
                            if (materialIndex == -5&&currentMaterial.dynamicFriction!=1f)
                            {
                                lastMaterial = null;
                            }
                        }
                    }
                    else
                    {
                        materialIndex = -5;
                        materialBumpFactor = skidmarks.defaulNoPhysicMaterial.bumpFactor;
                        rollingFriction = skidmarks.defaulNoPhysicMaterial.rollingResistCoef;
                        materialSinkFactor = skidmarks.defaulNoPhysicMaterial.sinkFactor;
                        materialFriction = skidmarks.defaulNoPhysicMaterial.noMaterialFriction;
                    }
                }

            }
        }
        else
        {

            if (currentMaterial == null)
            {
                lastMaterial = null;
                if (skidmarks != null)
                {
                    materialIndex = -5;
                    materialBumpFactor = skidmarks.defaulNoPhysicMaterial.bumpFactor;
                    rollingFriction = skidmarks.defaulNoPhysicMaterial.rollingResistCoef;
                    materialSinkFactor = skidmarks.defaulNoPhysicMaterial.sinkFactor;
                    materialFriction = skidmarks.defaulNoPhysicMaterial.noMaterialFriction;
                }
                else
                {
                    materialFriction = 1;
                    materialSinkFactor = 0;
                    rollingFriction = 0;
                    materialBumpFactor = 0;
                }
            }
        }
    }

    #endregion

    #region Custom Functions

    /// <summary>
    /// Self-aligning moment from cCoefficients, with load in kN, slip angle in degrees and
    /// calcCamberAngle. It returns 0 off the ground or on a NaN result, and the sign follows the
    /// opposite of the lateral slip velocity.
    /// </summary>
    public float CalcMz()
    {
        if ((oldSuspension && wheelCollider.isGrounded) || (!oldSuspension && GetOnGround()))
        {
            float Fv = normalForce * 0.001f;
            float A = slipAngle;

            float Fz0_prime, D, Br, B, c, G, t, Mz;

            float Fz2_m = Fv * Fv;

            Fz0_prime = cCoefficients[0];
            D = (cCoefficients[1] * Fz2_m + cCoefficients[2] * Fv) * grip;
            Br = (cCoefficients[7] * Fz2_m + cCoefficients[8] * Fv + cCoefficients[9]) * (1 - (cCoefficients[10] * Mathf.Abs(calcCamberAngle)));
            B = ((cCoefficients[3] * Fz2_m + cCoefficients[4] * Fv) * (1 - (cCoefficients[6] * Mathf.Abs(calcCamberAngle))) * Mathf.Exp(-cCoefficients[5] * Fv)) / (Fz0_prime * D);
            t = cCoefficients[11] * calcCamberAngle + cCoefficients[12] * Fv + cCoefficients[13];
            c = (cCoefficients[14] * Fz2_m + cCoefficients[15] * Fv) * calcCamberAngle + cCoefficients[16] * Fv + cCoefficients[17];

            G = (B * (1 - Br) * (A + t) + Br * PseudoAtan(B * (A + t)));
            Mz = D * Mathf.Sin(Fz0_prime * PseudoAtan(G)) + c;

            if (float.IsNaN(Mz))
            {
                return 0f;
            }
            else
            {
                return Mz * Mathf.Sign(-LVelocity.x);

            }

        }
        else
        {
            return 0f;
        }
    }

    private float PseudoAtan(float x)
    {
        float aX = Mathf.Abs(x);
        return x * (1.0f + 1.1f * aX) / (1.0f + 2.0f * (1.6f * aX + 1.1f * x * x) / Mathf.PI);
    }


    /// <summary>
    /// Replaces the array with 18 default moment coefficients; Awake uses this when fewer than 18
    /// are set.
    /// </summary>
    private void GetCCoefficientsDefault()
    {
        cCoefficients = new float[18];
        cCoefficients[0] = 2.2f; //Fz0_prime
        cCoefficients[1] = -3.9f;

        cCoefficients[2] = -3.9f;
        cCoefficients[3] = -1.26f;
        cCoefficients[4] = -8.2f;
        cCoefficients[5] = 0.025f;
        cCoefficients[6] = 0f;
        cCoefficients[7] = 0.044f;
        cCoefficients[8] = -0.58f;
        cCoefficients[9] = 0.18f;

        cCoefficients[10] = 0.043f;
        cCoefficients[11] = 0.048f;
        cCoefficients[12] = -0.0035f;
        cCoefficients[13] = -0.18f;

        cCoefficients[14] = 0.14f;
        cCoefficients[15] = -1.029f;
        cCoefficients[16] = 0.27f;
        cCoefficients[17] = -1.1f;
    }

    /// <summary>
    /// Finds the peak slips for load Fn1 by stepping the curves in steps of 0.001. The lateral pass
    /// climbs from 0.001 rad toward π/2 and records, in degrees, the step before the first drop
    /// after a positive force; without a drop x stays 0. The longitudinal pass climbs the slip
    /// ratio until the force stops rising. It has no upper bound, so it depends on the b curve
    /// turning over.
    /// </summary>
    Vector2 CalcMaxLongitudinalLateralSlips(float Fn1)
    {
        float slipA, slipR, maxFx, maxFy, newFy;
        float Fz = Fn1;
        maxFy = 0;
        maxFx = 0;
        Vector2 result = Vector2.zero;
        slipA = 0.001f;

        //lateral
        while (slipA < Mathf.PI / 2)
        {
            newFy = CalcLateralForce(Fz, slipA * Mathf.Rad2Deg, CamberAngle);

            if (maxFy < newFy)
            {
                maxFy = newFy;
            }
            else if (maxFy > 0) //when too big to produce any force stop
            {
                result.x = (slipA - 0.001f) * Mathf.Rad2Deg;
                break;
            }

            slipA += 0.001f;
        }

        maxFx = 0;
        slipR = 0.001f;

        //Longitudinal
        while (true)
        {
            float newFx = CalcLongitudinalForce(Fz, slipR);

            if (maxFx < newFx && slipR != 0)
            {
                maxFx = newFx;
            }
            else
            {
                result.y = slipR - 0.001f;
                break;
            }

            slipR += 0.001f;
        }

        return result;
    }

    /// <summary>
    /// Evaluates the longitudinal curve at a fixed 2500 N load.
    /// </summary>
    public float CalcLongitudinalForce(float slip)
    {
        return CalcLongitudinalForce(2500, slip);
    }

    /// <summary>
    /// Load is taken in kN and slip in percent. Example with the default b: 2500 N and slip 0.1
    /// give C 1688, D 4220, B about 0.0822, H 10 and E -10, for a force of about 4.0 kN. As a side
    /// effect friction1 is updated from the static load Fn, not from Fz.
    /// </summary>
    private float CalcLongitudinalForce(float Fz, float slip)
    {
        Fz = Fz * 0.001f;
        slip = slip * 100f;
        float C = b[1] * Fz + b[2];
        float D = C * Fz * materialFriction;
        float B = ((b[3] * Fz + b[4]) * Mathf.Exp(-b[5] * Fz)) / (b[0] * C);
        float H = slip + b[9] * Fz + b[10];
        float E = b[6] * Fz * Fz + b[7] * Fz + b[8];
        float newFz = Fn * 0.001f;

        friction1 = (b[1] * newFz + b[2]) * newFz * materialFriction;
        friction1 /= Fn * 1.3f;
        float Fx = D * Mathf.Sin(b[0] * Mathf.Atan(H * B + E * (Mathf.Atan(H * B) - H * B)));

        return Fx;
    }

    /// <summary>
    /// Evaluates the lateral curve at a fixed 2500 N load.
    /// </summary>
    public float CalcLateralForce(float slipAngle, float camber)
    {
        return CalcLateralForce(2500, slipAngle, camber);
    }

    /// <summary>
    /// Load is taken in kN and slip angle in degrees. The Old suspension branch has no camber shift
    /// Sv and a camber offset in E. The other branch shifts the slip angle by camber and load. In
    /// both, the camber offset fades out once the wheel's surface speed drops below 0.01 m/s. Both
    /// also update friction from Fn.
    /// </summary>
    private float CalcLateralForce(float Fz, float slipAngle, float camber)
    {
        Fz = Fz * 0.001f;

        float fz2 = Fz * Fz;
        float D;
        float B;
        float C;
        float S;
        float Sh;
        float Sv;
        float E;
        // Pure Lateral Force
        //Fz = Normal Load
        if (suspensionType == SuspensionType.Old)
        {

            D = a[0];
            C = (a[1] * fz2 + a[2] * Fz) * materialFriction;
            S = a[3] * Mathf.Sin(2 * Mathf.Atan((Fz) / a[4])) * (1f - (a[5] * Mathf.Abs(camber)));
            B = S / (D * C);
            Sh = a[6] * Fz + a[7];
            Sv = 0f;
            E = -a[11] * Fz * Mathf.Abs(camber * Mathf.Clamp(Mathf.Abs(angularVelocity * radius) * 100, 0, 1)) + a[12] * Fz + a[13];
            float angle = slipAngle + Sv;
            float ip = B * angle;
            float Fy = C * Mathf.Sin(D * Mathf.Atan(ip - Sh * (ip - Mathf.Atan(ip)))) + E;


            float newFz = Fn * 0.001f;
            friction = (a[1] * newFz + a[2]) * newFz * materialFriction;
            friction /= Fn * 1.3f;

            return Fy;

        }

        D = a[0];
        C = (a[1] * fz2 + a[2] * Fz) * materialFriction;
        S = a[3] * Mathf.Sin(2 * Mathf.Atan((Fz) / a[4])) * (1f - (a[5] * Mathf.Abs(camber)));
        B = S / (D * C);
        Sh = a[6] * Fz + a[7];
        Sv = a[8] * camber + a[9] * Fz + a[10];
        E = (a[11] * Fz * (camber * Mathf.Clamp(Mathf.Abs(angularVelocity * radius) * 100, 0, 1)) + a[12]) * Fz + a[13];
        float angleA = slipAngle + Sv;
        float ipA = B * angleA;
        float Fy1 = C * Mathf.Sin(D * Mathf.Atan(ipA - Sh * (ipA - Mathf.Atan(ipA)))) + E;
        float newNFz = Fn * 0.001f;
        friction = (a[1] * newNFz + a[2]) * newNFz * materialFriction;
        friction /= Fn * 1.3f;
        return Fy1;
    }

    /// <summary>
    /// Converts a normalized slip (1 means the current peak) back to an absolute slip ratio.
    /// </summary>
    private float CalcLongitudinalForceUnit(float Fz, float slip)
    {
        return CalcLongitudinalForce(Fz, slip * maxSlip);
    }

    private float CalcLateralForceUnit(float Fz, float slipAngle)
    {
        return CalcLateralForce(Fz, slipAngle * maxAngle, calcCamberAngle);
    }

    /// <summary>
    /// Slips are normalized by their current peaks and combined into one magnitude. Example: unit
    /// slip 0.6 and unit angle 0.8 give 1, so in mode 0 both curves are evaluated at their peaks.
    /// The longitudinal result is stored in Fx and the lateral one in Fy, while the vector keeps x
    /// lateral and z longitudinal.
    /// </summary>
    private Vector3 CombinedForce(float Fz, float slip, float slipAngle)
    {
        unitSlip = Mathf.Clamp(slip / maxSlip, -slipRatioClamp, slipRatioClamp);
        unitAngle = Mathf.Clamp(slipAngle / maxAngle, -slipAngleClamp, slipAngleClamp);

        float magnitud = Mathf.Sqrt((unitSlip * unitSlip) + (unitAngle * unitAngle));

        float clampedS = Mathf.Clamp(magnitud, 0, slipRatioClamp);
        float clampedA = Mathf.Clamp(magnitud, 0, slipAngleClamp);


        if (magnitud > Mathf.Epsilon)
        {
            Vector3 curveForces = Vector3.zero;
            Vector3 pureForces = Vector3.zero;
            Vector3 negativeSpeed = -LVelocity.normalized;

            if (tyreMode == 0)
            {
                curveForces = new Vector3(multiplierFY * CalcLateralForceUnit(Fz, clampedA), 0f, multiplierFX * CalcLongitudinalForceUnit(Fz, clampedS));
                // Each axis keeps its curve magnitude but takes its sign from the opposite of the
                // slip velocity, so the force always resists sliding.
                pureForces = new Vector3(Mathf.Abs(curveForces.x) * negativeSpeed.x, 0, Mathf.Abs(curveForces.z) * negativeSpeed.z);
            }
            else
            {
                curveForces = new Vector3(multiplierFY * CalcLateralForceUnit(Fz, unitAngle), 0f, multiplierFX * CalcLongitudinalForceUnit(Fz, unitSlip));
                pureForces = curveForces.magnitude * negativeSpeed;
            }

            if (Single.IsNaN(pureForces.x) || Single.IsNaN(pureForces.z))
            {
                return Vector3.zero;
            }

            Fx = pureForces.z;
            Fy = pureForces.x;

            return pureForces;
        }
        else
        {
            return Vector3.zero;
        }


    }

    /// <summary>
    /// Builds 100 load bands from one hundredth of the full-compression spring force up to that
    /// force. Example: 5886 N gives steps of 58.86 N. Each band gets its peak slip ratio and angle.
    /// </summary>
    private void InitSlipMaxima()
    {
        slipR = new float[100];
        slipA = new float[100];
        float fncf = fullCompressionSpringForce / 100;
        float newFz = 0;

        for (int i = 0; i < 100; i++)
        {

            newFz += fncf;
            Vector2 slips = CalcMaxLongitudinalLateralSlips(newFz);
            slipR[i] = slips.y;
            slipA[i] = slips.x;
        }
    }

    /// <summary>
    /// The current load is mapped to a band index and the two neighbouring entries are
    /// interpolated. Example: a load of 2943 N with 5886 N full gives index 50 and fraction 0.
    /// Index 0 uses the first entry, and above 98 the last one is used. The unworn peaks are reset
    /// from the result each time.
    /// </summary>
    private void UpdateMaxSlips()
    {

        int index = (int)((normalForce * slipA.Length) / fullCompressionSpringForce);

        if (index == 0)
        {
            maxSlip = slipR[0];
            maxAngle = slipA[0];
        }
        else
        {
            if (index > (slipA.Length - 2))
            {
                maxSlip = slipR[slipA.Length - 1];
                maxAngle = slipA[slipA.Length - 1];
            }
            else
            {
                maxSlip = Mathf.Lerp(slipR[index],
                                     slipR[index + 1],
                                     ((normalForce) - (index * fullCompressionSpringForce) / slipA.Length) / (fullCompressionSpringForce / slipA.Length));

                maxAngle = Mathf.Lerp(slipA[index],
                                      slipA[index + 1],
                                     ((normalForce) - (index * fullCompressionSpringForce) / slipA.Length) / (fullCompressionSpringForce / slipA.Length));
            }
        }

        maxSlipLower = maxSlip;
        maxAngleLower = maxAngle;
    }

    //Trigonometry Funcions

    static float angle_from_sides(float a, float h, float o)
    {
        // Law of cosines: the angle in radians between sides a and h that lies opposite side o.
        // The result is NaN when the three lengths cannot form a triangle.
        return Mathf.Acos((a * a + h * h - o * o) / (2 * a * h));
    }

    /// <summary>
    /// Law of cosines solved for the side opposite theta, the inverse of angle_from_sides.
    /// </summary>
    static float side_from_angle(float theta, float a, float h)
    {
        return Mathf.Sqrt(a * a + h * h - 2 * a * h * Mathf.Cos(theta));

    }

    /// <summary>
    /// The angles are Euler degrees passed to Quaternion.Euler, applied to the point's offset from
    /// the pivot.
    /// </summary>
    internal static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles) 
    {
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angles) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }
    #endregion
}
