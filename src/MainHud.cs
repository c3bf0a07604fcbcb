/*
 * Runs the in-race heads-up display. At Awake it finds the named GUIText children, picks fonts by
 * screen width and lays out text and touch buttons, converting between viewport and pixel
 * coordinates. SetupHud must be called next, with the start script, because it stores start and
 * currentConfig, which most later methods read. It then hides timers and buttons, shifts the
 * header for landscape and adapts the buttons to the steering mode. During a race, CountDown
 * reveals the timers, the Update methods refresh texts, the ranking methods fill the results
 * columns and the powerup methods drive the fire button; delayed actions run through Invoke by
 * method name.
 */
using System.Collections;
using UnityEngine;

public class MainHud : MonoBehaviour
{
	/// <summary>
	/// Pixel offset added to the y of both bottom button rows.
	/// </summary>
	protected static int BOTTOM_MARGIN = 60;
	/// <summary>
	/// Starting value for currentCountdown; CountDown decrements before showing, so three calls
	/// show "2", "1", then "GO!".
	/// </summary>
	private static int COUNTDOWN = 3;
	/// <summary>
	/// Preferred button size in pixels; five of them (1280) is the width below which Awake shrinks
	/// the buttons.
	/// </summary>
	public static  int BUTTON_SIZE = 256;
	/// <summary>
	/// Fire button tint while a collected powerup is inactive; alpha 0.2 against 0.7 for the active
	/// tint.
	/// </summary>
	private static Color powerupInactiveColor = new Color(0.5f, 0.5f, 0.5f, 0.2f);
	private static Color powerupActiveColor = new Color(0.5f, 0.5f, 0.5f, 0.7f);
	/// <summary>
	/// Read in SetupHud; when set, the HUD texts, buttons and minimap are switched off.
	/// </summary>
	public static bool NO_HUD = false;

	//texts:
	protected GUIText standing, delta, countdown, lap, ghost;
	[HideInInspector]
	public GUIText timer;
	protected GUIText standingLabel, lapLabel, countdownLabel;
	protected GUIText rankingTop, rankingTime, rankingPos, rankingPts, rankingBottom;
	protected GUIText powerupCollection;
	protected CurrentConfig currentConfig;
	protected StartScript start;

	public GameObject leftButton, rightButton, downButton, fireButton, pauseButton, reflipButton, inGameButton,
		bigInGameButton, rankingSection, steeringSection, timersSection;

	public Texture elbowsIcon, switcherIcon, jetIcon, timeWarpIcon;

	public GameObject altDownButton, altDownRightButton, altDownLeftButton;
	
	public Font regularFont, smallFont, smallTimerFont, bigLabelFont, bigTimerFont, bigBoldFont;
	
	protected GUIStyle guiStyle, rankingGuiStyle;

	/// <summary>
	/// Fractions of Screen.width allowed for a ranking name, read once at construction; on an
	/// 800-pixel screen that is 360 pixels in Tournament and 440 otherwise.
	/// </summary>
	private float TOUR_NAMES_SPACE = Screen.width < 320 ? 0.4f : 0.45f;
	private float QRTT_NAMES_SPACE = Screen.width < 320 ? 0.5f : 0.55f;
	protected int currentCountdown = COUNTDOWN;
	/// <summary>
	/// Holds boxed enum values, so Contains matches by Equals on the steering mode.
	/// </summary>
	private ArrayList tiltSteeringModes = new ArrayList { SteeringMode.Light_tilt, SteeringMode.Strong_tilt };


