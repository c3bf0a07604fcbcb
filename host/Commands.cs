// The host: plays the engine's and the phone's part. It sets the project's settings, builds the
// scenes (Scenes.Build) and turns a person's commands into touches, keys, axes, tilt and frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Commands
{
	public const string FIRST_SCENE = "main_menu_new03";
	static bool driving;
	/// <summary>A GUITexture's colour that leaves its texture as it is.</summary>
	static readonly Color PLAIN_IMAGE = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	/// <summary>Each steered car's finger: the side it holds (0 left, 1 right) and its id.</summary>
	static readonly Dictionary<CarScript, (int side, int id)> steeringFinger = new Dictionary<CarScript, (int side, int id)>();

	/// <summary>The project's settings: layer names, the screen, the scenes.</summary>
	public static void ProjectSettings()
	{
		string[] layers = EngineHost.LayerNames;
		layers[0] = "Default"; layers[8] = "Car"; layers[9] = "Collisions"; layers[10] = "Terrain";
		layers[12] = "Menu"; layers[13] = "UpperLabels"; layers[14] = "LowerLabels"; layers[15] = "Obstacle";
		EngineHost.SetScreen(480, 800);
		EngineHost.SceneBuilder = Scenes.Build;
	}

	/// <summary>The project's settings and the first scene, with the prefs file.</summary>
	public static void Start(string prefsPath)
	{
		EngineHost.Reset();
		ProjectSettings();
		EngineHost.PrefsPath = prefsPath;
		driving = false;
		steeringFinger.Clear();
		EngineHost.LoadScene(FIRST_SCENE);
		Frame();
	}

	/// <summary>Runs one command line; false once the program should end.</summary>
	public static bool Execute(string line, TextWriter output)
	{
		string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		switch (w[0]) {
		case "tap":
		case "hold":
			float seconds = w[0] == "hold" ? Number(w[2]) : 0f;
			int at = w[0] == "hold" ? 3 : 2;
			Vector2? point = PointOf(w[1], w.Length > at + 1 ? Number(w[at]) : 0.5f, w.Length > at + 1 ? Number(w[at + 1]) : 0.5f);
			if (point == null) output.WriteLine("no " + w[1] + " on the screen");
			else Touch(new[] { point.Value }, seconds);
			break;
		case "tapat": Touch(new[] { new Vector2(Number(w[1]), Number(w[2])) }, 0f); break;
		case "fingers":
			Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
			Touch(Enumerable.Repeat(centre, int.Parse(w[1])).ToArray(), 0f);
			break;
		case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Frame(); break;
		case "axis": EngineHost.SetAxis(w[1], Number(w[2])); break;
		case "tilt": EngineHost.SetAcceleration(new Vector3(Number(w[1]), Number(w[2]), -1f)); break;
		case "drive": driving = true; break;
		case "wait": Run(Number(w[1]), null); break;
		case "until":
			string text = string.Join(" ", w.Skip(1).Take(w.Length - 2));
			if (!Run(Number(w[w.Length - 1]), text)) output.WriteLine("\"" + text + "\" did not show");
			break;
		case "screen": ShowScreen(output); break;
		case "prefs":
			foreach (KeyValuePair<string, object> p in EngineHost.Prefs.OrderBy(p => p.Key, StringComparer.Ordinal))
				if (w.Length < 2 || p.Key.StartsWith(w[1])) output.WriteLine(p.Key + " = " + p.Value);
			break;
		case "quit": PlayerPrefs.Save(); return false;	// closing the app writes the prefs
		default: output.WriteLine("unknown command: " + w[0]); break;
		}
		return !EngineHost.QuitRequested;
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>One frame; the player's hands first, when driving.</summary>
	public static void Frame()
	{
		if (driving) Steer();
		EngineHost.Frame(EngineHost.FrameTime);
	}

	/// <summary>Frames for the given game-independent seconds, or until the text shows; false if it never did.</summary>
	static bool Run(float seconds, string text)
	{
		for (float t = 0f; t < seconds && !EngineHost.QuitRequested; t += EngineHost.FrameTime) {
			if (text != null && Shown().Any(s => s.Contains(text))) return true;
			Frame();
		}
		return text == null || Shown().Any(s => s.Contains(text));
	}

	/// <summary>
	/// Fingers put down beside those already down (Began), held for the seconds, then lifted (Ended);
	/// the other fingers stay.
	/// </summary>
	static void Touch(Vector2[] points, float seconds)
	{
		List<Touch> touches = new List<Touch>(Input.touches);
		int[] ids = points.Select(p => FreeFinger(touches, p)).ToArray();
		EngineHost.SetTouches(touches.ToArray());
		Frame();
		for (float t = EngineHost.FrameTime; t < seconds; t += EngineHost.FrameTime) Frame();
		touches = new List<Touch>(Input.touches);
		foreach (int id in ids) Lift(touches, id);
		EngineHost.SetTouches(touches.ToArray());
		Frame();
	}

	/// <summary>A new finger put down at the point, with the lowest id not in use, as the phone numbers them.</summary>
	static int FreeFinger(List<Touch> touches, Vector2 at)
	{
		int id = 0;
		while (touches.Any(t => t.fingerId == id)) id++;
		touches.Add(new Touch(id, at, TouchPhase.Began));
		return id;
	}

	/// <summary>A GUITexture's screen rect at fractions fx, fy; other objects their collider's centre through Camera.main.</summary>
	static Vector2? PointOf(string name, float fx, float fy)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) return null;
		Vector3 p;
		if (go.guiTexture != null) {
			Rect r = go.guiTexture.GetScreenRect();
			p = new Vector3(r.x + r.width * fx, r.y + r.height * fy, 1f);
		} else {
			Vector3 world = go.collider != null ? go.collider.bounds.center : go.transform.position;
			p = Camera.main.WorldToScreenPoint(world);
		}
		if (p.z <= 0f || p.x < 0f || p.x >= Screen.width || p.y < 0f || p.y >= Screen.height) return null;	// off the screen
		return new Vector2(p.x, p.y);
	}

	/// <summary>
	/// The player's hands: each player car is steered towards its currentTarget by a finger held on its
	/// input's left or right area (moved only when the side changes); a car that is gone lets go.
	/// </summary>
	static void Steer()
	{
		List<Touch> touches = new List<Touch>(Input.touches);	// other fingers stay down
		bool moved = false;
		foreach (CarScript gone in steeringFinger.Keys.Where(c => c == null).ToList()) {
			Lift(touches, steeringFinger[gone].id);
			steeringFinger.Remove(gone);
			moved = true;
		}
		foreach (CarScript cs in Object.FindObjectsOfType(typeof(CarScript))) {
			if (cs.isAI || cs.ins == null) continue;
			float side = Vector3.Dot(cs.currentTarget - cs.transform.position, cs.transform.up);	// the car drives along its x, its right-hand side is its y
			int wanted = cs.disengaged || Mathf.Abs(side) < 1f ? -1 : (side < 0f ? 0 : 1);	// hands off a car that is not racing
			(int side, int id) held;
			if (!steeringFinger.TryGetValue(cs, out held)) held = (-1, -1);
			if (wanted == held.side) continue;
			if (held.side >= 0) Lift(touches, held.id);
			if (wanted >= 0) steeringFinger[cs] = (wanted, FreeFinger(touches, Centre(cs.ins, wanted)));
			else steeringFinger.Remove(cs);
			moved = true;
		}
		if (moved) EngineHost.SetTouches(touches.ToArray());
	}

	/// <summary>The finger with that id, if down, lifted (Ended).</summary>
	static void Lift(List<Touch> touches, int id)
	{
		int i = touches.FindIndex(t => t.fingerId == id);
		if (i >= 0) touches[i] = new Touch(id, touches[i].position, TouchPhase.Ended);
	}

	static Vector2 Centre(InputScript ins, int side)
	{
		Rect r = side == 0 ? ins.leftRect : ins.rightRect;
		return new Vector2(r.x + r.width / 2f, r.y + r.height / 2f);
	}

	/// <summary>Every visible text: enabled GUITexts, shown TextMeshes, and what OnGUI drew, with screen rects.</summary>
	public static List<string> Shown()
	{
		List<string> lines = new List<string>();
		foreach (GUIText t in Object.FindObjectsOfType(typeof(GUIText)))
			if (t.enabled && !string.IsNullOrEmpty(t.text) && OnScreen(t.GetScreenRect())) lines.Add(t.text + "  " + Place(t.GetScreenRect()));
		foreach (TextMesh t in Object.FindObjectsOfType(typeof(TextMesh))) {
			Camera shownBy = t.renderer != null && t.renderer.enabled && !string.IsNullOrEmpty(t.text) ? ShownBy(t.gameObject) : null;
			if (shownBy != null) lines.Add(t.text + "  (" + t.name + ")" + (Vector3.Dot(t.transform.up, shownBy.transform.up) < 0f ? " upside down" : ""));
		}
		foreach (GUI.Drawn d in GUI.drawn)
			lines.Add((d.text ?? "[" + d.texture.name + "]" + Tint(d.color, Color.white)) + "  " + Place(d.rect));
		return lines;
	}

	/// <summary>The camera that shows the object: the nearest enabled one that shows its layer and has it in front and inside its view (in split screen, the half's own).</summary>
	static Camera ShownBy(GameObject go)
	{
		Camera shownBy = null;
		float nearest = float.PositiveInfinity;
		foreach (Camera c in Object.FindObjectsOfType(typeof(Camera))) {
			Vector3 v = c.WorldToViewportPoint(go.transform.position);
			if (c.enabled && (c.cullingMask & (1 << go.layer)) != 0 && v.z > 0f && v.z < nearest && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) {
				shownBy = c;
				nearest = v.z;
			}
		}
		return shownBy;
	}

	/// <summary>An image's colour, where it is not the plain one.</summary>
	static string Tint(Color c, Color plain)
	{
		return c == plain ? "" : string.Format(CultureInfo.InvariantCulture, " colour {0:0.##} {1:0.##} {2:0.##} {3:0.##}", c.r, c.g, c.b, c.a);
	}

	/// <summary>Some of the rect (its size may be negative) is on the screen.</summary>
	static bool OnScreen(Rect r)
	{
		return Mathf.Max(r.x, r.xMax) > 0f && Mathf.Min(r.x, r.xMax) < Screen.width
			&& Mathf.Max(r.y, r.yMax) > 0f && Mathf.Min(r.y, r.yMax) < Screen.height;
	}

	static string Place(Rect r) { return string.Format(CultureInfo.InvariantCulture, "@{0:0},{1:0} {2:0}x{3:0}", r.x, r.y, r.width, r.height); }

	static void ShowScreen(TextWriter output)
	{
		output.WriteLine("level: " + Application.loadedLevelName);
		foreach (string url in EngineHost.OpenedUrls) output.WriteLine("opened " + url);
		foreach (GUITexture t in Object.FindObjectsOfType(typeof(GUITexture)))
			if (t.enabled && OnScreen(t.GetScreenRect()))
				output.WriteLine("[" + t.name + "] " + (t.texture != null ? t.texture.name : "") + Tint(t.color, PLAIN_IMAGE) + "  " + Place(t.GetScreenRect()));
		foreach (string s in Shown()) output.WriteLine(s);
	}
}
