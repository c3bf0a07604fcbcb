using UnityEngine;

/// <summary>
/// On the track's root beside StartScript: which track the scene holds and its obstacles. The
/// per-track tables are indexed by (int)Track.
/// </summary>
public class TrackScript : MonoBehaviour {
	public Track currentTrack;
	public GameObject[] obstaclePrefabs;

	/// <summary>
	/// Sideways tyre stiffness driving straight (low) and sliding (high), scaled by the car's grip
	/// in CarScript; the later tracks are slipperier.
	/// </summary>
	public static float[] LOW_TIRE_STIFF = { 1.0f, 1.0f, 0.9f, 0.9f, 0.8f, 0.8f };
	public static float[] HIGH_TIRE_STIFF = { 1.5f, 1.5f, 1.4f, 1.4f, 1.3f, 1.3f };
	public static Achievement[] WIN_ACHIEVEMENT = {
		Achievement.win_track1, Achievement.win_track2, Achievement.win_track3,
		Achievement.win_track4, Achievement.win_track5, Achievement.win_track6
	};

	/// <summary>
	/// The track's scene name, for example "track1".
	/// </summary>
	public static string getTrackName(Track track) {
		return track.ToString().ToLower();
	}

	/// <summary>
	/// The last track stays locked until the tournament is won.
	/// </summary>
	public static bool isLocked(CurrentConfig cc) {
		return cc.track == Track.Track6 && !cc.achievements.isUnlocked(Achievement.win_tournament);
	}

	/// <summary>
	/// The first two tracks are available in every build type.
	/// </summary>
	public static bool isAvailable(CurrentConfig cc) {
		return cc.track == Track.Track1 || cc.track == Track.Track2 || CurrentConfig.BUILD_TYPE == BuildType.Full;
	}
}
