using System.Collections.Generic;
using UnityEngine;

// What the example's race scene holds for the race modes beyond a circuit race, as a scene would hold it:
// checkpoints across the track (CheckPoints, SpeedTrap), the flag (CaptureTheFlag), the cop cars, the rolling start's grid,
// and the open track of a sprint (AutoClose off, the grid after the start line: the race ends at the last waypoint).
public static class RaceModeScene
{
    public static readonly float[] CheckPoints = { 40, 275, 610, 840 };   // metres from the start line, one on each straight

    // Call from RaceScene.Build, inside Engine.Load, with the scene's track, race settings and IRDSPlaceCars.
    public static void Add(IRDSWPManager wp, IRDSLevelLoadVariables race, RaceSettings settings, IRDSPlaceCars placeCars)
    {
        Transform track = wp.transform.parent;
        if (settings.raceMode == IRDSManager.RaceModes.CheckPoints || settings.raceMode == IRDSManager.RaceModes.SpeedTrap)
            AddCheckPoints(wp);
        if (settings.raceMode == IRDSManager.RaceModes.CaptureTheFlag)
            race.flag = Flag();
        if (settings.cops > 0)
        {
            race.activateCopMode = true;
            race.numberOfCops = settings.cops;                             // the first AI cars placed
            GameObject cop = ExampleCar.Build(settings.arcade);
            cop.name = "PoliceCar";
            race.copsForRace = new[] { cop };
        }
        if (settings.rollingStart)
        {
            race.raceStartType = IRDSLevelLoadVariables.RaceStartType.Rolling;
            Transform grid = new GameObject("RollingGrid").transform;
            grid.parent = track;
            for (int k = 0; k < ExampleTrack.GridSlots; k++)              // on the last straight, 62 to 90 m before the line
                Slot(grid, k + 1, ExampleTrack.StartLine + new Vector3(k % 2 == 0 ? -3 : 3, 0, -62 - 4 * k));
            placeCars.gridPositionsCarsRollingStart = grid;
        }
        if (settings.openTrack)
        {
            wp.AutoClose = false;
            Transform grid = track.Find("Grid");
            for (int k = 0; k < grid.childCount; k++)                      // after the start line: the track's end is the line
                grid.GetChild(k).position += new Vector3(0, 0, 40);
        }
    }

    static void Slot(Transform grid, int number, Vector3 position)
    {
        Transform slot = new GameObject("Slot" + number).transform;
        slot.parent = grid;
        slot.position = position;
    }

    // Checkpoints across the track at racing-line waypoints, in driving order, listed on the IRDSWPManager as the editor lists them;
    // each a trigger box on the track's trigger layer (the wheels' rays pass through it) named as IRDSCarControllerAI looks for it.
    static void AddCheckPoints(IRDSWPManager wp)
    {
        Transform container = new GameObject("CheckPoints").transform;
        container.parent = wp.transform.parent;
        wp.checkPointsContainer = container.gameObject;
        int n = wp.waypointsSerialized.Count;
        for (int k = 0; k < CheckPoints.Length; k++)
        {
            int i = (int)(CheckPoints[k] / ExampleTrack.LapLength * (n - 1));
            GameObject go = new GameObject("CheckPoint" + k);
            go.layer = ExampleTrack.TriggerLayer;
            go.transform.parent = container;
            go.transform.position = wp.waypointsSerialized[i].position;
            go.transform.rotation = wp.waypointsSerialized[i].rotation;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0, 1.5f, 0);
            box.size = new Vector3(2 * ExampleTrack.HalfWidth + 4, 3, 1);
            IRDSCheckPoints checkPoint = go.AddComponent<IRDSCheckPoints>();
            checkPoint.myCheckPointNumber = k;
            checkPoint.myCheckPointWaypoint = i;
            checkPoint.thisCollider = box;
            wp.checkPoints.Add(checkPoint);
        }
    }

    // The flag prefab, kept under an inactive holder (out of play, as a prefab is); IRDSPlaceCars places its instance at
    // flagInitialWaypoint. A car picks it up when it touches the flag's trigger with its centre within a car width of the flag
    // (OnTriggerEnter): the trigger lies across the racing line 2.5 m past the flag, where a car's front reaches as its centre passes it.
    static GameObject Flag()
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject flag = new GameObject("Flag");
        flag.tag = "flag";
        flag.layer = 2;
        flag.transform.parent = prefabs.transform;
        BoxCollider box = flag.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0, 0.5f, 2.5f);
        box.size = new Vector3(4, 1, 0.5f);
        return flag;
    }
}

// Prints what the race modes do, as a HUD would show it, read each frame from the cars: the checkpoints passed and the time
// they add, the speed-trap points, the flag changing hands, the cops' targets, brake checks and contacts, and before a rolling
// start the cars' speeds. The start adds it to the scene.
public class RaceModeWatch : MonoBehaviour
{
    public System.IO.TextWriter output;
    readonly Dictionary<IRDSCarControllerAI, string> shown = new Dictionary<IRDSCarControllerAI, string>();
    readonly Dictionary<IRDSCarControllerAI, bool> braking = new Dictionary<IRDSCarControllerAI, bool>();
    IRDSCarControllerAI carrier;
    float nextSpeeds;

