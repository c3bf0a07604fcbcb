/*
 * Drives one race car, player or AI, on a Unity rigidbody with four wheel colliders. SetupCar must
 * run first: it links the car to the start, grid and track scripts, picks AI or input control and
 * fills the waypoint list. Start then builds the friction curves and wheels from the driver data
 * SetupCar set. Each FixedUpdate reads throttle and steer, blends tire grip, applies drag, drive
 * force and steering, and periodically checks for flips, stalls and wrong-way driving. The
 * waypoint methods move wpNo and activeWp through the grid's list, which UpdateStanding and the
 * checkpoints' lap counts use to rank cars, while Update draws the timer and rear-wheel skidmarks.
 */
#region Using Declarations
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
#endregion
public class CarScript : MonoBehaviour {
	private const float RETRACT_CAP = 0.5f;
	private const float WRONG_WAY_CAP = 0.25f;			//Reversing
	private const float STEER_TRIGGER = 0.01f;			//Minimum steer input that turns the car
	/// <summary>
	/// Counted in FixedUpdate steps: FlippedCheck and, for players, WrongWayCheck run on every 20th
	/// step.
	/// </summary>
	private const int FLIP_CHECK_TRIGGER = 20;			//How often should we check the car flip
	/// <summary>
	/// Number of consecutive FixedUpdate steps with both rear wheels off the ground before FlipCar
	/// is forced; any step with a grounded rear wheel resets the count.
	/// </summary>
	private const int BLOCKED_TRIGGER = 100;			//How often should we check if the car is stuck
	/// <summary>
	/// Compared with flipResetTimer in FlippedCheck, which only adds time on the every-20th-step
	/// checks, so the timer builds up more slowly than wall-clock time.
	/// </summary>
	private const float FLIP_RESET_TRIGGER = 0.75f;		//How long should the car be flat
	/// <summary>
	/// Layer mask used by the wall raycasts in FixedUpdate and FindReturnPoint.
	/// </summary>
	private const int COLL_LAYER_MASK = 512;			//For cup2 mode

	[HideInInspector] public int carNumber;				//Player number
	[HideInInspector] public bool isAI;					//Are we AI
	[HideInInspector] public Driver driver;				//Driver thats control us
	[HideInInspector] public PowerupType powerup;				//Powerupped state

	#region references to other scripts
    [HideInInspector] public AiScript ai;				//AI class
    [HideInInspector] public InputScript ins;			//Input class
	[HideInInspector] public StartScript start;			//Start class
    [HideInInspector] public CarLabelScript labs;		//Labels class
	private TrackScript trackScript;					//Track class
	private GridScript grid;							//Grid class
	[HideInInspector] public Transform myCamera;		//This car's camera
	[HideInInspector] public Transform[] aiCars;		//AI racers
	[HideInInspector] public CarScript[] aiCarScripts;	//AI script of racers
	private CurrentConfig currentConfig;				//This race config
	[HideInInspector] public MainHud myHud;				//HUD info
	[HideInInspector] public SplitScreenHalf ssHalf;	//Is it splitscreen mode
	#endregion

	#region Racing related vars and stuff
	[HideInInspector] public bool onStart;
	[HideInInspector] public bool reverseMode;
	[HideInInspector] public float steer;
	[HideInInspector] public float throttle;
	[HideInInspector] public float minMaxTurn;			//Min and max turn values
	[HideInInspector] public float turnSpeed;			//How fast we turn
	/// <summary>
	/// Starts true, so FixedUpdate does nothing until it is cleared; FinishRacing sets it again for
	/// the player.
	/// </summary>
	[HideInInspector] public bool disengaged = true;	//Racing or not
	private float lowTireStiff;							//Different tire stiffness
	private float highTireStiff;						//depending on terrain
	/// <summary>
	/// Scales forward drive force only; negative throttle uses a fixed half instead.
	/// </summary>
	private float wrongWayThrottleModif = 1.0f;			//Reversing
    /// <summary>
    /// Per-axis factors for the quadratic drag in FixedUpdate, in car-local axes: x along the
    /// driving direction (transform.right), y sideways.
    /// </summary>
    private Vector3 dragMultiplier = new Vector3(1.0f, 2.0f, 5.0f);
	#endregion
	
