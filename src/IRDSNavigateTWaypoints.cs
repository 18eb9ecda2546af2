using System.Collections.Generic;
using UnityEngine;

//Where the car is on the track: the waypoint it is at, the waypoint it steers to, its place between the track limits,
//its laps, its progress through the race and its race end.
//It runs for every car, players too, because the other cars read these values.
public class IRDSNavigateTWaypoints : MonoBehaviour
{
    public enum SubTrackChooseModes
    {
        Fastest
    }

    public delegate void WrongWayHandler(bool wrongWay);
    public delegate void OverrideMaxSpeedHandler(bool overrideMaxSpeed);
    public delegate void LapCompletedHandler(int lap);
    public delegate void NavigationEventHandler();

    public event WrongWayHandler OnWrongWay;
    public event OverrideMaxSpeedHandler OnOverrideMaxSpeed;
    public event NavigationEventHandler OnPitsStop;
    public event NavigationEventHandler OnRaceEnded;
    public event LapCompletedHandler OnLapCompletedValue;

    //Indices into the waypoints of the current track
    public int currentWaypoint;             //the look-ahead waypoint the AI steers to
    public int currentWaypointS;            //the waypoint the car is at: the last one it passed
    public int currentWaypointB;            //the AI's own cursor for its brake look-ahead
    public int currentWaypointPit;          //the look-ahead waypoint on the pit lane, 0 off the pit lane
    public int currentWaypointLaps;         //how far the car went round in this lap
    public int previousWaypointSteer;       //the waypoint before currentWaypoint
    public int previousWaypoint;            //the previous currentWaypointS
    public int currentWaypointLeft;         //the track limit waypoints beside currentWaypoint
    public int currentWaypointRight;
    public int currentWaypointLeftOnCar;    //the track limit waypoints beside currentWaypointS
    public int currentWaypointRightOnCar;
    public int currentTrack;                //0 is the main track, k is IRDSManager's mainManager[k - 1]

    //Data of the current track
    public List<Transform> waypoints;
    public List<Transform> waypointsLeft;
    public List<Transform> waypointsRight;
    public float[] radius;
    public float[] radiusHill;
    public float[] bankedAngle;
    public int[] managerCurrentWaypointLeft;
    public int[] managerCurrentWaypointRight;

    //The car position in the frame of: currentWaypoint, currentWaypointS and its track limits;
    //the steering target in the frame of the track limits beside currentWaypoint
    public Vector3 RelativeWaypointPosition;
    public Vector3 RelativeWaypointPositionSideways;
    public Vector3 RelativeWaypointPositionLeftOnCar;
    public Vector3 RelativeWaypointPositionRightOnCar;
    public Vector3 relativeLWPosition;
    public Vector3 relativeRWPosition;
    //Room for the AI offsets, left and right of the racing line at currentWaypoint
    public float clampOffsetL;
    public float clampOffsetR;

    public bool onPits;
    public bool GoPits { get; set; }
    public int Lap { get; private set; }
    public float lapCounterWidth;
    public SubTrackChooseModes subTrackChoosedMode = SubTrackChooseModes.Fastest;
    public List<int> nextTrackPath = new List<int>();
    public Transform CurrentWaypointTransform;
    //Distance from waypoint 0 of the current track to each of its waypoints
    public float[] SegmentDistanceFromStart { get { return segmentDistanceFromStart; } }
    //Length of a lap of the current track, its closing segment included when it is closed
    public float LapLength { get { return lapLength; } }

    const float jumpDistance = 10f;         //a car moved farther in one step was placed: look for its waypoint again
    const float wrongWayDistance = 15f;     //metres against the track before the car goes the wrong way, and back to clear it

    IRDSCarControllerAI carAI;
    Transform myTransform;
    float[] segmentDistanceFromStart;
    float lapLength;
    bool closedTrack;
    Vector3 lastPosition;
    float wrongWayCounter;
    bool wrongWay;
    bool raceEnded;
    int pitWaypoint;                        //the pit waypoint the car passed last

    void Awake()
    {
        //a new one for every car, even when the prefab's reference was copied
        CurrentWaypointTransform = new GameObject(name + "_CurrentWaypoint").transform;
        Initialize();
    }

    void OnDestroy()
    {
        if (CurrentWaypointTransform != null)
            Destroy(CurrentWaypointTransform.gameObject);
    }

