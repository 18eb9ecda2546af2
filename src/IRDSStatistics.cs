using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
#if UNITY_EDITOR
using UnityEditor;

#endif
public class IRDSStatistics : IRDSMonobehaviorSingleton <IRDSStatistics>
{
    //This is the class that controls the race and sends feedback to the HUD

    public bool startRaceManually;
    public AudioClip StartRace, StartRace2;
    public IRDSManager manager;
    public System.Action OnPreDestroyAllCars;
    public bool dontAddCops = true;
    //Vars
    public int startCounterTime = 3;
    public static bool canRace = false;
    public static int racePositionFlag = 0;
    public static int totalLaps = 5;
    public static float raceStartTime = 0;
    public static IRDSCarControllerAI CurrentCar;

    IRDSCarControllerAI lastCurrentCar;



    public delegate void OnRaceStart();
    public event OnRaceStart onRaceStart;

    public delegate void OnCurrentCarLapCompleted(int currentLap);
    public event OnCurrentCarLapCompleted onCurrentCarLapCompleted;

    public delegate void OnCurrentCarWrongWay(bool wrongWay);
    public event OnCurrentCarWrongWay onCurrentCarWrongWay;

    public delegate void OnCurrentCarPositionChange(int newPosition);
    public event OnCurrentCarPositionChange onCurrentCarPositionChange;

    public delegate void OnStartingInitialCount();
    public event OnStartingInitialCount onStartingInitialCount;

    public delegate void OnInitialCounting(int count);
    public event OnInitialCounting onInitialCounting;

    public delegate void OnRacePositionChanged(int oldRacePosition, int newRacePosition);
    public event OnRacePositionChanged onRacePositionChanged;

    public delegate void OnRacePositionChangedAnyCar();
    public event OnRacePositionChangedAnyCar onRacePositionChangedAnyCar;

    public delegate void OnRaceRestarted();
    public static event OnRaceRestarted onRaceRestarted;

    public delegate void OnCurrentCarChanged();
    public event OnCurrentCarChanged onCurrentCarChanged;



    public static bool GetCanRace()
    {
        return canRace;
    }

    public static void SetCanRace(bool flag)
    {
        canRace = flag;
    }

    public static IRDSCarControllerAI GetCurrentCar()
    {
        return CurrentCar;
    }

    public static void SetCurrentCar(IRDSCarControllerAI car)
    {
        CurrentCar = car;
    }

    [System.Obsolete("IRDSCarCamera is no longer forced to be used, so is no longer referenced on IRDSStatisticsClass", true)]
    public IRDSCarCamera GetCarCamera()
    {
        return null;
    }

    public IRDSCarControllerAI[] GetAllDrivers()
    {
        return OpponentsVar.ToArray();
    }

    //returns a list of all drivers on the game
    public List<IRDSCarControllerAI> GetAllDriversList()
    {
        return OpponentsVar;
    }

    //adds a new driver to the list. This is a safer method to add a driver as it makes sure of opponents vars
    public void AddOpponent(IRDSCarControllerAI newOpp)
    {
        if (newOpp.GetComponent<IRDSCarControllInput>().Drivetrain || newOpp.isExternalCarPhysics)
        {
            if (!OpponentsVar.Contains(newOpp))
            {
                OpponentsVar.Add(newOpp);
            }
        }
    }

    //returns true if a driver was removed from the list and false if not
    public bool RemoveOpponent(IRDSCarControllerAI Opp)
    {
        bool success = OpponentsVar.Remove(Opp);
        return success;

    }

    //returns the race position of the given car
    public int GetCarPosition(IRDSCarControllerAI carToFind)
    {
        return carToFind.racePosition;
    }

    List<IRDSCarControllerAI> OpponentsVar = new List<IRDSCarControllerAI>();   //temporal list of all opponents

    // Startrace sound
        AudioSource stratRaceSource;
        AudioSource startRace2Source;

