/*
 * Tracks the player's achievement progress and stores it as one '#'-separated string. The
 * constructor parses the saved string. InitRaceSettings binds a CurrentConfig and resets per-race
 * flags. Race events (ElbowedCar, SwitchedCar, Jetted, RecordStanding and the public hit flags)
 * build up per-race state, which FinishedRace turns into unlocks. Each unlock is recorded in
 * newAchievements and written at once through CurrentConfig.SaveAchievements, so InitRaceSettings
 * must run before the first unlock. The constructor and ToString must agree field for field on the
 * string layout.
 */
using System;
using UnityEngine;

public class Achievements
{
	/// <summary>
	/// Indexed by (int)Achievement. Only the constructor's load sets entries here; unlock marks
	/// newAchievements instead, and isUnlocked accepts either array.
	/// </summary>
	public bool[] unlockedAchievements;
	public bool[] newAchievements;
	/// <summary>
	/// The best 1-based place per track, recorded only in full-field races. Every track starts at
	/// 6, last place among six cars.
	/// </summary>
	public int[] bestTrackRank;
	/// <summary>
	/// Indexed by brand value minus 1, because the DEFAULT value is left out of carBrandNo.
	/// </summary>
	public bool[] wonTourWithCar;
	public int tourPoints;
	/// <summary>
	/// Incremented once per FinishedRace call, in every game mode.
	/// </summary>
	public int mileageLaps;
	/// <summary>
	/// Grid of [track, brand value minus 1], set on any win outside time trials and saved in
	/// track-major order.
	/// </summary>
	public bool[,] wonQRWithCar;
	public bool[,] madeTTWithCar;
	public bool tourMinimalist;
	public bool alwaysFirstPos;

	private CurrentConfig currentConfig;

	/// <summary>
	/// Starts at MaxValue so the first RecordStanding of a race can never count as being passed.
	/// </summary>
	private int lastStanding = Int32.MaxValue;
	private bool neverPassed = true;
	public static int TOURPOINTS_SMALL = 100;
	public static int TOURPOINTS_BIG = 500;
	public static int MILEAGE_LAPS_SMALL = 50;
	public static int MILEAGE_LAPS_BIG = 300;

	/// <summary>
	/// Array sizes follow the enum lengths, so adding an enum value lengthens the saved string and
	/// makes older saves too short for the loader.
	/// </summary>
	private int achievementNo = Enum.GetValues(typeof(Achievement)).Length;
	private int trackNo = Enum.GetValues(typeof(Track)).Length;
	private int carBrandNo = Enum.GetValues(typeof(CarBrand)).Length - 1;	// DEFAULT is no brand

	//A param is value of [PlayerPrefs.GetString("All.Achievements", null)]
	public Achievements (string A)
	{
		unlockedAchievements = new bool[achievementNo];
		newAchievements      = new bool[achievementNo];
	
		for (int i = 0; i < achievementNo; i++) {
			unlockedAchievements [i] = false;
			newAchievements [i] = false;
		}
		
		bestTrackRank = new int[trackNo];
		
		for (int i = 0; i < trackNo; i++) {
			// With MAX_OPP_NUMBER opponents there are six places, so any full-field finish above
			// last replaces this value.
			bestTrackRank [i] = 6;
		}
		
		wonTourWithCar = new bool[carBrandNo];
		
		for (int i = 0; i < carBrandNo; i++) {
			wonTourWithCar [i] = false;
		}
		
		wonQRWithCar = new bool[trackNo, carBrandNo];
		
		for (int i = 0; i < trackNo; i++) {
			for (int j = 0; j < carBrandNo; j++) {
				wonQRWithCar [i,j] = false;
			}
		}
		
		madeTTWithCar = new bool[trackNo, carBrandNo];
		
		for (int i = 0; i < trackNo; i++) {
			for (int j = 0; j < carBrandNo; j++) {
				madeTTWithCar [i,j] = false;
			}
		}
		
		mileageLaps    = 0;
		tourPoints     = 0;
		tourMinimalist = false;	
		Debug.Log ("Achievements state " + A);
		
		// Fields by index: 0 and 1 are the unlocked and new flags, 2 is the track ranks joined by
		// '$', 3 is tournament wins per brand, 4 is tour points, 5 is mileage, 6 and 7 are the
		// track-major grids, and 8 is the minimalist flag. ToString's trailing '#' adds an empty
		// part that is ignored.
		if (A != null && A != String.Empty) {
			string[] arrayA = A.Split ('#');
		
			for (int i = 0; i < achievementNo; i++) {
				// Any character other than 'T' reads as false. A field shorter than the array
				// makes the indexing throw IndexOutOfRangeException.
				unlockedAchievements [i] = arrayA [0] [i] == 'T';
				newAchievements [i] = arrayA [1] [i] == 'T';
			}
		
			for (int i = 0; i < trackNo; i++) {
				// Splits field 2 again for each track. Int32.Parse throws FormatException on a
				// non-numeric part.
				bestTrackRank [i] = Int32.Parse (arrayA [2].Split ('$') [i]);
			}
		
			for (int i = 0; i < carBrandNo; i++) {
				wonTourWithCar [i] = arrayA [3] [i] == 'T';
			}
		
			tourPoints = Int32.Parse (arrayA [4]);
			mileageLaps = Int32.Parse (arrayA [5]);
			
			for (int i = 0; i < trackNo; i++) {
				for (int j = 0; j < carBrandNo; j++) {
					// Flattened track-major: with 6 brands, track index 1 and brand column 3 read
					// character 1*6+3 = 9.
					wonQRWithCar [i,j] = arrayA [6] [i * carBrandNo + j] == 'T';
				}
			}
		
			for (int i = 0; i < trackNo; i++) {
				for (int j = 0; j < carBrandNo; j++) {
					madeTTWithCar [i,j] = arrayA [7] [i * carBrandNo + j] == 'T';
				}
			}
			
			tourMinimalist = arrayA[8] == "T";
			
			Debug.Log ("[ACHVS]: loaded achievements from: [" + A + "]");
		}
	}

