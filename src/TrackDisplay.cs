/*
 * Shows the current track's name on this object's TextMesh, set on Start and refreshed every
 * frame.
 */
using UnityEngine;

public class TrackDisplay : GenericAction {

	private TextMesh trackDisplay;
	
	private void Start() {
		base.Start();
		trackDisplay = transform.GetComponent(typeof(TextMesh)) as TextMesh;
		trackDisplay.text = currentConfig.track+"";
	}
	
	private void Update() {
		trackDisplay.text = currentConfig.track+"";
	}

}
