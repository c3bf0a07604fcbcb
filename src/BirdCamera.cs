/*
 * Overhead chase camera that sits height above the car, distance behind a smoothed heading and 2
 * more units back along the car's right axis. It widens its field of view with speed. FixedUpdate
 * eases and stores prevDir toward target.right; LateUpdate places and aims the camera from it, or
 * calls Spectate while spectating.
 */
using UnityEngine;

public class BirdCamera : CarCameraBase {
    private float distance = 4f;
    private float prevFOV;
    [HideInInspector]
    public Vector3 prevDir = new Vector3();
    [HideInInspector]
    public Vector3 currentDir;

    public override Vector3 GetInitialPosition()
    {
        return (target.position + Vector3.up * height - target.right * 2f);
    }

    public void FixedUpdate()
    {
        if (!isSpectating)
        {
            // Eases toward target.right at rate 3 per second and stores the result, so the heading
            // used for placement lags behind turns.
            currentDir = Vector3.Lerp(prevDir, target.right, 3f * Time.deltaTime);
            prevDir = currentDir;
        }
    }

    public void LateUpdate()
    {

        if (!isSpectating)
        {
            prevFOV = camera.fieldOfView;

            // tweak camera FOV according to speed, but don't go beyond [30,70]
            float speedRatio = Mathf.Clamp01(target.rigidbody.velocity.magnitude / 20f);
            // Speed 10 gives ratio 0.5 and a goal of 50 degrees. The current field of view moves
            // only 3 * deltaTime of the way toward that goal each frame.
            float newFOV = Mathf.Lerp(30, 70, speedRatio);
            if (targetScript.timewarpOn) //distortion camera
            {
                newFOV = 80f;
            }
            newFOV = Mathf.Lerp(prevFOV, newFOV, 3f * Time.deltaTime);
            camera.fieldOfView = newFOV;

            // Recomputed each frame from the stored prevDir at a slower rate, without writing
            // back.
            currentDir = Vector3.Lerp(prevDir, target.right, Time.deltaTime);

            Vector3 wpos = target.position + Vector3.up * height;
            Vector3 dpos = wpos - currentDir * distance;
            dpos.y = wpos.y;
            transform.position = dpos - target.right * 2f;

            transform.LookAt(target.position + target.right * 2f);

            if (rotateSSCameras)
            {
                // apply custom rotation on current BirdCamera according to boolean flag assigned in at SetAsTarget()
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
