using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Car Camera, this script handle all the logic in the camera, it gets the roadpoint camera
/// positions and turn it on and off based on the distance between the target(car) and this transform(car camera)
/// It also handle the initial camera panning and the delay before the race starts based on the class <IRDSLevelLoadVariables>
/// </summary>
public class IRDSCarCamera : MonoBehaviour
{
    public delegate void OnTargetChanged();
    public bool audioAtenuationOn = true;

    public float height = 1.0f;
    public float heightDamping = 3.0f;

    public float rotationDamping = 3.0f;
    public float distance = 4.0f;

    public float timeToFadeAudio = 0.1f;
    public float audioAugmentRatio = 0.01f;
    public LayerMask ignoreLayers = ~0;
    Vector3 prevVelocity = Vector3.zero;
    Vector3 currentVelocity = Vector3.zero;

    Vector3 RelativeWaypointPosition = new Vector3(0.0f, 0.0f, 0.0f);
    public bool roadCamera = false;
    public Transform target;
    public Transform roadPoints;

    bool justOnce = false;
    int targetIndex = 0;
    int currentRoadpoint = 0;
    int currentWaypoint = 0;
    int previousRoadpoint = 0;
    int viewIndex = 0;

    private List<IRDSCarControllInput> potentialTarget = new List<IRDSCarControllInput>();
    public int zoomFactorMin = 5;
    public int zoomFactorMax = 25;
    public int zoomingDistance = 100;
    public float initialViewSpeed = 50f;
    Vector3 velocity;
    Vector3 prevVelocityTarget;
    static bool initialView = true;

    private Transform startTarget;
    private GameObject cameraToFollow;
    private IRDSLevelLoadVariables loadedSettings;
    private List<Transform> roadpointsList;
    private Transform[] depthObject;
    private IRDSCameraPosition[,] cameraViewsTransform;
    public float delayStartTime = 0f;
    private float lastDelayTime = 0f;
    public bool freeCamera = false;
    public bool forceFreeCamera;
    public bool isColliding = false;
    private float count = 0;
    private bool wasOnRoadMode;
    public bool overrideRotation = false;
    public bool overrideLookAt = false;
    public bool overridePosition = false;
    public bool overrideFieldOfView = false;
    public bool overrideCollisionCorrection = false;
    public Vector3 distanceSides = Vector3.zero;
    public float sidesDamping = 1;
    public bool activateDampingSpeed = true;
    public float dampingSpeedMultiplierMin = 0.1f;
    public float dampingSpeedMultiplierMax = 1f;
    public float dampingMinSpeed = 5f;
    public float dampingMaxSpeed = 20f;
    public float currentDampingSpeedMultiplier = 1f;
    private float lastRotation;
    public Vector3 externalRotation = Vector3.zero;
    public bool useTargetUpVector = false;
    public bool runCameraInFixedUpdate = false;
    public bool ignoreTimeScale = false;

    private Rigidbody targetRigidbody;
    private WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
    private Camera myCamera;

    /// <summary>
    /// Called when a change target event occurs, works only if <changeTarget>, <AddOpponent> or <RemoveOpponent> are called
    /// </summary>
    public OnTargetChanged onTargetChanged;

    /// <summary>
    /// Not used anymore, use <InitialView> property instead.
    /// </summary> 
    [Obsolete("Not used anymore, use InitialView property instead", true)]
    public static void SetInitialView(bool flag)
    {
        initialView = flag;
    }

    /// <summary>
    /// Not used anymore, use <InitialView> property instead.
    /// </summary> 
    [Obsolete("Not used anymore, use InitialView property instead", true)]
    public static bool GetInitialView()
    {
        return initialView;
    }

    /// <summary>
    /// Gets the current target.
    /// </summary>
	public Transform GetTarget()
    {
        return target;

    }

    /// <summary>
    /// Activates the road camera, if possible.
    /// </summary>
    public void ActivateRoadCamera()
    {
        AudioAtenuation();
        roadCamera = true;
    }

    /// <summary>
    /// Deactivates the road camera, if possible.
    /// </summary>
    public void DeactivateRoadCamera()
    {
        AudioAtenuation();
        roadCamera = false;
    }

    /// <summary>
    /// Adds a new opponents to the camera, call it when a new car from a different category joins the simulation for me to be able
    /// to change to it with the camera class (example: enable only GT3 cars when starting the level, after some time enable the LMP2 Cars, call this method from
    /// a scenario script)
    /// </summary>
    public void AddOpponent(IRDSCarControllInput newOpp)
    {
        IRDSCarControllerAI carAI = newOpp.GetComponent<IRDSCarControllerAI>();
        bool isExternalCarPhysics = false;

        if (carAI)
        {
            isExternalCarPhysics = carAI.isExternalCarPhysics;
        }
        if (newOpp.Drivetrain || isExternalCarPhysics)
        {
            // Only cars with a drivetrain or external physics are added, and each only once.
            if (!potentialTarget.Contains(newOpp))
            {
                potentialTarget.Add(newOpp);
            }
        }
        initializeViews();
    }

