/*
 * Each physics step, adds yaw torque to the car's rigidbody through IRDSCarControllInput, damping
 * spin when steering is neutral and boosting rotation toward the steer direction up to a limit.
 */
using UnityEngine;

public class IRDSDriftAssistant : MonoBehaviour
{
    public float driftAssistanFactor = 1f;
    public float maxAllowedAngularRotaionSteer = 3f;
    public float driftingMinAngle = 1f;
    public float maxAllowedAngularRotaion = 1f;
    public float minSpeed = 15f;

    private IRDSCarControllInput carInput;
    
    // Start is called before the first frame update
    void Start()
    {
        carInput = GetComponent<IRDSCarControllInput>();
    }

    void FixedUpdate()
    {
        // Assist runs only while some tire is grounded and bodyVelocity.z is at least minSpeed.
        if(!(carInput.allTiresOffGround || (carInput.bodyVelocity.z < minSpeed)))
        {
            // With no steering, yaw above a quarter of maxAllowedAngularRotaion is opposed: at
            // factor 1, yaw 0.5 exceeds 0.25, giving -0.5 torque.
            if (carInput.inputSteer == 0 && Mathf.Abs(carInput.body.angularVelocity.y) > maxAllowedAngularRotaion / 4)
            {
                carInput.body.AddTorque(Vector3.up * -carInput.body.angularVelocity.y * driftAssistanFactor, ForceMode.Acceleration);
            }
            else if (carInput.inputSteer < 0)
            {
                // Steering torque stops once yaw reaches maxAllowedAngularRotaionSteer in that
                // direction.
                if (carInput.body.angularVelocity.y > -maxAllowedAngularRotaionSteer)
                    carInput.body.AddTorque(Vector3.up * carInput.inputSteer * driftAssistanFactor, ForceMode.Acceleration);
            }
            else if (carInput.inputSteer > 0)
            {
                if (carInput.body.angularVelocity.y < maxAllowedAngularRotaionSteer)
                    carInput.body.AddTorque(Vector3.up * carInput.inputSteer * driftAssistanFactor, ForceMode.Acceleration);
            }
            
        }
    }
}