    public void StartTheRace()
    {
        startRaceManually = false;
        StopAllCoroutines();
        StartCoroutine(StartRaceCounter());
    }
    //This function restarts the race properly, but without destroying cars of the scene.

    public static void RestartRaceWithoutDestroyingCars()
    {
        //Search cars
        IRDSCarControllerAI[] allCars = FindObjectsOfType(typeof(IRDSCarControllerAI)) as IRDSCarControllerAI[];
        

        _instance.manager.OpponentsVar.Clear();
        _instance.manager.OpponentsVar.AddRange(allCars);
        for (int i = 0; i < allCars.Length; i++)
        {
            allCars[i].Initialize();
        }

            Initialize();
    }

    //This function destroys all the cars of the race. This will kill cops and players as well.
    public static void DestroyAllCars()
    {
        if(Instance.OnPreDestroyAllCars != null)
        {
            Instance.OnPreDestroyAllCars();
        }
        foreach (IRDSCarControllerAI car in FindObjectsOfType(typeof(IRDSCarControllerAI)) as IRDSCarControllerAI[])
        {
            DestroyImmediate(car.transform.root.gameObject);
        }
        _instance.OpponentsVar.Clear();
    }

    public static void Initialize()
    {
        _instance.Awake();
        _instance.Start();
        if (onRaceRestarted != null) onRaceRestarted();

    }
    protected override void Awake()
    {
        //The manager is assigned
        _instance = this;
        manager = IRDSManager.Instance;
        canRace = false;
    }

    private void Start()
    {
        //Start function

        //For the start race sounds.The first sound will play inmediately after the race start. The second sound wil start playing ater the first sound.

        if (startRace2Source == null)
        {
            startRace2Source = CreateAudioSource(StartRace2, false, 1, false);
        }

        if (stratRaceSource == null)
        {
            stratRaceSource = CreateAudioSource(StartRace, false, 1, false);
        }

        startRace2Source.rolloffMode = AudioRolloffMode.Linear;
        stratRaceSource.rolloffMode = AudioRolloffMode.Linear;
    }

    public void InitializeDriverList()
    {
        OpponentsVar = new List<IRDSCarControllerAI>();
        if (_instance == null)
            _instance = this;

        //Make Drivers List
        foreach (IRDSCarControllerAI Opp in IRDSManager.Instance.OpponentsVar)
        {
            if (Opp.GetCarInputs().Drivetrain || Opp.isExternalCarPhysics)
            {
                if(!dontAddCops || (dontAddCops && !Opp.copMode || Opp.GetCarInputs().carPilot))
                {
                    if(!OpponentsVar.Contains(Opp))
                    {
                        OpponentsVar.Add(Opp);
                    }
                }
            }
        }
    }

    public static void ForceStandingsUpdate()
    {
        _instance.Update();
    }

    void Update()
    {
        //Update place variable
        if (CurrentCar != null)
            if (CurrentCar.GetCarInputs() != null)
                if (CurrentCar.GetCarInputs().soundController != null)
                {
                    CurrentCar.GetCarInputs().soundController.currentCar = true;
                }
        if (Time.timeScale != 0)
        { 
            OpponentsVar.Sort(compareOppPosition);
            GetPosition();
            //Count Laps and control timer
            if (canRace && CurrentCar != null)
            {
                //if needed change the current car
                bool currentCarIsNew = lastCurrentCar != CurrentCar;
                if (currentCarIsNew)
                {
                    if (onCurrentCarChanged != null) onCurrentCarChanged();
                    if (lastCurrentCar != null)
                    {
                        lastCurrentCar.NavigateTWaypoints.OnLapCompletedValue -= TriggerCurrentCarLapCompletedEvent;
                        lastCurrentCar.NavigateTWaypoints.OnWrongWay -= TriggerWrongWayEvent;
                    }
                    CurrentCar.NavigateTWaypoints.OnLapCompletedValue += TriggerCurrentCarLapCompletedEvent;
                    CurrentCar.NavigateTWaypoints.OnWrongWay += TriggerWrongWayEvent;
                    TriggerCurrentCarLapCompletedEvent(CurrentCar.NavigateTWaypoints.Lap);
                    lastCurrentCar = CurrentCar;
                }
            }
        }
    }

