using System.Collections.Generic;
using UnityEngine;

// A small track with one sub-track, as a scene holds it, pre-processed as the editor did: an oval of about 491 m driven
// clockwise (two 120 m straights, two 40 m hairpins) and "SubTrack_1", a shortcut across the infield (two 20 m corners and
// a 40 m straight, then 30 m on the oval's second straight: 133 m) from 30 m after the start line to 60 m after the first
// hairpin, where the oval takes 216 m. (The pre-processing measures a corner over the next 5 waypoints, going round from
// the last to the first: a line that is not a loop ends on a straight.)
public static class ShortcutTrack
{
    public static readonly float[,] Pieces = { { 0, 60 }, { 180, 40 }, { 0, 120 }, { 180, 40 }, { 0, 60 } };
    public static readonly float[,] ShortcutPieces = { { 90, 20 }, { 0, 40 }, { 90, 20 }, { 0, 30 } };
    public static readonly Vector3 StartLine = Vector3.zero;
    public const int GridSlots = 4;
    public const float Branch = 30;           // metres from the start line to where the shortcut leaves
    public const int EntranceWaypoint = 8;    // the shortcut's waypoint with the player's entrance trigger, clear of the oval

    // Builds the track under root as ExampleTrack.Build does, with the sub-track in IRDSManager.mainManager[0]:
    // root/Track/SubTrack_1 holds its RacingLine, trackLimitLeft, trackLimitRight and the "myEntrance" trigger.
    public static IRDSWPManager Build(GameObject root)
    {
        IRDSWPManager wp = ExampleTrack.Circuit(root, Pieces, StartLine, GridSlots);
        Transform track = wp.transform.parent;
        List<Transform> line = ExampleTrack.Children(track.Find("RacingLine"));
        int branch = (int)System.Math.Round(Branch / (ExampleTrack.Length(Pieces) / (line.Count - 1)));

        Transform container = ExampleTrack.Child(track, "SubTrack_1").transform;
        IRDSManager.IRDSSubTrackData subTrack = new IRDSManager.IRDSSubTrackData();
        subTrack.subTrackContainer = container.gameObject;
        subTrack.racingLine = ExampleTrack.Child(container, "RacingLine");
        subTrack.trackLeftContainer = ExampleTrack.Child(container, "trackLimitLeft");
        subTrack.trackRightContainer = ExampleTrack.Child(container, "trackLimitRight");
        subTrack.waypointsSerialized = ExampleTrack.Line(subTrack.racingLine.transform, subTrack.trackLeftContainer.transform, subTrack.trackRightContainer.transform,
            ShortcutPieces, line[branch].position, ExampleTrack.Spacing, "SubWP");
        subTrack.waypointsLeftSerialized = ExampleTrack.Children(subTrack.trackLeftContainer.transform);
        subTrack.waypointsRightSerialized = ExampleTrack.Children(subTrack.trackRightContainer.transform);
        int end = 0;
        Vector3 last = subTrack.waypointsSerialized[subTrack.waypointsSerialized.Count - 1].position;
        for (int i = 0; i < line.Count; i++)
            if ((line[i].position - last).sqrMagnitude < (line[end].position - last).sqrMagnitude)
                end = i;
        subTrack.myMainTrackInitial = subTrack.myMainTrackEnd = 0;
        subTrack.mainTrackInitialWaypoint = branch;
        subTrack.mainTrackEndWaypoint = end;
        subTrack.copEntranceWP = branch;
        subTrack.myEntranceWP = EntranceWaypoint;

        // a gate across the shortcut: a player passing it is switched onto the sub-track
        Transform gate = subTrack.waypointsSerialized[EntranceWaypoint];
        BoxCollider entrance = ExampleTrack.Child(container, "myEntrance", gate.position, gate.rotation).AddComponent<BoxCollider>();
        entrance.gameObject.layer = ExampleTrack.TriggerLayer;
        entrance.isTrigger = true;
        entrance.center = new Vector3(0, 1, 0);
        entrance.size = new Vector3(2 * ExampleTrack.HalfWidth, 2, 1);
        subTrack.myEntrance = entrance;

        root.GetComponent<IRDSManager>().mainManager.Add(subTrack);
        wp.ProcessTrackData();
        return wp;
    }
}
