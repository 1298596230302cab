/*
 * Configuration-loading state that, when enabled, attaches the profile and user-config states
 * under the root node and refuses any bundle id starting with "Ads_".
 */
namespace AdLoading
{
	using System;
	using Magic.Gui.Unity;
	using Magic.Game.Common;
	using System.Xml.Serialization;
	using AppCore;
	using App.Ipc;
	using Client;

	public class AdBundleLoader : ConfigLoadState
	{
		public override void OnEnable2()
		{
			base.OnEnable2();
			ControlNode.GetNode().AddChild(State.GetState<ProfileManager>());
			ControlNode.GetNode().AddChild(State.GetState<App.Menus.UserConfigState>());
		}

		protected override void LoadBundle(string id)
		{
			// The prefix match is case-sensitive; a refused id is logged and marked not loaded
			// instead of reaching the base loader.
			if (id.StartsWith("Ads_"))
			{
				GameLog.LogError("could not load adbundle " + id, null);
				this.MarkNotLoaded(id);
				return;
			}
			base.LoadBundle(id);
		}
	}
}
