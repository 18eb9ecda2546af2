using UnityEngine;

//An obstacle seen by the AI, with where it stands from the car and how it is grouped with the obstacles beside it.
public struct IRDSobstaclesInRange
{
    public IRDSObstacle vars;
    public Vector3 obstacleDistance;
    public float distanceWeight;
    public float sideWeight;
    public float width;
    public float depth;
    public bool coll;
    public bool inFront;
    public bool inLeft;
    public bool inRight;
    public bool freeSpaceOnLeft;
    public bool freeSpaceOnRight;
    public int obstacleToLeftIndex;
    public int obstacleToRightIndex;
    public float leftMostObstacleDinstance;
    public float rightMostObstacleDinstance;
    public int waypointIndex;
}
