using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/**
 *  <summary>
 *      This class stores all the variables accessed from menu level.
 *  </summary>
 *
 *  <para>
 *  	This component is automatically added by IRDSMainMenuManager class.
 *      It implements the IRDSGenericSingleton class, so only a single instance will be available throughout the game scenes.
 *  </para>
 *
 *  <para>
 *  	Inherits from IRDSMonobehaviorSingleton class.
 *  </para>
 * 
 *  <seealso cref="IRDSManager"/>
 */
public class IRDSLevelLoadVariables : IRDSMonobehaviorSingleton <IRDSLevelLoadVariables> {

    #region Other Players Variables
    /**
     * <summary>
     * Player name.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.playerName instead", true)]
    public string playerName;
    /**
     * <summary>
     * Car number other players.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.carNumber instead", true)]
    public string carNumber;
    /**
     * <summary>
     * List of color scheme.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.selectedCarColor instead", true)]
    public Color32[] selectedCarColor;
    /**
     * <summary>
     * True to override digital input with the manager settings.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.controlDigital instead", true)]
    public bool controlDigital = false;
    /**
     * <summary>
     * True to override RDS automatic gear shifter with the manager settings.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.automaticGearShifting instead", true)]
    public bool automaticGearShifting = false;
    /**
     * <summary>
     * True to override RDS pits auto-pilot with the manager settings.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.pitsAutoPilot instead", true)]
    public bool pitsAutoPilot = false;
    /**
     * <summary>
     * True to override the auto-steering with the manager settings.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.autoSteering instead", true)]
    public bool autoSteering = false;
    /**
     * <summary>
     * True to override the auto-braking with the manager settings.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.autoBrake instead", true)]
    public bool autoBrake = false;
    /**
     * <summary>
     * True to override the auto-throttle with the manager settings.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.autoThrottle instead", true)]
    public bool autoThrottle = false;
    /**
     * <summary>
     * Grid position number.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.gridPosNumber instead", true)]
    public int gridPosNumber = 0;
    /**
     * <summary>
     * True to override the cop mode with the manager settings.
     * </summary>
     */
    [System.Obsolete("Please use firstPlayerSettings.imACop instead", true)]
    public bool imACop = false;
    /**
     * <summary>
     * Manually asigned control type, useful when your player is not the first player but you can use an IRDSControlAsigment obtained from a input remaper.
     * </summary>
     */
    [SerializeField]
    [System.Obsolete("Please use firstPlayerSettings.controlAsigments instead", true)]
    public IRDSControlAsigment controlAsigments;
    [System.Obsolete("Please use firstPlayerSettings.enableTCL instead", true)]
    public bool enableTCL = true;
    [System.Obsolete("Please use firstPlayerSettings.tcl instead", true)]
    public float tcl = 0.45f;
    [System.Obsolete("Please use firstPlayerSettings.tclMinSpd instead", true)]
    public float tclMinSpd = 1f;
    [System.Obsolete("Please use firstPlayerSettings.enableABS instead", true)]
    public bool enableABS = true;
    [System.Obsolete("Please use firstPlayerSettings.abs instead", true)]
    public float abs = 0.4f;
    [System.Obsolete("Please use firstPlayerSettings.enableESC instead", true)]
    public bool enableESC = true;
    [System.Obsolete("Please use firstPlayerSettings.esc instead", true)]
    public float esc = 1f;
    [System.Obsolete("Please use firstPlayerSettings.enableSteerHelp instead", true)]
    public bool enableSteerHelp = true;
    [System.Obsolete("Please use firstPlayerSettings.steerHelp instead", true)]
    public float steerHelp = 0.01f;
    [System.Obsolete("Please use firstPlayerSettings.selectedCar instead", true)]
    public string selectedCar = "";
    [System.Obsolete("Please use firstPlayerSettings.automaticClutch instead", true)]
    public bool automaticClutch = true;
    [System.Obsolete("Please use firstPlayerSettings.startEngineOnStart instead", true)]
    public bool startEngineOnStart = true;
    [System.Obsolete("Please use firstPlayerSettings.preferredCameraView instead", true)]
    public string preferredCameraView = "";
    #endregion Other Players Variables

