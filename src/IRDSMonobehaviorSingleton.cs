using UnityEngine;

/**
 *  <summary>
 *      This class is a MonoBehaviour singleton. This must be the child class of another monobehaviour class.
 *  </summary>
 *
 *  <para>
 *      This component is a generic component that can be inherit by any other custom scripts if they need to be singletons. 
 *      You only need to pass a child class that inherit from MonoBehaviour to IRDSGenericSingleton class.
 *      Child scripts that override Awake() should assign _instance themselves.
 *  </para>
 * 
 * <example>
 *      For example:
 *      <code>
 *      /// Create a child class that inherit from IRDSMonoSingleton
 *      public class SC_LevelLoadVariables : IRDSMonoSingleton <SC_LevelLoadVariables> {
 *          //Use Awake instead.
 *          protected override void Awake ()
 *          {    
 *              if (SC_LevelLoadVariables._instance == null)            
 *                  SC_LevelLoadVariables._instance = this;
 *                  
 *               //other stuff here
 *          }
 *      </code>
 *      
 *      <code> 
 *          //call it on other scripts like this
 *          SC_LevelLoadVariables.Instance.variableOrMethod
 *      </code>
 * </example>
 *
 *  <para>
 *  	Inherits from MonoBehaviour.
 *  </para>
 *
 *  <seealso cref="IRDSLevelLoadVariables"/>
 */
 

public class IRDSMonobehaviorSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /**
     *  <summary>
     *      This is the singleton instance of T script
     *  </summary>
     */
    protected static T _instance;

    private static bool AplicationQuit = false;

    public static T Instance
    {
        get
        {
            // After shutdown begins, callers get null rather than a scene search for an object
            // that may already be destroyed.
            if (AplicationQuit)
                return default(T);
            // Covers access before Awake has run; Unity's == also treats a destroyed instance as
            // null, so it gets looked up again.
            if (_instance == null)
                _instance = FindObjectOfType<T>();
            return _instance;
        }
    }

    protected virtual void Awake() 
    {
        // A second copy, such as one from a reloaded scene, destroys its own GameObject and leaves
        // the first instance in place.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this as T;
        DontDestroyOnLoad(gameObject);    
    }

    public void OnApplicationQuit()
    {
        AplicationQuit = true;
    }
}
