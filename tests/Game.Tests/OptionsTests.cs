/*
 * Checks the race start menu's option code against the profile that a fresh RaceScene.Player call
 * gives each test, so a value kept by one test is not read by another. The preset and dress colour
 * tests are plain data checks. The ski setup test opens a real race under RaceScene.Lock, clicks
 * the setup screen's buttons, and then reads what the back button stored and what the race starts
 * with.
 */
using System.Collections.Generic;
using System.IO;
using App.Menu;
using App.Menus;
using App.Services;
using App.Skiing;
using Audio;
using Client;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The race start menu's options: ski setup presets and their profile key, the ski setup screen's sum rule and the
	// race that uses it (the race state loaded with the scene objects of RaceScene), the dress colours kept as strings.
	public class OptionsTests
	{
		[Fact]
		public void PresetsSumTo100AndAreKeptPerTrackAndWeatherUnderTheProfileKey()
		{
			XmlProfile player = RaceScene.Player();
			foreach (RaceSettings.Preset preset in new[] { RaceSettings.Preset.BEGINNER, RaceSettings.Preset.CLASSIC, RaceSettings.Preset.EXTREME, RaceSettings.Preset.BALANCED }) {
				RaceSettings settings = new RaceSettings(GameMode.DEFAULT, "Wen", Weather.ICE);
				settings.ApplyPreset(preset);
				Assert.Equal(100, settings.GetTotal());
				settings.SaveSettings();
				// The kept string is speed, turn and balance joined by hyphens. It is filed under
				// mode, track and weather run together, so Wen on ice gives the key DEFAULTWenICE.
				Assert.Equal(settings.SpeedValue + "-" + settings.TurnValue + "-" + settings.BalanceValue, player.Settings["DEFAULTWenICE"]);
				Assert.True(new RaceSettings(GameMode.DEFAULT, "Wen", Weather.ICE).IsSameAs(settings));
			}
			RaceSettings other = new RaceSettings(GameMode.DEFAULT, "Wen", Weather.SUN);
			// Sun makes a different key, so nothing is found and the constructor starts from the
			// beginner values.
			Assert.Equal(RaceSettings.BeginnerFirst, other.SpeedValue);

			// a kept value that does not sum to 100 is not used
			player.Settings["DEFAULTWenICE"] = "50-30-30";
			// 50 + 30 + 30 is 110, so the string is refused and the speed falls back to the
			// beginner value rather than 50.
			Assert.Equal(RaceSettings.BeginnerFirst, new RaceSettings(GameMode.DEFAULT, "Wen", Weather.ICE).SpeedValue);
		}

		[Fact]
		public void SkiSetupKeepsTheSumAt100AndTheRaceUsesTheChosenValues()
		{
			lock (RaceScene.Lock) {
				App.Skiing.RaceState race = RaceScene.OpenStartMenu(() => {
					Time.Advance(1f / 30f);
					AppHost.Get().Update();
				});
				RaceStartMenu menu = State.GetState<RaceStartMenu>();
				menu.ButtonSki.Clicked(menu.ButtonSki);
				SkiAdvancedOptions ski = State.GetState<SkiAdvancedOptions>();
				for (int i = 0; i < 5; i++) {
					ski.ButtonCarveMore.Clicked(ski.ButtonCarveMore);
				}
				Assert.Equal("100%", ski.LabelSum.Text);
				Assert.Equal("12", ski.LabelGripValue.Text);
				// Grip and speed buttons move one value alone, so the sum leaves 100 until another
				// value makes it up. Grip going from 12 to 11 gives 99%, and speed going from 74
				// to 75 gives 100% again, matching the stored 75-11-14.
				ski.ButtonGripLess.Clicked(ski.ButtonGripLess);
				Assert.Equal("99%", ski.LabelSum.Text);
				ski.ButtonSpeedMore.Clicked(ski.ButtonSpeedMore);
				Assert.Equal("100%", ski.LabelSum.Text);
				menu.ButtonBack.Clicked(menu.ButtonBack);
				Assert.Equal("75-11-14", State.GetState<ProfileManager>().GetConfig().Settings["DEFAULTKizSUN"]);
				Assert.Equal(75, race.GetStartTime().SpeedValue);
				race.Close();
			}
		}

		[Fact]
		public void DressColoursRoundTripThroughTheirProfileStrings()
		{
			XmlProfile player = RaceScene.Player();
			Color first = new AdLoading.HsvColor(0.3f, 0.7f, 1f).GetColor();
			Color second = new Color(0.0000123f, 0.5f, 1f);
			player.Settings["DressColor1"] = XmlProfile.ColorToString(first);
			player.Settings["DressColor2"] = XmlProfile.ColorToString(second);
			player.Settings["Dress"] = "3";
			DressData dress = new DressData(player.Settings);
			Assert.Equal(first, dress.DressColor1);
			Assert.Equal(second.r, dress.DressColor2.r, 6);
			Assert.Equal(second.g, dress.DressColor2.g);
			Assert.Equal(3, dress.DressId);
		}
	}
}