	/// <summary>
	/// Passing true also searches inactive children. Children are matched by GameObject name and
	/// unmatched names are ignored, so a child missing from the hierarchy leaves its field null.
	/// </summary>
	protected void getTextComponents ()
	{
		Component[] textComponents = transform.GetComponentsInChildren (typeof(GUIText), true);

		for (int i = 0; i < textComponents.Length; i++) {
			switch (textComponents [i].name) {
			case "CountdownText":
				countdown = textComponents [i].guiText;
				break;
			case "CountdownLabelText":
				countdownLabel = textComponents [i].guiText;
				break;
			case "StandingText":
				standing = textComponents [i].guiText;
				break;
			case "StandingLabelText":
				standingLabel = textComponents [i].guiText;
				break;
			case "LapText":
				lap = textComponents [i].guiText;
				break;
			case "LapLabelText":
				lapLabel = textComponents [i].guiText;
				break;
			case "TimerText":
				timer = textComponents [i].guiText;
				break;
			case "DeltaText":
				delta = textComponents [i].guiText;
				break;
			case "GhostText":
				ghost = textComponents [i].guiText;
				break;
			case "RankingTopText":
				rankingTop = textComponents [i].guiText;
				break;
			case "RankingPosText":
				rankingPos = textComponents [i].guiText;
				break;
			case "RankingTimeText":
				rankingTime = textComponents [i].guiText;
				break;
			case "RankingPtsText":
				rankingPts = textComponents [i].guiText;
				break;
			case "RankingBottomText":
				rankingBottom = textComponents [i].guiText;
				break;
			case "PowerupCollectionText":
				powerupCollection = textComponents [i].guiText;
				break;
			}
		}
	}

