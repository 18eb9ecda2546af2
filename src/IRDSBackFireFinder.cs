using UnityEngine;

//This script handles backfire points. Replaced by IRDSPointCreator, this script will be removed in future versions.
public class IRDSBackFireFinder : MonoBehaviour {

}
