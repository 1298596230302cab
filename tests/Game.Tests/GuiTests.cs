/*
 * Drives the GUI layer step by step: shipped and temporary layouts are read onto states under the
 * game's root state, and clicks are injected either as a pending GUI click for one Draw or as
 * mouse input read by the root node. The tests check that controls bind to fields by id, that
 * button handlers run only for clicks inside the button, that the escape key presses the exit
 * button, and that dismissing hints raises the hint level. OpenDialog and ClickAt are the shared
 * helpers, and each test closes the state it opened.
 */
using System.IO;
using Audio;
using AppCore;
using App.Menus;
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GuiTests
	{
		/// <summary>
		/// The public fields carry the ids of controls in the StateConfirm layout; the first test
		/// checks that reading the layout fills them with those controls.
		/// </summary>
		public class DialogState : State
		{
			public Button ButtonOk;
			public Button ButtonCancel;
			public Text Text;
		}

		// the shipped confirm dialog's layout, set on a state in the tree under the game's root state
		private static DialogState OpenDialog()
		{
			if (AppHost.Get() == null) {
				new GameObject("Game").AddComponent<AppHost>().OnEnable();
			}
			ControlNode.Shared.InputLocked = false; // a race left before this test locks the input when it closes
			DialogState dialog = AppHost.Get().AddChild<DialogState>();
			// The layout is read for this state and set on it.
			dialog.SetLayout(GuiReader.Read(dialog, "StateConfirm"));
			return dialog;
		}

		/// <summary>
		/// Calls two inherited members on the test's behalf: one updates the hint display and one
		/// dismisses the hint of a control.
		/// </summary>
		public class HintBar : MenuBarState
		{
			public Button ButtonHinted;

			public void ShowHints() { UpdateMenuAnimators(); }
			public void Pressed(Control control) { DismissHintForControl(control); }
		}

		/// <summary>
		/// The point is in GUI coordinates, with y counted from the top. The pending click is in
		/// place for exactly one Draw, so only controls drawn in that pass can take it, and the
		/// action that the click queued runs afterwards through RunPendingAction.
		/// </summary>
		private static void ClickAt(State state, Vector2 point)
		{
			GUI.PendingClick = point;
			state.Draw();
			GUI.PendingClick = null;
			RootNode.RunPendingAction();
		}

		[Fact]
		public void LayoutBindsTheStatesControlsById()
		{
			DialogState dialog = OpenDialog();
			Assert.Equal("ButtonOk", dialog.ButtonOk.Id);
			Assert.Same(dialog.GetLayout().GetControlById<Button>("ButtonCancel"), dialog.ButtonCancel);
			Assert.Equal("StateConfirm.Text", dialog.Text.GetTextKey());
			dialog.Close();
		}

		[Fact]
		public void ClickInsideAButtonRunsItsHandlerAndOutsideDoesNot()
		{
			DialogState dialog = OpenDialog();
			int clicks = 0;
			dialog.ButtonOk.Clicked = button => clicks++;
			Rect rect = dialog.ButtonOk.GetRect();
			// The centre of the button gives one call; a point 10 units left of its edge must
			// leave the count at 1.
			ClickAt(dialog, new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f));
			Assert.Equal(1, clicks);
			ClickAt(dialog, new Vector2(rect.x - 10f, rect.y + rect.height / 2f));
			Assert.Equal(1, clicks);
			dialog.Close();
		}

		[Fact]
		public void EscapeOnACanvasWithExitStatePressesThatButton()
		{
			DialogState dialog = OpenDialog();
			Button pressed = null;
			dialog.ButtonCancel.Clicked = button => pressed = button;
			// Broadcasting the escape key must reach the dialog and press its cancel button, whose
			// handler is given the button itself.
			ControlNode.Broadcast(new EscapeKeyPress(), true);
			Assert.Same(dialog.ButtonCancel, pressed);
			dialog.Close();
		}

		[Fact]
		public void DismissingTheShownHintsOfALevelAdvancesToTheNext()
		{
			// level 1 has a hint for a shown button and one for a control the layout lacks
			string root = Path.Combine(Path.GetTempPath(), "GuiTests-" + Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(root, "Resources", "Localization"));
			Directory.CreateDirectory(Path.Combine(root, "Resources", "Gui", "Layouts"));
			// Level 1 has two hint texts: one for ButtonHinted, which the layout below has, and
			// one for ButtonGone, which it lacks.
			File.WriteAllText(Path.Combine(root, "Resources", "Localization", "en.xml"), "<Localization Language=\"en\"><Text Key=\"StateHints.UiHintLevel.1.ButtonHinted\">Press</Text><Text Key=\"StateHints.UiHintLevel.1.ButtonGone\">Gone</Text></Localization>");
			// The layout holds ButtonHinted in CanvasMenuBar and a hidden CanvasUiHint with the
			// Text and ImageArrow the hint is drawn with.
			File.WriteAllText(Path.Combine(root, "Resources", "Gui", "Layouts", "StateHints.xml"), "<mx:Application xmlns:mx=\"x\" width=\"800\" height=\"480\"><mx:Canvas id=\"CanvasMenuBar\" x=\"0\" y=\"400\" width=\"800\" height=\"80\"><mx:Button id=\"ButtonHinted\" x=\"10\" y=\"10\" width=\"100\" height=\"40\"/></mx:Canvas><mx:Canvas id=\"CanvasUiHint\" x=\"0\" y=\"0\" width=\"200\" height=\"60\" visible=\"false\"><mx:Text id=\"Text\" x=\"0\" y=\"0\" width=\"200\" height=\"40\"/><mx:Image id=\"ImageArrow\" x=\"0\" y=\"40\" width=\"20\" height=\"20\"/></mx:Canvas></mx:Application>");
			ConfigApp.Load();
			Application.persistentDataPath = root;
			UserConfigState store = State.GetState<UserConfigState>();
			// The kept config is cleared, so GetConfig gives the one whose hint levels the final
			// assertion reads.
			store.SetConfig(null);
			Magic.Game.Common.User.XmlUserConfig config = store.GetConfig();
			if (AppHost.Get() == null) {
				new GameObject("Game").AddComponent<AppHost>().OnEnable();
			}
			string assets = Resources.AssetRoot;
			// The asset root points at the temporary files until the finally block restores it and
			// reloads the texts.
			Resources.AssetRoot = root;
			Localizer.Reload();
			try {
				HintBar bar = AppHost.Get().AddChild<HintBar>();
				bar.SetLayout(GuiReader.Read(bar, "StateHints"));
				Rect rect = bar.ButtonHinted.GetRect();
				// Input takes y from the bottom, so the centre is mirrored with Screen.height; the
				// press is read before the hints are updated.
				Input.SetMouse(new Vector3(rect.x + rect.width / 2f, Screen.height - rect.y - rect.height / 2f, 0f), true);
				RootNode.ReadInput();
				bar.ShowHints(); // a hint shows for its control while it is pressed
				Input.SetMouse(Vector3.zero, false);
				Input.EndFrame();
				bar.Pressed(bar.ButtonHinted);
				// Dismissing the only hint whose control is shown raises the bar's level from 1 to
				// 2, although the ButtonGone hint was never shown; the entry is found by the bar's
				// name.
				Assert.Equal(2, config.UiHints.Find(hints => hints.State == bar.name).Level);
				bar.Close();
			} finally {
				Resources.AssetRoot = assets;
				Localizer.Reload();
			}
		}
	}
}
