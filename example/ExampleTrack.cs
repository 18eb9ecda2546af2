using System;
using UnityEngine;

// The example's track, as a scene holds it: a closed circuit of about 1013 m, driven clockwise seen from above,
// with a hairpin, a left-hander, a fast sweeper and two medium corners; pre-processed as the editor did.
public static class ExampleTrack
{
    // The racing line from the start line on, in driving order:
    // { degrees turned (+ right, - left, 0 a straight), length of the straight or radius of the corner (m) }.
    public static readonly float[,] Pieces = { { 0, 80 }, { 90, 50 }, { 0, 235 }, { 180, 15 }, { 0, 75 }, { -90, 30 }, { 0, 100 }, { 90, 100 }, { 0, 40 }, { 90, 40 }, { 0, 90 } };
    public static readonly Vector3 StartLine = new Vector3(0, 0, 130); // waypoint 0, facing +z
    public const float HalfWidth = 6, Spacing = 5;
    public const int GridSlots = 8;

    public static float LapLength
    {
        get
        {
            float lap = 0;
            for (int k = 0; k < Pieces.GetLength(0); k++)
                lap += Length(k);
            return lap;
        }
    }

    // Adds the IRDSManager to root (a top-level object at the origin) and builds under root/"Track" the IRDSWPManager ("WPManager"),
    // RacingLine, trackLimitLeft, trackLimitRight, Grid (GridSlots slots) and Ground, then pre-processes the track data.
    // Call it inside Engine.Load; it returns the track's IRDSWPManager (the grid: wp.transform.parent.Find("Grid")).
    public static IRDSWPManager Build(GameObject root)
    {
        Transform track = Child(root.transform, "Track", Vector3.zero, Quaternion.identity).transform;
        IRDSWPManager wp = Child(track, "WPManager", Vector3.zero, Quaternion.identity).AddComponent<IRDSWPManager>();
        root.AddComponent<IRDSManager>().waypointsManager = wp;
        wp.pitsActive = false; // the pit line (a "PitLine_Track" container under track, built like the lines below) comes with the pits
        wp.CalculateBanked = true;
        Transform line = Child(track, "RacingLine", Vector3.zero, Quaternion.identity).transform;
        Transform left = Child(track, "trackLimitLeft", Vector3.zero, Quaternion.identity).transform;
        Transform right = Child(track, "trackLimitRight", Vector3.zero, Quaternion.identity).transform;
        float lap = LapLength;
        int n = (int)Math.Round(lap / Spacing) + 1; // the last waypoint closes the loop on waypoint 0, the navigation goes on to waypoint 1
        for (int i = 0; i < n; i++)
        {
            Vector3 p = PointAt(lap * i / (n - 1), out float heading, out string tag);
            Quaternion q = Quaternion.Euler(0, heading, 0);
            GameObject waypoint = Child(line, "WP" + i, p, q);
            waypoint.tag = tag;
            waypoint.AddComponent<IRDSSpeedLimits>();
            Child(left, "L" + i, p - q * Vector3.right * HalfWidth, q);
            Child(right, "R" + i, p + q * Vector3.right * HalfWidth, q);
        }
        Transform grid = Child(track, "Grid", Vector3.zero, Quaternion.identity).transform;
        for (int k = 0; k < GridSlots; k++)
            Child(grid, "Slot" + (k + 1), StartLine + new Vector3(k % 2 == 0 ? -3 : 3, 0, -6 - 4 * k), Quaternion.identity);
        Child(track, "Ground", new Vector3(130, -0.5f, 130), Quaternion.identity).AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
        wp.ProcessTrackData();
        return wp;
    }

    static float Length(int k)
    {
        return Pieces[k, 0] == 0 ? Pieces[k, 1] : Pieces[k, 1] * Math.Abs(Pieces[k, 0]) * Mathf.Deg2Rad;
    }

    // Position, heading (degrees, 0 = +z) and waypoint tag at distance s along the racing line from the start line.
    static Vector3 PointAt(float s, out float heading, out string tag)
    {
        Vector3 p = StartLine;
        heading = 0;
        tag = "STR";
        for (int k = 0; k < Pieces.GetLength(0); k++)
        {
            float degrees = Pieces[k, 0], length = Length(k), d = Math.Min(s, length);
            tag = degrees > 0 ? "RGT" : degrees < 0 ? "LFT" : "STR";
            if (degrees == 0)
                p += Quaternion.Euler(0, heading, 0) * Vector3.forward * d;
            else
            {
                float r = degrees > 0 ? Pieces[k, 1] : -Pieces[k, 1]; // the corner's centre is on the right (+) or on the left (-)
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

    static GameObject Child(Transform parent, string name, Vector3 position, Quaternion rotation)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = position;
        go.transform.rotation = rotation;
        return go;
    }
}