	#region Wheels, Fricuton and Drag
	public Transform[] frontWheels;						//Front and
	public Transform[] rearWheels;						//rear wheels
	public Transform minimapPointer;					//Car's position on minimap
	[HideInInspector] public WheelFrictionCurve wfc;	//Normal tire friction config
	[HideInInspector] public WheelFrictionCurve swfc;	//Slip tire friction config
    /// <summary>
    /// Indices 0 and 1 are front wheels, 2 and 3 rear; FixedUpdate and DrawSkidmarks rely on this
    /// order.
    /// </summary>
    private Wheel[] wheels = new Wheel[4];				//Wheel config
	#endregion
	
	#region Flipping ...
    private int flipCheckCnt;
    /// <summary>
    /// A request flag; the next FixedUpdate of a player car flips the car and clears it.
    /// </summary>
    public bool iWantReflip;
    private int blockedCount;
    private float flipResetTimer;
	#endregion

	#region New CP Waypoints
	private float sideCheckLength = 0.8f;
	/// <summary>
	/// Turn-rate limits at top speed and at standstill; ApplySteering overwrites both for players
	/// in the new physics mode.
	/// </summary>
	private float minimumTurn = 1.5f;
	private float maximumTurn = 2.0f;
	#endregion
	
    /// <summary>
    /// Set in Start from the car type's mass.
    /// </summary>
    private float wallPush;								//How much the car should push from the wall in cup2

    [HideInInspector] public GameObject[] wps;			//List of all waypoints
    [HideInInspector] public Transform activeWp;		//Current waypoint
    /// <summary>
    /// Index into wps; every change wraps it with the list length.
    /// </summary>
    [HideInInspector] public int wpNo;					//Current waypoint number
    /// <summary>
    /// Point the car steers toward; it can differ from activeWp's position.
    /// </summary>
    [HideInInspector] public Vector3 currentTarget;		//Current target position
	
	#region Skidmarking
	private SkidmarksScript skidmarks;					//Skidmarks
	private ParticleEmitter skidSmoke;					//Skid smoke
	private float[] skidmarkTime;						//For visual effects
    public AudioSource skidAudio;
	#endregion
	public AudioSource engineStartAudio;				//Drone sound at race start
	
	[HideInInspector] public bool timewarpOn;			//In timewarp mode

	//------------------------------------------------------------------

    private void Start() {
		#region Wheel...
		wfc = new WheelFrictionCurve();
        wfc.extremumSlip = 10;
        wfc.extremumValue = 100;
        wfc.asymptoteSlip = 100;
        wfc.asymptoteValue = 0;
        wfc.stiffness = 1.0f;

        // Sideways curve; FixedUpdate overrides its stiffness each step for AI cars and for Hard
        // and Medium players.
        swfc = new WheelFrictionCurve();
        swfc.extremumSlip = 0.1f;
        swfc.extremumValue = 300;
        swfc.asymptoteSlip = 2;
        swfc.asymptoteValue = 150;
        swfc.stiffness = 3.0f;

        // Both curves must exist before SetupWheel copies them into the colliders;
        // WheelFrictionCurve is a struct, so each collider gets its own copy and later changes to
        // swfc must be reassigned.
        wheels[0] = SetupWheel(frontWheels[0], true);
        wheels[1] = SetupWheel(frontWheels[1], true);
        wheels[2] = SetupWheel(rearWheels[0], false);
        wheels[3] = SetupWheel(rearWheels[1], false);

        // Relies on SetupCar having already set driver and currentConfig.
        rigidbody.centerOfMass = Vector3.zero;
        rigidbody.mass = driver.car.mass;
		#endregion

        // Scaled by the car type's mass, so heavier cars are pushed off walls with proportionally
        // more force.
        wallPush = 10.0f * Car.MASS[(int)currentConfig.car];

        skidAudio.pitch = Random.Range(0.8f, 1.2f);
    }


	//Wheel Stuff
	#region Wheel and Friction
    private Wheel SetupWheel(Transform wheelTransform, bool isFrontWheel) {
        // Expects a WheelCollider on the given transform; that transform is also kept as the wheel
        // graphic, whose axes DrawSkidmarks uses for ground speed.
        Wheel wheel = new Wheel();
        wheel.collider = wheelTransform.GetComponent(typeof(WheelCollider)) as WheelCollider;
        wheel.collider.sidewaysFriction = swfc;
        wheel.collider.forwardFriction = wfc;

        wheel.collider.suspensionDistance = 0.12f;
        JointSpring spring = wheel.collider.suspensionSpring;

        // Front springs are about twice as stiff as the rear ones.
        if (isFrontWheel) spring.spring = 18500f;
        else spring.spring = 9000;

        spring.damper = 5;

        wheel.collider.suspensionSpring = spring;
        wheel.collider.radius = 0.15f;

        wheel.wheelGraphic = wheelTransform;

        return wheel;
    }
	#endregion
	
