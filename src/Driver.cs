using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Who drives a car: a player, or an AI whose skills come from the difficulty. Tournament drivers
/// are kept between races and saved with ToString.
/// </summary>
public class Driver
{
	public static Color playerMinimapColor = Color.white;
	public static Color ghostColor = new Color(1f, 1f, 1f, 0.5f);

	/// <summary>One colour per grid number, for the car's label and minimap pointer.</summary>
	private static Color[] COLORS = {
		new Color(1f, 0.2f, 0.2f, 1f), new Color(0.2f, 0.4f, 1f, 1f), new Color(0.2f, 0.9f, 0.2f, 1f),
		new Color(1f, 0.9f, 0.1f, 1f), new Color(1f, 0.3f, 1f, 1f), new Color(0.2f, 1f, 1f, 1f)
	};
	/// <summary>AI names, taken by grid number; shuffled before each quick race and tournament.</summary>
	private static string[] NAMES = { "Ace", "Blaze", "Dusty", "Flash", "Nitro", "Rusty", "Sparky", "Turbo" };

	// Indexed by (int)Difficulty: Easy, Medium, Hard. Reflexes are physics ticks (AiScript).
	private static float[] TURNING_SKILL = { 0.7f, 0.85f, 0.95f };
	private static int[] TURNING_REFLEXES = { 8, 5, 2 };
	private static int[] START_REFLEXES = { 30, 15, 5 };
	private static float[] DRIVING_SKILL = { 0.9f, 0.5f, 0.2f };

	public string name;
	public Color color;
	public Car car;
	public bool isAI;
	public float turningSkill;		// share of the AI's steering cap
	public int turningReflexes;		// ticks from a waypoint pass to the next target
	public int startReflexes;		// ticks from the start signal to driving off
	public float drivingSkill;		// spread of the AI's aim around each target

	public static void shuffleNames ()
	{
		for (int i = NAMES.Length - 1; i > 0; i--) {
			int j = Random.Range (0, i + 1);
			string n = NAMES [i];
			NAMES [i] = NAMES [j];
			NAMES [j] = n;
		}
	}

	/// <summary>
	/// A player drives the chosen brand; an AI gets a random car, weaker on Easy.
	/// </summary>
	public Driver (int number, bool isAI, CurrentConfig cc, bool secondPlayer)
	{
		this.isAI = isAI;
		color = COLORS [number];
		
		if (isAI) {
			name = NAMES [number];
			car = new Car ();
			
			if (cc.difficulty == Difficulty.Easy) {
				car.maxThrottle -= Car.EASY_AI_CAR_WEAKER_MOD;
			}
			
			int d = (int)cc.difficulty;
			turningSkill = TURNING_SKILL [d] + Random.value * 0.05f;
			turningReflexes = TURNING_REFLEXES [d] + Random.Range (0, 3);
			startReflexes = START_REFLEXES [d] + Random.Range (0, 10);
			drivingSkill = DRIVING_SKILL [d] * (0.8f + Random.value * 0.4f);
		} else {
			name = secondPlayer ? "Player 2" : cc.userName;
			car = new Car (cc.car, 1f);
		}
	}

	/// <summary>
	/// Reads what ToString wrote; number gives the colour back.
	/// </summary>
	public Driver (string saved, int number)
	{
		string[] f = saved.Split ('|');
		name = f [0];
		isAI = f [1] == "T";
		string[] c = f [2].Split (';');
		car = new Car ((CarBrand)Int32.Parse (c [0]), float.Parse (c [1]));
		turningSkill = float.Parse (f [3]);
		turningReflexes = Int32.Parse (f [4]);
		startReflexes = Int32.Parse (f [5]);
		drivingSkill = float.Parse (f [6]);
		color = COLORS [number];
	}

	/// <summary>
	/// Fields joined by '|', the car's part as Car.ToString writes it.
	/// </summary>
	public override string ToString ()
	{
		return name + "|" + (isAI ? "T" : "F") + "|" + car + "|" + turningSkill + "|" + turningReflexes
			+ "|" + startReflexes + "|" + drivingSkill;
	}
}
