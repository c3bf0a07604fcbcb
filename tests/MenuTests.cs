// The menu's and the SDK's jobs, run through the host's commands as a person types them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests : HostTests
{
	public MenuTests()
	{
		Commands.Start(null);
	}

	/// <summary>
	/// Runs each line through Commands.Execute in order into one shared writer and returns all that
	/// was written; the tests read an empty result (as after "drive" and "until Tap 150") as no
	/// command having written anything.
	/// </summary>
	static string Run(params string[] lines)
	{
		StringWriter w = new StringWriter();
		foreach (string line in lines) Commands.Execute(line, w);
		return w.ToString();
	}

	/// <summary>
	/// The "screen" command's output, which the tests search for lines of the form "text
	/// (ObjectName)" and "[ThumbName]".
	/// </summary>
	static string ScreenText() { return Run("screen"); }

	static string Text(string name) { return GameObject.Find(name).GetComponent<TextMesh>().text; }

	static CurrentConfig Config() { return GameObject.Find("CurrentConfigHolder").GetComponent<CurrentConfig>(); }

	static Sparrow Sdk() { return Sparrow.GetInstance(); }

	/// <summary>
	/// Long enough for a panel slide to finish: right after a menu tap executingMenuAction is still
	/// true and taps are ignored, and after this wait it is false again (see the panel shift test).
	/// </summary>
	const string SHIFT = "wait 1.5";

	// ---- Menu choices

	[Fact]
	public void CarBrandsCycleAndLockedContentBlocksTheStart()
	{
		Run("tap QuickRaceButton", SHIFT, "tap CarButton", SHIFT);
		// Six taps read the display after each; the sixth comes back to Beetle, the starting
		// brand, so the list is one full cycle.
		string[] seen = Enumerable.Range(0, 6).Select(i => { Run("tap CarBrandButton"); return Text("CarBrandDisplay"); }).ToArray();
		Assert.Equal(new[] { "Pickup", "Trolley", "Truck", "Pod", "Interceptor", "Beetle" }, seen);

		// Five taps from Beetle go Pickup, Trolley, Truck, Pod, Interceptor, the locked car, so
		// both start buttons stay disabled and the start tap loads no level.
		Run("tap CarBrandButton", "tap CarBrandButton", "tap CarBrandButton", "tap CarBrandButton", "tap CarBrandButton", "tap CarSelectButtonOk", SHIFT);
		Assert.Contains("Win Tournament to unlock the car  (RecordDisplay)", ScreenText());
		Assert.False(GameObject.Find("StartQuickRaceButton").collider.enabled);
		Assert.Equal(Color.gray, GameObject.Find("StartSplitScreenButton").renderer.material.color);
		Run("tap StartQuickRaceButton", "wait 2");
		Assert.NotNull(GameObject.Find("QuickRacePanel"));
		Assert.Equal("main_menu_new03", Application.loadedLevelName);

		// Five taps from Track1 reach Track6, also locked; with the Interceptor still chosen the
		// record display names both, and one more brand tap (Interceptor back to Beetle) leaves
		// only the track.
		Run("tap TrackButton", SHIFT, "tap NextTrackButton", "tap NextTrackButton", "tap NextTrackButton", "tap NextTrackButton", "tap NextTrackButton", "tap CarSelectButtonOk", SHIFT);
		Assert.Equal("Win Tournament to unlock both", Text("RecordDisplay"));
		Run("tap CarButton", SHIFT, "tap CarBrandButton", "tap CarSelectButtonOk", SHIFT);
		Assert.Equal("Win Tournament to unlock the track", Text("RecordDisplay"));

		// A won tournament unlocks both.
		Config().achievements.unlockedAchievements[(int)Achievement.win_tournament] = true;
		// The achievement flag is set straight on the config, and reopening car selection and
		// confirming is what refreshes the record display and the start button.
		Run("tap CarButton", SHIFT, "tap CarSelectButtonOk", SHIFT);
		Assert.Equal("Not recorded", Text("RecordDisplay"));
		Assert.True(GameObject.Find("StartQuickRaceButton").collider.enabled);
		Assert.Equal(Color.white, GameObject.Find("StartQuickRaceButton").renderer.material.color);
	}

	[Fact]
	public void OpponentsRunFromOneToFiveBothWays()
	{
		Run("tap QuickRaceButton", SHIFT);
		// The display shows cars, opponents plus the player; starting from 3 opponents (4 cars),
		// back taps go 2, 1, then wrap to 5, 4, 3, shown as 3, 2, 6, 5, 4.
		string[] back = Enumerable.Range(0, 5).Select(i => { Run("tap OpponentsBackButton"); return Text("OpponentNumberDisplay"); }).ToArray();
		Assert.Equal(new[] { "3", "2", "6", "5", "4" }, back);	// cars: opponents and the player
		string[] forward = Enumerable.Range(0, 3).Select(i => { Run("tap OpponentsForwardButton"); return Text("OpponentNumberDisplay"); }).ToArray();
		// From 3 opponents forward goes 4, 5, then wraps to 1 (shown 2), and the saved pref holds
		// the opponent count, 1, not the car count.
		Assert.Equal(new[] { "5", "6", "2" }, forward);
		Assert.Equal(1, EngineHost.Prefs["QuickRace.OpponentNumber"]);
	}

	[Fact]
	public void TracksCycleWithTheirThumbnails()
	{
		Run("tap TimeTrialButton", SHIFT);
		Assert.Contains("[Track1BigThumb]", ScreenText());
		Run("tap TimeTrialTrackButton", SHIFT);
		// Six taps from Track1 cycle through all six tracks back to Track1.
		string[] seen = Enumerable.Range(0, 6).Select(i => { Run("tap NextTrackButton"); return Text("TrackDisplay"); }).ToArray();
		Assert.Equal(new[] { "Track2", "Track3", "Track4", "Track5", "Track6", "Track1" }, seen);
		// The track-select panel itself shows no thumbnails.
		Assert.DoesNotContain("Thumb]", ScreenText());
		// Two taps from Track1 choose Track3, which the time trial panel then shows.
		Run("tap NextTrackButton", "tap NextTrackButton", "tap CarSelectButtonOk", SHIFT);
		string screen = ScreenText();
		Assert.Contains("Track3  (TimeTrialTrackDisplay)", screen);
		// The panel the choice comes back to shows the chosen track's thumbnails, and no other.
		Assert.Equal(new[] { "[Track3BigThumb]", "[TrackTrack3Thumb]" }, screen.Split('\n').Where(l => l.Contains("Thumb]")).Select(l => l.Split(' ')[0]).OrderBy(l => l, StringComparer.Ordinal));
		Run("tap TimeTrialTrackButton", SHIFT);
		Assert.Equal("Best time with Beetle on Track3", Text("RecordLabelDisplay"));
	}

	[Fact]
	public void ReverseModeTurnsItsIconsAndRunsTheRaceBackwards()
	{
		// Each tap toggles the mode, so three taps leave it on.
		Run("tap QuickRaceButton", SHIFT, "tap ReverseModeButton", "tap ReverseModeButton", "tap ReverseModeButton");
		Assert.Contains("(ReverseModeIcon) upside down", ScreenText());
		Assert.True(Config().reverseMode);
		// Opening the panel again sets it back.
		Run("tap QuickRaceBackButton", SHIFT, "tap QuickRaceButton", SHIFT);
		Assert.False(Config().reverseMode);
		Assert.DoesNotContain("upside down", ScreenText());

		// Reverse on again, and two back taps take the opponents from 3 to 1 before the race
		// starts.
		Run("tap ReverseModeButton", "tap OpponentsBackButton", "tap OpponentsBackButton", "tap StartQuickRaceButton", "wait 3");
		StartScript ss = (StartScript)Object.FindObjectOfType(typeof(StartScript));
		Assert.Equal("ReverseGrid", ss.grid.name);
		// Every car on the reverse grid stands beyond the start line at x > 0; null entries are
		// skipped.
		Assert.All(ss.gs.playerCars.Concat(ss.gs.aiCars).Where(c => c != null), c => Assert.True(c.position.x > 0f));	// beyond the start line
		string[] names = ss.gs.wps.Select(w => w.name).ToArray();
		// The race's waypoints run in descending ordinal name order when reversed.
		Assert.Equal(names.OrderByDescending(n => n, StringComparer.Ordinal), names);
		Assert.Equal("", Run("drive", "until Tap 150"));
		Assert.Contains(Commands.Shown(), s => s.Contains("QuickRace ranking"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void CameraCanTrackAnAiCar()
	{
		// One tap switches the camera target from the player to an AI car.
		Run("tap QuickRaceButton", SHIFT, "tap TrackingTargetButton");
		Assert.Equal("AI", Text("TrackingTargetDisplay"));
		Run("tap OpponentsBackButton", "tap OpponentsBackButton", "tap StartQuickRaceButton", "wait 3");
		CarCameraBase cam = Camera.main.GetComponent<CarCameraBase>();
		Assert.True(cam.enabled && cam.targetScript.isAI);
		Run("wait 5");
		// After five seconds the camera has kept within 40 units of the AI car it follows.
		Assert.True(Vector3.Distance(cam.transform.position, cam.target.position) < 40f);
		// The player's finish, with no camera of its own, still ends the race.
		Assert.Equal("", Run("drive", "until Tap 150"));
		Assert.Contains(Commands.Shown(), s => s.Contains("QuickRace ranking"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void TimeTrialShowsBestTimeLabels()
	{
		Run("tap TimeTrialButton", SHIFT);
		Assert.Equal("Not recorded", Text("RecordDisplay"));
		// A time trial is driven to its finish and back to the menu, so a best time is now saved
		// for Beetle on Track1.
		Run("tap StartTimeTrialButton", "wait 3", "drive", "until Tap 120", "fingers 1", "wait 3", "tap TimeTrialButton", SHIFT);
		Assert.StartsWith("Best time: 0:", Text("RecordDisplay"));
		Run("tap TimeTrialTrackButton", SHIFT);
		Assert.Equal("Best time with Beetle on Track1", Text("RecordLabelDisplay"));
		// In the format, {00} is argument index 0 with no format, so minutes stay unpadded: 75.5
		// seconds gives "Best time: 1:15.50".
		Assert.Equal(Text("BestTimeDisplay"), "Best time: " + string.Format("{00}:{1:00.00}", (int)(Config().LoadTopTime() / 60f), Config().LoadTopTime() % 60f));
		// Another car has no record.
		Run("tap CarSelectButtonOk", SHIFT, "tap TimeTrialCarButton", SHIFT, "tap CarBrandButton", "tap CarSelectButtonOk", SHIFT);
		Assert.Equal("Not recorded", Text("RecordDisplay"));
	}

	[Fact]
	public void ChoicesAreSavedAndReadBackOnTheNextStart()
	{
		Commands.Start(prefsPath);
		// Brand tapped twice from Beetle gives Trolley, one track tap gives Track2, and one
		// forward tap takes 3 opponents to 4 (5 cars); OffButton then requests quit, and the
		// restart on the same prefs file must show all three.
		Run("tap QuickRaceButton", SHIFT, "tap CarButton", SHIFT, "tap CarBrandButton", "tap CarBrandButton", "tap CarSelectButtonOk", SHIFT,
			"tap TrackButton", SHIFT, "tap NextTrackButton", "tap CarSelectButtonOk", SHIFT, "tap OpponentsForwardButton",
			"tap QuickRaceBackButton", SHIFT, "tap OffButton");
		Assert.True(EngineHost.QuitRequested);
		Commands.Start(prefsPath);
		Run("tap QuickRaceButton", SHIFT);
		string screen = ScreenText();
		Assert.Contains("Trolley  (QuickRaceCarDisplay)", screen);
		Assert.Contains("Track2  (QuickRaceTrackDisplay)", screen);
		Assert.Contains("5  (OpponentNumberDisplay)", screen);
	}

	// ---- Panels, quitting, links

	[Fact]
	public void PanelShiftPlaysItsSoundsAndTakesNoTapWhileRunning()
	{
		// Neither menu sound plays before the first tap.
		Assert.False(GlobalMenuAudio.clickAudio.isPlaying || GlobalMenuAudio.shiftAudio.isPlaying);
		Run("tap QuickRaceButton");
		Assert.True(GlobalMenuAudio.clickAudio.isPlaying && GlobalMenuAudio.shiftAudio.isPlaying);
		Assert.True(Config().executingMenuAction);
		// Taken during the slide this tap would raise the count; it stays at 3 until SHIFT has
		// passed.
		Run("tap OpponentsForwardButton");	// the panel is sliding in: not taken
		Assert.Equal(3, Config().opponentsNumber);
		Run(SHIFT);
		Assert.False(Config().executingMenuAction);
		Assert.Null(GameObject.Find("MainPanel"));
		// After the shift the old panel is gone and the new one sits at the origin.
		Assert.Equal(Vector3.zero, GameObject.Find("QuickRacePanel").transform.position);
		Run("tap OpponentsForwardButton");
		Assert.Equal(4, Config().opponentsNumber);
	}

	[Fact]
	public void RemoteGhostTrialGreysItselfOut()
	{
		// The remote ghost trial disables its own button and loads no level.
		Run("tap TimeTrialButton", SHIFT, "tap StartOFTrialButton", "wait 2");
		GameObject button = GameObject.Find("StartOFTrialButton");
		Assert.Equal(Color.gray, button.renderer.material.color);
		Assert.False(button.collider.enabled);
		Assert.Equal("main_menu_new03", Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("TimeTrialPanel"));
	}

	[Fact]
	public void QuitResetsAchievementsAndTournamentAndEnds()
	{
		// An unlocked achievement and a tournament at phase 2 are written to the prefs file so the
		// quit can be seen to reset both when the host starts again on that file.
		Commands.Start(prefsPath);
		CurrentConfig cc = Config();
		cc.achievements.unlockedAchievements[(int)Achievement.win_tournament] = true;
		cc.SaveAchievements();
		cc.tournament = new Tournament(cc);
		cc.tournament.phase = 2;
		cc.SaveTournament();
		Run("tap QuitButton");
		Assert.True(EngineHost.QuitRequested);

		Commands.Start(prefsPath);
		Assert.False(Config().achievements.isUnlocked(Achievement.win_tournament));
		Assert.Equal(0, Config().tournament.phase);
	}

	[Fact]
	public void BuyOpensTheUrlAndOffEnds()
	{
		Run("tap BuyButton");
		// Exactly one URL is opened, and the host is not quitting after it.
		Assert.Equal(new[] { CurrentConfig.BUY_URL }, EngineHost.OpenedUrls);
		Assert.Contains("opened " + CurrentConfig.BUY_URL, ScreenText());
		Assert.False(EngineHost.QuitRequested);
		StringWriter w = new StringWriter();
		// Execute returns false on this tap, and the same tap sets the quit request.
		Assert.False(Commands.Execute("tap OffButton", w));
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void GenericMenuAddsItsActionAndItsMenuKeyGoesBackToTheMenu()
	{
		// At startup the board's off button gains an OffAction component.
		Assert.NotNull(GameObject.Find("BoardOffButton").GetComponent<OffAction>());
		Run("tap QuickRaceButton", SHIFT, "key Menu", "wait 0.2");
		Assert.NotNull(GameObject.Find("MainPanel"));
		Assert.Null(GameObject.Find("QuickRacePanel"));
		Assert.Contains("Quick race  (QuickRaceButton)", ScreenText());
	}

	// ---- SDK

	[Fact]
	public void GameOverAdShowsAndTheBlockerHoldsTheNextOneBack()
	{
		// The whole time trial is one string split at '|' so it can run twice.
		string trial = "tap TimeTrialButton|" + SHIFT + "|tap StartTimeTrialButton|wait 3|drive|until Tap 120|fingers 1|wait 3";
		Run(trial.Split('|'));
		Assert.Single(Sdk().events, e => e == "sf.adImpression:gameover:standin:interstitial");
		// The one game-over interstitial turns the ad blocker on.
		Assert.True(Sdk()._adBlocker.IsBlocked());
		Run(trial.Split('|'));
		// The second trial's game over adds no impression while the blocker holds; 50 seconds
		// later it has released.
		Assert.Single(Sdk().events, e => e.StartsWith("sf.adImpression"));
		Run("wait 50");
		Assert.False(Sdk()._adBlocker.IsBlocked());
	}

	[Fact]
	public void StartAdShowsOnceAndACacheRequestAfterItDoesNotShowItOverAndOver()
	{
		// A new SfAd with the "gameover" placement shows within half a second.
		SfAd ad = new GameObject("StartAd").AddComponent<SfAd>();		// shown at the start
		ad.placement = "gameover";
		Run("wait 0.5");
		Assert.Single(Sdk().events, e => e.StartsWith("sf.adImpression"));
		// Caching after the ad has shown must not bring it up again, even past two blocker
		// periods.
		ad.CacheAd();
		Run("wait 120");		// past the blocker's 50 seconds, twice
		Assert.Single(Sdk().events, e => e.StartsWith("sf.adImpression"));
	}

	[Fact]
	public void MenuTracksItsEventAndCompetitionActions()
	{
		// Starting at the menu tracks three events; the Menu key adds three more.
		Assert.Equal(new[] { "main_menu", "sf.showLeaderboards", "sf.showAchievements" }, Sdk().events);
		Run("key Menu", "wait 0.2");
		Assert.Equal(6, Sdk().events.Count);

		// Configs are looked up in the scene of the latest SfCompetition: none in the menu, then a board's.
		Assert.Empty(SfCompetition.GetConfigLeaderboards());
		// A leaderboard config named "weekly" is found once an SfCompetition exists in its scene.
		new GameObject("weekly").AddComponent<SfLeaderboardConfig>();
		new GameObject("Leaderboards").AddComponent<SfCompetition>();
		Assert.True(SfCompetition.GetConfigLeaderboards().ContainsKey("weekly"));
	}

	/// <summary>
	/// Receives the dialog's broadcast by method name and records each answer in order.
	/// </summary>
	class DialogListener : MonoBehaviour
	{
		public string heard = "";
		void OnSfDialogConfirm() { heard += "confirm "; }
		void OnSfDialogCancel() { heard += "cancel "; }
	}

	[Fact]
	public void DialogFreezesTimeAndBroadcastsTheAnswer()
	{
		DialogListener listener = new GameObject("Listener").AddComponent<DialogListener>();
		Run("tap DialogButton", "wait 1");
		// With timeScale at 0, Time.time must stand still, so it is compared after another second.
		float frozenAt = Time.time;
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("Leave a rating?  (DialogText)", ScreenText());
		Run("wait 1");
		Assert.Equal(frozenAt, Time.time);
		Run("tap DialogConfirm");
		Assert.Equal("confirm ", listener.heard);
		Assert.Equal(1f, Time.timeScale);
		Assert.DoesNotContain("DialogText", ScreenText());
		// Cancelled at once, with no wait, the answer is still heard and time runs again.
		Run("tap DialogButton", "tap DialogCancel");
		Assert.Equal("confirm cancel ", listener.heard);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void StandardDialogShowsNothingWithoutTheDeviceAndTakesEachAnswer()
	{
		Run("wait 1");
		// Without a device nothing of the rating dialog shows on screen.
		SfStandardDialog rate = GameObject.Find("RateDialog").GetComponent<SfStandardDialog>();
		Assert.DoesNotContain(Commands.Shown(), s => s.Contains("Rate the game") || s.Contains("Yes"));
		Assert.Empty(EngineHost.Exceptions);

		// The device's alert answered, the kept dialog shown again, answered again.
		string heard = "";
		rate.OnConfirm += () => heard += "confirm ";
		rate.OnCancel += () => heard += "cancel ";
		// SendMessage plays the device's alert answer: "Yes" confirms; after ShowDialog, "No"
		// cancels.
		rate.SendMessage("alertButtonClickedEvent", "Yes");
		Run("wait 1");
		rate.ShowDialog();
		rate.SendMessage("alertButtonClickedEvent", "No");
		Run("wait 1");
		Assert.Equal("confirm cancel ", heard);
	}

	[Fact]
	public void PromoYesRequestsAPurchaseAnsweredUnpaidAndNoDeclines()
	{
		Assert.DoesNotContain("(PromoYes)", ScreenText());
		Run("tap OfferButton");
		Assert.Contains("Buy  (PromoYes)", ScreenText());
		Run("tap PromoYes");
		Assert.Contains("sf.purchase:full_game:unpaid", Sdk().events);
		Assert.DoesNotContain("(PromoYes)", ScreenText());
		// An unpaid purchase leaves no "sf." key in the prefs.
		Assert.DoesNotContain(EngineHost.Prefs.Keys, k => k.StartsWith("sf."));
		Run("tap OfferButton", "tap PromoNo");
		Assert.Equal("sf.promoNotPurchased", Sdk().events.Last());
		Assert.DoesNotContain("(PromoNo)", ScreenText());
		Assert.Equal("main_menu_new03", Application.loadedLevelName);
	}

	[Fact]
	public void VirtualGoodQuantityIsTheSavedOne()
	{
		// The quantity is read from the "sf.vgq.Coins" pref at each call: 0 before it is set, 7
		// after.
		SfVirtualGood coins = Sdk().VgGetItem("Coins");
		Assert.Equal(0, coins.GetQuantity());
		PlayerPrefs.SetInt("sf.vgq.Coins", 7);
		Assert.Equal(7, coins.GetQuantity());
	}

	[Fact]
	public void DebugStateRemovesItself()
	{
		// The debug state object is gone by the time the menu is up.
		Assert.Null(GameObject.Find("SfDebugState"));
		Assert.Empty(Object.FindObjectsOfType(typeof(SfDebugState)));
	}

	[Fact]
	public void FpsShowsTheFrameRateInARace()
	{
		Run("tap QuickRaceButton", SHIFT, "tap StartQuickRaceButton", "wait 3");
		Assert.Contains("30.0 FPS\nDrive: WSAD/Arrows. Esc to quit. Backspace to restart.", ScreenText());
	}

	[Fact]
	public void TestActivityWrapperLogsWhatTheStandInAnswers()
	{
		// Standard error is captured for one fresh start and restored in finally, so later tests
		// write to the real stream even if Start throws.
		TextWriter stderr = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try {
			Commands.Start(null);
		} finally {
			Console.SetError(stderr);
		}
		string text = log.ToString();
		// Both Java calls report the missing Java machine, and neither raises an exception.
		Assert.Contains("AttachCurrentThread: no Java machine", text);
		Assert.Contains("getJavaMsg): no Java machine", text);
		Assert.Empty(EngineHost.Exceptions);
	}
}
