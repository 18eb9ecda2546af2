using System.Collections.Generic;
using UnityEngine;

//Where the car is on the track: its waypoints, its laps and its race end.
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

    public int currentWaypoint;
    public int currentWaypointS;
    public int currentWaypointB;
    public int currentWaypointPit;
    public int currentWaypointLaps;
    public int previousWaypointSteer;
    public int previousWaypoint;
    public int currentWaypointLeft;
    public int currentWaypointRight;
    public int currentWaypointLeftOnCar;
    public int currentWaypointRightOnCar;
    public int currentTrack;

    public List<Transform> waypoints;
    public List<Transform> waypointsLeft;
    public List<Transform> waypointsRight;
    public float[] radius;
    public float[] radiusHill;
    public float[] bankedAngle;
    public int[] managerCurrentWaypointLeft;
    public int[] managerCurrentWaypointRight;

    public Vector3 RelativeWaypointPosition;
    public Vector3 RelativeWaypointPositionSideways;
    public Vector3 RelativeWaypointPositionLeftOnCar;
    public Vector3 RelativeWaypointPositionRightOnCar;
    public Vector3 relativeLWPosition;
    public Vector3 relativeRWPosition;
    public float clampOffsetL;
    public float clampOffsetR;

    public bool onPits;
    public bool GoPits { get; set; }
    public int Lap { get; private set; }
    public float lapCounterWidth;
    public SubTrackChooseModes subTrackChoosedMode = SubTrackChooseModes.Fastest;
    public List<int> nextTrackPath = new List<int>();
    public Transform CurrentWaypointTransform;

    public void Initialize()
    {
    }

    public void SwitchTrack(int track, bool flag, int waypointIndex)
    {
    }

    public float GetWaypointDistance(int index)
    {
        return 0;
    }
}
