using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Lays powerups on the track during a race: from the start signal, every SPAWN_INTERVAL seconds
/// one at a random waypoint without one, while fewer than MAX_POWERUPS lie on the track.
/// </summary>
public class PowerupManager {
	private const float SPAWN_INTERVAL = 5f;
	private const int MAX_POWERUPS = 3;
	private StartScript ss;
	private GameObject[] wps;
	private GameObject[] powerups;						//The powerup lying at each waypoint

	public PowerupManager(StartScript sS, GameObject[] waypoints) {
		ss = sS;
		wps = waypoints;
		powerups = new GameObject[wps.Length];
	}

	public void RaceStarted() {
		// StartScript.SpawnPowerup calls SpawnPowerup; the first comes after the 3 s countdown.
		ss.InvokeRepeating("SpawnPowerup", 3f, SPAWN_INTERVAL);
	}

	public void SpawnPowerup() {
		int onTrack = 0;
		// A collected powerup is destroyed and reads as null.
		foreach (GameObject p in powerups) if (p) onTrack++;
		int i = Random.Range(0, wps.Length);
		if (onTrack >= MAX_POWERUPS || powerups[i]) return;
		powerups[i] = (GameObject)Object.Instantiate(ss.powerupPrefab, wps[i].transform.position, wps[i].transform.rotation);
	}
}

/// <summary>
/// On powerupPrefab, a trigger. A racing car without a powerup gets a random one; a held TimeWarp
/// not yet fired is swapped for one of the others; any other held powerup stays, and the pickup
/// too.
/// </summary>
public class PowerupPickup : MonoBehaviour {
	/// <summary>The component of each PowerupType, indexed by the enum.</summary>
	private static Type[] POWERUP_CLASSES = { null, typeof(ElbowsPowerup), typeof(SwitcherPowerup), typeof(JetPowerup), typeof(TimeWarpPowerup) };

	private void OnTriggerEnter(Collider other) {
		CarScript cs = other.transform.GetComponent(typeof(CarScript)) as CarScript;
		if (!cs || !cs.activeWp) return;

		if (cs.powerup == PowerupType.None) {
			Give(cs, (PowerupType)Random.Range(1, 5));
		}
		else if (cs.powerup == PowerupType.TimeWarp && !cs.timewarpOn) {
			MonoBehaviour warp = (MonoBehaviour)cs.GetComponent(typeof(TimeWarpPowerup));
			warp.enabled = false;	// gone only at the frame's end: it must not fire before then
			Destroy(warp);
			Give(cs, (PowerupType)Random.Range(1, 4));
			if (!cs.isAI) cs.myHud.TimewarpReplaced(cs.powerup);
		}
		else if (!cs.isAI) {
			cs.myHud.PowerupCantReplace(cs.powerup);
		}
	}

	private void Give(CarScript cs, PowerupType type) {
		cs.gameObject.AddComponent(POWERUP_CLASSES[(int)type]);
		cs.powerup = type;
		if (!cs.isAI) cs.myHud.PowerupCollected(type);
		Destroy(gameObject);
	}
}
