// Stand-in for the Unity engine's player loop: the scene's objects, the life cycle messages,
// SendMessage, Instantiate, Destroy and scene loading, with Time, Input, Debug, Resources,
// Application and SceneManager. The calls marked "stand-in's own" take the place of Unity's
// editor and player for the start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Collider> s_colliders = new List<Collider>();
		internal static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
		internal static readonly List<NavMeshAgent> s_agents = new List<NavMeshAgent>();

		internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		internal static string s_pendingScene;
		private static bool s_building;
		private static bool s_sweep;
		private static float s_fixedAccumulator;
		private static readonly List<Object> s_pendingDestroy = new List<Object>();
		private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		private const BindingFlags k_declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		#region Registration
		internal static void Register(GameObject go)
		{
			s_objects.Add(go);
		}

		private static void RegisterComponent(Component c)
		{
			if (c is MonoBehaviour mb) s_behaviours.Add(mb);
			if (c is Collider col) s_colliders.Add(col);
			if (c is Rigidbody rb) s_bodies.Add(rb);
			if (c is NavMeshAgent agent) s_agents.Add(agent);
		}

		internal static void AddComponent(GameObject go, Component c)
		{
			c.Attach(go);
			go.m_components.Add(c);
			if (go.m_isAsset)
				return;
			RegisterComponent(c);
			if (c is MonoBehaviour mb)
			{
				FillNullCollections(mb);
				if (!s_building && go.IsActiveInHierarchy)
					Wake(mb);
			}
		}

		/// <summary>
		/// Public array and list fields left null are made empty, as Unity's serializer does.
		/// </summary>
		private static void FillNullCollections(MonoBehaviour mb)
		{
			for (Type t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(k_declared))
				{
					// Only public array and list fields are filled, unlike Unity, whose serializer
					// also fills private fields marked SerializeField and null fields of
					// serializable class types.
					if (!f.IsPublic || f.GetValue(mb) != null)
						continue;
					if (f.FieldType.IsArray)
						f.SetValue(mb, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(mb, Activator.CreateInstance(f.FieldType));
				}
			}
		}

		/// <summary>
		/// Takes a game object out of the scene and keeps it as an asset (a prefab).
		/// </summary>
		internal static void MakeAsset(GameObject go)
		{
			go.m_isAsset = true;
			s_objects.Remove(go);
			foreach (Component c in go.m_components)
			{
				if (c is MonoBehaviour mb) s_behaviours.Remove(mb);
				if (c is Collider col) s_colliders.Remove(col);
				if (c is Rigidbody rb) s_bodies.Remove(rb);
				if (c is NavMeshAgent agent) s_agents.Remove(agent);
			}
			foreach (Transform child in go.rawTransform.m_children)
				MakeAsset(child.m_gameObject);
		}
		#endregion

		#region Messages
		private static MethodInfo FindMethod(Type type, string name, bool preferArgument)
		{
			if (s_methods.TryGetValue((type, name + preferArgument), out MethodInfo cached))
				return cached;
			MethodInfo found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(k_declared))
				{
					if (m.Name != name || m.GetParameters().Length > 1)
						continue;
					if (found == null || (m.GetParameters().Length == 1) == preferArgument)
						found = m;
				}
				if (found != null)
					break;
			}
			s_methods[(type, name + preferArgument)] = found;
			return found;
		}

		/// <summary>
		/// Calls a message on a script; an exception is logged and the caller goes on, as in Unity.
		/// </summary>
		internal static bool Call(MonoBehaviour mb, string name, bool hasValue = false, object value = null)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, hasValue);
			if (m == null)
				return false;
			try
			{
				object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
				m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		internal static void SendMessage(GameObject go, string name, bool hasValue, object value, SendMessageOptions options)
		{
			go.CheckAlive();
			if (!go.IsActiveInHierarchy)
				return;
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
					received |= Call(mb, name, hasValue, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		/// <summary>
		/// An audio source set to play on awake starts its clip when its object becomes active.
		/// </summary>
		private static void PlayOnAwake(Component c)
		{
			if (c is AudioSource source && source.playOnAwake && source.m_enabled)
				source.Play();
		}

		private static void Wake(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Call(mb, "Awake");
			}
			if (mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.IsActiveInHierarchy)
				Call(mb, "OnEnable");
		}

		/// <summary>
		/// Runs Awake and OnEnable, or OnDisable, through a hierarchy whose activity changed.
		/// </summary>
		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (s_building)
				return;
			foreach (Component c in go.m_components.ToArray())
			{
				if (active)
					PlayOnAwake(c);
				if (!(c is MonoBehaviour mb) || mb.m_destroyed)
					continue;
				if (active)
					Wake(mb);
				else if (mb.m_awoken && mb.m_enabled)
					Call(mb, "OnDisable");
			}
			foreach (Transform child in go.rawTransform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf)
					ActivationChanged(child.m_gameObject, active);
			}
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (s_building || !(b is MonoBehaviour mb) || b.m_gameObject.m_isAsset || !b.m_gameObject.IsActiveInHierarchy)
				return;
			if (enabled)
				Wake(mb);
			else if (mb.m_awoken)
				Call(mb, "OnDisable");
		}

		private static bool Runs(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_enabled && mb.m_awoken && mb.m_gameObject.IsActiveInHierarchy;
		}

		private static void CallAll(string name)
		{
			int count = s_behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour mb = s_behaviours[i];
				if (mb.m_started && Runs(mb))
					Call(mb, name);
			}
		}

		private static void RunStarts()
		{
			for (int i = 0; i < s_behaviours.Count; i++)
			{
				MonoBehaviour mb = s_behaviours[i];
				if (!mb.m_started && Runs(mb))
				{
					mb.m_started = true;
					Call(mb, "Start");
				}
			}
		}
		#endregion

		#region Finding
		internal static GameObject Find(string name)
		{
			foreach (GameObject go in s_objects)
			{
				// Only the whole name is compared, unlike Unity, where a name containing a slash
				// is followed as a path down the hierarchy.
				if (!go.m_destroyed && go.rawName == name && go.IsActiveInHierarchy)
					return go;
			}
			return null;
		}

		internal static GameObject[] FindWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in s_objects)
			{
				// A tag that no object carries just gives an empty array, unlike Unity, which
				// throws when the tag is not defined in its tag list.
				if (!go.m_destroyed && go.IsActiveInHierarchy && go.tag == tag)
					found.Add(go);
			}
			return found.ToArray();
		}
		#endregion

		#region Instantiate
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			original.CheckAlive();
			GameObject source = original is Component comp ? comp.m_gameObject : original as GameObject;
			// Only game objects and components can be cloned here, unlike Unity, whose Instantiate
			// also copies other objects such as materials.
			if (source == null)
				throw new ArgumentException("Instantiate takes a game object or a component here");

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool wasBuilding = s_building;
			s_building = true;
			GameObject copy = CloneObject(source, null, map);
			copy.rawName = source.rawName + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map);
			}
			s_building = wasBuilding;

			Transform t = copy.rawTransform;
			t.m_localPosition = position ?? source.rawTransform.position;
			t.m_localRotation = rotation ?? source.rawTransform.rotation;
			if (!s_building && copy.m_activeSelf)
				ActivationChanged(copy, true);
			return map[original];
		}

		private static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.rawName);
			copy.m_activeSelf = source.m_activeSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			Transform t = copy.rawTransform, st = source.rawTransform;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			t.m_eulerHint = st.m_eulerHint;
			if (parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			map[source] = copy;
			map[st] = t;
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType());
				AddComponent(copy, cc);
				map[c] = cc;
			}
			foreach (Transform child in st.m_children)
			{
				if (!child.m_destroyed)
					CloneObject(child.m_gameObject, t, map);
			}
			return copy;
		}

		/// <summary>
		/// Scripts copy their serialized (public) fields; engine components
		/// copy their whole state. References into the cloned hierarchy point at the copies.
		/// </summary>
		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool script = from is MonoBehaviour;
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour))
					continue;
				foreach (FieldInfo f in t.GetFields(k_declared))
				{
					if (script && t != typeof(Behaviour) && !Serialized(f))
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		private static bool Serialized(FieldInfo f)
		{
			if (!f.IsPublic || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly)
				return false;
			Type type = f.FieldType;
			if (type.IsArray)
				type = type.GetElementType();
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				type = type.GetGenericArguments()[0];
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
				|| (type.IsValueType && type.Namespace == "UnityEngine");
		}

		private static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o && map.TryGetValue(o, out Object mapped))
				return mapped;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
		#endregion

		#region Destroy
		internal static void DestroyLater(Object obj)
		{
			if (!ReferenceEquals(obj, null) && !obj.m_destroyed)
				s_pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed)
				return;
			if (obj is GameObject go)
			{
				Teardown(go, go.IsActiveInHierarchy);
				Transform parent = go.rawTransform.m_parent;
				if (parent != null)
					parent.m_children.Remove(go.rawTransform);
			}
			else if (obj is Component c)
			{
				if (c is Transform)
					throw new ArgumentException("A transform is destroyed with its game object");
				DestroyComponent(c, c.m_gameObject.IsActiveInHierarchy);
				c.m_gameObject.m_components.Remove(c);
			}
			else
			{
				obj.m_destroyed = true;
			}
			s_sweep = true;
		}

		private static void Teardown(GameObject go, bool active)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (!c.m_destroyed)
					DestroyComponent(c, active);
			}
			foreach (Transform child in go.rawTransform.m_children.ToArray())
				Teardown(child.m_gameObject, active && child.m_gameObject.m_activeSelf);
			go.rawTransform.m_destroyed = true;
			go.m_destroyed = true;
		}

		private static void DestroyComponent(Component c, bool active)
		{
			if (c is MonoBehaviour mb && mb.m_awoken)
			{
				if (active && mb.m_enabled)
					Call(mb, "OnDisable");
				Call(mb, "OnDestroy");
			}
			c.m_destroyed = true;
		}

		private static void Sweep()
		{
			if (!s_sweep)
				return;
			s_sweep = false;
			s_objects.RemoveAll(o => o.m_destroyed);
			s_behaviours.RemoveAll(o => o.m_destroyed);
			s_colliders.RemoveAll(o => o.m_destroyed);
			s_bodies.RemoveAll(o => o.m_destroyed);
			s_agents.RemoveAll(o => o.m_destroyed);
		}
		#endregion

		#region Scenes and frames
		private static void LoadScene(string name)
		{
			s_pendingScene = null;
			if (!s_scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
				return;
			}
			// Every root object is destroyed, unlike Unity, which keeps objects marked
			// DontDestroyOnLoad across the load; no such mark is checked here.
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.m_destroyed && go.rawTransform.m_parent == null)
					DestroyNow(go);
			}
			s_pendingDestroy.Clear();
			Sweep();
			Physics.Reset();

			s_building = true;
			try
			{
				build();
			}
			finally
			{
				s_building = false;
			}
			foreach (GameObject go in s_objects.ToArray())
			{
				if (go.m_destroyed || !go.IsActiveInHierarchy)
					continue;
				foreach (Component c in go.m_components.ToArray())
				{
					PlayOnAwake(c);
					if (c is MonoBehaviour mb && !mb.m_destroyed && !mb.m_awoken && go.IsActiveInHierarchy)
						Wake(mb);
				}
			}
		}

		internal static void RunFrame(float seconds)
		{
			if (s_pendingScene != null)
				LoadScene(s_pendingScene);

			Input.NextFrame();
			Time.s_deltaTime = seconds * Time.timeScale;
			Time.s_time += Time.s_deltaTime;
			Time.s_realtime += seconds;

			RunStarts();

			s_fixedAccumulator += Time.s_deltaTime;
			// There is no cap on fixed steps per frame, unlike Unity, which limits the catch-up by
			// Time.maximumDeltaTime, so one long frame runs every step it owes.
			while (s_fixedAccumulator >= Time.fixedDeltaTime)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				Time.s_inFixedStep = true;
				CallAll("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				Time.s_inFixedStep = false;
			}

			// No LateUpdate is called after Update, unlike Unity's frame, which calls it on every
			// running script once Update is done.
			CallAll("Update");

			foreach (NavMeshAgent agent in s_agents.ToArray())
				agent.Move(Time.s_deltaTime);

			while (s_pendingDestroy.Count > 0)
			{
				Object[] pending = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object obj in pending)
					DestroyNow(obj);
			}
			Sweep();

			if (s_pendingScene != null)
				LoadScene(s_pendingScene);
		}
		#endregion
	}

	public static class Time
	{
		internal static float s_deltaTime;
		internal static float s_time;
		internal static float s_realtime;
		internal static bool s_inFixedStep;

		/// <summary>
		/// The frame's length times timeScale; inside FixedUpdate, the fixed step.
		/// </summary>
		public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static float time { get { return s_time; } }
		public static float timeScale = 1.0f;
	}

	public enum KeyCode
	{
		None = 0,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	}

	public static class Input
	{
		private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_now = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_last = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return s_now.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { return s_now.Contains(key) && !s_last.Contains(key); }

		/// <summary>
		/// The stand-in's own: holds a key down from the next frame on.
		/// </summary>
		public static void HoldKey(KeyCode key) { s_held.Add(key); }

		/// <summary>
		/// The stand-in's own: lets a held key go from the next frame on.
		/// </summary>
		public static void ReleaseKey(KeyCode key) { s_held.Remove(key); }

		internal static void NextFrame()
		{
			s_last = s_now;
			s_now = new HashSet<KeyCode>(s_held);
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Messages go to standard output and error, unlike Unity, which writes them to its console
		/// and log file.
		/// </summary>
		public static void Log(object message) { Console.Out.WriteLine(message); }

		public static void LogError(object message) { Console.Error.WriteLine(message); }

		public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
	}

	public static class Application
	{
		/// <summary>
		/// The stand-in's own: true once Quit was called, for the host to stop.
		/// </summary>
		public static bool hasQuit { get; private set; }

		/// <summary>
		/// Only the flag is set, unlike Unity, where the player shuts down; frames go on for as
		/// long as the host keeps calling RunFrame.
		/// </summary>
		public static void Quit() { hasQuit = true; }

		/// <summary>
		/// The stand-in's own: runs one frame of the given length of game time (before timeScale).
		/// </summary>
		public static void RunFrame(float seconds) { Engine.RunFrame(seconds); }
	}

	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		/// <summary>
		/// What was registered under the path, or null, as Unity returns for a missing resource.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			return s_assets.TryGetValue(path, out Object asset) ? asset as T : null;
		}

		/// <summary>
		/// The stand-in's own: keeps an asset under a path. A game object is taken out of the
		/// scene and kept as a prefab.
		/// </summary>
		public static void Register(string path, Object asset)
		{
			if (asset is GameObject go)
				Engine.MakeAsset(go);
			s_assets[path] = asset;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>
		/// The whole old scene is destroyed and the named one built at the end of the frame.
		/// </summary>
		public static void LoadScene(string sceneName) { Engine.s_pendingScene = sceneName; }

		/// <summary>
		/// The stand-in's own: keeps the code that builds a scene under its name.
		/// </summary>
		public static void RegisterScene(string sceneName, System.Action build) { Engine.s_scenes[sceneName] = build; }
	}
}