    #region Ai Variables
    /**
     * <summary>
     * List of ai driver names.
     * </summary>
     */
    public string[] driversNames;
    /**
     * <summary>
     * Minimum car number for the AI.
     * </summary>
     */
    public int carNumberMin = 0;
    /**
     * <summary>
     * Max number of car number for the AI.
     * </summary>
     */
    public int carNumberMax = 100;
    /**
     * <summary>
     * Number of AI cars in the race.
     * </summary>
     */
    public int numberOfAiCars;
    /**
     * <summary>
     * Minimum level that CPU will take.
     * </summary>
     */
    public int levelOfAICarsMin = 0;
    /**
     * <summary>
     * Maximum level that CPU will take.
     * </summary>
     */
    public int levelOfAICarsMax;
    /**
     * <summary>
     * List of selected colors for the AI.
     * </summary>
     */
    public Color32[] carAiColors;
    /**
     * <summary>
     * True if the cars are placed in more than two lanes in the initial position.
     * </summary>
     */
    public bool threeWideStyle = false;
    /**
     * <summary>
     * Number of laps for the race.
     * </summary>
     */
    public int laps;
    /**
     * <summary>
     * True if the AI damage is disabled.
     * </summary>
     */
    public bool disableDamage = false;
    /**
     * <summary>
     * True if this is a demo mode.
     * </summary>
     */
    public bool AIcarDemo = false;
    /**
     * <summary>
     * The shader to apply to the cars.
     * </summary>
     */
    public Shader[] carShader;
    /**
     * <summary>
     * Set the color propery for the shader.
     * </summary>
     */
    public string[] shaderColorPropertyName;
    /**
     * <summary>
     * The name of the car folder inside of IxbeRel/DefaultRacePack/Resources/Cars directory.
	 * If you use a Custom Race Pack you need to change IxbeRel for the name of your custom folder.
     * </summary>
     */
    public string[] carsFolders;
    /**
     * <summary>
     * True if the AI can use the nitro system.
     * </summary>
     */
    public bool activateNitro = false;
    /**
     * <summary>
     * True if the AI will have drivers names from the list.
     * </summary>
     */
    public bool randomAIDrivers = true;
    /**
     * <summary>
     * True to activate cop mode
     * </summary>
     */
    public bool activateCopMode = false;
    /**
     * <summary>
     * Number of cops cars.
     * </summary>
     */
    public int numberOfCops;
    /**
     * <summary>
     * The name of the car cops folder inside of IxbeRel/DefaultRacePack/Resources/Cars/[CarFolderName]/cop directory.
	 * If you use a Custom Race Pack you need to change IxbeRel for the name of your custom folder.
     */
    public string[] copCarsFolders;
    /**
     * <summary>
     * True if enabled the AI can use random colors when spawning.
     * </summary>
     */
    public bool useRandomCopCarsColors;
    /**
     * <summary>
     * True to activate random grid when the AI spawns.
     * </summary>
     */
    public bool randomGrid = true;
    /**
     * <summary>
     * True to set cops at random position when spawning.
     * </summary>
     */
    public bool spawnCopsAtRandomPos;
    /**
     * <summary>
     * Global agresivenes of the AI for Lap race style.
     * </summary>
     */
    public float agresivenessMultiplier = 1;
    /**
     * <summary>
     * Cop cars break range in meters.
     * </summary>
     */
    public float copBrakeRange = 10;
    /**
     * <summary>
     * Cop cars lock on distance in meters.
     * </summary>
     */
    public float copLockOnDistance= 5;
    /**
     * <summary>
     * Cop cars patrol speed in Km/h.
     * </summary>
     */
    public float copPatrolSpeed = 27;
    /**
     * <summary>
     * True to NOT add cop cars in the initial grid.
     * </summary>
     */
    public bool dontAddCops = true;
    /**
     * <summary>
     * The settings for AI drivers.
     * </summary>
     */
    [SerializeField]
    public DriversSettings[] driverSettings;
    /**
     * <summary>
     * True to set settings per driver.
     * </summary>
     */
    public bool assignCarsToAIDrivers = false;
    /**
     * <summary>
     * The settings decleared per driver.
     * </summary>
     */
    [SerializeField]
    public List<AICarsDrivers> carsDrivers;
    #endregion Ai Variables

    #region Players
    /**
     * <summary>
     * Player settings
     * </summary>
     */
    public IRDSPlayerSettings firstPlayerSettings;
    /**
     * <summary>
     * Extra players settings (without counting the first player).
     * </summary>
     */
    [SerializeField]
    public IRDSPlayerSettings[] otherPlayers;
    #endregion Players

