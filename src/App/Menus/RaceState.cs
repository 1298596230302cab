using UnityEngine;

using AppCore;
using Magic.Game.Common.User;

namespace App.Menus
{
	public abstract class RaceState : RaceStartState
	{
		public enum GhostType
		{
			UNDEFINED			= -1,
			TRAINING			= 0,
			QUALIFYING			,
			TOURNAMENT			,
			PRIVATETOURNAMENT	,
			SAVED				,
			
			QUANTITY
		}

		public int	Laps;
		
		/// <summary>
		/// Compared directly against GetRaceTime, in the same unit.
		/// </summary>
		private const float	TimeLimit	= 660f;

		/// <summary>
		/// Scale to restore when unpausing; Time.timeScale itself is 0 while paused.
		/// </summary>
		private float timeScale;
		private int checkpoint;
		private float startTime;
		private GameMode gameMode;
		private RaceType raceType;
		private int trackId;
		private string trackName;
		private Weather weather;
		private bool paused;
		private bool loaded;

		protected RaceState()
		{
		}
		
		#region ports
		/// <summary>
		/// Gets the checkpoint.
		/// </summary>
		/// <returns>The checkpoint.</returns>
		public int GetCheckpoint()
		{
			return this.checkpoint;
		}

		protected void SetCheckpoint(int value)
		{
			this.checkpoint = value;
		}

		/// <summary>
		/// Gets the start time.
		/// </summary>
		/// <returns>The start time.</returns>
		public float GetStartTime()
		{
			return this.startTime;
		}

		protected void SetStartTime(float value)
		{
			this.startTime = value;
		}

		/// <summary>
		/// Gets the adjusted time.
		/// </summary>
		/// <returns>The adjusted time.</returns>
		public float GetRaceTime()
		{
			return this.GetStartTime() - GameLog.g();
		}

		/// <summary>
		/// Gets the GameMode.
		/// </summary>
		/// <returns>The game mode.</returns>
		public GameMode GetGameMode()
		{
			return this.gameMode;
		}

		protected void SetGameMode(GameMode value)
		{
			this.gameMode = value;
		}

		/// <summary>
		/// Gets the type of the race.
		/// </summary>
		/// <returns>The race type.</returns>
		public RaceType GetRaceType()
		{
			return this.raceType;
		}

		protected void SetRaceType(RaceType value)
		{
			this.raceType = value;
		}

		/// <summary>
		/// Gets the track identifier.
		/// </summary>
		/// <returns>The track identifier.</returns>
		public int GetTrackId()
		{
			return this.trackId;
		}

		protected void SetTrackId(int value)
		{
			this.trackId = value;
		}

		/// <summary>
		/// Gets the track.
		/// </summary>
		/// <returns>The track.</returns>
		public string GetTrackName()
		{
			return this.trackName;
		}

		protected void SetTrackName(string value)
		{
			this.trackName = value;
		}

		/// <summary>
		/// Gets the Weather.
		/// </summary>
		/// <returns>The weather.</returns>
		public Weather GetWeather()
		{
			return this.weather;
		}

		protected void SetWeather(Weather value)
		{
			this.weather = value;
		}
		#endregion

		/// <summary>
		/// Returns true if the race time exceeds the time limit.
		/// </summary>
		/// <returns>True if the time limit is exceeded.</returns>
		public bool IsTimeLimitExceeded()
		{
			return this.GetRaceTime() > TimeLimit;
		}
		
		#region new ports
		public bool IsPaused()
		{
			return this.paused;
		}
		
		protected void SetPaused(bool value)
		{
			this.paused = value;
		}
		
		public bool IsLoaded()
		{
			return this.loaded;
		}
		
		protected void SetLoaded(bool value)
		{
			this.loaded = value;
		}
		
		public float GetTimeLimit()
		{
			return TimeLimit;
		}
		#endregion

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.SetGameMode(GameMode.DEFAULT);
			this.SetCheckpoint(0);
			this.SetStartTime(0f);
			// Only the stored scale is reset; Time.timeScale keeps its value until ApplyPause or
			// SetTimeScale runs.
			this.timeScale = 1f;
			// Level of detail stays off until OnLateEnable clears the old camera and turns it back
			// on.
			LevelOfDetail.Enabled = false;
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			LevelOfDetail.CameraTransform = null;
			LevelOfDetail.Enabled = true;
		}

