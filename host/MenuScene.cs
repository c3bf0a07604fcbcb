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

		Scenes.Text(track, "TrackDisplay", 0f, 10f, "").gameObject.AddComponent<TrackDisplay>();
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
		// Reverse mode: a collider whose rendered children are its icons, which the action turns.
		GameObject reverse = Scenes.Make("ReverseModeButton", quick, new Vector3(-5f, 4f, 0f));
		Scenes.Box(reverse, new Vector3(8f, 2f, 0.5f), false, Scenes.MENU_LAYER);
		reverse.AddComponent<ReverseModeAction>().clickAnimation = false;
		Scenes.Text(reverse.transform, "ReverseModeIcon", 0f, 0f, "Reverse =>").renderer.sharedMaterial = Scenes.Mat("reverse_icon");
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
		// It greys itself, so its click leaves the colour alone.
		Launch<StartOFTrialAction>(trial, "StartOFTrialButton", 0f, -10f, "Race the best ghost", loading).clickAnimation = false;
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
		Sdk(cam, main);
	}

	/// <summary>
	/// The SDK's scene objects and two debug scripts. The promo and the dialog have the SDK's own
	/// buttons; an offer button shows the promo and a dialog button makes a dialog of its prefab.
	/// </summary>
	static void Sdk(Camera cam, Transform main)
	{
		Scenes.Make("MenuTrackEvent", null).AddComponent<SfTrackEvent>().eventName = "main_menu";
		SfCompetition leaderboards = Scenes.Make("Leaderboards", null).AddComponent<SfCompetition>();
		leaderboards.showMode = SfCompetition.ShowMode.Start;
		leaderboards.actionMode = SfCompetition.ActionMode.ShowLeaderboards;
		SfCompetition achievements = Scenes.Make("AchievementsBoard", null).AddComponent<SfCompetition>();
		achievements.showMode = SfCompetition.ShowMode.Start;
		achievements.actionMode = SfCompetition.ActionMode.ShowAchievements;
		Scenes.Make("Coins", null).AddComponent<SfVirtualGood>();
		Scenes.Make("SfDebugState", null).AddComponent<SfDebugState>();
		Scenes.Make("TestActivityWrapper", null).AddComponent<TestActivityWrapper>();
		SfStandardDialog rate = Scenes.Make("RateDialog", null).AddComponent<SfStandardDialog>();
		rate.dialogShowMode = SfStandardDialog.DialogShowMode.Start;
		rate.title = "Rate the game";
		rate.description = "Do you like it?";

		// The promo: its own camera (as the main one), its texts and its yes and no before the panels.
		SfLunaPromo promo = Scenes.Cam("LunaPromo", cam.transform.position, Quaternion.identity, new Rect(0f, 0f, 1f, 1f), false).gameObject.AddComponent<SfLunaPromo>();
		promo._promoID = "full_game_promo";
		promo._purchaseID = "full_game";
		Scenes.Text(promo.transform, "PromoText", 0f, 3f, "Get the full game!").transform.localPosition += Vector3.forward * 20f;
		promo._yes = SdkPart(promo.transform, "PromoYes", new Vector3(-4f, -1f, 20f), "Buy");
		promo._no = SdkPart(promo.transform, "PromoNo", new Vector3(4f, -1f, 20f), "No, thanks");
		SdkButton offer = Plain(main, "OfferButton", -5f, 1f, "Special offer").AddComponent<SdkButton>();
		offer.target = promo.gameObject;
		offer.message = "On";
		offer.argument = true;

		GameObject dialog = Scenes.Make("SfDialog", null, new Vector3(0f, 0f, -10f));
		dialog.AddComponent<SfDialog>();
		Scenes.Text(dialog.transform, "DialogText", 0f, -3f, "Leave a rating?");
		foreach (string answer in new string[] { "Confirm", "Cancel" }) {
			SdkButton b = SdkPart(dialog.transform, "Dialog" + answer, new Vector3(answer == "Confirm" ? -4f : 4f, -6f, 0f), answer).AddComponent<SdkButton>();
			b.target = dialog;
			b.message = "triggerOnSfDialog" + answer;
		}
		Plain(main, "DialogButton", 5f, 1f, "Dialog").AddComponent<SdkButton>().target = EngineHost.MakePrefab(dialog);
	}

	/// <summary>A tappable part of an SDK prefab: a caption with a collider.</summary>
	static GameObject SdkPart(Transform parent, string name, Vector3 at, string caption)
	{
		TextMesh text = Scenes.Text(parent, name, 0f, 0f, caption);
		text.transform.localPosition = at;
		Scenes.Box(text.gameObject, new Vector3(4f, 2f, 0.5f), false, 0);
		return text.gameObject;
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
	static T Launch<T>(Transform panel, string name, float x, float y, string caption, Transform loading) where T : RunGameGenericAction
	{
		T start = Button<T>(panel, name, x, y, caption);
		start.targetMenu = loading;
		start.mode = MenuShiftMode.Right;
		return start;
	}

	/// <summary>
	/// The chosen track's thumbnail, its handling and record: TrackManagement's children; and its big
	/// thumbnail, ShowTrackThumb's, beside it. The track panel's OK shifts back to this panel, so both
	/// show the track just chosen.
	/// </summary>
	static void ChosenTrack(Transform panel, float y)
	{
		panel.gameObject.AddComponent<ShowTrackThumb>();
		Thumbs(panel, "TrackThumbs", y, "Track{0}Thumb");
		Thumbs(panel, "BigTrackThumbs", y + 1.5f, "{0}BigThumb");
		Scenes.Text(panel, "HandlingDisplay", 0f, y - 4f, "");
		Scenes.Text(panel, "RecordDisplay", 0f, y - 7f, "");
	}

	static void Thumbs(Transform panel, string name, float y, string format)
	{
		Transform thumbs = Scenes.Make(name, panel, new Vector3(0f, y, 0f)).transform;
		foreach (Track t in System.Enum.GetValues(typeof(Track))) {
			string thumb = string.Format(format, t);
			// The picture is missing art: its name stands in for it, so the shown one reads on the screen.
			Scenes.Text(thumbs, thumb, 0f, 0f, "[" + thumb + "]").renderer.sharedMaterial = Scenes.Mat(thumb.ToLower());
		}
	}
}

/// <summary>
/// The SDK's own button (its UI, which the stand-in SDK lacks): a touch on its collider sends its
/// message, with the argument, to the target; without a message it makes a copy of the target. An
/// open dialog is modal: only its own buttons answer.
/// </summary>
class SdkButton : MonoBehaviour
{
	public GameObject target;
	public string message;
	public bool argument;

	void Update()
	{
		RaycastHit hit;
		if (Input.touchCount == 0 || Input.touches[0].phase != TouchPhase.Began
			|| !collider.Raycast(Camera.main.ScreenPointToRay(Input.touches[0].position), out hit, float.PositiveInfinity)) return;
		SfDialog open = (SfDialog)FindObjectOfType(typeof(SfDialog));
		if (open != null && transform.root != open.transform) return;
		if (string.IsNullOrEmpty(message)) Instantiate(target);
		else target.SendMessage(message, argument);
	}
}
