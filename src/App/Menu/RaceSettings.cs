/*
 * Three integer weights for speed, turning and balance, which must be non-negative and sum to 100,
 * kept per combination of mode, track and weather. The lookup constructor reads them from the
 * profile config's Settings dictionary under a key made by concatenating mode, track and weather,
 * stored as "speed-turn-balance". It falls back to the beginner preset when the entry is missing
 * or invalid. SaveSettings writes back under the same key. Each of the five presets supplies a
 * fixed triple summing to 100.
 */
using System;
using ProtoBuf;
using Magic.Game.Common.User;
using AppCore;
using Client;

namespace App.Menu
{
	[ProtoContract]
	public class RaceSettings
	{
		public RaceSettings()
		{
		}

		public RaceSettings(RaceSettings other)
		{
			this.Mode = other.Mode;
			this.TrackName = other.TrackName;
			this.WeatherKind = other.WeatherKind;
			this.SpeedValue = other.SpeedValue;
			this.TurnValue = other.TurnValue;
			this.BalanceValue = other.BalanceValue;
		}

		public RaceSettings(GameMode mode, string track, Weather weather)
		{
			this.Mode = mode;
			this.TrackName = track;
			this.WeatherKind = weather;
			XmlDictionary settings = State.GetState<ProfileManager>().GetConfig().Settings;
			string text;
			// Example: a stored "35-50-15" passes; "40-40-40" sums to 120 and is replaced by
			// 70/15/15.
			if (settings.TryGetValue(mode + track + weather, out text))
			{
				string[] array = text.Split(new char[]
				{
					'-'
				});
				// With any other number of parts, the weights stay 0, the total fails the sum
				// check, and the beginner preset is applied.
				if (array.Length == 3)
				{
					this.SpeedValue = GameLog.ParseInt(array[0], -1, 10);
					this.TurnValue = GameLog.ParseInt(array[1], -1, 10);
					this.BalanceValue = GameLog.ParseInt(array[2], -1, 10);
				}
				// Mode, track and weather were just assigned from the same values, so in practice
				// this checks only the weight rules.
				if (!this.MatchesKey(this.Mode, this.TrackName, this.WeatherKind))
				{
					GameLog.A(LogCat.PHYSICS, "ski settings not valid, resetting to default");
					this.ResetToBeginner();
				}
			}
			else
			{
				this.ResetToBeginner();
			}
		}

		public bool IsSpeedValid()
		{
			// True for 50 or more. Among the presets, only beginner (70) passes; the others range
			// from 25 to 35.
			return this.SpeedValue >= MinimumFirstValue;
		}

		public bool IsSameAs(RaceSettings other)
		{
			return this.Mode == other.Mode && this.TrackName == other.TrackName && this.WeatherKind == other.WeatherKind && this.SpeedValue == other.SpeedValue && this.TurnValue == other.TurnValue && this.BalanceValue == other.BalanceValue;
		}

		public bool MatchesKey(GameMode mode, string track, Weather weather)
		{
			// Besides matching the key, every weight must be non-negative and the total must be
			// exactly 100.
			return mode == this.Mode && track == this.TrackName && weather == this.WeatherKind && this.HasValidValues();
		}

		public void ResetToBeginner()
		{
			this.ApplyPreset(RaceSettings.Preset.BEGINNER);
		}

		public void SaveSettings()
		{
			XmlDictionary settings = State.GetState<ProfileManager>().GetConfig().Settings;
			// Uses the same key as the lookup constructor, so a later lookup with this mode, track
			// and weather finds these values.
			settings[this.Mode + this.TrackName + this.WeatherKind] = string.Concat(new object[]
			{
				this.SpeedValue,
				"-",
				this.TurnValue,
				"-",
				this.BalanceValue
			});
		}

		public void ApplyPreset(RaceSettings.Preset preset)
		{
			// A value outside the five cases leaves the weights unchanged.
			switch (preset)
			{
			case RaceSettings.Preset.BALANCED:
				this.SpeedValue = BalancedFirst;
				this.TurnValue = BalancedSecond;
				this.BalanceValue = BalancedThird;
				break;
			case RaceSettings.Preset.BEGINNER:
				this.SpeedValue = BeginnerFirst;
				this.TurnValue = BeginnerSecond;
				this.BalanceValue = BeginnerThird;
				break;
			case RaceSettings.Preset.CLASSIC:
				this.SpeedValue = ClassicFirst;
				this.TurnValue = ClassicSecond;
				this.BalanceValue = ClassicThird;
				break;
			case RaceSettings.Preset.EXTREME:
				this.SpeedValue = ExtremeFirst;
				this.TurnValue = ExtremeSecond;
				this.BalanceValue = ExtremeThird;
				break;
			case RaceSettings.Preset.CUSTOM:
				this.SpeedValue = CustomFirst;
				this.TurnValue = CustomSecond;
				this.BalanceValue = CustomThird;
				break;
			}
		}

		public int GetTotal()
		{
			return this.SpeedValue + this.TurnValue + this.BalanceValue;
		}

		private bool HasValidValues()
		{
			bool flag = this.SpeedValue >= 0 && this.TurnValue >= 0 && this.BalanceValue >= 0;
			return flag && this.GetTotal() == 100;
		}

		public const int BalancedFirst = 33;

		public const int BalancedSecond = 33;

		public const int BalancedThird = 34;

		public const int BeginnerFirst = 70;

		public const int BeginnerSecond = 15;

		public const int BeginnerThird = 15;

		public const float MinimumFirstValue = 50f;

		public const int ClassicFirst = 35;

		public const int ClassicSecond = 50;

		public const int ClassicThird = 15;

		public const int CustomFirst = 33;

		public const int CustomSecond = 33;

		public const int CustomThird = 34;

		public const int ExtremeFirst = 25;

		public const int ExtremeSecond = 15;

		public const int ExtremeThird = 60;

		[ProtoMember(1)]
		public int SpeedValue;

		[ProtoMember(6)]
		public GameMode Mode;

		[ProtoMember(2)]
		public int TurnValue;

		[ProtoMember(3)]
		public int BalanceValue;

		[ProtoMember(4)]
		public string TrackName;

		[ProtoMember(5)]
		public Weather WeatherKind;

		public enum Preset
		{
			BEGINNER,
			CLASSIC,
			EXTREME,
			CUSTOM,
			BALANCED
		}
	}
}
