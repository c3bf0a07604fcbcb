/*
 * Fills the tournament screen once, on Start. Driver names in standing order go to this object's
 * TextMesh, and their points, line for line, go to the TournamentStandingPointsDisplay object. A
 * heading chosen from the phase introduces the list. Returning from a finished tournament race
 * turns the main camera to face this screen.
 */
using UnityEngine;

public class TournamentStandingDisplay : GenericAction {

	private TextMesh tourDisplay;
	private TextMesh tourPointsDisplay;
	
	private void Start() {
		base.Start();
		this.tourDisplay = transform.GetComponent(typeof(TextMesh)) as TextMesh;
		this.tourPointsDisplay = GameObject.Find("TournamentStandingPointsDisplay").GetComponent(typeof(TextMesh)) as TextMesh;
		
		// The flag is cleared here so the camera turn happens only on the first menu load after
		// that race.
		if(currentConfig.gameMode == GameMode.Tournament && currentConfig.finishedTournamentRace) {
		    currentConfig.finishedTournamentRace = false;
			// Just finished the Tournament race
			Debug.Log("Menu: going back from a Tournament race - switching to Tournament screen right away.");
			Camera.mainCamera.transform.Rotate(Vector3.right, -90);
		}
		
		if(currentConfig.tournament == null) {
			tourDisplay.text = "No tournament saved.";
		} else {
			// We need to know the phase and fill stuff in
			Tournament tour = currentConfig.tournament;
			string result = "";
			string resultPoints = string.Empty;
			int[] standing = tour.DriverStanding();
			// Heading checks run in order: phase 0 lists contenders, and a player win comes before
			// the finished-tournament message. Otherwise the race count is pluralised, so phase 1
			// gives "after 1 race" and phase 3 "after 3 races".
			if(tour.phase == 0) result = "Tournament contenders:\n";
			else if(tour.PlayerWon()) result = "You have won the Tournament!!! Final standing:\n";
			else if(tour.phase == Tournament.PHASES) result = "The Tournament is finished! Final standing:\n";
			else result = "The Tournament standing after "+tour.phase+" race"+((tour.phase>1)?"s":"")+":\n";
			int i=0;
			// standing holds driver indices in finishing order; i numbers them from 1, and each
			// index j selects the same driver's name and points, which keeps both columns aligned.
			foreach(int j in standing) {
				result += "\t"+(++i)+".\t\t"+tour.drivers[j].name+"\n";
				resultPoints += tour.results[j].points+"\n";
			}
			// Qualification is only reported between the first and the last phase.
			if(tour.phase > 0 && tour.phase < Tournament.PHASES) {
				result += "You have"+((tour.PlayerQualified())?" ":" not ")+"qualified to the next phase.\n";
			}
			tourDisplay.text = result;
			tourPointsDisplay.text = resultPoints;
		}
	}
}