	void Awake ()
	{
		getTextComponents ();

		// Turns off the GUILayout pass for this behaviour's OnGUI calls.
		useGUILayout = false;


		Debug.Log ("SCREEN WIDTH: " + Screen.width + " HEIGTH: " + Screen.height);
		// Three width bands: under 480 gets small fonts (under 320 the timer gets smallFont too),
		// over 1248 gets big fonts, and widths in between keep the inspector fonts.
		if (Screen.width < 480) {
			rankingPos.font = rankingBottom.font = rankingTop.font = rankingTime.font = rankingPts.font = smallFont;
			lapLabel.font = lap.font = standingLabel.font = standing.font = smallFont;
			timer.font = smallTimerFont;
			//too small for timer...
			if (Screen.width < 320) {
				timer.font = smallFont;
			}

			//styles for ranking, and separate for pauses...
			rankingGuiStyle = new GUIStyle ();
			rankingGuiStyle.font = smallFont;
			rankingGuiStyle.fontSize = rankingPos.fontSize;
			rankingGuiStyle.fontStyle = rankingPos.fontStyle;


		}//ipad icons are bigger than proportionally:
		else if (Screen.width > 1248) {
			lap.font = standing.font = bigBoldFont;
			lapLabel.font = standingLabel.font = bigLabelFont;

			timer.font = bigTimerFont;
			delta.font = bigLabelFont;
			powerupCollection.font = bigLabelFont;

			rankingPos.font = rankingBottom.font = rankingTop.font = rankingTime.font = rankingPts.font = bigLabelFont;
            
			ghost.font = bigLabelFont;

		}

		// Mirrors lapLabel after the font choice above, so CalcSize returns the pixel widths the
		// labels will really have.
		guiStyle = new GUIStyle ();
		guiStyle.font = lapLabel.font;
		guiStyle.fontSize = lapLabel.fontSize;
		guiStyle.fontStyle = lapLabel.fontStyle;

		// From 480 up, both fields refer to the same GUIStyle object.
		if (Screen.width >= 480) {
			rankingGuiStyle = guiStyle;
		}


		// GUIText positions are viewport fractions; they are turned into pixels to offset by
		// measured text width, then turned back.
		Vector3 pxlPosLapLabel = Camera.mainCamera.ViewportToScreenPoint (lapLabel.transform.position);
		Vector2 lapLabelSize = guiStyle.CalcSize (new GUIContent (lapLabel.text));

		// The lap value sits 1.5 label widths right of the lap label on the same row; a label at x
		// 20 with width 40 puts the value at x 80.
		Vector3 pxlPosLap = new Vector3 (pxlPosLapLabel.x + lapLabelSize.x * 1.5f, pxlPosLapLabel.y, pxlPosLapLabel.z);
		lap.transform.position = Camera.mainCamera.ScreenToViewportPoint (pxlPosLap);

		Vector2 standingLabelSize = guiStyle.CalcSize (new GUIContent (standingLabel.text));

		if (Screen.width > 1248) {
			// On large screens the standing label drops by half its own height, converted to
			// viewport units.
			standingLabel.transform.Translate (0, -Camera.mainCamera.ScreenToViewportPoint (standingLabelSize).y * 0.5f, 0f);
		}
		Vector3 pxlPosStandingLabel = Camera.mainCamera.ViewportToScreenPoint (standingLabel.transform.position);

		// Uses the lap label's x rather than the standing label's, so the lap and standing values
		// line up in one column.
		Vector3 pxlPosStanding = new Vector3 (pxlPosLapLabel.x + lapLabelSize.x * 1.5f, pxlPosStandingLabel.y, pxlPosStandingLabel.z);
		standing.transform.position = Camera.mainCamera.ScreenToViewportPoint (pxlPosStanding);


		Vector3 pxlPosTimer = Camera.mainCamera.ViewportToScreenPoint (timer.transform.position);
		// Delta goes under the timer, one standing-label height below the standing label.
		Vector3 pxlPosDelta = new Vector3 (pxlPosTimer.x, pxlPosStandingLabel.y - standingLabelSize.y, pxlPosTimer.z);
		delta.transform.position = Camera.mainCamera.ScreenToViewportPoint (pxlPosDelta);


		// 256 * 5 = 1280; a 720-wide screen gets 720 / 5 = 144-pixel buttons.
		int buttonsWidth = BUTTON_SIZE * 4 + BUTTON_SIZE;
		int methodButtonSize = BUTTON_SIZE;
		if (Screen.width < buttonsWidth) {
			methodButtonSize = Screen.width / 5;
			Debug.Log ("HUD: screen width too small, scaling steering buttons down from " + BUTTON_SIZE + " to " + methodButtonSize);
		}
		// In landscape the height rule replaces the width rule in every case; a 720-high screen
		// again gives 144.
		if (Screen.orientation == ScreenOrientation.LandscapeLeft) {
			methodButtonSize = Screen.height / 5;
		}

		// Gap between buttons and screen edges; 144 gives 36.
		int normalMargin = methodButtonSize / 4;

		// Insets are pixel offsets from each GUITexture's anchor, so negative x values make a
		// button extend left of its anchor.
		leftButton.guiTexture.pixelInset = new Rect (normalMargin, BOTTOM_MARGIN + normalMargin, methodButtonSize, methodButtonSize);
		downButton.guiTexture.pixelInset = new Rect (-methodButtonSize, BOTTOM_MARGIN + normalMargin, methodButtonSize * 2, methodButtonSize);
		rightButton.guiTexture.pixelInset = new Rect (-normalMargin - methodButtonSize, BOTTOM_MARGIN + normalMargin, methodButtonSize, methodButtonSize);

		// The second row sits one margin above the first: 60 + 36 * 2 + 144 = 276 for 144-pixel
		// buttons.
		fireButton.guiTexture.pixelInset = new Rect (-normalMargin - methodButtonSize, BOTTOM_MARGIN + normalMargin * 2 + methodButtonSize, methodButtonSize, methodButtonSize);
		reflipButton.guiTexture.pixelInset = new Rect (normalMargin, BOTTOM_MARGIN + normalMargin * 2 + methodButtonSize, methodButtonSize, methodButtonSize);

		// Menu buttons are four buttons wide and high, centred horizontally on their anchor.
		inGameButton.guiTexture.pixelInset = new Rect (-methodButtonSize * 2, methodButtonSize, methodButtonSize * 4, methodButtonSize * 4);
		bigInGameButton.guiTexture.pixelInset = new Rect (-methodButtonSize * 2, methodButtonSize, methodButtonSize * 4, methodButtonSize * 4);
		
		// The pause button sits under the delta row, with its left edge at the lap label's x.
		pauseButton.guiTexture.pixelInset = new Rect (pxlPosLapLabel.x, pxlPosStandingLabel.y - standingLabelSize.y - methodButtonSize, methodButtonSize, methodButtonSize);

		// At y 0 on their anchors, the left button extends right, the right one extends left and
		// the middle one is centred.
		altDownLeftButton.guiTexture.pixelInset = new Rect (0, 0, methodButtonSize, methodButtonSize);
		altDownRightButton.guiTexture.pixelInset = new Rect (-methodButtonSize, 0, methodButtonSize, methodButtonSize);
		altDownButton.guiTexture.pixelInset = new Rect (-methodButtonSize / 2, 0, methodButtonSize, methodButtonSize);


		//for landscape mode - don't hide to the left - to have the right thumb free...
		if (Screen.orientation == ScreenOrientation.LandscapeLeft) {
			inGameButton.guiTexture.pixelInset = new Rect (-methodButtonSize * 2, -methodButtonSize / 8, methodButtonSize * 4, methodButtonSize * 4);
			bigInGameButton.guiTexture.pixelInset = new Rect (-methodButtonSize * 2, -methodButtonSize / 8, methodButtonSize * 4, methodButtonSize * 4);
			
			// In landscape the right and down buttons are placed from Screen.width, and several
			// texts move by fixed viewport fractions.
			rightButton.guiTexture.pixelInset = new Rect (-Screen.width + normalMargin * 2 + methodButtonSize, BOTTOM_MARGIN + normalMargin, methodButtonSize, methodButtonSize);
			downButton.guiTexture.pixelInset = new Rect (Screen.width / 2 - methodButtonSize * 2 - normalMargin, BOTTOM_MARGIN + normalMargin, methodButtonSize * 2, methodButtonSize);
			
			rankingTop.transform.Translate (0, 0.05f, 0);
			rankingBottom.transform.Translate (0, -0.1f, 0);
			standingLabel.transform.Translate (0, -0.03f, 0);
			standing.transform.Translate (0, -0.03f, 0);
			delta.transform.Translate (0, -0.03f, 0);
		}
	}

