using UnityEngine;

//Shows the racing line on the track; IRDSPlaceCars hides it when the racing line is disabled.
public class IRDSraceLineRenderer : MonoBehaviour
{
}
