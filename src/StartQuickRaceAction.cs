/*
 * Quick race button: it sets single-player quick-race mode, runs the shared slide-out and
 * post-shift step, then loads the selected track.
 */
using System;
using UnityEngine;

public class StartQuickRaceAction : RunGameGenericAction {
    
    public override void PostShiftAction()
    {
        base.PostShiftAction();
        Application.LoadLevel(TrackScript.getTrackName(currentConfig.track));
    }
    
    public override void ExecuteAction() {
        currentConfig.gameMode = GameMode.QuickRace; 
        currentConfig.multiplayerMode = MultiplayerMode.Single;
        LoadCurrentGame();
    }
}