    #region Game Variables
    /**
     * <summary>
     * True to enable initial preview speed.
     * </summary>
     */
    public bool initialPreviewOnRace = true;
    /**
     * <summary>
     * True to destroy this object when a new scene is loaded.
     * </summary>
     */
    public bool destroy = true;
    /**
     * <summary>
     * True if the player has random car number.
     * </summary>
     */
    public bool playerRandomCarNumber = true;
    /**
     * <summary>
     * True if the cops are on random grid mode.
     * </summary>
     */
    public bool randomGridAI = true;
    /**
     * <summary>
     * Fuel consumption multiplier.
     * </summary>
     */
    public int fuelComsumptionMultiplier = 1;
    /**
     * <summary>
     * The initial speed for the camera blending.
     * </summary>
     */
    public float initialViewSpeed = 50f;
    /**
     * <summary>
     * Track selected.
     * </summary>
     */
    public string trackToRace = "";
    /**
     * <summary>
     * True if the player can respawn.
     * </summary>
     */
    public bool respwanActive = true;
    /**
     * <summary>
     * True to respawn the the player at last waypoint.
     * </summary>
     */
    public bool respawnAtWP = true;
    /**
     * <summary>
     * The time that the player will wait for respawn.
     * </summary>
     */
    public float respawnTime = 3f;
    public float respawnSpeed = 15f;
    /**
     * <summary>
     * The time that players have without contact until automatically unstuck is triggered.
     * </summary>
     */
    public float unstuckTime = 2f;
    /**
     * <summary>
     * The counter time after the last player is arriving to the finish line.
     * </summary>
     */
    public float lastManStandingCounterTime = 25f;
    /**
     * <summary>
     * True if you want to activate the nitro system for the AI.
     * </summary>
     */
    public bool activateNitroForAI = true;
    /**
     * <summary>
     * True if you want to activate the nitro system for the players.
     * </summary>
     */
    public bool activateNitroForPlayers = true;
    /**
     * <summary>
     * True to activate the DAC.
     * </summary>
     */
    public bool enableDAC;
    /**
     * <summary>
     * True to add player names on top of cars name.
     * </summary>
     */
    public bool addDriverNamesOnTopOfCars;
    /**
     * <summary>
     * The gameobject used as a label.
     * </summary>
     */
    public GameObject driverNameslabel;
    /**
     * <summary>
     * The rotation of the flag
     * </summary>
     */
    public Quaternion flagRotation = Quaternion.identity;
    /**
     * <summary>
     * La bandera tendra rotacion alrededor de su eje o siempre sera vertical manteniendo la rotacion inicial?
     * </summary>
     */
    public bool flagByWaypoint = true;
    /**
     * <summary>
     * La position de la bandera
     * </summary>
     */
    public Vector3 flagInitialPosition = new Vector3(0f , 0f , 0f);
    /**
     * <summary>
     * The initial waypoint for the initial position
     * </summary>
     */
    public int flagInitialWaypoint = 10;
    /**
     * <summary>
     * The offset for the label
     * </summary>
     */
    public Vector3 labelOffset = new Vector3(0f , .2f , 0f);
    /**
     * <summary>
     * Default lap counter width in pixels
     * </summary>
     */
    public float lapCounterWidth = 50f;
    /**
     * <summary>
     * If true all players will use a unique ship color and skin for all of tracks in the race. False to use a new random color for each track.
     * </summary>
     */
    public bool uniquePlayersCars;
    public bool alwaysRespawnPlayers;
    public bool uniqueAICars;
    public bool alwaysRespawnAI;
    public bool overrideNitroInputPlayer;  
    public bool overrideNitroInputAI;  
    public bool dnfCarsOnOtherLayer;
    public LayerMask dnfLayer;
    public bool instantiateCarsManually;
    public float respawnOutOfLimitMaxDistance;
    public bool preloadCarsEnabled;
    public float respawnHeight = 0.5f;
    /**
     *  <summary>
     *      This class stores the path for each folder used on this game.
     *  </summary>
     */
    [System.Serializable]
    public class IRDSCarsPaths
    {
        /**
         *  <summary>
         *      Path to folder
         *  </summary>
         */
        public string folderName;
        /**
         *  <summary>
         *      List of assets stored on each folder
         *  </summary>
         */
        public List<string> preloadedCarsPath = new List<string>();
        /**
         *  <summary>
         *      True to use this folder on game
         *  </summary>
         */
        public bool enabled = true;
        /**
         *  <summary>
         *      True to use this folder for AI cars
         *  </summary>
         */
        public bool enabledForAI = true;
        /**
         *  <summary>
         *      True to use this folder for player cars
         *  </summary>
         */
        public bool enabledForPlayers = true;
    }
    /**
     *  <summary>
     *      This list stores the assets paths used on this game
     *  </summary>
     */
    [SerializeField]
    public List<IRDSCarsPaths> preloadedCarsPath = new List<IRDSCarsPaths>();
    /**
     *  <summary>
     *      This list stores the assets paths used on cop mode
     *  </summary>
     */
    [SerializeField]
    public List<IRDSCarsPaths> preloadedCopsCarsPath = new List<IRDSCarsPaths>();
    public bool startRaceManually;
    #endregion Game Variables

    #region RaceModes
    /**
     * <summary>
     * The current race mode
     * </summary>
     */
    public IRDSManager.RaceModes raceModes;
    /**
     * <summary>
     * True if the last man wins by time
     * </summary>
     */
    public bool lastManStandingIsByTime = false;
    /**
     * <summary>
     * The flag gameobject
     * </summary>
     */
    public GameObject flag;
    public GameObject[] CarsForRace;
    public GameObject[] copsForRace;
    /**
     * <summary>
     * The hit force against player that tries to take the flag
     * </summary>
     */
    public float captureTheFlagHitStrength = 1f;
    #endregion RaceModes
    public enum RaceStartType
    {
        Standing,
        Rolling
    }
    [Header("Race Start")]    
    public RaceStartType raceStartType = RaceStartType.Standing;
    public float rollingStartInitialSpeed = 20;
    public float rollingStartSpeedRestriction = 20;
    public bool disableRacingLine;

    protected override void Awake ()
    {    
        if (IRDSLevelLoadVariables._instance == null)            
            IRDSLevelLoadVariables._instance = this;
                
        SetDontDestroyOnLoad (destroy);
    }

    private void SetDontDestroyOnLoad (bool destroyOBJ) {
        if (!destroyOBJ)
            DontDestroyOnLoad(transform.gameObject);
    }
}
