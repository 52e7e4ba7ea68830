// Stand-in for the Unity engine's components the scripts use: the nav mesh agent (open ground, so
// it walks straight), audio, animator, particles, renderers, materials, projectors and cameras.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// While enabled, not stopped and with a destination, walks straight there at its speed,
	/// facing its way. It keeps to its own height, as Unity's agent keeps to the navmesh: the
	/// destination is taken at the agent's y.
	/// </summary>
	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float radius = 0.5f;
		public float stoppingDistance;

		private Vector3 m_destination;
		private bool m_hasPath;
		private bool m_stopped;
		private Vector3 m_velocity;

		public Vector3 destination
		{
			get { return m_hasPath ? new Vector3(m_destination.x, transform.position.y, m_destination.z) : transform.position; }
			set { SetDestination(value); }
		}

		public bool SetDestination(Vector3 target)
		{
			m_destination = target;
			m_hasPath = true;
			return true;
		}

		public void Stop() { m_stopped = true; }

		public void Resume() { m_stopped = false; }

		public float remainingDistance { get { return Vector3.Distance(transform.position, destination); } }

		/// <summary>
		/// SetDestination sets the straight path at once, so no path is ever pending.
		/// </summary>
		public bool pathPending { get { return false; } }

		public Vector3 desiredVelocity { get { return m_velocity; } }

		internal void Move(float dt)
		{
			m_velocity = Vector3.zero;
			if (m_destroyed || !m_enabled || m_stopped || !m_hasPath || !m_gameObject.IsActiveInHierarchy)
				return;
			Vector3 toGo = destination - transform.position;
			if (toGo.sqrMagnitude < 1e-10f)
				return;
			m_velocity = toGo.normalized * speed;
			transform.position = Vector3.MoveTowards(transform.position, destination, speed * dt);
			transform.rotation = Quaternion.LookRotation(toGo);
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.length = lengthSamples / (float)frequency;
			return clip;
		}
	}

	/// <summary>
	/// Plays for the clip's length in real time (not scaled by Time.timeScale), or until stopped
	/// when looping.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool playOnAwake = true;
		public float volume = 1f;
		public bool loop;
		public float spatialBlend;

		private bool m_playing;
		private float m_startTime;

		public bool isPlaying
		{
			get { return m_playing && clip != null && (loop || Time.s_realtime - m_startTime < clip.length); }
		}

		public void Play()
		{
			m_playing = clip != null;
			m_startTime = Time.s_realtime;
		}

		public void Stop() { m_playing = false; }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

		public float GetFloat(string name) { return m_floats.TryGetValue(name, out float v) ? v : 0f; }

		public void SetFloat(string name, float value) { m_floats[name] = value; }

		/// <summary>
		/// Moves toward the value, covering deltaTime / dampTime of the gap each call.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(name);
			m_floats[name] = dampTime > 0f ? current + (value - current) * Mathf.Clamp01(deltaTime / dampTime) : value;
		}

		public void SetBool(string name, bool value) { m_bools[name] = value; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }

		public void Stop() { isPlaying = false; }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();

		/// <summary>
		/// The stand-in's own: a blank placeholder material.
		/// </summary>
		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_offsets = new Dictionary<string, Vector2>(source.m_offsets);
		}

		public float GetFloat(string propertyName) { return m_floats.TryGetValue(propertyName, out float v) ? v : 0f; }

		public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }

		public void SetTextureOffset(string propertyName, Vector2 offset) { m_offsets[propertyName] = offset; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		private Material m_sharedMaterial;
		private bool m_instanced;

		public Material sharedMaterial
		{
			get { return m_sharedMaterial; }
			set { m_sharedMaterial = value; m_instanced = false; }
		}

		/// <summary>
		/// This renderer's own copy of its material, made on first use, as in Unity.
		/// </summary>
		public Material material
		{
			get
			{
				if (!m_instanced && m_sharedMaterial != null)
				{
					m_sharedMaterial = new Material(m_sharedMaterial);
					m_instanced = true;
				}
				return m_sharedMaterial;
			}
			set { m_sharedMaterial = value; m_instanced = false; }
		}
	}

	public class Projector : Behaviour
	{
		public Material material;
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// The first enabled camera on an active object tagged "MainCamera".
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.FindWithTag("MainCamera"))
				{
					Camera camera = go.GetComponent<Camera>();
					if (camera != null && camera.m_enabled)
						return camera;
				}
				return null;
			}
		}
	}
}