    /// <summary>
    /// Removes a opponent from the camera list of cars, call it when a car gets destroyed or retired
    /// (example: the race is in full course yellow and cars are retiring, call this method when a car retires on a race scenario script)
    /// </summary>
    public bool RemoveOpponent(IRDSCarControllInput Opp)
    {
        // The views are rebuilt before the index is recomputed, so the index refers to the new
        // rows.
        bool toReturn = potentialTarget.Remove(Opp);
        initializeViews();
        if (target == null)
        {
            changeTarget();
        }
        else
        {
            targetIndex = FindTargetIndex();
        }
        return toReturn;
    }

    /// <summary>
    /// Gets the height of the car camera, the postion (height) that my camera transform will look at
    /// </summary>
    public float GetHeight()
    {
        return height;
    }

    /// <summary>
    /// Sets the height of the car camera, the postion (height) that my camera transform will look at
    /// </summary>
    public void SetHeight(float val)
    {
        height = val;
    }

    /// <summary>
    /// Gets the height damping of the car camera
    /// </summary>
    public float GetHeightDamping()
    {
        return heightDamping;
    }

    /// <summary>
    /// Sets the height damping of the car camera
    /// </summary>
    public void SetHeightDamping(float val)
    {
        heightDamping = val;
    }

    /// <summary>
    /// Gets the rotation damping of the car camera, the speed at which the camera turns based on the rotation of
    /// the car it's following
    /// </summary>
    public float GetRotationDamping()
    {
        return rotationDamping;
    }

    /// <summary>
    /// Sets the rotation damping of the car camera, the speed at which the camera turns based on the rotation of
    /// the car it's following
    /// </summary>
    public void SetRotationDamping(float val)
    {
        rotationDamping = val;
    }

    /// <summary>
    /// Gets the distance value of the car cameras, the distance from the target (car position)
    /// </summary>
    public float GetDistance()
    {
        return distance;
    }

    /// <summary>
    /// Sets the distance value of the car good cameras, the distance from the target (car position)
    /// </summary>
    public void SetDistance(float val)
    {
        distance = val;
    }

    /// <summary>
    /// Gets or sets the initial view.
    /// </summary> 
    public static bool InitialView
    {
        get { return initialView; }
        set { initialView = value; }
    }

    /// <summary>
    /// Call this method to reset this camera back to it's default values, used when changing tracks, 
    /// when doing so make sure this camera always starts at the last track position
    /// </summary>
    public void Initialize()
    {
        // Resets the selection state before Start runs again. potentialTarget is cleared so Start
        // can refill it without stale cars.
        currentRoadpoint = 0;
        currentWaypoint = 0;
        potentialTarget.Clear();
        roadCamera = false;
        wasOnRoadMode = false;
        justOnce = false;
        targetIndex = 0;
        previousRoadpoint = 0;

        Start();
    }

    private void OnEnable()
    {
        IRDSStatistics.onRaceRestarted += Initialize;

        IRDSStatistics.Instance.OnPreDestroyAllCars += OnPreDestroyedAllCars;
    }

    private void OnDisable()
    {
        IRDSStatistics.onRaceRestarted -= Initialize;

        if (IRDSStatistics.Instance != null)
        {
            IRDSStatistics.Instance.OnPreDestroyAllCars -= OnPreDestroyedAllCars;
        }
    }

    // Use this for initialization
    private void Start()
    {
        myCamera = GetComponent<Camera>();

        //If theres a LevelSetting script on the scene instantiated get the stored settings
        if (FindObjectOfType(typeof(IRDSLevelLoadVariables)) != false)
        {
            loadedSettings = FindObjectOfType(typeof(IRDSLevelLoadVariables)) as IRDSLevelLoadVariables;
        }
        startTarget = target;

        if (loadedSettings)
        {
            initialViewSpeed = loadedSettings.initialViewSpeed;
        }

        //Get all the opponents and set then as potential target
        IRDSCarControllInput[] opponents = FindObjectsOfType(typeof(IRDSCarControllInput)) as IRDSCarControllInput[];
        IRDSCarControllerAI aiComponent;
        foreach (IRDSCarControllInput opp in opponents)
        {
            aiComponent = opp.GetComponent<IRDSCarControllerAI>();
            // Cars with external physics are added even without a drivetrain.
            if ((opp.Drivetrain && aiComponent != null && !potentialTarget.Contains(opp)) || (aiComponent != null && aiComponent.isExternalCarPhysics))
            {
                potentialTarget.Add(opp);
            }
        }

        //If there's a player car in the setting script set it as camera target
        if (!startTarget)
        {
            // If several cars are player-driven, the last one found becomes the start target.
            int count = 0;
            foreach (IRDSCarControllInput opp in potentialTarget)
            {
                aiComponent = opp.GetComponent<IRDSCarControllerAI>();
                if (opp.GetComponent<IRDSCarControllInput>().carPilot || (aiComponent != null && aiComponent.IsPlayer))
                {
                    startTarget = opp.transform;
                    targetIndex = count;
                }
                count++;
            }
            if (!startTarget && potentialTarget.Count > 0)
            {
                startTarget = potentialTarget[0].transform;
            }
        }

        if (potentialTarget.Count > 0)
        {
            int count = 0;
            // Parallel to potentialTarget. Entries stay null for cars without a depth point
            // finder.
            depthObject = new Transform[potentialTarget.Count];
            foreach (IRDSCarControllInput opp in potentialTarget)
            {
                if (opp.transform.GetComponentInChildren<IRDSObjectDepthPointFinder>())
                    depthObject[count] = opp.GetComponentInChildren<IRDSObjectDepthPointFinder>().transform;
                count++;
            }
        }

        initializeViews();
        GetRoadPoints();

        //if yes create an artificial camera position infront of the player and set it as target
        if (initialView)
        {
            // The dummy is created once and reused when Initialize runs again. Gravity is off so
            // the intro can fly it freely.
            if (cameraToFollow == null)
            {
                cameraToFollow = new GameObject();
                cameraToFollow.AddComponent<Rigidbody>();
            }
            Rigidbody temp = cameraToFollow.GetComponent<Rigidbody>();
            temp.useGravity = false;
            temp.interpolation = RigidbodyInterpolation.Interpolate;

            cameraToFollow.name = "DummyCamTarget";
            if (IRDSWPManager.waypoints != null)
            {
                cameraToFollow.transform.position = IRDSWPManager.waypoints[0].position;
                target = cameraToFollow.transform;
                prevVelocityTarget = Vector3.zero;

                //Initialize waypoint based on waypoint manager of car position
                cameraToFollow.transform.position = IRDSWPManager.waypoints[currentWaypoint].position;
                cameraToFollow.transform.rotation = IRDSWPManager.waypoints[currentWaypoint].rotation;
                //Set velocity
                velocity = Vector3.Lerp(prevVelocityTarget, target.InverseTransformPoint(IRDSWPManager.waypoints[currentWaypoint].position).normalized * initialViewSpeed, Time.deltaTime);

                targetRigidbody = temp;
            }
        }

        // Without an intro, the race starts now unless the level starts races manually.
        if (!initialView)
        {
            lastDelayTime = Time.time;
            if (IRDSLevelLoadVariables.Instance != null && !IRDSLevelLoadVariables.Instance.startRaceManually)
            {
                IRDSStatistics.Instance.StartTheRace();
            }
        }

        else
            StartCoroutine(initialRaceView());
    }

