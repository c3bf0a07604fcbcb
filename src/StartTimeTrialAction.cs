/*
 * Local time trial button that sets single-player time trial. After the slide it clears
 * remoteGhost, runs the base step and loads the selected track.
 */
using System;
using UnityEngine;

public class StartTimeTrialAction : RunGameGenericAction {
    
    public override void PostShiftAction()
    {
		// Cleared before base.PostShiftAction runs, so PreloadGhost is called with remoteGhost
		// false.
		currentConfig.remoteGhost = false;
        base.PostShiftAction();
        Application.LoadLevel(TrackScript.getTrackName(currentConfig.track));
    }
    
    public override void ExecuteAction() {
        currentConfig.gameMode = GameMode.TimeTrial; 
        currentConfig.multiplayerMode = MultiplayerMode.Single;
        LoadCurrentGame();
    }	
}
