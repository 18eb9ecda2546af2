/*
 * Builds the race grid when the scene starts and keeps it consistent while cars come and go. Awake
 * runs PlaceCarsAutomatically, which copies level-load settings into the manager singletons,
 * builds car path lists, caps maxCars, and fills randomPos with one grid slot per car, players
 * first and then AI. It then instantiates and configures each car, registers it in
 * IRDSManager.Instance.OpponentsVar, and finally has IRDSStatistics build its driver list.
 * usedGridPosition, pitNumber, playerCounts and lastGridPosition keep their values after
 * placement. The public add, register and remove methods read and update them to place late cars
 * and free slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Automatic process for initialization and instantiation of gameobjects for the AI system.
/// </summary>

public class IRDSPlaceCars : IRDSMonobehaviorSingleton<IRDSPlaceCars>
{
    /// <summary>
    /// Parent of all the grid positions
    /// </summary>
    public Transform gridPositionsCars;
    /// <summary>
    /// Parent of all the grid positions for the rolling start
    /// </summary>
    public Transform gridPositionsCarsRollingStart;
    /// <summary>
    /// The current player.
    /// </summary>
    public int playerCounts { get; private set; }
    /// <summary>
    /// The pit number.
    /// </summary>
    public int pitNumber { get; private set; }
    /// <summary>
    /// Upper bound on the cars the spawn loop creates. InitializeLocalProperties starts it at 100,
    /// and SetMaxCars lowers it through a chain of caps.
    /// </summary>
    public int maxCars { get; private set; }
    /// <summary>
    /// During automatic placement this holds the loop index of the last car placed. AddNewCar
    /// reuses it for the slot it claims, and RemoveCar decrements it.
    /// </summary>
    public int lastGridPosition { get; private set; }
    /// <summary>
    /// Grid slot index for each car in spawn order: entries 0 to otherPlayers.Length are players,
    /// and later entries are AI cars. The values index usedGridPosition directly and gridPositions
    /// with a +1 offset, because the grid transform array starts with the parent itself.
    /// </summary>
    List<int> randomPos = new List<int>();
    /// <summary>
    /// One flag per grid slot, which is the grid transform count minus the parent. A flag is set
    /// when a car occupies the slot and cleared by RemoveCar through the car's myGridPosition.
    /// </summary>
    public bool[] usedGridPosition { get; private set; }
    /// <summary>
    /// Prefabs a player can be given, filled by LoadCarObjects from the default Resources folder
    /// plus every configured cop and AI source.
    /// </summary>
    List<UnityEngine.Object> playersCarObjectList = new List<UnityEngine.Object>();
    /// <summary>
    /// Cop and AI prefab pools used when preloading is off. With uniqueAICars, an AI prefab leaves
    /// its pool once used, and uniquePlayersCars removes a player's pick from the AI pool.
    /// </summary>
    List<UnityEngine.Object> copsCarObjectList = new List<UnityEngine.Object>();
    List<UnityEngine.Object> aiCarObjectList = new List<UnityEngine.Object>();
    /// <summary>
    /// Resource path lists built from the preloader rows and used instead of the prefab pools when
    /// preloadCarsEnabled is set. Backslashes in these paths are turned into forward slashes before
    /// Resources.Load.
    /// </summary>
    public List<string> copCarsList { get; private set; }
    public List<string> carsList { get; private set; }
    public List<string> aiCarsList { get; private set; }
    /// <summary>
    /// Backing cache for gridPositions, filled on the first read of the property.
    /// </summary>
    Transform[] _gridPositions;
    public Transform[] gridPositions {
        get {
            // Built once. After the first read, later changes to the start type or to the
            // rolling-start parent are not picked up until the cache is replaced.
            if (_gridPositions == null)
                _gridPositions = GetGridPositions();
            return _gridPositions;
        }
        private set {
            _gridPositions = value;
        }
    }

    /// <summary>
    /// Deletes all cars and resets the parameters
    /// </summary>
    public void RestartRaceAutoPositionCarsOnGrid()
    {
        // Rebuilds the race in place. Camera preview mode and manager state are reset first, then
        // every car is destroyed, counters are cleared, cars are placed again, and statistics are
        // initialized last. gridPositions keeps its cached array, and pitNumber is reset only by
        // SetMaxCars when pits are active.
        IRDSCarCamera.InitialView = IRDSLevelLoadVariables.Instance.initialPreviewOnRace;
        IRDSManager.Instance.Initialize();
        IRDSStatistics.DestroyAllCars();
        InitializeLocalProperties();
        PlaceCarsAutomatically();
        // Runs after placement so the statistics see the freshly registered cars.
        IRDSStatistics.Initialize();
    }
    /// <summary>
    /// Copies the race mode and the last-man-standing timing rules into IRDSManager.
    /// SetIRDSStatisticsSettings may later replace the mode with Sprint and write that back.
    /// </summary>
    void SetIRDSManagerSettings()
    {
        IRDSManager.Instance.raceModes = IRDSLevelLoadVariables.Instance.raceModes;
        IRDSManager.Instance.lastManStandingIsByTime = IRDSLevelLoadVariables.Instance.lastManStandingIsByTime;
        IRDSManager.Instance.lastManStandingCounterTime = IRDSLevelLoadVariables.Instance.lastManStandingCounterTime;
    }
    /// <summary>
    /// Same preview assignment that RestartRaceAutoPositionCarsOnGrid makes, applied here during
    /// the first placement from Awake.
    /// </summary>
    void SetCameraSettings()
    {
        IRDSCarCamera.InitialView = IRDSLevelLoadVariables.Instance.initialPreviewOnRace;
    }
    /// <summary>
    /// Pushes the DNF layer options and the cop mode flag into the waypoint manager. This runs
    /// before SetCaptureTheFlagMode, which can switch copModeActive on whatever the level setting
    /// says.
    /// </summary>
    void SetIRDSWPManagerSettings()
    {
        IRDSWPManager.Instance.dnfCarsOnOtherLayer = IRDSLevelLoadVariables.Instance.dnfCarsOnOtherLayer;
        IRDSWPManager.Instance.dnfLayer = IRDSLevelLoadVariables.Instance.dnfLayer;
        IRDSWPManager.Instance.copModeActive = IRDSLevelLoadVariables.Instance.activateCopMode;
    }
    /// <summary>
    /// Hides the first IRDSraceLineRenderer found under this object's root when the level disables
    /// the racing line.
    /// </summary>
    void SetActiveRacingLine()
    {
        if (IRDSLevelLoadVariables.Instance.disableRacingLine)
        {
            // The empty catch turns a missing renderer into a silent no-op: GetComponentInChildren
            // then yields null, and reading its gameObject throws.
            try
            {
                base.transform.root.GetComponentInChildren<IRDSraceLineRenderer>().gameObject.SetActive(false);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Capture-the-flag turns every car into a pursuer. Cop settings are pointed at the regular car
    /// folders, prefabs and preload rows, and cops spawn on the grid instead of at waypoints. The
    /// first player and all other players are flagged imACop. Finally the flag is dropped at the
    /// configured starting waypoint.
    /// </summary>
    void SetCaptureTheFlagMode(List<string> copCarsList, List<string> aiCarsList)
    {
        if (IRDSLevelLoadVariables.Instance.raceModes == IRDSManager.RaceModes.CaptureTheFlag)
        {
            IRDSLevelLoadVariables.Instance.activateCopMode = true;
            IRDSWPManager.Instance.copModeActive = true;
            IRDSLevelLoadVariables.Instance.copCarsFolders = IRDSLevelLoadVariables.Instance.carsFolders;
            IRDSLevelLoadVariables.Instance.copsForRace = IRDSLevelLoadVariables.Instance.CarsForRace;
            IRDSLevelLoadVariables.Instance.preloadedCopsCarsPath = IRDSLevelLoadVariables.Instance.preloadedCarsPath;
            IRDSLevelLoadVariables.Instance.copPatrolSpeed = float.MaxValue;
            // Cops must spawn in this mode, so the level flag and the statistics copy are both
            // cleared. This runs after SetIRDSStatisticsSettings copied the level value, so it
            // overrides that copy.
            IRDSLevelLoadVariables.Instance.dontAddCops = false;
            IRDSStatistics.Instance.dontAddCops = false;
            // Cop cars are drawn from the AI path list, matching the cop prefab sources copied
            // above.
            this.copCarsList = aiCarsList;
            // Keeps cops on grid slots so the spawn loop takes its grid branch and marks their
            // slots as used.
            IRDSLevelLoadVariables.Instance.spawnCopsAtRandomPos = false;
            // With numberOfCops equal to numberOfAiCars, copNumberInstantiate stays below the
            // limit on each AI iteration, because SetMaxCars later keeps the AI iterations at or
            // below numberOfAiCars. So the spawn loop creates no plain AI car in this mode.
            IRDSLevelLoadVariables.Instance.numberOfCops = IRDSLevelLoadVariables.Instance.numberOfAiCars;
            //make all the players cops
            IRDSLevelLoadVariables.Instance.firstPlayerSettings.imACop = true;
            for (int i = 0; i < IRDSLevelLoadVariables.Instance.otherPlayers.Length; i++)
            {
                IRDSLevelLoadVariables.Instance.otherPlayers[i].imACop = true;
            }
            //add flag regardless if true
            GameObject flag = GameObject.Instantiate(IRDSLevelLoadVariables.Instance.flag, IRDSWPManager.Instance.waypointsSerialized[IRDSLevelLoadVariables.Instance.flagInitialWaypoint].position+new Vector3(0,ObjectSize(IRDSLevelLoadVariables.Instance.flag).y / 2, 0), IRDSWPManager.Instance.waypointsSerialized[IRDSLevelLoadVariables.Instance.flagInitialWaypoint].rotation);
            // An IRDSObstacle already on the flag is reused, otherwise one is added, and hitObject
            // is switched on in both cases.
            IRDSObstacle obs = flag.GetComponent<IRDSObstacle>();
            if (obs == null)
            {
                obs = flag.AddComponent<IRDSObstacle>();
            }
            obs.hitObject = true;
        }
    }

    /// <summary>
    /// Sets the ir ds statistics settings.
    /// </summary>
    private void SetIRDSStatisticsSettings()
    {
        // Does nothing without a statistics instance. Circuits, meaning any mode other than Sprint
        // on an auto-closing track, take the configured lap count. Every other case is forced to a
        // single lap.
        if (IRDSStatistics.Instance != null)
        {
            IRDSStatistics.Instance.startRaceManually = IRDSLevelLoadVariables.Instance.startRaceManually;
            if (IRDSLevelLoadVariables.Instance.raceModes != IRDSManager.RaceModes.Sprint && IRDSWPManager.Instance.AutoClose == true)
            {
                IRDSStatistics.totalLaps = IRDSLevelLoadVariables.Instance.laps;
                if (IRDSLevelLoadVariables.Instance.raceModes == IRDSManager.RaceModes.LastManStanding)
                {
                    // Cops count as rivals unless cop mode is on and cops are kept out of the
                    // race.
                    bool dontAddCops = (IRDSLevelLoadVariables.Instance.activateCopMode && IRDSLevelLoadVariables.Instance.dontAddCops);
                    // Last man standing sets the lap total to the number of racers minus one.
                    // Example: 6 AI cars with 2 cops excluded and 1 extra player give (6 − 2) + 1
                    // = 5 laps for 6 racers (4 AI, the first player and the extra player).
                    IRDSStatistics.totalLaps =(IRDSLevelLoadVariables.Instance.numberOfAiCars - (dontAddCops == true ? IRDSLevelLoadVariables.Instance.numberOfCops : 0))+ IRDSLevelLoadVariables.Instance.otherPlayers.Length;
                }
            }
            else
            {
                // On a Sprint race or an open track, Undefined and last man standing become
                // Sprint. The corrected mode is written back to IRDSManager, replacing what
                // SetIRDSManagerSettings copied.
                if (IRDSLevelLoadVariables.Instance.raceModes == IRDSManager.RaceModes.Undefined || IRDSLevelLoadVariables.Instance.raceModes== IRDSManager.RaceModes.LastManStanding)
                {
                    IRDSLevelLoadVariables.Instance.raceModes = IRDSManager.RaceModes.Sprint;
                }
                IRDSManager.Instance.raceModes = IRDSLevelLoadVariables.Instance.raceModes;
                // Every case reaching this branch runs one lap, including a non-Sprint mode on a
                // track that does not auto-close.
                IRDSStatistics.totalLaps = 1;
            }
            // Copied for every mode; SetCaptureTheFlagMode may clear it afterwards.
            IRDSStatistics.Instance.dontAddCops = IRDSLevelLoadVariables.Instance.dontAddCops;
        }
    }

    /// <summary>
    /// Validates the length of the drivers names array
    /// </summary>
    /// <returns></returns>
    private bool ValidateDriversNamesLength()
    {
        // Fails only when the name list is null or empty, AI cars were requested, and cars are not
        // assigned to specific drivers. With per-driver assignment, the spawn loop takes names
        // from carsDrivers instead.
        if (IRDSLevelLoadVariables.Instance.driversNames == null || IRDSLevelLoadVariables.Instance.driversNames.Length == 0)
        {
            if (IRDSLevelLoadVariables.Instance.numberOfAiCars > 0 && !IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
            {
                Debug.LogWarning("You are trying to spawn " + IRDSLevelLoadVariables.Instance.numberOfAiCars + "AI cars, but the drivers names list is empty, no car would be spawned if the drivers names list is empty");
                //there is not names
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Checks that the three singletons used by placement exist. The warning names the first one
    /// missing, in the order level variables, manager, waypoint manager.
    /// </summary>
    private bool ValidateNeededInstances()
    {
        if (IRDSLevelLoadVariables.Instance == null || IRDSManager.Instance == null || IRDSWPManager.Instance == null)
        {
            Debug.LogWarning("You are trying to use the AI system without " + (IRDSLevelLoadVariables.Instance == null ? "IRDSLevelLoadVariables " : IRDSManager.Instance == null ? "IRDSManager " : IRDSWPManager.Instance == null ? "IRDSWPManager " : "classes instances, this is not allowed! please add iRDSManager from iRDS menu!"));
            return false;
        }
        return true;
    }
    /// <summary>
    /// Placement runs inside this Awake, so the IRDSLevelLoadVariables, IRDSManager and
    /// IRDSWPManager instances must already be reachable at that point.
    /// </summary>
    protected override void Awake()
    {
        PlaceCarsAutomatically();
    }

    /// <summary>
    /// Returns the standing-start grid, or the rolling-start grid when the start type is Rolling
    /// and that parent is assigned. GetComponentsInChildren includes the parent's own transform at
    /// index 0, so a parent with N slot children yields N + 1 entries.
    /// </summary>
    public Transform[] GetGridPositions()
    {
        Transform[] gridPositions = gridPositionsCars.GetComponentsInChildren<Transform>();
        //Allow rolling start if the object is set
        if (IRDSLevelLoadVariables.Instance.raceStartType == IRDSLevelLoadVariables.RaceStartType.Rolling && gridPositionsCarsRollingStart != null)
        {
            Transform[] gridPositionsRolling = gridPositionsCarsRollingStart.GetComponentsInChildren<Transform>();
            // A length above 1 means the rolling parent has at least one child slot; an empty
            // rolling parent leaves the standing grid in use.
            if (gridPositionsRolling.Length > 1)
            {
                gridPositions = gridPositionsRolling;
            }
        }

        return gridPositions;
    }

    /// <summary>
    /// Narrows maxCars from its starting 100 through successive caps, then makes numberOfAiCars and
    /// maxCars agree. Example: 12 grid slots, 8 driver names, 1 extra player, 20 AI requested and
    /// no pits. 100 becomes 12, then 8 + 1 + 1 = 10. AI is cut to 10 − 1 − 1 = 8, and since 8 + 1 +
    /// 1 is not below 10, maxCars stays 10.
    /// </summary>
    private void SetMaxCars(Transform[] gridPositions)
    {
        //if assign car to driver is enabled
        if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
        {
            // With per-driver assignment, the count is based on carsDrivers plus the first player
            // and the other players.
            if (maxCars > IRDSLevelLoadVariables.Instance.carsDrivers.Count)
            {
                maxCars = IRDSLevelLoadVariables.Instance.carsDrivers.Count + 1 + IRDSLevelLoadVariables.Instance.otherPlayers.Length;
            }
        }

        if (IRDSWPManager.Instance.pitsActive)
        {
            // pitNumber restarts at the first pit here; the spawn loop then gives consecutive pits
            // to consecutive cars.
            pitNumber = IRDSWPManager.Instance.initalPitNumber_;
            // Each car needs its own pit, so pits 3 to 10 allow (10 − 3) + 1 = 8 cars.
            if (maxCars > (IRDSWPManager.Instance.finalPitNumber_ - pitNumber) + 1)
            {
                maxCars = (IRDSWPManager.Instance.finalPitNumber_ - pitNumber) + 1;
            }
        }
        // One car per slot child; the −1 drops the parent transform.
        if (maxCars > gridPositions.Length - 1)
        {
            maxCars = gridPositions.Length - 1;
        }

        // One AI car per driver name, plus the first player and the other players.
        if (maxCars > IRDSLevelLoadVariables.Instance.driversNames.Length + 1 + IRDSLevelLoadVariables.Instance.otherPlayers.Length)
        {
            maxCars = (IRDSLevelLoadVariables.Instance.driversNames.Length + 1) + IRDSLevelLoadVariables.Instance.otherPlayers.Length;
        }
        if (IRDSLevelLoadVariables.Instance.numberOfAiCars > maxCars)
        {
            // In demo mode, numberOfAiCars also counts the first player's seat, which the loop
            // still spawns as a player car but hands to the AI. Otherwise that seat is left out of
            // the AI count.
            if (IRDSLevelLoadVariables.Instance.AIcarDemo)
            {
                IRDSLevelLoadVariables.Instance.numberOfAiCars = maxCars - IRDSLevelLoadVariables.Instance.otherPlayers.Length;
            }
            else
            {
                IRDSLevelLoadVariables.Instance.numberOfAiCars = maxCars - 1 - IRDSLevelLoadVariables.Instance.otherPlayers.Length;
            }
        }

        // Shrinks maxCars when fewer cars were requested: 3 AI plus the first player plus 1 extra
        // player, against a cap of 10, gives maxCars 5.
        if (IRDSLevelLoadVariables.Instance.numberOfAiCars + 1 + IRDSLevelLoadVariables.Instance.otherPlayers.Length < maxCars)
        {
            maxCars = IRDSLevelLoadVariables.Instance.numberOfAiCars + 1 + IRDSLevelLoadVariables.Instance.otherPlayers.Length;
        }
        // A value of zero makes the spawn loop run no iterations.
        if (maxCars == 0)
        {
            Debug.LogWarning("Tha maximum cars is equal to 0, this means that either there is no Grid positions setup or if the pits stop is active, there is not enough pits stops defined for all the cars");
        }
    }

    /// <summary>
    /// count is the grid transform count including the parent, so the array holds one flag per slot
    /// child. Its indices match the values stored in randomPos and in each car's myGridPosition.
    /// </summary>
    private void InitializeUsedGridPositions(int count)
    {
        usedGridPosition = new bool[count - 1];
        for (int i = 0; i < usedGridPosition.Length; i++)
        {
            usedGridPosition[i] = false;
        }
    }

    /// <summary>
    /// Resets the per-run counters. maxCars returns to 100 so SetMaxCars can narrow it again, and
    /// randomPos is emptied because GetOtherPlayersPositions only appends to it.
    /// </summary>
    private void InitializeLocalProperties()
    {
        playerCounts = 0;
        lastGridPosition = 0;
        maxCars = 100;
        randomPos.Clear();
    }

    /// <summary>
    /// Prepares a placement run, and the order of steps matters. Waypoint and manager settings are
    /// copied before capture-the-flag overrides them, and statistics settings before
    /// capture-the-flag clears dontAddCops. The path lists are built before capture-the-flag swaps
    /// the cop list. SetMaxCars runs last, so it clamps numberOfAiCars against the final settings.
    /// </summary>
    private void InitializeAllFromLevelloadObjectSettings()
    {
        InitializeLocalProperties();
        // Active controllers already in the scene are added to OpponentsVar; the spawn loop adds
        // the cars it creates afterwards.
        var Cars = FindObjectsOfType(typeof(IRDSCarControllerAI)) as IRDSCarControllerAI[];
        for (int i = 0; i < Cars.Length; i++)
        {
            IRDSManager.Instance.OpponentsVar.Add(Cars[i]);
        }

        // This first read of gridPositions fills the cache that SetMaxCars and the spawn loop then
        // use.
        InitializeUsedGridPositions(gridPositions.Length);

        SetIRDSWPManagerSettings();
        SetCameraSettings();
        SetIRDSManagerSettings();
        SetActiveRacingLine();
        SetIRDSStatisticsSettings();
        // The cop list takes every enabled preloader row, while the player and AI lists take only
        // enabled rows flagged for players or for AI.
        copCarsList = CreateCarsList(IRDSLevelLoadVariables.Instance.preloadedCopsCarsPath, false, false, true);
        carsList = CreateCarsList(IRDSLevelLoadVariables.Instance.preloadedCarsPath, true, false, false);
        aiCarsList = CreateCarsList(IRDSLevelLoadVariables.Instance.preloadedCarsPath, false, true, false);
        SetCaptureTheFlagMode(copCarsList, aiCarsList);
        //Set the max car variable to the sizeo of the greatest player or cop race
        SetMaxCars(gridPositions);
    }

    /// <summary>
    /// Fills the three prefab pools. Without preloading, everything under Resources/Cars seeds all
    /// three. Cop folders or cop prefabs replace the cop pool, and car folders or race cars replace
    /// the AI pool; both are also appended to the player pool. With preloading on and nothing
    /// configured, the pools stay empty and placement works from the path lists.
    /// </summary>
    private void LoadCarObjects(out List<UnityEngine.Object> playersCarObjectList, out List<UnityEngine.Object> copsCarObjectList, out List<UnityEngine.Object> aiCarObjectList)
    {
        //load the resources from each of the folders in the inspector or resource/cars folder if none
        copsCarObjectList = new List<UnityEngine.Object>();
        playersCarObjectList = new List<UnityEngine.Object>();
        aiCarObjectList = new List<UnityEngine.Object>();
        if (!IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
        {
            UnityEngine.Object[] resources = Resources.LoadAll("Cars", typeof(GameObject));
            copsCarObjectList = new List<UnityEngine.Object>(resources);
            playersCarObjectList = new List<UnityEngine.Object>(resources);
            aiCarObjectList = new List<UnityEngine.Object>(resources);
        }

        // Either cop source discards the default cop pool. Folders are loaded before the explicit
        // cop prefabs, so a lookup by name finds folder entries first.
        if (IRDSLevelLoadVariables.Instance.copCarsFolders.Length != 0 || IRDSLevelLoadVariables.Instance.copsForRace.Length != 0)
        {
            copsCarObjectList.Clear();
            if (IRDSLevelLoadVariables.Instance.copCarsFolders.Length != 0)
            {
                for (int i = 0; i < IRDSLevelLoadVariables.Instance.copCarsFolders.Length; i++)
                {
                    var folder = IRDSLevelLoadVariables.Instance.copCarsFolders[i];
                    var cars = Resources.LoadAll(folder, typeof(GameObject));
                    copsCarObjectList.AddRange(cars);
                    playersCarObjectList.AddRange(cars);
                }
            }

            if (IRDSLevelLoadVariables.Instance.copsForRace.Length != 0)
            {
                for (int i = 0; i < IRDSLevelLoadVariables.Instance.copsForRace.Length; i++)
                {
                    copsCarObjectList.Add(IRDSLevelLoadVariables.Instance.copsForRace[i]);
                    playersCarObjectList.Add(IRDSLevelLoadVariables.Instance.copsForRace[i]);
                }
            }
        }
        // Same replacement rule for AI cars. The player pool is not cleared here, so it can hold
        // the same prefab more than once; GetCar returns the first name match.
        if (IRDSLevelLoadVariables.Instance.carsFolders.Length != 0 || IRDSLevelLoadVariables.Instance.CarsForRace.Length != 0)
        {
            aiCarObjectList.Clear();
            if (IRDSLevelLoadVariables.Instance.carsFolders.Length != 0)
            {
                foreach (var folder in IRDSLevelLoadVariables.Instance.carsFolders)
                {
                    var cars = Resources.LoadAll(folder, typeof(GameObject));
                    for (int i = 0; i < cars.Length; i++)
                    {
                        aiCarObjectList.Add(cars[i]);
                        playersCarObjectList.Add(cars[i]);
                    }
                }
            }
            if (IRDSLevelLoadVariables.Instance.CarsForRace.Length != 0)
            {
                for (int i = 0; i < IRDSLevelLoadVariables.Instance.CarsForRace.Length; i++)
                {
                    aiCarObjectList.Add(IRDSLevelLoadVariables.Instance.CarsForRace[i]);
                    playersCarObjectList.Add(IRDSLevelLoadVariables.Instance.CarsForRace[i]);
                }
            }
        }
    }

    /// <summary>
    /// Automatically places the cars on the scene
    /// </summary>
    private void PlaceCarsAutomatically()
    {
        // Settings and limits are applied before validation. When validation fails, or manual
        // instantiation is requested, the method returns without creating cars or building the
        // statistics driver list.
        InitializeAllFromLevelloadObjectSettings();
        if (!ValidateNeededInstances() || !ValidateDriversNamesLength())
        {
            return;
        }

        if (IRDSLevelLoadVariables.Instance.instantiateCarsManually)
        {
            return;
        }

        //list that holds all the objects wich are going to be used for creating the cars
        playersCarObjectList = new List<UnityEngine.Object>();
        copsCarObjectList = new List<UnityEngine.Object>();
        aiCarObjectList = new List<UnityEngine.Object>();
        LoadCarObjects(out playersCarObjectList, out copsCarObjectList, out aiCarObjectList);


        // The player count is the first player plus each entry in otherPlayers. The slot list is
        // built once, with one entry per car that will spawn.
        int numberOfPlayers = IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1;
        if (numberOfPlayers >= 1)
        {
            GetOtherPlayersPositions(ref randomPos, numberOfPlayers, maxCars, IRDSLevelLoadVariables.Instance.randomGrid);
        }
        int copNumberInstantiate = 0;
        // Waypoints used to spread cops along the track when they spawn at random positions.
        List<Transform> waypointsSerialized = IRDSWPManager.Instance.waypointsSerialized;
        int nonCopCounter = 0;
        // nonCopWithSpecificDrivers is the index of the current AI car. It offsets into the AI
        // part of randomPos and picks the matching entry in driversNames, carsDrivers and the
        // colour arrays. It advances after every AI car, cop or not.
        int nonCopWithSpecificDrivers = 0;
        //The random numbers for each car
        List<int> randomCarNumbers = GetRandomCarsNumbers();
        int carNumberIndexer = 0;
        // Counts cops created with per-driver cars; the random-position cop branch uses it to pick
        // their carsDrivers entry.
        int specificAIDriversIndex = 0;
        // Spawning needs at least one prefab in the player pool, or preloading with at least one
        // player path.
        if (playersCarObjectList.Count > 0 || (IRDSLevelLoadVariables.Instance.preloadCarsEnabled && carsList.Count > 0))
        {
            // One car per iteration, up to maxCars.
            for (int i = 0; i < maxCars; i++)
            {
                //if is a player
                if (i == playerCounts)
                {
                    // Players take iterations 0 to numberOfPlayers − 1. playerCounts advances
                    // after each player and is then held at numberOfPlayers − 1, so later
                    // iterations no longer match it. With 2 players, i = 0 and i = 1 spawn
                    // players, and i = 2 onward spawn AI. The player's slot is marked as used
                    // first.
                    usedGridPosition[randomPos[playerCounts]] = true;
                    GameObject tempObj = null;
                    if (playerCounts == 0)
                    {
                        // The first player's car comes from firstPlayerSettings and later players'
                        // from otherPlayers[playerCounts − 1]. GetPlayerCar places the car on
                        // transform randomPos[playerCounts] + 1.
                        tempObj = GetPlayerCar(IRDSLevelLoadVariables.Instance.firstPlayerSettings.selectedCar);
                    }
                    else
                    {
                        tempObj = GetPlayerCar(IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].selectedCar);
                    }
                    // Activated in case the source prefab is stored inactive, so the car is live
                    // in the scene before its components are configured.
                    tempObj.SetActive(true);

                    // The label is sized from the car's bounds; AddDriverNameLabel restores the
                    // car's position and rotation afterwards.
                    AddDriverNameLabel(tempObj);

                    // Player cars carry IRDSCarControllerAI too, and it is this controller that
                    // gets registered in the manager's opponent list.
                    IRDSCarControllerAI AIDriver = tempObj.GetComponent<IRDSCarControllerAI>();
                    AIDriver.SetRollingStartSettings();
                    AIDriver.SetGeneralSettings();
                    IRDSManager.Instance.OpponentsVar.Add(AIDriver);
                    IRDSNavigateTWaypoints NavigateTWaypoints = tempObj.GetComponent<IRDSNavigateTWaypoints>();
                    NavigateTWaypoints.enabled = true;
                    NavigateTWaypoints.lapCounterWidth = IRDSLevelLoadVariables.Instance.lapCounterWidth;
                    IRDSCarControllInput carInput = tempObj.GetComponent<IRDSCarControllInput>();
                    IRDSPlayerControls playerController = tempObj.GetComponent<IRDSPlayerControls>();
                    // carPilot and IsPlayer mark the car as human driven.
                    carInput.carPilot = true;
                    AIDriver.IsPlayer = true;
                    AIDriver.pitNumber = pitNumber;
                    // myGridPosition keeps the slot index without the +1 offset, matching
                    // usedGridPosition for RemoveCar.
                    AIDriver.myGridPosition = randomPos[playerCounts];
                    AIDriver.playerNumber = playerCounts;
                    AIDriver.enabled = true;
                    // Demo mode spawns the player seats but gives control of them to the AI.
                    if (IRDSLevelLoadVariables.Instance.AIcarDemo)
                    {
                        carInput.carPilot = false;
                        AIDriver.IsPlayer = false;
                    }
                    if (playerCounts == 0)
                    {
                        // The first player's full settings object goes to both the input and the
                        // AI controller; for other players, selected fields are copied one by one
                        // below.
                        carInput.SetPlayerSettings(IRDSLevelLoadVariables.Instance.firstPlayerSettings);
                        AIDriver.SetPlayerSettings(IRDSLevelLoadVariables.Instance.firstPlayerSettings);
                        // Takes the next pre-generated number when playerRandomCarNumber is set,
                        // otherwise the player's own carNumber text.
                        AssignCarNumber(IRDSLevelLoadVariables.Instance.playerRandomCarNumber, ref AIDriver, ref carNumberIndexer, randomCarNumbers, IRDSLevelLoadVariables.Instance.firstPlayerSettings.carNumber);
                        // Custom bindings are copied only when the car has IRDSPlayerControls and
                        // the player does not use the car's own input controls.
                        if (playerController && !IRDSLevelLoadVariables.Instance.firstPlayerSettings.controlAsigments.useCarInputControls)
                        {
                            PlayerControlsAsigment(ref playerController, IRDSLevelLoadVariables.Instance.firstPlayerSettings.controlAsigments);
                        }
                        // The player's controller also gets a driving profile, so the AI
                        // parameters are filled in for a human-driven car as well.
                        loadAI(ref AIDriver, IRDSLevelLoadVariables.Instance.firstPlayerSettings.playerName, IRDSLevelLoadVariables.Instance.driverSettings);
                        SetPlayerCarShaderColors(tempObj, IRDSLevelLoadVariables.Instance.firstPlayerSettings);
                    }
                    else
                    {
                        carInput.SetPlayerSettings(IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1]);
                        AIDriver.driverName = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].playerName;
                        AssignCarNumber(IRDSLevelLoadVariables.Instance.playerRandomCarNumber, ref AIDriver, ref carNumberIndexer, randomCarNumbers, IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].carNumber);
                        AIDriver.pitsAutopilot = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].pitsAutoPilot;
                        AIDriver.autoBrake = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].autoBrake;
                        AIDriver.autoSteering = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].autoSteering;
                        AIDriver.autoThrottle = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].autoThrottle;
                        AIDriver.copMode = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].imACop;
                        // Drivetrain and damage components are touched only with the built-in
                        // physics; cars on external physics skip them.
                        if (!AIDriver.isExternalCarPhysics)
                        {
                            tempObj.GetComponent<IRDSCarDamage>().disableDamage = IRDSLevelLoadVariables.Instance.disableDamage;
                            carInput.Drivetrain.automatic = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].automaticGearShifting;
                            carInput.Drivetrain.automaticClucth = IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].automaticClutch;
                        }
                        if (playerController && !IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].controlAsigments.useCarInputControls)
                        {
                            PlayerControlsAsigment(ref playerController, IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].controlAsigments);
                        }
                        loadAI(ref AIDriver, IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1].playerName, IRDSLevelLoadVariables.Instance.driverSettings);
                        SetPlayerCarShaderColors(tempObj, IRDSLevelLoadVariables.Instance.otherPlayers[playerCounts - 1]);
                    }
                    // A depth reference child is added to each spawned car, players and AI alike.
                    createDepthPointForCamera(tempObj.transform);
                    playerCounts = playerCounts + 1;
                    if (playerCounts >= numberOfPlayers)
                    {
                        playerCounts = numberOfPlayers - 1;
                    }
                }
                else
                {
                    // Random pool picks are drawn on every AI iteration, even when the branch
                    // taken does not use them. The int Random.Range excludes its upper bound, so
                    // an index lies in 0..Count − 1, and an empty list gives 0.
                    int randomAICarNumber = UnityEngine.Random.Range(0, aiCarObjectList.Count);
                    int randomcopCarNumber = UnityEngine.Random.Range(0, copsCarObjectList.Count);
                    // With preloading, the picks index the path lists instead of the prefab pools.
                    if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
                    {
                        randomcopCarNumber = UnityEngine.Random.Range(0, copCarsList.Count);
                        randomAICarNumber = UnityEngine.Random.Range(0, aiCarsList.Count);
                    }

                    //Sets the player/ai car to the exact spawn setup positon if the ai car are not made random (cops dont count)
                    if (!IRDSLevelLoadVariables.Instance.spawnCopsAtRandomPos)
                    {
                        usedGridPosition[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers]] = true;
                    }

                    GameObject tempObj;
                    IRDSCarControllerAI AIDriver;
                    IRDSCarControllInput carInput;
                    //is a cop only if the cop mode is active and the number of cars are < cops numbers
                    if (IRDSWPManager.Instance.copModeActive && copNumberInstantiate < IRDSLevelLoadVariables.Instance.numberOfCops)
                    {
                        copNumberInstantiate++;
                        if (!IRDSLevelLoadVariables.Instance.spawnCopsAtRandomPos)
                        {
                            // Per-driver cops take the car named in their carsDrivers entry,
                            // looked up by name in the cop list with the list's first entry as
                            // fallback, and spawn on their grid slot.
                            if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
                            {
                                if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
                                {
                                    tempObj = (GameObject)Instantiate(GetCar(IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].car, copCarsList), gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                                }
                                else
                                {
                                    tempObj = (GameObject)Instantiate(GetCar(IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].car, copsCarObjectList), gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                                }
                                specificAIDriversIndex++;
                            }
                            else
                            {
                                // Otherwise the random cop pick is used; preloaded paths are
                                // loaded through Resources.Load after backslashes become slashes.
                                if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
                                {
                                    tempObj = (GameObject)Instantiate(Resources.Load(copCarsList[randomcopCarNumber].Replace("\\", "/")), gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                                }
                                else
                                {
                                    tempObj = (GameObject)Instantiate(copsCarObjectList[randomcopCarNumber], gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                                }
                            }
                        }
                        else
                        {
                            // Cops at random positions are spread over the first half of the
                            // waypoint list. With 200 waypoints and 4 cops the spacing is 200 / 8
                            // = 25, so cops 1 to 4 spawn on waypoints 25, 50, 75 and 100. With
                            // fewer waypoints than twice the cop count, integer division makes the
                            // spacing 0 and every cop lands on waypoint 0.
                            int wpposition = copNumberInstantiate * (waypointsSerialized.Count / (IRDSLevelLoadVariables.Instance.numberOfCops * 2));
                            if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
                            {
                                if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
                                {
                                    tempObj = (GameObject)Instantiate(GetCar(IRDSLevelLoadVariables.Instance.carsDrivers[specificAIDriversIndex].car, copCarsList), waypointsSerialized[wpposition].position, waypointsSerialized[wpposition].rotation);
                                }
                                else
                                {
                                    tempObj = (GameObject)Instantiate(GetCar(IRDSLevelLoadVariables.Instance.carsDrivers[specificAIDriversIndex].car, copsCarObjectList), waypointsSerialized[wpposition].position, waypointsSerialized[wpposition].rotation);
                                }
                                specificAIDriversIndex++;
                            }
                            else
                            {
                                if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
                                {
                                    tempObj = (GameObject)Instantiate(Resources.Load(copCarsList[randomcopCarNumber].Replace("\\", "/")), waypointsSerialized[wpposition].position, waypointsSerialized[wpposition].rotation);
                                }
                                else
                                {
                                    tempObj = (GameObject)Instantiate(copsCarObjectList[randomcopCarNumber], waypointsSerialized[wpposition].position, waypointsSerialized[wpposition].rotation);
                                }
                            }
                        }
                        tempObj.SetActive(true);
                        AIDriver = tempObj.GetComponent<IRDSCarControllerAI>();
                        carInput = tempObj.GetComponent<IRDSCarControllInput>();
                        // SetCopSettings(true) switches the controller into cop behaviour; plain
                        // AI cars get SetCopSettings(false) below.
                        AIDriver.SetCopSettings(true);
                    }
                    else
                    {
                        // Counts plain AI cars.
                        nonCopCounter++;
                        // Per-driver AI cars take the car named in their carsDrivers entry, with
                        // the list's first entry as fallback.
                        if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
                        {
                            if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
                            {
                                tempObj = (GameObject)Instantiate(GetCar(IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].car, aiCarsList), gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                            }
                            else
                            {
                                tempObj = (GameObject)Instantiate(GetCar(IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].car, aiCarObjectList), gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                            }
                        }
                        else
                        {
                            // Random AI picks need a non-empty pool. When it is empty, for example
                            // after uniqueAICars has used every car, the loop stops and the
                            // remaining iterations are skipped.
                            if (aiCarObjectList.Count > 0 || (IRDSLevelLoadVariables.Instance.preloadCarsEnabled && aiCarsList.Count > 0))
                            {
                                if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
                                {
                                    tempObj = (GameObject)Instantiate(Resources.Load(aiCarsList[randomAICarNumber].Replace("\\", "/")), gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                                    // uniqueAICars removes the used path so no later AI car
                                    // repeats it.
                                    if (IRDSLevelLoadVariables.Instance.uniqueAICars)
                                    {
                                        aiCarsList.Remove(aiCarsList[randomAICarNumber]);
                                    }
                                }
                                else
                                {
                                    tempObj = (GameObject)Instantiate(aiCarObjectList[randomAICarNumber], gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].position, gridPositions[randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers] + 1].rotation);
                                    if (IRDSLevelLoadVariables.Instance.uniqueAICars)
                                    {
                                        aiCarObjectList.Remove(aiCarObjectList[randomAICarNumber]);
                                    }
                                }
                            }
                            else
                            {
                                //stop the loop there is not cars from the player list
                                break;
                            }
                        }
                        tempObj.SetActive(true);
                        AIDriver = tempObj.GetComponent<IRDSCarControllerAI>();
                        carInput = tempObj.GetComponent<IRDSCarControllInput>();
                        AIDriver.SetCopSettings(false);
                    }
                    // Shared setup for cops and plain AI cars starts here; rolling-start settings
                    // and the label come first, as for players.
                    AIDriver.SetRollingStartSettings();
                    AddDriverNameLabel(tempObj);
                    tempObj.SetActive(true);
                    IRDSNavigateTWaypoints NavigateTWaypoints = tempObj.GetComponent<IRDSNavigateTWaypoints>();
                    NavigateTWaypoints.enabled = true;
                    NavigateTWaypoints.lapCounterWidth = IRDSLevelLoadVariables.Instance.lapCounterWidth;
                    // Explicitly AI driven, even if the prefab was built as a player car.
                    carInput.carPilot = false;
                    AIDriver.IsPlayer = false;

                    if (!AIDriver.isExternalCarPhysics)
                    {
                        // AI cars start with no nitro unless both the global nitro flag and the AI
                        // nitro flag are set.
                        if (!IRDSLevelLoadVariables.Instance.activateNitro || !IRDSLevelLoadVariables.Instance.activateNitroForAI)
                        {
                            carInput.Drivetrain.nitroFuel = 0;
                        }
                    }
                    AIDriver.overrideNitroInput = IRDSLevelLoadVariables.Instance.overrideNitroInputAI;
                    AIDriver.respawnHeight = IRDSLevelLoadVariables.Instance.respawnHeight;
                    AIDriver.respawnOutOfLimitMaxDistance = IRDSLevelLoadVariables.Instance.respawnOutOfLimitMaxDistance;
                    AIDriver.enabled = true;
                    AIDriver.pitNumber = pitNumber;
                    // Slot index without the +1 offset, the same index marked in usedGridPosition,
                    // so RemoveCar can free it.
                    AIDriver.myGridPosition = randomPos[IRDSLevelLoadVariables.Instance.otherPlayers.Length + 1 + nonCopWithSpecificDrivers];
                    AIDriver.threeWideStyle = IRDSLevelLoadVariables.Instance.threeWideStyle;
                    AIDriver.captureTheFlagHitStrength = IRDSLevelLoadVariables.Instance.captureTheFlagHitStrength;
                    AIDriver.pitsAutopilot = false;
                    carInput.controllerInputDigital = false;
                    if (!AIDriver.isExternalCarPhysics)
                    {
                        carInput.Drivetrain.fuelConsumptionMultiplier = IRDSLevelLoadVariables.Instance.fuelComsumptionMultiplier;
                        tempObj.GetComponent<IRDSCarDamage>().disableDamage = IRDSLevelLoadVariables.Instance.disableDamage;
                    }
                    AIDriver.SetRespawnTimer(IRDSLevelLoadVariables.Instance.respawnTime);
                    AIDriver.SetUnstuckTime(IRDSLevelLoadVariables.Instance.unstuckTime);
                    AIDriver.alwaysRespawn = IRDSLevelLoadVariables.Instance.alwaysRespawnAI;
                    AIDriver.respawnSpeed = IRDSLevelLoadVariables.Instance.respawnSpeed;
                    // Registered with the manager once the respawn and physics settings are
                    // applied.
                    IRDSManager.Instance.OpponentsVar.Add(AIDriver);
                    if (IRDSLevelLoadVariables.Instance.respawnAtWP)
                    {
                        AIDriver.respawnAtWP = true;
                    }
                    else
                    {
                        AIDriver.respawnAtWP = false;
                    }

                    if (IRDSLevelLoadVariables.Instance.respwanActive)
                    {
                        AIDriver.respawn = true;
                    }
                    else
                    {
                        AIDriver.respawn = false;
                    }
                    // In per-driver mode, the driver's name, its own or the shared profile, and
                    // its fixed or random car number all come from the carsDrivers entry at the AI
                    // index.
                    if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
                    {
                        if (IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].useOwnSettings)
                        {
                            loadAI(ref AIDriver, IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].driverName, IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].driverSettings);
                        }
                        else
                        {
                            loadAI(ref AIDriver, IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].driverName, IRDSLevelLoadVariables.Instance.driverSettings);

                        }
                        AssignCarNumber(IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].randomCarNumber, ref AIDriver, ref carNumberIndexer, randomCarNumbers, IRDSLevelLoadVariables.Instance.carsDrivers[nonCopWithSpecificDrivers].carNumber);

                    }
                    else
                    {
                        // Otherwise the name comes from driversNames at the AI index with the
                        // shared profile, and the car number is random; the "0" argument is not
                        // read when random is true.
                        loadAI(ref AIDriver, IRDSLevelLoadVariables.Instance.driversNames[nonCopWithSpecificDrivers], IRDSLevelLoadVariables.Instance.driverSettings);
                        AssignCarNumber(true, ref AIDriver, ref carNumberIndexer, randomCarNumbers, "0");
                    }


                    createDepthPointForCamera(tempObj.transform);
                    // The colour choice reads the same AI index and the number of cops created so
                    // far.
                    SetAICarColor(tempObj, nonCopWithSpecificDrivers, copNumberInstantiate);
                    // Advances the AI index, held at the last driver name.
                    nonCopWithSpecificDrivers = IncreaseSpecificAIIndex(nonCopWithSpecificDrivers);
                }
                // Every car, player or AI, takes one pit number, so pits run consecutively from
                // the initial pit set by SetMaxCars.
                pitNumber++;
                // After the loop this holds the last iteration that reached the end of its body;
                // an iteration ended by break does not update it.
                lastGridPosition = i;
            }
        }
        // Asks Unity to release loaded assets that nothing references anymore once spawning is
        // done.
        Resources.UnloadUnusedAssets();
        // Built after every spawned car has been registered.
        IRDSStatistics.Instance.InitializeDriverList();
    }

    /// <summary>
    /// Example with 3 driver names: 0 becomes 1, 1 becomes 2, and 2 stays 2, so any further AI car
    /// reuses the last name and index.
    /// </summary>
    private int IncreaseSpecificAIIndex(int specificAIIndex)
    {
        specificAIIndex = specificAIIndex + 1;
        if (specificAIIndex >= IRDSLevelLoadVariables.Instance.driversNames.Length)
        {
            specificAIIndex = IRDSLevelLoadVariables.Instance.driversNames.Length - 1;
        }
        return specificAIIndex;
    }

    /// <summary>
    /// Colours an AI car when cop mode is off, when the cop count passed in has reached
    /// numberOfCops, or when useRandomCopCarsColors is set. Materials are matched to carShader by
    /// shader name. Each match gets the colour from the driver's carsDrivers entry or from
    /// carAiColors at the same index, under every listed colour property, or _Color when none are
    /// listed. When carAiColors is shorter than the index, the material is left unchanged.
    /// </summary>
    private void SetAICarColor(GameObject car, int specificAIDriverIndex, int numberOfCopsInstantiated)
    {
        //if the cop mode is not active, create the ai car
        if (!IRDSWPManager.Instance.copModeActive || IRDSWPManager.Instance.copModeActive && numberOfCopsInstantiated >= IRDSLevelLoadVariables.Instance.numberOfCops || IRDSWPManager.Instance.copModeActive && numberOfCopsInstantiated < IRDSLevelLoadVariables.Instance.numberOfCops && IRDSLevelLoadVariables.Instance.useRandomCopCarsColors)
        {
            var renderer = car.GetComponentsInChildren<MeshRenderer>();
            if (IRDSLevelLoadVariables.Instance.carShader.Length > 0)
            {
                foreach (var item in renderer)
                {
                    // i tracks the material slot, so the instance material at the same position is
                    // the one recoloured; sharedMaterials is only read for the shader comparison.
                    int i = 0;
                    foreach (var material in item.sharedMaterials)
                    {
                        foreach (var shader in IRDSLevelLoadVariables.Instance.carShader)
                        {
                            if (shader != null && material.shader.name.ToString() == shader.name.ToString())
                            {
                                if (IRDSLevelLoadVariables.Instance.shaderColorPropertyName.Length != 0)
                                {
                                    foreach (var name in IRDSLevelLoadVariables.Instance.shaderColorPropertyName)
                                    {
                                        if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
                                        {
                                            // Reading item.materials gives this renderer its own
                                            // material copies, so the colour does not spread to
                                            // other cars sharing the material.
                                            item.materials[i].SetColor(name, IRDSLevelLoadVariables.Instance.carsDrivers[specificAIDriverIndex].carColor);

                                        }
                                        else
                                        {
                                            if (specificAIDriverIndex < IRDSLevelLoadVariables.Instance.carAiColors.Length)
                                            {
                                                item.materials[i].SetColor(name, IRDSLevelLoadVariables.Instance.carAiColors[specificAIDriverIndex]);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
                                    {
                                        item.materials[i].SetColor("_Color", IRDSLevelLoadVariables.Instance.carsDrivers[specificAIDriverIndex].carColor);

                                    }
                                    else
                                    {
                                        if (specificAIDriverIndex < IRDSLevelLoadVariables.Instance.carAiColors.Length)
                                        {
                                            item.materials[i].SetColor("_Color", IRDSLevelLoadVariables.Instance.carAiColors[specificAIDriverIndex]);
                                        }
                                    }
                                }
                            }
                        }
                        i++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recolours a player car with the first entry of selectedCarColor on every material whose
    /// shader name matches carShader. An empty colour list leaves the car unchanged.
    /// </summary>
    private void SetPlayerCarShaderColors(GameObject car, IRDSPlayerSettings settings)
    {
        var renderer = car.GetComponentsInChildren<MeshRenderer>();
        if (IRDSLevelLoadVariables.Instance.carShader.Length > 0)
        {
            foreach (var item in renderer)
            {
                int i = 0;
                foreach (var material in item.sharedMaterials)
                {
                    foreach (var shader in IRDSLevelLoadVariables.Instance.carShader)
                    {
                        if (shader != null)
                        {
                            if (IRDSLevelLoadVariables.Instance.shaderColorPropertyName.Length != 0)
                            {
                                foreach (var name in IRDSLevelLoadVariables.Instance.shaderColorPropertyName)
                                {
                                    if (settings.selectedCarColor.Length != 0 && material.shader.name.ToString() == shader.name.ToString())
                                    {
                                        item.materials[i].SetColor(name, settings.selectedCarColor[0]);
                                    }
                                }
                            }
                            else
                            {
                                if (settings.selectedCarColor.Length != 0 && material.shader.name.ToString() == shader.name.ToString())
                                {
                                    item.materials[i].SetColor("_Color", settings.selectedCarColor[0]);
                                }
                            }
                        }
                    }
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the chosen player car on transform randomPos[playerCounts] + 1. With
    /// uniquePlayersCars, the matching AI path or prefab is removed first, so no AI car gets the
    /// same model. Players spawn before AI, so the removal applies to all the AI picks that follow.
    /// </summary>
    private GameObject GetPlayerCar(string selectedCar)
    {
        if (IRDSLevelLoadVariables.Instance.preloadCarsEnabled)
        {
            if (IRDSLevelLoadVariables.Instance.uniquePlayersCars)
            {
                // The path is looked up by file name in the player list, falling back to its first
                // entry, and that path is then removed from the AI list if present.
                aiCarsList.Remove(GetCarItem(selectedCar, carsList));
            }
            return (GameObject)Instantiate(GetCar(selectedCar, carsList), gridPositions[randomPos[playerCounts] + 1].position, gridPositions[randomPos[playerCounts] + 1].rotation);
        }
        else
        {
            if (IRDSLevelLoadVariables.Instance.uniquePlayersCars)
            {
                aiCarObjectList.Remove(GetCar(selectedCar, playersCarObjectList));
            }
            return (GameObject)Instantiate(GetCar(selectedCar, playersCarObjectList), gridPositions[randomPos[playerCounts] + 1].position, gridPositions[randomPos[playerCounts] + 1].rotation);
        }
    }

    /// <summary>
    /// Random mode takes the next pre-generated number and advances the shared index; otherwise the
    /// given text is used as is.
    /// </summary>
    private void AssignCarNumber(bool random, ref IRDSCarControllerAI AI, ref int carNumbersIndexer, List<int> randomCarNumbers, string carNumber)
    {
        if (random)
        {
            AI.carNumber = randomCarNumbers[carNumbersIndexer].ToString();
            carNumbersIndexer++;
        }
        else
        {
            AI.carNumber = carNumber;
        }
    }

    /// <summary>
    /// Builds the pool of random car numbers. Fixed numbers are reserved so random draws avoid
    /// them: per-driver entries without random numbers, and all players when player numbers are not
    /// random. Text that is not an integer reserves 0. howManyCarsWithControlledNumbers counts
    /// fixed drivers and other players, not the first player.
    /// </summary>
    private List<int> GetRandomCarsNumbers()
    {
        List<int> randomCarsNumbers = new List<int>();
        List<int> usedRandomCarsNumbers = new List<int>();
        int howManyCarsWithControlledNumbers = 0;
        int i = 0;
        if (IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
        {
            for (i = 0; i < IRDSLevelLoadVariables.Instance.carsDrivers.Count; i++)
            {
                if (!IRDSLevelLoadVariables.Instance.carsDrivers[i].randomCarNumber)
                {
                    int carNum = 0;
                    int.TryParse(IRDSLevelLoadVariables.Instance.carsDrivers[i].carNumber, out carNum);
                    usedRandomCarsNumbers.Add(carNum);
                    howManyCarsWithControlledNumbers++;
                }
            }
        }
        if (!IRDSLevelLoadVariables.Instance.playerRandomCarNumber)
        {
            for (i = 0; i < IRDSLevelLoadVariables.Instance.otherPlayers.Length; i++)
            {
                int carNum = 0;
                int.TryParse(IRDSLevelLoadVariables.Instance.otherPlayers[i].carNumber, out carNum);
                usedRandomCarsNumbers.Add(carNum);
                howManyCarsWithControlledNumbers++;

            }
            int carNumFirst = 0;
            int.TryParse(IRDSLevelLoadVariables.Instance.firstPlayerSettings.carNumber, out carNumFirst);
            usedRandomCarsNumbers.Add(carNumFirst);
        }
        // When the number range is narrower than the count of cars needing random numbers, the top
        // is raised. Example: min 1, max 5, maxCars 10 and no fixed numbers give a width of 4,
        // which is below 10, so carsMax = 5 + 10 − 4 = 11.
        int carsMax = IRDSLevelLoadVariables.Instance.carNumberMax;
        if ((IRDSLevelLoadVariables.Instance.carNumberMax - IRDSLevelLoadVariables.Instance.carNumberMin) < (maxCars - howManyCarsWithControlledNumbers))
        {
            carsMax = (carsMax + (maxCars - howManyCarsWithControlledNumbers)) - (IRDSLevelLoadVariables.Instance.carNumberMax - IRDSLevelLoadVariables.Instance.carNumberMin);
        }
        // Draws maxCars numbers between carNumberMin and carsMax, with the reserved numbers
        // excluded from the result.
        randomCarsNumbers = GetRandomUniqueNumbers(IRDSLevelLoadVariables.Instance.carNumberMin, carsMax, maxCars, usedRandomCarsNumbers);
        return randomCarsNumbers;
    }
    /// <summary>
    /// Measures an object's renderer bounds in its own axes by first resetting its rotation and
    /// position to zero, which changes the object's transform; AddDriverNameLabel restores it
    /// afterwards. The bounds start as a zero-size box at the origin and grow to cover each
    /// renderer, so the origin always stays inside. A car whose meshes span heights 0.2 to 1.5
    /// reports a height of 1.5, and no renderers give zero size.
    /// </summary>
    private Vector3 ObjectSize(GameObject obj)
    {
        obj.transform.rotation = Quaternion.Euler(Vector3.zero);
        obj.transform.position = Vector3.zero;
        Bounds bounds = new Bounds(obj.transform.position, Vector3.zero);

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer render in renderers)
        {
            bounds.Encapsulate(render.bounds);
        }
        return bounds.size;
    }

    /// <summary>
    /// Ascending integer comparison, usable as a Comparison&lt;int&gt; for sorting.
    /// </summary>
    int compareOppPosition(int x, int y)
    {
        return x.CompareTo(y);
    }

    /// <summary>
    /// Adds the name of the driver label on top of the drivers cars
    /// </summary>
    /// <param name="tempObj"></param>
    private void AddDriverNameLabel(GameObject tempObj)
    {
        // Position and rotation are saved because ObjectSize zeroes them; they are restored
        // afterwards whether or not a label was added.
        Vector3 aux = tempObj.transform.position;
        Quaternion rotAux = tempObj.transform.rotation;
        if (IRDSLevelLoadVariables.Instance.addDriverNamesOnTopOfCars && IRDSLevelLoadVariables.Instance.driverNameslabel != null)
        {
            // The label is created at the origin, parented to the car and set at the car's height
            // plus labelOffset in local space. Identity local rotation makes it follow the car's
            // orientation.
            GameObject tempObjnametag = Instantiate(IRDSLevelLoadVariables.Instance.driverNameslabel, Vector3.zero, tempObj.transform.rotation);
            float carheightoffset = ObjectSize(tempObj).y;
            tempObjnametag.transform.parent = tempObj.transform;
            tempObjnametag.transform.localPosition = new Vector3(0, carheightoffset, 0) + IRDSLevelLoadVariables.Instance.labelOffset;
            tempObjnametag.transform.localRotation = Quaternion.identity;
        }
        tempObj.transform.position = aux;
        tempObj.transform.rotation = rotAux;
    }

    /// <summary>
    /// Gets the other players positions and assign it to the randomPositions list
    /// </summary>
    /// <param name="randomPositions"></param>
    /// <param name="numberOfPlayers"></param>
    /// <param name="maxCars"></param>
    /// <param name="randomGrid"></param>
    private void GetOtherPlayersPositions(ref List<int> randomPositions, int numberOfPlayers, int maxCars, bool randomGrid)
    {
        // Fills randomPositions with one grid slot per car, players first, then AI cars. rivals is
        // the AI count capped by the room left in maxCars, and numberOfPlayers is then reused as
        // the total car count. Example: 2 players, maxCars 6 and 10 AI requested give 4 rivals and
        // 6 entries.
        int rivals = IRDSLevelLoadVariables.Instance.numberOfAiCars <= maxCars - numberOfPlayers ? IRDSLevelLoadVariables.Instance.numberOfAiCars : maxCars - numberOfPlayers;
        int playerCount = numberOfPlayers;
        numberOfPlayers = numberOfPlayers + rivals;
        int slotCount = numberOfPlayers;
        int[] carSlots = new int[numberOfPlayers];

        // Cops spawned at waypoints use no grid slots, so the slot range shrinks by the cop count
        // when there are more AI cars than cops.
        bool copsAtRandomPos = IRDSLevelLoadVariables.Instance.activateCopMode ? IRDSLevelLoadVariables.Instance.spawnCopsAtRandomPos : false;
        if (copsAtRandomPos && IRDSLevelLoadVariables.Instance.numberOfAiCars > 0 && IRDSLevelLoadVariables.Instance.numberOfAiCars > IRDSLevelLoadVariables.Instance.numberOfCops)
        {
            slotCount -= IRDSLevelLoadVariables.Instance.numberOfCops;
        }

        if (randomGrid)
        {
            int placedPlayers = 0;
            bool[] slotTaken;
            int copCount = 0;
            if (!copsAtRandomPos)
            {
                copCount = 0;
            }
            else
            {
                copCount = IRDSLevelLoadVariables.Instance.numberOfCops;
            }
            slotTaken = new bool[slotCount];
            // carsDrivers entries for cops come first, so grid-fixed drivers are read starting
            // after the cop entries.
            int specificAIDriverCount = copCount;//only useful if the copmode is active
            for (int c = 0; c < numberOfPlayers; c++)
            {
                // Entries up to otherPlayers.Length belong to players, and with cops at waypoints
                // the next numberOfCops entries belong to cops; both stay 0 in this pass. The
                // remaining AI entries get a slot here.
                if (c > IRDSLevelLoadVariables.Instance.otherPlayers.Length + (copsAtRandomPos == false ? 0 : IRDSLevelLoadVariables.Instance.numberOfCops))
                {
                    if (!IRDSLevelLoadVariables.Instance.randomGridAI && IRDSLevelLoadVariables.Instance.assignCarsToAIDrivers)
                    {
                        // Drivers with fixed grid positions take their configured gridPosNumber
                        // and mark it taken.
                        slotTaken[IRDSLevelLoadVariables.Instance.carsDrivers[specificAIDriverCount].gridPosNumber] = true;
                        carSlots[c] = IRDSLevelLoadVariables.Instance.carsDrivers[specificAIDriverCount].gridPosNumber;
                        specificAIDriverCount++;
                    }
                    else
                    {
                        // Otherwise a random free slot is drawn. A taken slot repeats the same
                        // entry by stepping c back, so drawing continues until a free slot comes
                        // up.
                        int slot = UnityEngine.Random.Range(0, slotCount);
                        if (!slotTaken[slot])
                        {
                            carSlots[c] = slot;
                            slotTaken[slot] = true;
                            specificAIDriverCount++;
                        }
                        else
                        {
                            c = c - 1;
                        }
                    }
                }
            }
            // Players are placed after the AI, each on a random slot that is still free.
            while (placedPlayers < playerCount)
            {
                int slot = UnityEngine.Random.Range(0, slotCount);
                if (!slotTaken[slot])
                {
                    carSlots[placedPlayers] = slot;
                    slotTaken[slot] = true;
                    placedPlayers = placedPlayers + 1;

                }
            }
            // carSlots is copied in order, so randomPos[k] is the slot for spawn iteration k.
            foreach (int c in carSlots)
            {
                randomPositions.Add(c);
            }
        }
        else
        {
            // Fixed grid: the first player and the other players use their configured
            // gridPosNumber. AI cars then take either random slots or the carsDrivers positions in
            // order.
            int placedCars = 0;
            int driversCounter = 0;
            bool[] slotTaken = new bool[slotCount];
            // An out-of-range first-player slot is reset to 0, and the stored setting itself is
            // changed.
            if (IRDSLevelLoadVariables.Instance.firstPlayerSettings.gridPosNumber >= slotCount)
            {
                IRDSLevelLoadVariables.Instance.firstPlayerSettings.gridPosNumber = 0;
            }
            slotTaken[IRDSLevelLoadVariables.Instance.firstPlayerSettings.gridPosNumber] = true;
            randomPositions.Add(IRDSLevelLoadVariables.Instance.firstPlayerSettings.gridPosNumber);
            while (placedCars < numberOfPlayers - 1)
            {
                if (placedCars < IRDSLevelLoadVariables.Instance.otherPlayers.Length)
                {
                    randomPositions.Add(IRDSLevelLoadVariables.Instance.otherPlayers[placedCars].gridPosNumber);
                    slotTaken[IRDSLevelLoadVariables.Instance.otherPlayers[placedCars].gridPosNumber] = true;
                    placedCars = placedCars + 1;
                }
                else if (IRDSLevelLoadVariables.Instance.randomGridAI || driversCounter >= IRDSLevelLoadVariables.Instance.carsDrivers.Count)
                {
                    // Random slots are used for every AI car when randomGridAI is set, or once
                    // carsDrivers has run out.
                    int slot = UnityEngine.Random.Range(0, slotCount);
                    if (!slotTaken[slot])
                    {
                        // A random slot is marked taken only when cop mode adds cops, or when
                        // placedCars has reached the threshold. With cops on the grid the
                        // threshold is playerCount − 1, which placedCars already meets in this
                        // branch, so every random AI slot is then marked.
                        if (IRDSLevelLoadVariables.Instance.activateCopMode && !IRDSLevelLoadVariables.Instance.dontAddCops || placedCars >= (copsAtRandomPos == false ? playerCount - 1 : slotCount - 1))
                        {
                            slotTaken[slot] = true;
                        }
                        randomPositions.Add(slot);
                        placedCars = placedCars + 1;
                    }
                }
                else
                {
                    // Configured driver slots are used in carsDrivers order and are not marked in
                    // slotTaken.
                    if (driversCounter < IRDSLevelLoadVariables.Instance.carsDrivers.Count)
                    {
                        randomPositions.Add(IRDSLevelLoadVariables.Instance.carsDrivers[driversCounter].gridPosNumber);
                    }
                    driversCounter = driversCounter + 1;
                    placedCars = placedCars + 1;
                }
            }
        }
    }

    /// <summary>
    /// Gets the car from a gameObject list
    /// </summary>
    /// <param name="carName"></param>
    /// <param name="cars"></param>
    /// <returns></returns>
    private UnityEngine.Object GetCar(string carName, List<UnityEngine.Object> cars)
    {
        // Returns the first prefab whose name equals carName, else the first prefab in the list,
        // and null for an empty list.
        foreach (var item in cars)
        {
            if (item.name == carName)
            {
                return item;
            }
        }
        if (cars != null && cars.Count > 0)
        {
            return cars[0];
        }

        return null;
    }
    /// <summary>
    /// Gets the car from a string path
    /// </summary>
    /// <param name="carName"></param>
    /// <param name="cars"></param>
    /// <returns></returns>
    private UnityEngine.Object GetCar(string carName, List<string> cars)
    {
        // Matches carName against the last segment of each path after backslashes become slashes;
        // for example Cars/Sport/Racer01 matches Racer01. The match is loaded with Resources.Load.
        // With no match the first path is loaded, and an empty list gives null.
        foreach (var item in cars)
        {
            if (System.IO.Path.GetFileName(item.Replace("\\", "/")) == carName)
            {
                return Resources.Load(item.Replace("\\", "/"));
            }
        }
        if (cars != null && cars.Count > 0)
        {
            return Resources.Load(cars[0].Replace("\\", "/"));
        }

        return null;
    }
    /// <summary>
    /// Gets the car from a string path
    /// </summary>
    /// <param name="carName"></param>
    /// <param name="cars"></param>
    /// <returns></returns>
    private string GetCarItem(string carName, List<string> cars)
    {
        // Same lookup as the path overload of GetCar, but returns the path itself so the caller
        // can remove it from another list.
        foreach (var item in cars)
        {
            if (System.IO.Path.GetFileName(item.Replace("\\", "/")) == carName)
            {
                return item;
            }
        }
        if (cars != null && cars.Count > 0)
        {
            return cars[0];
        }

        return null;
    }
    /// <summary>
    /// Creates a list of data from a selected row in the car preloder setup
    /// </summary>
    /// <param name="list"></param>
    /// <param name="isForPlayer"></param>
    /// <param name="isForAI"></param>
    /// <param name="isForCops"></param>
    /// <returns></returns>
    private List<string> CreateCarsList(List<IRDSLevelLoadVariables.IRDSCarsPaths> list, bool isForPlayer, bool isForAI, bool isForCops)
    {
        // Flattens the enabled preloader rows into one path list, keeping row order. Cop lists
        // accept every enabled row; player and AI lists accept only rows flagged for them.
        List<string> temp = new List<string>();
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].enabled)
            {
                if ((isForPlayer && list[i].enabledForPlayers) || isForCops || (isForAI && list[i].enabledForAI))
                {
                    for (int j = 0; j < list[i].preloadedCarsPath.Count; j++)
                    {
                        temp.Add(list[i].preloadedCarsPath[j]);
                    }
                }
            }
        }
        return temp;
    }

    /// <summary>
    /// Create the point that helps the camera to find the min and max velocity
    /// </summary>
    /// <param name="myTransform"></param>
    private void createDepthPointForCamera(Transform myTransform)
    {
        // Adds a child named Depth, 2 units above and 25 units ahead of the car in its local
        // space, carrying IRDSObjectDepthPointFinder.
        GameObject referencePoint = new GameObject();
        referencePoint.transform.parent = myTransform;
        referencePoint.transform.localPosition = new Vector3(0, 2, 25);
        referencePoint.transform.localEulerAngles = Vector3.zero;
        referencePoint.transform.name = "Depth";
        referencePoint.AddComponent<IRDSObjectDepthPointFinder>();
    }
    /// <summary>
    /// Wraps a single profile in an array. With one entry, the level clamps in the array overload
    /// resolve to index 0 for any non-negative level settings.
    /// </summary>
    private void loadAI(ref IRDSCarControllerAI AIDriver, string name, DriversSettings driverSettings)
    {
        DriversSettings[] driverSetting = new DriversSettings[1];
        driverSetting[0] = driverSettings;
        loadAI(ref AIDriver, name, driverSetting);
    }
    /// <summary>
    /// Names the driver, picks one profile between levelOfAICarsMin and levelOfAICarsMax, and draws
    /// each driving parameter between that profile's Min and Max values. A min beyond the array
    /// falls back to 0 and a max beyond it to the last index. The int Random.Range excludes its
    /// upper bound, hence max + 1. Example: levels 2 to 5 with 4 profiles give max 3 and a profile
    /// index of 2 or 3.
    /// </summary>
    private void loadAI(ref IRDSCarControllerAI AIDriver, string name, DriversSettings[] driverSettings)
    {
        AIDriver.driverName = name;
        int levelOfAICarsMin = IRDSLevelLoadVariables.Instance.levelOfAICarsMin;
        int levelOfAICarsMax = IRDSLevelLoadVariables.Instance.levelOfAICarsMax;
        if (levelOfAICarsMin > driverSettings.Length - 1)
        {
            levelOfAICarsMin = 0;
        }
        if (levelOfAICarsMax > driverSettings.Length - 1)
        {
            levelOfAICarsMax = driverSettings.Length - 1;
        }
        int randomSettingsIndex = UnityEngine.Random.Range(levelOfAICarsMin, levelOfAICarsMax + 1);
        // Each Min/Max pair is sampled independently, so two drivers on the same profile usually
        // end up with different values.
        AIDriver.AggressivenessOnBrake = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].AggressivenessOnBrakeMin, driverSettings[randomSettingsIndex].AggressivenessOnBrakeMax);
        AIDriver.speedSteeringFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].speedSteeringFactorMin, driverSettings[randomSettingsIndex].speedSteeringFactorMax);
        AIDriver.LOOKAHEAD_FACTOR = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].LOOKAHEAD_FACTORMin, driverSettings[randomSettingsIndex].LOOKAHEAD_FACTORMax);
        AIDriver.CorneringSpeedFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].CorneringSpeedFactorMin, driverSettings[randomSettingsIndex].CorneringSpeedFactorMax);
        // A zero cornering factor is only reported here; the value is kept.
        if (AIDriver.CorneringSpeedFactor == 0)
        {
            Debug.LogWarning("The cornering speed factor on the AI settings is 0, this makes the AI cars to not move, please use a higher value than zero");
        }
        AIDriver.maxDriftAngle = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].maxDriftAngleMin, driverSettings[randomSettingsIndex].maxDriftAngleMax);
        AIDriver.steeringDriftFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].steeringDriftFactorMin, driverSettings[randomSettingsIndex].steeringDriftFactorMax);
        AIDriver.sideAvoidingFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].sideAvoidingFactorMin, driverSettings[randomSettingsIndex].sideAvoidingFactorMax);
        AIDriver.collisionSideFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].collisionSideFactorMin, driverSettings[randomSettingsIndex].collisionSideFactorMax);
        AIDriver.overtakeFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].overtakeFactorMin, driverSettings[randomSettingsIndex].overtakeFactorMax);
        AIDriver.humanError = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].humanErrorMin, driverSettings[randomSettingsIndex].humanErrorMax);
        AIDriver.overtakeSpeedDiference = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].overtakeSpeedDiferenceMin, driverSettings[randomSettingsIndex].overtakeSpeedDiferenceMax);
        AIDriver.overtakeOffsetIncrementMax = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].overtakeOffsetIncrementMaxMin, driverSettings[randomSettingsIndex].overtakeOffsetIncrementMaxMax);
        AIDriver.overtakeOffsetIncrementMin = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].overtakeOffsetIncrementMinMin, driverSettings[randomSettingsIndex].overtakeOffsetIncrementMinMax);
        AIDriver.shifFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].shifFactorMin, driverSettings[randomSettingsIndex].shifFactorMax);
        AIDriver.shiftUpFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].shiftUpFactorMin, driverSettings[randomSettingsIndex].shiftUpFactorMax);
        AIDriver.tyrechangePorcentage = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].tyrechangePorcentageMin, driverSettings[randomSettingsIndex].tyrechangePorcentageMax);
        AIDriver.fuelloadPorcentage = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].fuelloadPorcentageMin, driverSettings[randomSettingsIndex].fuelloadPorcentageMax);
        AIDriver.FullAccelMaring = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].FullAccelMaringMin, driverSettings[randomSettingsIndex].FullAccelMaringMax);
        AIDriver.frontCollDist = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].frontCollDistMin, driverSettings[randomSettingsIndex].frontCollDistMax);
        AIDriver.backCollDist = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].backCollDistMin, driverSettings[randomSettingsIndex].backCollDistMax);
        AIDriver.sideMargin = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].sideMarginMin, driverSettings[randomSettingsIndex].sideMarginMax);
        AIDriver.heightMargin = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].heightMarginMin, driverSettings[randomSettingsIndex].heightMarginMax);
        AIDriver.LENGTH_MARGIN = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].LENGTH_MARGINMin, driverSettings[randomSettingsIndex].LENGTH_MARGINMax);
        AIDriver.SIDE_MARGIN = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].SIDE_MARGINMin, driverSettings[randomSettingsIndex].SIDE_MARGINMax);
        AIDriver.driftingThrotleFactor = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].driftingThrotleFactorMin, driverSettings[randomSettingsIndex].driftingThrotleFactorMax);
        AIDriver.backToLineIncrement = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].backToLineIncrementMin, driverSettings[randomSettingsIndex].backToLineIncrementMax);
        // Sub-track choice and LookAheadConst are copied from the profile without randomisation.
        AIDriver.NavigateTWaypoints.subTrackChoosedMode = driverSettings[randomSettingsIndex].subTrackChoosedMode;
        AIDriver.LookAheadConst = driverSettings[randomSettingsIndex].LookAheadConst;
        AIDriver.offTrackThrottleMulpilier = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].offTrackThrottleMulpilierMin, driverSettings[randomSettingsIndex].offTrackThrottleMulpilierMax);
        AIDriver.jumpThrottleMulpilier = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].jumpThrottleMulpilierMin, driverSettings[randomSettingsIndex].jumpThrottleMulpilierMax);
        AIDriver.jumpThrottleTime = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].jumpThrottleTimeMin, driverSettings[randomSettingsIndex].jumpThrottleTimeMax);
        AIDriver.targetDistanceFromPlayer = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].trgtDistFromPlayerMin, driverSettings[randomSettingsIndex].trgtDistFromPlayerMax);
        AIDriver.targetDistanceFromPlayerThreshold = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].trgtDistPlayerThresholdMin, driverSettings[randomSettingsIndex].trgtDistPlayerThresholdMax);
        AIDriver.maxAgressivenesOnBrakeDAC = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].maxAgressOnBrkDACMin, driverSettings[randomSettingsIndex].maxAgressOnBrkDACMax);
        AIDriver.minAgressivenesOnBrakeDAC = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].minAgressOnBrkDACMin, driverSettings[randomSettingsIndex].minAgressOnBrkDACMax);
        AIDriver.maxCorneringSpeedFactorDAC = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].maxCornerSpdFctrDACMin, driverSettings[randomSettingsIndex].maxCornerSpdFctrDACMax);
        AIDriver.minCorneringSpeedFactorDAC = UnityEngine.Random.Range(driverSettings[randomSettingsIndex].minCornerSpdFctrDACMin, driverSettings[randomSettingsIndex].minCornerSpdFctrDACMax);
        // The DAC switch comes from the level settings, not from the profile.
        AIDriver.enableDAC = IRDSLevelLoadVariables.Instance.enableDAC;
    }
    /// <summary>
    /// Adds a new car/player to the scene on runtime
    /// </summary>
    /// <param name="car"></param>
    /// <returns></returns>
    public IRDSCarControllerAI AddNewPlayerCar(UnityEngine.Object car, IRDSPlayerSettings controls, string driverName)
    {
        // Instantiates the player car on the next free grid slot through AddNewCar, which already
        // registers it with the manager, the other cars, statistics and the camera. A null result
        // is passed on: grid or pits exhausted, or a prefab without a controller.
        IRDSCarControllerAI car1 = AddNewCar(car, false);
        if (car1 == null)
        {
            return null;
        }
        IRDSCarControllInput carInput = car1.GetComponent<IRDSCarControllInput>();
        IRDSPlayerControls playerController = car1.GetComponent<IRDSPlayerControls>();
        carInput.carPilot = true;
        car1.IsPlayer = true;

        // A rolling start gives the car a speed cap and an initial velocity along its forward
        // axis.
        if (IRDSLevelLoadVariables.Instance.raceStartType == IRDSLevelLoadVariables.RaceStartType.Rolling)
        {
            car1.rollingStart = true;
            car1.speedOverride = IRDSLevelLoadVariables.Instance.rollingStartSpeedRestriction;
            car1.GetComponent<Rigidbody>().velocity = car1.transform.forward * IRDSLevelLoadVariables.Instance.rollingStartInitialSpeed;
        }
        else
        {
            car1.rollingStart = false;
        }


        // Takes the current playerCounts as its player number and advances it.
        car1.playerNumber = playerCounts;
        car1.respawnHeight = IRDSLevelLoadVariables.Instance.respawnHeight;
        car1.respawnOutOfLimitMaxDistance = IRDSLevelLoadVariables.Instance.respawnOutOfLimitMaxDistance;
        playerCounts = playerCounts + 1;

        car1.enabled = true;
        if (!car1.isExternalCarPhysics)
        {
            carInput.Drivetrain.fuelConsumptionMultiplier = IRDSLevelLoadVariables.Instance.fuelComsumptionMultiplier;
            car1.GetComponent<IRDSCarDamage>().disableDamage = IRDSLevelLoadVariables.Instance.disableDamage;
            carInput.Drivetrain.automatic = controls.automaticGearShifting;
            carInput.Drivetrain.automaticClucth = controls.automaticClutch;
        }
        car1.SetRespawnTimer(IRDSLevelLoadVariables.Instance.respawnTime);
        car1.SetUnstuckTime(IRDSLevelLoadVariables.Instance.unstuckTime);
        car1.respawnAtWP = IRDSLevelLoadVariables.Instance.respawnAtWP;
        car1.respawn = IRDSLevelLoadVariables.Instance.respwanActive;
        if (controls.controlDigital)
        {
            carInput.controllerInputDigital = true;
        }
        else
        {
            carInput.controllerInputDigital = false;
        }
        car1.driverName = controls.playerName;
        car1.pitsAutopilot = controls.pitsAutoPilot;
        car1.autoBrake = controls.autoBrake;
        car1.autoSteering = controls.autoSteering;
        car1.autoThrottle = controls.autoThrottle;
        car1.overrideNitroInput = IRDSLevelLoadVariables.Instance.overrideNitroInputPlayer;
        carInput.startEngine = controls.startEngineOnStart;
        // Custom bindings are copied only when the car has IRDSPlayerControls and the player does
        // not use the car's own input controls.
        if (playerController)
        {
            if (!controls.controlAsigments.useCarInputControls)
            {
                PlayerControlsAsigment(ref playerController, controls.controlAsigments);
            }
        }
        // loadAI overwrites driverName with this argument, replacing the controls.playerName
        // assigned above.
        loadAI(ref car1, driverName, IRDSLevelLoadVariables.Instance.driverSettings);
        var renderer = car1.GetComponentsInChildren<MeshRenderer>();
        // Every instance material whose shader name matches carShader gets the first selected
        // colour, under each listed colour property or _Color. An empty colour list leaves the car
        // unchanged.
        foreach (MeshRenderer r in renderer)
        {
            foreach (var material in r.materials)
            {
                foreach (var shader in IRDSLevelLoadVariables.Instance.carShader)
                {
                    if (shader != null)
                    {
                        if (IRDSLevelLoadVariables.Instance.shaderColorPropertyName.Length != 0)
                        {
                            foreach (var name in IRDSLevelLoadVariables.Instance.shaderColorPropertyName)
                            {
                                if (controls.selectedCarColor.Length != 0 && material.shader.name.ToString() == shader.name.ToString())
                                {
                                    material.SetColor(name, controls.selectedCarColor[0]);
                                }
                            }
                        }
                        else
                        {
                            if (controls.selectedCarColor.Length != 0 && material.shader.name.ToString() == shader.name.ToString())
                            {
                                material.SetColor("_Color", controls.selectedCarColor[0]);
                            }
                        }
                    }
                }
            }
        }
        IRDSNavigateTWaypoints NavigateTWaypoints = car1.GetComponent<IRDSNavigateTWaypoints>();
        NavigateTWaypoints.enabled = true;
        NavigateTWaypoints.lapCounterWidth = IRDSLevelLoadVariables.Instance.lapCounterWidth;
        return car1;
    }
    /// <summary>
    /// Registers a player car that already exists in the scene without placing it on the grid. It
    /// is added to the manager list, to each existing car's opponent list, to statistics and to the
    /// camera, then configured like a spawned player.
    /// </summary>
    public IRDSCarControllerAI AddNewPlayerCar(IRDSCarControllerAI player, IRDSPlayerSettings controls, string driverName)
    {
        if (player == null)
        {
            return null;
        }
        // The snapshot is taken before the new car is added, so the car is not added to its own
        // opponent list.
        var Cars = IRDSManager.Instance.OpponentsVar.ToArray();
        if (!IRDSManager.Instance.OpponentsVar.Contains(player))
        {
            IRDSManager.Instance.OpponentsVar.Add(player);
        }
        foreach (var item in Cars)
        {
            if (!item.OpponentsVar.Contains(player))
            {
                item.OpponentsVar.Add(player);
                item.UpdateOppQuantity();
            }
        }
        IRDSCarControllInput carInput = player.GetComponent<IRDSCarControllInput>();
        carInput.carPilot = true;
        player.IsPlayer = true;
        if (IRDSStatistics.Instance != null)
        {
            IRDSStatistics.Instance.AddOpponent(player);
        }
        // The camera is looked up under this object's root; without one, the car is simply not
        // added to any camera list.
        IRDSCarCamera cam = base.transform.root.GetComponentInChildren<IRDSCarCamera>();
        if (cam != null)
        {
            cam.AddOpponent(player.GetComponent<IRDSCarControllInput>());
        }
        player.respawnHeight = IRDSLevelLoadVariables.Instance.respawnHeight;
        player.respawnOutOfLimitMaxDistance = IRDSLevelLoadVariables.Instance.respawnOutOfLimitMaxDistance;
        //set pit number
        player.pitNumber = pitNumber;
        if (IRDSLevelLoadVariables.Instance.raceStartType == IRDSLevelLoadVariables.RaceStartType.Rolling)
        {
            player.rollingStart = true;
            player.speedOverride = IRDSLevelLoadVariables.Instance.rollingStartSpeedRestriction;
            player.GetComponent<Rigidbody>().velocity = player.transform.forward * IRDSLevelLoadVariables.Instance.rollingStartInitialSpeed;
        }
        else
        {
            player.rollingStart = false;
        }
        // Takes one pit number, like every spawned car.
        pitNumber = pitNumber + 1;
        // The car receives the recorded race start time rather than the current time.
        player.SetStartTime(IRDSStatistics.raceStartTime);
        IRDSPlayerControls playerController = player.GetComponent<IRDSPlayerControls>();
        player.playerNumber = playerCounts;

        playerCounts = playerCounts + 1;

        player.enabled = true;
        if (!player.isExternalCarPhysics)
        {
            carInput.Drivetrain.fuelConsumptionMultiplier = IRDSLevelLoadVariables.Instance.fuelComsumptionMultiplier;
            player.GetComponent<IRDSCarDamage>().disableDamage = IRDSLevelLoadVariables.Instance.disableDamage;
            carInput.Drivetrain.automatic = controls.automaticGearShifting;
            carInput.Drivetrain.automaticClucth = controls.automaticClutch;
        }
        player.SetRespawnTimer(IRDSLevelLoadVariables.Instance.respawnTime);
        player.SetUnstuckTime(IRDSLevelLoadVariables.Instance.unstuckTime);
        if (IRDSLevelLoadVariables.Instance.respawnAtWP)
        {
            player.respawnAtWP = true;
        }
        else
        {
            player.respawnAtWP = false;
        }

        if (IRDSLevelLoadVariables.Instance.respwanActive)
        {
            player.respawn = true;
        }
        else
        {
            player.respawn = false;
        }
        if (controls.controlDigital)
        {
            carInput.controllerInputDigital = true;
        }
        else
        {
            carInput.controllerInputDigital = false;
        }
        player.driverName = controls.playerName;
        player.pitsAutopilot = controls.pitsAutoPilot;
        player.autoBrake = controls.autoBrake;
        player.autoSteering = controls.autoSteering;
        player.autoThrottle = controls.autoThrottle;
        player.overrideNitroInput = IRDSLevelLoadVariables.Instance.overrideNitroInputPlayer;
        carInput.startEngine = controls.startEngineOnStart;
        if (playerController)
        {
            if (!controls.controlAsigments.useCarInputControls)
            {
                PlayerControlsAsigment(ref playerController, controls.controlAsigments);
            }
        }
        loadAI(ref player, driverName, IRDSLevelLoadVariables.Instance.driverSettings);
        var renderer = player.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer r in renderer)
        {
            foreach (var material in r.materials)
            {
                foreach (var shader in IRDSLevelLoadVariables.Instance.carShader)
                {
                    if (shader != null)
                    {
                        if (IRDSLevelLoadVariables.Instance.shaderColorPropertyName.Length != 0)
                        {
                            foreach (var name in IRDSLevelLoadVariables.Instance.shaderColorPropertyName)
                            {
                                if (controls.selectedCarColor.Length != 0 && material.shader.name.ToString() == shader.name.ToString())
                                {
                                    material.SetColor(name, controls.selectedCarColor[0]);
                                }
                            }
                        }
                        else
                        {
                            if (controls.selectedCarColor.Length != 0 && material.shader.name.ToString() == shader.name.ToString())
                            {
                                material.SetColor("_Color", controls.selectedCarColor[0]);
                            }
                        }
                    }
                }
            }
        }
        IRDSNavigateTWaypoints NavigateTWaypoints = player.GetComponent<IRDSNavigateTWaypoints>();
        NavigateTWaypoints.enabled = true;
        NavigateTWaypoints.lapCounterWidth = IRDSLevelLoadVariables.Instance.lapCounterWidth;
        return player;
    }

    /// <summary>
    /// Copies each axis, button, key, raw-input flag and timing value of a control assignment onto
    /// IRDSPlayerControls. Callers in this class use it only when the player does not use the car's
    /// own input controls.
    /// </summary>
    public static void PlayerControlsAsigment(ref IRDSPlayerControls playercontrols, IRDSControlAsigment controlAsigments)
    {
        playercontrols.steeringAxis = controlAsigments.steeringAxis;
        playercontrols.throttleAxis = controlAsigments.throttleAxis;
        playercontrols.brakeAxis = controlAsigments.brakeAxis;
        playercontrols.overrideBrakeAxis = controlAsigments.overrideBrakeAxis;
        playercontrols.combinedAxisPedals = controlAsigments.combinedAxisPedals;
        playercontrols.overrideThrottleAxis = controlAsigments.overrideThrottleAxis;

        playercontrols.steeringButtonLeft = controlAsigments.steeringButtonLeft;
        playercontrols.steeringButtonRight = controlAsigments.steeringButtonRight;
        playercontrols.throttleButton = controlAsigments.throttleButton;
        playercontrols.brakeButton = controlAsigments.brakeButton;
        playercontrols.shiftUpButton = controlAsigments.shiftUpButton;
        playercontrols.shiftDownButton = controlAsigments.shiftDownButton;
        playercontrols.handbrakeButton = controlAsigments.handbrakeButton;
        playercontrols.clutchAxis = controlAsigments.clutchAxis; ;
        playercontrols.startEngineButton = controlAsigments.startEngineButton;
        playercontrols.nitroButton = controlAsigments.nitroButton;
        playercontrols.activateSirenButton = controlAsigments.activateSirenButton;


        playercontrols.activateSirenKey = controlAsigments.activateSirenKey;
        playercontrols.nitroKey = controlAsigments.nitroKey;
        playercontrols.throttleKey = controlAsigments.throttleKey;
        playercontrols.altThrottleKey = controlAsigments.altThrottleKey;
        playercontrols.brakesKey = controlAsigments.brakesKey;
        playercontrols.leftKey = controlAsigments.leftKey;
        playercontrols.rightKey = controlAsigments.rightKey;
        playercontrols.handbrakeKey = controlAsigments.handbrakeKey;
        playercontrols.shiftUpKey = controlAsigments.shiftUpKey;
        playercontrols.shiftDownKey = controlAsigments.shiftDownKey;
        playercontrols.clutchKey = controlAsigments.clutchKey;
        playercontrols.startEngineKey = controlAsigments.startEngineKey;


        playercontrols.brakeRawInput = controlAsigments.brakeRawInput;
        playercontrols.steerRawInput = controlAsigments.steerRawInput;
        playercontrols.throttleRawInput = controlAsigments.throttleRawInput;
        playercontrols.clutchRawInput = controlAsigments.clutchRawInput;

        playercontrols.steerCorrectionFactor = controlAsigments.steerCorrectionFactor;
        playercontrols.steerReleaseTime = controlAsigments.steerReleaseTime;
        playercontrols.steerTime = controlAsigments.steerTime;
        playercontrols.veloSteerReleaseTime = controlAsigments.veloSteerReleaseTime;
        playercontrols.veloSteerTime = controlAsigments.veloSteerTime;

        playercontrols.throttleReleaseTime = controlAsigments.throttleReleaseTime;
        playercontrols.throttleTime = controlAsigments.throttleTime;
        playercontrols.throttleTimeTraction = controlAsigments.throttleTimeTraction;
        playercontrols.throttleReleaseTimeTraction = controlAsigments.throttleReleaseTimeTraction;

        playercontrols.clutchTime = controlAsigments.clutchTime;
        playercontrols.clutchReleaseTime = controlAsigments.clutchReleaseTime;

        playercontrols.handbrakeTime = controlAsigments.handbrakeTime;
        playercontrols.handbrakeReleaseTime = controlAsigments.handbrakeReleaseTime; ;

        playercontrols.controlType = controlAsigments.controlType;
        playercontrols.mobileControlSelected = controlAsigments.mobileControlSelected;

        playercontrols.gearShifterButtons = controlAsigments.gearShifterButtons;
        playercontrols.useGearShifter = controlAsigments.useGearShifter;
    }

    /// <summary>
    /// Adds a new AI car to the sceen using an object and without adding it to the grid (prefab, Resource file) XD
    /// </summary>
    /// <param name="car"></param>
    /// <returns></returns>
    public IRDSCarControllerAI AddNewAICar(UnityEngine.Object car, Color carColor, string driverName, params DriversSettings[] specificDriverSetting)
    {
        // Instantiates an AI car on the next free grid slot through AddNewCar and configures it
        // like a spawned AI car. Passing DriversSettings uses those profiles instead of the shared
        // ones.
        IRDSCarControllerAI car1 = AddNewCar(car, true);
        if (car1 == null)
        {
            return null;
        }
        IRDSCarControllInput carInput = car1.GetComponent<IRDSCarControllInput>();
        if (IRDSLevelLoadVariables.Instance.raceStartType == IRDSLevelLoadVariables.RaceStartType.Rolling)
        {
            car1.rollingStart = true;
            car1.speedOverride = IRDSLevelLoadVariables.Instance.rollingStartSpeedRestriction;
            car1.GetComponent<Rigidbody>().velocity = car1.transform.forward * IRDSLevelLoadVariables.Instance.rollingStartInitialSpeed;
        }
        else
        {
            car1.rollingStart = false;
        }
        carInput.carPilot = false;
        car1.IsPlayer = false;
        car1.enabled = true;
        car1.threeWideStyle = IRDSLevelLoadVariables.Instance.threeWideStyle;
        car1.pitsAutopilot = false;
        car1.respawnHeight = IRDSLevelLoadVariables.Instance.respawnHeight;
        car1.respawnOutOfLimitMaxDistance = IRDSLevelLoadVariables.Instance.respawnOutOfLimitMaxDistance;
        carInput.controllerInputDigital = false;
        if (!car1.isExternalCarPhysics)
        {
            carInput.Drivetrain.fuelConsumptionMultiplier = IRDSLevelLoadVariables.Instance.fuelComsumptionMultiplier;
            car1.GetComponent<IRDSCarDamage>().disableDamage = IRDSLevelLoadVariables.Instance.disableDamage;
            // Cars on the built-in physics start with gear 2 both set and wanted.
            carInput.Drivetrain.SetGear(2);
            carInput.Drivetrain.gearWanted = 2;
        }
        car1.SetRespawnTimer(IRDSLevelLoadVariables.Instance.respawnTime);
        car1.SetUnstuckTime(IRDSLevelLoadVariables.Instance.unstuckTime);
        car1.overrideNitroInput = IRDSLevelLoadVariables.Instance.overrideNitroInputAI;
        if (IRDSLevelLoadVariables.Instance.respawnAtWP)
        {
            car1.respawnAtWP = true;
        }
        else
        {
            car1.respawnAtWP = false;
        }

        if (IRDSLevelLoadVariables.Instance.respwanActive)
        {
            car1.respawn = true;
        }
        else
        {
            car1.respawn = false;
        }
        var renderer = car1.GetComponentsInChildren<MeshRenderer>();
        // Without specific profiles, the shared driverSettings are used.
        if (specificDriverSetting != null && specificDriverSetting.Length > 0)
        {
            loadAI(ref car1, driverName, specificDriverSetting);
        }
        else
        {
            loadAI(ref car1, driverName, IRDSLevelLoadVariables.Instance.driverSettings);
        }
        createDepthPointForCamera(car1.transform);
        // The given colour goes on each material whose shader matches, under each listed property
        // or _Color.
        foreach (MeshRenderer r in renderer)
        {
            foreach (var material in r.materials)
            {
                foreach (var shader in IRDSLevelLoadVariables.Instance.carShader)
                {
                    if (shader != null && material.shader.name.ToString() == shader.name.ToString())
                    {
                        if (IRDSLevelLoadVariables.Instance.shaderColorPropertyName.Length != 0)
                        {
                            foreach (var name in IRDSLevelLoadVariables.Instance.shaderColorPropertyName)
                            {
                                material.SetColor(name, carColor);
                            }
                        }
                        else
                        {
                            material.SetColor("_Color", carColor);
                        }
                    }
                }
            }
        }

        IRDSNavigateTWaypoints NavigateTWaypoints = car1.GetComponent<IRDSNavigateTWaypoints>();
        NavigateTWaypoints.enabled = true;
        NavigateTWaypoints.lapCounterWidth = IRDSLevelLoadVariables.Instance.lapCounterWidth;
        return car1;
    }

    /// <summary>
    /// Registers an existing AI car without a grid slot, following the same steps as the player
    /// overload.
    /// </summary>
    public IRDSCarControllerAI AddNewAICar(IRDSCarControllerAI AI, Color carColor, string driverName, params DriversSettings[] specificDriverSetting)
    {
        if (AI == null)
        {
            return null;
        }
        // The snapshot is read from the IRDSManager component on this object's root, while
        // additions go to IRDSManager.Instance.
        var Cars = transform.root.GetComponent<IRDSManager>().OpponentsVar.ToArray();
        if (!IRDSManager.Instance.OpponentsVar.Contains(AI))
        {
            IRDSManager.Instance.OpponentsVar.Add(AI);
        }
        foreach (var item in Cars)
        {
            if (!item.OpponentsVar.Contains(AI))
            {
                item.OpponentsVar.Add(AI);
                item.UpdateOppQuantity();
            }
        }
        IRDSCarCamera cam = base.transform.root.GetComponentInChildren<IRDSCarCamera>();
        IRDSCarControllInput carInput = AI.GetComponent<IRDSCarControllInput>();
        carInput.carPilot = false;
        AI.IsPlayer = false;
        if (IRDSStatistics.Instance != null)
        {
            IRDSStatistics.Instance.AddOpponent(AI);
        }
        if (cam != null)
        {
            cam.AddOpponent(AI.GetComponent<IRDSCarControllInput>());
        }
        AI.respawnHeight = IRDSLevelLoadVariables.Instance.respawnHeight; AI.respawnOutOfLimitMaxDistance = IRDSLevelLoadVariables.Instance.respawnOutOfLimitMaxDistance;
        //set pit number
        AI.pitNumber = pitNumber;
        // Takes one pit number.
        pitNumber = pitNumber + 1;
        AI.SetStartTime(IRDSStatistics.raceStartTime);
        if (IRDSLevelLoadVariables.Instance.raceStartType == IRDSLevelLoadVariables.RaceStartType.Rolling)
        {
            AI.rollingStart = true;
            AI.speedOverride = IRDSLevelLoadVariables.Instance.rollingStartSpeedRestriction;
            AI.GetComponent<Rigidbody>().velocity = AI.transform.forward * IRDSLevelLoadVariables.Instance.rollingStartInitialSpeed;
        }
        else
        {
            AI.rollingStart = false;
        }

        AI.overrideNitroInput = IRDSLevelLoadVariables.Instance.overrideNitroInputAI;
        if (!AI.isExternalCarPhysics)
        {
            carInput.Drivetrain.SetGear(2);
            carInput.Drivetrain.gearWanted = 2;
            AI.GetComponent<IRDSCarDamage>().disableDamage = IRDSLevelLoadVariables.Instance.disableDamage;
            carInput.Drivetrain.fuelConsumptionMultiplier = IRDSLevelLoadVariables.Instance.fuelComsumptionMultiplier;
        }
        AI.enabled = true;
        AI.threeWideStyle = IRDSLevelLoadVariables.Instance.threeWideStyle;
        AI.pitsAutopilot = false;
        carInput.controllerInputDigital = false;
        AI.SetRespawnTimer(IRDSLevelLoadVariables.Instance.respawnTime);
        AI.SetUnstuckTime(IRDSLevelLoadVariables.Instance.unstuckTime);
        if (IRDSLevelLoadVariables.Instance.respawnAtWP)
        {
            AI.respawnAtWP = true;
        }
        else
        {
            AI.respawnAtWP = false;
        }

        if (IRDSLevelLoadVariables.Instance.respwanActive)
        {
            AI.respawn = true;
        }
        else
        {
            AI.respawn = false;
        }
        var renderer = AI.GetComponentsInChildren<MeshRenderer>();
        if (specificDriverSetting != null && specificDriverSetting.Length > 0)
        {
            loadAI(ref AI, driverName, specificDriverSetting);
        }
        else
        {
            loadAI(ref AI, driverName, IRDSLevelLoadVariables.Instance.driverSettings);
        }

        createDepthPointForCamera(AI.transform);
        foreach (MeshRenderer r in renderer)
        {
            foreach (var material in r.materials)
            {
                foreach (var shader in IRDSLevelLoadVariables.Instance.carShader)
                {
                    if (shader != null && material.shader.name.ToString() == shader.name.ToString())
                    {
                        if (IRDSLevelLoadVariables.Instance.shaderColorPropertyName.Length != 0)
                        {
                            foreach (var name in IRDSLevelLoadVariables.Instance.shaderColorPropertyName)
                            {
                                material.SetColor(name, carColor);
                            }
                        }
                        else
                        {
                            material.SetColor("_Color", carColor);
                        }
                    }
                }
            }
        }
        IRDSNavigateTWaypoints NavigateTWaypoints = AI.GetComponent<IRDSNavigateTWaypoints>();
        NavigateTWaypoints.enabled = true;
        NavigateTWaypoints.lapCounterWidth = IRDSLevelLoadVariables.Instance.lapCounterWidth;
        return AI;
    }
    /// <summary>
    /// lets add obstacles that can make the AI cars to think that the obstacle is a player
    /// </summary>
    /// <param name="car"></param>
    /// <param name="hitMe"></param>
    /// <returns></returns>
    [Obsolete("Not needed anymore, you can simply add the obstacles directly", true)]
    public IRDSCarControllerAI AddNewObstacle(UnityEngine.Object car, bool hitMe, Vector3 position, Quaternion rotation)
    {
        // Marked obsolete as an error, so any call fails to compile; the rotation is forwarded as
        // Euler angles.
        return AddNewObstacle(car, hitMe, position, rotation.eulerAngles);
    }
    [Obsolete("Not needed anymore, you can simply add the obstacles directly", true)]
    public IRDSCarControllerAI AddNewObstacle(UnityEngine.Object car, bool hitMe, Vector3 position, Vector3 rotation)
    {
        // Creates the obstacle through AddObstacle, then enables waypoint navigation and marks it
        // AI driven.
        IRDSCarControllerAI obstacle = AddObstacle(car, position, rotation);
        if (obstacle == null)
        {
            return null;
        }
        IRDSCarControllInput carInput = obstacle.GetComponent<IRDSCarControllInput>();
        obstacle.GetComponent<IRDSNavigateTWaypoints>().enabled = true;
        carInput.carPilot = false;
        obstacle.IsPlayer = false;
        obstacle.enabled = true;
        IRDSManager.Instance.OpponentsVar.Add(obstacle);
        IRDSNavigateTWaypoints NavigateTWaypoints = obstacle.GetComponent<IRDSNavigateTWaypoints>();
        NavigateTWaypoints.enabled = true;
        return obstacle;
    }
    [Obsolete("Not needed anymore, you can simply add the obstacles directly", true)]
    private IRDSCarControllerAI AddObstacle(UnityEngine.Object car, Vector3 position, Vector3 rotation)
    {
        // Instantiates the obstacle, adds an IRDSCarControllerAI when the object has none,
        // registers it, and makes existing cars recount their opponents.
        GameObject obs = (GameObject)Instantiate(car, position, Quaternion.Euler(rotation));
        var Cars = transform.root.GetComponent<IRDSManager>().OpponentsVar.ToArray();
        obs.SetActive(true);
        IRDSCarControllerAI AI = obs.GetComponent<IRDSCarControllerAI>();
        if (!AI)
        {
            AI = obs.AddComponent<IRDSCarControllerAI>();
        }
        IRDSManager.Instance.OpponentsVar.Add(AI);
        foreach (var item in Cars)
        {
            item.UpdateOppQuantity();
        }
        return AI;
    }
    /// <summary>
    /// Adds a new car to the scene and to the grid
    /// </summary>
    /// <param name="car"></param>
    /// <param name="isAI"></param>
    /// <returns></returns>
    public IRDSCarControllerAI AddNewCar(UnityEngine.Object car, bool isAI)
    {
        //gridPositions which is the static transform position
        Transform[] gridPositions = gridPositionsCars.GetComponentsInChildren<Transform>();
        // Uses the standing-start grid parent, not the cached gridPositions property. The manager
        // snapshot is taken before the new car joins, so existing cars add it as an opponent while
        // the new car itself is not in the snapshot.
        var Cars = IRDSManager.Instance.OpponentsVar.ToArray();
        lastGridPosition = usedGridPosition.Length;   //no free slot: past the grid, no car is placed
        // The first free slot is claimed and marked used before the pit and controller checks
        // below.
        for (int i = 0; i < usedGridPosition.Length; i++)
        {
            if (!usedGridPosition[i])
            {
                lastGridPosition = i;
                usedGridPosition[i] = true;
                break;
            }
        }
        // Slot i is transform i + 1, because index 0 is the parent. With 9 grid transforms there
        // are 8 flags; when all are used lastGridPosition is 8, and 8 + 1 is not below 9, so null
        // is returned.
        if (lastGridPosition + 1 < gridPositions.Length)
        {
            // With pits active, a car is added only while pit numbers remain up to
            // finalPitNumber_.
            if (!IRDSWPManager.Instance.pitsActive || (IRDSWPManager.Instance.pitsActive && pitNumber <= IRDSWPManager.Instance.finalPitNumber_))
            {
                GameObject tempObj = (GameObject)Instantiate(car, gridPositions[lastGridPosition + 1].position, gridPositions[lastGridPosition + 1].rotation);
                tempObj.SetActive(true);
                IRDSCarControllerAI AI = tempObj.GetComponent<IRDSCarControllerAI>();
                if (AI != null)
                {
                    IRDSManager manager = IRDSManager.Instance;
                    if (!manager.OpponentsVar.Contains(AI))
                    {
                        manager.OpponentsVar.Add(AI);
                    }
                    foreach (var item in Cars)
                    {
                        if (!item.OpponentsVar.Contains(AI))
                        {
                            item.OpponentsVar.Add(AI);
                            item.UpdateOppQuantity();
                        }
                    }
                    // isAI false makes the car human driven.
                    AI.GetCarInputs().carPilot = !isAI;
                    AI.IsPlayer = !isAI;
                    if (IRDSStatistics.Instance != null)
                    {
                        IRDSStatistics.Instance.AddOpponent(AI);
                    }
                    IRDSCarCamera cam = base.transform.root.GetComponentInChildren<IRDSCarCamera>();
                    if (cam != null)
                    {
                        cam.AddOpponent(AI.GetComponent<IRDSCarControllInput>());
                    }
                    AI.pitNumber = pitNumber;
                    // myGridPosition stores the slot index for RemoveCar; lastGridPosition and
                    // pitNumber then move on.
                    AI.myGridPosition = lastGridPosition;
                    lastGridPosition = lastGridPosition + 1;
                    pitNumber = pitNumber + 1;
                    AI.SetStartTime(IRDSStatistics.raceStartTime);
                    return AI;
                }
                else
                {
                    // A prefab without IRDSCarControllerAI is destroyed, and null is returned.
                    Destroy(tempObj);
                    return null;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Removes a car from the scene and from the grid
    /// </summary>
    /// <param name="car"></param>
    /// <returns></returns>
    public bool RemoveCar(IRDSCarControllerAI car)
    {
        // result becomes true if the car was in the manager list or in any other car's opponent
        // list. The camera and statistics drop it either way. Only a true result frees its grid
        // slot, rolls back lastGridPosition and pitNumber, and destroys the object.
        bool result = IRDSManager.Instance.OpponentsVar.Remove(car);
        var Cars = IRDSManager.Instance.OpponentsVar.ToArray();
        foreach (var item in Cars)
        {
            // Compared by instance id so the car's own opponent list is not touched.
            if (car.GetInstanceID() != item.GetInstanceID())
            {
                result |= item.OpponentsVar.Remove(car);
                item.UpdateOppQuantity();
            }
        }
        IRDSCarCamera cam = base.transform.root.GetComponentInChildren<IRDSCarCamera>();
        if (cam != null)
        {
            cam.RemoveOpponent(car.GetComponent<IRDSCarControllInput>());
        }
        if (IRDSStatistics.Instance != null)
        {
            IRDSStatistics.Instance.RemoveOpponent(car);
        }
        if (result)
        {
            lastGridPosition--;
            pitNumber--;
            // Frees the slot recorded at spawn so AddNewCar can hand it out again.
            usedGridPosition[car.myGridPosition] = false;
            Destroy(car.gameObject);
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Removes a cat from the scene and from the grid
    /// </summary>
    /// <param name="car"></param>
    /// <param name="destroy">Telss wether to destroy the car or not</param>
    /// <returns></returns>
    public bool RemoveCar(IRDSCarControllerAI car, bool destroy)
    {
        // Same removal as the one-argument overload; with destroy false, the GameObject stays in
        // the scene after being unregistered.
        bool result = IRDSManager.Instance.OpponentsVar.Remove(car);
        var Cars = IRDSManager.Instance.OpponentsVar.ToArray();
        foreach (var item in Cars)
        {
            if (car.GetInstanceID() != item.GetInstanceID())
            {
                result |= item.OpponentsVar.Remove(car);
                item.UpdateOppQuantity();
            }
        }
        IRDSCarCamera cam = base.transform.root.GetComponentInChildren<IRDSCarCamera>();
        if (cam != null)
        {
            cam.RemoveOpponent(car.GetComponent<IRDSCarControllInput>());
        }
        if (IRDSStatistics.Instance != null)
        {
            IRDSStatistics.Instance.RemoveOpponent(car);
        }
        if (result)
        {
            lastGridPosition--;
            pitNumber--;
            usedGridPosition[car.myGridPosition] = false;
            if (destroy)
            {
                Destroy(car.gameObject);
            }
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Add car to grid position without instantiating it
    /// </summary>
    /// <param name="car"></param>
    /// <param name="isNetworkCar">Tells if the car is a network car, to only take the required controls for it</param>
    /// <returns></returns>
    public bool RegisterNewCar(IRDSCarControllerAI car,bool isNetworkCar)
    {
        // Registers an existing car with the manager, each existing car, statistics and the
        // camera, without a grid slot, pit number or driving setup. Returns false only for a null
        // car.
        if (car == null)
        {
            Debug.LogWarning("Early exit, the IRDSCarControllerAI reference is null");
            return false;
        }
        // isNetworkCar is stored on the controller before registration.
        car.isNetworkCar = isNetworkCar;
        var Cars = IRDSManager.Instance.OpponentsVar.ToArray();
        if (!IRDSManager.Instance.OpponentsVar.Contains(car))
        {
            IRDSManager.Instance.OpponentsVar.Add(car);
            Debug.Log("Adding car to the main manager car list");
        }
        foreach (var item in Cars)
        {
            if (!item.OpponentsVar.Contains(car))
            {
                item.OpponentsVar.Add(car);
                item.UpdateOppQuantity();
                Debug.Log("Adding car to the other cars that are already on the scene");
            }
        }
        IRDSCarCamera cam = base.transform.root.GetComponentInChildren<IRDSCarCamera>();
        if (IRDSStatistics.Instance != null)
        {
            IRDSStatistics.Instance.AddOpponent(car);
            Debug.Log("Adding the car instance to the IRDSStatistics list");
        }
        else
        {
            Debug.LogWarning("IRDSStatistics instance not found, car not added to IRDSStatistics.Instance list");
        }
        if (cam != null)
        {
            cam.AddOpponent(car.GetComponent<IRDSCarControllInput>());
            Debug.Log("Adding the car instance to the IRDSCarCamera list");
        }
        else
        {
            Debug.LogWarning("IRDSCarCamera instance not found, car not added to camera list");
        }
        return true;
    }

    /// <summary>
    /// Draws up to count distinct numbers by walking i from max − count + 1 to max. Each step draws
    /// from min to i − 1, since the int Random.Range excludes i, and keeps that value, or keeps i
    /// itself when the draw was already taken. Example: min 1, max 5, count 3 run i through 3, 4,
    /// 5, drawing from 1–2, 1–3 and 1–4.
    /// </summary>
    private List<int> GetRandomUniqueNumbers(int min, int max, int count)
    {
        HashSet<int> numbersSet = new HashSet<int>();
        for (int i = (max - count) + 1; i < max + 1; i++)
        {
            int randomNumber = UnityEngine.Random.Range(min, i);
            if (!numbersSet.Contains(randomNumber)) //if the random number is found in the HashSet, add the i instance as a number instead of a randomNumberthat was already added
            {
                numbersSet.Add(randomNumber);
            }
            else
            {
                numbersSet.Add(i);
            }
        }
        return new List<int>(numbersSet);
    }
    /// <summary>
    /// Same draw, but the set starts with usedNumbers so draws avoid them. A step whose fallback i
    /// is itself a reserved number adds nothing new, so the result can hold fewer than count
    /// numbers.
    /// </summary>
    private List<int> GetRandomUniqueNumbers(int min, int max, int count, List<int> usedNumbers)
    {
        HashSet<int> numbersSet = new HashSet<int>(usedNumbers);
        for (int i = (max - count) + 1; i < max + 1; i++)
        {
            int randomNumber = UnityEngine.Random.Range(min, i);
            if (!numbersSet.Contains(randomNumber)) //if the random number is found in the HashSet, add the i instance as a number instead of a randomNumberthat was already added
            {
                numbersSet.Add(randomNumber);
            }
            else
            {
                numbersSet.Add(i);
            }
        }
        //remove all the already existing numbers
        foreach (var number in usedNumbers)
        {
            // Reserved numbers leave the set here, so only newly drawn numbers are returned.
            numbersSet.Remove(number);
        }
        return new List<int>(numbersSet);
    }
}
