/*
 * Chase camera like BirdCamera but lower: 4 units up, distance 3 behind a smoothed heading, and 6
 * more units back along the car's right axis. FixedUpdate eases and stores the heading; LateUpdate
 * sets the speed-based field of view, position and aim, or spectates.
 */
using UnityEngine;

public class FollowCamera : CarCameraBase
{
    public float distance = 3f;
    private float prevFOV;
    [HideInInspector]
    public Vector3 prevDir = new Vector3();
    [HideInInspector]
    public Vector3 currentDir;

    void Awake()
    {
        base.Awake();
        height = 4f;
    }

    public override Vector3 GetInitialPosition()
    {
        return (target.position + Vector3.up * height - target.right * 6f);
    }

    public void FixedUpdate()
    {
        if (!isSpectating)
        {
            // Blends 3 * deltaTime toward target.right each physics step. LateUpdate reads only
            // the stored value, so the camera swings behind the car gradually on turns.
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
            float newFOV = Mathf.Lerp(30, 70, speedRatio);
            if (targetScript.timewarpOn) //distortion camera
            {
                // Timewarp aims at 80 degrees, above the normal 70 maximum, and the change is
                // still eased.
                newFOV = 80f;
            }
            newFOV = Mathf.Lerp(prevFOV, newFOV, 3f * Time.deltaTime);
            camera.fieldOfView = newFOV;

            Vector3 wpos = target.position + Vector3.up * height;
            Vector3 dpos = wpos - currentDir * distance;
            // The height is forced to wpos.y, so the vertical part of currentDir never lifts or
            // drops the camera.
            dpos.y = wpos.y;
            transform.position = dpos - target.right * 6f;

            transform.LookAt(target.position + target.right * 2f);

            if (rotateSSCameras)
            {
                // apply custom rotation on current FollowCamera according to boolean flag assigned in at SetAsTarget()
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
