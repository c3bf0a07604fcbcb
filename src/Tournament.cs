using System;
using UnityEngine;

/// <summary>
/// A tournament of PHASES races: the player and MAX_OPP_NUMBER AI drivers score points by rank, and
/// each phase's grid takes the top PHASE_CARS[phase] drivers of the standing. phase counts the
/// races already run. Saved under "All.Tournament" as ToString writes it.
/// </summary>
public class Tournament
{
	public class Result
	{
		public int points;
		public float time;
	}

	public const int PHASES = 5;
	public const int LAPS_NO = 3;
	public static int[] PHASE_CARS = { 6, 5, 4, 3, 2 };
	public static Track[] TOUR_TRACKS = { Track.Track1, Track.Track2, Track.Track3, Track.Track4, Track.Track5 };
	/// <summary>
	/// Points by zero-based rank, one per grid slot; every rank scores, so a driver who races stays
	/// ahead of one who was left out.
	/// </summary>
	public static int[] SCORING = { 10, 6, 4, 3, 2, 1 };

	public int phase;
	public int playerNumber;
	public Driver[] drivers;
	public Result[] results;
	public bool playerUsedPowerup;

	public Tournament (CurrentConfig cc)
	{
		int n = CurrentConfig.MAX_OPP_NUMBER + 1;
		drivers = new Driver[n];
		results = new Result[n];
		playerNumber = UnityEngine.Random.Range (0, n);
		Driver.shuffleNames ();
		
		for (int i = 0; i < n; i++) {
			drivers [i] = new Driver (i, i != playerNumber, cc, false);
			results [i] = new Result ();
		}
	}

	/// <summary>
	/// Sections joined by '#': phase, player number, powerup used, then per driver its points, its
	/// time and its Driver part, joined by '|'.
	/// </summary>
	public Tournament (string saved)
	{
		string[] s = saved.Split ('#');
		phase = Int32.Parse (s [0]);
		playerNumber = Int32.Parse (s [1]);
		playerUsedPowerup = s [2] == "T";
		int n = s.Length - 3;
		drivers = new Driver[n];
		results = new Result[n];
		
		for (int i = 0; i < n; i++) {
			string[] r = s [i + 3].Split (new char[] { '|' }, 3);
			drivers [i] = new Driver (r [2], i);
			results [i] = new Result ();
			results [i].points = Int32.Parse (r [0]);
			results [i].time = float.Parse (r [1]);
		}
	}

	public override string ToString ()
	{
		string toSave = phase + "#" + playerNumber + "#" + (playerUsedPowerup ? "T" : "F");
		
		for (int i = 0; i < drivers.Length; i++) {
			toSave += "#" + results [i].points + "|" + results [i].time + "|" + drivers [i];
		}
		
		return toSave;
	}

	/// <summary>
	/// Driver indexes from the leader down: more points first, then less total time; ties keep
	/// the drivers' order.
	/// </summary>
	public int[] DriverStanding ()
	{
		int[] standing = new int[drivers.Length];
		
		for (int i = 0; i < standing.Length; i++) {
			int d = i;
			
			for (; d > 0 && Ahead (i, standing [d - 1]); d--) {
				standing [d] = standing [d - 1];
			}
			
			standing [d] = i;
		}
		
		return standing;
	}

	private bool Ahead (int a, int b)
	{
		return results [a].points > results [b].points
			|| results [a].points == results [b].points && results [a].time < results [b].time;
	}

	/// <summary>
	/// Whether the player is among the cars of the next phase; false once every phase is run.
	/// </summary>
	public bool PlayerQualified ()
	{
		return phase < PHASES && Array.IndexOf (DriverStanding (), playerNumber) < PHASE_CARS [phase];
	}

	public bool PlayerWon ()
	{
		return phase == PHASES && DriverStanding () [0] == playerNumber;
	}

	/// <summary>
	/// Adds the points of a zero-based rank and the race time to the named driver.
	/// </summary>
	public void UpdateResult (string name, int rank, float time)
	{
		Result r = results [IndexOf (name)];
		r.points += SCORING [rank];
		r.time += time;
	}

	public int GetPoints (string name)
	{
		return results [IndexOf (name)].points;
	}

	private int IndexOf (string name)
	{
		for (int i = 0; i < drivers.Length; i++) {
			if (drivers [i].name == name) {
				return i;
			}
		}
		
		return -1;
	}
}