    /// <summary>
    /// Must run before the car's Start and FixedUpdate, which read driver, currentConfig and the
    /// tire values set here; the grip bounds are the current track's table entries scaled by the
    /// car's grip.
    /// </summary>
    public void SetupCar(StartScript ss, GridScript gs, Driver dr) {
        start = ss; 
		currentConfig = ss.currentConfig; 
		trackScript = ss.ts; 
		grid = gs; 
		wps = gs.wps;
        driver = dr; 
		isAI = dr.isAI;

        lowTireStiff = TrackScript.LOW_TIRE_STIFF[(int)trackScript.currentTrack] * driver.car.grip;
        highTireStiff = TrackScript.HIGH_TIRE_STIFF[(int)trackScript.currentTrack] * driver.car.grip;

		// AI cars keep their AiScript; a player car drops it and gets an InputScript instead.
		if (isAI) {
			ai = transform.GetComponent(typeof(AiScript)) as AiScript;
			ai.SetupAi(this);
            ai.state = AiState.Waiting;
			transform.name = driver.name;
            minimapPointer.renderer.material.color = driver.color;
		}
		else {								//If player then
			Destroy(transform.GetComponent(typeof(AiScript)));
            ins = transform.gameObject.AddComponent(typeof(InputScript)) as InputScript;
			transform.name = "Player";
			transform.tag = "Untagged";

            // The player's marker is enlarged and moved one unit along z; the upper split-screen
            // player moves one unit further.
            minimapPointer.localScale = new Vector3(10, 10, 1);
			minimapPointer.Translate(0, 0, -1);
            minimapPointer.renderer.material.color = Driver.playerMinimapColor;

			if (currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
                minimapPointer.renderer.material.color = driver.color;

				if (ssHalf == SplitScreenHalf.Upper) {
                    minimapPointer.Translate(0, 0, -1);
                }
			}
		}

        labs = transform.GetComponent(typeof(CarLabelScript)) as CarLabelScript;

		// The car starts by targeting waypoint wpNo, 0 unless set beforehand.
		activeWp = wps[wpNo].transform;
        currentTarget = activeWp.position;
        
		skidmarks = ss.skidmarksScript;	
		skidSmoke = ss.skidSmokeEmitter;

        // One timer per rear wheel, indexed by j in DrawSkidmarks.
        skidmarkTime = new float[4];
        for (int i = 0; i < 4; i++) { 
			skidmarkTime[i] = 0;
		}

        // A random clip from the shared skidmark script starts at zero volume; DrawSkidmarks
        // raises the volume while skidding.
        skidAudio.clip = skidmarks.skidClips[Random.Range(0, skidmarks.skidClips.Length)];
        skidAudio.playOnAwake = true;
        skidAudio.volume = 0;

        skidAudio.Play();
		engineStartAudio.Stop();
        
		// StartEngineSound is called by name, so renaming it breaks this call.
		Invoke("StartEngineSound", Random.Range(0.5f, 1.5f));	//Wait 0.5-1.5s before firing engine
    }

    public void StartEngineSound() {
        engineStartAudio.Play();
        // Needs an EngineSound component on the same object.
        EngineSound es = transform.GetComponent(typeof(EngineSound)) as EngineSound;
        es.FAudio.Play();
    }

    /// <summary>
    /// Only player cars keep the AI transforms and scripts; the standing refresh starts after 5 s
    /// and repeats every second, except in challenge mode.
    /// </summary>
    public void FinishPlayerSetup(Transform[] aiC, CarScript[] aiCS) {
		Debug.Log("In FinishPlayerSetup");
        if (isAI) return;
        aiCars = aiC; 
		aiCarScripts = aiCS;

        if (currentConfig.gameMode != GameMode.Challenge)
            InvokeRepeating("UpdateStanding", 5.0f, 1.0f);
    }

