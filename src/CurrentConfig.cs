/*
 * Holds the game's settings as a component on the persistent holder object. The constructor loads
 * every setting from PlayerPrefs, using defaults for missing keys. It reloads a saved tournament
 * only when the stored build id equals BUILD_ID, and builds the Achievements from their saved
 * string. Each property setter writes its key at once but leaves flushing to the next
 * PlayerPrefs.Save, which the constructor, SaveTournament, ResetTournament and SaveAchievements
 * call. Time-trial records and ghosts are stored under keys built from difficulty, track name and
 * car.
 */
using System;
using UnityEngine;

public class CurrentConfig : MonoBehaviour
{
	[HideInInspector]
	public const bool DBG_NO_SKIDMARS          = false;

	[HideInInspector]
	public const bool DBG_NO_SKIDSMOKE         = false;
	[HideInInspector]
	public const bool DBG_NO_SKIDSOUND         = false;
		
	[HideInInspector]
	public const bool DBG_NO_DRAG              = false;
	[HideInInspector]
	public const bool DBG_ALL_SAME_CAR         = false;
	[HideInInspector]
	public const bool DBG_NO_POWERUPS          = false;
	[HideInInspector]
	public const bool DBG_NO_OBSTACLES         = false;
	[HideInInspector]
	public const bool DBG_NO_COLL_HELPER = false;
	[HideInInspector]
	public const bool DBG_NO_TIMER             = false;
	[HideInInspector]
	public const bool DBG_NO_CAR_LABELS        = false;
	[HideInInspector]
	public const bool DBG_NO_ENGINE_SOUND      = false;
	[HideInInspector]
	public const bool DBG_NO_WRONG_WAY_HELPER  = false;

	[HideInInspector]
	public const bool DBG_AI_NO_PASSING    = false;
	[HideInInspector]
	public const bool DBG_AI_NO_RETRACTING = false;
	
	[HideInInspector]
	public const int  BUILD_ID = 101; 
	[HideInInspector]
	public const string BUY_URL   = "market://details?id=pl.brasavo.cardust.full";	

	/// <summary>
	/// Achievements checks ranks, podium, avoid_opponents and last_first only when opponentsNumber
	/// equals this value.
	/// </summary>
	[HideInInspector]
	public const int MAX_OPP_NUMBER = 5;
	/// <summary>
	/// A quick race at this lap count starts with alwaysFirstPos armed.
	/// </summary>
	[HideInInspector]
	public const int MAX_LAPS_NUMBER = 4;
	[HideInInspector]
	public const int OBSTACLE_NUMBER = 3;

	[HideInInspector]
	public const float DELAY_AFTER_FINISH = 2f;
	[HideInInspector]
	public const float SPLIT_SCREEN_BOUND = 0.04f;

	[HideInInspector]
	public static BuildType BUILD_TYPE = BuildType.Full;

	[HideInInspector]
	public GameMode gameMode = GameMode.QuickRace;
	[HideInInspector]
	public MultiplayerMode multiplayerMode;
	[HideInInspector]
	public bool trackingPlayer                  = true;

	[HideInInspector]
	public bool gameJustStarted                 = true;
	[HideInInspector]
	public bool reverseMode                     = false;
	[HideInInspector]
	public bool versusMode                      = false;
	[HideInInspector]
	public bool reflipEnabled                   = false;

	/// <summary>
	/// Touches that begin while this is set are logged and not treated as clicks.
	/// </summary>
	[HideInInspector]
	public bool executingMenuAction             = false;

	private string _userName					= null;
	private int _opponentsNumber;
	private int _lapsNumber;
	private CarBrand _car 						= CarBrand.Beetle;
	private Track _track 						= Track.Track1;

	private CameraType _cameraType;
	private ScreenOrientation _orientation      = ScreenOrientation.Portrait;

	private SteeringMode _steeringMode          = SteeringMode.IconsHold;
	private CarPhysicsMode _carPhysicsMode;

	private Tournament _tournament              = null;
	private bool _finishedTournamentRace        = false;

	private float _musicVolume;
	private float _fxVolume;
	
	[HideInInspector]
	public bool remoteGhost                     = false;
	private Difficulty _difficulty;
	private Achievements _achievements;
	
	/// <summary>
	/// Ghost cache filled by PreloadGhost. LoadGhost reloads it only while it is null.
	/// </summary>
	public string aGhost;

