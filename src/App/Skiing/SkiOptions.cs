/*
 * Simple ski-setup screen that splits 100 points between SpeedValue and BalanceValue using one
 * slider and two buttons, and sets TurnValue to 0 whenever the slider moves. It edits a copy of
 * the race's setup. On disable the copy is reset to beginner if it no longer matches the race's
 * game mode, track and weather, then applied to RaceState and saved.
 */
using System.Xml;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Skiing
{
	public class SkiOptions : State
	{
		public Button ButtonCarveMore;
		public Button ButtonSpeedMore;
		public Label LabelCarveValue;
		public Label LabelSpeedValue;
		public Slider SliderSki;
		protected global::App.Menu.RaceSettings skiSetup;
		protected global::App.Menu.RaceSettings savedSetup;
		private XmlDictionary settingsConfig;
		private bool onlineSaved = false;

		public override void OnDisable2()
		{
			var raceState = State.GetState<RaceState>();

			if (!this.skiSetup.MatchesKey(((App.Menus.RaceState)raceState).GetGameMode(), ((App.Menus.RaceState)raceState).GetTrackName(), raceState.GetWeather()))
			{
				this.skiSetup.ResetToBeginner();
			}

			if (this.onlineSaved)
			{
				// The online-saved mark survives only when the setup is unchanged from the one
				// loaded on enable.
				this.settingsConfig.OnlineSaved = this.savedSetup.IsSameAs(this.skiSetup);
			}

			raceState.ApplyRaceData(this.skiSetup);
			this.skiSetup.SaveSettings();
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.settingsConfig = State.GetState<Client.ProfileManager>().GetConfig().Settings;
			this.onlineSaved = this.settingsConfig.OnlineSaved.HasValue && this.settingsConfig.OnlineSaved.Value;
			var raceState = State.GetState<RaceState>();
			this.savedSetup = raceState.GetStartTime();
			this.skiSetup = new global::App.Menu.RaceSettings(this.savedSetup);
			this.SetLayout((global::Magic.Gui.Unity.Reader.GuiReader.Read(this, "StateGameRaceOptionsSki")));
			this.ButtonCarveMore.Clicked = this.OnButtonClicked;
			this.ButtonSpeedMore.Clicked = this.OnButtonClicked;
			this.SliderSki.ValueChanged = this.OnSliderChanged;
			this.UpdateDisplay();
		}

		private void OnButtonClicked(Button button)
		{
			// Each click moves one point between the two shares and keeps their sum; in the else
			// branch, while BalanceValue is below 100, a point moves from SpeedValue to
			// BalanceValue.
			if (button == this.ButtonCarveMore && this.skiSetup.SpeedValue < 100)
			{
				this.skiSetup.SpeedValue++;
				this.skiSetup.BalanceValue--;
			}
			else if (this.skiSetup.BalanceValue < 100)
			{
				this.skiSetup.BalanceValue++;
				this.skiSetup.SpeedValue--;
			}
			this.UpdateDisplay();
		}

		private void OnSliderChanged(Slider slider)
		{
			// The slider holds BalanceValue and SpeedValue takes the rest, e.g. 30 gives balance
			// 30 and speed 70.
			int balance = (int) this.SliderSki.Value;
			int speed = 100 - balance;
			this.skiSetup.SpeedValue = speed;
			this.skiSetup.TurnValue = 0;
			this.skiSetup.BalanceValue = balance;
			this.UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			this.LabelCarveValue.SetText(this.skiSetup.SpeedValue.ToString());
			this.LabelSpeedValue.SetText(this.skiSetup.BalanceValue.ToString());
			this.SliderSki.Value = this.skiSetup.BalanceValue;
			this.ButtonSpeedMore.SetEnabled(this.skiSetup.BalanceValue < 100);
			this.ButtonCarveMore.SetEnabled(this.skiSetup.SpeedValue < 100);
		}
	}
}
