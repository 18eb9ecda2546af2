using System;
using System.Collections.Generic;
using UnityEngine;

// The example's track, as a scene holds it: a closed circuit of about 1013 m, driven clockwise seen from above,
// with a hairpin, a left-hander, a fast sweeper and two medium corners, and a pit lane beside the main straight;
// pre-processed as the editor did.
public static class ExampleTrack
{
    // The racing line from the start line on, in driving order:
    // { degrees turned (+ right, - left, 0 a straight), length of the straight or radius of the corner (m) }.
    public static readonly float[,] Pieces = { { 0, 80 }, { 90, 50 }, { 0, 235 }, { 180, 15 }, { 0, 75 }, { -90, 30 }, { 0, 100 }, { 90, 100 }, { 0, 40 }, { 90, 40 }, { 0, 90 } };
    public static readonly Vector3 StartLine = new Vector3(0, 0, 130); // waypoint 0, facing +z
    public const float HalfWidth = 6, Spacing = 5;
    public const int GridSlots = 8;
    public const int TriggerLayer = 9;        // the checkpoints and the sub-track entrances: the cars' bodies enter them, not their obstacle sensors

    // The pit line, 158 m from the racing line 5 m after the last corner: an S-bend to 12 m right of the main straight,
    // the boxes along it, an S-bend back onto the racing line and 10 m on it (the pre-processing measures a corner over the next
    // 5 waypoints, going round from the last to the first: a line that is not a loop ends on a straight). A pit waypoint every PitSpacing m
    // and a pit marker every PitBox m: IRDSCarControllerAI.FindMyPitWaypointNumber puts the box of marker k on pit waypoint
    // k * PitBox / PitSpacing. The boxes are on markers FirstPitBox .. FirstPitBox + GridSlots - 1, PitOffset m right of the lane.
    public static readonly float[,] PitPieces = { { 60, 12 }, { -60, 12 }, { 0, 97.73f }, { -60, 12 }, { 60, 12 }, { 0, 10 } };
    public const float PitSpacing = 2, PitBox = 10, PitOffset = 4;
    public const int FirstPitBox = 4;

    public static float LapLength { get { return Length(Pieces); } }

    // Adds the IRDSManager to root (a top-level object at the origin) and builds under root/"Track" the IRDSWPManager ("WPManager"),
    // RacingLine, trackLimitLeft, trackLimitRight, PitLine_Track, PitMarkers, Grid (GridSlots slots) and Ground, then pre-processes
    // the track data. Call it inside Engine.Load; it returns the track's IRDSWPManager (the grid: wp.transform.parent.Find("Grid")).
    public static IRDSWPManager Build(GameObject root)
    {
        IRDSWPManager wp = Circuit(root, Pieces, StartLine, GridSlots);
        Transform track = wp.transform.parent;
        List<Transform> line = Children(track.Find("RacingLine"));
        int entrance = (int)Math.Round((LapLength - 85) / (LapLength / (line.Count - 1)));
        List<Transform> pits = Line(Child(track, "PitLine_Track").transform, null, null, PitPieces, line[entrance].position, PitSpacing, "Pit");
        Transform markers = Child(track, "PitMarkers").transform;
        float pitLength = Length(PitPieces);
        for (int k = 0; k * PitBox < pitLength; k++)
            Child(markers, "PitMarker" + k, PointAt(PitPieces, line[entrance].position, k * PitBox, out float heading, out string tag), Quaternion.Euler(0, heading, 0));
        int exit = 0;
        for (int i = 0; i < line.Count; i++)
            if ((line[i].position - pits[pits.Count - 1].position).sqrMagnitude < (line[exit].position - pits[pits.Count - 1].position).sqrMagnitude)
                exit = i;

        wp.pitsActive = true;
        wp.waypointPitsContainer = markers.gameObject;
        wp.pitEntrance1 = entrance;
        wp.pitExit1 = exit;
        wp.numsegmentsPit1 = pits.Count;
        wp.pitStopSector1 = (int)(PitBox / PitSpacing);   // the car slides into its box over the last 10 m
        wp.pitoffset1 = PitOffset;
        wp.pitMaxSpeed1 = 14;                               // m/s (50 km/h): the AI keeps to the speed it enters the lane at, the entry's corners allow about 12.5
        wp.initalPitNumber_ = FirstPitBox;
        wp.finalPitNumber_ = FirstPitBox + GridSlots - 1;
        wp.ProcessTrackData();
        return wp;
    }

