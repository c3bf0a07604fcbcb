// A track scene: a flat closed loop (a rounded rectangle, walls on both sides, the start line at
// the origin, driving towards +x), the track's root (StartScript, TrackScript, the start line's
// trigger, its sounds), the grids, the waypoints, the HUDs and cameras, and the prefabs (cars of
// the six brands, the ghost car, the powerup, the effects and the obstacles). Everything that
// faces along the road has its x axis along it, as the start line and the waypoints read it.
using System;
using UnityEngine;

static class TrackScene
{
	public const string AD_PLACEMENT = "gameover";
	// Quarter turns of radius R (wide enough for the AI at its top speed, about 20 m/s); the
	// straights are 2A and 2B long, A growing with the track number.
	const float R = 30f, B = 10f, ROAD = 14f, WALL_HEIGHT = 2f;
	// Where a car's centre rides on its wheels.
	const float RIDE = 0.3f;
	const int GRID_SLOTS = 6;
	const float WP_SPACING = 10f, CLEAR_OF_GRID = 20f;
	static float A;

	static Texture[] buttonArt;
	static Material pointerMaterial;

	public static void Build(Track track)
	{
		A = 35f + 5f * (int)track;
		buttonArt = new Texture[11];
		for (int i = 0; i < buttonArt.Length; i++) buttonArt[i] = Scenes.Tex("button" + i);
		pointerMaterial = Scenes.Mat("minimap_pointer");
		float zc = R + B, outer = R + ROAD / 2f, inner = R - ROAD / 2f;

		// Prefabs: assets outside the scene.
		GameObject[] cars = new GameObject[6];
		Material[] ghostMaterials = new Material[6];
		Mesh[] ghostMeshes = new Mesh[6];
		for (int b = 1; b <= 6; b++) {
			cars[b - 1] = CarPrefab((CarBrand)b);
			ghostMaterials[b - 1] = Scenes.Mat("ghost_" + (CarBrand)b);
			ghostMeshes[b - 1] = Scenes.MeshOf(((CarBrand)b).ToString());
		}
		GameObject ghost = Scenes.Make("GhostCar", null);
		ghost.AddComponent<MeshFilter>();
		Scenes.Shape(ghost, null);
		Scenes.Shape(Scenes.Make("MinimapPointer", ghost.transform, new Vector3(0f, 0f, 1f)), pointerMaterial);
		EngineHost.MakePrefab(ghost);

		GameObject powerup = Scenes.Make("Powerup", null);
		Scenes.Box(powerup, new Vector3(2f, 2f, 2f), true, 0);
		Scenes.Shape(powerup, Scenes.Mat("powerup"));
		powerup.AddComponent<PowerupPickup>();
		EngineHost.MakePrefab(powerup);
		GameObject elbows = Scenes.Make("ElbowsEffect", null);
		elbows.AddComponent<Animation>();
		Scenes.Sound(elbows, Scenes.Clip("elbows_hit"));
		EngineHost.MakePrefab(elbows);
		GameObject switcher = EngineHost.MakePrefab(Scenes.Make("SwitcherEffect", null));
		GameObject[] obstacles = { Obstacle("Cone", new Vector3(0.6f, 1f, 0.6f), 10f, false), Obstacle("Barrier", new Vector3(0.5f, 1f, 2.5f), 500f, true) };

		// Cameras.
		Camera main = Scenes.Cam("Main Camera", new Vector3(-22f, 8f, 0f), Quaternion.LookRotation(new Vector3(22f, -8f, 0f)), new Rect(0f, 0f, 1f, 1f), true);
		main.tag = "MainCamera";
		main.gameObject.AddComponent<AudioListener>();
		AudioSource music = Scenes.Sound(main.gameObject, Scenes.Clip("level_music"));
		music.loop = true;
		music.playOnAwake = true;
		main.gameObject.AddComponent<LevelMusic>();
		SplineController overview = main.gameObject.AddComponent<SplineController>();
		overview.SplineRoot = OverviewPath(zc);
		overview.OverviewText = Scenes.Label(null, "OverviewText", 0.05f, 0.2f, "Track overview (two fingers to skip)", 24).gameObject;
		overview.OverviewText.SetActive(false);
		Quaternion down = Quaternion.Euler(90f, 0f, 0f);
		Vector3 above = new Vector3(0f, 150f, zc);
		Camera minimap = Scenes.Cam("MinimapCamera", above, down, new Rect(0.7f, 0.72f, 0.28f, 0.26f), false);
		Camera lower = Scenes.Cam("LowerCamera", main.transform.position, main.transform.rotation, new Rect(0f, 0f, 1f, 0.48f), true);
		Camera upper = Scenes.Cam("UpperCamera", main.transform.position, main.transform.rotation, new Rect(0f, 0.52f, 1f, 0.48f), true);
		Camera lowerMinimap = Scenes.Cam("LowerMinimapCamera", above, down, new Rect(0.7f, 0.3f, 0.28f, 0.16f), false);
		Camera upperMinimap = Scenes.Cam("UpperMinimapCamera", above, down, new Rect(0.7f, 0.82f, 0.28f, 0.16f), false);
		// The split screen's car labels: each half's camera shows its own, no other camera shows any.
		main.cullingMask = minimap.cullingMask = lowerMinimap.cullingMask = upperMinimap.cullingMask = ~(1 << Scenes.UPPER_LABELS | 1 << Scenes.LOWER_LABELS);
		lower.cullingMask = ~(1 << Scenes.UPPER_LABELS);
		upper.cullingMask = ~(1 << Scenes.LOWER_LABELS);

		Transform mainHud = Hud("MainHud", false, "");
		Transform lowerHud = Hud("LowerHud", true, "Lower");
		Transform upperHud = Hud("UpperHud", true, "Upper");

		GameObject skidmarks = Scenes.Make("Skidmarks", null);
		skidmarks.AddComponent<SkidmarksScript>().skidClips = new AudioClip[] { Scenes.Clip("skid1"), Scenes.Clip("skid2") };
		ParticleEmitter smoke = Scenes.Make("SkidSmoke", skidmarks.transform).AddComponent<ParticleEmitter>();
		smoke.minSize = 0.5f; smoke.maxSize = 1f;
		smoke.minEnergy = 1f; smoke.maxEnergy = 2f;
		smoke.minEmission = 10f; smoke.maxEmission = 20f;
		smoke.worldVelocity = new Vector3(0f, 0.5f, 0f);

		SfAd ad = Scenes.Make("GameOverAd", null).AddComponent<SfAd>();
		ad.adShowMode = SfAd.AdShowMode.Manual;
		ad.adType = SfAd.AdType.Interstitial;
		ad.placement = AD_PLACEMENT;

		// The road: walls on the Collisions layer round a rounded rectangle, the ground below it.
		Transform walls = Scenes.Make("Walls", null).transform;
		float ox = A + outer + 0.5f, oz = B + outer + 0.5f;
		Wall(walls, "OuterWallSouth", new Vector3(0f, 0f, zc - oz), new Vector3(2f * ox + 1f, WALL_HEIGHT, 1f));
		Wall(walls, "OuterWallNorth", new Vector3(0f, 0f, zc + oz), new Vector3(2f * ox + 1f, WALL_HEIGHT, 1f));
		Wall(walls, "OuterWallEast", new Vector3(ox, 0f, zc), new Vector3(1f, WALL_HEIGHT, 2f * oz + 1f));
		Wall(walls, "OuterWallWest", new Vector3(-ox, 0f, zc), new Vector3(1f, WALL_HEIGHT, 2f * oz + 1f));
		Wall(walls, "InnerWallLong", new Vector3(0f, 0f, zc), new Vector3(2f * (A + inner), WALL_HEIGHT, 2f * B));
		Wall(walls, "InnerWallWide", new Vector3(0f, 0f, zc), new Vector3(2f * A, WALL_HEIGHT, 2f * (B + inner)));
		// At the corners: a wall across the outer pocket, a block filling the inner one.
		Vector3[] corners = { new Vector3(A, 0f, R), new Vector3(A, 0f, R + 2f * B), new Vector3(-A, 0f, R + 2f * B), new Vector3(-A, 0f, R) };
		for (int i = 0; i < 4; i++) {
			Vector3 diagonal = new Vector3(corners[i].x > 0f ? 1f : -1f, 0f, corners[i].z > zc ? 1f : -1f).normalized;
			Quaternion across = Along(Vector3.Cross(Vector3.up, diagonal));
			Wall(walls, "OuterCorner" + i, corners[i] + diagonal * (outer + 0.5f), new Vector3(32f, WALL_HEIGHT, 1f)).rotation = across;
			Wall(walls, "InnerCorner" + i, corners[i], new Vector3(32f, WALL_HEIGHT, 32f)).rotation = across;
		}
		GameObject ground = Scenes.Make("Ground", null, new Vector3(0f, -0.5f, zc));
		Scenes.Box(ground, new Vector3(2f * ox + 40f, 1f, 2f * oz + 40f), false, LayerMask.NameToLayer("Terrain"));

		// The grid behind the start line, the reverse grid beyond it (facing back).
		Transform grid = Grid("Grid", -1f, cars, ghostMaterials, ghostMeshes, ghost);
		Transform reverseGrid = Grid("ReverseGrid", 1f, cars, ghostMaterials, ghostMeshes, ghost);

		// Waypoints, sorted by name: from just past the reverse grid round to just before the grid.
		Transform waypoints = Scenes.Make("Waypoints", null).transform;
		float length = 4f * A + 4f * B + 2f * (float)Math.PI * R, run = length - 2f * CLEAR_OF_GRID;
		int count = (int)Math.Round(run / WP_SPACING) + 1;
		for (int k = 0; k < count; k++) {
			Vector3 dir;
			Vector3 p = Centre(CLEAR_OF_GRID + run * k / (count - 1), out dir);
			GameObject wp = Scenes.Make("wp" + k.ToString("00"), waypoints, p + Vector3.up * RIDE);
			wp.transform.rotation = Along(dir);
			wp.tag = "wp";
			Scenes.Box(wp, new Vector3(2f, 4f, ROAD + 4f), true, 0);
			wp.AddComponent<WaypointScript>();
		}

		// The track's root, on the start line.
		GameObject root = Scenes.Make(track.ToString(), null, new Vector3(0f, RIDE, 0f));
		Scenes.Box(root, new Vector3(1f, 4f, ROAD + 4f), true, 0);
		TrackScript ts = root.AddComponent<TrackScript>();
		ts.currentTrack = track;
		ts.obstaclePrefabs = obstacles;
		StartScript ss = root.AddComponent<StartScript>();
		ss.powerupPrefab = powerup;
		ss.switcherEffectPrefab = switcher;
		ss.elbowsEffectPrefab = elbows;
		ss.gameOverAdGO = ad;
		ss.mainHud = mainHud;
		ss.minimapCamera = minimap;
		ss.skidmarks = skidmarks.transform;
		ss.finishAudio = Scenes.Sound(Scenes.Make("FinishAudio", root.transform), Scenes.Clip("finish"));
		ss.countdownAudio = Scenes.Sound(Scenes.Make("CountdownAudio", root.transform), Scenes.Clip("countdown"));
		ss.commenceAudio = Scenes.Sound(Scenes.Make("CommenceAudio", root.transform), Scenes.Clip("commence"));
		ss.timewarpRunningClip = Scenes.Clip("timewarp");
		ss.grid = grid;
		ss.reverseGrid = reverseGrid;
		ss.lowerCamera = lower.transform;
		ss.upperCamera = upper.transform;
		ss.lowerMinimapCamera = lowerMinimap.transform;
		ss.upperMinimapCamera = upperMinimap.transform;
		ss.lowerHudTransform = lowerHud;
		ss.upperHudTransform = upperHud;
		Scenes.Label(null, "FpsText", 0.02f, 0.17f, "", 16).gameObject.AddComponent<FpsScript>();	// the frame rate and the keys
	}

