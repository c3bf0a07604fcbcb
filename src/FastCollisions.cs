using UnityEngine;

/// <summary>
/// Off by default. An elbowed car's is turned on: its body then uses continuous collision detection,
/// so the shove cannot carry it through a wall, until the car is back under its top speed.
/// </summary>
public class FastCollisions : MonoBehaviour {
	private const float MIN_ON_TIME = 0.2f;				//Lets the shove take effect first
	private CarScript cs;
	private float onTime;

	private void Awake() {
		cs = GetComponent(typeof(CarScript)) as CarScript;
		enabled = false;
	}

	private void OnEnable() {
		onTime = Time.time;
		rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
	}

	private void OnDisable() {
		rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
	}

	private void FixedUpdate() {
		if (Time.time - onTime > MIN_ON_TIME && rigidbody.velocity.magnitude < cs.driver.car.topSpeed)
			enabled = false;
	}
}