	[HideInInspector]
	public int trackingAINumber                 = 0;

	public CurrentConfig ()
	{
		// A missing key defaults to BUILD_ID, so a first launch takes the same-version path. For
		// example, a save stamped 100 under BUILD_ID 101 deletes the tournament, while one stamped
		// 102 only logs a warning.
		int oldBuildId = PlayerPrefs.GetInt ("All.BuildId", BUILD_ID);
		
		if (oldBuildId < BUILD_ID) {
			Debug.Log ("CC WARNING: Detected newer build version vs. saved preferences.");
			Debug.Log ("CC WARNING: Forced to reset Tournament.");
			ResetTournament ();
		} else if (oldBuildId > BUILD_ID) {
			Debug.LogWarning ("CC WARNING: Detected older build version vs. saved preferences. This is unexpected!");
		} else {
			Debug.Log ("CC: Same build version vs. saved prefs.");
			
			string tournament = PlayerPrefs.GetString ("All.Tournament", null);
			
			// An absent key returns the null default. Blank or whitespace-only strings also mean
			// no tournament.
			if (tournament != null && !tournament.Trim().Equals(string.Empty)) {
				_tournament = new Tournament (tournament);
			}
		}

		_userName = PlayerPrefs.GetString ("All.UserName", "Player");
			
		// The saved car; the default is the field initializer's Beetle.
		_car = (CarBrand)PlayerPrefs.GetInt ("All.Car", (int)CarBrand.Beetle);
		_track = (Track)PlayerPrefs.GetInt ("All.Track", (int)Track.Track1);
		
		// Defaults are 3 opponents and 2 laps.
		_opponentsNumber = PlayerPrefs.GetInt ("QuickRace.OpponentNumber", 3);
		_lapsNumber = PlayerPrefs.GetInt ("QuickRace.LapsNumber", 2);
		
		_musicVolume = PlayerPrefs.GetFloat ("All.MusicVolume", 0.5f);
		_fxVolume = PlayerPrefs.GetFloat ("All.FXVolume", 0.7f);
		
		// The default 0 is Easy.
		_difficulty = (Difficulty)PlayerPrefs.GetInt ("All.Difficulty", 0);
		
		_steeringMode = (SteeringMode)PlayerPrefs.GetInt ("All.SteeringMode", (int)SteeringMode.IconsHold);
		// Camera type and physics mode are fixed here. Their setters store values that this
		// constructor does not read back.
		_cameraType = CameraType.Follow;
		_orientation = (ScreenOrientation)PlayerPrefs.GetInt ("All.Orientation", (int)ScreenOrientation.Portrait);
		
		_carPhysicsMode = CarPhysicsMode.Old;
			
		string loadAchievements = PlayerPrefs.GetString ("All.Achievements", null);
		// A null or empty saved string gives all-default progress.
		achievements = new Achievements(loadAchievements);
			
		gameMode = GameMode.QuickRace;
		
		// Stamps the current build so the next launch compares against it.
		PlayerPrefs.SetInt ("All.BuildId", BUILD_ID);
		PlayerPrefs.Save ();
		
		Debug.Log ("Current Config --- initializing slFacade");
	}

	public string userName {
		get {
			return _userName;
		}

		set {
			_userName = value;
			PlayerPrefs.SetString ("All.UserName", value);
			// Cancels any pending Invoke of that method name on this component.
			CancelInvoke("GetCurrentOFUserName");
		}
	}

	public int opponentsNumber {
		get {
			return _opponentsNumber;
		}

		set {
			// Like the other setters, this stores the value under its key without calling
			// PlayerPrefs.Save.
			_opponentsNumber = value;
			PlayerPrefs.SetInt ("QuickRace.OpponentNumber", value);
		}
	}

	public int lapsNumber {
		get {
			return _lapsNumber;
		}

		set {
			_lapsNumber = value;
			PlayerPrefs.SetInt ("QuickRace.LapsNumber", value);
		}
	}

	public CarBrand car {
		get {
			return _car;
		}

		set {
			_car = value;
			PlayerPrefs.SetInt ("All.Car", (int)value);
		}
	}

	public Track track {
		get {
			return _track;
		}

		set {
			_track = value;
			PlayerPrefs.SetInt ("All.Track", (int)value);
		} 
	}