	/// <summary>
	/// Does nothing for an achievement already held in either array, so repeated calls neither log
	/// nor save again.
	/// </summary>
	public void unlock (Achievement acv)
	{
		if (!isUnlocked (acv)) {
			newAchievements [(int)acv] = true;
			Debug.Log ("[ACHVS]: Achievement " + acv + " was just unlocked!");
			currentConfig.SaveAchievements();
		}
	}

	public bool isUnlocked (Achievement acv)
	{
		return unlockedAchievements [(int)acv] || newAchievements [(int)acv];
	}

	/// <summary>
	/// Called at race start. It sets the config that unlock and FinishedRace use and clears the
	/// standing and hit flags.
	/// </summary>
	public void InitRaceSettings (CurrentConfig cc)
	{
		currentConfig = cc;
		lastStanding = Int32.MaxValue; neverPassed = true; wasLastOnce = false;
		hitObstacle = false; hitOpponent = false; alwaysFirstPos = false;
		
		if (cc.gameMode != GameMode.TimeTrial) {
			// One slot per car, the player included; time trials leave the arrays unallocated.
			switchedCars = new Transform[cc.opponentsNumber + 1];
			elbowedCars = new Transform[cc.opponentsNumber + 1];
			
			for (int i = 0; i < cc.opponentsNumber + 1; i++) {
				switchedCars[i] = null;
				elbowedCars[i] = null;
			}
			
			// Only 4-lap quick races start with always-first armed; StartScript clears it at a
			// lap where another car is level or ahead.
			if (cc.gameMode == GameMode.QuickRace && cc.lapsNumber == CurrentConfig.MAX_LAPS_NUMBER) {
				cc.achievements.alwaysFirstPos = true;
			}
		}
	}
	
	/// <summary>
	/// Rows are indexed by (int)track and columns by brand value minus 1. A time-trial finish
	/// strictly below the entry unlocks that pair's designer achievement.
	/// </summary>
	public static float[,] TRIAL_DESIGNER_TIMES = {
		{ 49.06f, 47.22f, 49.54f, 47.20f, 47.68f, 46.16f },
		{ 28.86f, 26.82f, 29.28f, 28.36f, 27.72f, 26.76f },
		{ 39.45f, 38.13f, 41.18f, 38.91f, 39.07f, 36.38f },
		{ 29.62f, 27.83f, 29.55f, 28.11f, 27.58f, 27.52f },
		{ 38.58f, 36.70f, 39.96f, 36.88f, 35.60f, 35.42f },
		{ 52.08f, 49.22f, 53.52f, 49.48f, 47.96f, 48.54f }
	};

	/// <summary>
	/// Set by Jetted. CheckTormenting needs it, together with filled first slots in both arrays, to
	/// unlock all_powerups.
	/// </summary>
	private bool jetted = false;
	/// <summary>
	/// CheckTormenting fills these arrays front to back, so a non-null first slot means that
	/// power-up has hit at least one car.
	/// </summary>
	private Transform[] switchedCars;
	private Transform[] elbowedCars;

