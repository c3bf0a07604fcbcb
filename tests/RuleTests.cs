// Rule tests of the game's scoring: achievements, the tournament, checkpoints, sudden death and
// waypoints, run on the engine stand-in with the game's own objects.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RuleTests
{
	public RuleTests()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		EngineHost.Reset();
		Commands.ProjectSettings();	// the layer names, before a script's static fields read them
	}

	// The config as the menu's holder makes it, from the prefs, set for a race as StartScript sets it.
	static CurrentConfig Config(GameMode mode = GameMode.QuickRace, int opponents = 3, int laps = 2)
	{
		CurrentConfig cc = new GameObject("CurrentConfigHolder").AddComponent<CurrentConfig>();
		cc.gameMode = mode;
		cc.opponentsNumber = opponents;
		cc.lapsNumber = laps;
		cc.achievements.InitRaceSettings(cc);
		return cc;
	}

	static void AssertUnlocked(Achievements a, bool unlocked, params Achievement[] which)
	{
		foreach (Achievement x in which) Assert.True(a.isUnlocked(x) == unlocked, x + (unlocked ? " locked" : " unlocked"));
	}

	// ---- Achievements

	[Fact]
	public void AchievementsSavedStringReadsBack()
	{
		Achievements a = Config().achievements;
		Assert.DoesNotContain(true, a.unlockedAchievements);
		Assert.All(a.bestTrackRank, r => Assert.Equal(6, r));

		CurrentConfig cc = Config();
		a = cc.achievements;
		a.unlockedAchievements[(int)Achievement.win_track1] = true;
		a.newAchievements[(int)Achievement.track6_designer_interceptor] = true;
		a.bestTrackRank[5] = 2;
		a.wonTourWithCar[5] = true;
		a.tourPoints = 123;
		a.mileageLaps = 45;
		a.wonQRWithCar[5, 5] = a.wonQRWithCar[0, 1] = true;
		a.madeTTWithCar[2, 3] = true;
		a.tourMinimalist = true;
		cc.SaveAchievements();
		Assert.Equivalent(a, Config().achievements, true);
	}

	[Fact]
	public void TimeTrialsUnlockDesignerAndAllCarsAchievements()
	{
		Achievements a = Config(GameMode.TimeTrial, 0, 1).achievements;
		a.FinishedRace(Track.Track2, CarBrand.Truck, 0, 28.36f);	// the designer's own time
		AssertUnlocked(a, false, Achievement.track2_designer_truck);
		a.FinishedRace(Track.Track2, CarBrand.Truck, 0, 28.3f);
		AssertUnlocked(a, true, Achievement.track2_designer_truck);
		Assert.Equal(1, a.newAchievements.Count(n => n));

		for (CarBrand b = CarBrand.Beetle; b < CarBrand.Interceptor; b++) a.FinishedRace(Track.Track2, b, 0, 99f);
		AssertUnlocked(a, false, Achievement.all_cars_trial);
		a.FinishedRace(Track.Track2, CarBrand.Interceptor, 0, 99f);
		AssertUnlocked(a, true, Achievement.all_cars_trial);
		AssertUnlocked(a, false, Achievement.all_cars_all_trials, Achievement.avoid_obstacles);
		foreach (Track t in Enum.GetValues(typeof(Track)))
			for (CarBrand b = CarBrand.Beetle; b <= CarBrand.Interceptor; b++) a.FinishedRace(t, b, 0, 99f);
		AssertUnlocked(a, true, Achievement.all_cars_all_trials);
	}

	[Fact]
	public void CleanQuickRaceWinUnlocksRaceAchievements()
	{
		Achievements a = Config(GameMode.QuickRace, CurrentConfig.MAX_OPP_NUMBER, 4).achievements;
		foreach (int s in new[] { 6, 4, 1 }) a.RecordStanding(s);	// from last to first, never passed
		a.FinishedRace(Track.Track3, CarBrand.Pod, 0, 60f);
		AssertUnlocked(a, true, Achievement.win_track3, Achievement.always_the_first, Achievement.avoid_obstacles,
			Achievement.avoid_opponents, Achievement.last_first, Achievement.never_passed);
		AssertUnlocked(a, false, Achievement.win_all_tracks, Achievement.all_on_the_box, Achievement.total_domination);
		Assert.Equal(1, a.bestTrackRank[(int)Track.Track3]);
		Assert.True(a.wonQRWithCar[(int)Track.Track3, (int)CarBrand.Pod - 1]);
		Assert.Equal(a.ToString(), PlayerPrefs.GetString("All.Achievements"));
	}

	[Fact]
	public void QuickRaceAchievementsNeedTheirConditions()
	{
		// Full field, 3 laps, hit an obstacle and an opponent, passed once, never last.
		Achievements a = Config(GameMode.QuickRace, CurrentConfig.MAX_OPP_NUMBER, 3).achievements;
		a.hitObstacle = a.hitOpponent = true;
		foreach (int s in new[] { 1, 2, 1 }) a.RecordStanding(s);
		a.FinishedRace(Track.Track1, CarBrand.Beetle, 0, 60f);
		AssertUnlocked(a, true, Achievement.win_track1);
		AssertUnlocked(a, false, Achievement.always_the_first, Achievement.avoid_obstacles, Achievement.avoid_opponents,
			Achievement.last_first, Achievement.never_passed);

		// Against three: clean and last once, but only a full field counts.
		a = Config(GameMode.QuickRace, 3, 4).achievements;
		foreach (int s in new[] { 4, 1 }) a.RecordStanding(s);
		a.FinishedRace(Track.Track2, CarBrand.Beetle, 0, 60f);
		AssertUnlocked(a, true, Achievement.win_track2, Achievement.always_the_first, Achievement.avoid_obstacles);
		AssertUnlocked(a, false, Achievement.avoid_opponents, Achievement.last_first);
		Assert.Equal(6, a.bestTrackRank[(int)Track.Track2]);
	}

	[Fact]
	public void RaceFlagsDoNotCarryIntoTheNextRace()
	{
		// A 4-lap race (always-first armed, never cleared at a lap) lost: hit, passed, last once.
		CurrentConfig cc = Config(GameMode.QuickRace, CurrentConfig.MAX_OPP_NUMBER, 4);
		Achievements a = cc.achievements;
		a.hitObstacle = true;
		foreach (int s in new[] { 1, 2, 6 }) a.RecordStanding(s);
		a.FinishedRace(Track.Track1, CarBrand.Beetle, 1, 60f);

		cc.lapsNumber = 3;
		a.InitRaceSettings(cc);		// the next race, of 3 laps: no hits, never passed, never last
		foreach (int s in new[] { 3, 1 }) a.RecordStanding(s);
		a.FinishedRace(Track.Track2, CarBrand.Beetle, 0, 60f);
		AssertUnlocked(a, true, Achievement.avoid_obstacles, Achievement.never_passed);
		AssertUnlocked(a, false, Achievement.always_the_first, Achievement.last_first);
	}

	[Fact]
	public void RecordsAcrossTracksAndCarsUnlockTheirAchievements()
	{
		Achievements a = Config(GameMode.QuickRace, CurrentConfig.MAX_OPP_NUMBER, 2).achievements;
		foreach (Track t in Enum.GetValues(typeof(Track))) {
			AssertUnlocked(a, false, Achievement.all_on_the_box);
			a.FinishedRace(t, CarBrand.Beetle, 2, 60f);		// third everywhere
		}
		AssertUnlocked(a, true, Achievement.all_on_the_box);

		foreach (Track t in Enum.GetValues(typeof(Track))) {
			AssertUnlocked(a, false, Achievement.win_all_tracks);
			for (CarBrand b = CarBrand.Beetle; b <= CarBrand.Interceptor; b++) {
				AssertUnlocked(a, false, Achievement.total_domination);
				a.FinishedRace(t, b, 0, 60f);
			}
		}
		AssertUnlocked(a, true, Achievement.win_all_tracks, Achievement.total_domination);

		while (a.mileageLaps < Achievements.MILEAGE_LAPS_SMALL) a.FinishedRace(Track.Track1, CarBrand.Beetle, 5, 60f);
		AssertUnlocked(a, false, Achievement.mileage_small_time);
		a.FinishedRace(Track.Track1, CarBrand.Beetle, 5, 60f);	// the 51st race
		AssertUnlocked(a, true, Achievement.mileage_small_time);
	}

	// ---- Tournament

	// A tournament race as Finish ends it: each driver's zero-based rank and time (60 s unless
	// given), then the next phase; with achievements, the player's finish.
	static void Race(Tournament t, int[] order, params float[] times)
	{
		for (int r = 0; r < order.Length; r++) t.UpdateResult(t.drivers[order[r]].name, r, times.Length > 0 ? times[r] : 60f);
		t.phase++;
	}

	static void Race(CurrentConfig cc, params int[] order)
	{
		Tournament t = cc.tournament;
		Race(t, order);
		cc.achievements.FinishedRace(Tournament.TOUR_TRACKS[t.phase - 1], cc.car, Array.IndexOf(order, t.playerNumber), 60f);
	}

	static int[] Others(Tournament t) { return Enumerable.Range(0, t.drivers.Length).Where(i => i != t.playerNumber).ToArray(); }

	[Fact]
	public void TournamentStandingGoesByPointsThenTimeAndTheLeaderWinsAtTheEnd()
	{
		Tournament t = new Tournament(Config());
		int p = t.playerNumber;
		int[] o = Others(t);
		int a = o[0], b = o[1], c = o[2], d = o[3], e = o[4];
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, t.DriverStanding());

		Race(t, new[] { a, p, b, c, d, e });
		Assert.Equal(new[] { a, p, b, c, d, e }, t.DriverStanding());
		Race(t, new[] { b, p, a, c, d }, 50f, 60f, 70f, 60f, 60f);	// a and b on 14 points, b faster
		Assert.Equal(new[] { b, a, p, c, d, e }, t.DriverStanding());
		Race(t, new[] { p, c, b, a });
		Race(t, new[] { p, b, a });
		Assert.True(t.PlayerQualified());
		Assert.False(t.PlayerWon());		// leading, with the final still to run
		Race(t, new[] { b, p });
		Assert.Equal(new[] { 38, 34 }, new[] { t.GetPoints(t.drivers[p].name), t.GetPoints(t.drivers[b].name) });
		Assert.True(t.PlayerWon());
		Assert.False(t.PlayerQualified());
	}

	[Fact]
	public void TournamentQualifiesTheNextPhasesGrid()
	{
		Tournament t = new Tournament(Config());
		int p = t.playerNumber;
		int[] o = Others(t);
		Race(t, new[] { o[0], o[1], o[2], o[3], p, o[4] });	// fifth: the last of the five to race next
		Assert.True(t.PlayerQualified());
		Race(t, new[] { o[0], o[1], o[2], o[3], p });		// fifth again: four race next
		Assert.Equal(4, Array.IndexOf(t.DriverStanding(), p));
		Assert.False(t.PlayerQualified());
	}

	[Fact]
	public void TournamentSavedStringReadsBack()
	{
		CurrentConfig cc = Config();
		cc.car = CarBrand.Truck;
		cc.tournament = new Tournament(cc);
		Tournament t = cc.tournament;
		Race(t, t.DriverStanding(), 61.25f, 62.5f, 63f, 64.75f, 65f, 66.125f);
		t.playerUsedPowerup = true;
		cc.SaveTournament();

		Tournament u = Config().tournament;
		Assert.Equivalent(t, u, true);
		Assert.Equal(CarBrand.Truck, u.drivers[u.playerNumber].car.brand);
		Assert.False(u.drivers[u.playerNumber].isAI);

		// A save from an older build is dropped.
		PlayerPrefs.SetInt("All.BuildId", CurrentConfig.BUILD_ID - 1);
		Assert.Null(Config().tournament);
		Assert.False(PlayerPrefs.HasKey("All.Tournament"));
	}

	[Fact]
	public void TournamentWonOutrightUnlocksTheWinnersAchievements()
	{
		CurrentConfig cc = Config(GameMode.Tournament);
		cc.car = CarBrand.Pod;
		cc.tournament = new Tournament(cc);
		Achievements a = cc.achievements;
		a.tourPoints = 55;
		a.tourMinimalist = true;	// from an earlier tournament
		for (int b = 0; b < a.wonTourWithCar.Length; b++) a.wonTourWithCar[b] = b != (int)CarBrand.Pod - 1;
		int p = cc.tournament.playerNumber;
		int[] o = Others(cc.tournament);

		Race(cc, new[] { p, o[0], o[1], o[2], o[3], o[4] });
		AssertUnlocked(a, true, Achievement.qualified);
		for (int phase = 1; phase < Tournament.PHASES; phase++) {
			AssertUnlocked(a, false, Achievement.win_tournament, Achievement.tourpoints_small_time);
			Race(cc, new[] { p }.Concat(o.Take(Tournament.PHASE_CARS[phase] - 1)).ToArray());
		}
		AssertUnlocked(a, true, Achievement.win_tournament, Achievement.all_cars_tournament, Achievement.dominate_tournament,
			Achievement.no_powerup_tournament, Achievement.tourpoints_small_time);
		AssertUnlocked(a, false, Achievement.tour_minimalist);
		Assert.True(a.firstTourTriumph);
	}

	[Fact]
	public void TournamentOnTheLastQualifyingPlaceUnlocksMinimalist()
	{
		CurrentConfig cc = Config(GameMode.Tournament);
		cc.tournament = new Tournament(cc);
		Achievements a = cc.achievements;
		int p = cc.tournament.playerNumber;
		int[] o = Others(cc.tournament);
		int x = o[0], y = o[1], z = o[2];

		Race(cc, new[] { x, y, z, o[3], p, o[4] });
		Race(cc, new[] { x, y, p, z, o[3] });
		Race(cc, new[] { x, p, y, z });
		Race(cc, new[] { p, x, y });
		Assert.Equal(new[] { x, p }, cc.tournament.DriverStanding().Take(2));
		AssertUnlocked(a, false, Achievement.tour_minimalist);
		Race(cc, new[] { x, p });
		AssertUnlocked(a, true, Achievement.qualified, Achievement.tour_minimalist);
		AssertUnlocked(a, false, Achievement.win_tournament);
	}

	// ---- A race: checkpoints, sudden death, waypoints

	static readonly FieldInfo DeltaText = typeof(MainHud).GetField("delta", BindingFlags.NonPublic | BindingFlags.Instance);

	static Vector3 X(float x) { return new Vector3(x, 0f, 0f); }

	static GameObject Asleep(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	// A race as StartScript.Start and GridScript.SetupGrid leave it, with the scripts that would run
	// it asleep: carsNo cars at waypoint 0 (car 0 the player with the HUD, the rest AI), lapsNo laps,
	// and waypoints at the given points (triggers across the x axis, forward +x), each with its
	// checkpoint.
	static StartScript Race(int carsNo, int lapsNo, params Vector3[] points)
	{
		StartScript ss = Asleep("Track").AddComponent<StartScript>();
		ss.currentConfig = Config(GameMode.QuickRace, carsNo - 1, lapsNo);
		ss.carsNo = carsNo;
		ss.lapsNo = lapsNo;
		ss.lapStartTime = new float[carsNo]; ss.lapRecord = new int[carsNo]; ss.totalTime = new float[carsNo];
		ss.timeRecord = new float[carsNo, lapsNo];
		ss.finalRanks = Enumerable.Repeat(-1, carsNo).ToArray();
		ss.mh = Asleep("MainHud").AddComponent<MainHud>();
		DeltaText.SetValue(ss.mh, new GameObject("DeltaText").AddComponent<GUIText>());

		GridScript gs = ss.gs = Asleep("Grid").AddComponent<GridScript>();
		gs.wps = new GameObject[points.Length];
		gs.wpScripts = new WaypointScript[points.Length];
		for (int w = 0; w < points.Length; w++) {
			GameObject wp = gs.wps[w] = new GameObject("wp" + w);
			wp.tag = "wp";
			wp.transform.position = points[w];
			BoxCollider box = wp.AddComponent<BoxCollider>();
			box.isTrigger = true; box.size = new Vector3(1f, 4f, 10f);
			gs.wpScripts[w] = wp.AddComponent<WaypointScript>();
			gs.wpScripts[w].SetupWaypoint(carsNo, ss);
		}

		gs.aiCarScripts = new CarScript[carsNo];
		for (int i = 0; i < carsNo; i++) {
			GameObject car = new GameObject("car" + i);
			car.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 1f);
			car.AddComponent<Rigidbody>().isKinematic = true;
			CarScript cs = car.AddComponent<CarScript>();
			cs.enabled = false;
			cs.carNumber = i; cs.isAI = i > 0; cs.start = ss;
			cs.wps = gs.wps; cs.activeWp = gs.wps[0].transform;
			cs.driver = new Driver(i, cs.isAI, ss.currentConfig, false);
			if (cs.isAI) {
				cs.ai = car.AddComponent<AiScript>();
				cs.ai.enabled = false;
				gs.aiCarScripts[i] = cs;
			} else {
				cs.myHud = ss.mh;
				gs.playerCarScript = cs;
			}
		}
		return ss;
	}

	static string Delta(StartScript ss) { return ((GUIText)DeltaText.GetValue(ss.mh)).text; }

	static CarScript Car(StartScript ss, int i) { return i == 0 ? ss.gs.playerCarScript : ss.gs.aiCarScripts[i]; }

	// The car crosses the checkpoint at game time t; its standing at the checkpoint.
	static int Pass(StartScript ss, int car, float t)
	{
		EngineHost.Frame(t - Time.time);
		return ss.gs.wpScripts[0].checkpoint.RecordPass(Car(ss, car).transform, Car(ss, car));
	}

	[Fact]
	public void CheckpointGivesStandingsAndThePlayersGap()
	{
		StartScript ss = Race(3, 3, X(10f));
		Assert.Equal(1, Pass(ss, 1, 1f));
		Assert.Equal(2, Pass(ss, 0, 3f));
		Assert.Equal("+0:02.00", Delta(ss));		// behind the first car through
		Assert.Equal(3, Pass(ss, 2, 4f));

		Assert.Equal(1, Pass(ss, 0, 10f));
		Assert.Equal("+0:02.00", Delta(ss));		// leading: shown when the next car passes
		Assert.Equal(2, Pass(ss, 1, 11.5f));
		Assert.Equal("-0:01.50", Delta(ss));
		Assert.Equal(3, Pass(ss, 2, 12f));
		Assert.Equal("-0:01.50", Delta(ss));
	}

	[Fact]
	public void CheckpointShowsLapsAheadAndBehind()
	{
		StartScript ss = Race(2, 5, X(10f));
		Achievements a = ss.currentConfig.achievements;
		Pass(ss, 0, 1f);
		Pass(ss, 1, 2f);
		Assert.Equal("-0:01.00", Delta(ss));
		Pass(ss, 0, 10f);
		AssertUnlocked(a, false, Achievement.lap_an_opponent);	// one pass ahead
		Pass(ss, 0, 20f);
		AssertUnlocked(a, true, Achievement.lap_an_opponent);
		Assert.Equal(2, Pass(ss, 1, 21f));
		Assert.Equal("Lap ahead", Delta(ss));

		foreach (float t in new[] { 30f, 35f, 40f }) Pass(ss, 1, t);
		Assert.Equal(2, Pass(ss, 0, 41f));
		Assert.Equal("Lap behind", Delta(ss));
	}

	// Five cars, two laps, waypoints at x = 10 to 40 (a lap: five stretches), at 60 s. The AI car 1
	// has finished; the player (car 0) is on lap 2; car 2 on lap carTwoLap, heading for waypoint 0
	// at x = 4; car 3 half way to waypoint 2 on lap 2; car 4 on lap 2's last stretch (past waypoint
	// 0 on this lap, so heading for it means the finish).
	static StartScript SuddenDeathRace(int carTwoLap)
	{
		StartScript ss = Race(5, 2, X(10f), X(20f), X(30f), X(40f));
		EngineHost.Frame(60f);
		int[] lap = { 2, 3, carTwoLap, 2, 2 }, wp = { 0, 0, 0, 2, 0 };
		float[] x = { 0f, 0f, 4f, 25f, 16f }, lapStart = { 40f, 0f, 52f, 48f, 50f };
		float[,] times = { { 20f, 0f }, { 21f, 26f }, { 0f, 0f }, { 24f, 0f }, { 23f, 0f } };
		for (int i = 0; i < 5; i++) {
			ss.lapRecord[i] = lap[i];
			ss.lapStartTime[i] = lapStart[i];
			ss.timeRecord[i, 0] = times[i, 0]; ss.timeRecord[i, 1] = times[i, 1];
			ss.totalTime[i] = times[i, 0] + times[i, 1];
			Car(ss, i).wpNo = wp[i];
			Car(ss, i).transform.position = X(x[i]);
		}
		ss.finalRanks[0] = 1;
		ss.gs.wpScripts[0].checkpoint.lapCount[4] = 2;
		return ss;
	}

	[Fact]
	public void SuddenDeathEstimatesTheCarsStillRacing()
	{
		StartScript ss = SuddenDeathRace(1);
		Finish finish = new Finish(ss.currentConfig, ss, ss.gs.wps, null);
		finish.SuddenDeath();		// the player is still racing
		Assert.Equal(new[] { 1, -1, -1, -1, -1 }, ss.finalRanks);
		Assert.Equal(new[] { 20f, 47f, 0f, 24f, 23f }, ss.totalTime);

		ss.lapRecord[0] = 3;		// the player finishes second
		ss.timeRecord[0, 1] = 22f;
		ss.totalTime[0] = 42f;
		ss.finalRanks[1] = 0;
		finish.SuddenDeath();
		// Lap time so far times five stretches over the stretches done; laps not begun take the
		// worst time of that lap.
		float[,] laps = { { 8f * 5f / 0.8f, 26f }, { 24f, 12f * 5f / 2.5f }, { 23f, 10f * 5f / 4.8f } };
		for (int i = 2; i < 5; i++) {
			Assert.Equal(laps[i - 2, 0], ss.timeRecord[i, 0], 3);
			Assert.Equal(laps[i - 2, 1], ss.timeRecord[i, 1], 3);
			Assert.Equal(laps[i - 2, 0] + laps[i - 2, 1], ss.totalTime[i], 3);
		}
		Assert.Equal(new[] { 1, 0, 4, 3, 2 }, ss.finalRanks);
		Assert.All(ss.lapRecord, l => Assert.Equal(3, l));
	}

	// The car drives through the waypoint at x along the x axis, forward (dir 1) or back (-1).
	static void Drive(CarScript cs, float x, float dir)
	{
		cs.rigidbody.velocity = new Vector3(10f * dir, 0f, 0f);
		foreach (float dx in new[] { -3f, 0f, 3f }) {
			cs.transform.position = new Vector3(x + dx * dir, 0f, 0f);
			EngineHost.Frame(0.02f);
		}
	}

	static int Passes(StartScript ss, int wp, int car) { return ss.gs.wpScripts[wp].checkpoint.lapCount[car]; }

	[Fact]
	public void WaypointPassMovesTheCarOn()
	{
		StartScript ss = Race(2, 2, X(10f), X(20f), X(30f));
		Transform centre = new GameObject("centre").transform;
		centre.position = new Vector3(20f, 0f, 3f);
		ss.gs.wpScripts[1].wpCenter = centre;
		CarScript player = Car(ss, 0), ai = Car(ss, 1);

		Drive(player, 10f, 1f);
		Assert.Equal(1, Passes(ss, 0, 0));
		Assert.Equal(ss.gs.wps[1].transform, player.activeWp);
		Assert.Equal(1, player.wpNo);
		Assert.Equal(centre.position, player.currentTarget);
		Drive(ai, 10f, 1f);
		Assert.Equal(1, Passes(ss, 0, 1));
		Assert.Equal(ss.gs.wps[1].transform, ai.activeWp);
		Assert.Equal(AiState.Switching, ai.ai.state);		// retargets after its reflexes
		Assert.Equal(Vector3.zero, ai.currentTarget);

		Drive(player, 30f, 1f);		// not its waypoint
		Assert.Equal(0, Passes(ss, 2, 0));
		Assert.Equal(1, player.wpNo);
		player.activeWp = null;		// finished: takes no more part, even backwards
		Drive(player, 20f, -1f);
		Assert.Null(player.activeWp);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void WaypointEnteredTheWrongWaySendsTheCarBack(bool reverse)
	{
		float f = reverse ? -1f : 1f;	// forward along x; the waypoints face +x either way
		StartScript ss = Race(1, 2, X(10f * f), X(20f * f), X(30f * f));
		CarScript car = Car(ss, 0);
		car.reverseMode = reverse;
		Drive(car, 10f * f, f);
		Drive(car, 20f * f, f);
		Assert.Equal(2, car.wpNo);

		Drive(car, 10f * f, f);		// forward through a waypoint behind it
		Assert.Equal(2, car.wpNo);
		Drive(car, 20f * f, -f);
		Assert.Equal(1, car.wpNo);
		Assert.Equal(ss.gs.wps[1].transform, car.activeWp);
		Assert.Equal(ss.gs.wps[1].transform.position, car.currentTarget);
		Assert.Equal(new[] { 1, 0, 0 }, new[] { Passes(ss, 0, 0), Passes(ss, 1, 0), Passes(ss, 2, 0) });
	}
}
