// Stand-in for the Unity engine: components, behaviours and game objects.
namespace UnityEngine
{
	public class Component : Object
	{
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class GameObject : Object
	{
	}

	public class Transform : Component
	{
	}

	public class Renderer : Component
	{
	}

	public class ParticleEmitter : Component
	{
	}
}