    public void Initialize()
    {
        carAI = GetComponent<IRDSCarControllerAI>();
        myTransform = transform;
        // Initialize runs again from FixedUpdate while the track has under two waypoints; the
        // object Awake made is kept, not made again.
        if (CurrentWaypointTransform == null)
            CurrentWaypointTransform = new GameObject(name + "_CurrentWaypoint").transform;
        Lap = 1;
        onPits = false;
        GoPits = false;
        currentWaypointPit = 0;
        nextTrackPath = new List<int>();
        raceEnded = false;
        wrongWayCounter = 0f;
        // Only a car that was going the wrong way raises OnWrongWay(false), so its listeners clear
        // the warning on a restart.
        if (wrongWay)
            SetWrongWay(false);
        currentTrack = 0;
        BindTrack();
        if (waypoints.Count < 2)
            return;

        lastPosition = myTransform.position;
        currentWaypointLaps = 0;
        FindNearestWaypoint(lastPosition);
        // The nearest waypoint may lie ahead of the car: FollowTrack steps currentWaypointS back
        // to the last one it passed, and the other cursors start there.
        FollowTrack(lastPosition);
        previousWaypoint = currentWaypointB = currentWaypoint = currentWaypointS;
        //a car on a grid behind the line has not started its lap: it crosses the line once before
        currentWaypointLaps = BehindStartLine(currentWaypointS, 0) ? 0 : currentWaypointS;
        UpdateTrackPosition(lastPosition);
        //the steering target is on the racing line until the AI steers
        CurrentWaypointTransform.position = waypoints[currentWaypoint].position;
        // This runs again with the target in place. The first pass measured relativeLWPosition and
        // relativeRWPosition from wherever the transform stood before.
        UpdateTrackPosition(lastPosition);
        UpdateRaceProgress();
    }

    //Moves the car on track (0 the main track), at the given waypoint of that track
    public void SwitchTrack(int track, bool flag, int waypointIndex)
    {
        currentTrack = track;
        BindTrack();
        // The lap progress starts at the index too, so a car that joins the main track at a
        // sub-track's end keeps its lap going.
        currentWaypointS = previousWaypoint = currentWaypointB = currentWaypointLaps = Mathf.Clamp(waypointIndex, 0, waypoints.Count - 1);
        currentWaypoint = currentWaypointS;
        //the AI keeps a speed per waypoint index, and the indices mean other waypoints now
        System.Array.Clear(carAI.maxSpeed, 0, carAI.maxSpeed.Length);
        UpdateTrackPosition(myTransform.position);
    }

    //Distance along the track from the car to the waypoint
    public float GetWaypointDistance(int index)
    {
        // On a closed track a waypoint behind the car is a lap away. With a 1000 m lap, the car 5
        // m past waypoint 980 m and the index at 20 m, -965 + 1000 = 35 m. On an open track the
        // distance stays negative.
        float distance = segmentDistanceFromStart[index] - (segmentDistanceFromStart[currentWaypointS] + RelativeWaypointPositionSideways.z);
        if (distance < 0f && closedTrack)
            distance += lapLength;
        return distance;
    }

