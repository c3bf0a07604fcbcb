// The main menu scene: the config holder's maker, the menu sounds, the cameras, the SDK object and
// the panels (roots) with their buttons (a collider on the Menu layer, a renderer, a caption and
// the action) and displays (TextMeshes). Panels sit in the plane z = 0 before the camera; the
// tournament board sits above it, where TournamentStandingDisplay turns the camera after a
// tournament race.
using UnityEngine;

static class MenuScene
{
	static Material buttonMaterial;

	public static void Build()
	{
		buttonMaterial = Scenes.Mat("button");
		// Made first, so the config holder exists when the panels wake.
		Scenes.Make("CurrentConfigScript", null).AddComponent<CurrentConfigScript>();
		GlobalMenuAudio menuAudio = Scenes.Make("GlobalMenuAudio", null).AddComponent<GlobalMenuAudio>();
		menuAudio.clickClip = Scenes.Clip("click");
		menuAudio.shiftClip = Scenes.Clip("shift");
		Camera cam = Scenes.Cam("Main Camera", new Vector3(0f, 0f, -30f), Quaternion.identity, new Rect(0f, 0f, 1f, 1f), true);
		cam.tag = "MainCamera";
		cam.gameObject.AddComponent<AudioListener>();
		Scenes.Cam("BlankCamera", new Vector3(0f, 0f, -30f), Quaternion.identity, new Rect(0f, 0f, 1f, 1f), false);
		Scenes.Make("Sparrow", null).AddComponent<Sparrow>().adPlacements = new string[] { TrackScene.AD_PLACEMENT };

		Transform main = Panel("MainPanel"), quick = Panel("QuickRacePanel"), trial = Panel("TimeTrialPanel"),
			tour = Panel("TournamentPanel"), car = Panel("CarPanel"), track = Panel("TrackPanel"), loading = Panel("LoadingPanel");
		Transform board = Panel("TournamentBoard");
		board.position = cam.transform.position + Vector3.up * 30f;
		board.rotation = Quaternion.Euler(-90f, 0f, 0f);

		Shift(main, "QuickRaceButton", 0f, 10f, "Quick race", quick, MenuShiftMode.Right);
		Shift(main, "TimeTrialButton", 0f, 7f, "Time trial", trial, MenuShiftMode.Right);
		Shift(main, "TournamentButton", 0f, 4f, "Tournament", tour, MenuShiftMode.Right);
		Button<OpenUrlAction>(main, "BuyButton", 0f, -2f, "Buy the full game").url = CurrentConfig.BUY_URL;
		Button<QuitAction>(main, "QuitButton", 0f, -5f, "Reset progress and quit");
		Button<OffAction>(main, "OffButton", 0f, -8f, "Off");

		// The car and track choosers: their OK button is pointed back at the panel that opened them.
		Scenes.Text(car, "CarBrandDisplay", 0f, 6f, "").gameObject.AddComponent<CarBrandDisplay>();
		Button<CarBrandAction>(car, "CarBrandButton", 0f, 2f, "Next car");
		Shift(car, "CarSelectButtonOk", 0f, -8f, "OK", main, MenuShiftMode.Left);

		track.gameObject.AddComponent<ShowTrackThumb>();
		Scenes.Text(track, "TrackDisplay", 0f, 10f, "").gameObject.AddComponent<TrackDisplay>();
		Thumbs(track, "BigTrackThumbs", 4f, "{0}BigThumb");
		Button<TrackAction>(track, "NextTrackButton", 0f, -1f, "Next track");
		Scenes.Text(track, "RecordLabelDisplay", 0f, -4f, "").gameObject.AddComponent<RecordLabelDisplay>();
		Scenes.Text(track, "BestTimeDisplay", 0f, -6f, "").gameObject.AddComponent<RecordDisplay>();
		Shift(track, "CarSelectButtonOk", 0f, -10f, "OK", main, MenuShiftMode.Left);

		quick.gameObject.AddComponent<TrackManagement>();
		Shift(quick, "CarButton", -5f, 13f, "Car", car, MenuShiftMode.Right);
		Scenes.Text(quick, "QuickRaceCarDisplay", 5f, 13f, "").gameObject.AddComponent<CarBrandDisplay>();
		Shift(quick, "TrackButton", -5f, 10f, "Track", track, MenuShiftMode.Right);
		Scenes.Text(quick, "QuickRaceTrackDisplay", 5f, 10f, "").gameObject.AddComponent<TrackDisplay>();
		Button<OpponentNumberAction>(quick, "OpponentsBackButton", -6f, 7f, "<").fwd = false;
		Scenes.Text(quick, "OpponentNumberDisplay", 0f, 7f, "").gameObject.AddComponent<OpponentNumberDisplay>();
		Button<OpponentNumberAction>(quick, "OpponentsForwardButton", 6f, 7f, ">").fwd = true;
		ReverseModeAction reverse = Button<ReverseModeAction>(quick, "ReverseModeButton", -5f, 4f, "Reverse");
		Scenes.Shape(Scenes.Make("ReverseModeIcon", reverse.transform, new Vector3(8f, 0f, 0f)), Scenes.Mat("reverse_icon"));
		Button<TrackingTargetAction>(quick, "TrackingTargetButton", -5f, 1f, "Camera on");
		Scenes.Text(quick, "TrackingTargetDisplay", 5f, 1f, "").gameObject.AddComponent<TrackingTargetDisplay>();
		ChosenTrack(quick, -3f);
		Launch<StartQuickRaceAction>(quick, "StartQuickRaceButton", -5f, -12f, "Race", loading);
		Launch<StartSplitScreenRaceAction>(quick, "StartSplitScreenButton", 5f, -12f, "Split screen", loading);
		Shift(quick, "QuickRaceBackButton", 0f, -15f, "Back", main, MenuShiftMode.Left);

		trial.gameObject.AddComponent<TrackManagement>();
		Shift(trial, "TimeTrialCarButton", -5f, 13f, "Car", car, MenuShiftMode.Right);
		Scenes.Text(trial, "TimeTrialCarDisplay", 5f, 13f, "").gameObject.AddComponent<CarBrandDisplay>();
		Shift(trial, "TimeTrialTrackButton", -5f, 10f, "Track", track, MenuShiftMode.Right);
		Scenes.Text(trial, "TimeTrialTrackDisplay", 5f, 10f, "").gameObject.AddComponent<TrackDisplay>();
		ChosenTrack(trial, 5f);
		Launch<StartTimeTrialAction>(trial, "StartTimeTrialButton", 0f, -7f, "Time trial", loading);
		Launch<StartOFTrialAction>(trial, "StartOFTrialButton", 0f, -10f, "Race the best ghost", loading);
		Shift(trial, "TimeTrialBackButton", 0f, -14f, "Back", main, MenuShiftMode.Left);

		TriumphManagement triumph = tour.gameObject.AddComponent<TriumphManagement>();
		triumph.triumphAudio = Scenes.Sound(tour.gameObject, Scenes.Clip("triumph"));
		triumph.unlockedContentInfo = Scenes.Text(tour, "UnlockedContentInfo", 0f, -3f, "You have unlocked the Interceptor and Track6!");
		Shift(tour, "TournamentCarButton", -5f, 10f, "Car", car, MenuShiftMode.Right);
		Scenes.Text(tour, "TournamentCarDisplay", 5f, 10f, "").gameObject.AddComponent<CarBrandDisplay>();
		Launch<StartTournamentAction>(tour, "StartTournamentButton", 0f, 5f, "New tournament", loading);
		Launch<NextPhaseAction>(tour, "NextPhaseButton", 0f, 2f, "Next race", loading);
		Shift(tour, "TournamentBackButton", 0f, -10f, "Back", main, MenuShiftMode.Left);

		Scenes.Text(board, "TournamentStandingDisplay", -2f, 8f, "").gameObject.AddComponent<TournamentStandingDisplay>();
		Scenes.Text(board, "TournamentStandingPointsDisplay", 7f, 8f, "");
		Launch<NextPhaseAction>(board, "NextRaceButton", 0f, -8f, "Next race", loading);
		// The generic menu: it gives this button its action, and the Menu key goes back to the menu.
		Plain(board, "BoardOffButton", 0f, -12f, "Off").AddComponent<TTTGenericMenu>().actionName = "OffAction";

		Scenes.Text(loading, "LoadingText", 0f, 0f, "Loading...");

		foreach (Transform panel in new Transform[] { quick, trial, tour, car, track, loading }) panel.gameObject.SetActive(false);
	}

