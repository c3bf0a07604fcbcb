/*
 * Draws one player's heads-up display inside one of two split-screen viewports, turned by a
 * per-viewport angle. SetupHud must run first: it sizes the buttons and computes every rectangle
 * in the turned GUI frame. The sign of the angle picks the upper or lower layout. On the first
 * OnGUI call, the button rectangles are mapped to screen space and given to that player's
 * InputScript as touch areas. After that, OnGUI draws either the controls and race labels or the
 * final ranking. CountDown, PowerupCollected and PowerupState change the state that OnGUI reads on
 * later frames.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SplitScreenHud : MainHud {
 
  public GUIStyle normalStyle;
  public GUIStyle boldStyle;
  public GUIStyle timerStyle;
  public GUIStyle deltaStyle;
  public GUIStyle centeredDeltaStyle;
  public GUIStyle countdownStyle;
  public GUIStyle centeredStyle;
  public GUIStyle rightStyle;
  
  private Camera myCamera;
  private float vpWidth;         // viewport width
  private float vpHeigth;        // viewport height
  private float vpMargin;        // margin between viewports
  private float vpRotation;      // rotation angle
  
  private int ssButtonSize;
  private int ssButtonSpace;
  private Rect leftRect, rightRect, downRect, fireRect, reflipRect, pauseRect, ingameRect;
  
  private Rect lapLabelRect;
  private Rect lapRect;
  private Rect standingLabelRect;
  private Rect standingRect;
  private Rect timerRect;
  private Rect deltaRect;
  private Rect powerupCollectionRect;

  private Rect rankingTopRect;
  private Rect rankingPosRect;
  private Rect rankingTimeRect;
  private Rect rankingBottomRect;
  
  private Rect countdownRect;
  private Rect countdownLabelRect;
  
  private bool steeringSet = false;
  private int padding = 10;
    
  private static Color powerupInactiveColor = new Color(1f, 1f, 1f, 0.5f);
  private static Color powerupActiveColor = new Color(1f, 1f, 1f, 1f);
  
  /// <summary>
  /// Maps a button's centre through the current GUI.matrix, so it is only right while the turned
  /// matrix is set. It returns a square around that centre with y measured from the bottom of the
  /// screen. With integer division, a 64-pixel button gives r = 32 + 16 = 48, which is a 96-pixel
  /// touch area, larger than the drawn button.
  /// </summary>
  private Rect calculateInputRect(Rect guiRect) {
    Vector2 p = GUIUtility.GUIToScreenPoint(guiRect.center);
    float r = ssButtonSize / 2 + ssButtonSize / 4;
    return new Rect(p.x - r, Screen.height - p.y - r, r * 2, r * 2);
  }
  
  private void OnGUI () {
    vpWidth = myCamera.pixelWidth;
    vpHeigth = myCamera.pixelHeight;
    
    // Get the current unity gui matrix and set a new one that includes
    // our z rotation (based on split screen configuration)
    Matrix4x4 oldMatrix = GUI.matrix;
    // Every rectangle built in SetupHud lives in this turned frame. The matrix is restored at the
    // end of OnGUI, so other GUI code is not turned.
    GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.Euler(0, 0, vpRotation), Vector3.one);

    // Setup steering rectangles
    if (!steeringSet) {
      Debug.Log("UP1.2SS: Setting steering rectangles for " + this.name + " ssHUD");
      Vector2 down = GUIUtility.GUIToScreenPoint(downRect.center);
      Vector2 menu = GUIUtility.GUIToScreenPoint(ingameRect.center);
      // A negative angle marks the upper viewport, so it selects the upper player's input.
      int playerNumber = vpRotation < 0 ? start.gs.upperPlayerNumber : start.gs.lowerPlayerNumber;
      InputScript inputScript = start.gs.playerCarScripts[playerNumber].ins;
      inputScript.leftRect = calculateInputRect(leftRect);
      inputScript.rightRect = calculateInputRect(rightRect);
      inputScript.fireRect = calculateInputRect(fireRect);
      inputScript.reflipRect = calculateInputRect(reflipRect);
      inputScript.pauseRect = calculateInputRect(pauseRect);
      // The down button is drawn twice as wide as it is tall. Its touch area is one button wide
      // and two tall, which is the same shape once the frame is turned, and it is centred on the
      // button.
      inputScript.downRect = new Rect(down.x - ssButtonSize / 2, Screen.height - down.y - ssButtonSize,  ssButtonSize, ssButtonSize * 2);
      inputScript.menuRect = new Rect(menu.x - ssButtonSize * 2, Screen.height - menu.y - ssButtonSize * 2,  ssButtonSize * 4, ssButtonSize * 4);
      inputScript.buttonAreaHeight = ssButtonSize * 4;
      inputScript.ingameUpperMargin = 0f;
      inputScript.fourButtonMenu = true;
      steeringSet = true;
    }   
    
    // Draw steering buttons (not the menu buttons)
    if (rankingPos.text == string.Empty && !start.isPaused) {
      GUI.DrawTexture(leftRect, leftButton.guiTexture.texture);
      GUI.DrawTexture(rightRect, rightButton.guiTexture.texture);
      GUI.DrawTexture(downRect, downButton.guiTexture.texture);
      GUI.DrawTexture(pauseRect, pauseButton.guiTexture.texture);
      // The fire texture's enabled flag serves only as a visibility switch here. Its colour is
      // used as a tint, so a held powerup appears faded until PowerupState(true). GUI.color is
      // restored afterwards so the labels below are not tinted.
      if (fireButton.guiTexture.texture && fireButton.guiTexture.enabled) {
        Color oldGuiColor = GUI.color;
        GUI.color = fireButton.guiTexture.color;
        GUI.DrawTexture(fireRect, fireButton.guiTexture.texture);
        GUI.color = oldGuiColor;
      }
      if (reflipButton.guiTexture.enabled) {
        GUI.DrawTexture(reflipRect, reflipButton.guiTexture.texture);
      }
    } else if (rankingPos.text == string.Empty && !start.isResuming) {
      GUI.DrawTexture(ingameRect, bigInGameButton.guiTexture.texture);
    }
    
    // Countdown
    if (countdown != null && !start.isPaused) {
      GUI.Label(countdownRect, countdown.text, countdownStyle);
    }

    if (currentCountdown > 0 && !start.isPaused) {
      GUI.Label(countdownLabelRect, countdownLabel.text, centeredStyle);
    }
    
    // Drawing ranking
    if (rankingPos.text != string.Empty) {
      GUI.Label(rankingTopRect, rankingTop.text, centeredStyle);
      GUI.Label(rankingPosRect, rankingPos.text, normalStyle);
      GUI.Label(rankingTimeRect, rankingTime.text, rightStyle);
      GUI.Label(rankingBottomRect, rankingBottom.text, centeredStyle);
    }
    
    // Gameplay stuff: lap counting, timers, powerup stuff
    else if (currentCountdown <= 0) {     
      GUI.Label(lapLabelRect, lapLabel.text, normalStyle);
      GUI.Label(lapRect, lap.text, boldStyle);
      GUI.Label(standingLabelRect, standingLabel.text, normalStyle);
      GUI.Label(standingRect, standing.text, boldStyle);
      GUI.Label(timerRect, timer.text, timerStyle);
      GUI.Label(deltaRect, delta.text, deltaStyle);
      if (powerupCollection.enabled) {
        GUI.Label(powerupCollectionRect, powerupCollection.text, centeredDeltaStyle);
      }
    }
    
    GUI.matrix = oldMatrix;

  }
 
  void Awake() {
    getTextComponents();
    // Turns off the layout pass, since OnGUI places everything with fixed rectangles and never
    // calls GUILayout.
    useGUILayout = false;
  }
 
  public override void SetupHud(StartScript sS, Camera hudCamera = null, float hudRotationAngle = 0f) {
    start = sS;
    currentConfig = start.currentConfig;
    
    // These textures are drawn by OnGUI, not by themselves. Their enabled flags stay false until
    // PowerupCollected turns the fire button on.
    fireButton.guiTexture.enabled = false;
    reflipButton.guiTexture.enabled = false;
    // Reflip is off on Hard and in time trials, and the reflip button is then deactivated.
    currentConfig.reflipEnabled = currentConfig.difficulty != Difficulty.Hard &&
      currentConfig.gameMode != GameMode.TimeTrial;
    if (!currentConfig.reflipEnabled) {
      reflipButton.active = false;
    }
    
    // Empty ranking texts keep OnGUI in its racing branch until the ranking is filled in.
    rankingTop.text = string.Empty;
    rankingTime.text = string.Empty;
    rankingPos.text = string.Empty;
    rankingPts.text = string.Empty;
    rankingBottom.text = string.Empty;
    
    powerupCollection.enabled = false;
    inGameButton.guiTexture.enabled = false;
    bigInGameButton.guiTexture.enabled = false;
      
    ToggleTimers(false);
    ToggleHudOff();

    countdownLabel.enabled = false;
    countdown.enabled = false;

    rankingPos.enabled = false;
    rankingBottom.enabled = false;
    rankingTop.enabled = false;
    rankingTime.enabled = false;
    rankingPts.enabled = false;
      
    // Moved far off so that the component itself never shows; OnGUI draws its text at
    // powerupCollectionRect instead.
    powerupCollection.transform.Translate(1000f, 1000f, 1000f);
    
    rankingGuiStyle = normalStyle;
    HideUnnecessaryButtons();
    
    if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
      myCamera = hudCamera;
      vpWidth = myCamera.pixelWidth;
      vpHeigth = myCamera.pixelHeight;
      // The space between the two stacked viewports, which is whatever screen height they do not
      // fill.
      vpMargin = Screen.height - myCamera.pixelHeight * 2f;
      vpRotation = hudRotationAngle;
   
      // Button size is shrunk so that five buttons fit the viewport height. For example, a
      // 300-pixel-high viewport gives 60-pixel buttons whenever five times BUTTON_SIZE exceeds
      // 300. The gap between buttons is a quarter of the size.
      int buttonsHeight = BUTTON_SIZE * 4 + BUTTON_SIZE;
      ssButtonSize = BUTTON_SIZE;
      if (vpHeigth < buttonsHeight) {
        ssButtonSize = (int)(vpHeigth / 5);
        Debug.Log("ssHUD: screen width too small, scaling steering buttons down from " + BUTTON_SIZE + " to " +  ssButtonSize);
      }
      ssButtonSpace = ssButtonSize / 4;
      
      reflipButton.guiTexture.pixelInset = new Rect(0, 0, 0, 0);
      // In the turned frame, the viewport's pixel height runs along x and its width along y. This
      // is why rectangles take vpHeigth as their width and vpWidth as their height. This layout
      // has negative x, ending at zero.
      if (vpRotation < 0) {
        leftRect   = new Rect(-vpHeigth+ssButtonSpace,     vpWidth-ssButtonSize-ssButtonSpace,    ssButtonSize, ssButtonSize);
        rightRect  = new Rect(-ssButtonSize-ssButtonSpace, vpWidth-ssButtonSize-ssButtonSpace,    ssButtonSize, ssButtonSize);
        downRect   = new Rect(-vpHeigth+ssButtonSize+ssButtonSpace*2, vpWidth-ssButtonSize-ssButtonSpace, ssButtonSize*2, ssButtonSize);
        fireRect   = new Rect(-ssButtonSize-ssButtonSpace, vpWidth-ssButtonSize*2-ssButtonSpace*2, ssButtonSize, ssButtonSize);
        reflipRect = new Rect(-vpHeigth+ssButtonSpace,     vpWidth-ssButtonSize*2-ssButtonSpace*2, ssButtonSize, ssButtonSize);
        pauseRect = new Rect(-vpHeigth+ssButtonSpace, 85, ssButtonSize, ssButtonSize);
        ingameRect = new Rect(-vpHeigth+ssButtonSpace*2, 85 + ssButtonSize, ssButtonSize * 4, ssButtonSize * 4);
      
        lapLabelRect        = new Rect(-vpHeigth + padding,      10, vpHeigth, vpWidth);
        lapRect             = new Rect(-vpHeigth + padding + 60, 10, vpHeigth, vpWidth);
        standingLabelRect   = new Rect(-vpHeigth + padding,      40, vpHeigth, vpWidth);
        standingRect        = new Rect(-vpHeigth + padding + 60, 40, vpHeigth, vpWidth);
        timerRect           = new Rect(-vpHeigth - padding,      10,  vpHeigth, vpWidth);
        deltaRect           = new Rect(-vpHeigth - padding,      50,  vpHeigth, vpWidth);
        powerupCollectionRect = new Rect(-vpHeigth, vpWidth - vpWidth / 4, vpHeigth, vpWidth);
      
        rankingTopRect = new Rect(          -vpHeigth + padding, 30, vpHeigth,       vpWidth);
        rankingPosRect = new Rect(-vpHeigth + padding*2,         80, vpHeigth * 0.6f, vpWidth);
        rankingTimeRect = new Rect( -vpHeigth - padding*2,       80, vpHeigth,       vpWidth);
        rankingBottomRect = new Rect(-vpHeigth, vpWidth - 100,   vpHeigth,           vpWidth);
      
        countdownRect = new Rect(-vpHeigth, vpWidth / 5 + 20, vpHeigth, vpWidth);
        countdownLabelRect = new Rect(-vpHeigth, vpWidth / 5, vpHeigth, vpWidth);
      }
      else {
        // In the lower layout, x starts past one viewport height plus the margin and y is
        // negative, counted back from the edge.
        float leftRectX = vpHeigth + vpMargin;
        float rightRectX = vpHeigth*2 + vpMargin;
        
        leftRect   = new Rect(leftRectX+ssButtonSpace,                 -ssButtonSize-ssButtonSpace,   ssButtonSize, ssButtonSize);
        rightRect  = new Rect(rightRectX-ssButtonSize-ssButtonSpace,    -ssButtonSize-ssButtonSpace,   ssButtonSize, ssButtonSize);
        downRect   = new Rect(leftRectX+ssButtonSize+ssButtonSpace*2,  -ssButtonSize-ssButtonSpace, ssButtonSize*2, ssButtonSize);
        fireRect   = new Rect(rightRectX-ssButtonSize-ssButtonSpace,          -ssButtonSize*2-ssButtonSpace*2,  ssButtonSize, ssButtonSize);
        reflipRect = new Rect(leftRectX+ssButtonSpace,            -ssButtonSize*2-ssButtonSpace*2,  ssButtonSize, ssButtonSize);
        
        pauseRect = new Rect(leftRectX+ssButtonSpace, -vpWidth + 85, ssButtonSize, ssButtonSize);
        ingameRect = new Rect(leftRectX+ssButtonSpace*2, -vpWidth + 85+ssButtonSize, ssButtonSize * 4, ssButtonSize * 4);
        
        lapLabelRect        = new Rect(leftRectX + padding,      -vpWidth + 10, vpHeigth, vpWidth);
        lapRect             = new Rect(leftRectX + padding + 60, -vpWidth + 10, vpHeigth, vpWidth);
        standingLabelRect   = new Rect(leftRectX + padding,      -vpWidth + 40, vpHeigth, vpWidth);
        standingRect        = new Rect(leftRectX + padding + 60, -vpWidth + 40, vpHeigth, vpWidth);
        timerRect           = new Rect(leftRectX - padding,      -vpWidth + 10, vpHeigth, vpWidth);
        deltaRect           = new Rect(leftRectX - padding,      -vpWidth + 50, vpHeigth, vpWidth);
        powerupCollectionRect = new Rect(leftRectX, -(vpWidth / 4), vpHeigth, vpWidth);
        

        rankingTopRect   = new Rect(leftRectX + padding, -vpWidth + 30,  vpHeigth,      vpWidth);
        rankingPosRect   = new Rect(leftRectX + padding*2, -vpWidth + 80,  vpHeigth * 0.6f, vpWidth);
        rankingTimeRect  = new Rect(leftRectX - padding*2, -vpWidth + 80,  vpHeigth,      vpWidth);
        rankingBottomRect = new Rect(leftRectX, -100,               vpHeigth, vpWidth);
      
        countdownRect = new Rect(leftRectX, -vpWidth + vpWidth / 5 + 20, vpHeigth, vpWidth);
        countdownLabelRect = new Rect(leftRectX, -vpWidth + vpWidth / 5, vpHeigth, vpWidth);
      }
    }
  }
  
  public override void ToggleIngameMenu(bool show) {
    // Minimap cameras are only switched once the countdown has ended, because before that
    // ToggleTimers keeps them off.
    if (currentCountdown <= 0) {
      start.lowerMinimapCamera.camera.enabled = !show;
      start.upperMinimapCamera.camera.enabled = !show;
    }
  }
  
  public override void ToggleTimers(bool show) {
    if (show) {
      UpdateLap(1);
      // Standing starts from the target car's number plus one, so car 2 of 4 shows "3/4".
      UpdateStanding(((myCamera.GetComponent(typeof(CarCameraBase)) as CarCameraBase).targetScript.carNumber + 1) + "/" + start.carsNo);
    }

    // Both minimap cameras are switched whichever viewport calls this.
    start.lowerMinimapCamera.camera.enabled = show;
    start.upperMinimapCamera.camera.enabled = show;
  }
  
  public override void CountDown() {
    // From 3, the calls show 2, then 1, then GO at zero. GO turns on the timers and minimaps and
    // drops the countdown after one second.
    currentCountdown--;
    if (currentCountdown > 0) {
      countdown.text = currentCountdown.ToString();
    } else {
      countdown.text = "GO!";
      ToggleTimers(true);
      Destroy(countdown, 1f);
    }
  }
  
  public override void PowerupCollected(PowerupType pType) {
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
    // Any other value, None included, shows the time-warp icon.
    default:  // TimeWarp
      fireButton.guiTexture.texture = timeWarpIcon;
      break;
    }
    // A new powerup starts faded until its subclass calls PowerupState(true), and zeroing the
    // inset leaves the texture's own placement unchanged.
    fireButton.guiTexture.color = powerupInactiveColor;
    fireButton.guiTexture.enabled = true;
    fireButton.guiTexture.pixelInset = new Rect( 0, 0, 0, 0 );
  }
  
  public override void PowerupState(bool isActive) {
    // OnGUI reads this colour as the fire button's tint: full alpha when the powerup can be used,
    // half alpha otherwise.
    fireButton.guiTexture.color = isActive ? powerupActiveColor : powerupInactiveColor;
  }
}
