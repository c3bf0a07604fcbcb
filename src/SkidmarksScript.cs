using UnityEngine;

/// <summary>
/// The track's skid marks, in a fixed ring: once it is full each new mark takes the oldest one's
/// place. Each mark continues the mark its wheel made before (-1 starts a new strip).
/// </summary>
public class SkidmarksScript : MonoBehaviour {
	private const int MAX_MARKS = 512;
	public AudioClip[] skidClips;						//Tyre squeal, one picked per car

	private Vector3[] positions = new Vector3[MAX_MARKS];
	private float[] intensities = new float[MAX_MARKS];
	private int[] previous = new int[MAX_MARKS];		//The mark each one continues
	private int next;									//The ring's next (oldest) slot

	/// <summary>Returns the new mark's index, or -1 when the intensity leaves no mark.</summary>
	public int AddSkidMark(Vector3 position, float intensity, int lastIndex) {
		if (intensity <= 0f) return -1;
		int i = next;
		next = (next + 1) % MAX_MARKS;
		positions[i] = position;
		intensities[i] = Mathf.Clamp01(intensity);
		previous[i] = lastIndex;
		return i;
	}
}
