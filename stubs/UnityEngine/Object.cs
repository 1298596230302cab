// Stand-in for the Unity engine: the base of Unity's objects, with its name.
namespace UnityEngine
{
	public class Object
	{
		public string name;
	}
}