    void FixedUpdate()
    {
        if (waypoints.Count < 2)
        {
            //the track was not there when this car woke up
            Initialize();
            return;
        }

        Vector3 position = myTransform.position;
        // A jump is not driving, so it skips the wrong-way check, which would count the whole move
        // against the track.
        if ((position - lastPosition).magnitude > jumpDistance)
            FindNearestWaypoint(position);
        else
            CheckWrongWay(position);
        lastPosition = position;

        FollowTrack(position);
        UpdateTrackPosition(position);
        UpdateRaceProgress();
        if (IRDSStatistics.canRace && !raceEnded)
            CheckTimeLeft();

        //the pit lane runs beside the racing line, which the car keeps following for its laps
        if (!onPits && GoPits && currentTrack == 0 && currentWaypointS == IRDSWPManager.pitEntrance && IRDSWPManager.Instance.pitsActive)
            EnterPits();
        if (onPits)
            FollowPitLane(position);
        else
            currentWaypointPit = 0;

        //a sub-track is taken as its branch point comes into the look-ahead or the stopping distance (1 g), so that the car
        //steers and brakes for it; not before the start line, which counts the lap
        float ahead = Mathf.Max(carAI.lookAheadDistance, carAI.GetCarSpeed() * carAI.GetCarSpeed() / (2f * -Physics.gravity.y));
        for (int k = 1; k <= IRDSManager.Instance.mainManager.Count && !onPits; k++)
        {
            IRDSManager.IRDSSubTrackData subTrack = IRDSManager.Instance.mainManager[k - 1];
            // The distance is -1 when the sub-track leaves another track or the car is past its
            // branch waypoint.
            float toBranch = subTrack.myMainTrackInitial == currentTrack && currentWaypointS <= subTrack.mainTrackInitialWaypoint ? GetWaypointDistance(subTrack.mainTrackInitialWaypoint) : -1f;
            // The distance is tested first, so a queued sub-track stays in nextTrackPath until its
            // branch comes in range.
            if (toBranch >= 0f && toBranch <= ahead && TakeSubTrack(k, subTrack))
            {
                SwitchTrack(k, false, 0);
                break;
            }
        }

        if (currentWaypointS == waypoints.Count - 1 && !closedTrack)
        {
            if (currentTrack == 0)
            {
                //the end of an open track is the finish line
                if (IRDSStatistics.canRace && !raceEnded)
                {
                    CompleteLap();
                    EndRace();
                }
            }
            else
            {
                IRDSManager.IRDSSubTrackData subTrack = IRDSManager.Instance.mainManager[currentTrack - 1];
                SwitchTrack(subTrack.myMainTrackEnd, false, subTrack.mainTrackEndWaypoint);
            }
        }
    }

    //A sub-track queued in nextTrackPath, or for a car the AI steers the one its subTrackChoosedMode chooses
    bool TakeSubTrack(int track, IRDSManager.IRDSSubTrackData subTrack)
    {
        // RemoveAll drops every queued copy, so a sub-track queued twice is used up by one branch.
        if (nextTrackPath.RemoveAll(queued => queued == track) > 0)
            return true;
        if (carAI.GetCarInputs().carPilot && !carAI.autoSteering)
            return false;
        //Fastest: the route the car drives in less time, at the speeds its corners allow
        return DrivingTime(subTrack.waypointsSerialized, subTrack.radius1, 0, subTrack.waypointsSerialized.Count - 1) <
            DrivingTime(waypoints, radius, subTrack.mainTrackInitialWaypoint, subTrack.mainTrackEndWaypoint);
    }

    //Seconds from waypoint `from` to waypoint `to` of a track at the corner speed of each waypoint, up to the car's top speed
    float DrivingTime(List<Transform> line, float[] radius, int from, int to)
    {
        float time = 0f;
        // The index wraps past the last waypoint, so a main-track section over the start line
        // counts. When from equals to, the time is 0.
        for (int i = from; i != to; i = (i + 1) % line.Count)
            time += Vector3.Distance(line[i].position, line[(i + 1) % line.Count].position) / Mathf.Min(Mathf.Sqrt(-Physics.gravity.y * radius[i]), carAI.GetTopSpeed());
        return time;
    }

    //GoPits takes the car into the pit lane at the pit entrance. The whole lane is the speed limit zone.
    //A player's car stops in its pit box: its trigger, parked out of reach by IRDSCarControllerAI, is put in place
    void EnterPits()
    {
        onPits = true;
        pitWaypoint = 0;
        if (OnOverrideMaxSpeed != null)
            OnOverrideMaxSpeed(true);
        if (carAI.GetCarInputs().carPilot)
            IRDSWPManager.waypointsPits[carAI.MyPit].GetComponent<BoxCollider>().center = new Vector3(IRDSWPManager.pitoffset, 0f, 0f);
    }

