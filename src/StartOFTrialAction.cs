/*
 * Starts a time trial against a remote ghost. If no ghost is available for the current selection,
 * the button is greyed and its collider disabled instead. Otherwise it runs the shared slide-out
 * and afterwards loads the selected track.
 */
using System;
using UnityEngine;

public class StartOFTrialAction : RunGameGenericAction {
	
	private static Color orginalColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    
    public override void PostShiftAction()
    {
        base.PostShiftAction();
		
		Debug.Log(" ########################## LOADING NEW SCENE!");
        Application.LoadLevel(TrackScript.getTrackName(currentConfig.track));
    }
    
    public override void ExecuteAction() {
		currentConfig.multiplayerMode = MultiplayerMode.Single;
		currentConfig.gameMode = GameMode.TimeTrial;
		// Config is set before the ghost check, so these values stay changed even when the button
		// disables itself.
		currentConfig.remoteGhost = true;
		// Don't even try to load ghost unless it's available
		if(!currentConfig.HasGhost()) {
			Debug.Log("CarDust StartOFTrialAction. No remote ghost for chosen track - disabling.");
			renderer.material.color = Color.gray;
			collider.enabled = false;
		} else {
			Debug.Log("CarDust StartOFTrialAction. Loading remote ghost and level.");
			// Restores white and re-enables the collider in case an earlier click had greyed it.
			renderer.material.color = orginalColor;
			collider.enabled = true;
			LoadCurrentGame();
		}
    }	
	
	public void OnEnable() {
	}
}
