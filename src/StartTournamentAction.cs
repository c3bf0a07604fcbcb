/*
 * Starts a new tournament: it replaces any saved tournament with a new one built from the config,
 * runs the slide-out, then loads the track for the tournament's current phase.
 */
using System;
using UnityEngine;

public class StartTournamentAction : RunGameGenericAction {
    
    public override void PostShiftAction()
    {
        base.PostShiftAction();
        Application.LoadLevel(TrackScript.getTrackName(Tournament.TOUR_TRACKS[currentConfig.tournament.phase]));
    }
    
    public override void ExecuteAction() {
        currentConfig.gameMode = GameMode.Tournament;
		currentConfig.tournament = new Tournament(currentConfig);
        currentConfig.multiplayerMode = MultiplayerMode.Single;
        LoadCurrentGame();
    }	
}
