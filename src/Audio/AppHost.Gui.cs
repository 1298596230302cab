using UnityEngine;

namespace Audio
{
	// The game's GUI skin: the base styles of the layouts' controls (GuiHelper.GetStyle copies them); made when the host
	// is enabled unless the scene gives one (GUI.skin may only be read in the GUI pass).
	public partial class AppHost
	{
		/// <summary>
		/// Null until OnEnable makes an empty skin; a skin set in the scene is kept instead.
		/// </summary>
		public GUISkin Pc;
	}
}