    // The part every example track shares: the IRDSManager on root, and under root/"Track" the IRDSWPManager ("WPManager"),
    // the racing line (waypoints every Spacing m or less from startLine, facing +z; the last one is waypoint 0 again, the
    // navigation goes on to waypoint 1), its limits HalfWidth m to each side, a grid of slots behind the line and the ground.
    // No pits; not pre-processed yet.
    public static IRDSWPManager Circuit(GameObject root, float[,] pieces, Vector3 startLine, int gridSlots)
    {
        Transform track = Child(root.transform, "Track").transform;
        IRDSWPManager wp = Child(track, "WPManager").AddComponent<IRDSWPManager>();
        root.AddComponent<IRDSManager>().waypointsManager = wp;
        wp.pitsActive = false;
        wp.CalculateBanked = true;
        Line(Child(track, "RacingLine").transform, Child(track, "trackLimitLeft").transform, Child(track, "trackLimitRight").transform, pieces, startLine, Spacing, "WP");
        Transform grid = Child(track, "Grid").transform;
        for (int k = 0; k < gridSlots; k++)
            Child(grid, "Slot" + (k + 1), startLine + new Vector3(k % 2 == 0 ? -3 : 3, 0, -6 - 4 * k), Quaternion.identity);
        Child(track, "Ground", new Vector3(130, -0.5f, 130), Quaternion.identity).AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
        return wp;
    }

    // Waypoints every `spacing` m or less along the pieces from start (facing +z) under line, named prefix + index, tagged LFT/RGT/STR,
    // each with an IRDSSpeedLimits; limit markers HalfWidth m to each side under left and right, when given. Returns the waypoints.
    public static List<Transform> Line(Transform line, Transform left, Transform right, float[,] pieces, Vector3 start, float spacing, string prefix)
    {
        float length = Length(pieces);
        int n = (int)Math.Round(length / spacing) + 1;
        for (int i = 0; i < n; i++)
        {
            Vector3 p = PointAt(pieces, start, length * i / (n - 1), out float heading, out string tag);
            Quaternion q = Quaternion.Euler(0, heading, 0);
            GameObject waypoint = Child(line, prefix + i, p, q);
            waypoint.tag = tag;
            waypoint.AddComponent<IRDSSpeedLimits>();
            if (left != null)
            {
                Child(left, prefix + "L" + i, p - q * Vector3.right * HalfWidth, q);
                Child(right, prefix + "R" + i, p + q * Vector3.right * HalfWidth, q);
            }
        }
        return Children(line);
    }

    public static float Length(float[,] pieces)
    {
        float length = 0;
        for (int k = 0; k < pieces.GetLength(0); k++)
            length += Length(pieces, k);
        return length;
    }

    static float Length(float[,] pieces, int k)
    {
        return pieces[k, 0] == 0 ? pieces[k, 1] : pieces[k, 1] * Math.Abs(pieces[k, 0]) * Mathf.Deg2Rad;
    }

    // Position, heading (degrees, 0 = +z) and waypoint tag at distance s along the pieces from start, facing +z there.
    public static Vector3 PointAt(float[,] pieces, Vector3 start, float s, out float heading, out string tag)
    {
        Vector3 p = start;
        heading = 0;
        tag = "STR";
        for (int k = 0; k < pieces.GetLength(0); k++)
        {
            float degrees = pieces[k, 0], length = Length(pieces, k), d = Math.Min(s, length);
            tag = degrees > 0 ? "RGT" : degrees < 0 ? "LFT" : "STR";
            if (degrees == 0)
                p += Quaternion.Euler(0, heading, 0) * Vector3.forward * d;
            else
            {
                float r = degrees > 0 ? pieces[k, 1] : -pieces[k, 1]; // the corner's centre is on the right (+) or on the left (-)
                p += Quaternion.Euler(0, heading, 0) * Vector3.right * r;
                heading += degrees * d / length;
                p -= Quaternion.Euler(0, heading, 0) * Vector3.right * r;
            }
            if (s <= length)
                return p;
            s -= length;
        }
        return p;
    }

    public static List<Transform> Children(Transform parent)
    {
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
            children.Add(parent.GetChild(i));
        return children;
    }

    public static GameObject Child(Transform parent, string name)
    {
        return Child(parent, name, parent.position, parent.rotation);
    }

    public static GameObject Child(Transform parent, string name, Vector3 position, Quaternion rotation)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = position;
        go.transform.rotation = rotation;
        return go;
    }
}
