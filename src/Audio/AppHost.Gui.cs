using UnityEngine;

namespace Audio
{
	// The game's GUI skin: the base styles of the layouts' controls (GuiHelper.GetStyle copies them).
	public partial class AppHost
	{
		public GUISkin Pc = GUI.skin;
	}
}