	public virtual void SetupHud (StartScript sS, Camera hudCamera = null, float hudRotationAngle = 0.0f)
	{
		// start and currentConfig are set first because every later step, and most public methods,
		// read them.
		start = sS;
		currentConfig = start.currentConfig;
		fireButton.guiTexture.enabled = false;
		reflipButton.guiTexture.enabled = false;
		// Written into the shared config: Hard difficulty or TimeTrial turns reflip off, and any
		// other mix turns it on.
		currentConfig.reflipEnabled = !(currentConfig.difficulty == Difficulty.Hard || currentConfig.gameMode == GameMode.TimeTrial);

		if (!currentConfig.reflipEnabled) {
			// Deactivates the whole GameObject, not only its texture.
			reflipButton.active = false;
		}

		rankingTop.text = string.Empty;
		rankingTime.text = string.Empty;
		rankingPos.text = string.Empty;
		rankingPts.text = string.Empty;
		rankingBottom.text = string.Empty;

		powerupCollection.enabled = false;

		inGameButton.guiTexture.enabled = false;
		bigInGameButton.guiTexture.enabled = false;

		// Timer texts stay hidden until CountDown reaches "GO!".
		ToggleTimers (false);

		if (NO_HUD) {
			ToggleHudOff ();
			start.minimapCamera.enabled = false;
		}

		// Must follow the Awake layout, since it moves the pause button and texts from their Awake
		// positions.
		AdjustHeaderHUDPartToScreenOrientation ();

		AdjustButtonsToSteeringMode ();
	}

