/*
 * Drives a computer-controlled car as a small state machine. FixedUpdate runs CheckStateChange
 * each physics step until the state is Stopped. That method updates counters in stateAccs and
 * compares them with stateDelays and stateLength. It then either steers toward cs.currentTarget or
 * switches into passing, reversing or finishing. steer and throttle are written here and exposed
 * for other code to read. SetupAi has to run before the first physics step, because the state
 * logic reads cs and driver.
 */
using UnityEngine;

public enum AiState
{
    Finished = 0,
	Driving = 1, 
	Waiting = 2,
	Starting = 3,
	Switching = 4,
	Passing = 5,
	Retracting = 6,
	Finishing = 7,
    Stopped = 8,
}

public class AiScript : MonoBehaviour {
    private const int CAR_LAYER_MASK = 1 << 8;
    private const int COLL_LAYER_MASK = 1 << 9;
    private const int OBS_LAYER_MASK = 1 << 15;
    private const int CARCOLL_LAYER_MASK = CAR_LAYER_MASK | COLL_LAYER_MASK;
    private const int CAROBS_LAYER_MASK = CAR_LAYER_MASK | OBS_LAYER_MASK;
    private static int OBS_LAYER = LayerMask.NameToLayer("Obstacle");
    private const float FRONT_CHECK_LENGTH = 2f;
    private const float FRONT_PASS_OBS_CHECK_LENGTH = 12.5f;
    private const float FRONT_PASS_CAR_CHECK_LENGTH = 2.5f;
    private float rotAng = 0.65f;
    private static int AI_INTERVAL = 10;
    private const float RETRACT_TEST_MAX_SPEED = 1.5f;

    [HideInInspector]
    public float steer;
    [HideInInspector]
    public float throttle;
    [HideInInspector]
    public float targetAngle;
    private CarScript cs;
    private Driver driver;

    public AiState state = AiState.Driving;
    [System.NonSerialized]
    [HideInInspector]
    public int[] stateAccs = new int[5];
    [HideInInspector]
    private int[] stateDelays = new int[] {
		4,
		24,
		2,
		5,
		5,
	};
    [HideInInspector]
    private int[] stateLength = new int[] {
		50,
		54,
		3,
		100,
		100,
	};
    /// <summary>
    /// Closest side distance to a car seen in the current run of hits. Infinity means no run is in
    /// progress, so the first car hit always counts.
    /// </summary>
    private float passDistance = Mathf.Infinity;
    private Transform passed;
    private RaycastHit hit = new RaycastHit();

    public void SetupAi(CarScript carScript)
    {
        cs = carScript;
        driver = cs.driver;
        throttle = driver.car.maxThrottle;
        // rotAng is scaled in place, so calling SetupAi twice compounds the factor; for example,
        // turningSkill 0.8 gives 0.65 * 0.8 = 0.52.
        rotAng *= driver.turningSkill;

        // The switching and starting wait times come from the driver and replace the defaults 2
        // and 5.
        stateDelays[2] = driver.turningReflexes;
        stateDelays[4] = driver.startReflexes;
    }