    //currentWaypointPit is the look-ahead on the pit lane, as the AI steers there: lookAheadDistance ahead, and a nearer
    //point by its own box (IRDSCarControllerAI.SteeringCalculation)
    void FollowPitLane(Vector3 position)
    {
        List<Transform> pits = IRDSWPManager.waypointsPits;
        // This steps forward only, past each pit waypoint the car is at or ahead of, so a car
        // reversing in the pit lane keeps its place.
        while (pitWaypoint + 1 < pits.Count && pits[pitWaypoint + 1].InverseTransformPoint(position).z >= 0f)
            pitWaypoint++;
        if (pitWaypoint == pits.Count - 1)
        {
            ExitPits();
            return;
        }
        // With lookAheadDistance 15 and CarDepth 4.5, 15 / 3 = 5 m lies within [2.25, 13.5] and
        // stays 5 m.
        currentWaypointPit = PitLookAhead(pits, position, Mathf.Clamp(carAI.lookAheadDistance / 3f, carAI.CarDepth / 2f, carAI.CarDepth * 3f));
        // With MyPit 20 and pitStopSector 3, the near look-ahead holds only for pit waypoints 17
        // to 26.
        if (carAI.driveThroughPits || currentWaypointPit + IRDSWPManager.pitStopSector < carAI.MyPit || currentWaypointPit > carAI.MyPit + IRDSWPManager.pitStopSector * 2)
            currentWaypointPit = PitLookAhead(pits, position, carAI.lookAheadDistance);
        RelativeWaypointPosition = pits[currentWaypointPit].InverseTransformPoint(position);
        //the track limits are the racing line's: no room for the AI's side offsets, the car keeps to the pit line and its box
        clampOffsetL = clampOffsetR = 0f;
    }

    //The first pit waypoint at least `ahead` metres ahead of the car
    int PitLookAhead(List<Transform> pits, Vector3 position, float ahead)
    {
        int i = pitWaypoint + 1;
        while (i + 1 < pits.Count && -pits[i].InverseTransformPoint(position).z < ahead)
            i++;
        return i;
    }

    //Past the last pit waypoint the car is back on the racing line, and may stop again
    void ExitPits()
    {
        onPits = false;
        GoPits = false;
        currentWaypointPit = 0;
        if (carAI.isPitting)
            carAI.FinishPitting();
        carAI.alreadyPit = false;
        if (OnOverrideMaxSpeed != null)
            OnOverrideMaxSpeed(false);
    }

    //A player's car arrived in its pit box: in its trigger, the car's centre at the box (its sensors reach the trigger
    //before it). The AI pits the cars it drives itself (IRDSCarControllerAI.Pitting)
    void OnTriggerStay(Collider other)
    {
        // This fires every physics step while these conditions hold. The box trigger is matched by
        // name, and the car's centre must be at or past its origin.
        if (onPits && !carAI.isPitting && !carAI.alreadyPit && carAI.GetCarInputs().carPilot && !carAI.autoSteering && !carAI.autoThrottle
            && other.name == IRDSWPManager.waypointsPits[carAI.MyPit].name && other.transform.InverseTransformPoint(myTransform.position).z >= 0f && OnPitsStop != null)
            OnPitsStop();
    }

    //Takes the data of the current track. The main track's is read from IRDSWPManager's serialized data,
    //which its Awake copies into its statics: the cars may wake up before it
    void BindTrack()
    {
        if (currentTrack == 0)
        {
            IRDSWPManager wpManager = IRDSWPManager.Instance;
            waypoints = wpManager.waypointsSerialized;
            waypointsLeft = wpManager.waypointsLeftSerialized;
            waypointsRight = wpManager.waypointsRightSerialized;
            radius = wpManager.radius1;
            radiusHill = wpManager.radiusHill1;
            bankedAngle = wpManager.bankedAngle1;
            managerCurrentWaypointLeft = wpManager.currentWaypointLeft1;
            managerCurrentWaypointRight = wpManager.currentWaypointRight1;
            segmentDistanceFromStart = wpManager.SegmentDistanceFromStart1;
            closedTrack = wpManager.AutoClose;
        }
        else
        {
            IRDSManager.IRDSSubTrackData subTrack = IRDSManager.Instance.mainManager[currentTrack - 1];
            waypoints = subTrack.waypointsSerialized;
            waypointsLeft = subTrack.waypointsLeftSerialized;
            waypointsRight = subTrack.waypointsRightSerialized;
            radius = subTrack.radius1;
            radiusHill = subTrack.radiusHill1;
            bankedAngle = subTrack.bankedAngle1;
            managerCurrentWaypointLeft = subTrack.currentWaypointLeft1;
            managerCurrentWaypointRight = subTrack.currentWaypointRight1;
            segmentDistanceFromStart = subTrack.SegmentDistanceFromStart1;
            // Sub-tracks are always open: they end on the track they join.
            closedTrack = false;
        }
        // With under two waypoints, lapLength keeps the value of the former track.
        if (waypoints.Count < 2)
            return;

        int last = waypoints.Count - 1;
        lapLength = segmentDistanceFromStart[last];
        if (closedTrack)
            lapLength += Vector3.Distance(waypoints[last].position, waypoints[0].position);
    }