	/// <summary>
	/// Checks the victim against cars already switched and records it among the elbowed ones;
	/// SwitchedCar does the reverse. A car hit by both power-ups therefore unlocks torment_master.
	/// </summary>
	public void ElbowedCar (Transform victim)
	{
		CheckTormenting (switchedCars, elbowedCars, victim);
	}

	public void SwitchedCar (Transform victim)
	{
		CheckTormenting (elbowedCars, switchedCars, victim);
	}

	public void Jetted ()
	{
		jetted = true;
		
		// The same test CheckTormenting makes, covering the case where jetting happens after both
		// other power-ups.
		if (switchedCars [0] && elbowedCars [0]) {
			unlock (Achievement.all_powerups);
		}
	}

	private bool wasLastOnce = false;

	/// <summary>
	/// Standings are 1-based, and last is opponentsNumber + 1. A larger number than the previous
	/// call means the player lost a place: 2 then 3 clears neverPassed, while 3 then 2 does not.
	/// </summary>
	public void RecordStanding (int standing)
	{
		if (standing > lastStanding) {
			neverPassed = false;
		}
		
		if (standing == (currentConfig.opponentsNumber + 1)) {
			wasLastOnce = true;
		}
		
		lastStanding = standing;
	}

	public bool hitObstacle = false;
	public bool hitOpponent = false;
	public bool goForward = false;
	/// <summary>
	/// Set by FinishedRace when a tournament win comes before win_tournament was held. No method
	/// here clears it.
	/// </summary>
	public bool firstTourTriumph = false;

