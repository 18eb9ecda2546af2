using UnityEngine;

//The editor tool that places the IRDSMarkers of the racing line, track limits and pit line.
public class IRDSPlaceMarkers : MonoBehaviour
{
}