	/// <summary>The centreline at distance s from the start line: straights of A, 2B, 2A, 2B and A with left quarter turns between.</summary>
	static Vector3 Centre(float s, out Vector3 dir)
	{
		float[] straights = { A, 2f * B, 2f * A, 2f * B, A };
		float turn = (float)Math.PI * R / 2f, phi = 0f;
		Vector3 p = Vector3.zero;
		for (int i = 0; i < 9 && s > 0f; i++) {
			float d = Math.Min(s, i % 2 == 0 ? straights[i / 2] : turn);
			if (i % 2 == 0) {
				p += Heading(phi) * d;
			} else {
				Vector3 c = p + new Vector3(-Mathf.Sin(phi), 0f, Mathf.Cos(phi)) * R;
				phi += d / R;
				p = c + new Vector3(Mathf.Sin(phi), 0f, -Mathf.Cos(phi)) * R;
			}
			s -= d;
		}
		dir = Heading(phi);
		return p;
	}

	static Vector3 Heading(float phi) { return new Vector3(Mathf.Cos(phi), 0f, Mathf.Sin(phi)); }

	/// <summary>Upright, its x axis along the direction.</summary>
	static Quaternion Along(Vector3 dir) { return Quaternion.LookRotation(Vector3.Cross(dir, Vector3.up), Vector3.up); }

