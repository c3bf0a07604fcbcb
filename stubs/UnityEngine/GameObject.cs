// Stand-in for the Unity engine: game objects (components, activation, tags, layers, messages, lookups).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		public int layer;
		internal bool isActive = true, isAsset, keep;
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = (Transform)Attach(new Transform());
			EngineHost.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return isActive; } }
		public bool activeInHierarchy {
			get { return isActive && !isAsset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		/// <summary>Get: active in the hierarchy; set: SetActive.</summary>
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (isActive == value) return;
			isActive = value;
			RefreshTree();
		}

		public void SetActiveRecursively(bool state)
		{
			SetTree(state);
			RefreshTree();
		}

		void SetTree(bool state)
		{
			isActive = state;
			foreach (Transform child in transform.children) child.gameObject.SetTree(state);
		}

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (!isAsset && c is MonoBehaviour) EngineHost.behaviours.Add((MonoBehaviour)c);
			return c;
		}

		/// <summary>Wakes, enables or disables the behaviours here and below after a change of activation.</summary>
		internal void RefreshTree()
		{
			foreach (Component c in components.ToArray()) if (c is MonoBehaviour) ((MonoBehaviour)c).Refresh();
			foreach (Transform child in transform.children.ToArray()) child.gameObject.RefreshTree();
		}

		public Component AddComponent(Type componentType)
		{
			Component c = Attach((Component)Activator.CreateInstance(componentType, true));
			FillDefaults(c);
			if (c is MonoBehaviour) ((MonoBehaviour)c).Refresh();
			return c;
		}

		public Component AddComponent(string className) { return AddComponent(EngineHost.TypeNamed(className)); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
		}

		void Collect(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) if (type.IsInstanceOfType(c)) found.Add(c);
			foreach (Transform child in transform.children) child.gameObject.Collect(type, includeInactive, found);
		}

		/// <summary>Calls the method on every behaviour here (enabled or not), if this object is active.</summary>
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value, false) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>As SendMessage, here and on every active object below.</summary>
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, parameter, true) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Deliver(string methodName, object value, bool below)
		{
			if (!activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) received |= EngineHost.Send((MonoBehaviour)c, methodName, value);
			if (below) foreach (Transform child in transform.children.ToArray()) received |= child.gameObject.Deliver(methodName, value, true);
			return received;
		}

		/// <summary>The first active object of that name.</summary>
		public static GameObject Find(string name)
		{
			// Only whole names are compared here, so a name with slashes matches just an object
			// whose own name has those slashes, unlike Unity, which reads a slash as a path and
			// walks down the hierarchy.
			foreach (GameObject go in EngineHost.objects) if (go.activeInHierarchy && go.name == name) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that was never defined gives an empty array in this stub, unlike Unity, which
			// throws an exception for an undefined tag.
			return EngineHost.objects.FindAll(go => go.activeInHierarchy && go.tag == tag).ToArray();
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
	}
}
