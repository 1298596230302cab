// Stand-in for the Unity engine: the attributes that scripts put on components.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public partial class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public partial class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
