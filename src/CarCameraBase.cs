/*
 * Base for the race cameras. It stays disabled from Awake until SetAsTarget attaches it to a car
 * and records the split-screen rotation. It provides default start placement and a spectate mode.
 * Subclasses override the placement methods, and in LateUpdate either follow the target or call
 * Spectate once isSpectating is set, either directly by SetSpectacle or after a delay.
 */
using UnityEngine;

public class CarCameraBase : MonoBehaviour 
{
    [HideInInspector]
    public Transform target;
    [HideInInspector]
    public CarScript targetScript;
    /// <summary>
    /// <see cref="ssRotation"/>
    /// </summary>
    protected bool rotateSSCameras; // set true only on split-screen mode.
    /// <summary>
    /// <see cref="SetAsTarget"/>
    /// </summary>
    protected float ssRotation; // rotation applied to camera in continous line, so camera rotation that is a multiple of this value is applied only once.
    protected bool isSpectating;

    public float height = 30f;
    [HideInInspector]
    public static System.Type[] CAMERA_TYPES = new System.Type[] {
		typeof(FollowCamera),
	};
    private int terrainLayerMask;
    private RaycastHit hit = new RaycastHit();
    private static float SPECTACLE_HEIGHT = 15f;
    private static float SPECTACLE_BIAS = 7.5f;

    protected void Awake ()
    {
        terrainLayerMask = 1 << LayerMask.NameToLayer("Terrain");
        // Kept disabled until SetAsTarget, so the per-frame updates never run without a target.
        enabled = false;
    }

    /// <param name="ssRot"> Split-screen screen rotation. </param>
    public void SetAsTarget(Transform t, CarScript tCS, float ssRot = 0)
    {
        Debug.Log("Cam " + name + " set as target " + t.name + " at pos " + tCS.carNumber);
        target = t;
        targetScript = tCS;
        targetScript.myCamera = transform;
        // The stored ssRot is only applied by subclasses when the mode is split-screen.
        rotateSSCameras = targetScript.start.currentConfig.multiplayerMode == MultiplayerMode.SplitScreen;
        ssRotation = ssRot;
        enabled = true;
        Debug.Log("Camera " + this);
    }

    public void SetSpectacle(bool toSpect)
    {
        if (toSpect)
        {
            Debug.Log("Setting camera to spectacle mode.");
            Vector3 dPos = target.position + Vector3.up * SPECTACLE_HEIGHT
				- Vector3.forward * SPECTACLE_BIAS;
            transform.position = dPos;
        }
        isSpectating = toSpect;
    }

    void TurnOnSpectacle()
    {
        SetSpectacle(true);
    }

    public void SetSpectacleWithDelay(float delayInSeconds)
    {
        Debug.Log("Setting camera to spectacle mode in " + delayInSeconds + " seconds.");
        // Invoke finds TurnOnSpectacle by name, so renaming that method breaks the delayed switch.
        Invoke("TurnOnSpectacle", delayInSeconds);
    }

    virtual public Vector3 GetInitialPosition()
    {
        return (target.position + Vector3.up * height);
    }

    virtual public Quaternion GetInitialRotation()
    {
        // Aims 2 units along the car's right vector and uses that vector as the camera's up.
        Vector3 dir = target.position + target.right * 2f - GetInitialPosition();
        return Quaternion.LookRotation(dir, target.right);
    }

    public void Spectate()
    {
        float rotSpeed = 20;
        // Compensates for the small scaled deltaTime when time is nearly stopped, so the orbit
        // still advances.
        if (Time.timeScale < 0.1f)
        {
            rotSpeed *= 150000;
        }

        Ray ray = new Ray(target.position,
            transform.position - target.position);
        // Keeps the camera 21 units from the car along its current bearing, or pulls it in to a
        // closer terrain hit. It then orbits about world up at rotSpeed degrees per second.
        if (Physics.Raycast(ray, out hit, 21 /* bias */, terrainLayerMask))
        {
            transform.position = hit.point;
        }
        else
        {
            transform.position = ray.GetPoint(21); // directly at distance bias
        }

        transform.RotateAround(target.position, Vector3.up, rotSpeed * Time.deltaTime);
        transform.LookAt(target.position);
    }
}
