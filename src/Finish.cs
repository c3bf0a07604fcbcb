using UnityEngine;

/// <summary>Finish of the race.</summary>
public class Finish
{
	/// <summary>Track start times of laps.</summary>
	private float[] lapStartTime;
	
	/// <summary>Track lap of each car.</summary>
	private int[] lapRecord;
	
	/// <summary>Sum of laps total time of each car.</summary>
	private float[] totalTime;
	
	/// <summary>Laps times of each cars.</summary>
	private float[,] timeRecord;
	
	/// <summary>All the car numbers in order of rank.</summary>
	private int[] finalRanks;
	
	/// <summary>Total number of laps.</summary>
	private int lapsNo;
	
	/// <summary>Total number of cars.</summary>
	private int carsNo;
	
	/// <summary>Waypoints objects.</summary>
	private GameObject[] wps;
	
	/// <summary>True if the race is over.</summary>
	public bool raceFinished;
	
	/// <summary>Current configuration.</summary>
	private CurrentConfig currentConfig;
	
	/// <summary>Player's number.</summary>
	private int playerNumber;
	
	/// <summary>Start script.</summary>
	private StartScript start;
	
	/// <summary>The game over advertisement.</summary>
	private SfAd gameOverAdGO;
	
	/// <summary>Initializes a new instance of the <see cref="Finish"/> class.</summary>
	/// <param name="cC">Current configuration.</param>
	/// <param name="sS">Start script.</param>
	/// <param name="wpsPath">Waypoints objects.</param>
	/// <param name="sfad">Game Over advertisement object in Canvas 1.</param>
	public Finish(CurrentConfig cC, StartScript sS, GameObject[] wpsPath, SfAd sfad)
	{
		currentConfig = cC;
		wps = wpsPath;
		start = sS;
		finalRanks = sS.finalRanks;
		lapRecord = sS.lapRecord;
		lapStartTime = sS.lapStartTime;
		timeRecord = sS.timeRecord;
		totalTime = sS.totalTime;
		lapsNo = sS.lapsNo;
		carsNo = sS.carsNo;
		playerNumber = sS.gs.playerCarScript.carNumber;
		
		gameOverAdGO = sfad;
	}
	
	/// <summary>Calculate the completion ratio if the car has passed no waypoints.</summary>
	/// <returns>The completion ratio.</returns>
	/// <param name="wpsNo">Number of waypoints.</param>
	/// <param name="cs">Car script.</param>
	private float LapCompletionRatio(int wpsNo, CarScript cs)
	{
		int wpIndex = cs.wpNo;
		// Adding wpsNo before the modulo keeps index 0 mapping to the last waypoint instead of -1.
		int prevWp = (wpIndex + wpsNo - 1) % wpsNo; // avoid negative values.
		float totalDist = Vector3.Distance(wps[prevWp].transform.position, wps[wpIndex].transform.position);
		float distToNxtWp = Vector3.Distance(cs.transform.position, wps[wpIndex].transform.position);
		// Clamp keeps the ratio in 0..1 when the car is farther from the next waypoint than the
		// previous one is.
		float completeRatio = 1f - Mathf.Clamp01(distToNxtWp / totalDist);
		float wpDouble = wpIndex + completeRatio;
		
		// Heading to waypoint 0 can mean either the lap start or the last stretch before the
		// finish line; when the checkpoint's lap count already matches the recorded lap, the car
		// is at the end of the lap, so progress counts as the full waypoint count.
		if (wpIndex == 0)
		{
			Checkpoint checkpoint = start.gs.wpScripts[0].checkpoint;
			if (checkpoint.lapCount[cs.carNumber] == lapRecord[cs.carNumber])
			{
				Debug.Log("!SD! [" + cs.driver.name + "] SPECIAL CASE!");
				wpDouble = wpsNo + completeRatio;
			}
		}
		
		// Returns (wpsNo + 1) / progress, where progress is waypoints passed plus the fraction
		// toward the next one; e.g. 10 waypoints, heading to waypoint 4 and 50% there gives 11 /
		// 4.5 ≈ 2.44, so less progress means a larger multiplier on elapsed lap time.
		return (wpsNo + 1) / wpDouble;
	}
	
