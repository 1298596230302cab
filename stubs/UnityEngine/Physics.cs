// Stand-in for the Unity engine: members the physics part calls.
namespace UnityEngine
{
	public partial struct Vector3
	{
		public void Scale(Vector3 scale)
		{
			x *= scale.x;
			y *= scale.y;
			z *= scale.z;
		}
	}
}
