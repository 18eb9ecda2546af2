/*
 * Drives the car with a simplified force model on its Rigidbody instead of wheel colliders. Awake
 * switches the wheels off and sets the simple-physics flags on the drivetrain and input
 * components. Start hooks callbacks so the drivetrain supplies torque and gear ratio and reads
 * back wheel speed, and the inputs supply steering and brake. Each FixedUpdate first computes
 * drive force and lateral grip from the current velocity, then, only while onGround is true,
 * applies drive, steering, braking and sideways correction. longSlip is shared state, raised by
 * the engine callback, decayed or set elsewhere, and kept within 0 to 20.
 */
using UnityEngine;
using UnityEngine.UI;

public class IRDSSimplePhysics : MonoBehaviour
{
	[HideInInspector]
	public Rigidbody body;
	Transform myTransform;
	float engineTorque;
	float ratio;

	IRDSDrivetrain drivetrain;
	IRDSCarControllInput carInputs;
	float currentTireForce;
	float wheelSpinSpeed;
	float engineWheelSpeedDiff;

	[HideInInspector]
	public PhysicMaterial contactMaterial;
    Vector3 velo = Vector3.zero;
    Vector3 engineForce = Vector3.zero;
    Vector3 impulse = Vector3.zero;

	public  DrivetrainType drivetrainType = DrivetrainType.RWD;

	public enum DrivetrainType
	{
		FWD,
		RWD,
		AWD,
	}

    float wheelRadius = 0.31f;
    public float steerSpeed = 3;
	public float lateralGripHighSpeed = 1;
	public float lateralGripLowSpeed = 1;
	public float antiSpinMultiplier = 1;
    public float minSpeedToSteer = 0.2f;
    public float brakeTorque = 150;
    public float longitudinalMaxForce = 150;

    private Rigidbody[] bodies;

    Vector3 tempVec;
    Vector3 flatVelo;
    Vector3 flatDir;
    float slideSpeed;
    float actualGrip;

    void Awake()
    {
        // A disabled component leaves the wheels active and the simple-physics flags unset.
        if (!enabled)
        {
            return;
        }

        drivetrain = GetComponent<IRDSDrivetrain>();
		carInputs = GetComponent<IRDSCarControllInput>();

        body = GetComponent<Rigidbody>();
        myTransform = transform;

        carInputs.useSimplePhysics = true;
        drivetrain.useSimplePhysics = true;

        // The try/catch covers wheels without a WheelCollider, where GetComponent finds nothing
        // and setting enabled throws.
        for (int i = 0; i < carInputs.wheels.Length; i++)
        {
            carInputs.wheels[i].enabled = false;
            try
            {
                carInputs.wheels[i].GetComponent<WheelCollider>().enabled = false;
            }
            catch
            {
                // no wheel collider to disable
            }
        }
    }
    Vector3 vector3F = Vector3.forward;
    Vector3 vector3R = Vector3.right;

    void Start()
    {
		// Braking above this force turns the excess into longitudinal slip.
		halfMaxTireForce = longitudinalMaxForce/2;
        if (drivetrain)
        {
            drivetrain.onEngineSpeedUpdate += EngingeSpeedUpdate;
            drivetrain.onEngineTorqueUpdate += GetTorqueAndRatio;
        }

        if (carInputs)
        {
            carInputs.onInputsUpdate = GetInputs;
        }

        // Only the high-speed grip is capped at 1; the low-speed grip is left as set.
        if (lateralGripHighSpeed > 1)
        {
            lateralGripHighSpeed = 1;
        }
    }

    /// <summary>
    /// Example with radius 0.31 and localspeed.z 10: ground speed is 32.26 rad/s; engine 400 at
    /// ratio 10 gives spin 40, diff (40-32.26)/40 ≈ 0.19, longSlip rises by 0.19, and about 33.76
    /// is returned.
    /// </summary>
    public void EngingeSpeedUpdate(out float wheelsAngularVelocity, float engineAngularVelo)
    {
        // What the engine sees (including wheel slip):
        wheelSpinSpeed = engineAngularVelo / ratio;

        // What the ground dictates:
        float wheelGroundSpeed = Mathf.Max(localspeed.z, 1) / wheelRadius;

		// A zero ratio gives infinity or NaN, so ground speed is used, making the diff zero.
		if (float.IsInfinity (wheelSpinSpeed) || float.IsNaN (wheelSpinSpeed)) {
			wheelSpinSpeed = wheelGroundSpeed;	
		}
        engineWheelSpeedDiff = (wheelSpinSpeed - wheelGroundSpeed) / Mathf.Max(wheelSpinSpeed, 1);
		longSlip += engineWheelSpeedDiff;
		if (longSlip > 20)
		{
            longSlip = 20;
		}

		if (longSlip < 0)
		{
			longSlip = 0;
		}

        wheelsAngularVelocity = wheelSpinSpeed - wheelGroundSpeed * engineWheelSpeedDiff;

    }

    public void GetTorqueAndRatio (float eTorque, float eRatio)
    {
		engineTorque = eTorque;
        ratio = eRatio;
    }

    /// <summary>
    /// Throttle is not used here; foot brake and handbrake add up and are clamped to 0..1.
    /// </summary>
    public void GetInputs (float steeringInput, float throttleInput, float brakeInput, float handBrakeInput)
    {
        steering = steeringInput;
        brake = brakeInput + handBrakeInput;
		brake = Mathf.Clamp01(brake);
    }

