// Stand-in for the Unity engine: screen-space GUI. GUIText and GUITexture place themselves by their
// transform's viewport position; GUI.Label and GUI.DrawTexture record what the frame drew, in screen
// pixels, for the host. Text is measured, not drawn: half the font size a character, one size a line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class Font : Object { }

	public class GUIContent
	{
		public string text;

		public GUIContent(string text) { this.text = text; }
	}

	[Serializable]
	public class GUIStyle
	{
		internal const int DefaultFontSize = 16;

		public Font font;
		/// <summary>0: the default size.</summary>
		public int fontSize;
		public FontStyle fontStyle;

		public Vector2 CalcSize(GUIContent content) { return Measure(content.text, fontSize > 0 ? fontSize : DefaultFontSize); }

		/// <summary>Width of the longest line at half a size a character, height one size a line.</summary>
		internal static Vector2 Measure(string text, float size)
		{
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			return new Vector2(longest * size * 0.5f, lines.Length * size);
		}
	}

	public abstract class GUIElement : Behaviour
	{
		/// <summary>Where the element shows, in screen pixels, origin bottom left.</summary>
		public abstract Rect GetScreenRect();
	}

	/// <summary>Text whose upper left corner sits at its transform's viewport position.</summary>
	public class GUIText : GUIElement
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		[NonSerialized] Material mat;

		public Material material {
			get { return mat ?? (mat = new Material()); }
			set { mat = value; }
		}

		public override Rect GetScreenRect()
		{
			Vector3 p = transform.position;
			Vector2 size = GUIStyle.Measure(text, fontSize > 0 ? fontSize : GUIStyle.DefaultFontSize);
			float top = p.y * Screen.height;
			return new Rect(p.x * Screen.width, top - size.y, size.x, size.y);
		}
	}

	/// <summary>An image covering its transform's scale (in fractions of the screen) around its
	/// viewport position, grown by pixelInset (in pixels).</summary>
	public class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;

		public override Rect GetScreenRect()
		{
			Vector3 p = transform.position, s = transform.localScale;
			float w = Screen.width, h = Screen.height;
			return new Rect((p.x - s.x * 0.5f) * w + pixelInset.x, (p.y - s.y * 0.5f) * h + pixelInset.y,
				s.x * w + pixelInset.width, s.y * h + pixelInset.height);
		}
	}

	public static class GUI
	{
		/// <summary>One thing the frame drew: a label's text or a texture, with its screen rect
		/// (pixels, origin bottom left, after GUI.matrix) and the GUI colour at the time.</summary>
		public struct Drawn
		{
			public string text;
			public Texture texture;
			public Rect rect;
			public Color color;
		}

		static readonly List<Drawn> record = new List<Drawn>();

		/// <summary>What GUI.Label and GUI.DrawTexture drew in the last OnGUI phase.</summary>
		public static IReadOnlyList<Drawn> drawn { get { return record; } }

		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		/// <summary>Called by the frame loop before the OnGUI phase.</summary>
		internal static void BeginFrame()
		{
			record.Clear();
			color = Color.white;
			matrix = Matrix4x4.identity;
		}

		public static void Label(Rect position, string text, GUIStyle style) { Add(text, null, position); }

		public static void DrawTexture(Rect position, Texture image)
		{
			if (image != null) Add(null, image, position);
		}

		/// <summary>Records the box around the rect's corners taken through the matrix; GUI y runs
		/// down from the top, the record's y up from the bottom.</summary>
		static void Add(string text, Texture texture, Rect r)
		{
			float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
			for (int i = 0; i < 4; i++) {
				Vector2 p = GUIUtility.GUIToScreenPoint(new Vector2(i % 2 == 0 ? r.x : r.x + r.width, i < 2 ? r.y : r.y + r.height));
				x0 = Math.Min(x0, p.x); x1 = Math.Max(x1, p.x);
				y0 = Math.Min(y0, p.y); y1 = Math.Max(y1, p.y);
			}
			record.Add(new Drawn { text = text, texture = texture, rect = new Rect(x0, Screen.height - y1, x1 - x0, y1 - y0), color = color });
		}
	}

	public static class GUIUtility
	{
		/// <summary>A GUI point through GUI.matrix (screen pixels, origin top left).</summary>
		public static Vector2 GUIToScreenPoint(Vector2 p) { return GUI.matrix.MultiplyPoint3x4(p); }
	}
}
