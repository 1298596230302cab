// Stand-in for the Unity engine: art assets, blank placeholders named after their path.
namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class Material : Object
	{
	}
}
