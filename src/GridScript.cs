/*
 * Builds the race start for a scene: SetupGrid takes the StartScript, sorts the "wp"-tagged
 * waypoints by name (descending when reverseMode is set) and the child "pos" markers by name, then
 * spawns one car per grid slot through SetupCar according to the game mode. SetupCar records each
 * car in two parallel car-number-indexed arrays, one for AI and one for humans, leaving the other
 * array's slot null; otherCars and otherCarScripts read these to find whichever car holds a slot.
 * SetupGrid must run first, since it sets currentConfig and allocates the arrays. Time trial
 * instead spawns one recorded player car and an optional replay ghost, and camera targeting plus
 * FinishPlayerSetup come last.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class GridScript : MonoBehaviour {	
	public GameObject ghostCarPrefab;
	public GameObject ghostGhostPrefab;
	public GameObject[] carBrandPrefabs;
	public Material[] ghostMaterials;
	public Mesh[] ghostMeshes;
	private Transform mainCamera;
	[HideInInspector] public StartScript start;
	public GameObject[] positions;
	//wps need to be sorted individually to allow for dynamic lap structure 
	[HideInInspector] public GameObject[] wps;
	[HideInInspector] public Transform[] aiCars;
	[HideInInspector] public CarScript[] aiCarScripts;
	[HideInInspector] public Transform playerCar;
	[HideInInspector] public CarScript playerCarScript;
	[HideInInspector] public Transform[] playerCars;
	[HideInInspector] public CarScript[] playerCarScripts;
	/// <summary>
	/// Grid slots of the human drivers in quick race; upperPlayerNumber is -1 when only one human
	/// races.
	/// </summary>
	[HideInInspector] public int lowerPlayerNumber;
	[HideInInspector] public int upperPlayerNumber;
	[HideInInspector] public Transform ghostCar;
	[HideInInspector] public WaypointScript[] wpScripts;
	private CurrentConfig currentConfig;
	
	/// <summary>
	/// Returns the AI car in slot cN, falling back to the human car when the AI array is empty
	/// (time trial) or the slot was cleared for a player.
	/// </summary>
	public Transform otherCars(int cN) {
		if(aiCars.Length > 0 && aiCars[cN] != null) return aiCars[cN]; 
		else {
			if(currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) return playerCars[cN];
			else return playerCar;
		}
	}
	
	public CarScript otherCarScripts(int cN) {
		if(aiCarScripts.Length > 0 && aiCarScripts[cN] != null) return aiCarScripts[cN]; 
		else {
			if(currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) return playerCarScripts[cN];
			else return playerCarScript;
		}
	}
			
	/// <summary>
	/// Random offsets in x and z each lie in [0, 0.7), so a car never starts more than 0.7 units
	/// off its marker on either axis; time trial keeps the exact marker.
	/// </summary>
	private Transform SetupCar(Transform gridPosition, int carNumber, Driver driver) {
		Vector3 startPos = gridPosition.position;
		if(currentConfig.gameMode != GameMode.TimeTrial) {
			startPos.x += Random.value*0.7f;
			startPos.z += Random.value*0.7f;
		}

		// Brand values map to prefabs shifted by one, so a brand of 1 picks carBrandPrefabs[0].
		GameObject carGameObject = (GameObject)Instantiate(carBrandPrefabs[(int)driver.car.brand-1], startPos, gridPosition.rotation);
		CarScript carScript = carGameObject.transform.GetComponent(typeof(CarScript)) as CarScript;
		if(currentConfig.multiplayerMode == MultiplayerMode.SplitScreen && !driver.isAI) carScript.ssHalf = carNumber == lowerPlayerNumber ? SplitScreenHalf.Lower : SplitScreenHalf.Upper;
		
		carScript.SetupCar(start, this, driver);
		if(!driver.isAI) {
			if(currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) carScript.ins.myHud = carNumber == lowerPlayerNumber ? start.lowerMh : start.upperMh;
			else carScript.ins.myHud = start.mh;
			carScript.ins.SetupSteering(carScript);
			
			// In time trial aiCars has zero length, so clearing the AI slot is skipped.
			if(currentConfig.gameMode != GameMode.TimeTrial) {
				aiCars[carNumber] = null;
				aiCarScripts[carNumber] = null;
			}
			
			// In split screen both humans pass through here, so playerCar ends up as whichever
			// human had the higher grid slot.
			playerCar = carGameObject.transform;
			playerCarScript = carScript;	
			playerCars[carNumber] = carGameObject.transform;
			playerCarScripts[carNumber] = carScript;
		} else {
			aiCars[carNumber] = carGameObject.transform;
			aiCarScripts[carNumber] = carScript;
			playerCars[carNumber] = null;
			playerCarScripts[carNumber] = null;
		}
		carScript.reverseMode = currentConfig.reverseMode;
		
		carGameObject.transform.Rotate(Vector3.right, 270f);
		// Yaw jitter is Random.value*10-5, in [-5, 5) degrees; a value of 0.3 turns the car by -2
		// degrees.
		if(currentConfig.gameMode != GameMode.TimeTrial && currentConfig.multiplayerMode != MultiplayerMode.SplitScreen) carGameObject.transform.Rotate(Vector3.forward, Random.value*10-5);
		
		// A kinematic rigidbody is not moved by physics, so together with disengaged the car stays
		// on its marker until released elsewhere.
		carScript.disengaged = true;
		carScript.carNumber = carNumber;
        EngineSound es = carGameObject.transform.GetComponent(typeof(EngineSound)) as EngineSound;
        if(es) es.SetEngineSound(carScript.driver.car.brand);
		carGameObject.rigidbody.isKinematic = true;
		return carGameObject.transform;
	}
	
	/// <summary>
	/// A null track means the ghost is shown but does not play back a recording.
	/// </summary>
	private Transform SetupGhostCar(Transform gridPosition, string track, CarBrand brand) {
		GameObject ghostGameObject = (GameObject)Instantiate(ghostCarPrefab, gridPosition.position, gridPosition.rotation);
		MeshFilter meshFilter = ghostGameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
		ghostGameObject.renderer.material = ghostMaterials[(int)brand-1];
		meshFilter.mesh = ghostMeshes[(int)brand-1];
		Transform minimapPointer = ghostGameObject.transform.FindChild("MinimapPointer");
		minimapPointer.renderer.material.color = Driver.ghostColor;
		ghostGameObject.transform.localScale = Vector3.one;
		ghostGameObject.name = "Ghost";
		ghostGameObject.transform.Rotate(Vector3.right, 270f);
		GhostScript ghostScript = ghostGameObject.AddComponent(typeof(GhostScript)) as GhostScript;
		if(track != null) {
			ghostScript.play = true;
			ghostScript.playTrack = track;
		} else {
			ghostScript.play = false;
		}
		return ghostGameObject.transform;
	}
	
	/// <summary>
	/// Names compare as text, so a name ending in 10 sorts before one ending in 2 unless the digits
	/// are padded; waypoint order follows this sort.
	/// </summary>
	private static int WpCompare(GameObject wp1, GameObject wp2) { return(wp1.name.CompareTo(wp2.name)); }
	private static int WpReverseCompare(GameObject wp1, GameObject wp2) { return(wp2.name.CompareTo(wp1.name)); }
	private static int PosCompare(GameObject pos1, GameObject pos2) { return(pos1.name.CompareTo(pos2.name)); }
	
	public void SetupGrid(StartScript sS) {
		currentConfig = sS.currentConfig;
		mainCamera = Camera.mainCamera.transform;

		LevelMusic levelMusic = mainCamera.GetComponent(typeof(LevelMusic)) as LevelMusic;
		levelMusic.SetupLevelMusic(currentConfig);
		start = sS;
		//wps need to be sorted individually to allow for dynamic lap structure
		//if currentConfig.reverseMode == true then we have reverse grid enabled, exact grid structure works the same
		wps = GameObject.FindGameObjectsWithTag("wp");
		if(currentConfig.reverseMode) Array.Sort(wps, WpReverseCompare);
		else Array.Sort(wps, WpCompare);
		
		wpScripts = new WaypointScript[wps.Length];
		for(int w = 0; w < wps.Length; w++) {
			wpScripts[w] = wps[w].GetComponent(typeof(WaypointScript)) as WaypointScript;
			// Each waypoint is told the car count, so carsNo must be known before the grid is
			// built.
			wpScripts[w].SetupWaypoint(start.carsNo, start);
		}
		
		// Inactive children are excluded, so a disabled "pos" marker takes no grid slot; positions
		// must hold at least carsNo entries.
		Component[] transforms = transform.GetComponentsInChildren(typeof(Transform), false);
		List<GameObject> gridPositions = new List<GameObject>();
		foreach(Transform t in transforms) if(t.tag == "pos") gridPositions.Add(t.gameObject);
		positions = gridPositions.ToArray();
		Array.Sort(positions, PosCompare);
			
		if(currentConfig.gameMode != GameMode.TimeTrial) {
			aiCars =new Transform[start.carsNo];
			aiCarScripts = new CarScript[start.carsNo];
			playerCars =new Transform[start.carsNo];
			playerCarScripts = new CarScript[start.carsNo];
		}
		
		switch(currentConfig.gameMode) {
		case GameMode.QuickRace:
			Driver.shuffleNames();
			// Random.Range with ints excludes the upper bound, so the slot is in [0, carsNo).
			lowerPlayerNumber = Random.Range(0, start.carsNo);
			upperPlayerNumber = -1;
			if(currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
				// Drawing from one fewer slot and stepping past the lower player's slot gives a
				// distinct slot: with six cars and lower 2, a draw of 2 becomes 3 and a draw of 1
				// stays 1.
				upperPlayerNumber = Random.Range(0, start.carsNo-1);
				if(upperPlayerNumber >= lowerPlayerNumber) upperPlayerNumber++;
			}
			for(int i=0; i< start.carsNo; i++) {
				// A driver is AI unless its slot holds one of the humans; the last argument marks
				// the upper split-screen player.
				SetupCar(positions[i].transform, i, new Driver(i,  i != lowerPlayerNumber && i != upperPlayerNumber, currentConfig, i == upperPlayerNumber));
			}
			break;
		case GameMode.Tournament:
			Tournament t = currentConfig.tournament;
			// standing lists driver indices in grid order, so the leader starts on the first
			// sorted marker.
			int[] standing = t.DriverStanding();

			for(int i=0; i< start.carsNo; i++) {
				int driverIndex = standing[i];
				SetupCar(positions[i].transform, i, t.drivers[driverIndex]);
			}
			break;
		case GameMode.TimeTrial:
			// Time trial arrays are sized for a single player car, which otherCars then reaches
			// through the empty AI array.
			aiCars = new Transform[0];
			playerCars =new Transform[1];
			playerCarScripts = new CarScript[1];
			playerCar = SetupCar(positions[0].transform, 0, new Driver(0,  false, currentConfig, false));
			// The player's car records its run for later ghost playback.
			GhostScript playerGhost = playerCar.gameObject.AddComponent(typeof(GhostScript)) as GhostScript;
			playerGhost.record = true;
			
			if(currentConfig.HasGhost()) {
				if(currentConfig.remoteGhost) Debug.Log("CarDust GridScript - loading remote ghost");
				// The ghost starts on the same marker as the player and uses the configured car's
				// material and mesh.
				ghostCar = SetupGhostCar(positions[0].transform, currentConfig.LoadGhost() , currentConfig.car);
				start.mh.UpdateGhost(true, currentConfig.LoadTopTime());
			} else {
				start.mh.UpdateGhost(false, 0f);
			}
			break;
		default: break;
		}

		if(currentConfig.trackingPlayer) {
			if(currentConfig.multiplayerMode == MultiplayerMode.SplitScreen) {
				start.lowerCamera.camera.active = true;
				start.upperCamera.camera.active = true;
                (start.lowerCamera.GetComponent(typeof(CarCameraBase)) as CarCameraBase).SetAsTarget(playerCars[lowerPlayerNumber], playerCarScripts[lowerPlayerNumber], 90f);
                (start.upperCamera.GetComponent(typeof(CarCameraBase)) as CarCameraBase).SetAsTarget(playerCars[upperPlayerNumber], playerCarScripts[upperPlayerNumber], -90f);
                (mainCamera.GetComponent(typeof(CarCameraBase)) as CarCameraBase).enabled = false;
			} else {
				if(start.lowerCamera != null) start.lowerCamera.camera.active = false;
				if(start.upperCamera != null) start.upperCamera.camera.active = false;
                (mainCamera.GetComponent(typeof(CarCameraBase)) as CarCameraBase).SetAsTarget(playerCar, playerCarScript, 0f);
			}
		} else {
			// Without a tracked player the camera follows AI slot 0, or slot 1 when slot 0 was
			// cleared for a human.
			int carNo = aiCars[0] == null ? 1 : 0;
            (mainCamera.GetComponent(typeof(CarCameraBase)) as CarCameraBase).SetAsTarget(aiCars[carNo], aiCarScripts[carNo], 0f);
			currentConfig.trackingAINumber = carNo;
		}
		// Runs only after every car exists, so each player car receives the complete AI arrays.
		for(int c=0; c<playerCarScripts.Length; c++) {
			if(playerCarScripts[c] != null) {
				playerCarScripts[c].FinishPlayerSetup(aiCars, aiCarScripts);
			}
		}
	} public void SetupReverseGrid(StartScript sS, Transform reverseGrid) {}
}