    private void CheckStateChange()
    {
		// Counter 0 grows while the car is Driving below speed 1.5, Finished or Retracting, and
		// any other step resets it. Only an unbroken run of 4 slow driving steps reaches the
		// reverse threshold.
		if(
			(
				state == AiState.Driving
				&& rigidbody.velocity.magnitude < RETRACT_TEST_MAX_SPEED
			)
			|| state == AiState.Finished
			|| state == AiState.Retracting	// counts the retract's length
		)
		{
			stateAccs[0]++;
		}
		else
		{
			stateAccs[0] = 0;
		}

		if(state == AiState.Driving)
		{
			Vector3 checkposition = transform.position + transform.forward.normalized * 0.3f;
			// The probe is cast along transform.right for up to 12.5 units against cars and
			// obstacles, and only above speed 3.
			if(
				rigidbody.velocity.magnitude > 3f // keeps endless retracts at start from beginning
				&& Physics.Raycast(checkposition, transform.right, out hit, FRONT_PASS_OBS_CHECK_LENGTH, CAROBS_LAYER_MASK) // Raycast right for cars and obstacles

			)
			{
				if (hit.transform.gameObject.layer == OBS_LAYER)
				{
					// A heavy obstacle sets the pass counter straight to its threshold, so the
					// Driving case below calls Pass in this same call. Non-heavy obstacles leave
					// both counter and distance unchanged.
					if (hit.transform.tag == "heavy")
					{
						stateAccs[1] = stateDelays[1]; //means retract next update step
					}
				}
				else if (hit.distance < FRONT_PASS_CAR_CHECK_LENGTH
						 && hit.distance < passDistance * 1.1f)
				{
					passDistance = hit.distance;
					stateAccs[1]++;
				}

			}
			else
			{
				// A miss, or speed of 3 or less, ends the run and clears the pass counter.
				passDistance = Mathf.Infinity;
				stateAccs[1] = 0;
			}
		}

		switch(state)
		{
			// Branches are checked in the order pass, reverse, finish, then steer to target, so
			// only one of them happens per step.
			case AiState.Driving:
				if(stateAccs[1] >= stateDelays[1])
				{
					// hit still holds the raycast result from above, which can be a heavy obstacle
					// as well as a car.
					passed = hit.transform;
					Pass();
				}
				else if(stateAccs[0] >= stateDelays[0])
				{
					// If Retract finds nothing in front, the state stays Driving and Retract is
					// tried again on every following slow step.
					Retract();
				}
				else if(stateAccs[3] >= stateDelays[3])
				{
					state = AiState.Finishing;
				}
				else
				{
					UpdateWithTargetPosition(cs.currentTarget);
				}
			break;
		
			case AiState.Waiting:
				// Currently not using
			break;
			
			case AiState.Starting:
				// stateAccs[4] is not reset on leaving Starting.
				stateAccs[4]++;
				if(stateAccs[4] >= stateDelays[4])
				{
					cs.disengaged = false;
					state = AiState.Driving;
				}
			break;
		
			case AiState.Switching:
				stateAccs[2]++;
				if(stateAccs[2] >= stateDelays[2])
				{
					stateAccs[2] = 0;
					state = AiState.Driving;
					stateAccs[0] = 0;
					cs.SwitchTargetToNextWaypoint();
				}
			break;
		
			case AiState.Passing:
				// The count carries on from the value that triggered the pass (24 by default), so
				// a pass takes 30 more steps to reach 54, or ends sooner once speed drops below 5.
				// Meanwhile steer keeps Pass's value, because target steering is skipped.
				stateAccs[1]++;
				if(rigidbody.velocity.magnitude < 5 || stateAccs[1] >= stateLength[1])
				{
					Debug.Log("["+transform.name+"] PASS: finished (or interrupted). sAccs="+stateAccs[1]+" sLen="+stateLength[1]);
					state = AiState.Driving;
					stateAccs[1] = 0;
				}
			break;
		
			case AiState.Retracting:
				// Counter 0 keeps counting from the stuck threshold during Retracting, so
				// reversing lasts until it reaches 50.
				if(stateAccs[0] >= stateLength[0])
				{
					state = AiState.Driving;
					stateAccs[0] = 0;
					steer = 0; //added to fix bug where kart would drive barely backwards aligned with target
					throttle = driver.car.maxThrottle;
				}
			break;
		
			case AiState.Finishing:
				// A random steer is chosen only while counter 3 is still 0. Throttle then drops
				// 0.02 per step, reaching about 0.01 from 0.99 after 49 steps. At 100 steps the
				// car is disengaged and Stopped, which FixedUpdate no longer processes.
				if(stateAccs[3] == 0)
				{
					steer = Random.Range(-0.5f, 0.5f);
				}
				if(throttle > 0.02f)
				{
					throttle -= 0.02f;
				}
				stateAccs[3]++;
				if(stateAccs[3] >= stateLength[3])
				{
					throttle = 0;
					cs.disengaged = true;
					state = AiState.Stopped;
				}
			break;
		}
		
    }