    private void FixedUpdate()
    {
        if (IRDSStatistics.CurrentCar != null && activateDampingSpeed == true)
        {
            // The Lerp t is (speed - dampingMinSpeed) / dampingMaxSpeed, clamped to 0..1. With the
            // defaults, 15 m/s gives t = 0.5 and a multiplier of 0.55. The full 1.0 is reached
            // only at 25 m/s, which is min plus max.
            currentDampingSpeedMultiplier = Mathf.Lerp(dampingSpeedMultiplierMin, dampingSpeedMultiplierMax,
                (IRDSStatistics.CurrentCar.GetCarInputs().body.velocity.magnitude - dampingMinSpeed) / dampingMaxSpeed);
        }

        else
        {
            currentDampingSpeedMultiplier = 1;
        }
        // Runs once after the intro. It picks the start car, publishes it as CurrentCar and
        // applies the preferred view. justOnce stays set until the target is lost at 652.
        if (!initialView && !justOnce && !freeCamera)
        {
            if (potentialTarget.Count > 0)
            {
                if (!startTarget)
                {
                    startTarget = potentialTarget[0].transform;
                }

                target = startTarget;
                targetRigidbody = target.root.GetComponent<Rigidbody>();
                IRDSStatistics.CurrentCar = target.GetComponent<IRDSCarControllerAI>();
                justOnce = true;

                if (loadedSettings)
                {
                    changeView(loadedSettings.firstPlayerSettings.preferredCameraView);
                }
            }

            else
            {
                // With no cars, justOnce stays false, so this block tries again next physics step.
                target = null;
                justOnce = false;
            }
        }

        // A free camera is released delayStartTime seconds after the intro ended or the race
        // started, unless forceFreeCamera holds it.
        if (freeCamera == true && Time.time - lastDelayTime > delayStartTime && !forceFreeCamera)
        {
            freeCamera = false;
        }

        // The camera update runs in exactly one of FixedUpdate or LateUpdate, chosen by
        // runCameraInFixedUpdate.
        if (runCameraInFixedUpdate)
            LateUpdateCall();
    }

    private void LateUpdate()
    {
        if (!runCameraInFixedUpdate)
            LateUpdateCall();

    }