    int NextWaypoint(int index)
    {
        if (index + 1 < waypoints.Count)
            return index + 1;
        return closedTrack ? 0 : -1;
    }

    int PreviousWaypoint(int index)
    {
        if (index > 0)
            return index - 1;
        return closedTrack ? waypoints.Count - 1 : -1;
    }

    //The nearest waypoint to the car, on its level when there is one (bridges)
    void FindNearestWaypoint(Vector3 position)
    {
        float maxHeightDifference = IRDSWPManager.Instance.maxHeightDifference;
        float nearest = float.MaxValue;
        float nearestOnLevel = float.MaxValue;
        int nearestIndex = 0;
        int nearestOnLevelIndex = -1;
        for (int i = 0; i < waypoints.Count; i++)
        {
            Vector3 toCar = position - waypoints[i].position;
            float distance = toCar.sqrMagnitude;
            if (distance < nearest)
            {
                nearest = distance;
                nearestIndex = i;
            }
            // The vertical gap is tested alone, so on a bridge the road at the car's level wins
            // over a waypoint below that is nearer.
            if (Mathf.Abs(toCar.y) <= maxHeightDifference && distance < nearestOnLevel)
            {
                nearestOnLevel = distance;
                nearestOnLevelIndex = i;
            }
        }
        previousWaypoint = currentWaypointS;
        currentWaypointS = nearestOnLevelIndex != -1 ? nearestOnLevelIndex : nearestIndex;
        // A jump moves the lap progress only forwards, and by under half a lap.
        AdvanceLapProgress();
    }

    //Moves currentWaypointS over the waypoints the car passed, forwards or backwards
    void FollowTrack(Vector3 position)
    {
        int count = waypoints.Count;
        for (int i = 0; i < count; i++)
        {
            int next = NextWaypoint(currentWaypointS);
            // A waypoint is passed once the car is at or ahead of it along that waypoint's forward
            // axis.
            if (next == -1 || waypoints[next].InverseTransformPoint(position).z < 0f)
                break;
            previousWaypoint = currentWaypointS;
            currentWaypointS = next;
            // Stepping onto waypoint 0 is the start line, which counts laps; other steps only move
            // the lap progress.
            if (next == 0)
                CrossStartLine();
            else
                AdvanceLapProgress();
        }
        for (int i = 0; i < count && waypoints[currentWaypointS].InverseTransformPoint(position).z < 0f; i++)
        {
            int previous = PreviousWaypoint(currentWaypointS);
            if (previous == -1)
                break;
            previousWaypoint = currentWaypointS;
            currentWaypointS = previous;
        }
    }

    //The look-ahead waypoint, the car against the track limits and the room for the AI offsets
    void UpdateTrackPosition(Vector3 position)
    {
        int count = waypoints.Count;
        RelativeWaypointPositionSideways = waypoints[currentWaypointS].InverseTransformPoint(position);

        //currentWaypoint is the first waypoint at least lookAheadDistance ahead of the car
        int ahead = currentWaypoint - currentWaypointS;
        if (closedTrack && ahead < 0)
            ahead += count;
        // A look-ahead at or behind the car, or half a lap or more ahead (behind after the wrap),
        // restarts at the next waypoint.
        if (ahead < 1 || (closedTrack && ahead >= count / 2))
        {
            int next = NextWaypoint(currentWaypointS);
            currentWaypoint = next == -1 ? currentWaypointS : next;
        }
        float lookAhead = carAI.lookAheadDistance;
        for (int i = 0; i < count; i++)
        {
            int previous = PreviousWaypoint(currentWaypoint);
            // This pulls the look-ahead back while the waypoint before it is still a full
            // look-ahead away, but never onto currentWaypointS.
            if (previous == -1 || previous == currentWaypointS || -waypoints[previous].InverseTransformPoint(position).z < lookAhead)
                break;
            currentWaypoint = previous;
        }
        for (int i = 0; i < count; i++)
        {
            int next = NextWaypoint(currentWaypoint);
            // -z is the distance ahead of the car; the look-ahead stops at the last waypoint of an
            // open track.
            if (next == -1 || -waypoints[currentWaypoint].InverseTransformPoint(position).z >= lookAhead)
                break;
            currentWaypoint = next;
        }
        int steer = PreviousWaypoint(currentWaypoint);
        previousWaypointSteer = steer == -1 ? currentWaypoint : steer;
        RelativeWaypointPosition = waypoints[currentWaypoint].InverseTransformPoint(position);

        currentWaypointLeftOnCar = managerCurrentWaypointLeft[currentWaypointS];
        currentWaypointRightOnCar = managerCurrentWaypointRight[currentWaypointS];
        currentWaypointLeft = managerCurrentWaypointLeft[currentWaypoint];
        currentWaypointRight = managerCurrentWaypointRight[currentWaypoint];
        RelativeWaypointPositionLeftOnCar = waypointsLeft[currentWaypointLeftOnCar].InverseTransformPoint(position);
        RelativeWaypointPositionRightOnCar = waypointsRight[currentWaypointRightOnCar].InverseTransformPoint(position);
        relativeLWPosition = waypointsLeft[currentWaypointLeft].InverseTransformPoint(CurrentWaypointTransform.position);
        relativeRWPosition = waypointsRight[currentWaypointRight].InverseTransformPoint(CurrentWaypointTransform.position);

        float margin = carAI.CarWidth / 2f + carAI.sideMargin;
        Vector3 racingLine = waypoints[currentWaypoint].position;
        clampOffsetL = Mathf.Max(0f, waypointsLeft[currentWaypointLeft].InverseTransformPoint(racingLine).x - margin);
        clampOffsetR = Mathf.Max(0f, -waypointsRight[currentWaypointRight].InverseTransformPoint(racingLine).x - margin);
    }

