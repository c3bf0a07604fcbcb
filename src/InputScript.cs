/*
 * Turns touches, keys and device tilt into throttle, steering and fire state for one player car,
 * and sends pause-menu touches to race actions on that car's StartScript. SetupSteering must run
 * before the first Update, because it stores the car, clears the per-finger state and builds every
 * hit rectangle from the HUD textures. Each Update first runs HandleKeys, then recomputes
 * throttle, fire and steering from this frame's touches. GetThrottle, GetSteer and IsFiring only
 * read what the last Update left behind. GetSteer adds tilt, down-button offset or left/right
 * taps, depending on the steering mode.
 */
using System;
using UnityEngine;

/// <summary>
/// This class manages input controls (touchscreen or keyboard)
/// </summary>
public class InputScript : MonoBehaviour
{
	/// <summary>
	/// Fractions of a menu rectangle's height: the top margin above the first button, and the share
	/// of the three-button and four-button menus taken up by buttons.
	/// </summary>
	private const float MENU_UP_MARGIN = 1f / 64f;
	private const float MENU_BUTTON_AREA = 0.6015625f;
	private const float BIG_MENU_BUTTON_AREA = 0.8125f;
	
	/// <summary>
	/// Used as the per-frame steering step, as the first-contact value in clickForces and as the
	/// tilt dead zone in NormalizeSteeringPower.
	/// </summary>
	private const float STEER_GRAVITY = 0.10f;
	
    [HideInInspector]
    public MainHud myHud;

    [HideInInspector]
	public Rect leftRect;
    [HideInInspector]
    public Rect rightRect;
    [HideInInspector]
    public Rect downRect;
    [HideInInspector]
    public Rect fireRect;
    [HideInInspector]
    public Rect pauseRect;
    [HideInInspector]
    public Rect reflipRect;
    
    private float throttle;
    private float steering;
    private bool isFireButtonClicked;
    /// <summary>
    /// One slot per finger id from 0 to 4; Update skips touches with higher ids.
    /// </summary>
    private float[] clickForces = new float[5];
    [HideInInspector]
    public float buttonAreaHeight;
    [HideInInspector]
    public float ingameUpperMargin;
    [HideInInspector]
    public bool fourButtonMenu;
    [HideInInspector]
    public Rect menuRect;
    Rect inGameRect;
    Rect bigInGameRect;
    private CarScript playerCs;
    private string concOutput;
    private float totalTime;
    

    public void SetupSteering(CarScript cs)
    {
        for (int i = 0; i < clickForces.Length; i++) {
            clickForces[i] = 0f;
        }
        playerCs = cs;
        leftRect = myHud.leftButton.guiTexture.GetScreenRect();
        // Moving the origin back by a quarter and scaling by 1.5 grows the button evenly on each
        // side: a 100-wide button at x=200 becomes 150 wide at x=175, reaching 325.
        leftRect.Set(leftRect.x - leftRect.width/4f, leftRect.y - leftRect.height/4f, leftRect.width*1.5f, leftRect.height*1.5f);
        rightRect = myHud.rightButton.guiTexture.GetScreenRect();
        rightRect.Set(rightRect.x - rightRect.width/4f, rightRect.y - rightRect.height/4f, rightRect.width*1.5f, rightRect.height*1.5f);
        // Down, fire, pause and reflip buttons keep their drawn size.
        downRect = myHud.downButton.guiTexture.GetScreenRect();
        fireRect = myHud.fireButton.guiTexture.GetScreenRect();
        pauseRect = myHud.pauseButton.guiTexture.GetScreenRect();
        reflipRect = myHud.reflipButton.guiTexture.GetScreenRect();
        inGameRect = myHud.inGameButton.guiTexture.GetScreenRect();
        bigInGameRect = myHud.bigInGameButton.guiTexture.GetScreenRect();
        
        // Configs that can be restarted get the bigger menu with an extra restart entry.
        fourButtonMenu = playerCs.start.currentConfig.CanBeRestarted();
        menuRect = fourButtonMenu ? bigInGameRect : inGameRect;
        // For a 256-high menu, the buttons cover 256 × 0.6015625 = 154 pixels and the top margin
        // is 256 / 64 = 4. The margin is always taken from the small menu, even when the big one
        // is shown.
        buttonAreaHeight = menuRect.height * (fourButtonMenu ? BIG_MENU_BUTTON_AREA : MENU_BUTTON_AREA);
        ingameUpperMargin = inGameRect.height * MENU_UP_MARGIN;

		if (playerCs.start.currentConfig.steeringMode == SteeringMode.Halves)
		{
			float lowerMargin = downRect.y;
			
			// In Halves mode each side covers half the screen width, starting at the down button's
			// y. Screen.width/2 is integer division, so an odd width leaves one column outside
			// both halves.
			leftRect.Set(0f, lowerMargin, Screen.width/2, Screen.height /2 + leftRect.height);
			rightRect.Set(Screen.width/2, lowerMargin, Screen.width/2, Screen.height /2 + rightRect.height);
		}

    }

