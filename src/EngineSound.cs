using UnityEngine;

/// <summary>The car's engine note: deeper for heavier brands, its pitch rising with speed.</summary>
public class EngineSound : MonoBehaviour {
	public AudioSource FAudio;							//Engine loop, started by CarScript
	private float idlePitch = 1f;
	private float topSpeed = 1f;

	public void SetEngineSound(CarBrand brand) {
		topSpeed = Car.TOP_SPEED[(int)brand];
		// From 1.2 for a weightless car down to 0.6 for the heaviest (10000).
		idlePitch = Mathf.Lerp(1.2f, 0.6f, Car.MASS[(int)brand] / 10000f);
		FAudio.loop = true;
	}

	private void Update() {
		// One octave up at top speed.
		FAudio.pitch = idlePitch * (1f + rigidbody.velocity.magnitude / topSpeed);
	}
}
