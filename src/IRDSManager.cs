using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif

/**
 *  <summary>
 *      This class sets up the racing conditions for the track.
 *  </summary>
 *
 *  <para>
 *      This component must be attached to a Manager GameObject.
 *      It implements the IRDSGenericSingleton class, so only a single instance will be available throughout the game scenes.
 *  </para>
 *  
 *  <para>
 *  	Inherits from IRDSMonobehaviorSingleton class.
 *  </para>
 *
 * 
 *  <seealso cref="IRDSLevelLoadVariables"/>
 */
public class IRDSManager : IRDSMonobehaviorSingleton<IRDSManager> {
    public float roadWidth; //total width of roadway.
    public IRDSWPManager waypointsManager = null; // A list of waypoints. This must be an array so our AI knows what waypoints to follow. Radius variables will be stored here
    public UnityEngine.Object[] logos; // This contains any logo you want to include at the left side of lap counter. All textures have to be loaded in Resoruces/images folder
    public IRDSPlaceMarkers script;
    public BoxCollider[] pitEntranceExit = null; // pit entrance and exit is auomatically asigned from your subtrack trigger colliders.
    public IRDSStatistics stadistics = null; // this contains all racing statistics
    public GUIText initialCounter; // This contains the initial countdown GUIText gameobject
    [Obsolete("Deprecated class, no longer used and replaced by the new UI class IRDSStatsGUI", true)]
    public IRDSInitialCounter initialCounterVars; // This contains the custo IRDSInitialCounter class for the initial countdown
    public bool showGUI = false;
    public GameObject markersContainer;
    public int currentTrackEdited; //used to set current sub track settings on inspector
    /**
    *  <summary>
    *      The current race mode
    *  </summary>
    */
    public RaceModes raceModes;
    #region multiplayer
    public bool lastManStandingIsByTime = false;
    #endregion multiplayer
    public bool editMode;
    public bool addTrackLimitAndRacingLine;
    public bool showToolTips = true;
    public int selected = 100;
    public int selectedPoints = 100;
    public int selectedSubSettings = 100;
    public bool hideGUI = true;
    public enum RaceModes
    {
        Circuit,
        LastManStanding,
        CheckPoints,
        CaptureTheFlag,
        SpeedTrap,
        Sprint,
        Undefined
    }
    [System.Serializable]
    public class IRDSSubTrackData {
        public GameObject trackCenterContainer = null;
        public GameObject racingLine = null;
        public GameObject trackCenter = null;
        public GameObject waypointContainer = null;
        public GameObject trackRightContainer = null;
        public GameObject trackLeftContainer = null;
        public GameObject subTrackContainer = null;
        public GameObject checkPointsContainer = null;
        public int numSegments = 1000;
        public bool dataNotProcessed = true;
        public float[] SegmentDistanceFromStart1; // see WaypointCircuit.cs
        public float[] radius1;
        public float[] radiusHill1;
        public float[] radiusPit1;
        public float[] bankedAngle1;
        public int[] currentWaypointLeft1;
        public int[] currentWaypointRight1;
        public bool processAllData = false;
        public List<Transform> waypointsSerialized;
        public List<Transform> waypointsRightSerialized;
        public List<Transform> waypointsLeftSerialized;
        public List<Transform> waypointsPitsSerialized;
        public int mainTrackInitialWaypoint;
        public int mainTrackEndWaypoint;
        public Color redLineColor = Color.red;
        public Color trackLimitsColor = Color.yellow;
        public bool isOpen = true;
        public bool isMainTrack = false;
        public List<IRDSCheckPoints> checkPoints = new List<IRDSCheckPoints>();
        public int myMainTrackInitial;
        public int myMainTrackEnd;
        public float totalSubTrackDisance = 0f;
        public float avarageRadiusForSpeedSubTrack;
        public float avarageRadiusForSpeedMainTrack;
        public int myRealMainTrackInitialWaypoint;
        public int myRealMainTrackEndWaypoint;
        public float myTotalDistance = 0f;
        public BoxCollider myEntrance;
        public int myEntrancePlace;
        public int copEntranceWP;
        public int myEntranceWP;
    }
    [SerializeField]
    public List<IRDSSubTrackData> mainManager = new List<IRDSSubTrackData>();
    #region last man variables
    /**
     * <summary>
     *  The counter time after the last player is arriving to the finish line.
     * </summary>
     */
    public float lastManStandingCounterTime = 25f;

    private List<IRDSCarControllerAI> opponentsVar = new List<IRDSCarControllerAI>();
    /**
     *  <summary>
     *      Gets all cars available on the game.
     *  </summary>
     */
    public List<IRDSCarControllerAI> OpponentsVar {
        get {
            return opponentsVar;
        }
    }
    #endregion last man variables
    #region check point variables
    // this is used by the checkpoints race mode.
    // changes the initial time for countdown
    public float checkPointStartTime = 50f;
    #endregion check point variables
    #region gui editor
    public int subtrackOptions = 100;
    #endregion gui editor
    #region marker editor settings
    public float markersRefreshrate = 0.2f;
    public bool showSplineControlPoints = true;
    public bool showMoveRotateHandles = true;
    public bool showHandlesForSelected = true;
    #endregion marker editor settings
    protected override void Awake() {
        IRDSManager._instance = this;
    }

    /**
     *  <summary>
     *      Initialize this script.
     *  </summary>
     */
    void Start() {
        if(raceModes != RaceModes.LastManStanding)
            lastManStandingIsByTime = false;
        if(raceModes != RaceModes.CheckPoints)
            checkPointStartTime = -1f;
    }

    /**
     *  <summary>
     *      Clean the opponents lists.
     *  </summary>
     */
    public void Initialize() {
        opponentsVar.Clear();
    }
}