	private void FixedUpdate() {
		#region Normal things
        if (disengaged) return;
        if (!isAI) {
            // Player input is read each physics step; AI values are whatever AiScript last set.
            throttle = ins.GetThrottle(); 
			steer = ins.GetSteer();
            if (throttle > 0) currentConfig.achievements.goForward = true;
            if (iWantReflip) {
                Debug.Log("PLAYER REQUESTED REFLIP.");
                FlipCar();
				myHud.reflipButton.guiTexture.enabled = false;
                iWantReflip = false;
            }
        }
        else {
            throttle = ai.throttle; 
			steer = ai.steer;
        }

        // The counter increments every step, so with a trigger of 20 the checks run on steps 20,
        // 40, 60 and so on.
        if ((++flipCheckCnt % FLIP_CHECK_TRIGGER) == 0) {
            FlippedCheck();
			if (!isAI) WrongWayCheck();
        }

        // With both front wheels in the air, steering input is dropped.
        if (!wheels[0].collider.isGrounded && !wheels[1].collider.isGrounded)
            steer = 0;

        // Both rear wheels airborne means no drive; after 100 such steps in a row the car is reset
        // by FlipCar.
        if (!wheels[2].collider.isGrounded && !wheels[3].collider.isGrounded) {
            throttle = 0;
            blockedCount++;
            if (blockedCount == BLOCKED_TRIGGER) {
                Debug.Log("[" + transform.name + "] BLOCKED - flipping.");
                FlipCar();
                blockedCount = 0;
            }
        }
        else blockedCount = 0;
		#endregion
		
		#region Friction Modifiers
        // Velocity in car space: x is along the driving direction, y sideways.
        Vector3 relativeVelocity = transform.InverseTransformDirection(rigidbody.velocity);
        // 0 means driving straight ahead, 90 a pure sideways slide, 180 straight reverse.
        float angle = Vector3.Angle(relativeVelocity, Vector3.right);

        // Sideways grip blends from lowTireStiff when rolling straight (angle 0 or 180, factor 1)
        // to highTireStiff when sliding fully sideways (angle 90, factor 0). Example: angle 45
        // gives factor 0.5, the midpoint. Medium doubles both ends; Easy keeps the stiffness from
        // Start.
        if (isAI || currentConfig.difficulty == Difficulty.Hard) {
            swfc.stiffness = Mathf.Lerp(highTireStiff, lowTireStiff, Mathf.Abs((90f - angle) / 90f));
            foreach (Wheel w in wheels) {
                w.collider.sidewaysFriction = swfc;
            }
        }
        else if (currentConfig.difficulty == Difficulty.Medium) {
            swfc.stiffness = Mathf.Lerp(highTireStiff * 2, lowTireStiff * 2, Mathf.Abs((90f - angle) / 90f));
            foreach (Wheel w in wheels) {
                w.collider.sidewaysFriction = swfc;
            }
        }
        
        // Quadratic drag per axis: each part is -v*|v|, so it always opposes motion; a forward
        // speed of 10 gives -100, times the x factor of 1.
        Vector3 specifiedDrag = new Vector3(-relativeVelocity.x*Mathf.Abs(relativeVelocity.x), -relativeVelocity.y*Mathf.Abs(relativeVelocity.y), -relativeVelocity.z*Mathf.Abs(relativeVelocity.z));
        Vector3 dragCoeff = Vector3.Scale(dragMultiplier, specifiedDrag);
        // Sideways drag grows with topSpeed divided by the current speed.
        dragCoeff.y *= driver.car.topSpeed / relativeVelocity.magnitude;
        // Below a sideways speed of 5 the drag turns linear instead: a sideways speed of 3 gives
        // -3 * 2 = -6.
        if (Mathf.Abs(relativeVelocity.y) < 5.0f)
            dragCoeff.y = -relativeVelocity.y * dragMultiplier.y;

        // Converted back to world space and scaled by mass and step time before being applied.
        Vector3 globalDragForce = transform.TransformDirection(dragCoeff) * rigidbody.mass * Time.deltaTime;
        rigidbody.AddForce(globalDragForce); 
		#endregion

		#region Additional Car Physics

        // Drive force is throttle times engine power; negative throttle drives backwards at half
        // strength.
        float addedForceMag = throttle * driver.car.enginePower;

        if (throttle < 0) 
			addedForceMag *= 0.5f; //reverse is for losers
        else addedForceMag *= wrongWayThrottleModif;

        // Old mode pushes at the centre of mass along the driving direction; new mode tilts the
        // push sideways by steer and applies it at the front wheel's offset, so the force itself
        // also turns the car.
        if (isAI || currentConfig.carPhysicsMode == CarPhysicsMode.Old) {
            rigidbody.AddForce(transform.right * addedForceMag);

            if (Mathf.Abs(steer) > STEER_TRIGGER)
                ApplySteering(relativeVelocity, steer);
        }
        else {
            // Example: steer 1 tilts the force 45 degrees between forward and sideways before it
            // is normalized.
            Vector3 wfDir = Vector3.Normalize(transform.right + transform.up * steer);
            Vector3 placeToDriveVector = transform.position + transform.right * frontWheels[0].localPosition.x;
            rigidbody.AddForceAtPosition(wfDir * addedForceMag, placeToDriveVector);

            if (Mathf.Abs(steer) > STEER_TRIGGER)
                ApplySteering(relativeVelocity, steer);
        }

        // Easy and Medium players get a sideways shove away from a wall found within
        // sideCheckLength; if both sides hit, only the first ray's side is used.
        if (!isAI && currentConfig.difficulty != Difficulty.Hard) {
            Vector3 rayCenter = transform.position + transform.forward.normalized * 0.3f;
            if (Physics.Raycast(rayCenter, transform.up, sideCheckLength, COLL_LAYER_MASK))
                rigidbody.AddRelativeForce(Vector3.up * -wallPush);

            else if (Physics.Raycast(rayCenter, -transform.up, sideCheckLength, COLL_LAYER_MASK))
				rigidbody.AddRelativeForce(Vector3.up * wallPush);
        }
		#endregion
    }

