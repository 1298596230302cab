using Audio;
using AppCore;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GuiTests
	{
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
			dialog.SetLayout(GuiReader.A(dialog, "StateConfirm"));
			return dialog;
		}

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
			ControlNode.A(new EscapeKeyPress(), true);
			Assert.Same(dialog.ButtonCancel, pressed);
			dialog.Close();
		}
	}
}
