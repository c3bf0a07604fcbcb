/*
 * On enable, shows only the big thumbnail named after the current track plus BigThumb and hides
 * the others.
 */
using UnityEngine;

public class ShowTrackThumb : ContentManagement {

	private void OnEnable() {
		Start();
		ShowCorrectTrack();
	}
	
	public void ShowCorrectTrack() {
		foreach (Transform thumb in transform.FindChild("BigTrackThumbs")) {
			if(thumb.name == currentConfig.track+"BigThumb") thumb.renderer.enabled = true;
			else thumb.renderer.enabled = false;
		}
	}
}
