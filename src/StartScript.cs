/*
 * Builds and runs one race from the scene's CurrentConfig object. Start picks single or
 * split-screen HUDs and cameras, sizes the per-car arrays from the game mode, sets up the grid,
 * Finish, Checkpoint and the optional powerup and obstacle managers. It then either plays a camera
 * overview or calls ReadyForRace, which runs the countdown coroutine that releases the cars.
 * During the race, the start-line trigger callbacks count laps, with cheatsRecord cancelling out
 * backward crossings. Pausing runs PauseRace, then PrepareToResumeRace, then ResumeTimeScale, and
 * these three share tS, isPaused and isResuming.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// This class manages beginning and running of the race
/// </summary>
public class StartScript : MonoBehaviour
{
    /// <summary>
    /// finish is assigned in Start, so reading this earlier throws a NullReferenceException.
    /// </summary>
    public bool raceFinished
    {
        get
        {
            return finish.raceFinished;
        }
    }

	[HideInInspector]
	private const float PAUSE_SLOWDOWN_FACTOR = 0.00001f;

	[HideInInspector]
	public int lapsNo;
	[HideInInspector]
	public int carsNo;
	public GameObject powerupPrefab;
	public GameObject switcherEffectPrefab;
	public GameObject elbowsEffectPrefab;
	public SfAd gameOverAdGO;
	
	public Transform mainHud;
	public Camera minimapCamera;
	
	public Transform skidmarks;

	public AudioSource finishAudio;
    public Transform grid;
    public Transform reverseGrid;
    public AudioSource countdownAudio;
    public AudioSource commenceAudio;
    public AudioClip timewarpRunningClip;
	[HideInInspector]
    public float[] lapStartTime;
    [HideInInspector]
    public int[] lapRecord;
    [HideInInspector]
    public int[] cheatsRecord;
    [HideInInspector]
    public float[] totalTime;
    /// <summary>
    /// timeRecord[car, i] holds the time of completed lap i+1.
    /// </summary>
    [HideInInspector]
    public float[,] timeRecord;
	[HideInInspector]
    public float raceStartTime;
	[HideInInspector]
    public float raceFinishTime;

    [HideInInspector]
    public int[] finalRanks; // indexes: 0 - 1st, 1 - 2nd etc.

    [HideInInspector]
    public Checkpoint checkpoint;
    private PowerupManager powerupManager;
    private ObstacleManager obstacleManager;
    [HideInInspector]
    public CurrentConfig currentConfig;
    private Finish finish;
    [HideInInspector]
    public bool runningOverview;

    [HideInInspector]
    public DebugGui dg;
    [HideInInspector]
    public MainHud mh;
    [HideInInspector]
    public MainHud lowerMh;
    [HideInInspector]
    public MainHud upperMh;
	public Transform lowerCamera;
	public Transform upperCamera;
	public Transform lowerMinimapCamera;
	public Transform upperMinimapCamera;
	public Transform lowerHudTransform;
	public Transform upperHudTransform;
    [HideInInspector]
    public GridScript gs;
    [HideInInspector]
    public TrackScript ts;
    
    [HideInInspector]
    public SkidmarksScript skidmarksScript;
    [HideInInspector]
    public ParticleEmitter skidSmokeEmitter;

	[HideInInspector]
    public GridScript revgs;
	
	/// <summary>
	/// The time scale saved by PauseRace and put back by ResumeTimeScale.
	/// </summary>
	private float tS;
    [HideInInspector]
    public bool isPaused;
    [HideInInspector]
    public bool isResuming;
	
	private void Awake()
	{
		ts = GetComponent<TrackScript>();
		if (skidmarks != null)
		{
			skidmarksScript = skidmarks.GetComponent<SkidmarksScript>();
			skidSmokeEmitter = skidmarks.gameObject.GetComponentInChildren<UnityEngine.ParticleEmitter>();
		}
	}
	
	// Use this for initialization
	private void Start()
	{
		currentConfig = GameObject.Find("CurrentConfigHolder").GetComponent<CurrentConfig>();
		
		// The &= keeps reverse and versus mode only in quick races and clears them in every other
		// mode.
		currentConfig.reverseMode &= (currentConfig.gameMode == GameMode.QuickRace);
		currentConfig.versusMode &= (currentConfig.gameMode == GameMode.QuickRace);

		Camera.mainCamera.gameObject.AddComponent(CarCameraBase.CAMERA_TYPES[(int)currentConfig.cameraType]);

		if( currentConfig.multiplayerMode == MultiplayerMode.SplitScreen ){
			// The lower HUD also becomes mh, so code that takes a single HUD, such as Checkpoint,
			// uses the lower one.
			lowerMh = lowerHudTransform.GetComponent(typeof(SplitScreenHud)) as MainHud;
			upperMh = upperHudTransform.GetComponent(typeof(SplitScreenHud)) as MainHud;
			lowerCamera.gameObject.AddComponent(CarCameraBase.CAMERA_TYPES[(int)currentConfig.cameraType]);
			upperCamera.gameObject.AddComponent(CarCameraBase.CAMERA_TYPES[(int)currentConfig.cameraType]);
			lowerMh.SetupHud(this, lowerCamera.camera, 90f);
			upperMh.SetupHud(this, upperCamera.camera, -90f);
			mh = lowerMh;
			(mainHud.GetComponent<MainHud>()).ToggleHudOff();
			
			mainHud.gameObject.SetActiveRecursively(false);
			minimapCamera.active = false;
		} else {
			if (lowerHudTransform) lowerHudTransform.gameObject.SetActiveRecursively(false);
			if (upperHudTransform) upperHudTransform.gameObject.SetActiveRecursively(false);
			if (lowerCamera) lowerCamera.camera.enabled = false;
			if (upperCamera) upperCamera.camera.enabled = false;
			mh = mainHud.GetComponent<MainHud>();
            mh.SetupHud(this, null, 0);
		}

		// For any other mode, carsNo and lapsNo keep their current values.
		switch (currentConfig.gameMode) {
		case GameMode.QuickRace:
			carsNo = currentConfig.opponentsNumber + 1;
			lapsNo = currentConfig.lapsNumber;
			break;
		case GameMode.Tournament:
			carsNo = Tournament.PHASE_CARS[currentConfig.tournament.phase];
			lapsNo = Tournament.LAPS_NO;
			break;
		case GameMode.TimeTrial:
			carsNo = 1;
			lapsNo = 1;
			break;
		}

		currentConfig.achievements.InitRaceSettings(currentConfig);

		dg = new DebugGui(carsNo);
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		lapStartTime = new float[carsNo];
		lapRecord = new int[carsNo];
		cheatsRecord = new int[carsNo];
        timeRecord = new float[carsNo, lapsNo];
        totalTime = new float[carsNo];
		finalRanks = new int[carsNo];
		
		// -1 marks an empty place in finalRanks; RecordResult and hasAnyoneFinished rely on it.
		for (int n=0; n<carsNo; ++n)
		{
			lapRecord[n] = 0;
			cheatsRecord[n] = 0;
			finalRanks[n] = -1;
			totalTime[n] = 0f;
		}
		
		// Zero means the race clock has not started; StartTimeMeter sets it only once.
		raceStartTime = 0f;

		// The grid is swapped before its GridScript is fetched, so reverse mode builds the race on
		// reverseGrid.
		if( currentConfig.reverseMode && reverseGrid != null ){
			grid = reverseGrid;
		}

		gs = grid.GetComponent<GridScript>();
		gs.SetupGrid(this);
        if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
			gs.playerCarScripts[gs.lowerPlayerNumber].myHud = lowerMh;
			gs.playerCarScripts[gs.upperPlayerNumber].myHud = upperMh;				
		} else {
        	gs.playerCarScript.myHud = mh;
		};

        // The reverse grid's own GridScript is removed, and the main grid places cars on that grid
        // instead.
        if (currentConfig.versusMode && reverseGrid != null) {
            Destroy(reverseGrid.GetComponent<GridScript>());
        	gs.SetupReverseGrid(this, reverseGrid);
        }

        finish = new Finish(currentConfig, this, gs.wps, gameOverAdGO);
        checkpoint = new Checkpoint(carsNo, mh);
        
        // Time trials get no powerups or obstacles. Easy gets no obstacles, Medium gets 1 and
        // harder levels get OBSTACLE_NUMBER.
        if (currentConfig.gameMode != GameMode.TimeTrial) {
            powerupManager = new PowerupManager(this, gs.wps);
            if (currentConfig.difficulty != Difficulty.Easy) {
                int numberOfObstacles = currentConfig.difficulty == Difficulty.Medium ? 1 : CurrentConfig.OBSTACLE_NUMBER;
                obstacleManager = new ObstacleManager(gs.wps, gs.wpScripts, ts.obstaclePrefabs, numberOfObstacles);
            }
        }

        // The overview runs only when the main camera has a spline with a root. Until ReadyForRace
        // runs, the HUD stays hidden and runningOverview lets InputScript skip the overview.
        if (currentConfig.gameMode == GameMode.Tournament) {
            SplineController cameraSpline;
            cameraSpline = Camera.mainCamera.GetComponent<SplineController>();
            if (cameraSpline != null && cameraSpline.SplineRoot != null) {
                Camera.mainCamera.GetComponent<CarCameraBase>().enabled = false;
                runningOverview = true;
                mh.gameObject.SetActiveRecursively(false);
                cameraSpline.FollowSpline(this);
            } else {
                ReadyForRace();
            }   
        } else {
            ReadyForRace();
        }
    }
    
    /// <summary>
    /// Shows the HUDs, turns the chase camera back on outside split screen, shuts off the overview
    /// spline and starts a three-second countdown.
    /// </summary>
    public void ReadyForRace() {
        if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
			upperMh.gameObject.SetActiveRecursively(true);
			lowerMh.gameObject.SetActiveRecursively(true);
		} else {
			mh.gameObject.SetActiveRecursively(true);
		}
        if (minimapCamera != null) {
            minimapCamera.enabled = true;
        }
		if (currentConfig.multiplayerMode != MultiplayerMode.SplitScreen) {
        	Camera.mainCamera.GetComponent<CarCameraBase>().enabled = true;
		}
        
		SplineController cameraSpline = Camera.mainCamera.GetComponent<SplineController>();
		SplineInterpolator cameraInterpolator = Camera.mainCamera.GetComponent<SplineInterpolator>();
        if (cameraSpline != null) {
            cameraSpline.enabled = false;
            if (cameraSpline.OverviewText != null) {
                cameraSpline.OverviewText.SetActiveRecursively(false);
            }
        }
        if (cameraInterpolator != null) {       
            cameraInterpolator.enabled = false;         
        }
        runningOverview = false;
        if (powerupManager != null) {
            powerupManager.RaceStarted();
        }
		StartCoroutine(CommenceRace(3));
    }
	
	/// <summary>
	/// Each step plays the beep, waits one second, then advances the HUD countdown, so three steps
	/// take three seconds before the start sound.
	/// </summary>
	private IEnumerator CommenceRace(int waitSeconds) {
		for( int i = waitSeconds; i>0; i--) {
			countdownAudio.Play();
			yield return new WaitForSeconds(1f);
			if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
				lowerMh.CountDown();
				upperMh.CountDown();
			} else {
				mh.CountDown();
			}
		}

		Debug.Log("STARTING THE RACE!");
		commenceAudio.Play();
		
		// Each car gets physics and loses its labels. In time trials the lap timer starts at the
		// first line crossing in OnTriggerEnter instead of here.
		for (int n=0; n<carsNo; ++n)
        {
			gs.otherCars(n).rigidbody.isKinematic = false;
			
            CarScript otherCs;

            otherCs = gs.otherCarScripts(n);
            otherCs.labs.DisableLabels();
			
			if (currentConfig.gameMode != GameMode.TimeTrial)
				StartTimeMeter(n);
            if (otherCs.isAI) {
                otherCs.ai.state = AiState.Starting;
            } else {
                otherCs.disengaged = false;
            }
         }
		
	}
		
	private void SpawnPowerup()
	{
		powerupManager.SpawnPowerup();
	}
	
	public void PauseRace() {
        // The isPaused guard stops a second call from overwriting tS with the tiny pause scale.
        if (!isPaused) {
            Debug.Log("PAUSE ON");
			tS = Time.timeScale;
			Time.timeScale = PAUSE_SLOWDOWN_FACTOR;
			AudioListener.pause = true;
            if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
                lowerCamera.GetComponent<CarCameraBase>().SetSpectacle(true);
                upperCamera.GetComponent<CarCameraBase>().SetSpectacle(true);
                lowerMh.ToggleIngameMenu(true);
                upperMh.ToggleIngameMenu(true);
            } else {
                Camera.mainCamera.GetComponent<CarCameraBase>().SetSpectacle(true);
                mh.ToggleIngameMenu(true);
            }
            isPaused = true;
        }
	}

    public void PrepareToResumeRace() {
        // Invoke counts scaled time, so at the pause scale this delay of 0.00001 lasts about one
        // real second while the HUD shows its resume state. isResuming blocks a second scheduling.
        if (isPaused && !isResuming) {
            isResuming = true;
            if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
                lowerCamera.GetComponent<CarCameraBase>().SetSpectacle(false);
                upperCamera.GetComponent<CarCameraBase>().SetSpectacle(false);
                lowerMh.ToggleIngameMenu(false);
                upperMh.ToggleIngameMenu(false);
                lowerMh.GetReadyForResume(true);
                upperMh.GetReadyForResume(true);
            } else {
                Camera.mainCamera.GetComponent<CarCameraBase>().SetSpectacle(false);
                mh.ToggleIngameMenu(false);
                mh.GetReadyForResume(true);
            }
            Invoke("ResumeTimeScale", PAUSE_SLOWDOWN_FACTOR);
        }
    }
	
	/// <summary>
	/// Also called directly by restart, exit and Escape, which need normal time restored before a
	/// scene load.
	/// </summary>
	public void ResumeTimeScale() {
        Debug.Log("PAUSE OFF");
		Time.timeScale = tS;
		AudioListener.pause = false;
        isPaused = false;
        isResuming = false;
        if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
            lowerMh.GetReadyForResume(false);
            upperMh.GetReadyForResume(false);
        } else {
            mh.GetReadyForResume(false);
        }
	}
	
	public void StartTimeMeter(int carNo)
	{
		if (raceStartTime == 0f) {
			raceStartTime = Time.time;
		}
		lapStartTime[carNo] = Time.time;
	}
	
	/// <summary>
	/// Gives the car the first empty place: with finalRanks [2, -1, -1], car 0 lands at index 1,
	/// second place.
	/// </summary>
	public void RecordResult(int carNumber)
	{
		for (int n=0; n<finalRanks.Length; ++n)
			if (finalRanks[n] == -1)
			{
				finalRanks[n] = carNumber;
				break;
			}
	}
	
	private void OnTriggerEnter(Collider other)
	{
		Transform otherTransform = other.transform;
		
        CarScript cs = otherTransform.GetComponent<CarScript>();
		
		if (!cs) {
			return;
		}

        // onStart stays true while the car is inside the start-line trigger and is cleared in
        // OnTriggerExit.
        cs.onStart = true;

        // Once the race is over, any car reaching the line finishes, whatever its lap count.
        if (raceFinished) {
            cs.FinishRacing();
            return;
        }

		// The sign of the velocity along the line's right axis gives the crossing direction. The
		// XOR treats a crossing as forward when dot > 0 differs from reverseMode.
		float dot = Vector3.Dot(other.rigidbody.velocity, transform.right);
		
		if (cs && !cs.timewarpOn)
        {
			if (cs.reverseMode ^ (dot > 0f))
			{
				// Each backward exit adds one to cheatsRecord, and each forward entry pays one
				// back before any lap counts. A car that backs over the line and drives forward
				// again goes 1 → 0 with no lap counted.
				if (cheatsRecord[cs.carNumber] > 0)
				{
                    cheatsRecord[cs.carNumber]--;
					Debug.Log("Car [" + other.name + "] returned to lap " + lapRecord[cs.carNumber]);
				}
				else if (cheatsRecord[cs.carNumber] == 0)
				{
					checkpoint.RecordPass(otherTransform, cs);
					// The first forward crossing moves the car from lap 0 to lap 1 without
					// recording a time.
					if (lapRecord[cs.carNumber] == 0)
					{
						if (currentConfig.gameMode == GameMode.TimeTrial)
							StartTimeMeter(cs.carNumber);
						lapRecord[cs.carNumber] = 1;
					}
					else
					{
						lapRecord[cs.carNumber]++;
						// After the increment, lapRecord-2 is the index of the lap just completed.
						// With lapsNo 3, the fourth crossing makes it 4, stores index 2 and then
						// finishes the car.
						timeRecord[cs.carNumber, lapRecord[cs.carNumber] - 2] = Time.time - lapStartTime[cs.carNumber];
                        totalTime[cs.carNumber] += timeRecord[cs.carNumber, lapRecord[cs.carNumber] - 2];

						// jezdzenie do tylu nie jest lubiane!
						if (!cs.isAI && !currentConfig.achievements.goForward)
							currentConfig.achievements.unlock(Achievement.reverse);

						if (lapRecord[cs.carNumber] > lapsNo)
						{
							cs.FinishRacing();
                            RecordResult(cs.carNumber);
							finish.CheckRaceEnd();
						}
						else
						{
							lapStartTime[cs.carNumber] = Time.time;
							if (!cs.isAI) {
                                 cs.myHud.UpdateLap(lapRecord[cs.carNumber]);
								currentConfig.achievements.mileageLaps++;
								// czy to moje okrazenie jest pierwszym? ACHV:zawsze_pierwszy
								if (currentConfig.achievements.alwaysFirstPos) {
									Debug.Log("ACHVS: checking for first lap position.");
									// porownuj moje okrazenie ze wszystkimi innymi
									for (int i = 0; i < lapRecord.Length; i++)
									{
										if (i != cs.carNumber && lapRecord[i] >= lapRecord[cs.carNumber])
											currentConfig.achievements.alwaysFirstPos = false;
									}
									// powiadom o zmianie
									if (currentConfig.achievements.alwaysFirstPos)
										Debug.Log("ACHVS: still have chances for ACHV:always_the_first.");
								}
							}
						}
					}
				}
			}
			// reset the flag anyway
			if (!cs.isAI) {
				// Cleared on every non-timewarp crossing by the player, so the reverse check at
				// the next lap sees only what was set since this crossing.
				currentConfig.achievements.goForward = false;
				Debug.Log("RESETTING BACKWARD FLAG");
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		Transform otherTransform = other.transform;
		
        CarScript cs = otherTransform.GetComponent<CarScript>();
        if (cs != null) {
            cs.onStart = false;
        }
		
		// A backward exit, with the same XOR rule mirrored, raises the debt that OnTriggerEnter
		// pays off. Cars in timewarp are skipped in both directions.
		float dot = Vector3.Dot(other.rigidbody.velocity, transform.right);
		
		if (cs && !cs.timewarpOn)
        {
			if (cs.reverseMode ^ (dot < 0f))
			{
                cheatsRecord[cs.carNumber]++;
                Debug.Log("[" + otherTransform.name + "] is cheating for the " + cheatsRecord[cs.carNumber] + " time.");
            }
        }
	}

    /// <summary>
    /// True once first place is filled by RecordResult.
    /// </summary>
    public bool hasAnyoneFinished() {
        return finalRanks[0] > -1;
    }
    
}

public enum GameMode { QuickRace, Tournament, TimeTrial, Challenge }

public enum MultiplayerMode { Single, SplitScreen }
