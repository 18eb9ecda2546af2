/*
 * Holds per-car inspector data: logo textures, a tire-settings flag and a selection index.
 */
using UnityEngine;

public class IRDSCarSetup : MonoBehaviour
{
	
	public Texture2D[] logos;
	public bool individualTireSettings = false;
	public int selection;
	
}