	//Steering (CBT style)
    private void ApplySteering(Vector3 relativeVelocity, float steer) {
        // These writes persist in the fields, so after the first call the new-mode limits stay in
        // place.
        if (!isAI && currentConfig.carPhysicsMode == CarPhysicsMode.New) {
            minimumTurn = 2.0f;
            maximumTurn = 5.0f;
        }

        // Equals 1 / cos(steer * 30 degrees): steer 0 gives 1, full steer about 1.155.
        float turnRadius = 1 / Mathf.Sin((90f - steer * 30f) * Mathf.Deg2Rad);
        // 1 at standstill and 0 at or above top speed, so the limit falls from maximumTurn to
        // minimumTurn as speed rises; at half top speed with 1.5 and 2.0 it is 1.75.
        float lerpMod = 1.0f - rigidbody.velocity.magnitude / driver.car.topSpeed;
        lerpMod = Mathf.Clamp01(lerpMod);

        minMaxTurn = Mathf.Lerp(minimumTurn, maximumTurn, lerpMod);
        // Turn rate is forward speed over the radius, clamped to that limit.
        turnSpeed = Mathf.Clamp((relativeVelocity.x / turnRadius), -minMaxTurn, minMaxTurn);

        // The pivot is shifted to the steering side by radius times steer and along the car by the
        // rear wheel's offset, so the car turns around a point near its rear axle.
        Vector3 placeToTurn = transform.position + transform.up * turnRadius * steer + transform.right * rearWheels[0].localPosition.x;
        // Rotation is about transform.forward, the car's vertical axis here; the angle is
        // multiplied by steer again, so small inputs turn much less.
        transform.RotateAround(placeToTurn, transform.forward, turnSpeed * Mathf.Rad2Deg * Time.deltaTime * steer);
    }

	//Finish Race
	public void FinishRacing() {
		// AI cars switch to their finishing state; player cars stop responding to input.
		if (isAI) ai.state = AiState.Finishing;					//AI
		else {													//Player
            disengaged = true;
	        start.finishAudio.Play();
            // Only a camera that follows the car spectates it (none when the camera tracks an AI car).
            if (myCamera) (myCamera.GetComponent(typeof(CarCameraBase)) as CarCameraBase).SetSpectacleWithDelay(2.0f);
		}
        // A null activeWp marks the car as finished; UpdateStanding counts such cars as ahead.
        activeWp = null;
    }