	static Transform Wall(Transform parent, string name, Vector3 foot, Vector3 size)
	{
		GameObject wall = Scenes.Make(name, parent, foot + Vector3.up * (size.y / 2f));
		Scenes.Box(wall, size, false, Scenes.COLLISIONS);
		return wall.transform;
	}

	/// <summary>A grid of "pos" slots in two rows, on the side of the line given by the sign, facing the line.</summary>
	static Transform Grid(string name, float side, GameObject[] cars, Material[] ghostMaterials, Mesh[] ghostMeshes, GameObject ghost)
	{
		GameObject go = Scenes.Make(name, null);
		GridScript gs = go.AddComponent<GridScript>();
		gs.carBrandPrefabs = cars;
		gs.ghostCarPrefab = ghost;
		gs.ghostMaterials = ghostMaterials;
		gs.ghostMeshes = ghostMeshes;
		for (int i = 0; i < GRID_SLOTS; i++) {
			float lane = (i % 2 == 0 ? 2.5f : -2.5f) * side;
			GameObject pos = Scenes.Make("pos" + i, go.transform, new Vector3(side * (4f + 2.5f * i), RIDE, lane));
			pos.transform.localRotation = side < 0f ? Quaternion.identity : Quaternion.Euler(0f, 180f, 0f);
			pos.tag = "pos";
		}
		return go.transform;
	}

