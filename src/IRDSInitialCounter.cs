using System;
using UnityEngine;

/**
 *  <summary>
 *      This class is a legacy class that was used to show an initial countdown at the begining of a race, but since we have implemented a new UI system, this class is no longer used.
 *  </summary>
 *
 *  <para>
 *  	Inherits from MonoBehaviour.
 *  </para>
 *
 */
 
[Obsolete("Deprecated class, no longer used and replaced by the new UI class IRDSStatsGUI", true)]
public class IRDSInitialCounter : MonoBehaviour {
    public int initialCounterFontSize; // Keep it here for scripts referncing. Use IRDSStatsGUI.
    public Color initialCounterColor; // Keep it here for scripts referncing. Use IRDSStatsGUI.
    float proportionalSize;
    public bool initialCounter; // Keep it here for scripts referncing. Use IRDSStatsGUI.
    GUIText myGuiText;
    void Start () {
        myGuiText = GetComponent<GUIText>();
        if(initialCounter) {
            activateGUI();
            proportionalSize =  Mathf.Min(Screen.width/1000.0f , Screen.height/1000.0f);
            applyModifications();
        } else {
            deactivateGUI();
        }
    }

    /**
     * <summary>
     * Enable the class
     * </summary>
     */
    public void applyModifications() {
        applyModifications(new Vector2(0, 0));
    }

    /**
     * <summary>
     * Enable the class
     * </summary>
     * <param name ="sceneScreen"> A Vector2 with the screen resolution of the current scene</param>
     */
    public void applyModifications(Vector2 sceneScreen) {
        if(myGuiText == null)
            myGuiText = GetComponent<GUIText>();
        
        if(!Application.isPlaying) {
            proportionalSize =  Mathf.Min(sceneScreen.x/1000.0f , sceneScreen.y/1000.0f);
        } else {
            myGuiText.material.color = initialCounterColor;
        }
        
        myGuiText.fontSize = Mathf.FloorToInt(initialCounterFontSize*proportionalSize);
    }
    
    /**
     * <summary>
     * Activate the GUI.
     * </summary>
     */
    public void activateGUI() {
        if(myGuiText == null)
            myGuiText = GetComponent<GUIText>();
        
        myGuiText.enabled = true;
    }
    
    /**
     * <summary>
     * Deactivate the class.
     * </summary>
     */
    public void deactivateGUI() {
        if(myGuiText == null)
            myGuiText = GetComponent<GUIText>();
        
        myGuiText.enabled = false;
        if(!initialCounter)
        if(Application.isPlaying)
            gameObject.SetActive(false);
    }
}
