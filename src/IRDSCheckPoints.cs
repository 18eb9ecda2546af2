using UnityEngine;

/**
 *  <summary>
 *      This class is used to store the checkpoints data
 *  </summary>
 *
 *  <para>
 *  	Inherits from MonoBehaviour.
 *  </para>
 */

public class IRDSCheckPoints : MonoBehaviour
{
    public int myCheckPointNumber;
    public BoxCollider thisCollider;
    public GameObject checkPointModel;
    public int myCheckPointWaypoint;
    //Change the extra seconds that will be added to the countdown when a checkpoint is reached
    public float checkPointExtraTime = 25f;
}
