/*
 * Shows the opponent count plus one on this object's TextMesh, set on Start and refreshed every
 * frame.
 */
using UnityEngine;

public class OpponentNumberDisplay : GenericAction {

	private TextMesh oppNoDisplay;

	private void Start() {
		base.Start();
		this.oppNoDisplay = transform.GetComponent(typeof(TextMesh)) as TextMesh;
		this.oppNoDisplay.text = (currentConfig.opponentsNumber+1)+"";
	}
	
	private void Update() {
		this.oppNoDisplay.text = (currentConfig.opponentsNumber+1)+"";
	}

}
