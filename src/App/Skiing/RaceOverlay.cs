/*
 * In-race overlay whose resume button asks RacePauseState to begin resuming; SetContentVisible
 * shows or hides its content canvas and shows it by default.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Skiing
{
	public class RaceOverlay : State
	{
		public Button ButtonResume;
		public Canvas CanvasContent;

		public override void OnEnable2()
		{
			this.SetLayout((global::Magic.Gui.Unity.Reader.GuiReader.Read(this, "StateGameRaceOverlay")));
			this.ButtonResume.Clicked = this.OnResumeClicked;
		}

		public void SetContentVisible(bool visible = true)
		{
			this.CanvasContent.Visible = visible;
		}

		private void Resume()
		{
			State.GetState<RacePauseState>().BeginResume();
		}

		private void OnResumeClicked(Button button)
		{
			this.Resume();
		}
	}
}