	/// <summary>
	/// rank is 0-based, so 0 is a win and rank + 1 is the place. Time trials update the trial grid
	/// and designer times, and other modes update podium, win and tournament achievements. The
	/// method saves once at the end even if nothing was unlocked.
	/// </summary>
	public void FinishedRace (Track track, CarBrand carBrand, int rank, float time)
	{
		mileageLaps++;

		// Strictly greater: the 51st finished race unlocks the small one, and the 301st the big
		// one.
		if (mileageLaps > MILEAGE_LAPS_SMALL) {
			unlock (Achievement.mileage_small_time);
		}

		if (mileageLaps > MILEAGE_LAPS_BIG) {
			unlock (Achievement.mileage_big_time);
		}

		if (currentConfig.gameMode == GameMode.TimeTrial) {
			// brand value minus 1 assumes a real brand, not DEFAULT.
			madeTTWithCar [(int)track, (int)(carBrand) - 1] = true;

			bool b = true;
	
			for (int i = 0; i < carBrandNo; i++) {
				if (!madeTTWithCar [(int)track, i]) {
					b = false;
				}
			}
			
			// Only this call's cell changed, so the whole grid can only become complete when this
			// track's row does. The full scan therefore runs only in that case.
			if (b) {
				unlock (Achievement.all_cars_trial);
				
				b = true;
	
				for (int i = 0; i < carBrandNo; i++) {
					for (int j = 0; j < trackNo; j++) {
						if (!madeTTWithCar [j, i]) {
							b = false;
						}
					}
				}
				
				if (b) {
					unlock (Achievement.all_cars_all_trials);
				}
			}
			
			if (time < TRIAL_DESIGNER_TIMES [(int)track, (int)(carBrand) - 1]) {
				int x = (int)Achievement.track1_designer;
				// Designer entries run track-major with carBrandNo a track. For Track3 (2) and
				// brand value 4: y = x + 2*6 + 3 = x + 15, which is track3_designer_truck.
				int y = x + (int)track * carBrandNo + ((int)carBrand) - 1;
				unlock ((Achievement)y);
			}
		} else {
			if (!hitObstacle) {
				unlock (Achievement.avoid_obstacles);
			}
		
			// Updates only in full-field races and only on improvement: rank 1 stores place 2,
			// replacing a stored 3 to 6.
			if ((currentConfig.opponentsNumber == CurrentConfig.MAX_OPP_NUMBER) && (bestTrackRank [(int)track] > rank + 1)) {
				bestTrackRank [(int)track] = rank + 1;
			}

			// Every track needs a best place of 3 or better. Since only full-field races record
			// places, all six tracks need a full-field podium.
			if (currentConfig.opponentsNumber == CurrentConfig.MAX_OPP_NUMBER) {
				bool b = true;
	
				for (int i = 0; i < bestTrackRank.Length; i++) {
					if (bestTrackRank [i] > 3) {
						b = false;
					}
				}
			
				if (b) {
					unlock (Achievement.all_on_the_box);
				}
			}
		
			//Won?
			if (rank == 0) {
				wonQRWithCar [(int)track, (int)carBrand - 1] = true;
			
				// Unlocks the track's own win achievement from TrackScript.WIN_ACHIEVEMENT, which
				// the win_all_tracks scan below reads back.
				unlock (TrackScript.WIN_ACHIEVEMENT [(int)track]);
				
				if (currentConfig.achievements.alwaysFirstPos) {
					unlock (Achievement.always_the_first);
				}
			
				if (!hitOpponent && currentConfig.opponentsNumber == CurrentConfig.MAX_OPP_NUMBER) {
					unlock (Achievement.avoid_opponents);
				}

				if (wasLastOnce && currentConfig.opponentsNumber == CurrentConfig.MAX_OPP_NUMBER) {
					unlock (Achievement.last_first);
				}

				if (neverPassed) {
					unlock (Achievement.never_passed);
				}
			
				if (!isUnlocked (Achievement.win_all_tracks)) {
					bool b = true;
			
					for (int i = 0; i < TrackScript.WIN_ACHIEVEMENT.Length; i++) {
						if (!isUnlocked (TrackScript.WIN_ACHIEVEMENT [i])) {
							b = false;
						}
					}
				
					if (b) {
						unlock (Achievement.win_all_tracks);
					}
				}
			
				// Requires a win on every track with every brand.
				if (!isUnlocked (Achievement.total_domination)) {
					bool b = true;
			
					for (int i = 0; i < trackNo; i++) {
						for (int j = 0; j < carBrandNo; j++) {
							if (!wonQRWithCar [i, j]) {
								b = false;
							}
						}
					}
				
					if (b) {
						unlock (Achievement.total_domination);
					}
				}
			}
		
			if (currentConfig.gameMode == GameMode.Tournament) {
				Tournament T = currentConfig.tournament;
				
				// The 0-based rank indexes SCORING directly. tourPoints accumulates across all
				// tournaments and is never reset here.
				tourPoints += Tournament.SCORING [rank];
				
				if (tourPoints > TOURPOINTS_SMALL) {
					unlock (Achievement.tourpoints_small_time);
				}
			
				if (tourPoints > TOURPOINTS_BIG) {
					unlock (Achievement.tourpoints_big_time);
				}
				
				if (T.PlayerQualified ()) {
					unlock (Achievement.qualified);					
					int [] standing = T.DriverStanding();
					
					// In phase 1, being in the standing slot at PHASE_CARS[phase]-1 sets the flag.
					// In later phases, any qualified result outside that slot clears it.
					if (T.phase == 1 && standing[Tournament.PHASE_CARS[T.phase]-1] == T.playerNumber) {
						Debug.Log ("ACHVS: Setting tourMinimalist to TRUE.");
						tourMinimalist = true;
					} else if (standing[Tournament.PHASE_CARS[T.phase]-1] != T.playerNumber) {
						Debug.Log ("ACHVS: Setting tourMinimalist to FALSE.");
						tourMinimalist = false;
					}
				}
				
				// Checked after every tournament race, but it can only unlock in the final phase.
				if (T.phase == Tournament.PHASES && tourMinimalist) {
					unlock (Achievement.tour_minimalist);
				}

				if (T.PlayerWon ()) {
					if (!isUnlocked (Achievement.win_tournament)) {
						firstTourTriumph = true;
					}

					wonTourWithCar [(int)carBrand - 1] = true;
					unlock (Achievement.win_tournament);

					bool b = true;
				
					for (int i = 0; i < wonTourWithCar.Length; i++) {
						if (!wonTourWithCar [i]) {
							b = false;
						}
					}
				
					if (b) {
						unlock (Achievement.all_cars_tournament);
					}
				
					// Equal to PHASES times the rank-0 score means the player took top score in
					// every phase.
					if (T.results [T.playerNumber].points == Tournament.PHASES * Tournament.SCORING [0]) {
						unlock (Achievement.dominate_tournament);
					}
				
					if (!T.playerUsedPowerup) {
						unlock (Achievement.no_powerup_tournament);
					}
				}
			}
		}
		
		// Saves whatever changed, such as mileage, ranks or grids, even when no unlock triggered a
		// save.
		currentConfig.SaveAchievements ();
	}
	
