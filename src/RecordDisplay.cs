/*
 * Shows the best saved time for the current selection as minutes and seconds when a ghost exists,
 * otherwise a not-recorded message, refreshed every frame. For example, 75.5 seconds gives 1
 * minute and 15.50 seconds.
 */
using UnityEngine;

public class RecordDisplay : GenericAction {

	private TextMesh recDisplay;
	
	private void Start() {
		base.Start();
		this.recDisplay = transform.GetComponent(typeof(TextMesh)) as TextMesh;
	}
	
	private void Update() {
		if(currentConfig.HasGhost()) {
			recDisplay.text = "Best time: "+string.Format("{00}:{1:00.00}", (int)(currentConfig.LoadTopTime() / 60.0f), currentConfig.LoadTopTime() % 60.0f);
		} else {
			recDisplay.text = string.Format("Not recorded");
		}
	}

}
