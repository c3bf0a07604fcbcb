// Job tests of the quick race and the time trial, run as the host runs them: the menu's
// scene from Commands.Start, then a person's commands through Commands.Execute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RaceTests : HostTests
{
	readonly StringWriter output = new StringWriter();

	void Run(params string[] lines)
	{
		foreach (string line in lines) Commands.Execute(line, output);
	}

	static string Screen() { return string.Join("\n", Commands.Shown()); }

	static StartScript Race() { return (StartScript)Object.FindObjectOfType(typeof(StartScript)); }

	static CarScript Player() { return Race().gs.playerCarScript; }

	static CurrentConfig Config() { return (CurrentConfig)Object.FindObjectOfType(typeof(CurrentConfig)); }

	/// <summary>A text of the main HUD, by its name under the section.</summary>
	static GUIText Hud(string section, string name) { return Race().mh.transform.FindChild(section).FindChild(name).guiText; }

	/// <summary>The menu, with the steering mode saved as the phone's settings would hold it.</summary>
	void StartWith(SteeringMode mode)
	{
		Commands.Start(prefsPath);
		PlayerPrefs.SetInt("All.SteeringMode", (int)mode);
		PlayerPrefs.Save();
		Commands.Start(prefsPath);
	}

	/// <summary>From the menu's quick race panel to the start, with fewer opponents than the default three.</summary>
	void QuickRace(int fewerOpponents)
	{
		Run("tap QuickRaceButton", "wait 2");
		for (int i = 0; i < fewerOpponents; i++) Run("tap OpponentsBackButton");
		Run("tap StartQuickRaceButton", "until Get ready! 5", "wait 0.1");
	}

	void RaceToGo(int fewerOpponents)
	{
		QuickRace(fewerOpponents);
		Run("until GO! 10");
		Assert.False(Player().disengaged);
	}

	/// <summary>One opponent, the player driven round to the ranking.</summary>
	void DrivenRace()
	{
		QuickRace(2);
		Run("drive", "until QuickRace ranking 120");
		Assert.Contains("QuickRace ranking", Screen());
	}

	static float Seconds(string mss)
	{
		string[] p = mss.Split(':');
		return int.Parse(p[0]) * 60 + float.Parse(p[1], CultureInfo.InvariantCulture);
	}

	// ---- Quick race

	[Fact]
	public void QuickRaceStartsFromTheMenuWithTheChosenField()
	{
		Commands.Start(null);
		QuickRace(1);
		Assert.Equal("track1", Application.loadedLevelName);
		StartScript start = Race();
		Assert.Equal(3, start.carsNo);
		Assert.Equal(2, start.lapsNo);
		Assert.Equal(CarBrand.Beetle, Player().driver.car.brand);
		Assert.Equal(2, start.gs.aiCarScripts.Count(c => c != null && c.isAI));
		Assert.Contains("Get ready!", Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void CountdownHoldsTheCarsUntilGo()
	{
		Commands.Start(null);
		QuickRace(2);
		CarScript player = Player();
		Vector3 grid = player.transform.position;
		List<string> shown = new List<string>();
		for (int i = 0; i < 300 && !shown.Contains("GO!"); i++) {
			GUIText countdown = Race().mh.transform.FindChild("CountdownText").guiText;
			if (countdown.enabled && (shown.Count == 0 || shown.Last() != countdown.text)) {
				shown.Add(countdown.text);
				Assert.Equal(countdown.text != "GO!", player.disengaged);
			}
			if (player.disengaged) Assert.True((player.transform.position - grid).magnitude < 0.1f);
			Commands.Frame();
		}
		Assert.Equal(new[] { "3", "2", "1", "GO!" }, shown);
		Assert.True(Hud("Timers", "TimerText").enabled);
		Run("wait 1.5");
		Assert.DoesNotContain("GO!", Screen());
		Assert.True((player.transform.position - grid).magnitude > 5f);
	}

	[Fact]
	public void DriveTakesThePlayerRoundToTheFinish()
	{
		Commands.Start(null);
		DrivenRace();
		StartScript start = Race();
		int player = Player().carNumber;
		Assert.Equal(start.lapsNo + 1, start.lapRecord[player]);
		Assert.Contains("Player", Hud("Ranking", "RankingPosText").text);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void KeysAxisSteersThePlayer()
	{
		Commands.Start(null);
		RaceToGo(2);
		Run("screen");
		Assert.DoesNotContain("[LeftButton]", output.ToString());	// hidden outside Buttons_and_tilt
		CarScript player = Player();
		float before = Heading(player);
		Run("axis Horizontal -1", "wait 0.5");
		Assert.Equal(-1f, player.steer);
		float left = Heading(player);
		Assert.True(left - before > 15f, "turned left " + (left - before));
		Run("axis Horizontal 1", "wait 0.5");
		Assert.Equal(1f, player.steer);
		Assert.True(Heading(player) - left < -15f);
	}

	[Fact]
	public void TouchButtonsSteerInButtonsMode()
	{
		StartWith(SteeringMode.Buttons_and_tilt);
		RaceToGo(2);
		Run("screen");
		Assert.Contains("[LeftButton]", output.ToString());
		Assert.Contains("[RightButton]", output.ToString());
		CarScript player = Player();
		float before = Heading(player);
		Run("hold LeftButton 0.5");
		Assert.Equal(-1f, player.steer);
		float left = Heading(player);
		Assert.True(left - before > 10f, "turned left " + (left - before));
		Run("hold RightButton 0.5");
		Assert.Equal(1f, player.steer);
		Assert.True(Heading(player) - left < -10f);
		Run("wait 0.5");		// released: easing back by a tenth a frame
		Assert.Equal(0f, player.steer);
	}

	[Fact]
	public void TiltSteersInTheTiltModes()
	{
		StartWith(SteeringMode.Light_tilt);
		RaceToGo(2);
		CarScript player = Player();
		float before = Heading(player);
		Run("axis Horizontal 1", "tilt -0.2 0", "wait 0.5");	// the keys do nothing here
		Assert.Equal(-0.9f, player.steer, 3);
		Assert.True(Heading(player) - before > 10f);
		Run("tilt 0.02 0", "wait 0.1");			// inside the dead zone
		Assert.Equal(0f, player.steer);

		StartWith(SteeringMode.Strong_tilt);
		RaceToGo(2);
		Run("tilt 0.2 0", "wait 0.1");
		Assert.Equal(0.6f, Player().steer, 3);
	}

	[Fact]
	public void AiCarsGoRoundTheTrack()
	{
		Commands.Start(null);
		RaceToGo(0);
		StartScript start = Race();
		CarScript[] ai = start.gs.aiCarScripts.Where(c => c != null).ToArray();
		Assert.Equal(3, ai.Length);
		// An AI car rolling straight, turned 45 degrees off the road: its tyres grip as they do
		// rolling straight along it, with the track's low sideways stiffness.
		Run("wait 1");
		ai[0].transform.Rotate(Vector3.forward, 45f);
		ai[0].rigidbody.velocity = ai[0].transform.right * 10f;
		Commands.Frame();
		Assert.Equal(TrackScript.LOW_TIRE_STIFF[0] * ai[0].driver.car.grip, ai[0].swfc.stiffness, 2);
		// The player's car is left alone: each AI car laps the track by itself.
		for (int s = 0; s < 60 && ai.Any(c => start.lapRecord[c.carNumber] < 2); s++) Run("wait 1");
		Assert.All(ai, c => Assert.Equal(2, start.lapRecord[c.carNumber]));
		Assert.All(ai, c => Assert.InRange(start.timeRecord[c.carNumber, 0], 10f, 60f));
	}

	[Fact]
	public void HudShowsLapsStandingsAndDeltas()
	{
		Commands.Start(null);
		RaceToGo(0);
		Run("wait 1.5", "drive");		// a late start: behind the others, then ahead of some
		HashSet<string> laps = new HashSet<string>(), standings = new HashSet<string>(), deltas = new HashSet<string>();
		for (int i = 0; i < 3600 && !Race().raceFinished; i++) {
			GUIText delta = Hud("Timers", "DeltaText");
			if (delta.enabled) {
				laps.Add(Hud("Timers", "LapText").text);
				standings.Add(Hud("Timers", "StandingText").text);
				if (delta.text != "") deltas.Add(delta.text);
			}
			Commands.Frame();
		}
		Assert.Equal(new[] { "1/2", "2/2" }, laps.OrderBy(s => s));
		Assert.All(standings, s => Assert.Matches(@"^[1-4]/4$", s));
		Assert.True(standings.Count > 1, "the standing never changed");
		Assert.All(deltas, d => Assert.Matches(@"^[+-]\d+:\d\d\.\d\d$", d));
		Assert.Contains(deltas, d => d.StartsWith("+"));
		Assert.Contains(deltas, d => d.StartsWith("-"));
	}

	[Fact]
	public void FinishShowsTheRankingAndBestLap()
	{
		Commands.Start(null);
		DrivenRace();
		StartScript start = Race();
		string[] names = Hud("Ranking", "RankingPosText").text.Split('\n').Where(s => s.Contains(". ")).ToArray();
		float[] times = Hud("Ranking", "RankingTimeText").text.Split('\n').Skip(1).Select(Seconds).ToArray();
		Assert.Equal(2, names.Length);
		Assert.Equal(2, times.Length);
		for (int i = 0; i < 2; i++) {
			int car = start.finalRanks[i];
			Assert.StartsWith((i + 1) + ". ", names[i]);
			Assert.Equal(start.totalTime[car], times[i], 2);
		}
		Assert.True(times[0] <= times[1]);
		Match best = Regex.Match(Hud("Ranking", "RankingBottomText").text, @"^Best lap time: (\d+:\d\d\.\d\d)\n");
		Assert.True(best.Success, Hud("Ranking", "RankingBottomText").text);
		// The fastest lap of all is no slower than the winner's average lap.
		Assert.True(Seconds(best.Groups[1].Value) <= times[0] / 2f + 0.01f);
		Assert.DoesNotContain("Lap", Screen());		// the timers went with the rest of the HUD
	}

	[Fact]
	public void FinishShowsTheGameOverAd()
	{
		TextWriter stdout = Console.Out;
		StringWriter seen = new StringWriter();
		Console.SetOut(seen);
		try {
			Commands.Start(null);
			QuickRace(2);
			Run("drive", "wait 20");
			Assert.DoesNotContain("AD (", seen.ToString());
			Run("until Tap 120");
		} finally {
			Console.SetOut(stdout);
		}
		Assert.Equal("AD (gameover): interstitial" + Environment.NewLine, seen.ToString());
	}

	[Fact]
	public void FinishSavesAchievementsAndMileage()
	{
		Commands.Start(prefsPath);
		DrivenRace();
		StartScript start = Race();
		bool won = start.finalRanks[0] == Player().carNumber, clean = !Config().achievements.hitObstacle;

		Commands.Start(prefsPath);	// the next launch reads them back
		Achievements a = Config().achievements;
		Assert.Equal(2, a.mileageLaps);		// the lap counted on the line and the finished race
		Assert.Equal(won, a.isUnlocked(Achievement.win_track1));
		Assert.Equal(won, a.wonQRWithCar[(int)Track.Track1, (int)CarBrand.Beetle - 1]);
		Assert.Equal(clean, a.isUnlocked(Achievement.avoid_obstacles));
	}

	[Fact]
	public void TapAfterTheRankingGoesBackToTheMenu()
	{
		Commands.Start(null);
		DrivenRace();
		Run("fingers 1", "wait 0.5");		// too early: within two seconds of the finish
		Assert.Equal("track1", Application.loadedLevelName);
		Assert.DoesNotContain("[Tap to continue]", Screen());
		Run("until [Tap to continue] 3", "fingers 1", "wait 0.5");
		Assert.Equal(Commands.FIRST_SCENE, Application.loadedLevelName);
		Assert.Contains("Quick race  (QuickRaceButton)", Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// ---- Time trial

	/// <summary>From the menu's time trial panel, driven to the ranking.</summary>
	void TimeTrial()
	{
		Run("tap StartTimeTrialButton", "drive", "until Tap 60");
		Assert.Contains("TimeTrial ranking", Screen());
	}

	const string RECORD = "TimeTrial.Easy.track1.Beetle";

	[Fact]
	public void TimeTrialSavesTheRecordAndTheGhost()
	{
		Commands.Start(null);
		Run("tap TimeTrialButton", "wait 2");
		Assert.Contains("Not recorded", Screen());
		TimeTrial();
		Assert.Contains("New personal record!", Screen());
		Assert.Contains("No ghost", Hud("Timers", "GhostText").text);
		float time = Race().totalTime[0];
		Assert.Equal(time, PlayerPrefs.GetFloat(RECORD + ".time"));
		string[] samples = PlayerPrefs.GetString(RECORD + ".ghost").Split(';');
		// A sample every 0.1 s from the start signal (on the grid, behind the line) to the finish.
		Assert.InRange(samples.Length, (int)(time * 10f), (int)(time * 10f) + 20);
		Assert.All(samples, s => Assert.Equal(6, s.Split(',').Length));

		Run("fingers 1", "wait 1", "tap TimeTrialButton", "wait 2");
		Assert.Contains(string.Format("Best time: {0}:{1:00.00}", (int)time / 60, time % 60), Screen());
	}

	[Fact]
	public void SecondTimeTrialRacesTheGhost()
	{
		Commands.Start(null);
		Run("tap TimeTrialButton", "wait 2");
		TimeTrial();
		float record = PlayerPrefs.GetFloat(RECORD + ".time");
		Vector3[] path = PlayerPrefs.GetString(RECORD + ".ghost").Split(';')
			.Select(s => s.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray())
			.Select(v => new Vector3(v[0], v[1], v[2])).ToArray();
		Run("fingers 1", "wait 1", "tap TimeTrialButton", "wait 2", "tap StartTimeTrialButton", "until GO! 10");
		Assert.Contains(string.Format("Ghost time:\n{0}:{1:00.00}", (int)record / 60, record % 60), Screen());

		Transform ghost = GameObject.Find("Ghost").transform;
		float go = Time.time;
		for (int k = 0; k < 4; k++) {
			Run("wait 3");
			// On the recorded path, between the samples of this moment of the run (one each 0.1 s).
			int at = Enumerable.Range(0, path.Length - 1).OrderBy(i => Distance(ghost.position, path[i], path[i + 1])).First();
			Assert.True(Distance(ghost.position, path[at], path[at + 1]) < 0.05f, "the ghost is off its recording");
			Assert.InRange(at, (Time.time - go) * 10f - 3f, (Time.time - go) * 10f + 1f);
		}
		Run("until Tap 60");
		Assert.True((path[path.Length - 1] - ghost.position).magnitude < 1e-4f);	// stays at its last pose
		// The record and its ghost change only when beaten.
		float time = Race().totalTime[0];
		Assert.Equal(Math.Min(record, time), PlayerPrefs.GetFloat(RECORD + ".time"));
		Assert.Equal(time < record, Screen().Contains("New personal record!"));
	}

	static float Distance(Vector3 p, Vector3 a, Vector3 b)
	{
		Vector3 ab = b - a;
		float t = ab.sqrMagnitude == 0f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
		return (p - (a + ab * t)).magnitude;
	}
}