	/// <summary>The tournament overview's flight: high over the corners, down to the grid.</summary>
	static GameObject OverviewPath(float zc)
	{
		GameObject path = Scenes.Make("OverviewPath", null);
		Vector3 centre = new Vector3(0f, 0f, zc);
		Vector3[] at = {
			new Vector3(-A - 10f, 25f, -15f), new Vector3(A + 10f, 25f, -15f), new Vector3(A + 10f, 25f, 2f * zc + 15f),
			new Vector3(-A - 10f, 25f, 2f * zc + 15f), new Vector3(-22f, 8f, 0f)
		};
		for (int i = 0; i < at.Length; i++) {
			Transform node = Scenes.Make("Node" + i, path.transform, at[i]).transform;
			node.rotation = Quaternion.LookRotation((i < at.Length - 1 ? centre : Vector3.zero) - at[i]);
		}
		return path;
	}

	/// <summary>
	/// A HUD: the texts MainHud finds by name, its buttons (screen images anchored where MainHud
	/// places them) and its sections. Split-screen HUDs prefix their buttons' names.
	/// </summary>
	static Transform Hud(string name, bool split, string prefix)
	{
		GameObject go = Scenes.Make(name, null);
		MainHud hud = split ? go.AddComponent<SplitScreenHud>() : go.AddComponent<MainHud>();
		Transform root = go.transform;
		Transform timers = Scenes.Make("Timers", root).transform;
		Transform ranking = Scenes.Make("Ranking", root).transform;
		Transform steering = Scenes.Make("Steering", root).transform;
		hud.timersSection = timers.gameObject;
		hud.rankingSection = ranking.gameObject;
		hud.steeringSection = steering.gameObject;

		Scenes.Label(root, "CountdownLabelText", 0.3f, 0.7f, "Get ready!", 32);
		Scenes.Label(root, "CountdownText", 0.47f, 0.62f, "3", 64);
		Scenes.Label(root, "PowerupCollectionText", 0.15f, 0.5f, "", 24);
		Scenes.Label(timers, "LapLabelText", 0.02f, 0.98f, "Lap", 24);
		Scenes.Label(timers, "LapText", 0.02f, 0.98f, "", 24);
		Scenes.Label(timers, "StandingLabelText", 0.02f, 0.93f, "Pos", 24);
		Scenes.Label(timers, "StandingText", 0.02f, 0.93f, "", 24);
		Scenes.Label(timers, "TimerText", 0.62f, 0.98f, "", 32);
		Scenes.Label(timers, "DeltaText", 0.62f, 0.9f, "", 24);
		Scenes.Label(timers, "GhostText", 0.3f, 0.88f, "", 24);
		Scenes.Label(ranking, "RankingTopText", 0.1f, 0.85f, "", 28);
		Scenes.Label(ranking, "RankingPosText", 0.1f, 0.78f, "", 20);
		Scenes.Label(ranking, "RankingTimeText", 0.62f, 0.78f, "", 20);
		Scenes.Label(ranking, "RankingPtsText", 0.85f, 0.78f, "", 20);
		Scenes.Label(ranking, "RankingBottomText", 0.1f, 0.3f, "", 20);

		hud.leftButton = Scenes.Image(steering, prefix + "LeftButton", 0f, 0f, buttonArt[0]);
		hud.rightButton = Scenes.Image(steering, prefix + "RightButton", 1f, 0f, buttonArt[1]);
		hud.downButton = Scenes.Image(steering, prefix + "DownButton", 0.5f, 0f, buttonArt[2]);
		hud.fireButton = Scenes.Image(steering, prefix + "FireButton", 1f, 0f, buttonArt[3]);
		hud.reflipButton = Scenes.Image(steering, prefix + "ReflipButton", 0f, 0f, buttonArt[4]);
		hud.altDownButton = Scenes.Image(steering, prefix + "AltDownButton", 0.5f, 0f, buttonArt[5]);
		hud.altDownLeftButton = Scenes.Image(steering, prefix + "AltDownLeftButton", 0f, 0f, buttonArt[6]);
		hud.altDownRightButton = Scenes.Image(steering, prefix + "AltDownRightButton", 1f, 0f, buttonArt[7]);
		hud.pauseButton = Scenes.Image(root, prefix + "PauseButton", 0f, 0f, buttonArt[8]);
		hud.inGameButton = Scenes.Image(root, prefix + "InGameMenu", 0.5f, 0f, buttonArt[9]);
		hud.bigInGameButton = Scenes.Image(root, prefix + "BigInGameMenu", 0.5f, 0f, buttonArt[10]);

		hud.elbowsIcon = Scenes.Tex("elbows_icon");
		hud.switcherIcon = Scenes.Tex("switcher_icon");
		hud.jetIcon = Scenes.Tex("jet_icon");
		hud.timeWarpIcon = Scenes.Tex("timewarp_icon");
		hud.regularFont = Scenes.FontOf("regular");
		hud.smallFont = Scenes.FontOf("small");
		hud.smallTimerFont = Scenes.FontOf("small_timer");
		hud.bigLabelFont = Scenes.FontOf("big_label");
		hud.bigTimerFont = Scenes.FontOf("big_timer");
		hud.bigBoldFont = Scenes.FontOf("big_bold");
		return root;
	}