    //On a closed track, the car at waypoint s is still behind the line when it did not go round the first half of the lap:
    //on the grid, or back over the line after reversing
    bool BehindStartLine(int s, int laps)
    {
        // With 100 waypoints, a car on the grid at 95 with progress 0 is behind the line; after it
        // drives round to progress 95, it is not.
        return closedTrack && s >= waypoints.Count / 2 && laps < waypoints.Count / 2;
    }

    //myDistance: what is left of the lap (of the sub-track). Position: what is left of the race, the standings key
    void UpdateRaceProgress()
    {
        float covered = Mathf.Clamp(segmentDistanceFromStart[currentWaypointS] + RelativeWaypointPositionSideways.z, 0f, lapLength);
        carAI.myDistance = lapLength - covered;
        //a car whose race ended has none left: it stays ahead of the cars still on their laps
        int lapsLeft = IRDSStatistics.totalLaps - Lap + (BehindStartLine(currentWaypointS, currentWaypointLaps) ? 1 : 0) - (raceEnded ? 1 : 0);
        float lap = lapLength, left = carAI.myDistance;
        if (currentTrack != 0)
        {
            //on a sub-track the car is as far along the main track's part it bypasses as it is along the sub-track
            //(it may switch a few metres before the sub-track's first waypoint); the lap is the main track's, its closing segment included
            IRDSManager.IRDSSubTrackData subTrack = IRDSManager.Instance.mainManager[currentTrack - 1];
            float[] main = IRDSWPManager.Instance.SegmentDistanceFromStart1;
            List<Transform> mainLine = IRDSWPManager.Instance.waypointsSerialized;
            lap = main[main.Length - 1] + (IRDSWPManager.Instance.AutoClose ? Vector3.Distance(mainLine[mainLine.Count - 1].position, mainLine[0].position) : 0f);
            float along = segmentDistanceFromStart[currentWaypointS] + RelativeWaypointPositionSideways.z;
            // With a 1000 m main lap, the branch at 400 m, the join at 600 m and a 250 m
            // sub-track, a car 125 m along has 1000 - 400 - 125 × 200 / 250 = 500 m left.
            left = lap - main[subTrack.mainTrackInitialWaypoint] - Mathf.Min(along, 0f) - Mathf.Max(along, 0f) * (main[subTrack.mainTrackEndWaypoint] - main[subTrack.mainTrackInitialWaypoint]) / lapLength;
        }
        // The key is 2 × 1000 + 500 = 2500, and lower means farther along.
        carAI.SetPosition(lapsLeft * lap + left);
    }

    //The lap progress follows the car forwards, not back nor over the line backwards
    void AdvanceLapProgress()
    {
        // With 100 waypoints, going from 40 to 45 counts; going from 2 to 97, by reversing over
        // the line, does not.
        if (currentWaypointS > currentWaypointLaps && currentWaypointS - currentWaypointLaps < waypoints.Count / 2)
            currentWaypointLaps = currentWaypointS;
    }

