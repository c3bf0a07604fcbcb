/*
 * Split-screen race button that sets quick race with classic steering in split-screen mode. After
 * the slide it loads the track directly, without calling the base post-shift step.
 */
using UnityEngine;

public class StartSplitScreenRaceAction : RunGameGenericAction {
	
	public override void PostShiftAction()
    {
		Application.LoadLevel(TrackScript.getTrackName(currentConfig.track));
    }
    
    public override void ExecuteAction () {
        currentConfig.gameMode = GameMode.QuickRace; 
        currentConfig.steeringMode = SteeringMode.Classic;
        currentConfig.multiplayerMode = MultiplayerMode.SplitScreen;
        LoadCurrentGame ();
    }
}