	//Calculated you racing position
    private void UpdateStanding() {
        // Finished players stop updating their standing.
        if (activeWp) {       
            // Lap counts are compared at the checkpoint of this car's current waypoint.
            Checkpoint cp = start.gs.wpScripts[wpNo].checkpoint;
            int pos = 1;

            // Each other car ranks ahead if it has finished, has more laps here, or has the same
            // lap count and target waypoint while being closer to it; one finished car plus one
            // closer rival on the same lap gives 3.
            for (int i = 0; i < cp.lapCount.Length; i++) {
                if (i == carNumber) continue;
                CarScript cs = start.gs.otherCarScripts(i);
                
                if (!cs.activeWp) pos++;
                else if (cp.lapCount[i] > cp.lapCount[carNumber])
                    pos++;
                else if (cp.lapCount[i] == cp.lapCount[carNumber] && cs.activeWp == activeWp)
                {
                    float distanceFromNext = Vector3.Distance(transform.position, activeWp.position);
                    float otherCarsFromNext = Vector3.Distance(start.gs.otherCars(i).transform.position, activeWp.position);
                    if (otherCarsFromNext < distanceFromNext)
                        pos++;
                }
            }

            // The total shown is the number of AI car transforms passed to FinishPlayerSetup.
            myHud.UpdateStanding(pos.ToString() + "/" + aiCars.Length);
            start.currentConfig.achievements.RecordStanding(pos);
        }
    }

	#region Waypoints Stuff
	//Move to next waypoint
    public void SwitchToNextWaypoint() {
        // Wraps to 0 after the last waypoint.
        wpNo = (wpNo + 1) % wps.Length;
        activeWp = wps[wpNo].transform;
    }

	//Move to next target (to cross a waypoint)
    public void SwitchTargetToNextWaypoint() {
        WaypointScript wps = activeWp.GetComponent(typeof(WaypointScript)) as WaypointScript;
        // Aims at the waypoint's centre point if it has one, else at the waypoint itself.
        currentTarget = (wps.wpCenter) ? wps.wpCenter.position : activeWp.position;
        if (isAI) {
            // AI targets are scattered up to drivingSkill on x and z, so a larger value gives a
            // looser line.
            currentTarget.x += Random.Range(-driver.drivingSkill, driver.drivingSkill);
            currentTarget.z += Random.Range(-driver.drivingSkill, driver.drivingSkill);
        }
    }

	//Reverse back if we are heading the wrong way
    public void SwitchToPrevWaypoint(Transform waypoint) {
        // Finds the given waypoint, then walks forward from it up to the current index, removing
        // one pass from this car's lap count at each checkpoint on the way. Example: 10 waypoints,
        // wpNo 2 and a waypoint at 8 undoes the passes at 8, 9, 0 and 1. A waypoint not in the
        // list changes nothing.
        for (int i = 0; i < wps.Length; i++) {
            if (wps[i].transform != waypoint) continue;

            int swpRev = i;
            while (swpRev != wpNo) {
                start.gs.wpScripts[swpRev].checkpoint.lapCount[carNumber]--;
                swpRev = (swpRev + 1) % wps.Length;
            }
            
            wpNo = i;
            activeWp = wps[wpNo].transform;
            currentTarget = activeWp.position;
            return;
        }
    }

	//Check if we are going the wrong way
    public void WrongWayCheck() {
        // Negative when the target lies behind the driving direction.
        float dot = Vector3.Dot((currentTarget - rigidbody.position), transform.right);
        if (dot < 0) {      //Wrong way
            // Shows the reflip button while the player faces away from the target, if reflipping
            // is enabled.
            if (currentConfig.reflipEnabled) {
                myHud.reflipButton.guiTexture.enabled = true;
            }
        }
        else if (currentConfig.reflipEnabled)
            myHud.reflipButton.guiTexture.enabled = false;
    }

	#endregion

    public void FlippedCheck() {
        // The timer grows while the pitch angle is above 350 or below 190 and resets otherwise;
        // inside FixedUpdate, Time.deltaTime is the fixed step, added once per check.
        if ((transform.localEulerAngles.x > 350.0f) || (transform.localEulerAngles.x < 190.0f))
            flipResetTimer += Time.deltaTime;
        else flipResetTimer = 0.0f;

        if (flipResetTimer > FLIP_RESET_TRIGGER) FlipCar();
    }

