// The scenes, built in code as the editor's scene files would hold them: only the objects,
// components, names, tags, layers and field values the scripts look up. Missing art (meshes,
// textures, clips, fonts) is blank placeholder objects with a name.
using System;
using UnityEngine;

public static class Scenes
{
	public const string MENU = "main_menu_new03";
	// The project's layers (the scripts hard-code 8, 9 and 15 in their masks); Terrain is named by the host.
	// 13 and 14: the split screen's car labels, each shown only by its half's camera.
	internal const int CAR = 8, COLLISIONS = 9, MENU_LAYER = 12, UPPER_LABELS = 13, LOWER_LABELS = 14, OBSTACLE = 15;

	/// <summary>Builds the scene of that name: the menu or a track (TrackScript.getTrackName).</summary>
	public static void Build(string name)
	{
		if (name == MENU) {
			MenuScene.Build();
			return;
		}
		foreach (Track t in Enum.GetValues(typeof(Track)))
			if (TrackScript.getTrackName(t) == name) {
				TrackScene.Build(t);
				return;
			}
		Debug.LogError("No scene named " + name);
	}

	internal static GameObject Make(string name, Transform parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		// A local pose, as the scene file holds it (parenting keeps the world pose).
		go.transform.localPosition = localPosition;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	internal static GameObject Make(string name, Transform parent) { return Make(name, parent, Vector3.zero); }

	internal static BoxCollider Box(GameObject go, Vector3 size, bool trigger, int layer)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		go.layer = layer;
		return box;
	}

	internal static MeshRenderer Shape(GameObject go, Material material)
	{
		MeshRenderer r = go.AddComponent<MeshRenderer>();
		r.sharedMaterial = material;
		return r;
	}

	internal static AudioSource Sound(GameObject go, AudioClip clip)
	{
		AudioSource a = go.AddComponent<AudioSource>();
		a.clip = clip;
		a.playOnAwake = false;
		return a;
	}

	/// <summary>World-space text, shown through its MeshRenderer.</summary>
	internal static TextMesh Text(Transform parent, string name, float x, float y, string text)
	{
		GameObject go = Make(name, parent, new Vector3(x, y, 0f));
		Shape(go, Mat("text"));
		TextMesh tm = go.AddComponent<TextMesh>();
		tm.text = text;
		return tm;
	}

	/// <summary>Screen text whose upper left corner is at the viewport point.</summary>
	internal static GUIText Label(Transform parent, string name, float x, float y, string text, int fontSize)
	{
		GUIText t = Make(name, parent, new Vector3(x, y, 0f)).AddComponent<GUIText>();
		t.text = text;
		t.fontSize = fontSize;
		return t;
	}

	/// <summary>A screen image anchored at the viewport point, sized by its pixelInset alone (scale 0).</summary>
	internal static GameObject Image(Transform parent, string name, float x, float y, Texture texture)
	{
		GameObject go = Make(name, parent, new Vector3(x, y, 0f));
		go.transform.localScale = new Vector3(0f, 0f, 1f);
		go.AddComponent<GUITexture>().texture = texture;
		return go;
	}

	internal static Camera Cam(string name, Vector3 position, Quaternion rotation, Rect rect, bool enabled)
	{
		GameObject go = Make(name, null, position);
		go.transform.rotation = rotation;
		Camera c = go.AddComponent<Camera>();
		c.rect = rect;
		c.enabled = enabled;
		return c;
	}

	internal static Material Mat(string name) { return new Material { name = name }; }
	internal static Texture Tex(string name) { return new Texture { name = name }; }
	internal static AudioClip Clip(string name) { return new AudioClip { name = name }; }
	internal static Mesh MeshOf(string name) { return new Mesh { name = name }; }
	internal static Font FontOf(string name) { return new Font { name = name }; }
}
