/*
 * Button that continues a tournament: it sets single-player tournament mode, runs the shared
 * slide-out and then loads the track for the tournament's current phase.
 */
using System;
using UnityEngine;

public class NextPhaseAction : RunGameGenericAction {
    public override void PostShiftAction()
    {
        base.PostShiftAction();
        Application.LoadLevel(TrackScript.getTrackName(Tournament.TOUR_TRACKS[currentConfig.tournament.phase]));
    }
    
    public override void ExecuteAction() {
        currentConfig.gameMode = GameMode.Tournament;
        currentConfig.multiplayerMode = MultiplayerMode.Single;
        LoadCurrentGame();
    }

}