    void Update()
    {
        IRDSManager manager = IRDSManager.Instance;
        foreach (IRDSCarControllerAI car in manager.OpponentsVar)
        {
            if (car.GetComponent<RaceModeContacts>() == null)
                car.gameObject.AddComponent<RaceModeContacts>().watch = this;
            string key = "", text = "", old;                               // printed when the key changes
            if (manager.raceModes == IRDSManager.RaceModes.CheckPoints && car.checkPointTimer > manager.checkPointStartTime)
                text = "passes a checkpoint: " + (key = car.checkPointTimer.ToString("0")) + " s on its clock";
            else if (manager.raceModes == IRDSManager.RaceModes.SpeedTrap && car.speedTrapPoints > 0)
                text = "passes a speed trap at " + (car.GetCarSpeed() * 3.6f).ToString("0") + " km/h: " + (key = car.speedTrapPoints.ToString("0")) + " points";
            else if (car.copMode && car.copCurrentTarget != null)
                text = "(cop) chases " + (key = car.copCurrentTarget.GetDriverName()) + (car.GetCarInputs().activatePoliceSiren ? ", siren on" : "");
            if (key != "" && (!shown.TryGetValue(car, out old) || old != key))
            {
                Print(car.GetDriverName() + " " + text);
                shown[car] = key;
            }
            if (car.haveTheFlag && car != carrier)
            {
                Print(car.GetDriverName() + (carrier == null ? " picks up the flag" : " takes the flag from " + carrier.GetDriverName()));
                carrier = car;
            }
            bool was;
            bool brakes = car.copMode && car.copHitBrakes;
            if (brakes && !(braking.TryGetValue(car, out was) && was))
                Print(car.GetDriverName() + " (cop) brakes hard in front of " + (car.copCurrentTarget != null ? car.copCurrentTarget.GetDriverName() : "its target"));
            braking[car] = brakes;
        }
        if (!IRDSStatistics.canRace && manager.OpponentsVar.Count > 0 && manager.OpponentsVar[0].rollingStart && Time.time >= nextSpeeds)
        {
            nextSpeeds = Time.time + 1;
            string speeds = "";
            foreach (IRDSCarControllerAI car in manager.OpponentsVar)
                speeds += "  " + car.GetDriverName() + " " + (car.GetCarSpeed() * 3.6f).ToString("0") + " km/h";
            output.WriteLine("  rolling start:" + speeds);
        }
    }

    public void Print(string line)
    {
        output.WriteLine(Extensions.TimeFormat(Time.time - IRDSStatistics.raceStartTime) + "  " + line);
    }

    // How a car's race ended, when not by completing its laps: its checkpoints' clock ran out, or it is out of a last man standing
    public static string RaceEnd(IRDSCarControllerAI car)
    {
        if (IRDSManager.Instance.raceModes == IRDSManager.RaceModes.CheckPoints && car.checkPointTimeLeft <= 0)
            return " runs out of time";
        if (IRDSManager.Instance.raceModes == IRDSManager.RaceModes.LastManStanding && !car.enabled)
            return " is out on lap " + car.NavigateTWaypoints.Lap + " and stops";
        return null;
    }

    // The race mode's result beside the standings: the points, the clocks, the flag, the last man standing
    public static void PrintResult(IRDSStatistics statistics, System.IO.TextWriter output)
    {
        foreach (IRDSCarControllerAI car in statistics.GetAllDrivers())
        {
            switch (IRDSManager.Instance.raceModes)
            {
                case IRDSManager.RaceModes.SpeedTrap: output.WriteLine("  " + car.GetDriverName() + ": " + car.speedTrapPoints.ToString("0") + " points"); break;
                case IRDSManager.RaceModes.CheckPoints: output.WriteLine("  " + car.GetDriverName() + ": " + car.checkPointTimer.ToString("0") + " s on its clock"); break;
                case IRDSManager.RaceModes.CaptureTheFlag: if (car.haveTheFlag) output.WriteLine("  " + car.GetDriverName() + " has the flag"); break;
                case IRDSManager.RaceModes.LastManStanding: if (car.enabled) output.WriteLine("  " + car.GetDriverName() + " is the last man standing"); break;
            }
        }
    }
}

// On each car, for RaceModeWatch: a contact between a cop and its target, or with the flag's carrier.
public class RaceModeContacts : MonoBehaviour
{
    public RaceModeWatch watch;

    void OnCollisionEnter(Collision hit)
    {
        IRDSCarControllerAI me = GetComponent<IRDSCarControllerAI>(), other = hit.contacts[0].otherCollider.transform.root.GetComponent<IRDSCarControllerAI>();
        if (other != null && (me.haveTheFlag || other.copMode && other.copCurrentTarget == me))
            watch.Print(other.GetDriverName() + " and " + me.GetDriverName() + (me.haveTheFlag ? " (the flag's carrier)" : " (its target)") + " touch at "
                + (hit.relativeVelocity.magnitude * 3.6f).ToString("0") + " km/h");
    }
}
