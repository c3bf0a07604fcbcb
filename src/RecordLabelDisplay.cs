/*
 * Labels the record display with the current car and track names, rewritten every frame from the
 * shared config.
 */
using UnityEngine;

public class RecordLabelDisplay : GenericAction {

	private TextMesh recLabelDisplay;
	
	private void Start() {
		base.Start();
		this.recLabelDisplay = transform.GetComponent(typeof(TextMesh)) as TextMesh;
	}
	
	private void Update() {
		this.recLabelDisplay.text = "Best time with "+currentConfig.car+" on "+currentConfig.track;
	}

}
