/*
 * When the edition settings list at most one edition, the normal edition-select enable runs; with
 * two or more, only an error is logged and the base enable is skipped.
 */
using App.Menus;
using App.Services;
using AppCore;
using Magic.Gui.Unity.Controls;

namespace App.Menu
{
	public class EditionChooser : EditionSelectState
	{
		public Button ButtonAt;

		public Button ButtonDe;

		public override void OnEnable2()
		{
			string[] editions = ((XmlGameSettings)State.GetState<EditionState>().GameSettings).Editions;
			if (editions == null || editions.Length <= 1)
			{
				base.OnEnable2();
				return;
			}

			GameLog.LogError(LogCat.DEFAULT, "Edition Chooser not supported", null);
		}
	}
}