	protected void AdjustHeaderHUDPartToScreenOrientation ()
	{
		//if horizontal, move it to the right corner:
		if (Screen.orientation == ScreenOrientation.LandscapeLeft) {
			// The minimap viewport is shifted right and doubled in size; (0, 0, 0.2, 0.2) becomes
			// (0.9, 0.8, 0.4, 0.4), running past the right and top edges.
			Rect oldR = start.minimapCamera.camera.rect;
			start.minimapCamera.rect = new Rect (1 - oldR.width / 2, 1 - oldR.height, oldR.width * 2, oldR.height * 2);

			// Timer and delta move left by a third of the old minimap width, 0.0667 of the
			// viewport for a width of 0.2.
			Vector3 tranTimer = new Vector3 (-oldR.width / 3, 0, 0);
			timer.transform.Translate (tranTimer);
			delta.transform.Translate (tranTimer);

			Rect oldRt = pauseButton.guiTexture.pixelInset;
			// Pause moves to the top-left corner, keeping its size.
			pauseButton.guiTexture.pixelInset = new Rect (0, Screen.height - oldRt.height, oldRt.width, oldRt.height);
			
			// Half the pause width as a viewport fraction: 144 / 1280 / 2 = 0.05625, shifting the
			// header texts right to clear the button.
			Vector3 trans = new Vector3 (oldRt.width / Screen.width / 2, 0, 0);
			
			ghost.transform.Translate (trans);
			lapLabel.transform.Translate (trans);
			lap.transform.Translate (trans);
			
			standingLabel.transform.Translate (trans);
			standing.transform.Translate (trans);
		}
	}

	protected void AdjustButtonsToSteeringMode ()
	{
		// Halves is not in the tilt list, so at most one of these two raises applies.
		if (tiltSteeringModes.Contains (currentConfig.steeringMode) && currentConfig.orientation == ScreenOrientation.Portrait) {
			MoveButtonUp (fireButton, 2f);
			MoveButtonUp (reflipButton, 2f);
		}

		if (currentConfig.steeringMode == SteeringMode.Halves) {
			// In Halves mode both buttons rise by 0.8 button heights in landscape and by two
			// otherwise.
			float multiplier = currentConfig.orientation == ScreenOrientation.LandscapeLeft ? 0.8f : 2;
			MoveButtonUp (fireButton, multiplier);
			MoveButtonUp (reflipButton, multiplier);
		}

		AdjustDownButton ();
		HideUnnecessaryButtons ();
	}

	private void MoveButtonUp (GameObject button, float heightMulti, float widthMulti = 0.0f)
	{
		// Shifts by multiples of the button's own size: y 276, height 144 and multiplier 2 give y
		// 564; x changes only when widthMulti is nonzero.
		Rect oldRt = button.guiTexture.pixelInset;
		button.guiTexture.pixelInset = new Rect (oldRt.x + widthMulti * oldRt.width, oldRt.y + heightMulti * oldRt.height, oldRt.width, oldRt.height);
	}

	protected void AdjustDownButton ()
	{
		if (tiltSteeringModes.Contains (currentConfig.steeringMode) || currentConfig.steeringMode == SteeringMode.Halves) {
			// Removing the texture leaves the down button as an invisible touch area spanning the
			// full screen width, centred on its anchor.
			downButton.guiTexture.texture = null;

			Rect oldRt = downButton.guiTexture.pixelInset;

			if (currentConfig.orientation == ScreenOrientation.Portrait) {
				// With y 96 and height 144 this gives y -48 and height 240, so it covers pixels
				// -48 to 192.
				downButton.guiTexture.pixelInset = new Rect (-Screen.width / 2, oldRt.y - oldRt.height, Screen.width, oldRt.y + oldRt.height);
			} else if (currentConfig.orientation == ScreenOrientation.LandscapeLeft) {
				downButton.guiTexture.pixelInset = new Rect (-Screen.width / 2, 0, Screen.width, oldRt.height);
			}
		}
	}