    private void TriggerWrongWayEvent(bool wrongWay) {
        if (onCurrentCarWrongWay != null) onCurrentCarWrongWay(wrongWay);
    }

    private void TriggerCurrentCarLapCompletedEvent(int lap) {
        if (onCurrentCarLapCompleted != null) onCurrentCarLapCompleted(lap);
    }

    IEnumerator StartRaceCounter()
    {
        if (onStartingInitialCount != null) onStartingInitialCount();
        while (canRace==false)
        {
            if (startRaceManually==false)
            {
                for (int i = 1; i < startCounterTime + 1; i++)
                {
                    if (onInitialCounting != null) onInitialCounting(i);
                    stratRaceSource.Play();
                    yield return new WaitForSeconds(1);
                }
            //Start the race                

                //Play the starting race sound
                if(!startRace2Source.isPlaying)
                startRace2Source.Play();


                //Race Starts
                canRace = true;

                //Start race time and set the start race time in all the cars
                float startRaceTime = Time.time;
                IRDSStatistics.raceStartTime = startRaceTime;
                foreach (IRDSCarControllerAI car in OpponentsVar) {
                    car.SetStartTime(startRaceTime);
                }

                if (onRaceStart != null) onRaceStart();

                //Wrong Way settings
                yield return new WaitForSeconds(1.0f);

                if (onInitialCounting != null) onInitialCounting(-1);
            }

            yield return null;
        }

    }


    void GetPosition()
    {
        //This get the player position

        UpdateDriversPositions();

        int prevPos = currentCarPosition;

        searchMyPosition();
        if (prevPos != currentCarPosition) {
            if (onCurrentCarPositionChange != null)
                onCurrentCarPositionChange(currentCarPosition);
        }
    }

    int currentCarPosition;
    public int GetCurrentCarPosition()
    {
        return currentCarPosition;
    }
    public float GetCurrentCarTotalTime()
    {
        if (CurrentCar != null)
        {
            return CurrentCar.GetTotalTime();
        }
        else
        {
            return 0;
        }
    }
    string timeCounter;
    public string GetCurrentCarTotalTimeString()
    {
        float timeToFormat;

            if (CurrentCar != null)
            {
                timeToFormat = CurrentCar.GetTotalTime();
                timeFormat(timeToFormat, out timeCounter);
            }
            else
            {
                timeToFormat = 0;
                timeFormat(timeToFormat, out timeCounter);
            }

        return timeCounter;
    }
    public bool GetCurrentCarEndRace()
    {
        if (CurrentCar != null)
        {
            return CurrentCar.GetEndRace();
        }

        return false;
    }

    int compareOppPosition(IRDSCarControllerAI x, IRDSCarControllerAI y)
    {

        switch (manager.raceModes)
        {
            case IRDSManager.RaceModes.LastManStanding:
                if (x.GetEndRace() && y.GetEndRace())
                {
                    return x.racePosition.CompareTo(y.racePosition);
                }
                else
                {
                    return x.Position.CompareTo(y.Position);
                }

            case IRDSManager.RaceModes.SpeedTrap:
                if (y.speedTrapPoints == 0 && x.speedTrapPoints == 0)
                {
                    return x.Position.CompareTo(y.Position);
                }
                else
                {
                    return y.speedTrapPoints.CompareTo(x.speedTrapPoints);
                }

            case IRDSManager.RaceModes.CaptureTheFlag:
                if (x.GetEndRace() && x.haveTheFlag)
                {
                    return -1;
                }
                else if (y.GetEndRace() && y.haveTheFlag)
                {
                    return 1;
                }
                else
                {
                    return x.Position.CompareTo(y.Position);
                }

            default:
                if (x.GetEndRace() && y.GetEndRace())
                {                    
                    return x.GetTotalTime().CompareTo(y.GetTotalTime());
                }
                else if (x.GetEndRace())
                {
                    return -1;
                }
                else if (y.GetEndRace())
                {
                    return 1;
                }
                else
                {
                    return x.Position.CompareTo(y.Position);
                }
        }


    }

