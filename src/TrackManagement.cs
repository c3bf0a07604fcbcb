/*
 * Sets up the track selection screen each time it is enabled. After the base setup and button
 * setup, it finds the RecordDisplay child, shows the current track's thumbnail and fills the
 * record text.
 */
using UnityEngine;

public class TrackManagement : ContentManagement {
	
	private TextMesh recordDisplay;
	
	private void OnEnable() {
		Start();
		SetupButtons();
		// Looked up before ShowTrackRecordDisplay, which writes to it.
		recordDisplay = transform.FindChild("RecordDisplay").GetComponent(typeof(TextMesh)) as TextMesh;
		ShowCorrectTrack();
		ShowTrackRecordDisplay();
		ShowCorrectButtons();
		AdjustHandlingDifficulty();
	}
	
	public void ShowCorrectTrack() {
		foreach (Transform thumb in transform.FindChild("TrackThumbs")) {
			// Thumbnails are matched by the name Track + track name + Thumb; all others are
			// hidden.
			if(thumb.name == "Track"+currentConfig.track+"Thumb") thumb.renderer.enabled = true;
			else thumb.renderer.enabled = false;
		}
	}
	
	public void ShowTrackRecordDisplay() {
		bool car = (!Car.isAvailable(currentConfig) || !TrackScript.isAvailable(currentConfig));
		bool isCarLocked = Car.isLocked(currentConfig);
		bool isTrackLocked = TrackScript.isLocked(currentConfig);
		
		// Lock messages take priority over the best time; the ghost time or not-recorded text is
		// shown only when neither the car nor the track is locked.
		if(isCarLocked && !isTrackLocked) recordDisplay.text = "Win Tournament to unlock the car";
		else if(!isCarLocked && isTrackLocked) recordDisplay.text = "Win Tournament to unlock the track";
		else if (isCarLocked && isTrackLocked) recordDisplay.text = "Win Tournament to unlock both";
		else if(currentConfig.HasGhost()) {
			recordDisplay.text = "Best time: "+string.Format("{00}:{1:00.00}", (int)(currentConfig.LoadTopTime() / 60.0f), currentConfig.LoadTopTime() % 60.0f);
		} else {
			recordDisplay.text = "Not recorded";
		}
	}
}
