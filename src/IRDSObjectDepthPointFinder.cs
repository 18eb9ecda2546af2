using UnityEngine;

//This script handles Depth Point Finder object. replaced by IRDSWheelContactPoints, this script will be removed in future versions.
public class IRDSObjectDepthPointFinder : MonoBehaviour {

}