	/// <summary>
	/// A car of the brand: its body (x forward, y to the right, z up, as the grid turns it upright),
	/// wheels, minimap pointer, labels and sounds, and the scripts that drive it.
	/// </summary>
	static GameObject CarPrefab(CarBrand brand)
	{
		GameObject car = Scenes.Make(brand.ToString(), null);
		car.AddComponent<Rigidbody>().mass = Car.MASS[(int)brand];
		// The body stands 1 m from just above the wheel bottoms, so the rays that the AI, elbows
		// and the wall helper cast 0.3 m above a car's centre meet the other cars.
		Scenes.Box(car, new Vector3(2f, 1f, 1f), false, Scenes.CAR).center = new Vector3(0f, 0f, 0.25f);
		CarScript cs = car.AddComponent<CarScript>();
		cs.frontWheels = new Transform[] { Wheel(car, "WheelFL", 0.6f, -0.45f), Wheel(car, "WheelFR", 0.6f, 0.45f) };
		cs.rearWheels = new Transform[] { Wheel(car, "WheelRL", -0.6f, -0.45f), Wheel(car, "WheelRR", -0.6f, 0.45f) };
		GameObject pointer = Scenes.Make("MinimapPointer", car.transform, new Vector3(0f, 0f, 1f));
		Scenes.Shape(pointer, pointerMaterial);
		cs.minimapPointer = pointer.transform;
		cs.skidAudio = Scenes.Sound(Scenes.Make("SkidAudio", car.transform), null);
		cs.engineStartAudio = Scenes.Sound(Scenes.Make("EngineStartAudio", car.transform), Scenes.Clip("engine_start"));
		car.AddComponent<AiScript>();

		CarLabelScript labs = car.AddComponent<CarLabelScript>();
		labs.label = Scenes.Label(car.transform, "Label", 0f, 0f, "", 16);
		labs.background = Scenes.Image(car.transform, "LabelBackground", 0f, 0f, Scenes.Tex("label_background")).GetComponent<GUITexture>();
		// The lower half's camera is rolled the other way round, so its labels are turned over.
		labs.upperLabel = Scenes.Text(car.transform, "UpperLabel", 0f, 0f, "");
		labs.upperLabelBack = Scenes.Make("UpperLabelBack", car.transform).transform;
		Scenes.Shape(labs.upperLabelBack.gameObject, Scenes.Mat("label_back"));
		labs.lowerLabel = Scenes.Text(car.transform, "LowerLabel", 0f, 0f, "");
		labs.lowerLabel.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
		labs.lowerLabelBack = Scenes.Make("LowerLabelBack", car.transform).transform;
		labs.lowerLabelBack.localRotation = labs.lowerLabel.transform.localRotation;
		Scenes.Shape(labs.lowerLabelBack.gameObject, Scenes.Mat("label_back"));
		labs.upperLabel.gameObject.layer = labs.upperLabelBack.gameObject.layer = Scenes.UPPER_LABELS;
		labs.lowerLabel.gameObject.layer = labs.lowerLabelBack.gameObject.layer = Scenes.LOWER_LABELS;

		ColDetect cd = car.AddComponent<ColDetect>();
		cd.collCollAudio = Scenes.Sound(Scenes.Make("WallHitAudio", car.transform), Scenes.Clip("wall_hit"));
		cd.collCarAudio = Scenes.Sound(Scenes.Make("CarHitAudio", car.transform), Scenes.Clip("car_hit"));
		car.AddComponent<EngineSound>().FAudio = Scenes.Sound(Scenes.Make("EngineAudio", car.transform), Scenes.Clip("engine_" + brand));
		car.AddComponent<FastCollisions>();
		return EngineHost.MakePrefab(car);
	}

