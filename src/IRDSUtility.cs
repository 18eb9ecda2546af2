using System.Collections.Generic;
using UnityEngine;

public static class IRDSUtility
{
    //Index of the waypoint nearest to the transform.
    public static int GetNearestWayppoint(List<Transform> waypoints, Transform t)
    {
        // The search itself is IRDSWPManager's; this only forwards to it, passing false.
        return IRDSWPManager.GetNearWaytpointTrackLimit(t, waypoints, false);
    }
}