    /// <summary>
    /// Returns true with wp2's pose if the car's projection onto the wp2→wp1 segment lies inside
    /// wp2's collider. Otherwise it returns false with the midpoint of wall hits on both sides (the
    /// projection itself when a side has no wall) and an identity rotation.
    /// </summary>
    private bool FindReturnPoint(out Vector3 reflipPos, out Quaternion reflipRot) {
        // Both the car point and its projection are lifted this much above wp1's height.
        float raiseOffset = 0.5f;

        // wp1 is the current target waypoint and wp2 the one before it, wrapping from index 0 to
        // the last.
        Transform wp1 = grid.wps[wpNo].transform;
        Transform wp2 = grid.wps[(wpNo + grid.wps.Length - 1) % grid.wps.Length].transform;

        Vector3 carPosition = new Vector3(transform.position.x, wp1.position.y + raiseOffset, transform.position.z);      //my position raised to the height od wp1
        // Projects onto the line through wp2 and wp1, then shifts the result back into world
        // space.
        Vector3 carProjectionOnRoad = Vector3.Project(carPosition - wp2.position, (wp1.position - wp2.position).normalized);      //position of my projection on area between wp1 and wp2
        carProjectionOnRoad += wp2.position;
        carProjectionOnRoad += Vector3.up * raiseOffset;
        carProjectionOnRoad = new Vector3(carProjectionOnRoad.x, carPosition.y, carProjectionOnRoad.z);     //raise up my projection, to get it in the same height as carPosition

        //in case my projection is inside wp2, set return point as center of wp2
        if (wp2.collider.bounds.Contains(carProjectionOnRoad)) {
            Debug.Log("FLIP: car Projection inside a waypoint. Re-flipping to that waypoint center.");
            reflipPos = wp2.position;
            reflipRot = wp2.rotation;
            return true;
        }

        //find middle point between the walls hit on both sides of my car projection
        RaycastHit hitMyProj;   
        // One ray points away from the projection and one toward it; both see only the wall layer
        // and have no length limit.
        bool wallMine = Physics.Raycast(carPosition, carPosition - carProjectionOnRoad, out hitMyProj, Mathf.Infinity, COLL_LAYER_MASK);
        RaycastHit hitOther;
        bool wallOther = Physics.Raycast(carPosition, carProjectionOnRoad - carPosition, out hitOther, Mathf.Infinity, COLL_LAYER_MASK);
        // Without a wall on one side, the projection on the road is the return point.
        reflipPos = wallMine && wallOther ? (hitOther.point + hitMyProj.point) * 0.5f : carProjectionOnRoad;
        reflipRot = Quaternion.identity;

        return false;

    }

	public void FlipCar() {
        Debug.Log("[" + transform.name + "] Flipping the car!");

        //return to road plane
        Quaternion reflipRot = Quaternion.identity;
        Vector3 reflipPos = Vector3.zero;

        // Inside a waypoint the car takes that waypoint's rotation plus a quarter turn; otherwise
        // it faces the current target.
        if(FindReturnPoint(out reflipPos, out reflipRot)) {
            //if point is inside waypoint, set relipping dir to wp dir
            Debug.Log("FLIP: car inside a waypoint. Re-rotating to that waypoint rotation.");
            transform.rotation = reflipRot;
            transform.Rotate(Vector3.up, 90f);
        }
        else transform.LookAt(currentTarget);

        // Placed 1.5 above the return point so it drops back onto the road.
        transform.position = reflipPos + Vector3.up * 1.5f;

        // These two 270-degree local turns follow either branch, so both end with the same axis
        // remapping.
        transform.Rotate(Vector3.right, 90.0f + 90.0f + 90.0f);
        transform.Rotate(Vector3.forward, 90.0f + 90.0f + 90.0f);
        // Velocities are cleared so the car does not keep moving or tumbling after the reset.
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;

        flipResetTimer = 0.0f;
    }

