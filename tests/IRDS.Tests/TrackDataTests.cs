using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class TrackDataTests
{
    [Fact]
    public void PreProcessedTrackDataMatchesTheBuiltTrack()
    {
        // Reset first, or the statics compared with Assert.Same below could still hold arrays from
        // an earlier load.
        Engine.Reset();
        IRDSWPManager wp = null;
        // Console output is captured so it can be searched for the pre-processed message.
        TextWriter output = Console.Out, error = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        try
        {
            Engine.Load(() => wp = ExampleTrack.Build(new GameObject("IRDS")));
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }

        // Awake accepted the data and filled the statics
        Assert.DoesNotContain("pre-processed", log.ToString());
        Assert.False(wp.dataNotProcessed);
        // The static must be the instance's own array, not an equal copy.
        Assert.Same(wp.radius1, IRDSWPManager.radius);
        Assert.Same(wp.SegmentDistanceFromStart1, IRDSWPManager.SegmentDistanceFromStart);

        List<Transform> w = wp.waypointsSerialized;
        int n = w.Count;
        foreach (Array a in new Array[] { wp.SegmentDistanceFromStart1, wp.radius1, wp.radiusHill1, wp.bankedAngle1, wp.currentWaypointLeft1, wp.currentWaypointRight1 })
            Assert.Equal(n, a.Length);
        // the last waypoint is waypoint 0 again: the lap, less the ~0.35 m the waypoints' chords cut off the corners
        Assert.InRange(wp.SegmentDistanceFromStart1[n - 1], ExampleTrack.LapLength - 0.5f, ExampleTrack.LapLength);

        // corners in driving order, one run of LFT/RGT waypoints each
        List<float> corners = new List<float>();
        for (int k = 0; k < ExampleTrack.Pieces.GetLength(0); k++)
            if (ExampleTrack.Pieces[k, 0] != 0)
                corners.Add(ExampleTrack.Pieces[k, 1]);
        int corner = -1;
        // Starts at 1 because each waypoint's tag is compared with the one before it.
        for (int i = 1; i < n; i++)
        {
            string tag = w[i].tag;
            // Two same-direction corners with no straight between them would count as one.
            if (tag != "STR" && tag != w[i - 1].tag)
                corner++;
            bool ahead = true; // the radius at a waypoint is measured over the next 5 segments
            // Only waypoints whose next 5 share their tag are checked; % n wraps past the last
            // waypoint.
            for (int k = 1; k <= 5; k++)
                ahead &= w[(i + k) % n].tag == tag;
            if (ahead && tag == "STR")
                Assert.True(wp.radius1[i] > 1000, "straight at " + i + ": " + wp.radius1[i]);
            else if (ahead)
                Assert.InRange(wp.radius1[i], corners[corner] * 0.95f, corners[corner] * 1.05f);
        }
        Assert.Equal(corners.Count - 1, corner);

        // the limit markers beside each waypoint, on the flat track no banking
        for (int i = 0; i < n; i++)
        {
            // In the waypoint's own frame each marker sits at x = ±HalfWidth, z = 0: square
            // across, neither ahead nor behind.
            Vector3 l = w[i].InverseTransformPoint(wp.waypointsLeftSerialized[wp.currentWaypointLeft1[i]].position);
            Vector3 r = w[i].InverseTransformPoint(wp.waypointsRightSerialized[wp.currentWaypointRight1[i]].position);
            Assert.True(Math.Abs(l.x + ExampleTrack.HalfWidth) < 0.01f && Math.Abs(l.z) < 0.01f, "left of " + i + ": " + l);
            Assert.True(Math.Abs(r.x - ExampleTrack.HalfWidth) < 0.01f && Math.Abs(r.z) < 0.01f, "right of " + i + ": " + r);
            Assert.InRange(wp.bankedAngle1[i], -0.01f, 0.01f);
        }
    }
}
