// Stand-in for the Unity engine: components, behaviours and the scripts' base class (messages,
// Invoke, coroutines), the yield instructions and the attributes the scripts use.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] GameObject owner;

		public GameObject gameObject { get { return owner; } internal set { owner = value; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public bool active { get { return owner.active; } set { owner.active = value; } }

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return owner.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { owner.BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.BroadcastMessage(methodName, parameter, options); }

		public Rigidbody rigidbody { get { return owner.rigidbody; } }
		public Collider collider { get { return owner.collider; } }
		public Renderer renderer { get { return owner.renderer; } }
		public Camera camera { get { return owner.camera; } }
		public AudioSource audio { get { return owner.audio; } }
		public GUIText guiText { get { return owner.guiText; } }
		public GUITexture guiTexture { get { return owner.guiTexture; } }
		public Animation animation { get { return owner.animation; } }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		/// <summary>A script gets OnEnable/OnDisable when this changes on an active object.</summary>
		public bool enabled {
			get { return isEnabled; }
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour) ((MonoBehaviour)this).Refresh();
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>awoken: Awake ran; started: Start ran; live: OnEnable ran and OnDisable not since.</summary>
		[NonSerialized] internal bool awoken, started, live;

		public bool useGUILayout = true;

		/// <summary>
		/// Awake when the object is first active (not while a scene is being built), then OnEnable or
		/// OnDisable as the behaviour becomes enabled-and-active or stops being so.
		/// </summary>
		internal void Refresh()
		{
			if (destroyed || EngineHost.building) return;
			bool activeObject = gameObject.activeInHierarchy;
			if (activeObject && !awoken) {
				awoken = true;
				EngineHost.Send(this, "Awake");
				if (destroyed) return;
				activeObject = gameObject.activeInHierarchy;
			}
			bool on = activeObject && awoken && enabled;
			if (on == live) return;
			live = on;
			EngineHost.Send(this, on ? "OnEnable" : "OnDisable");
		}

		/// <summary>Calls the method by name after time seconds of game time.</summary>
		public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke(string methodName) { EngineHost.CancelInvoke(this, methodName); }

		/// <summary>Runs the routine to its first yield now, then on after each frame's Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal bool done;
	}

	/// <summary>Resumes a coroutine after the given seconds of game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
}
