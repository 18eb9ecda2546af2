using UnityEngine;

/**
 *  <summary>
 *      This class store the markers data
 *  </summary>
 *
 *  <para>
 *  	Inherits from MonoBehaviour.
 *  </para>
 */
 
public class IRDSMarker : MonoBehaviour {
    public float controlPoint1;
    public float controlPoint2;
    public bool bothControlPoints = false;
    public bool bothOffsets = false;
    public Vector2 offset = Vector2.zero;
    public Vector2 offset2 = Vector2.zero;
    public int subtrackIndex = -1;
    public Quaternion backwardsDir = Quaternion.identity;
}