	protected void HideUnnecessaryButtons ()
	{
		// Buttons_and_tilt keeps left and right and hides the three alt-down buttons; every other
		// mode hides left and right instead.
		if (currentConfig.steeringMode != SteeringMode.Buttons_and_tilt) {
			leftButton.guiTexture.enabled = false;
			rightButton.guiTexture.enabled = false;
		} else {
			altDownLeftButton.guiTexture.enabled = false;
			altDownRightButton.guiTexture.enabled = false;
			altDownButton.guiTexture.enabled = false;
		}
	}
	
	//turn off for menu scene - only minimap is visible
	public void ToggleHudOff ()
	{
		// Leaves the ghost, ranking and powerup texts and the alt-down buttons as they are;
		// SetupHud turns off the minimap separately.
		standing.enabled = false;
		delta.enabled = false;
		countdown.enabled = false;
		
		lap.enabled = false;
		timer.enabled = false;
		
		standingLabel.enabled = false;
		lapLabel.enabled = false;
		
		leftButton.guiTexture.enabled = false;
		rightButton.guiTexture.enabled = false;
		downButton.guiTexture.enabled = false;
		fireButton.guiTexture.enabled = false;
		pauseButton.guiTexture.enabled = false;
		reflipButton.guiTexture.enabled = false;
    }

	public virtual void ToggleIngameMenu (bool show)
	{
		// Configs that can be restarted show the big menu button, others the regular one.
		if (currentConfig.CanBeRestarted()) {
			bigInGameButton.guiTexture.enabled = show;
		} else {
			inGameButton.guiTexture.enabled = show;
		}
		pauseButton.guiTexture.enabled = !show;
		// While the menu shows, steering, pause and minimap go away, and closing the menu restores
		// them.
		steeringSection.SetActiveRecursively (!show);
		start.minimapCamera.enabled = !show;

		// After CountDown's delayed Destroy the component compares equal to null, so the check
		// skips it.
		if (countdown != null) {
            countdown.enabled = !show;
		}
		// The label is toggled only while the countdown is running, so closing a menu after "GO!"
		// keeps it hidden.
		if (currentCountdown > 0) {
            countdownLabel.enabled = !show;
		}
    }

	public virtual void ToggleTimers (bool show)
	{
		// Includes inactive children, so every text under timersSection is toggled.
		Component[] textComponents = timersSection.GetComponentsInChildren (typeof(GUIText), true);

		for (int i = 0; i < textComponents.Length; i++) {
			textComponents [i].guiText.enabled = show;
		}

		if (show) {
			if (currentConfig.gameMode != GameMode.TimeTrial) {
				UpdateLap (1);
				// The player's car number is zero-based here: carNumber 3 of 6 cars shows "4/6".
				UpdateStanding ((start.gs.playerCarScript.carNumber + 1) + "/" + start.carsNo);
			} else {
				// Time trials have no position or lap, so those texts stay hidden and the ghost
				// record shows instead.
				standingLabel.enabled = false;
				standing.enabled = false;
				lapLabel.enabled = false;
				lap.enabled = false;
                delta.enabled = false;
                ghost.enabled = true;
			}
		}
	}
    
	public void UpdateDelta (float seconds, int lapDelta = 0)
	{
		// A lap difference takes precedence; the seconds are formatted only when laps are equal.
		if (lapDelta > 0) {
            delta.text = "Lap ahead";
		} else if (lapDelta < 0) {
            delta.text = "Lap behind";
		} else {
			float sec = Mathf.Abs (seconds);
            // "{00}" is argument 0 without padding: -75.5 gives "-1:15.50", and exactly 0 takes
            // the "-" sign.
            delta.text = (seconds > 0f ? "+" : "-") + string.Format("{00}:{1:00.00}", (int)sec / 60, (sec % 60));
		}
	}

