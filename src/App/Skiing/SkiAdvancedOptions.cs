/*
 * Advanced ski-setup screen that edits three integer shares, SpeedValue, TurnValue and
 * BalanceValue, on a working copy of the race's setup. Buttons nudge one share by 1 and sliders
 * set all three; Rebalance then takes the change from the other two shares, or gives it to them,
 * in proportion to their previous values so the total returns to 100. On disable the copy is reset
 * to beginner if it no longer matches the race's game mode, track and weather, then applied to
 * RaceState and saved.
 */
using System.Xml;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Skiing
{
	public class SkiAdvancedOptions : State
	{
		public Button ButtonCarveLess;
		public Button ButtonCarveMore;
		public Button ButtonGripLess;
		public Button ButtonGripMore;
		public Button ButtonSpeedLess;
		public Button ButtonSpeedMore;
		public Label LabelCarveValue;
		public Label LabelGripValue;
		public Label LabelSpeedValue;
		public Label LabelSum;
		public Slider SliderSkiCarve;
		public Slider SliderSkiGrip;
		public Slider SliderSkiSpeed;
		/// <summary>
		/// Working copy edited by the controls; savedSetup keeps the values from enable time for
		/// the online-saved comparison.
		/// </summary>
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
			this.SetLayout((global::Magic.Gui.Unity.Reader.GuiReader.Read(this, "StateGameRaceOptionsSkiAdvanced")));
			this.ButtonCarveMore.Clicked = this.OnButtonClicked;
			this.ButtonSpeedMore.Clicked = this.OnButtonClicked;
			this.ButtonCarveLess.Clicked = this.OnButtonClicked;
			this.ButtonSpeedLess.Clicked = this.OnButtonClicked;
			this.ButtonGripLess.Clicked = this.OnButtonClicked;
			this.ButtonGripMore.Clicked = this.OnButtonClicked;
			this.SliderSkiSpeed.ValueChanged = this.OnSliderChanged;
			this.SliderSkiGrip.ValueChanged = this.OnSliderChanged;
			this.SliderSkiCarve.ValueChanged = this.OnSliderChanged;
			this.UpdateDisplay();
		}

		private void Rebalance(int changedIndex, global::App.Menu.RaceSettings previous)
		{
			if (previous == null)
			{
				return;
			}

			// Shares are indexed 0 speed, 1 turn, 2 balance; the other two are taken in cyclic
			// order after changedIndex.
			int[] values = new int[]
			{
				skiSetup.SpeedValue, skiSetup.TurnValue, skiSetup.BalanceValue
			};
			int nextIndex = (changedIndex + 1) % 3;
			int lastIndex = (changedIndex + 2) % 3;

			if (previous != null)
			{
				int[] oldValues = new int[]
				{
					previous.SpeedValue, previous.TurnValue, previous.BalanceValue
				};
				int nextWeight = oldValues[nextIndex];
				int lastWeight = oldValues[lastIndex];

				// When both other shares were 0, the change is split evenly between them.
				if (nextWeight + lastWeight <= 0)
				{
					nextWeight = lastWeight = 1;
				}

				// Example: previous [50, 30, 20] and speed set to 60. delta is -10, nextShare is
				// (int)(-10*30/50) = -6 and lastShare is -4, giving [60, 24, 16].
				int delta = oldValues[changedIndex] - values[changedIndex];
				int nextShare = (int)((float) delta * nextWeight / (nextWeight + lastWeight));
				int lastShare = (int)((float) delta * lastWeight / (nextWeight + lastWeight));
				values[nextIndex] = oldValues[nextIndex] + nextShare;
				values[lastIndex] = oldValues[lastIndex] + lastShare;

				// Truncation can leave a remainder, which goes to the other share that was larger
				// before (next on a tie). Example: previous [50, 25, 25] and speed set to 51 give
				// shares of 0 and 0 and a total of 101, so turn drops to 24.
				if (values[changedIndex] + values[nextIndex] + values[lastIndex] != 100)
				{
					int largerIndex = oldValues[nextIndex] < oldValues[lastIndex] ? lastIndex : nextIndex;
					values[largerIndex] += 100 - values[changedIndex] - values[nextIndex] - values[lastIndex];
				}
			}

			// A share pushed below 0 is set to 0 and its deficit is taken from the other one.
			if (values[nextIndex] < 0)
			{
				values[lastIndex] += values[nextIndex];
				values[nextIndex] = 0;
			}
			else if (values[lastIndex] < 0)
			{
				values[nextIndex] += values[lastIndex];
				values[lastIndex] = 0;
			}

			skiSetup.SpeedValue = values[0];
			skiSetup.TurnValue = values[1];
			skiSetup.BalanceValue = values[2];
		}

		private void OnButtonClicked(Button button)
		{
			var previous = new global::App.Menu.RaceSettings(this.skiSetup);
			int changedIndex = 0;

			// Carve buttons change SpeedValue, Grip buttons TurnValue and Speed buttons
			// BalanceValue, the same mapping the sliders and labels use in UpdateDisplay.
			if (button == this.ButtonCarveMore)
			{
				this.skiSetup.SpeedValue++;
			}
			else if (button == this.ButtonCarveLess)
			{
				this.skiSetup.SpeedValue--;
			}
			else if (button == this.ButtonGripMore)
			{
				this.skiSetup.TurnValue++;
				changedIndex = 1;
			}
			else if (button == this.ButtonGripLess)
			{
				this.skiSetup.TurnValue--;
				changedIndex = 1;
			}
			else if (button == this.ButtonSpeedMore)
			{
				this.skiSetup.BalanceValue++;
				changedIndex = 2;
			}
			else if (button == this.ButtonSpeedLess)
			{
				this.skiSetup.BalanceValue--;
				changedIndex = 2;
			}

			// Only an increase past 100 is rebalanced; lowering a share just lowers the total
			// shown in LabelSum.
			if (this.skiSetup.GetTotal() > 100)
			{
				this.Rebalance(changedIndex, previous);
			}

			this.UpdateDisplay();
		}

		private void OnSliderChanged(Slider slider)
		{
			var previous = new global::App.Menu.RaceSettings(this.skiSetup);
			// All three shares are read from the sliders before rebalancing around the one that
			// moved.
			this.skiSetup.SpeedValue = (int) this.SliderSkiCarve.Value;
			this.skiSetup.TurnValue = (int) this.SliderSkiGrip.Value;
			this.skiSetup.BalanceValue = (int) this.SliderSkiSpeed.Value;
			int changedIndex = 0;

			if (slider == this.SliderSkiGrip)
			{
				changedIndex = 1;
			}
			else if (slider == this.SliderSkiSpeed)
			{
				changedIndex = 2;
			}

			this.Rebalance(changedIndex, previous);
			this.UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			this.LabelCarveValue.SetText(this.skiSetup.SpeedValue.ToString());
			this.LabelSpeedValue.SetText(this.skiSetup.BalanceValue.ToString());
			this.LabelGripValue.SetText(this.skiSetup.TurnValue.ToString());
			this.SliderSkiSpeed.Value = this.skiSetup.BalanceValue;
			this.SliderSkiGrip.Value = this.skiSetup.TurnValue;
			this.SliderSkiCarve.Value = this.skiSetup.SpeedValue;
			// A share's more button is disabled at 100 and its less button at 0.
			this.ButtonSpeedMore.SetEnabled(this.skiSetup.BalanceValue < 100);
			this.ButtonCarveMore.SetEnabled(this.skiSetup.SpeedValue < 100);
			this.ButtonGripMore.SetEnabled(this.skiSetup.TurnValue < 100);
			this.ButtonSpeedLess.SetEnabled(this.skiSetup.BalanceValue > 0);
			this.ButtonCarveLess.SetEnabled(this.skiSetup.SpeedValue > 0);
			this.ButtonGripLess.SetEnabled(this.skiSetup.TurnValue > 0);
			this.LabelSum.SetText(this.skiSetup.GetTotal() + "%");
		}
	}
}
