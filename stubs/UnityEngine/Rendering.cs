// Stand-in for the Unity engine: cameras (perspective from the transform, field of view and viewport
// rect on the Screen size), renderers, materials, meshes, textures, text meshes, particles and
// animation. Nothing is drawn; geometry is computed, everything else is state only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Values as the engine stores them (the game saves them in its prefs).</summary>
	public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		/// <summary>Viewport rect, in fractions of the screen.</summary>
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		/// <summary>The layers it shows, a bit a layer.</summary>
		public int cullingMask = -1;

		/// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
		public static Camera main {
			get {
				foreach (Object o in FindObjectsOfType(typeof(Camera))) {
					Camera c = (Camera)o;
					if (c.enabled && c.tag == "MainCamera") return c;
				}
				return null;
			}
		}
		public static Camera mainCamera { get { return main; } }

		/// <summary>The viewport in screen pixels, clipped to the screen.</summary>
		public Rect pixelRect {
			get {
				float w = Screen.width, h = Screen.height;
				float x0 = Mathf.Clamp01(rect.x) * w, x1 = Mathf.Clamp01(rect.x + rect.width) * w;
				float y0 = Mathf.Clamp01(rect.y) * h, y1 = Mathf.Clamp01(rect.y + rect.height) * h;
				return new Rect(x0, y0, x1 - x0, y1 - y0);
			}
		}
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }

		float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float Aspect { get { Rect r = pixelRect; return r.width / r.height; } }

		/// <summary>x, y: 0..1 across the viewport; z: distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 d = transform.InverseTransformDirection(p - transform.position);
			float t = TanHalfFov;
			return new Vector3(0.5f + 0.5f * d.x / (d.z * t * Aspect), 0.5f + 0.5f * d.y / (d.z * t), d.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 v)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }

		/// <summary>From the camera through the screen pixel (origin bottom left).</summary>
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 v = ScreenToViewportPoint(s);
			float t = TanHalfFov;
			Vector3 local = new Vector3((v.x * 2f - 1f) * t * Aspect, (v.y * 2f - 1f) * t, 1f);
			return new Ray(transform.position, transform.TransformDirection(local));
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public Material() { }
		public Material(Material source) { color = source.color; name = source.name; }
	}

	public class Texture : Object { }
	public class Mesh : Object { }

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		[NonSerialized] bool ownMaterial;

		/// <summary>This renderer's own material: the shared one is copied on first use.</summary>
		public Material material {
			get {
				if (!ownMaterial) {
					sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = false; }
		}

		/// <summary>World box: a text mesh's text block, otherwise a unit cube, scaled by the transform.</summary>
		public Bounds bounds {
			get {
				TextMesh tm = GetComponent(typeof(TextMesh)) as TextMesh;
				Vector3 size = Vector3.one;
				if (tm != null) {
					Vector2 s = GUIStyle.Measure(tm.text, 1);
					size = new Vector3(s.x, s.y, 0f);
				}
				Vector3 k = transform.localScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(size.x * k.x), Math.Abs(size.y * k.y), Math.Abs(size.z * k.z)));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	/// <summary>World-space text; shown through the MeshRenderer beside it.</summary>
	public class TextMesh : Component
	{
		public string text = "";
	}

	public class ParticleEmitter : Component
	{
		public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3f, maxEnergy = 3f, minEmission = 50f, maxEmission = 50f;
		public Vector3 localVelocity, worldVelocity;
		/// <summary>Time at which each living particle dies.</summary>
		[NonSerialized] List<float> deaths = new List<float>();

		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			deaths.Add(Time.time + energy);
		}

		public int particleCount {
			get { deaths.RemoveAll(d => d <= Time.time); return deaths.Count; }
		}
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }

		public bool Play(string animation)
		{
			isPlaying = true;
			return true;
		}
	}
}
