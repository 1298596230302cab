/*
 * Chooses the edition to start with when this state is enabled, then calls j. In the editor an
 * enabled project override wins; otherwise the first edition listed in the game settings is used.
 */
namespace App.Menus
{
	using System.Runtime.CompilerServices;
	using UnityEngine;
	using Magic.Gui.Unity;
	using Magic.Game.Common;
	using App.Services;

	public class EditionSelectState : State
	{
		public override void OnEnable2()
		{
			base.OnEnable2();
			this.SelectStartupEdition();
			j();
		}

		public void SelectStartupEdition()
		{
			string text = string.Empty;
			if (Application.isEditor)
			{
				XmlProjectSectionGame xmlProjectSectionGame = ConfigProject.Get<XmlProjectSectionGame>();
				if (xmlProjectSectionGame != null && xmlProjectSectionGame.BsToggleOverrideEdition && !string.IsNullOrEmpty(xmlProjectSectionGame.BsStartupEdition))
				{
					text = xmlProjectSectionGame.BsStartupEdition;
				}
			}
			string[] editions = ((XmlGameSettings)State.GetState<EditionState>().GameSettings).Editions;
			// With no override and no listed editions, the empty string is passed on to
			// SelectEdition.
			if (string.IsNullOrEmpty(text) && editions != null && editions.Length > 0)
			{
				text = editions[0];
			}
			State.GetState<EditionState>().SelectEdition(text);
		}
	}
}
