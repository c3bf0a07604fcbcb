// Stand-in for the Unity engine: the engine's own machinery (scene loading, the frame loop, messages
// by name, Invoke, coroutines, destroys) and EngineHost, the host's and the tests' handle on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>Builds the named scene in code; LoadScene and Application.LoadLevel call it.</summary>
		public static Action<string> SceneBuilder;
		/// <summary>The names of layers 0..31 (the project's settings), read by LayerMask.NameToLayer.</summary>
		public static readonly string[] LayerNames = new string[32];
		/// <summary>Real seconds per frame of the host's frames.</summary>
		public static float FrameTime = 1f / 30f;
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;
		/// <summary>Every Application.OpenURL, in order.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>Exceptions from scripts: logged and swallowed, as the engine does, and kept here.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static int FrameCount { get; private set; }

		internal const float FixedStep = 0.02f;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static bool building, inFixedStep;
		internal static double time, fixedTime, realtime;
		internal static float deltaTime;
		internal static string loadedLevel = "", pendingLevel;

		class Pending { public Object obj; public double due; }
		class Invocation { public MonoBehaviour target; public string method; public double due; public float rate; }
		class Routine { public MonoBehaviour owner; public IEnumerator body; public object wait; public double until; public int frame; public Coroutine handle; }
		static readonly List<Pending> destroys = new List<Pending>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Game time now: the fixed step's inside a fixed step, else the frame's.</summary>
		internal static double Now { get { return inFixedStep ? fixedTime : time; } }

		/// <summary>A fresh world: objects dropped (no messages) and equal to null, clocks at zero, the random seed 0, no input, prefs empty in memory.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects) {
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear(); behaviours.Clear(); destroys.Clear(); invokes.Clear(); routines.Clear();
			time = fixedTime = realtime = 0; deltaTime = 0f; Time.timeScale = 1f; FrameCount = 0; Random.seed = 0;
			loadedLevel = ""; pendingLevel = null; building = inFixedStep = false;
			QuitRequested = false; OpenedUrls.Clear(); Exceptions.Clear();
			Input.Clear();
			PlayerPrefs.Open(null);
			if (Screen.orientation != ScreenOrientation.Portrait) Screen.orientation = ScreenOrientation.Portrait;
		}

		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

		/// <summary>The prefs file: setting it reads the file (if there is one); PlayerPrefs.Save writes it. Null: memory only.</summary>
		public static string PrefsPath { get { return PlayerPrefs.path; } set { PlayerPrefs.Open(value); } }
		/// <summary>The prefs as they stand: int, float or string values.</summary>
		public static IDictionary<string, object> Prefs { get { return PlayerPrefs.values; } }

		/// <summary>The touches from the next frame on. After each frame Began and Moved ones become Stationary, Ended and Canceled ones go.</summary>
		public static void SetTouches(params Touch[] touches) { Input.SetTouches(touches); }
		/// <summary>The key is down (and held) for the next frame.</summary>
		public static void PressKey(KeyCode key) { Input.keys.Add(key); }
		public static void SetAxis(string axisName, float value) { Input.axes[axisName] = value; }
		public static void SetAcceleration(Vector3 acceleration) { Input.acceleration = acceleration; }

		/// <summary>
		/// Loads a scene now: destroys the roots not kept by DontDestroyOnLoad, runs SceneBuilder (what it
		/// makes stays asleep), then wakes the scene: Awake and OnEnable; Start comes in the next frame.
		/// </summary>
		public static void LoadScene(string name)
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keep) DestroyNow(go);
			loadedLevel = name;
			building = true;
			try {
				if (SceneBuilder != null) SceneBuilder(name);
			} finally {
				building = false;
			}
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour) ((MonoBehaviour)c).Refresh();
		}

		/// <summary>Turns a whole (finished) hierarchy into an asset: no messages, not found; Instantiate makes scene objects of it.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.isAsset = true;
			objects.Remove(go);
			foreach (Component c in go.components) if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c);
			foreach (Transform child in go.transform.children) MakePrefab(child.gameObject);
			return go;
		}

		/// <summary>
		/// One frame of realDt real seconds: Starts; fixed steps of 0.02 s of game time (FixedUpdate, then the
		/// physics step); Update; due Invokes and coroutines; LateUpdate; OnGUI; destroys; a pending level load.
		/// </summary>
		public static void Frame(float realDt)
		{
			realtime += realDt;
			deltaTime = realDt * Time.timeScale;
			time += deltaTime;
			Dispatch(null);
			while (fixedTime + FixedStep <= time + 1e-9) {
				fixedTime += FixedStep;
				inFixedStep = true;
				Dispatch("FixedUpdate");
				Physics.Simulate(FixedStep);
				inFixedStep = false;
			}
			Dispatch("Update");
			RunInvokes();
			RunRoutines();
			Dispatch("LateUpdate");
			GUI.BeginFrame();
			Dispatch("OnGUI");
			foreach (Pending p in destroys.ToArray())
				if (p.due <= time + 1e-9) { destroys.Remove(p); DestroyNow(p.obj); }
			Input.NextFrame();
			FrameCount++;
			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
		}

		/// <summary>The message to every enabled script on an active object, each started first; null: Starts only.</summary>
		static void Dispatch(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (!b.live) continue;
				MethodInfo m = message == null ? null : Method(b.GetType(), message);
				if (message != null && m == null) continue;
				if (!b.started) {
					if (b.doomed || b.gameObject.doomed) continue;
					b.started = true;
					Send(b, "Start");
					if (!b.live) continue;
				}
				if (m != null) Call(b, m, null);
			}
		}

		/// <summary>Calls the named method, if the script has one; false if not.</summary>
		internal static bool Send(MonoBehaviour b, string name, object arg = null)
		{
			MethodInfo m = Method(b.GetType(), name);
			if (m == null) return false;
			Call(b, m, arg);
			return true;
		}

		static void Call(MonoBehaviour b, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) args = new object[] { arg == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : arg };
			try {
				m.Invoke(b, args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
			} catch (ArgumentException e) {
				Report(e);
			}
		}

		static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogError(e);
		}

		/// <summary>The most derived declaration of that name (any visibility, at most one parameter) in the game's classes.</summary>
		static MethodInfo Method(Type type, string name)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m)) return m;
			for (Type t = type; m == null && t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (candidate.Name == name && candidate.GetParameters().Length <= 1) { m = candidate; break; }
			return methods[(type, name)] = m;
		}

		/// <summary>A component class by its name, the game's or the engine's (AddComponent(string)).</summary>
		internal static Type TypeNamed(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
			}
			throw new ArgumentException("AddComponent: no component class named " + name);
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float rate)
		{
			invokes.Add(new Invocation { target = target, method = method, due = Now + delay, rate = rate });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(i => ReferenceEquals(i.target, target) && i.method == method);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray()) {
				if (!invokes.Contains(i)) continue;
				if (i.target.destroyed) { invokes.Remove(i); continue; }
				if (i.due > time + 1e-9) continue;
				if (i.rate < 0f) invokes.Remove(i);
				else i.due += i.rate;
				if (!Send(i.target, i.method)) Debug.LogError("Invoke: " + i.target.GetType().Name + " has no method " + i.method);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { owner = owner, body = body, handle = new Coroutine() };
			if (Step(r)) routines.Add(r);
			return r.handle;
		}

		/// <summary>Runs the routine to its next yield; false once it has ended.</summary>
		static bool Step(Routine r)
		{
			bool more;
			try {
				more = r.body.MoveNext();
			} catch (Exception e) {
				Report(e);
				more = false;
			}
			if (!more) {
				r.handle.done = true;
				return false;
			}
			r.wait = r.body.Current;
			r.frame = FrameCount;
			WaitForSeconds w = r.wait as WaitForSeconds;
			if (w != null) r.until = Now + w.seconds;
			return true;
		}

		static void RunRoutines()
		{
			foreach (Routine r in routines.ToArray()) {
				bool ready = r.wait is WaitForSeconds ? time + 1e-9 >= r.until
					: r.wait is Coroutine ? ((Coroutine)r.wait).done
					: FrameCount > r.frame;
				if (r.owner.destroyed || (ready && !Step(r))) routines.Remove(r);
			}
		}

		internal static void QueueDestroy(Object obj, float delay) { if (delay <= 0f) obj.doomed = true; destroys.Add(new Pending { obj = obj, due = Now + delay }); }

		/// <summary>Destroys now: a GameObject with everything below it, or one component (not a Transform).</summary>
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null) {
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component part in go.components.ToArray()) Retire(part);
				go.transform.SetParent(null);
				objects.Remove(go);
			} else if (c is Transform) {
				return;
			} else if (c != null) {
				Retire(c);
				c.gameObject.components.Remove(c);
			}
			obj.destroyed = true;
		}

		/// <summary>A script's last messages: OnDisable if it was enabled, OnDestroy if it had woken.</summary>
		static void Retire(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null) {
				if (b.live) {
					b.live = false;
					Send(b, "OnDisable");
				}
				if (b.awoken) Send(b, "OnDestroy");
				behaviours.Remove(b);
			}
			c.destroyed = true;
		}
	}
}