	static Transform Wheel(GameObject car, string name, float x, float y)
	{
		GameObject wheel = Scenes.Make(name, car.transform, new Vector3(x, y, -0.15f));
		// The wheel's own frame: z along the car's driving direction (its x), y up (its z).
		wheel.transform.localRotation = Quaternion.LookRotation(Vector3.right, Vector3.forward);
		wheel.AddComponent<WheelCollider>();
		return wheel.transform;
	}

	/// <summary>
	/// An obstacle: its sound on the root, its body (on the Obstacle layer) standing on the ground
	/// below the waypoint, a body that cars push away (the AI drives round only "heavy" ones).
	/// </summary>
	static GameObject Obstacle(string name, Vector3 size, float mass, bool heavy)
	{
		GameObject obstacle = Scenes.Make(name, null);
		Scenes.Sound(obstacle, Scenes.Clip(name.ToLower() + "_hit"));
		GameObject body = Scenes.Make(name + "Body", obstacle.transform, new Vector3(0f, size.y / 2f - RIDE, 0f));
		Scenes.Box(body, size, false, Scenes.OBSTACLE);
		Scenes.Shape(body, Scenes.Mat(name.ToLower()));
		Rigidbody rb = body.AddComponent<Rigidbody>();
		rb.mass = mass;
		rb.drag = 2f;
		if (heavy) body.tag = "heavy";
		return EngineHost.MakePrefab(obstacle);
	}
}
