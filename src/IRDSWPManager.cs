/*
 * Holds the waypoint data for a race track and publishes it through static fields for other code
 * to read. In the editor, the public ProcessTrackData rebuilds the racing line, track-limit and
 * pit lists from named sibling objects. It then computes, for each waypoint, the distance from the
 * start, a curve radius, a hill radius, the nearest left and right limit indices and an optional
 * bank angle, and stores these in serialized instance arrays. At runtime Awake copies those arrays
 * and lists into the statics, so the last instance to wake overwrites what every reader sees.
 * OnDrawGizmos and ActivateMarkerRenderers only visualise the data for this track and for the
 * sub-tracks listed in the root IRDSManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class IRDSWPManager : IRDSMonobehaviorSingleton<IRDSWPManager>
{
    #region Public Inspector Variables
    /// <summary>
    /// Extra containers whose child transforms get their marker renderers toggled alongside the
    /// built-in containers in ActivateMarkerRenderers.
    /// </summary>
    public Transform[] AditionalPointsToShow;
    /// <summary>
    /// AutoClose treats the track as a loop: GetTrackEstimatedDistance adds a last-to-first leg,
    /// and the gizmos draw closing lines. pitsActive gates pit-line loading in Awake, pit
    /// processing and pit drawing.
    /// </summary>
    public bool AutoClose = true, pitsActive = true;
    public int numSegments = 1000;
    /// <summary>
    /// These inspector pit values are copied into the matching static pit fields in Awake.
    /// </summary>
    public int pitEntrance1 = 1990, pitExit1 = 60, numsegmentsPit1 = 25;
    public float pitoffset1 = 1.5f, pitMaxSpeed1 = 10;
    public int pitStopSector1 = 25;
    /// <summary>
    /// Cleared by ProcessTrackData. If it is still true when Awake runs, an error is logged and the
    /// editor is paused.
    /// </summary>
    public bool dataNotProcessed = true;
    #endregion
    #region Serialized data
    /// <summary>
    /// Persisted with the scene. Awake assigns these list references to the static lists, so both
    /// names point to the same list object.
    /// </summary>
    public List<Transform> waypointsSerialized = new List<Transform>();
    public List<Transform> waypointsRightSerialized = new List<Transform>();
    public List<Transform> waypointsLeftSerialized = new List<Transform>();
    public List<Transform> waypointsPitsSerialized = new List<Transform>();
    public List<IRDSCheckPoints> checkPoints = new List<IRDSCheckPoints>();
    public LayerMask dnfLayer = 0;
    public float maxHeightDifference = 3;
    #endregion
    #region track Data
    /// <summary>
    /// Shared by every instance. Each Awake replaces them, so they hold whatever the last awakened
    /// instance assigned.
    /// </summary>
    public static List<Transform> waypoints;
    public static List<Transform> waypointsRight;
    public static List<Transform> waypointsLeft;
    public static List<Transform> waypointsPits;
    Vector3[] pts;
    public bool waypointscreated = false;
    public bool CalculateBanked = false;
    int editModeDrawCount = 0;

    #region Set in Inspector Child tracks
    public GameObject trackCenterContainer;
    public GameObject waypointContainer;
    public GameObject waypointPitsContainer;
    public GameObject trackRightContainer;
    public GameObject trackLeftContainer;
    public GameObject roadCameraPositionContainer;
    #endregion
    #region Runtime Data
    public static Vector3 waypointsDistanceLeft, waypointsDistanceRight;
    /// <summary>
    /// Filled in Awake from the serialized arrays of the same name with a 1 suffix. These are
    /// reference assignments, so the static and instance fields share one array.
    /// </summary>
    public static float[] SegmentDistanceFromStart;
    public static float[] SegmentDistance;
    /// <summary>
    /// Written by GetRadius as scratch chord lengths. Each call replaces it, so after processing it
    /// holds the data of the last line passed to GetRadius.
    /// </summary>
    public static float[] SegmentDistanceC;
    public static float[] SegmentDistanceHill;
    public static float[] SegmentDistanceHillC;
    public static float trackWidth = 25;
    public static int[] segmentsInCurve;
    public static int[] segmentsInSTR;

    /// <summary>
    /// GetRadius allocates this array, and GetDistanceOfSegments sets each entry to true.
    /// </summary>
    public static bool[] segmentsIsCurve;
    public static float[] radius;
    public static float[] radiusPit;
    public static float[] radiusHill;

    /// <summary>
    /// Read by GetDistanceOfSegmentsHill, which compares entries with "DOWN" and "STR".
    /// </summary>
    public static string[] isHill;
    public static float[] bankedAngle;

    #endregion
    #region Pit data

    /// <summary>
    /// Serialized counterparts of the static pit numbers; Awake copies them across.
    /// </summary>
    public int initalPitNumber_ = 0;
    public int finalPitNumber_ = 0;

    public static int pitStopSector, initalPitNumber, finalPitNumber, pitEntrance, pitExit, numsegmentsPit;
    public static float pitoffset;

    public static float pitMaxSpeed;

    #endregion

    #region setted in IRDS Manager

    public static int[] currentWaypointLeft;
    public static int[] currentWaypointRight;

    /// <summary>
    /// The mesh and material assigned to waypoint markers when ActivateMarkerRenderers shows them.
    /// </summary>
    public Mesh Marker;
    public Material MarkerMaterial;

    /// <summary>
    /// Gates all edit-mode gizmo lines and decides whether ActivateMarkerRenderers enables or
    /// disables marker renderers.
    /// </summary>
    public bool EditMode;
    public float Height;

    public static float[] currentWaypointLeftLimit;
    public static float[] currentWaypointRightLimit;

    /// <summary>
    /// Produced by ProcessTrackData and serialized with the scene so that Awake can publish them
    /// without recomputing. OnDrawGizmos also resizes radius1 and radiusHill1 when their length no
    /// longer matches the waypoint count.
    /// </summary>
    public float[] SegmentDistanceFromStart1;
    public float[] radius1;
    public float[] radiusHill1;
    public float[] radiusPit1;
    public float[] bankedAngle1;

    public int[] currentWaypointLeft1;
    public int[] currentWaypointRight1;

    public bool processAllData = false;

    public bool copModeActive;
    #endregion

    #region Special Tracks references
    /// <summary>
    /// Used when this instance is a sub-track. mainTrackInitialWaypoint and mainTrackEndWaypoint
    /// index into the waypoint list of the track selected by myMainTrackInitial and myMainTrackEnd:
    /// 0 means the root manager's waypointsManager, and n means mainManager[n - 1].
    /// </summary>
    public int mainTrackInitialWaypoint, mainTrackEndWaypoint;
    public bool isMainTrack;
    public int myMainTrackInitial, myMainTrackEnd;
    #endregion
    #region references to the objects
    /// <summary>
    /// trackLimitRight and trackLimitLeft are assigned by GetTrackLimitsInitial. For sub-tracks,
    /// racingLine is the object whose children are drawn as the racing line.
    /// </summary>
    public GameObject trackCenter;
    public GameObject racingLine;
    public GameObject trackLimitRight;
    public GameObject trackLimitLeft;
    public GameObject pitLine;
    public IRDSManager manager;
    public GameObject checkPointsContainer;
    public GameObject defaultCheckPointModel;
    public bool dnfCarsOnOtherLayer;
    #endregion

    #endregion
    #region getters

    public static float GetPitMaxSpeed()
    {
        return (pitMaxSpeed);
    }

    public int GetNumsegments()
    {
        return (numSegments);
    }

    /// <summary>
    /// Returns the static list, which stays null until some instance's Awake has assigned it.
    /// </summary>
    public static List<Transform> GetWaypointsList()
    {
        return (waypoints);
    }
    public static List<Transform> GetWaypointsPitsList()
    {
        return (waypointsPits);
    }
    #endregion


    #region calc real estimated distance
    /// <summary>
    /// Sums straight-line distances between consecutive IRDSMarker components found under
    /// trackCenterContainer, in hierarchy order. With four markers and AutoClose set, the legs are
    /// 0-1, 1-2, 2-3 and 3-0. Without AutoClose the loop breaks before 3-0. With a single marker
    /// and AutoClose, the result is 0.
    /// </summary>
    public float GetTrackEstimatedDistance()
    {
        IRDSMarker[] markers = trackCenterContainer.GetComponentsInChildren<IRDSMarker>();
        float trackDistance = 0;
        int index = 1;
        for (int i = 0; i < markers.Length; i++)
        {

            // index runs one ahead of i, so it reaches Length only on the last marker, which is
            // where the closing leg is chosen or the loop is cut.
            if (index >= markers.Length)
            {
                if (AutoClose)
                {
                    index = 0;
                }
                else
                {
                    break;
                }
            }


            trackDistance += Vector3.Distance(markers[i].transform.position, markers[index].transform.position);
            index++;

        }
        return (trackDistance);
    }
    #endregion

    /// <summary>
    /// Publishes the pre-processed serialized data into the statics. Lists that are missing or have
    /// fewer than two entries are rebuilt from the hierarchy as a fallback, which yields transforms
    /// but no recomputed radii or distances.
    /// </summary>
    protected override void Awake()
    {

        if (dataNotProcessed)
        {

            Debug.LogError("Track Waypoints Data has not been pre-processed! Please go to the herarchy view and select the IRDSManager object on the scene, this would process all the track data");
            // Debug.Break only pauses the editor. The copying below still runs with whatever
            // arrays were serialized.
            Debug.Break();
        }

        // Reference assignments: the statics and the serialized instance arrays share the same
        // arrays from here on.
        SegmentDistanceFromStart = SegmentDistanceFromStart1;

        radius = radius1;
        radiusHill = radiusHill1;
        radiusPit = radiusPit1;
        currentWaypointLeft = currentWaypointLeft1;
        currentWaypointRight = currentWaypointRight1;
        bankedAngle = bankedAngle1;
        initalPitNumber = initalPitNumber_;
        finalPitNumber = finalPitNumber_;
        pitMaxSpeed = pitMaxSpeed1;
        pitEntrance = pitEntrance1;
        pitStopSector = pitStopSector1;
        pitExit = pitExit1;
        numsegmentsPit = numsegmentsPit1;
        pitoffset = pitoffset1;

        waypoints = waypointsSerialized;

        // Fewer than two racing-line waypoints is treated as missing data, and the list is rebuilt
        // from the sibling named "RacingLine".
        if (waypoints == null || waypoints.Count < 2)
        {
            GetWaypoinsInitial();
        }

        waypointsLeft = waypointsLeftSerialized;
        waypointsRight = waypointsRightSerialized;


        // Both limit lists must hold at least two transforms. Otherwise both are rebuilt together
        // from the hierarchy.
        if (waypointsLeft == null || waypointsRight == null || waypointsRight.Count < 2 || waypointsLeft.Count < 2)
        {

            GetTrackLimitsInitial();
        }

        // Pit waypoints are loaded only when pits are active. With pits off, the static
        // waypointsPits keeps whatever value it already had.
        if(pitsActive)
        {
            waypointsPits = waypointsPitsSerialized;
            if (waypointsPits == null || waypointsPits.Count < 2)
            {
                GetWaypoinsPitsInitial();
            }

            pitMaxSpeed = pitMaxSpeed1;
            pitEntrance = pitEntrance1;
            pitExit = pitExit1;
            numsegmentsPit = numsegmentsPit1;
            pitoffset = pitoffset1;
        }
    }
    /// <summary>
    /// Looks up a sibling named "RacingLine" under the parent, which must exist.
    /// GetComponentsInChildren returns every descendant depth-first, including nested ones, so the
    /// waypoint order follows the hierarchy order.
    /// </summary>
    void GetWaypoinsInitial()
    {
        var line = transform.parent.Find("RacingLine");

        if (line == null)
        {
            Debug.LogError("No racing line found, please Add the racing line on IRDSManager Object");
            Debug.Break();
            return;
        }

        Transform[] pathTransforms = line.GetComponentsInChildren<Transform>();
        waypoints = new List<Transform>();
        // Starts at 1 because entry 0 is the container's own transform.
        for (int i = 1; i < pathTransforms.Length; i++)
        {
            waypoints.Add(pathTransforms[i].transform);
        }


        // Stores the same list in the serialized field so that it is saved and picked up by the
        // next Awake.
        waypointsSerialized = waypoints;
    }
    /// <summary>
    /// Same procedure as GetWaypoinsInitial, applied to the sibling named "PitLine_Track".
    /// </summary>
    void GetWaypoinsPitsInitial()
    {
        var line = transform.parent.Find("PitLine_Track");

        if (line == null)
        {
            Debug.LogError("No Pit line found, please Add the Pit line on IRDSManager Object");
            Debug.Break();
            return;
        }

        Transform[] pathTransforms = line.GetComponentsInChildren<Transform>();
        waypointsPits = new List<Transform>();
        for (int i = 1; i < pathTransforms.Length; i++)
        {
            waypointsPits.Add(pathTransforms[i].transform);
        }


        waypointsPitsSerialized = waypointsPits;
    }
    /// <summary>
    /// Rebuilds both limit lists from the siblings "trackLimitRight" and "trackLimitLeft". If
    /// either is missing, it returns before touching the lists, although trackLimitRight may
    /// already have been reassigned by then.
    /// </summary>
    void GetTrackLimitsInitial()
    {
        var limit = transform.parent.Find("trackLimitRight");

        if (limit == null)
        {
            Debug.LogError("No trackLimitRight line found, please Add the racing line on IRDSManager Object");
            Debug.Break();
            return;
        }
        trackLimitRight = limit.gameObject;

        limit = transform.parent.Find("trackLimitLeft");

        if (limit == null)
        {
            Debug.LogError("No trackLimitLeft line found, please Add the racing line on IRDSManager Object");
            Debug.Break();
            return;
        }
        trackLimitLeft = limit.gameObject;
        waypointsRight = new List<Transform>();
        waypointsLeft = new List<Transform>();

        Transform[] pathTransforms = trackLimitRight.GetComponentsInChildren<Transform>();

        for (int i = 1; i < pathTransforms.Length; i++)
        {
            waypointsRight.Add(pathTransforms[i].transform);
        }
        pathTransforms = trackLimitLeft.GetComponentsInChildren<Transform>();
        for (int i = 1; i < pathTransforms.Length; i++)
        {
            waypointsLeft.Add(pathTransforms[i].transform);
        }
        waypointsLeftSerialized = waypointsLeft;
        waypointsRightSerialized = waypointsRight;
    }
    /// <summary>
    /// Editor visualisation. It needs the root object to carry an IRDSManager, because
    /// manager.mainManager is read unconditionally further down.
    /// </summary>
    public void OnDrawGizmos()
    {


        if (manager == null)
        {
            manager = transform.root.GetComponent<IRDSManager>();

        }

        
        if (trackCenter && trackRightContainer && trackLeftContainer)
        {


            int index = 0;
            Gizmos.color = Color.red;
            Transform[] rightLimits = trackRightContainer.GetComponentsInChildren<Transform>();
            Transform[] leftLimits = trackLeftContainer.GetComponentsInChildren<Transform>();
            // A size mismatch replaces the array with a new zero-filled one, which discards
            // processed radii until ProcessTrackData runs again.
            if (radiusHill1 == null || radiusHill1.Length != waypointsSerialized.Count)
            {
                radiusHill1 = new float[waypointsSerialized.Count];
            }
            if (radius1 == null || radius1.Length != waypointsSerialized.Count)
            {
                radius1 = new float[waypointsSerialized.Count];
            }
            // Takes the larger of the waypoint count and the right-limit child count. The
            // right-limit count uses Length - 1 because rightLimits includes its container.
            int trackLoop = waypointsSerialized.Count >= rightLimits.Length - 1 ? waypointsSerialized.Count : rightLimits.Length - 1;
            // True when the serialized racing line is missing, has fewer than two entries, or
            // starts with a destroyed transform. In that case the racing-line segments are
            // skipped.
            bool changeTransformAlert = waypointsSerialized != null && waypointsSerialized.Count > 1 && waypointsSerialized[0] != null ? false : true;
            Transform[] pitWaypoints = new Transform[0];
            // GameObject.Find searches the whole scene by name, not just this track's hierarchy.
            bool isPittrack = GameObject.Find("PitLine_Track") ? true : false;
            if (pitsActive)
            {
                if (isPittrack)
                {
                    if (pitLine == null)
                    {
                        pitLine = GameObject.Find("PitLine_Track");
                    }
                    pitWaypoints = pitLine.GetComponentsInChildren<Transform>();
                    trackLoop = trackLoop >= pitWaypoints.Length - 1 ? trackLoop : pitWaypoints.Length - 1;
                }
            }

            if (EditMode)
            {
                index = 0;
                for (; index < trackLoop; index++)
                {
                    Vector3 leftPos = Vector3.zero;
                    Vector3 rightPos = Vector3.zero;
                    // Limit positions default to the origin once index runs past the available
                    // children.
                    if (index < rightLimits.Length)
                    {
                        rightPos = rightLimits[index < rightLimits.Length ? index : 1].position;
                    }
                    if (index < leftLimits.Length)
                    {
                        leftPos = leftLimits[index < leftLimits.Length ? index : 1].position;
                    }
                    Vector3 pitPos = Vector3.zero;
                    if (pitsActive)
                    {
                        if (isPittrack)
                        {
                            pitPos = pitWaypoints[index < pitWaypoints.Length ? index : 0].position;
                        }
                    }
                    // Draws the racing line from waypoint index - 1 to index, coloured by radius.
                    // The hill radius is used when it is below float.MaxValue, otherwise the curve
                    // radius. With a radius of 150, red is 2 and green is 0.5; with 600, red is
                    // 0.5 and green is 2, so tighter turns draw redder.
                    if (!changeTransformAlert && index > 1 && index < trackLoop)
                    {
                        Vector3 racingLinePos = changeTransformAlert ? Vector3.zero : waypointsSerialized[index < waypointsSerialized.Count ? index : 0].position;
                        int rad = (index - 1 < waypointsSerialized.Count ? index - 1 : 0);
                        var speedLimits = waypointsSerialized[rad].GetComponent<IRDSSpeedLimits>();
                        // Refreshes the cached hill radius from the waypoint's IRDSSpeedLimits on
                        // every draw, so each drawn waypoint needs that component.
                        radiusHill1[rad] = speedLimits.hillRadius;
                        float green = ((radiusHill1[rad] != float.MaxValue && radiusHill1[rad] < float.MaxValue ? radiusHill1[rad] : radius1[rad])) / 300f;
                        float red = 300f / ((radiusHill1[rad] != float.MaxValue && radiusHill1[rad] < float.MaxValue ? radiusHill1[rad] : radius1[rad]));
                        Gizmos.color = new Color(red, green, 0, 1);
                        Vector3 wp = waypointsSerialized[rad].position;
                        Gizmos.DrawLine(wp, racingLinePos);
                    }

                    // Starting at index 2 keeps index - 1 at 1 or above, so the container
                    // transform at entry 0 is never used as a line end.
                    if (index > 1 && index < trackLoop)
                    {
                        Vector3 previousRightPos = Vector3.zero;
                        Vector3 previousLeftPos = Vector3.zero;
                        Gizmos.color = Color.yellow;
                        if (index < rightLimits.Length)
                        {
                            previousRightPos = rightLimits[index - 1 < rightLimits.Length ? index - 1 : 1].position;
                            Gizmos.DrawLine(previousRightPos, rightPos);
                        }
                        if (index < leftLimits.Length)
                        {
                            previousLeftPos = leftLimits[index - 1 < leftLimits.Length ? index - 1 : 1].position;

                            Gizmos.DrawLine(previousLeftPos, leftPos);
                        }
                        if (pitsActive)
                        {
                            if (isPittrack && index < pitWaypoints.Length)
                            {
                                Vector3 previousPitPos = pitWaypoints[index - 1 < pitWaypoints.Length ? index - 1 : 0].position;
                                Gizmos.color = Color.green;
                                Gizmos.DrawLine(previousPitPos, pitPos);
                            }
                        }
                    }
                }
                editModeDrawCount++;

                // The closing limit lines go to entry 1, which is the first real child after the
                // container. The racing line has no container entry and closes to entry 0.
                if (AutoClose)
                {
                    if (waypointsSerialized.Count > 1)
                    {
                        Gizmos.color = Color.red;
                        Gizmos.DrawLine(changeTransformAlert ? Vector3.zero : waypointsSerialized[waypointsSerialized.Count - 1].position, changeTransformAlert ? Vector3.zero : waypointsSerialized[0].position);
                    }
                    if (rightLimits.Length > 1)
                    {
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawLine(rightLimits[rightLimits.Length - 1].position, rightLimits[1].position);
                    }
                    if (leftLimits.Length > 1)
                    {
                        Gizmos.DrawLine(leftLimits[leftLimits.Length - 1].position, leftLimits[1].position);
                    }
                }
            }
        }

        // Draws each sub-track registered on the root manager with its own colours, then marks its
        // join points on its parent track.
        if (manager.mainManager.Count > 0)
        {
            foreach (var subTrack in manager.mainManager)
            {
                if (subTrack.trackCenter)
                {
                    int index = 0;
                    Gizmos.color = Color.red;
                    Transform[] racingLineWaypoints = subTrack.racingLine.GetComponentsInChildren<Transform>();
                    Transform[] rightLimits = subTrack.trackRightContainer.GetComponentsInChildren<Transform>();
                    Transform[] leftLimits = subTrack.trackLeftContainer.GetComponentsInChildren<Transform>();
                    // Both lengths include the container transform at entry 0.
                    int trackloop = racingLineWaypoints.Length >= rightLimits.Length ? racingLineWaypoints.Length : rightLimits.Length;
                    bool xChangeAlert = racingLineWaypoints.Length > 1 && racingLineWaypoints != null && racingLineWaypoints[0] != null ? false : true;
                    bool xChangeRailAlert = rightLimits.Length > 1 && rightLimits != null && rightLimits[0] != null && leftLimits.Length > 1 && leftLimits != null && leftLimits[0] != null ? false : true;
                    if (EditMode)
                    {
                        index = 0;
                        for (; index < trackloop; index++)
                        {


                            if (index > 1 && index < trackloop)
                            {

                                if (!xChangeAlert)
                                {
                                    Gizmos.color = subTrack.redLineColor;
                                    Vector3 racingLinePos = racingLineWaypoints[index < racingLineWaypoints.Length ? index : 0].position;
                                    Vector3 previousRacingLinePos = racingLineWaypoints[index - 1 < racingLineWaypoints.Length ? index - 1 : 0].position;

                                    Gizmos.DrawLine(previousRacingLinePos, racingLinePos);
                                }
                                if (!xChangeRailAlert)
                                {
                                    Vector3 leftPos = leftLimits[index < leftLimits.Length ? index : 0].position;
                                    Vector3 rightPos = rightLimits[index < rightLimits.Length ? index : 0].position;
                                    Vector3 previousRightPos = rightLimits[index - 1 < rightLimits.Length ? index - 1 : 0].position;
                                    Vector3 previousLeftPos = leftLimits[index - 1 < leftLimits.Length ? index - 1 : 0].position;
                                    Gizmos.color = subTrack.trackLimitsColor;
                                    Gizmos.DrawLine(previousRightPos, rightPos);
                                    Gizmos.DrawLine(previousLeftPos, leftPos);
                                }
                            }

                        }
                        editModeDrawCount++;
                    }
                    // A myMainTrackInitial of 0 means the sub-track attaches to the root manager's
                    // waypointsManager. Any other value n selects mainManager[n - 1]. The cubes
                    // use whatever gizmo colour was set last.
                    if (subTrack.myMainTrackInitial == 0)
                    {
                        Gizmos.DrawCube(manager.waypointsManager.waypointsSerialized[subTrack.mainTrackInitialWaypoint].transform.position, Vector3.one * 2.5f);
                        Gizmos.DrawCube(manager.waypointsManager.waypointsSerialized[subTrack.mainTrackEndWaypoint].transform.position, Vector3.one * 2.5f);
                    }
                    else
                    {
                        Gizmos.DrawCube(manager.mainManager[subTrack.myMainTrackInitial - 1].waypointsSerialized[subTrack.mainTrackInitialWaypoint].transform.position, Vector3.one * 2.5f);
                        Gizmos.DrawCube(manager.mainManager[subTrack.myMainTrackEnd - 1].waypointsSerialized[subTrack.mainTrackEndWaypoint].transform.position, Vector3.one * 2.5f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows marker meshes when EditMode is set and hides them otherwise, on the main containers,
    /// any additional points and every sub-track that has a trackCenter.
    /// </summary>
    public void ActivateMarkerRenderers()
    {
        Transform[] waypointTransforms = waypointContainer.GetComponentsInChildren<Transform>();
        Transform[] roadCameraTransforms = roadCameraPositionContainer.GetComponentsInChildren<Transform>();
        Transform[] pitWaypointTransforms = waypointPitsContainer.GetComponentsInChildren<Transform>();
        activateMeshWaypoints(waypointTransforms, EditMode, false);
        activateMeshWaypoints(pitWaypointTransforms, EditMode, false);
        activateMeshWaypoints(roadCameraTransforms, EditMode, false);
        activateMeshWaypoints(trackCenterContainer.GetComponentsInChildren<Transform>(), EditMode, false);

        if (AditionalPointsToShow.Length != 0)
        {
            foreach (var points in AditionalPointsToShow)
            {
                var AditionalPointsToShowWaypoints = points.GetComponentsInChildren<Transform>();
                activateMeshWaypoints(AditionalPointsToShowWaypoints, EditMode, false);
            }
        }

        if (manager.mainManager.Count > 0)
        {

            foreach (var subTrack in manager.mainManager)
            {
                if (subTrack.trackCenter)
                {

                    var subTrackWaypoints = subTrack.waypointContainer.GetComponentsInChildren<Transform>();
                    activateMeshWaypoints(subTrackWaypoints, EditMode, false);
                    activateMeshWaypoints(subTrack.trackCenterContainer.GetComponentsInChildren<Transform>(), EditMode, false);

                }
            }
        }
    }

    /// <summary>
    /// Adds a MeshFilter and MeshRenderer to each transform that lacks them, so calling this
    /// changes the scene objects permanently. Enabling also assigns the marker mesh and material.
    /// The sphere is drawn only when fromDrawGizmos is true, which no call here passes.
    /// </summary>
    void activateMeshWaypoints(Transform[] waypointsToActivate, bool activate, bool fromDrawGizmos)
    {

        foreach (Transform WP in waypointsToActivate)
        {

            if (!WP.gameObject.GetComponent<MeshFilter>())
            {
                WP.gameObject.AddComponent<MeshFilter>();
            }
            if (!WP.gameObject.GetComponent<MeshRenderer>())
            {
                WP.gameObject.AddComponent<MeshRenderer>();
            }

            if (activate)
            {
                WP.gameObject.GetComponent<MeshFilter>().mesh = Marker;
                WP.gameObject.GetComponent<MeshRenderer>().material = MarkerMaterial;

                WP.gameObject.GetComponent<MeshRenderer>().enabled = true;

                if (fromDrawGizmos)
                {
                    Gizmos.DrawSphere(WP.position, 0.5f);
                }
            }
            else
            {
                WP.gameObject.GetComponent<MeshRenderer>().enabled = false;

            }
        }
    }

    /// <summary>
    /// Returns the index of the nearest limit transform, measured as the length of its position in
    /// the waypoint's local space, so the waypoint's scale affects the distance. With the parallel
    /// check on, a candidate qualifies only if the two forward vectors have a dot product above
    /// 0.9, about 26 degrees apart. If nothing qualifies or the list is empty, it returns 0.
    /// </summary>
    public static int GetNearWaytpointTrackLimit(Transform waypoint, List<Transform> waypointTrackLimit, bool checkIfAreParallel)
    {
        float min = float.MaxValue;
        float dist = 0;
        int index = 0;

        for (int i = 0; i < waypointTrackLimit.Count; i++)
        {
            Vector3 d = waypoint.InverseTransformPoint(waypointTrackLimit[i].position);
            var areParallel = Vector3.Dot(waypoint.forward, waypointTrackLimit[i].forward);
            if (!checkIfAreParallel)
            {
                areParallel = 1;
            }
            dist = d.magnitude;

            if (dist < min && areParallel > 0.9f)
            {
                min = dist;
                index = i;
            }

        }

        return (index);
    }
    /// <summary>
    /// Same nearest search over IRDSMarker components, without the direction filter.
    /// </summary>
    public static int GetNearWaytpointTrackLimit(Transform waypoint, List<IRDSMarker> waypointTrackLimit)
    {
        float min = float.MaxValue;
        float dist = 0;
        int index = 0;

        for (int i = 0; i < waypointTrackLimit.Count; i++)
        {
            Vector3 d = waypoint.InverseTransformPoint(waypointTrackLimit[i].transform.position);

            dist = d.magnitude;

            if (dist < min)
            {
                min = dist;
                index = i;
            }

        }

        return (index);
    }



    #region preProcessedData

    //processes all the track data (main track, pit line and sub tracks) from the waypoints containers, as selecting the IRDSManager object on the editor did
    public void ProcessTrackData()
    {
        // The lists are rebuilt from the hierarchy first, so the computed arrays line up
        // index-for-index with the current children.
        GetWaypoinsInitial();
        GetTrackLimitsInitial();
        ProcessTrackData(waypointsSerialized, waypointsLeftSerialized, waypointsRightSerialized, ref SegmentDistanceFromStart1, ref radius1, ref radiusHill1, ref bankedAngle1, ref currentWaypointLeft1, ref currentWaypointRight1);
        if (pitsActive && transform.parent.Find("PitLine_Track"))
        {
            GetWaypoinsPitsInitial();
            // The pit line gets only curve radii, and GetRadius also overwrites the static scratch
            // arrays.
            radiusPit1 = GetRadius(waypointsPitsSerialized);
        }
        foreach (var subTrack in transform.root.GetComponent<IRDSManager>().mainManager)
        {
            // Each sub-track's serialized lists are processed as they are, and the results are
            // written back through ref into that sub-track's own fields.
            ProcessTrackData(subTrack.waypointsSerialized, subTrack.waypointsLeftSerialized, subTrack.waypointsRightSerialized, ref subTrack.SegmentDistanceFromStart1, ref subTrack.radius1, ref subTrack.radiusHill1, ref subTrack.bankedAngle1, ref subTrack.currentWaypointLeft1, ref subTrack.currentWaypointRight1);
            subTrack.dataNotProcessed = false;
        }
        // Clearing the flag lets Awake skip its unprocessed-data error.
        dataNotProcessed = false;
    }

    /// <summary>
    /// Fills the per-waypoint arrays for one track. Distance from the start is cumulative 3D
    /// distance: waypoints at z = 0, 10 and 25 give 0, 10 and 25. bankedAngle is null unless
    /// CalculateBanked is set.
    /// </summary>
    void ProcessTrackData(List<Transform> Waypoints, List<Transform> waypointsLeft, List<Transform> waypointsRight, ref float[] SegmentDistanceFromStart, ref float[] radius, ref float[] radiusHill, ref float[] bankedAngle, ref int[] currentWaypointLeft, ref int[] currentWaypointRight)
    {
        radius = GetRadius(Waypoints);
        GetRadiusHill(ref radiusHill, Waypoints);
        SegmentDistanceFromStart = new float[Waypoints.Count];
        bankedAngle = CalculateBanked ? new float[Waypoints.Count] : null;
        currentWaypointLeft = new int[Waypoints.Count];
        currentWaypointRight = new int[Waypoints.Count];
        for (int i = 0; i < Waypoints.Count; i++)
        {
            SegmentDistanceFromStart[i] = i > 0 ? SegmentDistanceFromStart[i - 1] + Vector3.Distance(Waypoints[i - 1].position, Waypoints[i].position) : 0;
            // The nearest left and right limits must also face within about 26 degrees of the
            // waypoint, which keeps a point on another part of the track from being matched.
            currentWaypointLeft[i] = GetNearWaytpointTrackLimit(Waypoints[i], waypointsLeft, true);
            currentWaypointRight[i] = GetNearWaytpointTrackLimit(Waypoints[i], waypointsRight, true);
            if (CalculateBanked)
            {
                //positive when the outer side of the curve is the higher one
                bankedAngle[i] = GetForwardAngle(waypointsLeft[currentWaypointLeft[i]], waypointsRight[currentWaypointRight[i]]) * (Waypoints[i].tag == "RGT" ? 1 : -1);
            }
        }
    }

    /// <summary>
    /// For each waypoint, measures the horizontal path length over the next five steps and the
    /// straight chord across them, then converts each arc/chord pair into a radius.
    /// </summary>
    float[] GetRadius(List<Transform> Waypoints)
    {
        segmentsIsCurve = new bool[Waypoints.Count];
        SegmentDistanceC = new float[Waypoints.Count];
        float[] segmentDistance = new float[Waypoints.Count];
        for (int i = 0; i < Waypoints.Count; i++)
        {
            GetDistanceOfSegments(i, Waypoints, ref segmentDistance);
        }
        return (GetRadius(Waypoints, Waypoints.Count, segmentDistance, SegmentDistanceC));
    }

    /// <summary>
    /// Adds five consecutive XZ-plane step lengths, starting at waypoint i and wrapping past the
    /// end, into SegmentDistance[l]. The += relies on the array starting at zero. With 10 waypoints
    /// and i = 8, it covers 8-9, 9-0, 0-1, 1-2 and 2-3, leaves n at 3, and measures the chord from
    /// 8 to 3.
    /// </summary>
    void GetDistanceOfSegments(int i, List<Transform> Waypoints, ref float[] SegmentDistance)
    {
        int l = i;
        int n = i;
        int j = i + 1;



        if (j >= Waypoints.Count)
        {
            j = 0;
        }
        if (i >= Waypoints.Count)
        {
            i = 0;
            l = i;

        }

        if (n >= Waypoints.Count)
        {
            n = 0;

        }

        for (int x = 0; x < 5; x++)
        {

            SegmentDistance[l] += Vector2.Distance(new Vector2(Waypoints[i].transform.position.x, Waypoints[i].transform.position.z), new Vector2(Waypoints[j].transform.position.x, Waypoints[j].transform.position.z));
            n = j;

            i += 1;

            j += 1;
            if (j >= Waypoints.Count)
            {
                j = 0;
            }
            if (i >= Waypoints.Count)
            {
                i = 0;
            }
        }
        if (l < segmentsIsCurve.Length)
        {
            segmentsIsCurve[l] = true;
            SegmentDistanceC[l] = Vector2.Distance(new Vector2(Waypoints[l].transform.position.x, Waypoints[l].transform.position.z), new Vector2(Waypoints[n].transform.position.x, Waypoints[n].transform.position.z));

            // Keeps the chord just below the arc length. That keeps K under 1, so the square root
            // in GetRadius stays real; a straight run then yields a very large radius instead of
            // an invalid one.
            if (SegmentDistance[l] <= SegmentDistanceC[l])
            {
                SegmentDistanceC[l] = SegmentDistance[l] - .0001f;
            }
        }



    }

    /// <summary>
    /// For a waypoint marked "DOWN", sums combined ZY-plane and XY-plane step lengths forward until
    /// a waypoint marked "STR", then takes the same measure as a chord back to that point. It works
    /// on the static waypoints and isHill arrays.
    /// </summary>
    void GetDistanceOfSegmentsHill(int i)
    {
        int l = i;
        int n = i;
        int j = i + 1;

        if (j >= waypoints.Count)
        {
            j = 0;
        }
        if (i >= waypoints.Count)
        {
            i = 0;
        }

        if (n >= waypoints.Count)
        {
            n = 0;
        }
        int x = 0;
        if (isHill[n] == "DOWN")
        {
            while (isHill[i] != "STR")
            {

                SegmentDistanceHill[l] += Vector2.Distance(new Vector2(waypoints[i].transform.position.z, waypoints[i].transform.position.y), new Vector2(waypoints[j].transform.position.z, waypoints[j].transform.position.y)) + Vector2.Distance(new Vector2(waypoints[i].transform.position.x, waypoints[i].transform.position.y), new Vector2(waypoints[j].transform.position.x, waypoints[j].transform.position.y));
                n = j;

                i += 1;

                j += 1;
                if (j >= waypoints.Count)
                {
                    j = 0;
                }
                if (i >= waypoints.Count)
                {
                    i = 0;
                }
                x++;
            }

            SegmentDistanceHillC[l] = Vector2.Distance(new Vector2(waypoints[l].transform.position.z, waypoints[l].transform.position.y), new Vector2(waypoints[n].transform.position.z, waypoints[n].transform.position.y)) + Vector2.Distance(new Vector2(waypoints[l].transform.position.x, waypoints[l].transform.position.y), new Vector2(waypoints[n].transform.position.x, waypoints[n].transform.position.y));
        }
        // Same clamp as the horizontal version: the chord is kept just below the summed length.
        if ((SegmentDistanceHill[l] - SegmentDistanceHillC[l] <= 0))
        {

            SegmentDistanceHillC[l] = SegmentDistanceHill[l] - .0001f;

        }
    }
    /// <summary>
    /// A waypoint counts as a curve only if its tag is exactly "LFT" or "RGT".
    /// </summary>
    void GetSegmentIsCurve(int i, ref List<Transform> waypointsSerialized, ref bool[] segmentsIsCurve)
    {
        if (waypointsSerialized[i].tag == "LFT" || waypointsSerialized[i].tag == "RGT")
        {
            segmentsIsCurve[i] = true;
        }
        else
        {
            segmentsIsCurve[i] = false;
        }
    }

    /// <summary>
    /// Treats each arc length L and chord C as a circular arc. With half-angle x, C/L = sin(x)/x =
    /// K, and x is solved by six Newton steps starting from the series guess sqrt(6(1 - K)). The
    /// radius is L / (2x). For a radius-10 arc with a 1 rad angle, L = 10 and K ≈ 0.9589; the guess
    /// is 0.497, which converges to 0.5, giving r = 10.
    /// </summary>
    float[] GetRadius(List<Transform> Waypoints, int numsegment, float[] segmentDistance, float[] segmentDistanceC)
    {

        float[] Radius = new float[numsegment];

        for (int num = 0; num < Waypoints.Count; num++)
        {
            float L = segmentDistance[num];

            float K = segmentDistanceC[num] / L;

            float D = 0;

            float[] R = new float[7];
            R[0] = Mathf.Sqrt(6 - 6 * K);

            float[] M = new float[7];
            M[0] = Mathf.Cos(R[0]);

            for (int i = 1; i < 7; i++)
            {
                R[i] = R[i - 1] - (Mathf.Sin(R[i - 1]) - K * R[i - 1]) / (M[i - 1] - K);
                M[i] = Mathf.Cos(R[i]);
            }

            D = 2 * R[6];

            float r = L / D;

            // A NaN radius copies the previous waypoint's value. Entry 0 is overwritten right
            // after the loop anyway, which needs at least two waypoints.
            if (float.IsNaN(r) && num > 0)
            {
                Radius[num] = Radius[num - 1];

            }
            else
            {
                Radius[num] = L / D;
            }



        }

        Radius[0] = Radius[1];

        // For each run of consecutive waypoints sharing a "RGT" or "LFT" tag, it finds the first
        // smallest radius in the run. It then moves each radius before that point halfway toward
        // it. Run radii 80, 60, 40, 50 become 60, 50, 40, 50. The minimum itself is never changed,
        // so the target stays fixed during the pass.
        for (int i = 0; i < Waypoints.Count; i++)
        {

            if (Waypoints[i].tag == "RGT" || Waypoints[i].tag == "LFT")
            {
                int j = i;
                int lengt = 0;
                int curvLengt = 0;
                int selectedCurvIndex = 0;
                float comparer = float.MaxValue;
                // The run may wrap past the last waypoint and is capped at numsegment entries.
                while (Waypoints[i].tag == Waypoints[j].tag && lengt < numsegment)
                {
                    lengt += 1;
                    if (Radius[j] < comparer)
                    {
                        comparer = Radius[j];
                        selectedCurvIndex = j;

                        curvLengt++;
                    }
                    j += 1;
                    if (j >= Waypoints.Count)
                    {
                        j = 0;
                    }

                }

                // The minimum lies after a wrap. Radii from i to the end of the list and from 0 up
                // to the minimum are eased.
                if (selectedCurvIndex < i)
                {
                    int cont = 0;
                    for (int h = i; h < Waypoints.Count; h++)
                    {

                        Radius[h] -= (Radius[h] - Radius[selectedCurvIndex]) * 0.5f;
                        cont += 1;
                    }
                    for (int h = 0; h < selectedCurvIndex; h++)
                    {
                        Radius[h] -= (Radius[h] - Radius[selectedCurvIndex]) * 0.5f;
                        cont += 1;
                    }

                }
                else
                {
                    int cont = 0;
                    for (int h = i; h < selectedCurvIndex; h++)
                    {

                        Radius[h] -= (Radius[h] - Radius[selectedCurvIndex]) * 0.5f;
                        cont += 1;
                    }
                }

                // Together with the loop's own increment, this jumps to the first waypoint after
                // the run. A wrapped run pushes i past the end and stops the scan.
                i += lengt - 1;

            }
        }
        return (Radius);

    }
    /// <summary>
    /// Copies each waypoint's IRDSSpeedLimits.hillRadius, so every waypoint needs that component.
    /// Entry 0 is replaced by entry 1, which needs at least two waypoints.
    /// </summary>
    void GetRadiusHill(ref float[] radiusHill1, List<Transform> waypoints)
    {
        radiusHill1 = new float[waypoints.Count];
        int i = 0;
        foreach (Transform r in waypoints)
        {
            radiusHill1[i] = r.GetComponent<IRDSSpeedLimits>().hillRadius;
            i++;
        }
        radiusHill1[0] = radiusHill1[1];
    }


    /// <summary>
    /// Puts the second transform into the first one's local space and returns atan2(x, y) in
    /// degrees minus 90. A point 1 unit to the local right at the same height gives 0; 0.1 higher
    /// gives about -5.7 and 0.1 lower about +5.7. ProcessTrackData keeps this sign for waypoints
    /// tagged "RGT" and flips it otherwise.
    /// </summary>
    float GetForwardAngle(Transform waypointFirst, Transform waypointSecond)
    {
        Vector3 localTarget = waypointFirst.InverseTransformPoint(waypointSecond.position);
        float angle = Mathf.Atan2(localTarget.x, localTarget.y) * Mathf.Rad2Deg - 90;

        return angle;
    }


    #endregion
}
