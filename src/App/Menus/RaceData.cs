/*
 * Holds a race replay record that protobuf-net serializes, stored as a base64 string.
 * SerializeToString stamps the current Version before writing. CreateFromModel decodes,
 * deserializes into the requested RaceData type and rejects records older than CurrentVersion.
 * TryLoad is the entry point for the plain RaceData type.
 */
using UnityEngine;
using System;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

using AppCore;
using App.Services;

namespace App.Menus
{
	/// <summary>
	/// Stores new information inside of the race replay.
	/// </summary>
	[ProtoContract()]
	public class RaceData
	{
		/// <summary>
		/// Defines all existing types of replays.
		/// </summary>
		public enum DataType
		{
			/// <summary>
			/// -1 marks an unset type, and ResetData writes it into DataTypeId.
			/// </summary>
			DATATYPE_NONE = -1	,
			DATATYPE_TRAINING	= 0	,
			DATATYPE_QUALIFYING	,
			DATATYPE_TOURNAMENT	,
			DATATYPE_TOURNAMENT_CLOSED	,
			DATATYPE_BROADCAST	,
			DATATYPE_CASH	,

			/// <summary>
			/// Counts the real types: TRAINING through CASH gives 6.
			/// </summary>
			DATATYPE_QUANTITY
		}
		/// <summary>
		/// Written into Version on every serialize. Loaded records with a lower Version are
		/// refused.
		/// </summary>
		public const int CurrentVersion = 1;
		[ProtoMember(4)]	public int				Credit             ;
		[ProtoMember(6)]	public int				Distance           ;
		[ProtoMember(7)]	public int				FinalTime           ;
		[ProtoMember(2)]	public KeyEventStream			KeyEvents                 ;
		[ProtoMember(3)]	public int				OperatingSystem       ;
		[ProtoMember(5)]	public int				PhysicsVersion;
		[ProtoMember(12)]
		public MarginData Configuration;
		[ProtoMember(11)]
		public ProfileFields Player;
		[ProtoMember(9)]
		public int DataTypeId;
		/// <summary>
		/// Serialized through the Version property as member 1, not as a field.
		/// </summary>
		private int version;
		[ProtoMember(8)]
		protected int topSpeed;
		
		public RaceData()
		{
		}

		public RaceData(DataType dataType, int credit, ProfileFields environment, MarginData configuration)
		{
			this.DataTypeId = (int)dataType;
			this.Credit = credit;
			this.Player = environment;
			this.Configuration = configuration;
			this.KeyEvents = new KeyEventStream();
		}

		public int GetTopSpeed()
		{
			return this.topSpeed;
		}

		public void SetTopSpeed(int speed)
		{
			// Only types above 0 store a top speed, so TRAINING (0) and NONE (-1) keep the old
			// value.
			if (this.DataTypeId > 0)
			{
				this.topSpeed = speed;
			}
		}

		[ProtoMember(1)]
		public int Version
		{
			get
			{
				return this.version;
			}
			protected set
			{
				this.version = value;
			}
		}

		public override string ToString()
		{
			string text = "RaceData:";
			int count = (!(this.KeyEvents == null)) ? this.KeyEvents.GetStateEvents().Count : 0;
			text = text + " KeyEventsCount=" + count;
			text = text + " OperatingSystem=" + this.OperatingSystem;
			text = text + " Credit=" + this.Credit;
			text = text + " PhysicsVersion=" + this.PhysicsVersion;
			text = text + " Distance=" + this.Distance;
			text = text + " FinalTime=" + this.FinalTime;
			text = text + " TopSpeed=" + this.GetTopSpeed();
			return text + " DataType=" + this.DataTypeId;
		}

		/// <summary>
		/// Resets the race data to its default values.
		/// </summary>
		public virtual void ResetData()
		{
			this.OperatingSystem = (int)Application.platform;
			this.Credit   = 0;
			this.PhysicsVersion = 0;
			this.Distance	= 0;
			this.FinalTime		= 0;
			// Runs while DataTypeId still holds the old type, so the speed is cleared only if that
			// type was above 0. DataTypeId becomes -1 afterwards.
			this.SetTopSpeed(0);
			this.DataTypeId = -1;
		}

		protected static T CreateFromModel<T>(string data, RuntimeTypeModel model) where T : class
		{
			// T must be RaceData or a subclass, and empty input yields null without logging.
			if (!typeof(RaceData).IsAssignableFrom(typeof(T)) || string.IsNullOrEmpty(data))
			{
				return null;
			}
			RaceData raceData = null;
			try
			{
				byte[] array = Convert.FromBase64String(data);
				using (MemoryStream memoryStream = new MemoryStream(array))
				{
					// A null model falls back to a fresh default protobuf-net type model.
					if (model == null)
					{
						model = TypeModel.Create();
					}
					// Deserializing with typeof(T) builds the requested subclass. Bad base64 or
					// protobuf data throws, which is logged and returns null.
					raceData = (model.Deserialize(memoryStream, raceData, typeof(T)) as RaceData);
				}
			}
			catch (Exception ex)
			{
				GameLog.LogError(ex.Message, null);
				return null;
			}
			T result = raceData as T;
			if (result == null)
			{
				GameLog.LogError("CreateFromModel failed.", null);
				return null;
			}
			// For example, a record with Version 0 is rejected while CurrentVersion is 1.
			if (raceData.Version < CurrentVersion)
			{
				GameLog.LogError("CreateFromModel wrong version: " + raceData.Version, null);
				return null;
			}
			return result;
		}

		public static bool TryLoad(string data, out RaceData raceData)
		{
			raceData = RaceData.CreateFromModel<RaceData>(data, null);
			return raceData != null;
		}

		/// <summary>
		/// Creates the serialized base64 string.
		/// </summary>
		/// <param name="model">Model.</param>
		protected string SerializeToString(RaceData data, RuntimeTypeModel model)
		{
			// Setting the version first makes the written record pass the version check in
			// CreateFromModel.
			this.Version = CurrentVersion;
			if (model == null)
			{
				model = TypeModel.Create();
			}
			string result;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					model.Serialize(memoryStream, this);
					result = Convert.ToBase64String(memoryStream.ToArray());
					return result;
				}
			}
			catch (Exception ex)
			{
				GameLog.LogException("RaceData.CreateSerializedString failed:", ex, null);
				if (ex.InnerException != null)
				{
					GameLog.LogWarning("InnerException:\n" + ex.InnerException.Message, null);
				}
			}
			// Callers get an empty string on failure, and CreateFromModel turns that into null.
			result = string.Empty;
			return result;
		}

		public virtual string Serialize()
		{
			return this.SerializeToString(this, null);
		}
	}
}