	static Transform Panel(string name) { return Scenes.Make(name, null).transform; }

	/// <summary>A button without its action: caption, renderer and a collider on the Menu layer.</summary>
	static GameObject Plain(Transform panel, string name, float x, float y, string caption)
	{
		TextMesh text = Scenes.Text(panel, name, x, y, caption);
		text.renderer.sharedMaterial = buttonMaterial;
		Scenes.Box(text.gameObject, new Vector3(8f, 2f, 0.5f), false, Scenes.MENU_LAYER);
		return text.gameObject;
	}

	static T Button<T>(Transform panel, string name, float x, float y, string caption) where T : ClickableGenericAction
	{
		return Plain(panel, name, x, y, caption).AddComponent<T>();
	}

	static MenuShiftAction Shift(Transform panel, string name, float x, float y, string caption, Transform target, MenuShiftMode mode)
	{
		MenuShiftAction shift = Button<MenuShiftAction>(panel, name, x, y, caption);
		shift.targetMenu = target;
		shift.mode = mode;
		return shift;
	}

	/// <summary>A start button: it shifts to the loading panel, then loads the race.</summary>
	static void Launch<T>(Transform panel, string name, float x, float y, string caption, Transform loading) where T : RunGameGenericAction
	{
		T start = Button<T>(panel, name, x, y, caption);
		start.targetMenu = loading;
		start.mode = MenuShiftMode.Right;
	}

	/// <summary>The chosen track's thumbnail, its handling and record: TrackManagement's children.</summary>
	static void ChosenTrack(Transform panel, float y)
	{
		Thumbs(panel, "TrackThumbs", y, "Track{0}Thumb");
		Scenes.Text(panel, "HandlingDisplay", 0f, y - 4f, "");
		Scenes.Text(panel, "RecordDisplay", 0f, y - 7f, "");
	}

	static void Thumbs(Transform panel, string name, float y, string format)
	{
		Transform thumbs = Scenes.Make(name, panel, new Vector3(0f, y, 0f)).transform;
		foreach (Track t in System.Enum.GetValues(typeof(Track))) {
			string thumb = string.Format(format, t);
			Scenes.Shape(Scenes.Make(thumb, thumbs), Scenes.Mat(thumb.ToLower()));
		}
	}
}
