/*
 * Shows and toggles the user options (language, vibration, music and ambience sound) on the config
 * held by UserConfigState, which is saved when the state is disabled. OnEnable2 wires all four
 * buttons to one handler that tells them apart by reference, and StateOptionsInit fills the value
 * labels. Sound groups are treated as on or off: a volume of 1 is on, and a group with no stored
 * entry also counts as on. A debug flag reveals a button that resets intro-related fields and
 * saves them at once.
 */
using App.Menus;
using App.Services;
using AppCore;
using Audio;
using Client;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using SoundGroup = Audio.SoundGroupManager.SoundGroup;

namespace App.Menu
{
	public class GameOptionsState : State
	{
		private string[] languages;

		private int languageIndex;

		public Button ButtonClearConfig;

		public Button ButtonLanguage;

		public Button ButtonMusic;

		public Button ButtonSound;

		public Button ButtonVibration;

		public Label LabelLanguageValue;

		public Label LabelMusicValue;

		public Label LabelSoundValue;

		public Label LabelVibrationValue;

		public override void OnDisable2()
		{
			State.GetState<UserConfigState>().Save();
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			base.InitGui(GuiReader.ReadGui(this, "StateOptions"));
			this.languages = State.GetState<EditionState>().Edition.Languages;
			this.ButtonLanguage.Clicked = new Action<Button>(this.OnButtonClick);
			this.ButtonVibration.Clicked = new Action<Button>(this.OnButtonClick);
			this.ButtonMusic.Clicked = new Action<Button>(this.OnButtonClick);
			this.ButtonSound.Clicked = new Action<Button>(this.OnButtonClick);
			if (GameLog.IsFlagSet(DebugFlags.ClearConfig))
			{
				this.ButtonClearConfig.Active = true;
				this.ButtonClearConfig.Clicked = new Action<Button>(this.OnButtonClearConfigClick);
			}
			this.StateOptionsInit();
		}

		/// <summary>
		/// Language cycles with wrap-around: with three languages, index 2 goes to 0. The state
		/// then resets to the root, fires a language-changed event, updates any pending network
		/// request and refreshes the labels.
		/// </summary>
		private void OnButtonClick(Button pButton)
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
			if (pButton == this.ButtonLanguage)
			{
				this.languageIndex = (this.languageIndex + 1) % this.languages.Length;
				xmlGameUserConfig.Language = this.languages[this.languageIndex];
				State.GetState<StartupController>().ResetToRoot();
				ControlNode.FireEvent(new LocalizationInfo.LanguageChangedEvent(), true);
				if (State.GetState<NetworkTransferState>().Request != null)
				{
					State.GetState<NetworkTransferState>().Request.ClientLanguage = xmlGameUserConfig.Language;
				}
				this.StateOptionsInit();
			}
			else if (pButton == this.ButtonVibration)
			{
				xmlGameUserConfig.Vibration = !xmlGameUserConfig.Vibration;
				this.LabelVibrationValue.SetText((!xmlGameUserConfig.Vibration) ? Localizer.GetText("Off") : Localizer.GetText("On"));
			}
			else if (pButton == this.ButtonMusic)
			{
				SoundGroup soundGroup = SoundGroup.MUSIC;
				bool flag = this.StateOptionsGetSoundGroup(soundGroup);
				flag = !flag;
				this.StateOptionsSetSoundGroup(soundGroup, flag);
				this.LabelMusicValue.SetText((!flag) ? Localizer.GetText("Off") : Localizer.GetText("On"));
			}
			else if (pButton == this.ButtonSound)
			{
				SoundGroup soundGroup2 = SoundGroup.AMBIENCE;
				bool flag2 = this.StateOptionsGetSoundGroup(soundGroup2);
				flag2 = !flag2;
				this.StateOptionsSetSoundGroup(soundGroup2, flag2);
				this.LabelSoundValue.SetText((!flag2) ? Localizer.GetText("Off") : Localizer.GetText("On"));
			}
		}

		private void OnButtonClearConfigClick(Button pButton)
		{
			this.StateOptionsClearIntroConfig();
		}

		private bool StateOptionsGetSoundGroup(SoundGroup pSoundGroup)
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
			SoundGroupPair soundGroupPair = xmlGameUserConfig.SoundVolumes.Find((SoundGroupPair element) => element.Id == pSoundGroup.ToString());
			// Reads as on when no pair exists or the value is exactly 1. Any other volume, such as
			// 0.5, reads as off.
			return soundGroupPair == null || soundGroupPair.Value == 1f;
		}

		private void StateOptionsClearIntroConfig()
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
			xmlGameUserConfig.UiHints = new List<UiHintPair>();
			xmlGameUserConfig.AcceptedLicense = false;
			xmlGameUserConfig.LastActivatedTrack = string.Empty;
			xmlGameUserConfig.LocationChosen = false;
			// Sets the visit count back to -1 along with the other reset intro fields.
			xmlGameUserConfig.MainMenuVisits = -1;
			xmlGameUserConfig.SeenLoadingHints = new List<string>();
			xmlGameUserConfig.ShowControlHint = true;
			// Saved immediately rather than waiting for OnDisable2.
			State.GetState<UserConfigState>().Save();
			if (State.GetState<UserConfigState>().GetConfig() == null)
			{
				GameLog.Error("empty config", null);
			}
		}

		private void StateOptionsInit()
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
			// When the config language is not in the edition list, languageIndex keeps its
			// previous value.
			for (int i = 0; i < this.languages.Length; i++)
			{
				if (xmlGameUserConfig.Language == this.languages[i])
				{
					this.languageIndex = i;
					break;
				}
			}
			this.LabelLanguageValue.SetText(Localizer.GetText("Lang-" + xmlGameUserConfig.Language));
			this.LabelVibrationValue.SetText(Localizer.GetText((!xmlGameUserConfig.Vibration) ? "Off" : "On"));
			this.LabelMusicValue.SetText(Localizer.GetText((!this.StateOptionsGetSoundGroup(SoundGroup.MUSIC)) ? "Off" : "On"));
			this.LabelSoundValue.SetText(Localizer.GetText((!this.StateOptionsGetSoundGroup(SoundGroup.AMBIENCE)) ? "Off" : "On"));
		}

		private void StateOptionsSetSoundGroup(SoundGroup pSoundGroup, bool pOn)
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig();
			string pId = pSoundGroup.ToString();
			SoundGroupPair soundGroupPair = xmlGameUserConfig.SoundVolumes.Find((SoundGroupPair element) => element.Id == pId);
			// On maps to 1 and off to 0. The pair is updated or added, and the volume is applied
			// to the SoundGroupManager right away.
			float num = (float)((!pOn) ? 0 : 1);
			if (soundGroupPair != null)
			{
				soundGroupPair.Value = num;
			}
			else
			{
				xmlGameUserConfig.SoundVolumes.Add(new SoundGroupPair
				{
					Id = pId,
					Value = num
				});
			}
			State.GetState<SoundGroupManager>().ApplyGroupVolume(pSoundGroup, num);
		}
	}
}
