using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the main camera: the track overview before a tournament race. The camera flies through
/// SplineRoot's children in name order, showing OverviewText, then the race gets ready.
/// </summary>
public class SplineController : MonoBehaviour {
	public GameObject SplineRoot;						//Its children are the path's nodes
	public GameObject OverviewText;						//Shown during the flight
	private StartScript ss;
	private SplineInterpolator interpolator;

	private static int NodeCompare(Transform n1, Transform n2) { return(n1.name.CompareTo(n2.name)); }

	public void FollowSpline(StartScript sS) {
		ss = sS;
		if (OverviewText != null) OverviewText.SetActiveRecursively(true);

		List<Transform> nodes = new List<Transform>();
		foreach (Transform node in SplineRoot.transform) nodes.Add(node);
		nodes.Sort(NodeCompare);

		interpolator = GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;
		if (!interpolator) interpolator = gameObject.AddComponent(typeof(SplineInterpolator)) as SplineInterpolator;
		interpolator.StartInterpolation(nodes.ToArray());
	}

	private void Update() {
		// ReadyForRace turns this off, so it comes once; a touch that skips the overview comes first.
		if (interpolator && interpolator.finished) ss.ReadyForRace();
	}
}

/// <summary>
/// Moves its object along a Catmull-Rom curve through the nodes' positions, turning from each
/// node's rotation to the next, SECONDS_PER_NODE from node to node.
/// </summary>
public class SplineInterpolator : MonoBehaviour {
	private const float SECONDS_PER_NODE = 2f;
	private Transform[] nodes;
	private float t;									//Nodes passed, with the share of the next
	[HideInInspector] public bool finished;

	public void StartInterpolation(Transform[] path) {
		nodes = path;
		t = 0f;
		finished = false;
		enabled = true;
	}

	private void Update() {
		if (nodes == null || finished) return;
		int last = nodes.Length - 1;
		t += Time.deltaTime / SECONDS_PER_NODE;
		if (t >= last) {
			t = last;
			finished = true;
		}
		if (last < 1) return;
		// Segment i runs from node i to node i + 1; the end nodes stand in for missing neighbours.
		int i = (int)t < last ? (int)t : last - 1;
		float f = t - i;
		Vector3 p0 = nodes[i > 0 ? i - 1 : 0].position;
		Vector3 p1 = nodes[i].position;
		Vector3 p2 = nodes[i + 1].position;
		Vector3 p3 = nodes[i + 2 <= last ? i + 2 : last].position;
		transform.position = 0.5f * ((2f * p1) + (p2 - p0) * f + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (f * f) + (3f * p1 - p0 - 3f * p2 + p3) * (f * f * f));
		transform.rotation = Quaternion.Slerp(nodes[i].rotation, nodes[i + 1].rotation, f);
	}
}