	//Skidmarking
    public void DrawSkidmarks() {
        // No marks or smoke while timewarp is on.
        if (timewarpOn) return;
        int j = -1;
        // Only rear wheels 2 and 3 are checked; j maps them to skidmarkTime 0 and 1.
        for (int i = 2; i < wheels.Length; i++) {
            Wheel whl = wheels[i]; j++;
            WheelCollider wc = whl.collider;
            WheelHit hit = new WheelHit();
            // A rear wheel without ground contact ends the whole method, so the other rear wheel
            // is skipped that frame too.
            if (!wc.GetGroundHit(out hit)) return;

            whl.wheelVelo = rigidbody.GetPointVelocity(hit.point);
            // Ground speed in the wheel's own axes; its x part drives the skid test below.
            whl.groundSpeed = whl.wheelGraphic.InverseTransformDirection(whl.wheelVelo);

            if (skidmarks == null) continue;

            // While a mark continues, new segments are added about every 0.02 s, with frame time
            // accumulated until then.
            if (skidmarkTime[j] < 0.02f && whl.lastSkidmark != -1)
                skidmarkTime[j] += Time.deltaTime;
            else {
                // Zero means no time was accumulated, so this frame's delta is used.
                float skidmarkDeltatime = (skidmarkTime[j] == 0) ? Time.deltaTime : skidmarkTime[j];
                skidmarkTime[j] = 0;

                // A skid starts once the wheel's local x speed exceeds 2; the excess is the skid
                // strength.
                float spinangle = Mathf.Abs(whl.groundSpeed.x) - 2.0f;
                if (spinangle > 0) {
                    Vector3 groundVelo = transform.TransformDirection(skidSmoke.localVelocity) + skidSmoke.worldVelocity;
                    if (whl.lastSkidmark != -1) {
					
						// Smoke is spread along the path since the last emission. Example: rate
						// 10, last emit at 1.0 s and now 1.25 s give counts 10 and 12.5,
						// amountToEmit 3, and the loop emits 4 puffs at fractions 0, 0.4, 0.8 and
						// 1, since InverseLerp clamps 1.2.
						float emittersNumPerSecond = Random.Range(skidSmoke.minEmission, skidSmoke.maxEmission);
                        float oldEmittersNum = whl.lastEmitTime * emittersNumPerSecond;
                        float currentEmittersNum = Time.time * emittersNumPerSecond;
						
						int amountToEmit = Mathf.CeilToInt(currentEmittersNum) - Mathf.CeilToInt(oldEmittersNum);
                        int lastEmit = Mathf.CeilToInt(oldEmittersNum);
						
                        for (int k = 0; k <= amountToEmit; k++) {
                            float emitInterpolation = Mathf.InverseLerp(oldEmittersNum, currentEmittersNum, lastEmit + k);
                            skidSmoke.Emit(Vector3.Lerp(whl.lastEmitPosition, hit.point, emitInterpolation) + new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(0.5f, 0.8f), Random.Range(-0.1f, 0.1f)), groundVelo + (whl.wheelVelo * 0.05f), Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp((spinangle * 0.1f), 0.5f, 1), Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);
                        }
                    }
                    else skidSmoke.Emit(hit.point + new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f)), groundVelo + (whl.wheelVelo * 0.05f), Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp((spinangle * 0.1f), 0.5f, 1), Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);

                    whl.lastEmitPosition = hit.point;
                    whl.lastEmitTime = Time.time;

                    // The mark is moved ahead by velocity times the accumulated time; its
                    // intensity is spinangle * 0.1 times the wheel load over spring strength,
                    // clamped to 1, and passing lastSkidmark chains the segments.
                    whl.lastSkidmark = skidmarks.AddSkidMark(hit.point + rigidbody.velocity * skidmarkDeltatime, spinangle * 0.1f * Mathf.Clamp01(hit.force / wc.suspensionSpring.spring), whl.lastSkidmark);
                    if (isAI) {
                        // Both rear wheels share one audio source, so the later wheel's volume is
                        // the one that remains; AI skid sound is capped at 0.2.
                        skidAudio.volume = Mathf.Clamp(spinangle * 0.3f, 0, 0.2f);
                    } else {
                        skidAudio.volume = Mathf.Clamp01(spinangle * 0.3f);
                    }
                }
                else {
                    // -1 breaks the mark chain, so the next skid starts a new segment.
                    whl.lastSkidmark = -1;
                    skidAudio.volume = 0;
                }
            }
        }
    }

    private void Update() {
        if (!isAI) {
            // After the race the player's total time is shown; during the race the time since race
            // start, which challenge mode shows only once raceStartTime is positive. Example:
            // 125.3 s shows as 2:05.30.
            if (start.raceFinished) {
                float raceTime = start.totalTime[carNumber];
                myHud.timer.text = string.Format("{00}:{1:00.00}", (int)raceTime / 60, raceTime % 60.0f);
            } else if (!disengaged) {
                if ((start.currentConfig.gameMode != GameMode.Challenge) || start.raceStartTime > 0) {
                    float time = Time.time - start.raceStartTime;
                    myHud.timer.text = string.Format("{00}:{1:00.00}", (int)time / 60, time % 60.0f);
                }

            }
           
        }
        // Runs every frame for every car, AI included.
        DrawSkidmarks();
    }
}