    /// <summary>
    /// HandleKeys checks concOutput for null once the race has finished.
    /// </summary>
    public void SetupGhostForSave(string ghostOut, float tt) {
        Debug.Log ("----Setting data for saving a ghost. Ghost length " + ghostOut.Length + ", total time " + tt);
        concOutput = ghostOut;
        totalTime = tt;
    }

    private void ActionResumeRace()
    {
        playerCs.start.PrepareToResumeRace();
    }

    private void ActionRestartRace()
    {
        // Time.timeScale is global and is not reset by loading a scene, so it must be restored
        // from the paused value first.
        playerCs.start.ResumeTimeScale();
        Application.LoadLevel(TrackScript.getTrackName(playerCs.start.currentConfig.track));
    }

    private void ActionExitToMainMenu()
    {
        playerCs.start.ResumeTimeScale();
        Application.LoadLevel("main_menu_new03");
    }

    private void ActionQuit()
    {
    }
    

    void Update()
    {
		HandleKeys();
		
        // Throttle falls back to full forward every frame; only a touch held on the down button
        // sets it to -1.
        throttle = 1f;
        isFireButtonClicked = false;
        bool steeringTouched = false;

        // Each touch triggers only the first region that matches it, in this order: pause menu
        // (while paused), pause, down, fire, reflip, left, right.
        foreach (Touch touch in Input.touches) {
            if (touch.fingerId > (clickForces.Length-1))
                continue;

            // clickForces tracks each finger: it is reset when the finger
            // is released, set low on first contact and full afterwards;
            // released fingers are not handled further
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
                clickForces[touch.fingerId] = 0f;
            } else {
                if (clickForces[touch.fingerId] == 0f) {
                    clickForces[touch.fingerId] = STEER_GRAVITY;
                } else {
                clickForces[touch.fingerId] = 1f;
                }
            
                if (playerCs.start.isPaused) {
                    if (menuRect.Contains(touch.position)) {
                        // Three buttons, buttonAreaHeight 154, margin 4: under 55.3 pixels from
                        // the top resumes, under 106.7 exits, and anything lower does nothing.
                        // With four buttons the second band restarts, the third exits and the
                        // fourth does nothing.
                        float nButtons = fourButtonMenu ? 4f : 3f;
                        int yUpperMenu = (int)(menuRect.yMax - touch.position.y);
                        
                        // In split screen the menu lies sideways, so the distance is measured
                        // along x. The edge that counts as the top depends on which player's car
                        // this is.
                        if( playerCs.start.currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
                            if( playerCs.carNumber == playerCs.start.gs.upperPlayerNumber)
                                yUpperMenu = (int)(touch.position.x - menuRect.xMin);
                            else
                                yUpperMenu = (int)(menuRect.xMax - touch.position.x);
                        }
        
                        if (yUpperMenu < buttonAreaHeight/nButtons + ingameUpperMargin) {
                            ActionResumeRace();
                        } else if (yUpperMenu < 2f*buttonAreaHeight/nButtons + ingameUpperMargin) {
                            if (fourButtonMenu) {
                                ActionRestartRace();
                            }
                            else {
                                ActionExitToMainMenu();
                            }
                        } else if (yUpperMenu < 3f*buttonAreaHeight/nButtons + ingameUpperMargin) {
                            if (fourButtonMenu) {
                                ActionExitToMainMenu();
                            }
                        }
                    }
                } else if (pauseRect.Contains(touch.position)) {
                    playerCs.start.PauseRace();
                } else if (downRect.Contains(touch.position)) {
				    // Steering becomes the touch's offset from the button centre, in button
				    // widths: 30 pixels right of centre on a 120-wide button gives 0.25. In split
				    // screen the y axis is used instead, with the sign flipped for the lower half.
				    throttle = -1f;
				    if (playerCs.start.currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
					    if( playerCs.ssHalf == SplitScreenHalf.Lower)
						    steering = -1f*(touch.position.y - (downRect.y + downRect.height/2f)) / downRect.height;
					    else
						    steering = (touch.position.y - (downRect.y + downRect.height/2f)) / downRect.height;
				    } else {
	                    steering = (touch.position.x - (downRect.x + downRect.width/2f)) / downRect.width;
				    }
                } else if (fireRect.Contains(touch.position) && myHud.fireButton.guiTexture.enabled) {
                    isFireButtonClicked = true;
                } else if (playerCs.start.currentConfig.reflipEnabled
                        && myHud.reflipButton.guiTexture.enabled
                        && reflipRect.Contains(touch.position)) {
                    playerCs.iWantReflip = true;
                } else if (leftRect.Contains(touch.position)) {
                    steeringTouched = true;
                    // Clamping to [-1, 0] means a positive steering value drops straight to 0
                    // before it starts moving left; 0.8 becomes 0.
                    steering = Mathf.Clamp(steering - STEER_GRAVITY, -1f, 0f);
                } else if (rightRect.Contains(touch.position)) {
                    steeringTouched = true;
                    steering = Mathf.Clamp01(steering + STEER_GRAVITY);
                }
            }
        }

