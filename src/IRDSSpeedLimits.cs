using UnityEngine;

//Speed limits of a racing line waypoint: the radius of the crest the waypoint stands on (no limit by default).
public class IRDSSpeedLimits : MonoBehaviour
{
    /// <summary>
    /// A smaller radius is a sharper crest.
    /// </summary>
    public float hillRadius = float.MaxValue;
}