    private void LateUpdateCall()
    {
        // The intro always runs the camera, even when freeCamera is set.
        if (!freeCamera || initialView)
        {
            //Set the target velocity to use it in the camera
            if (target != null)
            {
                // Returning here also skips the lost-target check at the end of this method.
                if (targetRigidbody == null)
                    return;

                // Smoothed horizontal velocity; the vertical part is dropped.
                currentVelocity = Vector3.Lerp(prevVelocity, targetRigidbody.velocity, rotationDamping * Time.deltaTime * currentDampingSpeedMultiplier);
                currentVelocity.y = 0;
                prevVelocity = currentVelocity;

                //If the time scale is zero, don't render the cameras
                if (Time.timeScale != 0.0f || ignoreTimeScale)
                {
                    //Do this if we're in road mode
                    if (roadCamera)
                    {
                        if (wasOnRoadMode)
                        {
                            // This is a one-time swap back to the car itself when the target is
                            // still the per-car view transform, because road mode looks at the
                            // car.
                            if (target == cameraViewsTransform[targetIndex, viewIndex].transform)
                            {
                                target = IRDSStatistics.CurrentCar.transform;
                                targetRigidbody = target.root.GetComponent<Rigidbody>();

                            }
                            wasOnRoadMode = false;
                        }

                        //Check camera distance in relation to the target
                        float dist = (1 - Mathf.Clamp01(target.transform.InverseTransformPoint(myCamera.transform.position).magnitude / zoomingDistance));
                        myCamera.fieldOfView = Mathf.Lerp(zoomFactorMin, zoomFactorMax, dist);

                        //Move the camera position
                        if (roadpointsList != null)
                            NavigateToRoadpoints();

                        //LookAt the target
                        if (this.useTargetUpVector)
                        {
                            this.transform.LookAt(target, target.up);
                        }
                        else
                        {
                            this.transform.LookAt(target);
                        }
                    }

                    else
                    {
                        //Set the current camera view
                        if (!wasOnRoadMode && initialView == false)
                        {
                            if (cameraViewsTransform.Length > 0)
                            {
                                if (target != cameraViewsTransform[targetIndex, viewIndex].transform)
                                {
                                    target = cameraViewsTransform[targetIndex, viewIndex].transform;
                                    targetRigidbody = target.root.GetComponent<Rigidbody>();
                                }
                                wasOnRoadMode = true;
                            }
                        }

                        // A non-zero distanceSides selects the side view, which skips the yaw and
                        // height damping of the chase view below.
                        bool sides = distanceSides.sqrMagnitude != 0;
                        //if the distance isn't zero, roll the camera behind the car
                        if (distance != 0 || sides)
                        {
                            if (!overrideFieldOfView && initialView == false)
                            {
                                if (cameraViewsTransform.Length > 0)
                                {
                                    // The field of view follows speed. With a multiplier of 1, 35
                                    // m/s gives t = 0.5, and the full maxFieldOfView is reached at
                                    // 70 m/s. Each frame closes 5% of the gap, so how fast it
                                    // settles depends on frame rate.
                                    float targetVelocity = Mathf.Clamp01(targetRigidbody.velocity.magnitude * cameraViewsTransform[targetIndex, viewIndex].fieldOfViewChangeSpeedMultiplier / 70);
                                    myCamera.fieldOfView += (Mathf.Lerp(cameraViewsTransform[targetIndex, viewIndex].minFieldOfView, cameraViewsTransform[targetIndex, viewIndex].maxFieldOfView, targetVelocity) - myCamera.fieldOfView) * 0.05f;
                                }
                            }
                            //Calculate the current rotation angles
                            float wantedRotationAngle = target.eulerAngles.y;
                            var useWaypointRotation = false;

                            // With getRotationFromWaypoints, yaw follows the current car's
                            // waypoint instead of the target. The pit list is used while in pits.
                            // It is damped from lastRotation, not from the camera's own yaw.
                            if (IRDSStatistics.GetCurrentCar() != null && cameraViewsTransform[targetIndex, viewIndex].getRotationFromWaypoints)
                            {
                                useWaypointRotation = true;
                                if(IRDSStatistics.GetCurrentCar().NavigateTWaypoints.onPits)
                                {
                                    wantedRotationAngle = Mathf.LerpAngle(lastRotation, IRDSWPManager.waypointsPits[IRDSStatistics.GetCurrentCar().NavigateTWaypoints.currentWaypointPit].eulerAngles.y, rotationDamping * Time.deltaTime * currentDampingSpeedMultiplier);
                                }
                                else
                                {
                                    wantedRotationAngle = Mathf.LerpAngle(lastRotation, IRDSStatistics.GetCurrentCar().NavigateTWaypoints.waypoints[IRDSStatistics.GetCurrentCar().CurrentWaypointS].eulerAngles.y, rotationDamping * Time.deltaTime * currentDampingSpeedMultiplier);
                                }
                                lastRotation = wantedRotationAngle;
                            }

                            float currentRotationAngle = transform.eulerAngles.y;


                            //Only change the angles if we should
                            if (!overrideRotation && !sides)
                            {
                                // Damp the rotation around the y-axis
                                currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime * currentDampingSpeedMultiplier);
                            }

                            //Convert the angle into a rotation
                            var currentRotation = Quaternion.Euler(0, externalRotation.y + currentRotationAngle, 0);

                            //Only change the position if we should
                            if (!overridePosition && !sides)
                            {
                                // Damp the height
                                float wantedHeight = target.position.y + height;
                                float currentHeight = transform.position.y;
                                currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime * currentDampingSpeedMultiplier);

                                // Set the position of the camera on the x-z plane to:
                                // distance meters behind the target
                                transform.position = target.position;
                                transform.position -= currentRotation * (Vector3.forward * distance);

                                // Set the height of the camera
                                var pos = transform.position;
                                pos.y = currentHeight;
                                transform.position = pos;
                            }
                            if (sides)
                            {
                                // Damp the height
                                float wantedHeight = target.position.y + distanceSides.y;
                                float currentHeight = transform.position.y;
                                currentHeight = Mathf.Lerp(currentHeight, wantedHeight, sidesDamping * Time.deltaTime * currentDampingSpeedMultiplier);

                                // The target's yaw is swapped for the waypoint's yaw only while
                                // the side offset is converted into and out of its local space. It
                                // is restored at 610, so the car is never left rotated; the
                                // restore must stay after TransformPoint.
                                Vector3 oldRotation = target.eulerAngles;

                                if(useWaypointRotation)
                                {
                                    if (IRDSStatistics.GetCurrentCar().NavigateTWaypoints.onPits)
                                    {
                                        target.eulerAngles = IRDSWPManager.waypointsPits[IRDSStatistics.GetCurrentCar().NavigateTWaypoints.currentWaypointPit].eulerAngles;
                                    }
                                    else
                                    {
                                        target.eulerAngles = IRDSStatistics.GetCurrentCar().NavigateTWaypoints.waypoints[IRDSStatistics.GetCurrentCar().CurrentWaypointS].eulerAngles;
                                    }                                        
                                }

                                Vector3 cameraPosInLocalSpace = target.InverseTransformPoint(transform.position);
                                // Moves the camera toward distanceSides in the target's local
                                // frame. With sidesDamping 1, a multiplier of 1 and 0.02 s frames,
                                // it covers 2% of the remaining gap each frame.
                                Vector3 temp = Vector3.Lerp(cameraPosInLocalSpace, distanceSides, sidesDamping * Time.deltaTime * currentDampingSpeedMultiplier);
                                transform.position = target.TransformPoint(temp);

                                // Set the height of the camera
                                var pos = transform.position;
                                pos.y = currentHeight;
                                transform.position = pos;

                                if (useWaypointRotation)
                                {
                                    target.eulerAngles = oldRotation;
                                }
                            }

                            //Always look at the target
                            if (!overrideLookAt)
                            {
                                if (this.useTargetUpVector)
                                {
                                    this.transform.LookAt(target, target.up);
                                }
                                else
                                {
                                    this.transform.LookAt(target);
                                }

                            }
                            // Pitch and roll offsets are applied after LookAt, because LookAt
                            // would overwrite them.
                            transform.localEulerAngles += new Vector3(externalRotation.x, 0, externalRotation.z);
                            CollisionDetection(currentRotation);
                        }

                        //Else Set the camera transform to the current car camera 
                        else
                        {
                            if (!overrideFieldOfView)
                            {
                                myCamera.fieldOfView = cameraViewsTransform[targetIndex, viewIndex].fieldOfView;
                            }
                            if (!overridePosition)
                            {
                                transform.position = cameraViewsTransform[targetIndex, viewIndex].transform.position;
                            }
                            if (!overrideRotation)
                            {
                                transform.rotation = cameraViewsTransform[targetIndex, viewIndex].transform.rotation;
                            }
                        }
                    }
                }
            }
        }

        // If the followed object was destroyed, move on to the next car and let FixedUpdate
        // reselect.
        if (justOnce && target == null)
        {
            changeTarget();
            justOnce = false;
        }
    }
    /// <summary>
    /// Call the collision detection based on camera types and car position
    /// </summary>
    private void CollisionDetection(Quaternion currentRotation)
    {
        if (!overrideCollisionCorrection)
        {
            // Adjust camera position in Z axis to avoid being blocked by continuous walls from the player car
            RaycastHit hit;

            // Calc the spacing
            Vector3 transformPosition = target.transform.position - new Vector3(0, -height, 0);

            // Check if the camera is being blocked by anything that isn't the target
            if (Physics.Linecast(transformPosition, transform.position, out hit) && hit.transform != null && hit.transform.root != target.root)
            {
                count += Time.deltaTime;

                // The camera moves only after it has been blocked for more than 0.01 s in a row.
                // The count resets as soon as the line is clear.
                if (count > 0.01f)
                {
                    // The camera stops 0.28 m short of the hit point, on the target side.
                    var distToSpace = Vector3.Distance(transformPosition, hit.point) - 0.28f;

                    //Position the camera forwards in Z axis to correct player being hidden by object
                    transform.position = target.position - (currentRotation * Vector3.forward * distToSpace
                        + new Vector3(0, -height, 0));
                }
            }
            else
            {
                count = 0f;
            }
        }
    }

    /// <summary>
    /// Changes the target.
    /// </summary>
	public void changeTarget()
    {
        AudioAtenuation();

        if (potentialTarget.Count > 0)
        {
            // Cycles to the next car and wraps to the first after the last.
            if (targetIndex < potentialTarget.Count - 1)
            {
                targetIndex++;
            }
            else
            {
                targetIndex = 0;
            }

            // If the new car has no camera position in the current view slot, step to a view it
            // does have.
            if (!cameraViewsTransform[targetIndex, viewIndex])
            {
                changeView();
            }

            height = cameraViewsTransform[targetIndex, viewIndex].height;
            heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
            distance = cameraViewsTransform[targetIndex, viewIndex].distance;
            rotationDamping = cameraViewsTransform[targetIndex, viewIndex].rotationDamping;
            heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
            IRDSStatistics.CurrentCar = potentialTarget[targetIndex].GetComponent<IRDSCarControllerAI>();

            if (!roadCamera)
            {
                target = cameraViewsTransform[targetIndex, viewIndex].transform;
            }

            else
            {
                target = IRDSStatistics.CurrentCar.transform;
            }

            targetRigidbody = target.root.GetComponent<Rigidbody>();

            if (onTargetChanged != null)
            {
                onTargetChanged();
            }
        }
    }

    /// <summary>
    /// Attenuates the audio temporarily if the audioAtenuationOn it's true
    /// </summary>
    public void AudioAtenuation()
    {
        if (audioAtenuationOn)
        {
            StartCoroutine(AudioTempAtenuation(timeToFadeAudio));
        }
    }

    private IEnumerator AudioTempAtenuation(float time)
    {
        // Mutes, waits, then raises the volume by audioAugmentRatio each frame. With 0.01 that
        // takes about 100 frames to reach full volume.
        AudioListener.volume = 0f;
        yield return new WaitForSeconds(time);
        while (AudioListener.volume < 1)
        {
            AudioListener.volume += audioAugmentRatio;
            yield return null;
        }
    }

    /// <summary>
    /// Change the camera target to a player controlled car
    /// </summary>
    public void ChangeToPlayerCar()
    {
        AudioAtenuation();

        if (potentialTarget.Count > 0)
        {
            //Try to find the player, if not simply return
            for (int i = 0; i < potentialTarget.Count; i++)
            {
                // The search starts at the next car. After Count steps without a player,
                // targetIndex is back where it started.
                targetIndex = IncreaseIndex(targetIndex, potentialTarget.Count);

                IRDSCarControllerAI itemAi = potentialTarget[targetIndex].GetComponent<IRDSCarControllerAI>();

                if (potentialTarget[targetIndex].GetCarPilot() || (itemAi != null && itemAi.IsPlayer))
                {
                    if (!cameraViewsTransform[targetIndex, viewIndex])
                    {
                        changeView();
                    }

                    height = cameraViewsTransform[targetIndex, viewIndex].height;
                    heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
                    distance = cameraViewsTransform[targetIndex, viewIndex].distance;
                    rotationDamping = cameraViewsTransform[targetIndex, viewIndex].rotationDamping;
                    heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
                    IRDSStatistics.CurrentCar = itemAi;

                    if (!roadCamera)
                    {
                        target = cameraViewsTransform[targetIndex, viewIndex].transform;
                    }

                    else
                    {
                        target = IRDSStatistics.CurrentCar.transform;
                    }

                    targetRigidbody = target.root.GetComponent<Rigidbody>();

                    if (onTargetChanged != null)
                    {
                        onTargetChanged();
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Changes the target based on his unique object instance ID
    /// (example: get a instance ID from a car that is always 1st position when it's on-top of the list, but when the game ordenates
    /// the car list, the position IDs changes and some cars jumps to first position, with this method it will always change to the car with the same Instance ID)
    /// </summary>
	public void changeTarget(int instanceID)
    {
        AudioAtenuation();

        if (potentialTarget.Count > 0)
        {
            for (int j = 0; j < potentialTarget.Count; j++)
            {
                // The search starts at the next car and stops at the first instance-ID match.
                // Without a match, targetIndex ends where it started.
                targetIndex = IncreaseIndex(targetIndex, potentialTarget.Count);

                if (potentialTarget[targetIndex].GetInstanceID() == instanceID)
                {
                    if (!cameraViewsTransform[targetIndex, viewIndex])
                    {
                        changeView();
                    }

                    height = cameraViewsTransform[targetIndex, viewIndex].height;
                    heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
                    distance = cameraViewsTransform[targetIndex, viewIndex].distance;
                    rotationDamping = cameraViewsTransform[targetIndex, viewIndex].rotationDamping;
                    heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
                    IRDSStatistics.CurrentCar = potentialTarget[targetIndex].GetComponent<IRDSCarControllerAI>();

                    if (!roadCamera)
                    {
                        target = cameraViewsTransform[targetIndex, viewIndex].transform;
                    }

                    else
                    {
                        target = IRDSStatistics.CurrentCar.transform;
                    }

                    targetRigidbody = target.root.GetComponent<Rigidbody>();

                    if (onTargetChanged != null)
                    {
                        onTargetChanged();
                    }
                    break;
                }

            }
        }
    }

    /// <summary>
    /// Changes the target based on his postion on the classification list, skipping the camera car
    /// </summary>
    public void changeTargetbyPosition()
    {
        AudioAtenuation();

        if (potentialTarget.Count > 0 && IRDSStatistics.Instance != null)
        {
            // The reported position is used directly as a driver index; past the last driver it
            // wraps to the first.
            int currentCarPosition = IRDSStatistics.Instance.GetCurrentCarPosition();
            if (currentCarPosition > IRDSStatistics.Instance.GetAllDrivers().Length - 1)
            {
                currentCarPosition = 0;
            } 
            changeTarget(IRDSStatistics.Instance.GetAllDrivers()[currentCarPosition].GetCarInputs().GetInstanceID());
        }
        else
        {
            changeTarget();
        }
    }

    /// <summary>
    /// Changes the target based on his postion on the classification list backwards
    /// </summary>
    public void changeTargetbyPositionBackwards()
    {
        AudioAtenuation();

        if (potentialTarget.Count > 0)
        {
            IRDSStatistics stats = FindObjectOfType(typeof(IRDSStatistics)) as IRDSStatistics;
            // Two below the reported position; below zero it wraps to the last driver.
            int carPosition = stats.GetCurrentCarPosition() - 2;
            if (carPosition < 0)
            {
                carPosition = stats.GetAllDrivers().Length - 1;
            }
            changeTarget(stats.GetAllDrivers()[carPosition].GetCarInputs().GetInstanceID());
        }
    }

    //Find the roadpoints, you can add or remove your own on the RoadCamera_Pos
    private void GetRoadPoints()
    {
        if (GameObject.Find("RoadCamera_Pos"))
        {
            Transform[] RoadPoints = GameObject.Find("RoadCamera_Pos").GetComponentsInChildren<Transform>();

            //Add all transforms except it's own
            roadpointsList = new List<Transform>();

            // Starts at 1 because GetComponentsInChildren also returns the parent's own transform
            // first.
            for (int i = 1; i < RoadPoints.Length; i++)
            {
                roadpointsList.Add(RoadPoints[i].transform);
            }
        }
    }

    //Navigate the camera from roadpoint to roadpoint, on roadpoint per frame rendered
    private void NavigateToRoadpoints()
    {
        if (roadpointsList == null)
        {
            return;
        }

        float currentDistance = 0;
        float lowestDistance = float.MaxValue;
        for (int i = 0; i < roadpointsList.Count; i++)
        {
            // The nearest roadpoint to the target wins. The distance is measured in the target's
            // local space.
            currentDistance = target.InverseTransformPoint(roadpointsList[i].position).magnitude;

            if (currentDistance < lowestDistance)
            {
                lowestDistance = currentDistance;
                currentRoadpoint = i;
            }
        }

        // The camera jumps and the audio dips only when the nearest roadpoint changes. Between
        // changes it stays fixed and only turns.
        if (previousRoadpoint != currentRoadpoint)
        {
            AudioAtenuation();
            transform.position = roadpointsList[currentRoadpoint].position;
        }
        previousRoadpoint = currentRoadpoint;
    }

    //Controls the intial raceview waypoint navigation
    private IEnumerator initialRaceView()
    {
        while (initialView)
        {
            // Any key ends the intro. The race starts right away unless the camera is free or the
            // level starts races manually.
            if (Input.anyKey)
            {
                initialView = false;
                lastDelayTime = Time.time;

                if (!freeCamera && IRDSLevelLoadVariables.Instance != null && !IRDSLevelLoadVariables.Instance.startRaceManually)
                {
                    IRDSStatistics.Instance.StartTheRace();
                }
            }

            if (IRDSWPManager.waypoints != null)
            {
                RelativeWaypointPosition = IRDSWPManager.waypoints[currentWaypoint].InverseTransformPoint(target.position);

                // Steering starts only within 15 m of the current waypoint. The Lerp factor is 300
                // / distance * deltaTime, so at 15 m it is 20 * deltaTime. At zero distance the
                // factor is infinite, and Vector3.Lerp clamps it to 1.
                if (RelativeWaypointPosition.magnitude <= 15f)
                {
                    //When it's close enough. move the waypoint
                    velocity = Vector3.Lerp(prevVelocityTarget, target.InverseTransformPoint(IRDSWPManager.waypoints[currentWaypoint].position).normalized * initialViewSpeed, (1 / RelativeWaypointPosition.magnitude * 300) * Time.deltaTime);
                    // velocity is in the dummy's local space and must be turned into world space
                    // before it goes to the rigidbody.
                    targetRigidbody.velocity = target.TransformDirection(velocity);
                    prevVelocityTarget = velocity;

                    if (this.useTargetUpVector)
                    {
                        targetRigidbody.MoveRotation(Quaternion.Lerp(targetRigidbody.rotation, IRDSWPManager.waypoints[currentWaypoint].rotation, Time.deltaTime * 8));
                    }
                    else
                    {
                        targetRigidbody.MoveRotation(Quaternion.Lerp(targetRigidbody.rotation, IRDSWPManager.waypoints[currentWaypoint].rotation, Time.deltaTime * 8));
                    }
                    // The dummy advances one waypoint per steering step and wraps to 0, so the
                    // intro loops around the track until a key is pressed.
                    currentWaypoint = IncreaseIndex(currentWaypoint, IRDSWPManager.waypoints.Count);
                }
            }

            else
            {
                // Without waypoints the intro ends on its first pass.
                initialView = false;
            }
            // The loop runs once per physics step because it drives a Rigidbody.
            yield return waitForFixedUpdate;
        }
    }

    /// <summary>
    /// Changes the current view of the camera (it loops between all views of the target)
    /// </summary>
    public Transform changeView()
    {
        AudioAtenuation();

        if (potentialTarget.Count > 0)
        {
            if (roadCamera)
            {
                return target;
            }

            // Rows are padded with null for cars that have fewer views than the largest car, so
            // empty slots are stepped over.
            viewIndex = IncreaseIndex(viewIndex, cameraViewsTransform.GetLength(1));
            //Keep looping until we reach a position that has a transform
            while (!cameraViewsTransform[targetIndex, viewIndex])
            {
                viewIndex = IncreaseIndex(viewIndex, cameraViewsTransform.GetLength(1));
            }
            // Exterior views orbit the car itself; every other view follows its own
            // camera-position transform.
            if (cameraViewsTransform[targetIndex, viewIndex].name == "ExteriorViewFar" || cameraViewsTransform[targetIndex, viewIndex].name == "ExteriorViewNear")
            {
                target = potentialTarget[targetIndex].transform;
            }
            else
            {
                target = cameraViewsTransform[targetIndex, viewIndex].transform;
            }
            targetRigidbody = target.root.GetComponent<Rigidbody>();

            height = cameraViewsTransform[targetIndex, viewIndex].height;
            heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
            distance = cameraViewsTransform[targetIndex, viewIndex].distance;
            rotationDamping = cameraViewsTransform[targetIndex, viewIndex].rotationDamping;
            heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
            distanceSides = cameraViewsTransform[targetIndex, viewIndex].distanceSides;
            sidesDamping = cameraViewsTransform[targetIndex, viewIndex].sidesDamping;

            // Switching view resets the field of view, so the speed-based adjustment starts again
            // from the view's base value.
            myCamera.fieldOfView = cameraViewsTransform[targetIndex, viewIndex].fieldOfView;
        }

        return target;
    }

    //Increase the index of a looping list
    private int IncreaseIndex(int currentIndex, int maxIndex)
    {
        // Wraps to 0 once maxIndex is reached, so 3 with a max of 3 gives 0.
        currentIndex++;
        if (currentIndex >= maxIndex)
        {
            currentIndex = 0;
        }
        return currentIndex;
    }

    /// <summary>
    /// Changes the current view of the target camera based on a string parameter
    /// string parameter example changeView("InteriorView")
    /// </summary>
    /// <returns>The view.</returns>
    /// <param name="preferred">Preferred.</param>
    public Transform changeView(string preferred)
    {
        AudioAtenuation();

        if (potentialTarget.Count > 0)
        {
            if (roadCamera)
            {
                return target;
            }

            // If no view matches the name, view 0 is used; if several match, the last one wins.
            // The index matches the array because both use the same GetComponentsInChildren order.
            viewIndex = 0;
            int currentIndex = 0;
            IRDSCameraPosition[] transfortmsList = potentialTarget[targetIndex].transform.GetComponentsInChildren<IRDSCameraPosition>();

            foreach (IRDSCameraPosition t in transfortmsList)
            {
                if (t.transform.name == preferred)
                {
                    viewIndex = currentIndex;
                }

                currentIndex++;
            }

            height = cameraViewsTransform[targetIndex, viewIndex].height;
            heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
            distance = cameraViewsTransform[targetIndex, viewIndex].distance;
            rotationDamping = cameraViewsTransform[targetIndex, viewIndex].rotationDamping;
            heightDamping = cameraViewsTransform[targetIndex, viewIndex].heightDamping;
            distanceSides = cameraViewsTransform[targetIndex, viewIndex].distanceSides;
            sidesDamping = cameraViewsTransform[targetIndex, viewIndex].sidesDamping;
            if (cameraViewsTransform[targetIndex, viewIndex].name == "ExteriorViewFar" || cameraViewsTransform[targetIndex, viewIndex].name == "ExteriorViewNear")
            {
                target = potentialTarget[targetIndex].transform;
                targetRigidbody = target.root.GetComponent<Rigidbody>();
                return target;
            }
            else
            {
                target = cameraViewsTransform[targetIndex, viewIndex].transform;
                targetRigidbody = target.root.GetComponent<Rigidbody>();
                return target;
            }
        }

        return target;
    }

    //Initialize the multidimensional array ( [potentialTarget.Length , maxviews] )
    private void initializeViews()
    {
        int tindex = 0;
        int tnumber = 0;
        int maxCameraTransform = 0;

        foreach (IRDSCarControllInput opp in potentialTarget)
        {
            tnumber = 0;
            IRDSCameraPosition[] cameraPositions = opp.transform.GetComponentsInChildren<IRDSCameraPosition>();

            foreach (IRDSCameraPosition cameraPosition in cameraPositions)
            {
                tnumber++;

                if (tnumber > maxCameraTransform)
                {

                    maxCameraTransform = tnumber;
                }
            }
            tindex++;
        }

        // Sized [car count, largest view count], with rows in potentialTarget order. It is rebuilt
        // on every add and remove so targetIndex keeps pointing at the right row.
        cameraViewsTransform = new IRDSCameraPosition[potentialTarget.Count, maxCameraTransform];

        tindex = 0;
        tnumber = 0;

        foreach (IRDSCarControllInput opp in potentialTarget)
        {
            // Views are stored in the same order as changeView(string) enumerates them.
            tnumber = 0;
            IRDSCameraPosition[] cameraPositions = opp.transform.GetComponentsInChildren<IRDSCameraPosition>();


            foreach (IRDSCameraPosition cameraPosition in cameraPositions)
            {
                cameraViewsTransform[tindex, tnumber] = cameraPosition;
                tnumber++;

            }
            tindex++;
        }
    }

    private int FindTargetIndex()
    {
        for (int i = 0; i < potentialTarget.Count; i++)
        {
            if (potentialTarget[i].gameObject == target.root.gameObject)
            {
                return i;
            }
        }
        // If the target is not found among the cars, index 0 is used.
        return 0;
    }

    private void OnPreDestroyedAllCars()
    {
        // Empties the list so no car that is about to be destroyed can be selected as a target.
        potentialTarget.Clear();
    }
}