	public void UpdateGhost (bool hasGhost, float ghostRecord)
	{
		if (hasGhost) {
            // 125.3 seconds shows as "2:05.30".
            ghost.text = string.Format("Ghost time:\n{00}:{1:00.00}", (int)ghostRecord / 60, (ghostRecord % 60));
		} else {
            ghost.text = "No ghost\nrecorded.";
		}
	}

	public void UpdateStanding (string text)
	{
        standing.text = text;
	}

	public void UpdateLap (int lapNo)
	{
		// Tournament races use the fixed Tournament.LAPS_NO, other modes use the configured
		// lapsNumber, e.g. "2/3".
		if (currentConfig.gameMode == GameMode.Tournament) {
            lap.text = lapNo.ToString() + "/" + Tournament.LAPS_NO;
		} else {
            lap.text = lapNo.ToString() + "/" + currentConfig.lapsNumber;
		}
	}

	//countdown text - may need to override
	public virtual void CountDown ()
	{
		// Three calls move 3 to 2, 1 and 0; the third shows "GO!" and reveals the timers.
		currentCountdown--;

		if (currentCountdown > 0) {
            countdown.text = currentCountdown.ToString();
		} else {
			countdownLabel.enabled = false;
            countdown.text = "GO!";
			ToggleTimers (true);
			// Removes only the GUIText component, one second later, so "GO!" stays briefly on
			// screen.
			Destroy (countdown, 1.0f);
        }
	}


	public void SetRaceRanking (string header, string[] names, float[] times, int[] points, string bottom, bool isFinal = true)
	{
		rankingTop.text = header;
		rankingBottom.text = bottom;
		
		rankingTime.text = "Time";
		// The names column starts with a newline while the time column puts one before each entry,
		// so the rows line up.
		rankingPos.text = "Driver" + "\n";
		float namesSpace = Screen.width * QRTT_NAMES_SPACE;

		// Tournament adds the points column and narrows the space for names.
		if (currentConfig.gameMode == GameMode.Tournament) {
			rankingPts.text = "Pts";
			namesSpace = Screen.width * TOUR_NAMES_SPACE;
        }
		// names drives the loop, and times and points are read at the same index; points is read
		// only in Tournament.
		for (int i = 0; i < names.Length; i++) {
			string subName = (i + 1) + ". " + names [i];

            ConcatRankingName(subName, namesSpace);

            rankingTime.text += "\n" + string.Format("{00}:{1:00.00}", (int)times[i] / 60, (times[i] % 60));
			if (currentConfig.gameMode == GameMode.Tournament) {
                rankingPts.text += "\n" + points[i];
			}
        }

		if (isFinal) {
			// The "[Tap to continue]" hint appears after the finish delay; calls with isFinal
			// false get no hint.
			Invoke ("ConcatTapHint", CurrentConfig.DELAY_AFTER_FINISH);
		}
	}

	public void SetTrialRanking (string header, string name, float time, string bottom)
	{
		rankingTop.text = header;
		rankingBottom.text = bottom;
		
		rankingPos.text = "Driver\n";
		rankingTime.text = "Time\n";
		float namesSpace = Screen.width * QRTT_NAMES_SPACE;

		// Bests at or under the player's time are listed above the player, and slower ones below;
		// a 60-second best with a 62-second run lists the best first.
		if (currentConfig.HasPersonalGhost () && currentConfig.LoadPersonalTopTime () <= time) {
			ConcatPersonalBest(namesSpace);
        }

		if (currentConfig.remoteGhost && currentConfig.LoadTopTime () <= time) {
			ConcatRemoteBest(namesSpace);
        }

        ConcatRankingName (name, namesSpace);

        // Each time row ends with a newline, matching ConcatRankingName, so the columns stay
        // aligned.
        rankingTime.text += string.Format("{00}:{1:00.00}\n", (int)time / 60, (time % 60));
		
		if (currentConfig.HasPersonalGhost () && currentConfig.LoadPersonalTopTime () > time) {
			ConcatPersonalBest(namesSpace);
        }

		if (currentConfig.remoteGhost && currentConfig.LoadTopTime () > time) {
			ConcatRemoteBest(namesSpace);
        }

		Invoke ("ConcatTapHint", CurrentConfig.DELAY_AFTER_FINISH);
	}