	/// <summary>
	/// checkIn holds cars hit with the other power-up, and saveIn those hit with this one. Once
	/// both torment_master and all_powerups are held, the bookkeeping is skipped. A victim already
	/// in saveIn is not stored twice; otherwise it takes the first null slot, and it is dropped
	/// when every slot is full.
	/// </summary>
	private void CheckTormenting (Transform[] checkIn, Transform[] saveIn, Transform victim)
	{
		if (!isUnlocked (Achievement.torment_master) || !isUnlocked (Achievement.all_powerups)) {
			for (int i = 0; i < checkIn.Length; i++) {
				if (checkIn [i] == victim) {
					unlock (Achievement.torment_master);
				}
			}

			for (int i = 0; i < saveIn.Length; i++) {
				if (saveIn [i] == victim) {
					Debug.Log ("ACHVS: car [" + victim.name + "] already SWITCHED/ELBOWED by Player.");
					break;
				}
				
				if (saveIn [i] == null) {
					Debug.Log ("ACHVS: saving [" + victim.name + "] as " + (i+1) + "th car SWITCHED/ELBOWED by Player.");
					saveIn [i] = victim;
					break;
				}
			}
		}
		
		if (switchedCars [0] && elbowedCars [0] && jetted) {
			unlock (Achievement.all_powerups);
		}
	}

	/// <summary>
	/// Writes the layout the constructor reads, with '#' after every field including the last. For
	/// example, ranks 1 and 6 on the first two tracks begin field 2 as '1$6$'.
	/// </summary>
	public override string ToString ()
	{
		string toSave = string.Empty;
		
		for (int i = 0; i < unlockedAchievements.Length; i++) {
			toSave += unlockedAchievements [i] ? 'T' : 'F';
		}

		toSave += "#";

		for (int i = 0; i < newAchievements.Length; i++) {
			toSave += newAchievements [i] ? 'T' : 'F';
		}

		toSave += "#";

		for (int i = 0; i < bestTrackRank.Length - 1; i++) {
			toSave += bestTrackRank[i].ToString() + '$';
		}
		
		toSave += bestTrackRank [bestTrackRank.Length - 1].ToString ();
		toSave += "#";
		
		for (int i = 0; i < wonTourWithCar.Length; i++) {
			toSave += wonTourWithCar [i] ? 'T' : 'F';
		}

		toSave += "#";
		toSave += tourPoints.ToString();

		toSave += "#";
		toSave += mileageLaps.ToString();
		
		toSave += "#";
		
		for (int i = 0; i < trackNo; i++) {
			for (int j = 0; j < carBrandNo; j++) {
				toSave += wonQRWithCar [i,j] ? 'T' : 'F';
			}
		}

		toSave += "#";

		for (int i = 0; i < trackNo; i++) {
			for (int j = 0; j < carBrandNo; j++) {
				toSave += madeTTWithCar [i,j] ? 'T' : 'F';
			}
		}

		toSave += "#";
		toSave += tourMinimalist ? 'T' : 'F';
		
		toSave += "#";

		return toSave;
	}

}

/// <summary>
/// Saved as one character each in enum order (Achievements.ToString); the designer block is
/// track-major, 6 brands a track in CarBrand order (a track's first, the Beetle's, has no brand
/// in its name), as Achievements.FinishedRace indexes it.
/// </summary>
public enum Achievement
{
	win_track1, win_track2, win_track3, win_track4, win_track5, win_track6,
	win_all_tracks, win_tournament, all_cars_tournament, dominate_tournament, no_powerup_tournament,
	qualified, tour_minimalist, tourpoints_small_time, tourpoints_big_time,
	mileage_small_time, mileage_big_time, all_cars_trial, all_cars_all_trials, all_on_the_box,
	always_the_first, avoid_obstacles, avoid_opponents, last_first, never_passed, total_domination,
	lap_an_opponent, reverse, two_elbows, three_elbows, all_powerups, torment_master,
	track1_designer, track1_designer_pickup, track1_designer_trolley, track1_designer_truck, track1_designer_pod, track1_designer_interceptor,
	track2_designer, track2_designer_pickup, track2_designer_trolley, track2_designer_truck, track2_designer_pod, track2_designer_interceptor,
	track3_designer, track3_designer_pickup, track3_designer_trolley, track3_designer_truck, track3_designer_pod, track3_designer_interceptor,
	track4_designer, track4_designer_pickup, track4_designer_trolley, track4_designer_truck, track4_designer_pod, track4_designer_interceptor,
	track5_designer, track5_designer_pickup, track5_designer_trolley, track5_designer_truck, track5_designer_pod, track5_designer_interceptor,
	track6_designer, track6_designer_pickup, track6_designer_trolley, track6_designer_truck, track6_designer_pod, track6_designer_interceptor,
}
