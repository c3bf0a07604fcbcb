/*
 * Quit button that replaces the achievements and tournament with new objects, saves both and then
 * exits the application.
 */
using UnityEngine;

public class QuitAction : ClickableGenericAction {
    public QuitAction() : base() {
    }

    public override void ExecuteAction () {
        currentConfig.achievements = new Achievements(null);
        currentConfig.tournament =  new Tournament(currentConfig);
        currentConfig.SaveAchievements();
        currentConfig.SaveTournament();
		Application.Quit();
	}
}