	/// <summary>Use Sudden Death rules if the race is not finished because some AI cars got stuck.</summary>
	public void SuddenDeath()
	{
		// Sudden death only applies once the player has completed every lap; until then the race
		// keeps running normally.
		if (lapRecord[playerNumber] > lapsNo)
		{
			// Calculate worst laptimes for each lap from currently finished cars
			float[] worstLapTime = new float[lapsNo];
			for (int j = 0; j < worstLapTime.Length; j++)
			{
				// Seeds with car 0 and takes the maximum over all cars, so the values read for
				// cars still on the track at that lap count too.
				worstLapTime[j] = timeRecord[0, j];
				for (int i = 1; i < carsNo; i++)
				{
					if (timeRecord[i, j] > worstLapTime[j]) 
						worstLapTime[j] = timeRecord[i, j];
				}
			}
			
			// Assign laptimes to the unfinished cars
			int wpsNo = wps.Length;
			for (int i = 0; i < lapRecord.Length; i++)
			{
				if (lapRecord[i] <= lapsNo)
				{
					float ratio = LapCompletionRatio(wpsNo, start.gs.aiCarScripts[i]);
					// Time spent on the current lap scaled up by the completion ratio, estimating
					// how long the whole lap would take at this pace.
					float lastLapTime = (Time.time - lapStartTime[i]) * ratio;
					// lapRecord is 1-based for the lap in progress, while timeRecord columns are
					// 0-based.
					timeRecord[i, lapRecord[i]-1] = lastLapTime;
					totalTime[i] += lastLapTime;
					
					// Every lap not yet started is filled with the worst time seen for that lap.
					for (int j = lapRecord[i]+1; j <= lapsNo; j++)
					{
						timeRecord[i, j-1] = worstLapTime[j-1];
						totalTime[i] += worstLapTime[j-1];
					}
				}
			}
			
			// Ranking slots still at -1 are filled in order, each with the unfinished car having
			// the lowest estimated total.
			for (int i = 0; i < finalRanks.Length; i++)
			{
				if (finalRanks[i] == -1)
				{
					float lowest = Mathf.Infinity;
					int lowestCarNo = -1;
					for (int j = 0; j < totalTime.Length; j++)
					{
						if (lapRecord[j] <= lapsNo)
						{
							if (totalTime[j] < lowest)
							{
								lowest = totalTime[j];
								lowestCarNo = j;
							}
						}
					}
					
					finalRanks[i] = lowestCarNo;
					// Marking the chosen car as past the last lap removes it from the next search
					// and makes the race count as finished.
					lapRecord[lowestCarNo] = lapsNo + 1;
				}
			}
		}
	}
	
