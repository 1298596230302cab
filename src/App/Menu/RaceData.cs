/*
 * Replay record for one race, extending the shared race data with checkpoint times, device type,
 * game mode and a copy of the race settings. Serialize and TryLoad each build a fresh protobuf
 * type model that registers this class and DressData as subtypes. Derived fields therefore
 * round-trip through this pair of methods.
 */
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using System.IO;
using Magic.Game.Common.User;
using AppCore;
using App.Menus;

namespace App.Menu
{
	[ProtoContract]
	public class RaceData : App.Menus.RaceData
	{
		public RaceData()
		{
		}

		public RaceData(App.Menus.RaceData.DataType type, int length, ProfileFields serverstate, DressData userdata, RaceSettings settings, GameMode mode) : base(type, length, serverstate, userdata)
		{
			this.SetSettings(settings);
			// The build target becomes a small integer following the DeviceTypes order: iPhone 1,
			// Android 2, anything else 0.
			switch (GameLog.b())
			{
			case MagicBuildTarget.iPhone:
				this.DeviceType = (int)DeviceTypes.IPHONE;
				break;
			case MagicBuildTarget.Android:
				this.DeviceType = (int)DeviceTypes.ANDROID;
				break;
			default:
				this.DeviceType = (int)DeviceTypes.DEFAULT;
				break;
			}
			this.gameModeValue = (int)mode;
		}

		/// <summary>
		/// Returns the game mode that was stored as an int in the constructor.
		/// </summary>
		public GameMode GetTopSpeed()
		{
			return (GameMode)this.gameModeValue;
		}

		public int GetCheckpoint()
		{
			return this.CurrentCheckpoint;
		}

		/// <summary>
		/// Writes CurrentCheckpoint only when DataTypeId is positive; otherwise the call does
		/// nothing, and that includes the call from ResetData.
		/// </summary>
		public void SetTopSpeed(int checkpoint)
		{
			if (this.DataTypeId > 0)
			{
				this.CurrentCheckpoint = checkpoint;
			}
		}

		public RaceSettings GetSettings()
		{
			return this.raceSettings;
		}

		public void SetSettings(RaceSettings settings)
		{
			// Stores a copy, so later changes to the caller's object do not reach this record.
			// GetSettings, however, returns the stored instance itself.
			this.raceSettings = new RaceSettings(settings);
		}

		public override void ResetData()
		{
			base.ResetData();
			this.CheckpointTimes.Clear();
			this.CheckpointCount = 0;
			this.SetTopSpeed(0);
		}

		public override string Serialize()
		{
			string result = this.SerializeToString(this, CreateTypeModel());
			// Logs the string length divided by 1024; for example, 2048 characters log as 2kB.
			GameLog.Log(LogCat.PHYSICS, "RaceGameData size=" + (float)result.Length / 1024f + "kB", null);
			return result;
		}

		public override string ToString()
		{
			string text = base.ToString();
			return text + " CheckPointTimes.Count=" + this.CheckpointTimes.Count;
		}

		public static bool TryLoad(string modelstring, out RaceData game)
		{
			game = CreateFromModel<RaceData>(modelstring, CreateTypeModel());
			return game != null;
		}

		private static RuntimeTypeModel CreateTypeModel()
		{
			RuntimeTypeModel runtimeTypeModel = TypeModel.Create();
			// Tag 10 lets the serializer write and read this subclass through the base contract.
			// DressData is registered under MarginData with tag 1.
			runtimeTypeModel[typeof(App.Menus.RaceData)].AddSubType(SubTypeTag, typeof(RaceData));
			runtimeTypeModel[typeof(MarginData)].AddSubType(1, typeof(DressData));
			return runtimeTypeModel;
		}

		private const int SubTypeTag = 10;

		[ProtoMember(1)]
		public List<int> CheckpointTimes = new List<int>();

		[ProtoMember(4)]
		public int CheckpointCount;

		[ProtoMember(7)]
		public int FinishTick;

		[ProtoMember(3)]
		public int DeviceType;

		[ProtoMember(9)]
		private int gameModeValue;

		[ProtoMember(5)]
		protected int CurrentCheckpoint;

		[ProtoMember(6)]
		private RaceSettings raceSettings;

		public enum DeviceTypes
		{
			DEFAULT,
			IPHONE,
			ANDROID
		}
	}
}
