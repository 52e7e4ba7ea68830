// Stand-in for the Unity engine: objects, game objects, components and transforms, with the
// members the game's scripts call, working as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Thrown when a destroyed object's members are read, as in Unity.
	/// </summary>
	public class MissingReferenceException : SystemException
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	/// <summary>
	/// Base of everything the engine holds. Compares equal to null once destroyed.
	/// </summary>
	public class Object
	{
		private static int s_nextInstanceID = 1;
		private readonly int m_instanceID = s_nextInstanceID++;
		internal bool m_destroyed;
		private string m_name = "";

		public virtual string name
		{
			get { CheckAlive(); return m_name; }
			set { CheckAlive(); m_name = value; }
		}

		internal string rawName { get { return m_name; } set { m_name = value; } }

		public int GetInstanceID() { return m_instanceID; }

		internal void CheckAlive()
		{
			if (m_destroyed)
				throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
		}

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		public override int GetHashCode() { return m_instanceID; }

		/// <summary>
		/// Shows the short type name, as in "Cube (GameObject)", where Unity shows the name with
		/// its namespace, as in "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return m_name + " (" + GetType().Name + ")"; }

		/// <summary>
		/// Destroys at the end of the frame: a game object with its children, or one component.
		/// </summary>
		public static void Destroy(Object obj) { Engine.DestroyLater(obj); }

		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Clone(original, position, rotation);
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		private string m_tag = "Untagged";
		private int m_layer;
		private readonly Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			rawName = name;
			m_transform = new Transform();
			m_transform.Attach(this);
			m_components.Add(m_transform);
			Engine.Register(this);
		}

		public Transform transform { get { CheckAlive(); return m_transform; } }
		internal Transform rawTransform { get { return m_transform; } }

		/// <summary>
		/// Any string is taken as a tag and any number as a layer here, while Unity throws for a
		/// tag that is not defined in the project and refuses a layer outside 0 to 31 with a logged
		/// error.
		/// </summary>
		public string tag { get { CheckAlive(); return m_tag; } set { CheckAlive(); m_tag = value; } }
		public int layer { get { CheckAlive(); return m_layer; } set { CheckAlive(); m_layer = value; } }
		public bool activeSelf { get { CheckAlive(); return m_activeSelf; } }

		internal bool IsActiveInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Runs OnEnable/OnDisable (and Awake on first activation) through the hierarchy.
		/// </summary>
		public void SetActive(bool value)
		{
			CheckAlive();
			if (m_activeSelf == value)
				return;
			bool parentActive = m_transform.m_parent == null || m_transform.m_parent.m_gameObject.IsActiveInHierarchy;
			m_activeSelf = value;
			if (parentActive && !m_isAsset)
				Engine.ActivationChanged(this, value);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			CheckAlive();
			T component = new T();
			Engine.AddComponent(this, component);
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			CheckAlive();
			foreach (Component c in m_components)
			{
				if (c is T found && !c.m_destroyed)
					return found;
			}
			return null;
		}

		public T GetComponentInChildren<T>() where T : class
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// This object's and its active children's components, depth first; inactive children are
		/// skipped, as by default in Unity.
		/// </summary>
		public T[] GetComponentsInChildren<T>() where T : class
		{
			CheckAlive();
			List<T> result = new List<T>();
			Collect(m_transform, result);
			return result.ToArray();
		}

		private static void Collect<T>(Transform t, List<T> result) where T : class
		{
			if (!t.m_gameObject.m_activeSelf)
				return;
			foreach (Component c in t.m_gameObject.m_components)
			{
				if (c is T found && !c.m_destroyed)
					result.Add(found);
			}
			foreach (Transform child in t.m_children)
				Collect(child, result);
		}

		public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Engine.SendMessage(this, methodName, false, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Engine.SendMessage(this, methodName, true, value, options);
		}

		public static GameObject Find(string name) { return Engine.Find(name); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.FindWithTag(tag); }
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		internal void Attach(GameObject go) { m_gameObject = go; }

		public GameObject gameObject { get { CheckAlive(); return m_gameObject; } }
		public Transform transform { get { CheckAlive(); return m_gameObject.rawTransform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			gameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			gameObject.SendMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { CheckAlive(); return m_enabled; }
			set
			{
				CheckAlive();
				if (m_enabled == value)
					return;
				m_enabled = value;
				Engine.EnabledChanged(this, value);
			}
		}
	}

	/// <summary>
	/// Scripts; the engine calls their Awake, OnEnable, Start, FixedUpdate, Update, OnDisable,
	/// OnDestroy, OnTriggerEnter and OnCollisionEnter by name, as Unity does.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
	}

	public enum Space { World, Self }

	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;
		// Euler angles as last set, read back as set (Unity keeps them the same way).
		internal Vector3? m_eulerHint;

		public Transform parent
		{
			get { CheckAlive(); return m_parent; }
			set { SetParent(value); }
		}

		/// <summary>
		/// Keeps the world position, rotation and scale, as Unity's parent setter does.
		/// </summary>
		public void SetParent(Transform newParent)
		{
			CheckAlive();
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = newParent;
			if (newParent != null)
				newParent.m_children.Add(this);
			position = pos;
			rotation = rot;
			Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
			m_localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
		}

		private static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Vector3 localPosition { get { CheckAlive(); return m_localPosition; } set { CheckAlive(); m_localPosition = value; } }
		public Vector3 localScale { get { CheckAlive(); return m_localScale; } set { CheckAlive(); m_localScale = value; } }

		public Quaternion localRotation
		{
			get { CheckAlive(); return m_localRotation; }
			set { CheckAlive(); m_localRotation = value; m_eulerHint = null; }
		}

		/// <summary>
		/// The local scales are multiplied axis by axis up the chain, and the rotations between
		/// levels are ignored. Under a rotated parent with uneven scale this differs from Unity's
		/// value, which comes from the full world matrix, and TransformPoint and
		/// InverseTransformPoint carry the same difference.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_localScale;
				for (Transform p = m_parent; p != null; p = p.m_parent)
					s = Vector3.Scale(s, p.m_localScale);
				return s;
			}
		}

		public Vector3 position
		{
			get
			{
				CheckAlive();
				return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
			}
			set
			{
				CheckAlive();
				m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
			}
		}

		public Quaternion rotation
		{
			get
			{
				CheckAlive();
				return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
			}
			set
			{
				CheckAlive();
				m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
				m_eulerHint = null;
			}
		}

		public Vector3 eulerAngles
		{
			get { CheckAlive(); return m_eulerHint ?? rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); m_eulerHint = value; }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 world = position + rotation * Vector3.Scale(lossyScale, point);
			return world;
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		/// <summary>
		/// Moves in local space by default: the vector is turned by this transform's rotation.
		/// </summary>
		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-10f)
				rotation = Quaternion.LookRotation(dir);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		/// <summary>
		/// Finds a child by name, or by a '/' separated path of names; inactive children included.
		/// </summary>
		public Transform Find(string path)
		{
			CheckAlive();
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (!child.m_destroyed && child.m_gameObject.rawName == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}
	}

	/// <summary>
	/// These attributes keep none of their arguments, while Unity's store them in fields, such as
	/// HeaderAttribute's header and RangeAttribute's min and max.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
