/*
 * First-person camera that sits 0.5 along the car's right and forward vectors and looks 2 units
 * ahead along right, using the car's forward as its up. Its height is zeroed, and split-screen
 * rotation is applied on top.
 */
using UnityEngine;

public class DriverCamera : CarCameraBase {

	void Awake()
	{
        base.Awake();
		height = 0.0f;
	}

	public override Vector3 GetInitialPosition () 
	{
		return (target.position + target.right * 0.5f + target.forward * 0.5f);
	}
	
	public void LateUpdate()
	{
		if(!isSpectating)
		{
            transform.position = target.position + target.right * 0.5f + target.forward * 0.5f;

			transform.LookAt (target.position + target.right * 2f + target.forward * 0.5f, target.forward);
			
			if (rotateSSCameras)
			{
                // apply custom rotation on current DriverCamera
                transform.Rotate(Vector3.forward, ssRotation);
			}
		}
		else
		{
			// camera pan around car
			Spectate();
		}
    }
}
