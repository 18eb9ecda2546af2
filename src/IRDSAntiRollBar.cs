using UnityEngine;

//This script handles mechanism used by car suspension system to reduce sway that occurs in the roll axis and to a smaller extent,
//in the pitch axis during hard cornering. This script uses the compression data of IRDSWheel's scripts to reduce the sway.
public class IRDSAntiRollBar : MonoBehaviour {
	

	public float coefficient = 6000;
	public IRDSWheel wheel1;
	public IRDSWheel wheel2;

	//Getter of coefficient
	public float GetCoefficient(){
		return coefficient;
	}
	
	//Setter of coefficient
	public void SetCoefficient(float Value){
		coefficient = Value;
	}

	//Add the suspension input of tire
	void FixedUpdate () {
		if(!wheel1.GetOnGround() || !wheel2.GetOnGround()) {
			wheel1.suspensionForceInput = 0;
			wheel2.suspensionForceInput = 0;
			return;
		}

		float antiRollForce = (wheel1.compression - wheel2.compression) * coefficient;

		wheel1.suspensionForceInput =  antiRollForce;
		wheel2.suspensionForceInput =  -antiRollForce;
	}

}