	/// <summary>Check if the race is over.</summary>
	public void CheckRaceEnd()
	{
		// Use SD rules unless in time trial.
		if (currentConfig.gameMode != GameMode.TimeTrial)
		{
			// Use SD rules if multiplayer only if both players are reaching the end.
			if (currentConfig.multiplayerMode != MultiplayerMode.SplitScreen 
					|| start.gs.playerCarScripts[start.gs.lowerPlayerNumber].activeWp == null 
					&& start.gs.playerCarScripts[start.gs.upperPlayerNumber].activeWp == null)
			{
				SuddenDeath();
			}
		}
		
		bool isRaceFinished = true;
		// The race is over only when every car's lap counter is past lapsNo.
		foreach(int loop in lapRecord)
		{
			if(loop <= lapsNo)
				isRaceFinished = false;
		}
		raceFinished = isRaceFinished;
		
		if(raceFinished && currentConfig.multiplayerMode == MultiplayerMode.Single)
		{
			PerformFinalRanking();
		}		
		
		if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen)
		{
			foreach (CarScript playerCs in start.gs.playerCarScripts)
			{
				// Each split-screen player sees a ranking as soon as that player has finished,
				// even before the race is over.
				if (playerCs != null && lapRecord[playerCs.carNumber] > lapsNo)
				{
					PerformRanking(playerCs, raceFinished);
				}
			}
		}
	}
	
	/// <summary>Shows the ranking screen for multiplayer mode race.</summary>
	/// <param name="playerCs">Car script of the player whose screen half shows the ranking.</param>
	/// <param name="isFinal">If set to <c>true</c> the race is finished.</param>
	public void PerformRanking(CarScript playerCs, bool isFinal)
	{
		MainHud hudSc = playerCs.myHud;
		string gameMode = currentConfig.gameMode.ToString() + " ranking";
		string rankingInfo = string.Empty;
		
		// Disable the minimap camera of this screen half
		if (playerCs.ssHalf == SplitScreenHalf.Lower) {
			playerCs.start.lowerMinimapCamera.camera.enabled = false;
		}
		else if (playerCs.ssHalf == SplitScreenHalf.Upper) {
			playerCs.start.upperMinimapCamera.camera.enabled = false;
		}

		// Calculate the number of cars have finished
		int numCarsRaced = 0;
		// Only slots already holding a car index (not -1) are shown, so an interim ranking lists
		// just the cars that have finished.
		for (int i = 0; i < finalRanks.Length; i++) {
			if (finalRanks[i] >= 0) {
				numCarsRaced += 1;
			}
		}
		
		string[] fRanks = new string[numCarsRaced];
		float[] fTotalTimes = new float[numCarsRaced];
		
		for (int i = 0; i < numCarsRaced; i++) {
			int carIndex = finalRanks[i];
			
			if ((playerCs.ssHalf == SplitScreenHalf.Lower && carIndex == playerCs.start.gs.upperPlayerNumber)
				|| (playerCs.ssHalf == SplitScreenHalf.Upper && carIndex == playerCs.start.gs.lowerPlayerNumber))
				fRanks[i] = "The Opponent";
			else if ((playerCs.ssHalf == SplitScreenHalf.Lower && carIndex == playerCs.start.gs.lowerPlayerNumber)
				|| (playerCs.ssHalf == SplitScreenHalf.Upper && carIndex == playerCs.start.gs.upperPlayerNumber))
				fRanks[i] = "Me";
			else
				fRanks[i] = start.gs.otherCarScripts(carIndex).driver.name;
			
			fTotalTimes[i] = totalTime[carIndex];

		}
		
		if(isFinal) {
			start.raceFinishTime = Time.time;	// the touch guard of the finish screen counts from here, as in a single race
			float timeRec = Mathf.Infinity;
			for(int i = 0; i < carsNo; i++) {
				for(int j = 0; j < lapsNo; j ++) {
					if(timeRecord[i, j] < timeRec) {
						timeRec = timeRecord[i, j];
					}
				}
			}
			// Minutes come from the integer part divided by 60, seconds from the remainder, e.g.
			// 83.4 s gives "1:23.40".
			rankingInfo = string.Format("Best lap time: {00}:{1:00.00}\n", (int)timeRec / 60, timeRec % 60.0f);
		}
		
		hudSc.SetRaceRanking(gameMode, fRanks, fTotalTimes, null, rankingInfo, isFinal);
	}
	
	/// <summary>Shows the final ranking screen.</summary>
	public void PerformFinalRanking()
	{
		MainHud hudSc = start.gs.playerCarScript.myHud;
		Transform[] aiCarsTr = start.gs.aiCars;
		Transform playerCarTr = start.gs.playerCar;
		CarScript playerCarSc = start.gs.playerCarScript;
		string gameMode = currentConfig.gameMode.ToString() + " ranking";
		string rankingInfo = string.Empty;
		
		start.raceFinishTime = Time.time;
		
		// Hides the whole HUD tree, then reactivates only the root so the ranking section can be
		// shown alone.
		hudSc.gameObject.SetActiveRecursively(false);
		hudSc.gameObject.SetActive(true);
		
		hudSc.rankingSection.SetActiveRecursively(true);
		start.minimapCamera.enabled = false;
		
		if (currentConfig.gameMode == GameMode.TimeTrial) {
			// Process and save the best record
			GhostScript ghostSc = playerCarTr.GetComponent(typeof(GhostScript)) as GhostScript;
			rankingInfo = string.Empty;
			if (ghostSc.Recorded()) {
				// Saves the ghost when there is no personal ghost yet or the new total beats the
				// stored top time; time trial uses totalTime[0].
				if (!currentConfig.HasPersonalGhost() || currentConfig.LoadPersonalTopTime() > totalTime[0]) {
					rankingInfo += "New personal record!\n";
					ghostSc.ConcurrectSerialize(currentConfig, totalTime[0]);
				}
				
				if (currentConfig.remoteGhost && currentConfig.HasGhost() && currentConfig.LoadTopTime() > totalTime[0]) {
					rankingInfo += "New World Record!\n";
				}
			} else {
				rankingInfo += "The result is not good enough to record.\n";
			}
			hudSc.SetTrialRanking(gameMode, playerCarSc.driver.name, totalTime[0], rankingInfo);
		} else {
			// Set the rankings
			string[] fRanks = new string[finalRanks.Length];
			float[] fTotalTimes = new float[finalRanks.Length];
			int[] fPoints = new int[finalRanks.Length];
			
			for (int i = 0; i < finalRanks.Length; i++) {
				int carIndex = finalRanks[i];
				// A null entry in the AI car list marks the player's own slot.
				fRanks[i] = (aiCarsTr[carIndex] == null) ? playerCarSc.driver.name : start.gs.aiCarScripts[carIndex].driver.name;
				fTotalTimes[i] = totalTime[carIndex];
				
				
				if (currentConfig.gameMode == GameMode.Tournament) {
					// Position i is the zero-based rank passed to the tournament.
					currentConfig.tournament.UpdateResult(fRanks[i], i, totalTime[carIndex]);
					fPoints[i] = currentConfig.tournament.GetPoints(fRanks[i]);
				}
			}

			float timeRec = Mathf.Infinity;
			for(int i = 0; i < carsNo; i++) {
				for(int j = 0; j < lapsNo; j ++) {
					if(timeRecord[i, j] < timeRec) {
						timeRec = timeRecord[i, j];
					}
				}
			}
			rankingInfo = string.Format("Best lap time: {00}:{1:00.00}\n", (int)timeRec / 60, timeRec % 60.0f);
			
			hudSc.SetRaceRanking(gameMode, fRanks, fTotalTimes, fPoints, rankingInfo, true);
		}
		
		Debug.Log("RACE FINISHED!");
		
		// gameover advertisement
		gameOverAdGO.ShowAd();

		if (currentConfig.gameMode == GameMode.Tournament) {
			// Advancing the phase and saving happen after results are recorded, so the saved
			// tournament includes this race.
			currentConfig.tournament.phase++;
			currentConfig.finishedTournamentRace = true;
			
			// All jets are out of fuel now in tournament
			for(int i = 0; i < start.gs.aiCarScripts.Length; i++) {
				if(start.gs.aiCarScripts[i] && start.gs.aiCarScripts[i].powerup == PowerupType.Jet) {
					(start.gs.aiCarScripts[i].GetComponent(typeof(JetPowerup)) as JetPowerup).FuelOut ();
				}
			}
			if(playerCarSc.powerup == PowerupType.Jet) {
				(playerCarSc.GetComponent(typeof(JetPowerup)) as JetPowerup).FuelOut ();
			}
			
			currentConfig.SaveTournament();
			
		}
		
		Achievements achievements = currentConfig.achievements;
		
		TrackScript trackSc = start.transform.GetComponent(typeof(TrackScript)) as TrackScript;
		for (int i = 0; i < finalRanks.Length; i++) {
			// Finds the player's rank to report the finishing position to achievements.
			if (finalRanks[i] == playerNumber) {
				achievements.FinishedRace(trackSc.currentTrack, playerCarSc.driver.car.brand, i, totalTime[playerNumber]);
			}
		}
	}
}

/// <summary>None for AI cars and a single player.</summary>
public enum SplitScreenHalf { None, Lower, Upper }