    //currentWaypointS went from the last waypoint to the first one
    void CrossStartLine()
    {
        //not a lap when the car comes from behind the line: from the grid, or back after reversing over it
        if (currentWaypointLaps < waypoints.Count / 2)
            return;
        currentWaypointLaps = 0;
        if (!IRDSStatistics.canRace || raceEnded)
            return;

        CompleteLap();
        // The last lap ends the race, and Lap stays at totalLaps; otherwise listeners get the
        // number of the lap now started.
        if (Lap >= IRDSStatistics.totalLaps || LastManOut())
        {
            EndRace();
        }
        else
        {
            Lap++;
            if (OnLapCompletedValue != null)
                OnLapCompletedValue(Lap);
        }
    }

    void CompleteLap()
    {
        carAI.UpdateEllapsedTime();
        if (carAI.fastestLapTime == 0f || carAI.EllapsedTime < carAI.fastestLapTime)
            carAI.fastestLapTime = carAI.EllapsedTime;
        carAI.TimerStart();
    }

    //Last man standing, by laps: the last car on the road to complete a lap is out (the car left alone on it is not)
    bool LastManOut()
    {
        if (IRDSManager.Instance.raceModes != IRDSManager.RaceModes.LastManStanding || IRDSManager.Instance.lastManStandingIsByTime)
            return false;
        int running = 0;
        foreach (IRDSCarControllerAI car in IRDSStatistics.Instance.GetAllDriversList())
        {
            if (car == carAI || car.GetEndRace())
                continue;
            // Lap is still the lap just completed, so a running car on it or behind it has not
            // completed it yet, and this car is not last.
            if (car.NavigateTWaypoints.Lap <= Lap)
                return false;
            running++;
        }
        return running > 0;
    }

    //The race ends when the time runs out: the checkpoints' countdown (the start time and the time won at the checkpoints),
    //or in the last man standing by time, lastManStandingCounterTime for completing the lap after another car completed it
    void CheckTimeLeft()
    {
        IRDSManager manager = IRDSManager.Instance;
        if (manager.raceModes == IRDSManager.RaceModes.CheckPoints)
        {
            // The time left is recomputed from raceStartTime every step rather than run down, so a
            // change to checkPointTimer applies at once.
            carAI.checkPointTimeLeft = carAI.checkPointTimer - (Time.time - carAI.raceStartTime);
            if (carAI.checkPointTimeLeft <= 0f)
                EndRace();
        }
        else if (manager.raceModes == IRDSManager.RaceModes.LastManStanding && manager.lastManStandingIsByTime)
        {
            // The counter runs down only while some car is on a later lap; otherwise it is
            // refilled.
            carAI.lastManStandingTimeLeft = Lapped() ? carAI.lastManStandingTimeLeft - Time.deltaTime : manager.lastManStandingCounterTime;
            if (carAI.lastManStandingTimeLeft <= 0f)
                EndRace();
        }
    }

    //Another car completed the lap this car is on
    bool Lapped()
    {
        foreach (IRDSCarControllerAI car in IRDSStatistics.Instance.GetAllDriversList())
            if (car.NavigateTWaypoints.Lap > Lap)
                return true;
        return false;
    }

    void EndRace()
    {
        raceEnded = true;
        carAI.SetTotalTime(Time.time - carAI.raceStartTime);
        if (OnRaceEnded != null)
            OnRaceEnded();
    }

    //The car goes the wrong way once it drove wrongWayDistance against the track, and back once it drove as much along it
    void CheckWrongWay(Vector3 position)
    {
        float along = Vector3.Dot(position - lastPosition, waypoints[currentWaypointS].forward);
        // With the clamp at 15 m, driving 20 m backwards fills the counter and sets the wrong way;
        // 15 m forwards then clears it.
        wrongWayCounter = Mathf.Clamp(wrongWayCounter - along, 0f, wrongWayDistance);
        if (!wrongWay && wrongWayCounter >= wrongWayDistance)
            SetWrongWay(true);
        else if (wrongWay && wrongWayCounter <= 0f)
            SetWrongWay(false);
    }

    void SetWrongWay(bool value)
    {
        wrongWay = value;
        if (OnWrongWay != null)
            OnWrongWay(value);
    }
}
