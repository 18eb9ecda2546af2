using UnityEngine;

//This script handles the downforce of a car wing.
public class IRDSWing : MonoBehaviour {

	public float liftCoefficient = 1;

	private Rigidbody  body;

	//Downforce coefficient of the wing, on the scale of the aerodynamic resistance coefficients
	public float GetDownforceCoefficient(){
		return liftCoefficient;
	}

	//Setup references
	void Start() {
		body = transform.root.GetComponent<Rigidbody>();
	}

	//Add the downforce at the wing
	void FixedUpdate () {
		if(Time.timeScale != 0){
			var downForce = 0.5f * liftCoefficient * 1.29f * body.velocity.sqrMagnitude;
			body.AddForceAtPosition(-transform.up * downForce, transform.position);
		}
	}
}
