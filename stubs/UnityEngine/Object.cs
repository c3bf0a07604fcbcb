// Stand-in for the Unity engine: the base of every engine object. A destroyed object equals null;
// Instantiate clones a hierarchy as the engine's serializer would (DESIGN.md, "Engine stand-in").
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] string objectName = "";
		[NonSerialized] internal bool destroyed;
		/// <summary>Destroy was called without a delay: a script not started yet never starts.</summary>
		[NonSerialized] internal bool doomed;
		static int lastId;
		[NonSerialized] readonly int id = ++lastId;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		/// <summary>Takes effect at the end of the frame, or after t seconds of game time.</summary>
		public static void Destroy(Object obj, float t = 0f) { if (obj) EngineHost.QueueDestroy(obj, t); }

		/// <summary>The object survives level loads (it must be a root).</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.keep = true;
		}

		/// <summary>Objects of the type (or a subclass) on active scene objects, in an array of that type.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineHost.objects) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		/// <summary>
		/// Clones the original's whole hierarchy (a component's: its GameObject's) as a scene object:
		/// new component instances, then their serialized fields copied, references into the original's
		/// hierarchy pointing into the clone's; placed at the pose if given; it wakes once complete.
		/// </summary>
		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> sources = new List<Component>();
			GameObject root = CloneTree(source, null, map, sources);
			root.name = source.name + "(Clone)";
			if (place) {
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			foreach (Component c in sources) {
				object clone = map[c];
				foreach (FieldInfo f in SerializedFields(c.GetType())) {
					object v = CopyValue(f.GetValue(c), map);
					if (v != Skip) f.SetValue(clone, v);
				}
			}
			root.RefreshTree();
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
		{
			GameObject go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.isActive = src.isActive;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.SetParent(parent);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				sources.Add(c);
			}
			foreach (Transform child in src.transform.children) CloneTree(child.gameObject, go.transform, map, sources);
			return go;
		}

		static readonly object Skip = new object();
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>
		/// The fields the serializer keeps: not [NonSerialized], not readonly; of the game's classes
		/// only the public ones, of the engine's (and the runtime's) every one.
		/// </summary>
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] cached;
			if (fieldCache.TryGetValue(type, out cached)) return cached;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly || t.Assembly == typeof(object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (engine || f.IsPublic)) list.Add(f);
			}
			return fieldCache[type] = list.ToArray();
		}

		/// <summary>Serializable classes (and GUIStyle) are kept by value, other classes not at all.</summary>
		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
				&& !typeof(Delegate).IsAssignableFrom(t) && (t.IsDefined(typeof(SerializableAttribute), false) || t == typeof(GUIStyle))
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if ((object)o != null) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			Array a = v as Array;
			if (a != null) {
				if (a.Rank != 1) return Skip;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					object e = CopyValue(a.GetValue(i), map);
					if (e != Skip) copy.SetValue(e, i);
				}
				return copy;
			}
			if (!IsSerializableClass(t)) return Skip;
			object n = Activator.CreateInstance(t, true);
			foreach (FieldInfo f in SerializedFields(t)) {
				object fv = CopyValue(f.GetValue(v), map);
				if (fv != Skip) f.SetValue(n, fv);
			}
			return n;
		}

		/// <summary>As the serializer leaves a created component: no null public arrays or serializable objects.</summary>
		internal static void FillDefaults(Component c)
		{
			foreach (FieldInfo f in SerializedFields(c.GetType())) {
				if (!f.IsPublic || f.GetValue(c) != null) continue;
				Type t = f.FieldType;
				if (t.IsArray && t.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (IsSerializableClass(t)) f.SetValue(c, Activator.CreateInstance(t, true));
			}
		}
	}
}