    private void FixedUpdate()
    {
        if (state != AiState.Stopped)
        {
            CheckStateChange();
        }
    }

    /// <summary>
    /// Casts two rays along transform.right from points 0.35 either side along transform.up. A
    /// collider-layer hit within 2 flips steer to full opposite lock; otherwise a car or obstacle
    /// within 1 gives a slight opposite steer. Either way throttle goes to -1 and the state becomes
    /// Retracting. Mathf.Sign(0) is 1, so a centred wheel turns to -1 or -0.1.
    /// </summary>
    private void Retract()
    {
		Vector3 front = transform.position + transform.forward.normalized * 0.2f;
		Vector3 frontTop = front + transform.up.normalized * 0.35f;
		Vector3 frontBottom = front - transform.up.normalized * 0.35f;
		bool barFront = false;
		bool carFront = false;
		
		barFront = Physics.Raycast(frontTop, transform.right, FRONT_CHECK_LENGTH, COLL_LAYER_MASK) //raycast perpendicular to car front of collider layermask
					|| Physics.Raycast(frontBottom, transform.right, FRONT_CHECK_LENGTH, COLL_LAYER_MASK);

        if (!barFront)
        {
            carFront = Physics.Raycast(frontTop, transform.right, 1f, CAROBS_LAYER_MASK) // if nothing towards colldier layermask, raycast mini towards carobs layermask
							|| Physics.Raycast(frontBottom, transform.right, 1f, CAROBS_LAYER_MASK);
        }
				
		if(barFront || carFront)
		{
			if(barFront)
			{
				steer = -1f * Mathf.Sign(steer);
			}
			else
			{
				steer = -0.1f * Mathf.Sign(steer);
			}
			throttle = -1f;
			state = AiState.Retracting;
		}
	}

	/// <summary>
	/// A pass starts only when |steer| is below 0.2 and the side lane is clear. Otherwise nothing
	/// changes, and Driving calls Pass again each step while the counter stays at its threshold.
	/// </summary>
	private void Pass()
	{
		Vector3 front = transform.position + transform.forward.normalized * 0.3f;
        //skip car ahead
		if(Mathf.Abs(steer) < 0.2f)
		{
			float diff = Vector3.Dot(transform.position - passed.position, transform.up);
			// The sign of diff picks the side: this car's side of the passed one's centre. Steering
			// only turns that way if the 1.75 lane check along that side is clear.
			if(!Physics.Raycast(front, Mathf.Sign(diff) * transform.up, 1.75f, CARCOLL_LAYER_MASK)) // only check in direction of car target lane
			{
				steer = 0.3f * Mathf.Sign(diff);
				state = AiState.Passing;
			}
		}
	}

    /// <summary>
    /// Converts the target into local space and takes its angle in the local x-y plane. Beyond 15
    /// degrees either way, steer is full lock at ±1; otherwise it is angle/15 clamped to ±rotAng.
    /// For example, 9 degrees gives 0.6, while 12 degrees gives 0.8, which rotAng 0.65 cuts to
    /// 0.65.
    /// </summary>
    private void UpdateWithTargetPosition(Vector3 target)
    {
        Vector3 dir = transform.InverseTransformPoint(target);
        targetAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        float angOffMax = 15f;
        if (Mathf.Abs(targetAngle) > angOffMax)
        {
            targetAngle = 1 * Mathf.Sign(targetAngle);
        }
        else
        {
            targetAngle /= angOffMax;
            targetAngle = Mathf.Clamp(targetAngle, -rotAng, rotAng);
        }
        steer = targetAngle;
    }
}