	//all these rankingTimes are IN SECONDS:
	private void ConcatPersonalBest (float space)
	{
		float topTime = currentConfig.LoadPersonalTopTime ();
        // Label and time go into the same row of the two columns.
        ConcatRankingName("Personal best", space);
        rankingTime.text += string.Format("{00}:{1:00.00}\n", (int)topTime / 60, (topTime % 60));
	}

	private void ConcatRemoteBest (float space)
	{
		float topTime = currentConfig.LoadTopTime ();
        ConcatRankingName(currentConfig.LoadOFGhostName(), space);
        rankingTime.text += string.Format("{00}:{1:00.00}\n", (int)topTime / 60, (topTime % 60));
	}

    //to prevent corrupting our nice GUI texts:
    private void ConcatRankingName(string name, float space)
    {
        // Cuts the name in proportion to its overflow: 20 characters measuring 500 pixels with 400
        // available keep 16.
        Vector2 size = rankingGuiStyle.CalcSize(new GUIContent(name));
        if (size.x > space)
        {
            name = name.Substring(0, (int)(name.Length * (space / size.x)));
        }
        rankingPos.text += name + "\n";
    }

	private void ConcatTapHint ()
	{
		// Runs only through Invoke by name, so the method name must match the strings passed to
		// Invoke.
		rankingBottom.text += "[Tap to continue]";
    }

	//Powerup part:
	public virtual void PowerupCollected (PowerupType pType)
	{
        // Any type other than the three named ones gets the TimeWarp icon.
        switch (pType) {
            case PowerupType.Elbows:
                fireButton.guiTexture.texture = elbowsIcon;
                break;
            case PowerupType.Switcher:
                fireButton.guiTexture.texture = switcherIcon;
                break;
            case PowerupType.Jet:
                fireButton.guiTexture.texture = jetIcon;
                break;
            default:
                fireButton.guiTexture.texture = timeWarpIcon;
                break;
        }
        // A newly collected powerup shows with the inactive tint until PowerupState marks it
        // active.
        fireButton.guiTexture.color = powerupInactiveColor;
		fireButton.guiTexture.enabled = true;
    }

	public void GetReadyForResume (bool ready)
	{
		if (ready) {
			// Shares the powerupCollection text with the replace messages.
			powerupCollection.text = "Get ready!";
			powerupCollection.enabled = true;
        } else {
			powerupCollection.enabled = false;
        }
	}

	public void PowerupCantReplace (PowerupType pType)
	{
        // pType is written by its enum name.
        powerupCollection.text = "Can't replace " + pType;
		powerupCollection.enabled = true;
		
		// The message hides itself 2.5 seconds later through PowerupCantReplaceRemove.
		Invoke ("PowerupCantReplaceRemove", 2.5f);
    }

    public void TimewarpReplaced (PowerupType pType)
	{
        powerupCollection.text = "TimeWarp replaced with " + pType;
        powerupCollection.enabled = true;

		Invoke ("PowerupCantReplaceRemove", 2.5f);
	}

	private void PowerupCantReplaceRemove ()
	{
        // Used by both the "Can't replace" and "TimeWarp replaced" messages.
        powerupCollection.enabled = false;
	}

	public virtual void PowerupState (bool isActive)
	{
		// Changes only the tint; the icon set by PowerupCollected stays.
		fireButton.guiTexture.color = isActive ? powerupActiveColor : powerupInactiveColor;
	}

	public void PowerupSpent ()
	{
		// The fire button stays hidden until PowerupCollected shows it again.
		fireButton.guiTexture.enabled = false;
	}
}
