using UnityEngine;

//This script handles aerodynamic resistance of car.
public class IRDSAerodynamicResistance : MonoBehaviour {
	
	public Vector3 coefficients = new Vector3(3, 4, 0.5f);
	
	private float carDepth;
	private float carWidth;
	private float carHeight;	
	private Transform  myTransform;
	private Rigidbody  body;

	//Getter of coefficients
	public Vector3 GetCoefficients(){
		return coefficients;
	}
	
	//Setter of coefficients
	public void SetCoefficients(Vector3 Value){
		coefficients = Value;
	}

	//Setup references
	void Start() {
		body = GetComponent<Rigidbody>();
	}

	//Add the aerodynamic force
	void FixedUpdate () {
		if(Time.timeScale != 0){
			var dragForce = 0.5f * coefficients.z * 1.29f * body.velocity.sqrMagnitude;
			body.AddForce( -body.velocity.normalized * dragForce) ;
		}
	}
}