	public CameraType cameraType {
		get {
			return _cameraType;
		}

		set {
			_cameraType = value;
			PlayerPrefs.SetInt ("All.CameraType", (int)value);
		}
	}
	
	public ScreenOrientation orientation {
		get {
			return _orientation;
		}

		set {
			_orientation = value;
			PlayerPrefs.SetInt ("All.Orientation", (int)value);
		}
	}

	public SteeringMode steeringMode {
		get {
			return _steeringMode;
		}

		set {
			_steeringMode = value;
			PlayerPrefs.SetInt ("All.SteeringMode", (int)value);
		}
	}
	
	public CarPhysicsMode carPhysicsMode {
		get {
			return _carPhysicsMode;
		}
		
		set {
			_carPhysicsMode = value;
			PlayerPrefs.SetInt ("All.CarPhysicsMode", (int)value);
		}		
	}

	/* GHOST */
	public void SaveGhost(float time, string recording)
	{
		// Hard has no difficulty segment. On Easy this writes 'TimeTrial.Easy.' + track name + '.'
		// + car name + '.time' and '.ghost'; on Hard the 'Easy.' part is absent. HasGhost,
		// LoadPersonalTopTime and PreloadGhost build the same prefix.
		string difficultyText = string.Empty;
		
		if (difficulty != Difficulty.Hard) {
			difficultyText = difficulty.ToString() + ".";
		}
		
		String prefix = "TimeTrial." + difficultyText + TrackScript.getTrackName (track) + "." + car;
		PlayerPrefs.SetFloat (prefix + ".time", time);
		PlayerPrefs.SetString (prefix + ".ghost", recording);
	}
	
	public string LoadGhost ()
	{
		// The track and car setters leave aGhost as it is, so a cached ghost survives a change of
		// track or car.
		if (aGhost == null) {
			PreloadGhost();
		}
		
		Debug.Log("-----Returning pre-loaded ghost");
		return aGhost;	
	}
	
	public void PreloadGhost()
	{
		Debug.Log("-----PRE_Loading ghost");
		
		string ghost = null;
		
		if (!remoteGhost) {	
		
			string difficultyText = string.Empty;
			
			if (difficulty != Difficulty.Hard) {
				difficultyText = difficulty.ToString() + ".";
			}
	
			String prefix = "TimeTrial." + difficultyText + TrackScript.getTrackName (track) + "." + car;
			
			// GetString without a default returns an empty string for a missing key. aGhost then
			// becomes empty rather than null, and LoadGhost will not reload it.
			ghost = PlayerPrefs.GetString (prefix + ".ghost");
			
		} else {
			Debug.Log("-----Reading ghost for android");
			string[] gst = null;
			
			if (gst == null || gst.Length < 3 || gst[0] == null || gst[1] == null || gst[2] == null) {
				aGhost = null;
				return;
			}
			
			
			ghost = gst[0];
			string ghostName = gst[1];
			float time = float.Parse(gst[2]);
				
			Debug.Log("-----Read ghost from SL. Ghost size:" + ghost.Length + ". Ghost name: " + ghostName + ", time " + time);	
				
			string prefix = "TimeTrial." + TrackScript.getTrackName (track) + "." + car;
				
			if (time > 0) {
				PlayerPrefs.SetFloat(prefix + ".of.time", time);
			}
			
			PlayerPrefs.SetString(prefix + ".of.name", ghostName);
		}
		
		aGhost = ghost;
	}

	public bool HasGhost ()
	{
		// Remote mode never reports a local ghost; HasPersonalGhost makes the same key check
		// without this test.
		if (remoteGhost) {
			return false;
		}

		string difficultyText = string.Empty;
		
		if (difficulty != Difficulty.Hard) {
			difficultyText = difficulty.ToString() + ".";
		}
		
		String prefix = "TimeTrial." + difficultyText + TrackScript.getTrackName (track) + "." + car;
		
		return (PlayerPrefs.HasKey (prefix + ".time") && PlayerPrefs.HasKey (prefix + ".ghost"));
	}
	