    int compareOppTotalTime(IRDSCarControllerAI x, IRDSCarControllerAI y)
    {
        return x.GetTotalTime().CompareTo(y.GetTotalTime());
    }


    void UpdateDriversPositions()
    {

        //Set them on the right place
        bool thereWasAPositionChange = false;
        for (int i = 0; i < OpponentsVar.Count; i++)
        {

            int _pos = i + 1;
            if (OpponentsVar[i].racePosition != _pos)
            {
                thereWasAPositionChange = true;
                if (onRacePositionChanged != null)
                {
                    onRacePositionChanged(OpponentsVar[i].racePosition, _pos);
                }
                OpponentsVar[i].racePosition = _pos;

                //Set the position of the driver with the flag in capture the flag mode
                if (manager.raceModes == IRDSManager.RaceModes.CaptureTheFlag && OpponentsVar[i].haveTheFlag)
                {

                    racePositionFlag = _pos;
                }

                //Set the position in sound controller
                if(OpponentsVar[i] != null)
                    if (OpponentsVar[i].GetCarInputs()!= null)
                        if (OpponentsVar[i].GetCarInputs().soundController != null)
                        {
                            OpponentsVar[i].GetCarInputs().soundController.racePosition = OpponentsVar[i].racePosition;
                        }
                OpponentsVar[i].TriggerOnPositionChanged();
            }
        }
        if (thereWasAPositionChange && onRacePositionChangedAnyCar != null)
            onRacePositionChangedAnyCar();
    }

    internal void timeFormat(float ellapsedTime, out string timeCounter)
    {
        hour = Mathf.FloorToInt(ellapsedTime / 3600);
        min = Mathf.FloorToInt((ellapsedTime - (hour * 3600)) / 60);
        sec = Mathf.FloorToInt(ellapsedTime - (hour * 3600) - min * 60);
        fraction = Mathf.FloorToInt((ellapsedTime - ((hour * 3600) + min * 60) - (float)sec) * 100);

        if (day == 0 && hour != 0)
        {

            timeCounter = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", hour, min, sec, fraction);
        }
        else if (hour == 0)
        {

            timeCounter = string.Format("{0:00}:{1:00}:{2:00}", min, sec, fraction);
        }
        else
        {
            timeCounter = string.Format("{0:00}:{1:00}:{2:00}:{3:00}:{4:00}", day, hour, min, sec, fraction);
        }

    }


    int day;
    int hour;
    int min;
    int sec;
    int fraction;

    float TimerStart()
    {
        //Start timer
        return Time.time;
    }

    float getEllapsedTime(float startTime)
    {
        //Sum the ellapsed time to the current time
        float ellapsedTime = Time.time - startTime;

        return ellapsedTime;

    }

    void searchMyPosition()
    {
        if (CurrentCar != null)
        {
            currentCarPosition = CurrentCar.racePosition;
        }

    }

    AudioSource CreateAudioSource(AudioClip clip, bool loop, float volume, bool play)
    {
        var newGO = new GameObject("audio");
        newGO.transform.parent = transform;
        newGO.transform.localPosition = Vector3.zero;
        newGO.transform.localRotation =Quaternion.identity;
        newGO.AddComponent(typeof(AudioSource));
        newGO.GetComponent<AudioSource>().clip = clip;
        newGO.GetComponent<AudioSource>().loop = loop;
        newGO.GetComponent<AudioSource>().volume = volume;
        newGO.GetComponent<AudioSource>().maxDistance = 150000;

        if (play)
        {
            newGO.GetComponent<AudioSource>().Play();
        }
        else
        {
            newGO.GetComponent<AudioSource>().Stop();
        }
        return newGO.GetComponent<AudioSource>();
        
    }

}
