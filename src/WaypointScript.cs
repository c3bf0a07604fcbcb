using UnityEngine;

/// <summary>
/// On each waypoint (tagged "wp", a trigger). Its Checkpoint counts the cars through it; a car
/// entering its own active waypoint moves on to the next one, and a car driving through any other
/// waypoint the wrong way is sent back to it.
/// </summary>
public class WaypointScript : MonoBehaviour {
	public Transform wpCenter;							//Where cars aim to cross, if set
	public bool[] disallowObstacles;					//Obstacle prefabs (by index) not put here
	[HideInInspector] public Checkpoint checkpoint;		//Passes of each car

	public void SetupWaypoint(int carsNo, StartScript ss) {
		checkpoint = new Checkpoint(carsNo, ss.mh);
	}

	private void OnTriggerEnter(Collider other) {
		CarScript cs = other.transform.GetComponent(typeof(CarScript)) as CarScript;
		// A finished car has no active waypoint and takes no more part.
		if (!cs || !cs.activeWp) return;

		if (cs.activeWp == transform) {
			checkpoint.RecordPass(other.transform, cs);
			cs.SwitchToNextWaypoint();
			// The AI retargets after its turning reflexes, the player at once.
			if (cs.isAI) cs.ai.state = AiState.Switching;
			else cs.SwitchTargetToNextWaypoint();
		}
		else {
			// Forward is the waypoint's right axis, reversed in reverse mode, as on the start line.
			float dot = Vector3.Dot(other.rigidbody.velocity, transform.right);
			if (cs.reverseMode ^ (dot < 0f)) cs.SwitchToPrevWaypoint(transform);
		}
	}
}
