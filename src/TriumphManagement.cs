/*
 * On enable, plays the triumph sound and shows the unlocked-content notice only while
 * achievements.firstTourTriumph is set, clearing it so later visits hide the notice.
 */
using UnityEngine;

public class TriumphManagement : GenericAction {

	public TextMesh unlockedContentInfo;
	public AudioSource triumphAudio;

	private void OnEnable() {
		Start();
		if(currentConfig.achievements.firstTourTriumph) {
			Debug.Log("Tell the player about the unlocked content!");
			currentConfig.achievements.firstTourTriumph = false;
			unlockedContentInfo.renderer.enabled = true;
		} else {
			unlockedContentInfo.renderer.enabled = false;
		}
		triumphAudio.Play();
	}
}