		/// <summary>
		/// Converts a RaceType to a DataType.
		/// </summary>
		/// <returns>The RaceType to DataType conversion.</returns>
		/// <param name="raceType">The RaceType to convert.</param>
		public static RaceData.DataType ToRaceDataType(RaceType raceType) 
		{
			switch (raceType) 
			{
				case RaceType.TRAINING		: 
					return RaceData.DataType.DATATYPE_TRAINING;
				case RaceType.QUALIFYING	: 
					return RaceData.DataType.DATATYPE_QUALIFYING;
				case RaceType.TOURNAMENT	: 
					return RaceData.DataType.DATATYPE_TOURNAMENT;
				// Friend matches are stored the same way as closed tournaments.
				case RaceType.FRIENDMATCH	:
				case RaceType.TOURNAMENT_CLOSED:
					return RaceData.DataType.DATATYPE_TOURNAMENT_CLOSED;
				case RaceType.CASH			: 
					return RaceData.DataType.DATATYPE_CASH;
				// Private tournaments are stored as qualifying data but get their own ghost type
				// in ToGhostType.
				case RaceType.PRIVATETOURNAMENT: 
					return RaceData.DataType.DATATYPE_QUALIFYING;
				// Any other type logs a warning and yields DATATYPE_NONE, for which SetTopSpeed
				// stores nothing.
				default		: 
					GameLog.LogWarning("ConvertRaceTypeToDataType(): RaceType '" + raceType + "' not supported", null);
					return RaceData.DataType.DATATYPE_NONE;
			}
		}

		/// <summary>
		/// Converts a RaceType to a GhostType.
		/// </summary>
		/// <returns>The GhostType.</returns>
		/// <param name="raceType">The RaceType to convert.</param>
		public static GhostType ToGhostType(RaceType raceType)
		{
			switch (raceType) 
			{
				case RaceType.TRAINING		: 
					return GhostType.TRAINING;
				case RaceType.QUALIFYING	: 
					return GhostType.QUALIFYING;
				case RaceType.TOURNAMENT	: 
				case RaceType.TOURNAMENT_CLOSED:
					return GhostType.TOURNAMENT;
				case RaceType.PRIVATETOURNAMENT: 
					return GhostType.PRIVATETOURNAMENT;
				// Cash and friend matches get no ghost type, without a warning, unlike
				// ToRaceDataType. SAVED is never returned here.
				default		: 
					return GhostType.UNDEFINED;
			}
		}

		/// <summary>
		/// Sets the loaded flag.
		/// </summary>
		/// <param name="loaded">The new loaded state.</param>
		public virtual void HandleLoaded(bool loaded)
		{
			this.SetLoaded(loaded);
		}

		/// <summary>
		/// Sets the checkpoint and the start time.
		/// </summary>
		/// <param name="checkpoint">Checkpoint.</param>
		/// <param name="time">Time.</param>
		public virtual void Initialize(int checkpoint, float time)
		{
			this.SetCheckpoint(checkpoint);
			// GetRaceTime subtracts the current GameLog.g() from this sum, so it yields time minus
			// the growth of g() since this call: time 30 and a rise of 5 give 25.
			this.SetStartTime(time + GameLog.g());
		}

		/// <summary>
		/// Applies the specified pause state.
		/// </summary>
		/// <param name="paused">True will pause the game.</param>
		public virtual void ApplyPause(bool paused)
		{
			this.SetPaused(paused);
			// Pausing forces 0; unpausing restores the last scale given to SetTimeScale.
			Time.timeScale = ((!this.IsPaused()) ? this.timeScale : 0f);
		}
		
		/// <summary>
		/// Sets the time scale.
		/// </summary>
		/// <param name="scale">The time scale.</param>
		public void SetTimeScale(float scale)
		{
			this.timeScale = scale;
			// While paused, the new scale is only remembered and is applied on unpause.
			Time.timeScale = ((!this.IsPaused()) ? scale : 0f);
		}

		public abstract void BuildRaceContext();
	}
}
