using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Time trial ghost. With record set (on the player's car) it samples the car's pose from the
/// start signal until the car finishes; with play set (on the ghost car) it replays playTrack from
/// the start signal. A recording is "x,y,z,ex,ey,ez" (position, Euler angles) samples joined by
/// ';', one every STEPS_PER_SAMPLE physics steps.
/// </summary>
public class GhostScript : MonoBehaviour {
	private const int STEPS_PER_SAMPLE = 5;				//A sample every 0.1 s of game time
	private const int MAX_SAMPLES = 3000;				//Room for five minutes of racing

	[HideInInspector] public bool record;
	[HideInInspector] public bool play;
	[HideInInspector] public string playTrack;

	private CarScript cs;								//The car recorded, or the player's car the ghost races
	private Vector3[] positions = new Vector3[MAX_SAMPLES];
	private Quaternion[] rotations = new Quaternion[MAX_SAMPLES];
	private int samples;
	private bool overflow;								//The run did not fit
	private int step = -1;								//Physics steps since the start signal

	private void Start() {
		if (record) {
			cs = GetComponent(typeof(CarScript)) as CarScript;
		}
		else if (play) {
			cs = (FindObjectOfType(typeof(StartScript)) as StartScript).gs.playerCarScript;
			Parse(playTrack);
		}
	}

	private void FixedUpdate() {
		// Both start with the player's car being engaged at the signal.
		if (!cs || (step < 0 && cs.disengaged)) return;
		step++;
		if (record) {
			// FinishRacing clears activeWp: the run is over.
			if (!cs.activeWp || step % STEPS_PER_SAMPLE != 0) return;
			if (samples == MAX_SAMPLES) {
				overflow = true;
				return;
			}
			positions[samples] = transform.position;
			rotations[samples] = transform.rotation;
			samples++;
		}
		else {
			int i = step / STEPS_PER_SAMPLE;
			float f = (float)(step % STEPS_PER_SAMPLE) / STEPS_PER_SAMPLE;
			// Past the end the ghost stays at its last pose.
			if (i >= samples - 1) {
				i = samples - 2;
				f = 1f;
			}
			if (i < 0) return;
			transform.position = Vector3.Lerp(positions[i], positions[i + 1], f);
			transform.rotation = Quaternion.Slerp(rotations[i], rotations[i + 1], f);
		}
	}

	/// <summary>True when the whole run fitted in the recording.</summary>
	public bool Recorded() {
		return samples > 0 && !overflow;
	}

	/// <summary>Saves the run as the personal ghost and hands it to the player's input for sending.</summary>
	public void ConcurrectSerialize(CurrentConfig cc, float time) {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < samples; i++) {
			Vector3 p = positions[i];
			Vector3 e = rotations[i].eulerAngles;
			if (i > 0) sb.Append(';');
			sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.##},{1:0.##},{2:0.##},{3:0.#},{4:0.#},{5:0.#}", p.x, p.y, p.z, e.x, e.y, e.z));
		}
		string recording = sb.ToString();
		cc.SaveGhost(time, recording);
		// A restart loads the cached ghost without reading the prefs, so the cache gets the new one.
		if (!cc.remoteGhost) cc.aGhost = recording;
		cs.ins.SetupGhostForSave(recording, time);
	}

	private void Parse(string track) {
		if (string.IsNullOrEmpty(track)) return;
		foreach (string sample in track.Split(';')) {
			if (samples == MAX_SAMPLES) return;
			string[] v = sample.Split(',');
			float[] f = new float[6];
			for (int k = 0; k < 6; k++) f[k] = float.Parse(v[k], CultureInfo.InvariantCulture);
			positions[samples] = new Vector3(f[0], f[1], f[2]);
			rotations[samples] = Quaternion.Euler(f[3], f[4], f[5]);
			samples++;
		}
	}
}
