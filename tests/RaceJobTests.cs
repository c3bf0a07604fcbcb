// The race jobs, run from the menu through the host's commands as a person types them:
// tournament, split screen, in-race menu, wrong way and reflip, powerups, obstacles and
// collisions, cameras, labels and the cars' effects.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class RaceJobTests : HostTests
{
	readonly StringWriter output = new StringWriter();

	// ---- The host's hands and eyes

	/// <summary>Commands as a person types them; none may fail (a missing button, a text that never showed).</summary>
	void Run(params string[] lines)
	{
		foreach (string line in lines) Commands.Execute(line, output);
		Assert.Equal("", output.ToString());
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>The host started on a prefs file holding these saved settings (as the game saved them), or on an empty one.</summary>
	void Start(params string[] prefs)
	{
		if (prefs.Length > 0) File.WriteAllText(prefsPath, "{" + string.Join(",", prefs) + "}");
		Commands.Start(prefsPath);
	}

	/// <summary>A quick race started from the menu, then the given commands.</summary>
	void QuickRace(params string[] then)
	{
		Run("tap QuickRaceButton", "wait 2", "tap StartQuickRaceButton");
		Run(then);
	}

	static bool Shows(string text) { return Commands.Shown().Any(s => s.Contains(text)); }

	/// <summary>Frames until the condition holds; false if it never did within the seconds.</summary>
	static bool Until(Func<bool> condition, float seconds)
	{
		for (float t = 0f; t < seconds; t += EngineHost.FrameTime) {
			if (condition()) return true;
			Commands.Frame();
		}
		return condition();
	}

	static CurrentConfig Config { get { return GameObject.Find("CurrentConfigHolder").GetComponent<CurrentConfig>(); } }
	static StartScript Race { get { return (StartScript)Object.FindObjectOfType(typeof(StartScript)); } }
	static CarScript Player { get { return Race.gs.playerCarScript; } }
	static CarScript[] Cars { get { return Enumerable.Range(0, Race.carsNo).Select(n => Race.gs.otherCarScripts(n)).ToArray(); } }
	static bool Unlocked(Achievement a) { return Config.achievements.isUnlocked(a); }

	/// <summary>A saved tournament: phase, player number, then per driver its points, time and itself; the player's car a Beetle.</summary>
	static string Tournament(int phase, int player, params int[] points)
	{
		string[] names = { "Ace", "Blaze", "Dusty", "Flash", "Nitro", "Rusty" };
		string saved = phase + "#" + player + "#F";
		for (int i = 0; i < points.Length; i++)
			saved += "#" + points[i] + "|" + (100 + i) + "|" + (i == player ? "Player|F|1;1|0|0|0|0" : names[i] + "|T|2;1|0.9|5|10|0.5");
		return "\"All.Tournament\": \"s:" + saved + "\"";
	}

	// ---- Tournament

	[Fact]
	public void TournamentOverviewRaceStandingsSavedAndReadBack()
	{
		Start();
		Run("tap TournamentButton", "wait 2", "tap StartTournamentButton", "wait 2.5");
		Tournament tour = Config.tournament;
		Assert.Equal("track1", Application.loadedLevelName);
		// The overview: the main camera flies the spline with its note up and the HUD down.
		Assert.True(Race.runningOverview);
		Assert.True(Shows("Track overview"));
		Assert.False(Shows("Get ready!"));
		Vector3 flying = Camera.main.transform.position;
		Run("wait 1");
		Assert.NotEqual(flying, Camera.main.transform.position);
		Run("fingers 2", "wait 0.5");
		Assert.False(Race.runningOverview);
		Assert.False(Shows("Track overview"));
		Assert.True(Shows("Get ready!"));

		// The tournament's six drivers on the grid in the standing's order, three laps.
		Assert.Equal(6, Race.carsNo);
		Assert.Equal(global::Tournament.LAPS_NO, Race.lapsNo);
		int[] standing = tour.DriverStanding();
		Assert.Equal(standing.Select(d => tour.drivers[d].name), Cars.Select(c => c.driver.name));
		Run("drive", "until Tap 300");
		Assert.True(Shows("Tournament ranking"));
		Assert.True(Shows("Pts\n10\n6\n4\n3\n2\n1"));

		// Back in the menu the board shows the standing with the qualification line, and the tournament is saved.
		Run("tapat 240 400", "wait 2");
		Assert.Equal("main_menu_new03", Application.loadedLevelName);
		Assert.True(Shows("The Tournament standing after 1 race:"));
		Assert.True(Shows("You have qualified to the next phase.") || Shows("You have not qualified to the next phase."));
		Assert.True(Shows("10\n6\n4\n3\n2\n1\n"));
		string saved = (string)EngineHost.Prefs["All.Tournament"];
		Assert.StartsWith("1#" + tour.playerNumber + "#", saved);

		// The host starts again and reads the tournament back.
		Start();
		Assert.Equal(saved, Config.tournament.ToString());
		Assert.StartsWith("The Tournament standing after 1 race:", GameObject.Find("TournamentStandingDisplay").GetComponent<TextMesh>().text);
	}

	[Fact]
	public void TournamentNextPhaseRunsOnItsTrackWithTheTopOfTheStanding()
	{
		Start(Tournament(1, 2, 6, 3, 8, 2, 10, 1));		// the player second after one race
		Run("tap TournamentButton", "wait 2", "tap NextPhaseButton", "wait 3", "fingers 2", "until GO 5");
		Assert.Equal("track2", Application.loadedLevelName);
		Assert.Equal(new[] { "Nitro", "Player", "Ace", "Blaze", "Flash" }, Cars.Select(c => c.driver.name));
		Assert.True(Shows("1/3"));
	}

	[Fact]
	public void TournamentLastPhaseWonUnlocksTheInterceptorAndTrack6()
	{
		// Four races run, the player far ahead; the Interceptor and Track6 chosen, both locked.
		Start(Tournament(4, 4, 20, 12, 8, 6, 40, 3), "\"All.Car\": \"i:6\"", "\"All.Track\": \"i:5\"");
		Run("tap QuickRaceButton", "wait 2");
		Assert.True(Shows("Win Tournament to unlock both"));
		Run("tap QuickRaceBackButton", "wait 2", "tap TournamentButton", "wait 2");
		Assert.False(Shows("You have unlocked"));

		// The last phase: the top two on the fifth track.
		Run("tap NextPhaseButton", "wait 3", "fingers 2", "drive", "until Tap 300");
		Assert.Equal("track5", Application.loadedLevelName);
		Assert.Equal(new[] { "Player", "Ace" }, Cars.Select(c => c.driver.name));
		Run("tapat 240 400", "wait 2");
		Assert.True(Shows("You have won the Tournament!!! Final standing:\n\t1.\t\tPlayer\n"));
		Assert.False(Shows("qualified"));
		Assert.True(Unlocked(Achievement.win_tournament));

		// The Menu key leaves the board; the tournament panel tells of the unlocked content, once.
		Run("key Menu", "wait 1", "tap TournamentButton", "wait 2");
		Assert.True(Shows("You have unlocked the Interceptor and Track6!"));
		Assert.True(GameObject.Find("TournamentPanel").audio.isPlaying);
		Run("tap TournamentBackButton", "wait 2", "tap QuickRaceButton", "wait 2");
		Assert.True(Shows("Not recorded"));
		Assert.False(Shows("Win Tournament"));
		Run("tap QuickRaceBackButton", "wait 2", "tap TournamentButton", "wait 2");
		Assert.False(Shows("You have unlocked"));
	}

	[Fact]
	public void JetHeldUnfiredAtATournamentFinishLeavesTheCarItsPowerForTheNextPhase()
	{
		Start(Tournament(3, 0, 40, 12, 8, 6, 4, 3));		// the player leading before the fourth race
		Run("tap TournamentButton", "wait 2", "tap NextPhaseButton", "wait 3", "fingers 2", "until Get ready! 5", "wait 0.1");
		Give(Player, PowerupType.Jet);
		Run("until GO 5", "drive", "until Tap 300", "tapat 240 400", "wait 2");
		Run("key Menu", "wait 1", "tap TournamentButton", "wait 2", "tap NextPhaseButton", "wait 3", "fingers 2", "until GO 5");
		Assert.Equal(Car.ENGINE[(int)Player.driver.car.brand], Player.driver.car.enginePower);
		Run("drive", "until Tap 300");
		Assert.Equal("track5", Application.loadedLevelName);
	}

	// ---- Split screen

	[Fact]
	public void SplitScreenHalvesSteerTheirOwnCarsAndRankEachPlayer()
	{
		Start();
		Run("tap QuickRaceButton", "wait 2", "tap OpponentsBackButton", "tap OpponentsBackButton", "wait 0.5", "tap StartSplitScreenButton", "wait 2");
		GridScript gs = Race.gs;
		CarScript lower = gs.playerCarScripts[gs.lowerPlayerNumber], upper = gs.playerCarScripts[gs.upperPlayerNumber];
		Assert.Equal(2, Race.carsNo);
		Assert.False(Race.mainHud.gameObject.activeSelf);
		Assert.Equal(2, Commands.Shown().Count(s => s.StartsWith("Get ready!")));
		Run("until GO 5", "wait 1");
		Assert.Equal(2, Commands.Shown().Count(s => s.StartsWith("Lap ")));
		Assert.Equal(2, Commands.Shown().Count(s => s.StartsWith("Pos ")));

		// Each half's buttons lie in its own half and steer its own car only.
		Assert.True(lower.ins.rightRect.yMax < Screen.height / 2f && upper.ins.leftRect.yMin > Screen.height / 2f);
		Run(string.Format(CultureInfo.InvariantCulture, "tapat {0} {1}", upper.ins.rightRect.center.x, upper.ins.rightRect.center.y));
		Assert.True(upper.steer > 0f && lower.steer == 0f);
		Run(string.Format(CultureInfo.InvariantCulture, "tapat {0} {1}", lower.ins.leftRect.center.x, lower.ins.leftRect.center.y));
		Assert.True(lower.steer < 0f && upper.steer == 0f);

		// The first player home sees the interim ranking; both see the final one.
		Run("drive");
		Assert.True(Until(() => !lower.activeWp || !upper.activeWp, 200f));
		Assert.Equal(1, Commands.Shown().Count(s => s.StartsWith("QuickRace ranking")));
		Assert.True(Shows("1. Me"));
		Assert.False(Shows("Best lap time"));
		Assert.True(Until(() => Race.raceFinished, 200f));
		Run("tapat 240 400");		// too soon: the finish screen waits two seconds for a tap
		Assert.Equal(2, Commands.Shown().Count(s => s.StartsWith("QuickRace ranking")));
		Assert.Equal(2, Commands.Shown().Count(s => s.StartsWith("Best lap time")));
		Assert.True(Shows("The Opponent"));
		Run("until Tap 5", "tapat 240 400", "wait 1");
		Assert.Equal("main_menu_new03", Application.loadedLevelName);
	}

	// ---- In-race menu

	static float CameraDistance { get { return Vector3.Distance(Camera.main.transform.position, Player.transform.position); } }

	[Fact]
	public void InRaceMenuPausesResumesRestartsAndExits()
	{
		Start();
		QuickRace("until GO 10", "drive", "wait 2");
		Assert.InRange(CameraDistance, 5f, 15f);

		// The pause button: the four-button menu, time stands, the camera circles the car.
		Run("tap PauseButton");
		Assert.True(Race.isPaused);
		Assert.True(GameObject.Find("BigInGameMenu").guiTexture.enabled);
		Assert.False(GameObject.Find("PauseButton").guiTexture.enabled);
		string timer = Race.mh.timer.text;
		Vector3 orbit = Camera.main.transform.position;
		Run("wait 1");
		Assert.Equal(timer, Race.mh.timer.text);
		Assert.InRange(CameraDistance, 20.5f, 21.5f);
		Assert.NotEqual(orbit, Camera.main.transform.position);

		// Resume: "Get ready!" for a moment, then the race goes on behind the car.
		Run("tap BigInGameMenu 0.5 0.9");
		Assert.True(Shows("Get ready!"));
		Assert.False(GameObject.Find("BigInGameMenu").guiTexture.enabled);
		Run("wait 1.5");
		Assert.False(Race.isPaused);
		Assert.False(Shows("Get ready!"));
		Assert.NotEqual(timer, Race.mh.timer.text);
		Assert.InRange(CameraDistance, 5f, 15f);

		// The Menu key pauses and resumes too.
		Run("key Menu");
		Assert.True(Race.isPaused);
		Run("key Menu", "wait 1.5");
		Assert.False(Race.isPaused);

		// Restart: the same track from its countdown.
		StartScript first = Race;
		Run("tap PauseButton", "tap BigInGameMenu 0.5 0.7", "wait 0.5");
		Assert.True(first == null);
		Assert.Equal("track1", Application.loadedLevelName);
		Assert.True(Shows("Get ready!"));
		Assert.Equal(1f, Time.timeScale);

		// Exit to the menu; then Escape from a race.
		Run("until GO 10", "tap PauseButton", "tap BigInGameMenu 0.5 0.5", "wait 1");
		Assert.Equal("main_menu_new03", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
		QuickRace("until GO 10", "tap PauseButton", "key Escape", "wait 1");
		Assert.Equal("main_menu_new03", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Shows("Quick race"));
	}

	[Fact]
	public void TournamentRaceMenuHasNoRestartAndLeavingItCountsNothing()
	{
		string saved = Tournament(4, 4, 20, 12, 8, 6, 40, 3);
		Start(saved);
		Run("tap TournamentButton", "wait 2", "tap NextPhaseButton", "wait 3", "fingers 2", "until GO 5", "tap PauseButton");
		Assert.True(GameObject.Find("InGameMenu").guiTexture.enabled);
		Assert.False(GameObject.Find("BigInGameMenu").guiTexture.enabled);
		Run("tap InGameMenu 0.5 0.7", "wait 1");		// the second of three: exit
		Assert.Equal("main_menu_new03", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(4, Config.tournament.phase);
		Assert.Equal(saved, "\"All.Tournament\": \"s:" + EngineHost.Prefs["All.Tournament"] + "\"");
	}

	// ---- Wrong way

	static bool FacesItsTarget(CarScript car) { return Vector3.Dot(car.currentTarget - car.transform.position, car.transform.right) > 0f; }

	/// <summary>On its wheels, within some 25 degrees (a reflip may pitch it; the plain physics turns cars only about the vertical).</summary>
	static bool Upright(CarScript car) { return Vector3.Dot(car.transform.forward, Vector3.up) > 0.9f; }

	/// <summary>A U-turn from the grid (the first straight runs along +x), towards the side with more room.</summary>
	static string UTurn { get { return Player.transform.position.z < 0f ? "hold LeftButton 1.5" : "hold RightButton 1.5"; } }

	[Fact]
	public void ReflipButtonShowsWhenFacingAwayAndTurnsTheCarBack()
	{
		Start();
		QuickRace("until GO 10");
		GameObject reflip = GameObject.Find("ReflipButton");
		Assert.False(reflip.guiTexture.enabled);
		Run(UTurn, "wait 0.5");
		Assert.False(FacesItsTarget(Player));
		Assert.True(reflip.guiTexture.enabled);
		Run("tap ReflipButton", "wait 1");
		Assert.True(FacesItsTarget(Player));
		Assert.True(Upright(Player));
		Assert.False(reflip.guiTexture.enabled);
	}

	[Fact]
	public void NoReflipOnHardNorInATimeTrial()
	{
		Start("\"All.Difficulty\": \"i:2\"");
		QuickRace("until GO 10");
		Run(UTurn, "wait 0.5");
		Assert.False(FacesItsTarget(Player));
		Assert.False(Config.reflipEnabled);
		Assert.False(GameObject.Find("ReflipButton").guiTexture.enabled);

		Start();
		Run("tap TimeTrialButton", "wait 2", "tap StartTimeTrialButton", "until GO 10");
		Run(UTurn, "wait 0.5");
		Assert.False(FacesItsTarget(Player));
		Assert.False(Config.reflipEnabled);
		Assert.False(GameObject.Find("ReflipButton").guiTexture.enabled);
	}

	[Fact]
	public void CarOnItsRoofIsPutBackOnTheRoad()
	{
		Start();
		QuickRace("until GO 10", "wait 3");
		CarScript car = Cars.First(c => c.isAI);
		car.transform.Rotate(Vector3.right, 180f);		// rolled over: its wheels up
		Assert.False(Upright(car));
		Run("wait 3");
		Assert.True(Upright(car));
		Assert.True(FacesItsTarget(car));
		Assert.InRange(car.transform.position.y, 0f, 1f);		// landed
		int wp = car.wpNo;
		Run("wait 3");
		Assert.NotEqual(wp, car.wpNo);		// racing on

		// Rolled over on the far straight (its road between z 73 and 87) with no wall beyond it:
		// put back on the road all the same.
		Start();
		Run("tap TimeTrialButton", "wait 2", "tap StartTimeTrialButton", "until GO 10", "drive");
		Assert.True(Until(() => Player.transform.position.z > 75f && Mathf.Abs(Player.transform.position.x) < 20f, 30f));
		GameObject.Find("OuterWallNorth").SetActive(false);
		Player.transform.Rotate(Vector3.right, 180f);
		Assert.True(Until(() => Upright(Player), 3f));
		Assert.InRange(Player.transform.position.z, 73f, 87f);
	}

	// ---- Powerups

	/// <summary>
	/// The car drives into a pickup whose draw comes out as that type: the engine's random numbers
	/// are seeded for it, and the pickup gets the trigger message the physics step sends.
	/// </summary>
	static GameObject Give(CarScript car, PowerupType type, int draws = 5)
	{
		int seed = 0;
		do Random.seed = ++seed; while (Random.Range(1, draws) != (int)type);
		Random.seed = seed;
		GameObject pickup = (GameObject)Object.Instantiate(Race.powerupPrefab, Vector3.up * -100f, Quaternion.identity);
		pickup.SendMessage("OnTriggerEnter", car.collider);
		return pickup;
	}

	/// <summary>The car stands alongside the other one, at the sideways and lengthwise offsets.</summary>
	static void Alongside(CarScript car, CarScript other, float side, float along)
	{
		car.transform.rotation = other.transform.rotation;
		car.transform.position = other.transform.position + other.transform.up * side + other.transform.right * along;
	}

	/// <summary>The pickups lying on the track taken away, so that a car's next powerup is the test's.</summary>
	static void ClearTrack()
	{
		foreach (PowerupPickup p in Object.FindObjectsOfType(typeof(PowerupPickup))) p.transform.position = Vector3.up * -100f;
	}

	/// <summary>An AI car racing without a powerup that meets the condition, once there is one.</summary>
	static CarScript Free(Func<CarScript, bool> condition)
	{
		CarScript free = null;
		Assert.True(Until(() => (free = Cars.FirstOrDefault(c => c.isAI && !c.disengaged && c.powerup == PowerupType.None && condition(c))) != null, 20f));
		return free;
	}

	static string FireIcon { get { return Race.mh.fireButton.guiTexture.enabled ? Race.mh.fireButton.guiTexture.texture.name : null; } }

	[Fact]
	public void PowerupsAreSpawnedAndPickedUpButNotInTimeTrials()
	{
		Start();
		QuickRace("until Get ready! 5", "wait 0.1");
		Assert.Empty(Object.FindObjectsOfType(typeof(PowerupPickup)));
		Run("until GO 5", "drive", "wait 1");
		PowerupPickup spawned = (PowerupPickup)Object.FindObjectOfType(typeof(PowerupPickup));
		Assert.Contains(Race.gs.wps, wp => Vector3.Distance(wp.transform.position, spawned.transform.position) < 0.01f);
		Assert.True(Until(() => Cars.Any(c => c.powerup != PowerupType.None), 60f));	// a car drove through one
		// One every five seconds, at a waypoint without one, three at most: once the cars have stopped, three lie there.
		Run("until Tap 120", "wait 16");
		PowerupPickup[] lying = Object.FindObjectsOfType(typeof(PowerupPickup)).Cast<PowerupPickup>().ToArray();
		Assert.Equal(3, lying.Select(p => Array.FindIndex(Race.gs.wps, wp => Vector3.Distance(wp.transform.position, p.transform.position) < 0.01f)).Where(i => i >= 0).Distinct().Count());

		Start();
		Run("tap TimeTrialButton", "wait 2", "tap StartTimeTrialButton", "until GO 10", "drive", "wait 15");
		Assert.Empty(Object.FindObjectsOfType(typeof(PowerupPickup)));
	}

	[Fact]
	public void PlayerFiresEachPowerupWithTheFireButton()
	{
		Start();
		QuickRace("until Get ready! 5", "wait 0.1");
		// Picked up during the countdown: a time warp, swapped at the next pickup, which can't be replaced.
		Give(Player, PowerupType.TimeWarp);
		Assert.Equal("timewarp_icon", FireIcon);
		Give(Player, PowerupType.Elbows, 4);
		Run("wait 0.1");
		Assert.True(Shows("TimeWarp replaced with Elbows"));
		GameObject left = Give(Player, PowerupType.Switcher);
		Run("wait 0.1");
		Assert.True(Shows("Can't replace Elbows"));
		Assert.True(left != null);		// the pickup stays for another car
		Assert.Equal("elbows_icon", FireIcon);
		Assert.Equal(0.2f, Race.mh.fireButton.guiTexture.color.a);
		Run("wait 3");
		Assert.False(Shows("Can't replace"));

		// Elbows: three opponents drawn up alongside, all shoved at once.
		CarScript[] ai = Cars.Where(c => c.isAI).ToArray();
		Alongside(ai[0], Player, 1.6f, 1.2f);
		Alongside(ai[1], Player, 1.6f, -1.2f);
		Alongside(ai[2], Player, -1.6f, 0f);
		Run("until GO 5", "hold FireButton 0.2");
		Assert.Null(FireIcon);
		Assert.Equal(PowerupType.None, Player.powerup);
		Assert.True(Unlocked(Achievement.two_elbows) && Unlocked(Achievement.three_elbows));
		Assert.All(ai, c => Assert.True(Mathf.Abs(Vector3.Dot(c.transform.position - Player.transform.position, Player.transform.up)) > 1.65f));	// shoved (a trolley: 10 t)
		Assert.True(GameObject.Find("ElbowsEffect(Clone)").audio.isPlaying);

		// The switcher, with hands off the wheel till the wall of the first turn: places with the first
		// car to pass, one just elbowed (torment).
		Give(Player, PowerupType.Switcher);
		Assert.Equal("switcher_icon", FireIcon);
		Vector3 was = Vector3.zero;
		int[] wpNo = null;
		Assert.True(Until(() => {
			// The player presses fire once the button lights up: there is a car to switch with.
			was = Player.transform.position;
			wpNo = Cars.Select(c => c.wpNo).ToArray();
			if (Race.mh.fireButton.guiTexture.color.a > 0.5f) Run("tap FireButton");
			return Player.powerup == PowerupType.None;
		}, 30f));
		Assert.Null(FireIcon);
		CarScript switched = ai.OrderBy(c => Vector3.Distance(c.transform.position, was)).First();
		Assert.InRange(Vector3.Distance(switched.transform.position, was), 0f, 2f);
		// The place's waypoint progress goes with it (a waypoint may have been passed since).
		Assert.InRange(Player.wpNo - wpNo[switched.carNumber], 0, 1);
		Assert.InRange(switched.wpNo - wpNo[Player.carNumber], 0, 1);
		Assert.True(Unlocked(Achievement.torment_master));
		Run("drive");

		// The jet: more power for its time, a trail of see-through copies; then every powerup has been used.
		ClearTrack();
		Give(Player, PowerupType.Jet);
		float power = Player.driver.car.enginePower;
		Run("tap FireButton");
		Assert.Equal(power * 1.5f, Player.driver.car.enginePower, 3);
		GameObject[] trail = Object.FindObjectsOfType(typeof(MeshFilter)).Cast<MeshFilter>().Select(m => m.gameObject)
			.Where(g => g.name == "Spectre" && Vector3.Distance(g.transform.position, Player.transform.position) < 3f).ToArray();
		Assert.Equal(8, trail.Length);
		Assert.True(Unlocked(Achievement.all_powerups));
		JetPowerup jet = Player.GetComponent<JetPowerup>();
		Assert.True(Until(() => jet == null, 7f));
		Assert.Null(FireIcon);
		Assert.Equal(power, Player.driver.car.enginePower);

		// The time warp: every other car held to half its top speed for four seconds.
		ClearTrack();
		Give(Player, PowerupType.TimeWarp);
		Assert.Equal("timewarp_icon", FireIcon);
		Run("tap FireButton");
		Assert.All(trail, g => Assert.True(g == null));		// the jet's trail went with it
		Assert.True(Player.timewarpOn);
		Assert.True(Player.audio.isPlaying && Player.audio.clip.name == "timewarp");
		Assert.True(Until(() => ai.All(c => c.rigidbody.velocity.magnitude < c.driver.car.topSpeed * 0.5f + 0.5f), 1f));	// one step's push past the hold
		Run("wait 3");
		Assert.True(Player.timewarpOn);
		Assert.True(Until(() => !Player.timewarpOn, 1.5f));
		Assert.Null(FireIcon);
	}

	[Fact]
	public void AiCarsFireEachPowerup()
	{
		Start();
		QuickRace("until Get ready! 5", "wait 0.1");
		CarScript[] ai = Cars.Where(c => c.isAI).ToArray();
		// Elbows: a car alongside at the start is shoved once its turning reflexes allow.
		Give(ai[0], PowerupType.Elbows);
		Alongside(ai[1], ai[0], 1.6f, 0f);
		Run("until GO 5");
		Assert.True(Until(() => ai[0].powerup == PowerupType.None, 3f));
		Assert.True(ai[1].GetComponent<FastCollisions>().enabled);		// shoved: guarded against going through walls
		Assert.Equal(CollisionDetectionMode.Continuous, ai[1].rigidbody.collisionDetectionMode);

		// The jet: fired at once.
		Give(ai[2], PowerupType.Jet);
		Assert.Equal(PowerupType.Jet, ai[2].powerup);
		float power = ai[2].driver.car.enginePower;
		JetPowerup jet = ai[2].GetComponent<JetPowerup>();
		Run("wait 0.1");
		Assert.Equal(power * 1.5f, ai[2].driver.car.enginePower, 3);
		Assert.True(Until(() => jet == null, 7f));
		Assert.Equal(power, ai[2].driver.car.enginePower);

		// The switcher: at once, with the car just ahead.
		Run("drive", "wait 3");
		Func<CarScript, int> passes = c => Race.gs.wpScripts.Sum(w => w.checkpoint.lapCount[c.carNumber]);
		CarScript last = Free(c => !c.onStart && Cars.Any(o => !o.onStart && Race.lapRecord[o.carNumber] == Race.lapRecord[c.carNumber]
			&& Race.cheatsRecord[o.carNumber] == Race.cheatsRecord[c.carNumber] && passes(o) > passes(c)));	// a car ahead between the same crossings of the line
		Give(last, PowerupType.Switcher);
		Assert.Equal(PowerupType.Switcher, last.powerup);
		Vector3 was = Vector3.zero;
		Assert.True(Until(() => {
			if (last.powerup == PowerupType.None) return true;
			was = last.transform.position;
			return false;
		}, 10f));
		Assert.Contains(Cars, c => c != last && Vector3.Distance(c.transform.position, was) < 2f);

		// A time warp swapped at a pickup before its first frame is over never fires.
		CarScript swapper = Free(c => true);
		Give(swapper, PowerupType.TimeWarp);
		Object.Instantiate(Race.powerupPrefab, swapper.transform.position, Quaternion.identity);
		Run("wait 0.1");
		Assert.NotEqual(PowerupType.TimeWarp, swapper.powerup);
		Assert.False(swapper.timewarpOn);

		// The time warp: at once; the others, the player too, held to half their top speed.
		CarScript warper = Free(c => true);
		ClearTrack();
		Give(warper, PowerupType.TimeWarp);
		Assert.True(Until(() => Cars.All(c => c == warper || c.rigidbody.velocity.magnitude < c.driver.car.topSpeed * 0.5f + 0.5f), 1f));
		Run("wait 3");
		Assert.True(warper.timewarpOn);
		Assert.True(Until(() => !warper.timewarpOn, 1.5f));
		Assert.Equal(PowerupType.None, warper.powerup);
		Assert.False(Unlocked(Achievement.two_elbows) || Unlocked(Achievement.torment_master) || Unlocked(Achievement.all_powerups));
	}

	// ---- Obstacles and collisions

	static Rigidbody[] Obstacles { get { return Object.FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>().Where(r => r.gameObject.layer == LayerMask.NameToLayer("Obstacle")).ToArray(); } }

	[Fact]
	public void ObstaclesPlacedByDifficultyAreHitWithSoundsAndCounted()
	{
		int[] placed = { 0, 1, 3 };
		foreach (Difficulty d in Enum.GetValues(typeof(Difficulty))) {
			Start("\"All.Difficulty\": \"i:" + (int)d + "\"");
			QuickRace("until Get ready! 5", "wait 0.1");
			Assert.Equal(placed[(int)d], Obstacles.Length);
		}
		// On Hard, from a grid with an obstacle just before the player and an opponent just behind:
		// back into the opponent, then, hands off the wheel, into the obstacle and the wall of the
		// first turn; each hit with its sound.
		Transform obstacle = Obstacles[0].transform.parent;
		obstacle.position = Player.transform.position + Player.transform.right * 1.5f;
		Alongside(Cars.First(c => c.isAI), Player, 0f, -3f);
		Run("until GO 5", "hold DownButton 0.5");
		ColDetect player = Player.GetComponent<ColDetect>();
		Assert.True(Until(() => player.collCarAudio.isPlaying, 2f));
		bool obstacleSound = false, wallSound = false;
		Assert.True(Until(() => {
			obstacleSound |= obstacle.audio.isPlaying;
			wallSound |= player.collCollAudio.isPlaying;
			return obstacleSound && wallSound;
		}, 10f));
		Assert.True(Config.achievements.hitObstacle && Config.achievements.hitOpponent);
		Run("drive", "until Tap 120");
		Assert.False(Unlocked(Achievement.avoid_obstacles));
	}

	[Fact]
	public void PlayerHittingAWallHeadOnIsLeftAloneAndScrapingItIsTurnedAway()
	{
		Start();
		QuickRace("until GO 10");
		// Driven at the first straight's outer wall (z -7), its heading from +x towards -z.
		Action<float, float> into = (x, degrees) => {
			Player.transform.rotation = Quaternion.AngleAxis(degrees, Vector3.up) * Quaternion.LookRotation(Vector3.up, -Vector3.forward);
			Player.transform.position = new Vector3(x, Player.transform.position.y, -5.5f);
			Player.rigidbody.velocity = Player.transform.right * 8f;
		};
		into(20f, 90f);
		Run("wait 1");
		Assert.Equal(-90f, Heading(Player), 1);
		into(-15f, 10f);
		Run("wait 1");
		Assert.InRange(Heading(Player), -5f, 0f);		// turned back along the wall
	}

	[Fact]
	public void AiCarsPassAndBackAway()
	{
		Start();
		QuickRace("until Get ready! 5", "wait 0.1");
		CarScript[] ai = Cars.Where(c => c.isAI).ToArray();
		// One car before the grid on the middle of the road, a barrier eighteen metres on and a little to its -z
		// side; another nose to the outer wall.
		ai[0].transform.position = new Vector3(-2f, ai[0].transform.position.y, 0f);
		ai[0].transform.rotation = Quaternion.LookRotation(Vector3.up, -Vector3.forward);		// upright (its z), its x along the road
		Object.Instantiate(Race.ts.obstaclePrefabs[1], new Vector3(16f, ai[0].transform.position.y, -0.5f), Quaternion.identity);
		ai[1].transform.position = new Vector3(ai[1].transform.position.x, ai[1].transform.position.y, -5.5f);
		ai[1].transform.rotation = Quaternion.LookRotation(Vector3.up, -Vector3.right);		// its x along -z
		Run("until GO 5");
		bool passed = false, backed = false;
		float passSteer = 0f;
		Assert.True(Until(() => {
			if (!passed && ai[0].ai.state == AiState.Passing) passSteer = ai[0].ai.steer;
			passed |= ai[0].ai.state == AiState.Passing;
			backed |= ai[1].ai.state == AiState.Retracting && ai[1].ai.throttle < 0f;
			return passed && backed;
		}, 3f));
		Assert.True(passSteer < 0f);		// round the barrier's +z side, away from its centre (the car's up is -z)
		Assert.True(Until(() => ai[1].wpNo > 0, 10f));		// then drove on round the track
	}

	// ---- Cameras, labels and the cars' effects

	[Fact]
	public void CameraFollowsTheCarThenCirclesItAfterTheFinish()
	{
		Start();
		QuickRace("until GO 10", "drive", "wait 3");
		Transform cam = Camera.main.transform;
		Assert.IsType<FollowCamera>(Camera.main.GetComponent<CarCameraBase>());
		Assert.InRange(CameraDistance, 5f, 15f);
		Assert.True(Vector3.Dot(Player.transform.position - cam.position, Player.transform.right) > 0f);	// behind it
		Run("wait 5");
		Assert.InRange(CameraDistance, 5f, 15f);

		Assert.True(Until(() => !Player.activeWp, 120f));
		Run("wait 2.5");
		Vector3 orbit = cam.position;
		Assert.InRange(CameraDistance, 20.5f, 21.5f);
		Run("wait 1");
		Assert.InRange(CameraDistance, 20.5f, 21.5f);
		Assert.NotEqual(orbit, cam.position);
	}

	[Fact]
	public void LabelsInTheCountdownThenSkidmarksSmokeAndEngineSound()
	{
		Start();
		QuickRace("until Get ready! 5", "wait 0.1");
		// Each car in view has its driver named beside it until the start.
		CarScript[] inView = Cars.Where(c => Camera.main.WorldToViewportPoint(c.transform.position) is { z: > 0f, x: > 0f and < 0.95f, y: > 0f and < 0.9f }).ToArray();
		Assert.Contains(Player, inView);
		Assert.All(inView, c => Assert.True(Shows(c.driver.name)));
		Run("wait 2");
		EngineSound engine = Player.GetComponent<EngineSound>();
		float idle = engine.FAudio.pitch;
		Assert.All(Cars, c => Assert.True(c.GetComponent<EngineSound>().FAudio.isPlaying && c.engineStartAudio.isPlaying));
		Run("until GO 5", "wait 1.1");
		Assert.All(inView, c => Assert.False(Shows(c.driver.name + "  ")));

		// Racing: the engine note rises with speed; the tyres squeal, smoke and mark the road in the corners.
		Run("drive");
		bool squeal = false, smoke = false;
		Assert.True(Until(() => {
			squeal |= Cars.Any(c => c.skidAudio.volume > 0f);
			smoke |= Race.skidSmokeEmitter.particleCount > 0;
			return Player.wpNo > 20;
		}, 60f));
		Assert.True(engine.FAudio.pitch > idle * 1.3f);
		Assert.True(squeal && smoke);
		Assert.True((int)typeof(SkidmarksScript).GetField("next", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Race.skidmarksScript) > 0);
	}
}
