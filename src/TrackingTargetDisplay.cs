/*
 * Shows Player or AI on this object's TextMesh according to the trackingPlayer flag, set on Start
 * and refreshed every frame.
 */
using UnityEngine;

public class TrackingTargetDisplay : GenericAction {

	private TextMesh ttDisplay;
	
	private void Start() {
		base.Start();
		this.ttDisplay = transform.GetComponent(typeof(TextMesh)) as TextMesh;
		this.ttDisplay.text = (currentConfig.trackingPlayer) ? "Player": "AI";
	}
	
	private void Update() {
		this.ttDisplay.text = (currentConfig.trackingPlayer) ? "Player": "AI";
	}
}