	public bool HasPersonalGhost() {
		string difficultyText = string.Empty;
		
		if (difficulty != Difficulty.Hard) {
			difficultyText = difficulty.ToString() + ".";
		}
		
		String prefix = "TimeTrial." + difficultyText + TrackScript.getTrackName (track) + "." + car;
		
		return (PlayerPrefs.HasKey (prefix + ".time") && PlayerPrefs.HasKey (prefix + ".ghost"));
	}

	public float LoadTopTime ()
	{
		string difficultyText = string.Empty;
		
		// Remote mode drops the difficulty segment and reads the '.of.time' key. For example,
		// remote on Medium reads 'TimeTrial.' + track + '.' + car + '.of.time', while local on
		// Medium reads 'TimeTrial.Medium.' + track + '.' + car + '.time'. GetFloat gives 0 for a
		// missing key.
		if (difficulty != Difficulty.Hard && !remoteGhost) {
			difficultyText = difficulty.ToString() + ".";
		}
			
		String prefix = "TimeTrial." + difficultyText + TrackScript.getTrackName (track) + "." + car + 
									(remoteGhost ? ".of" : String.Empty) + ".time";
		return PlayerPrefs.GetFloat (prefix);
	}
	
	public float LoadPersonalTopTime()
	{
		string difficultyText = string.Empty;
		
		if (difficulty != Difficulty.Hard) {
			difficultyText = difficulty.ToString() + ".";
		}
		
		String prefix = "TimeTrial." + difficultyText + TrackScript.getTrackName (track) + "." + car + ".time";
		return PlayerPrefs.GetFloat (prefix);
	}
	
	public string LoadOFGhostName()
	{
		// Has no difficulty segment, matching the remote keys.
		String prefix = "TimeTrial." + TrackScript.getTrackName (track) + "." 
							+ car + ".of.name";
		return PlayerPrefs.GetString (prefix);
	}

	public bool CanBeRestarted ()
	{
		return gameMode != GameMode.Tournament;
	}

	public Tournament tournament {
		get {
			return _tournament;
		}
		set {
			_tournament = value;
		}
	}
	
	public void SaveTournament() {
		// A null tournament leaves the saved one untouched; ResetTournament is how to remove it.
		if (_tournament != null) {
			PlayerPrefs.SetString ("All.Tournament", _tournament.ToString ());
			PlayerPrefs.Save();
		}
	}

	public void ResetTournament ()
	{
		// After this, the next constructor finds no tournament key and starts with none.
		PlayerPrefs.DeleteKey ("All.Tournament");
		PlayerPrefs.Save ();
		_tournament = null;
	}

	public bool finishedTournamentRace {
		get {
			return _finishedTournamentRace;
		}
		set {
			_finishedTournamentRace = value;
		}
	}

	public float musicVolume {
		get {
			return _musicVolume;
		}

		set {
			_musicVolume = value;
			PlayerPrefs.SetFloat ("All.MusicVolume", value);
		}
	}

	public float fxVolume {
		get {
			return _fxVolume;
		}

		set {
			_fxVolume = value;
			PlayerPrefs.SetFloat ("All.FXVolume", value);
		}
	}

	public Difficulty difficulty {
		get {
			return _difficulty;
		}

		set {
			_difficulty = value;
			PlayerPrefs.SetInt ("All.Difficulty", (int)value);
		}
	}

	public Achievements achievements {
		get {
			return _achievements;
		}
		
		set {
			_achievements = value;
		}
	}
	
	public void SaveAchievements() {
		// Writes under the key the constructor reads back. Achievements.unlock calls this after
		// every new unlock.
		if (_achievements != null) {
			Debug.Log("Saving achievements structure:" + _achievements.ToString());
			PlayerPrefs.SetString ("All.Achievements", _achievements.ToString ());
			PlayerPrefs.Save();
		}
	}

}

/// <summary>
/// Numeric values index the Achievements arrays and the TRIAL_DESIGNER_TIMES rows, and are saved
/// under 'All.Track'.
/// </summary>
public enum Track { Track1, Track2, Track3, Track4, Track5, Track6 }

public enum BuildType { Lite, Full }

public enum CameraType { Follow }

public enum SteeringMode { IconsHold, Light_tilt, Strong_tilt, Classic, Halves, Buttons_and_tilt }

public enum CarPhysicsMode { Old, New }

/// <summary>Saved as 0 to 2 under "All.Difficulty"; the ghost keys use the names.</summary>
public enum Difficulty { Easy, Medium, Hard }