        // With no left or right touch, steering returns to 0 by 0.1 per frame. This also applies
        // after a down-button touch, so its 0.25 is read as 0.15.
        if (!steeringTouched) {
            steering = Mathf.MoveTowards(steering, 0f, STEER_GRAVITY);
        }

    }
    
    public float GetThrottle()
    {
        return throttle;
    }
    
    public float GetSteer()
    {
        return CurrentSteeringPower();
    }
    
	/// <summary>
	/// Tilt is the negated accelerometer x. While reversing, the down-button steering is subtracted
	/// from it.
	/// </summary>
	private float CurrentSteeringPower()
	{
		float steeringPower = -1f * Input.acceleration.x;
		if (throttle == -1f)
		{
			steeringPower = steeringPower - steering;
		}
       
		switch (playerCs.start.currentConfig.steeringMode)
		{
			case SteeringMode.Light_tilt:
				// The tilt gain is applied before clamping: acceleration.x 0.1 gives -0.45, which
				// is returned as 0.45 in light mode and 0.3 in strong mode.
				return NormalizeSteeringPower(steeringPower * 4.5f);
			case SteeringMode.Strong_tilt:
				return NormalizeSteeringPower(steeringPower * 3.0f);
			case SteeringMode.Classic:
			case SteeringMode.Halves:
			default:
				// Touch steering is used, falling back to the keyboard Horizontal axis only when
				// steering is exactly zero.
				if (steering == 0)
				{
					return Input.GetAxis("Horizontal");	
				}
				return steering;
		}
	}
	
	/// <summary>
	/// Clamps to ±1, zeroes anything inside ±STEER_GRAVITY, then flips the sign. For example, -0.09
	/// becomes 0 and -1.3 becomes 1.
	/// </summary>
	private float NormalizeSteeringPower(float steeringPower){
		if (steeringPower > 1f) {
			steeringPower = 1f;
		} else if (steeringPower < -1f) {
			steeringPower = -1f;
		}
		
		if (steeringPower < STEER_GRAVITY && steeringPower > -STEER_GRAVITY) {
			steeringPower = 0f;
		}
		steeringPower = -1f * steeringPower;
		return steeringPower;
	}
	
	public bool IsFiring()
	{
	    return isFireButtonClicked;
	}
    private void HandleKeys()
    {
        // A two-finger touch skips the camera overview and starts the countdown.
        if (playerCs.start.runningOverview && Input.touchCount > 1)
        {
            playerCs.start.ReadyForRace();
        }
		// The Menu key toggles between pausing and starting the resume sequence.
		if (Input.GetKeyDown(KeyCode.Menu)) {
			if (playerCs.start.isPaused) {
                playerCs.start.PrepareToResumeRace();
			}
			else {
                playerCs.start.PauseRace();
			}
		}

        // Escape always leaves for the main menu. It first restores the time scale if paused,
        // because that value carries over into the loaded scene.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (playerCs.start.isPaused)
            {
                playerCs.start.ResumeTimeScale();
            }
            AudioListener.pause = true;
            Application.LoadLevel("main_menu_new03");
        }

        // Once the finish delay has passed, any touch returns to the main menu; the two non-editor
        // branches only write log lines.
        if (playerCs.start.raceFinished && (Time.time - playerCs.start.raceFinishTime > CurrentConfig.DELAY_AFTER_FINISH) && (Input.touchCount > 0))
        {
            if (!Application.isEditor && concOutput != null) {
                Debug.Log("---- CarDust: Submitting score and ghost to Scoreloop.");
            }
            if (!Application.isEditor) {
                Debug.Log("---- CarDust: Unlocking achievements in SL.");
            }
            Application.LoadLevel("main_menu_new03");
        }
    }
}