    float speed;
    float myAccel;


    float lastSpeed;
    float mySpeed;

	[HideInInspector]
	public float steering;
	[HideInInspector]
	public bool onGround;
	[HideInInspector]
	public float brake;
	[HideInInspector]
	public float rotation;

	Vector3 localspeed;
	public float longSlip;
	[HideInInspector]
	public float lateralSlip;

    Vector3 dir;

	void SuperSimplePhysicsUpdate ()
	{
		velo = body.velocity;
		localspeed = myTransform.InverseTransformDirection (body.velocity);
		tempVec = new Vector3(velo.x, 0, velo.z);
		flatVelo = tempVec;

		dir = myTransform.TransformDirection (vector3F);
		tempVec = new Vector3(dir.x, 0, dir.z);
		flatDir = Vector3.Normalize(tempVec);

		Vector3 right = myTransform.TransformDirection (vector3R);
		slideSpeed = Vector3.Dot (right, flatVelo);

		speed = mySpeed = flatVelo.magnitude;
		// Above 0.2 m/s torque is capped at longitudinalMaxForce; at or below it torque is doubled
		// even when above the cap, and slip decays by 1.5 per step.
		if (engineTorque > longitudinalMaxForce && mySpeed > 0.2f)
		{
			if (longSlip > 20)
			{
				longSlip = 20;
			}

			engineTorque = longitudinalMaxForce;
		}

		else
		{
			if (mySpeed <= 0.2f)
			{
				engineTorque *= 2;
			}

			if (longSlip > 20)
			{
				longSlip = 20;
			}

			if (longSlip > 0)
			{
				longSlip -= 1.5f;
			}

			if (longSlip < 0)
			{
				longSlip = 0;
			}

		}

		// Surface grip is the contact material's dynamic friction, or 1 when no material is set.
		float surfaceGrip = contactMaterial!=null ? contactMaterial.dynamicFriction : 1f;

		// Wheel spin cuts force by at most 10%; a diff of 0.19 clamps to 0.1, leaving 90%.
		currentTireForce = engineTorque * (1-Mathf.Clamp (engineWheelSpeedDiff, 0, 0.1f)) * surfaceGrip;
		if (currentTireForce < 0)
        {
            currentTireForce = 1;
		}

        // What we are applying for acceleration:
        if (ratio != 0)
        {
            // A negative ratio reverses the push along the flattened heading.
            engineForce = flatDir * (currentTireForce * ratio / wheelRadius);
        }
        else
        {
            engineForce = Vector3.zero;

        }

		lateralSlip = Mathf.Abs(slideSpeed / 3);
		// Lerp clamps its factor, so grip reaches the high-speed value at 50 m/s (50 × 0.02 = 1).
		actualGrip = Mathf.Lerp (lateralGripLowSpeed, lateralGripHighSpeed, mySpeed * 0.02f) * surfaceGrip;

        // With grip 1 this force removes all sideways velocity within one step.
        impulse = right * (-(slideSpeed / Time.deltaTime) * body.mass* actualGrip); // Magic factors
    }
    private void FixedUpdate()
    {
        SuperSimplePhysicsUpdate();

        if (!onGround)
        {
            return;
        }

        float deltaTime = Time.deltaTime;


        // Forces are scaled to a 0.02 s reference step; a 0.01 s fixed step doubles them.
        float engineForceTimer = (0.02f / Time.fixedDeltaTime);

        body.AddForce (engineForce * engineForceTimer);

        if (mySpeed > minSpeedToSteer)
        {
            // The sign of forward speed flips the steering when reversing.
            Quaternion targetRot = Quaternion.Euler(new Vector3(0, Mathf.Sign(localspeed.z) * steerSpeed * steering, 0));
            body.MoveRotation(body.rotation * targetRot);
        }

        if (brake > 0 && body.velocity.sqrMagnitude > 1)
        {
            float brakeForce = brakeTorque * brake;
            if (brakeForce > halfMaxTireForce)
            {
                // Example: half force 75, brake force 150, speed 5 gives longSlip 75 × 0.5 / 75 =
                // 0.5.
                longSlip = (brakeForce - halfMaxTireForce) * Mathf.Clamp01 (speed / 10) / (halfMaxTireForce);

				if (longSlip > 20)
				{
                    longSlip = 20;
                }
                brakeForce = halfMaxTireForce;
            }

            // Pushes against the direction of travel along the heading, scaled by mass and brake
            // input.
            body.AddForce(Mathf.Sign (localspeed.z) * -flatDir * brakeTorque * 10f * body.mass * brake * Time.deltaTime * engineForceTimer);
        }

        else if (brake > 0 && body.velocity.sqrMagnitude <= 1)
        {
            body.AddTorque (-body.angularVelocity * body.mass * 10);
            body.AddForce (-body.velocity / deltaTime * body.mass * brake);
        }

        // Yaw damping and lateral grip are skipped only while braking near a standstill.
        if (body.velocity.sqrMagnitude > 1 || brake == 0)
        {
            body.AddTorque(-new Vector3(0, body.angularVelocity.y, 0) * body.mass * 10 * antiSpinMultiplier);
            body.AddForce(impulse);
        }

        
        // Accumulates a value proportional to distance travelled, signed by the gear ratio.
        rotation += Mathf.Sign (ratio) * mySpeed * 1.6f * Time.deltaTime;
       
    }

    float halfMaxTireForce;
}
