// Stand-in for the Unity engine: audio sources, animation and physics bodies keep the values set on them and do nothing else.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float time;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		/// <summary>
		/// Does nothing here, and isPlaying is left as it was; Unity plays the clip once over
		/// whatever is playing.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
		}
	}

	public partial class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public partial class AnimationState
	{
		public string name;
		public bool enabled;
		public float weight;
		public float time;
		public float speed = 1f;
	}

	public partial class Animation : Behaviour
	{
		private readonly List<AnimationState> states = new List<AnimationState>();

		// A state is made for each clip name asked for: the clips themselves are art that is not here.
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states)
				{
					if (s.name == name)
					{
						return s;
					}
				}
				AnimationState created = new AnimationState { name = name };
				states.Add(created);
				return created;
			}
		}

		public bool Play()
		{
			return states.Count > 0 && Play(states[0].name);
		}

		/// <summary>
		/// Returns true for any name, making a state if needed, where Unity returns false for a
		/// clip the component does not have.
		/// </summary>
		public bool Play(string animation)
		{
			foreach (AnimationState s in states)
			{
				s.enabled = false;
			}
			AnimationState state = this[animation];
			state.enabled = true;
			state.time = 0f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in states)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		public bool IsPlaying(string name)
		{
			foreach (AnimationState s in states)
			{
				if (s.name == name)
				{
					return s.enabled;
				}
			}
			return false;
		}
	}

	public partial class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
	}

	public partial class Collider : Component
	{
		// No collision geometry is loaded: a ray hits nothing.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public partial class MeshCollider : Collider
	{
	}

	public partial struct Ray
	{
		private Vector3 rayDirection;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			rayDirection = direction.normalized;
		}

		public Vector3 origin { get; set; }

		public Vector3 direction
		{
			get { return rayDirection; }
			set { rayDirection = value.normalized; }
		}
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}
}
