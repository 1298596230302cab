/*
 * Plays a skier's audio from four sound groups on its BaseSetup: a ski sound whose clip depends on
 * weather and whose volume follows speed, plus landing, crash and flag-hit sounds. Update compares
 * the current airborne state and status with values kept from the previous call and starts or
 * stops sounds on changes. ReleaseClip unloads the loaded ski clip and is called from
 * SkierController.Teardown.
 */
using UnityEngine;

using Magic.Game.Common.User;

using App.Menu;
using B;
using b;
using AppCore;
using Audio;
using App.Ipc;
using E;
using Dynamics;

namespace App.Skiing
{
	public class SkierSounds
	{
		private const string AUDIO_RESOURCE_CARVE_NORMAL = "Sounds/Ski/ski_kurve_schnell3a.ogg";
		private const string AUDIO_RESOURCE_CARVE_BASIC = "Sounds/Ski/ski_carve2a.mp3";
		private const string AUDIO_RESOURCE_CARVE_LOOSE = "Sounds/Ski/ski_weich_langsamb.ogg";

		private ScriptSoundGroup tv_mSkierSoundSkiingSound;

		/// <summary>
		/// Holds the airborne result of IsLoaded from the last Update.
		/// </summary>
		private bool tv_mIsSkiing;

		private ScriptSoundGroup tv_mSkierSoundSkierLanding;
		private ScriptSoundGroup tv_mSkierSoundCrashing;
		private ScriptSoundGroup tv_mSkierSoundTriggerFlagSnowing;

		private SkierController tv_mSkierSimulation;
		/// <summary>
		/// Kept so crash and finish handling runs once per status change.
		/// </summary>
		private SkierBase.SkierStatus tv_mStatusBuffered = SkierBase.SkierStatus.BEFORE_START;

		public SkierSounds(SkierController simulatedSkier, Weather tv_weatherType)
		{
			tv_mSkierSimulation = simulatedSkier;

			tv_mSkierSoundSkiingSound = tv_mSkierSimulation.BaseSetup.SoundSki.gameObject.GetComponent<ScriptSoundGroup>();
			tv_mSkierSoundSkierLanding = tv_mSkierSimulation.BaseSetup.SoundLanding.gameObject.GetComponent<ScriptSoundGroup>();
			tv_mSkierSoundCrashing = tv_mSkierSimulation.BaseSetup.SoundCrashing.gameObject.GetComponent<ScriptSoundGroup>();
			tv_mSkierSoundTriggerFlagSnowing = tv_mSkierSimulation.BaseSetup.SoundFlagHit.gameObject.GetComponent<ScriptSoundGroup>();

			string resourceName = AUDIO_RESOURCE_CARVE_BASIC;
			if (tv_weatherType == Weather.SNOW)
			{
				resourceName = AUDIO_RESOURCE_CARVE_LOOSE;
			}
			else if (tv_weatherType == Weather.ICE)
			{
				resourceName = AUDIO_RESOURCE_CARVE_NORMAL;
			}

			AudioClip tv_newClip = TextureLoader.Load(null,resourceName) as AudioClip;

			if(tv_newClip == null) {
				GameLog.LogWarning("SkierSounds: Ski Sound not found: "+ resourceName, null);
			}

			// The previous clip is unloaded before being replaced.
			if(tv_mSkierSoundSkiingSound.audio.clip != null) {
				Resources.UnloadAsset(tv_mSkierSoundSkiingSound.audio.clip);
			}

			tv_mSkierSoundSkiingSound.audio.clip = tv_newClip;
			tv_mSkierSoundSkiingSound.audio.Stop();
		}

		public void ReleaseClip()
		{
			Resources.UnloadAsset(tv_mSkierSoundSkiingSound.audio.clip);
			tv_mSkierSoundSkiingSound.audio.clip = null;
		}

		public void Halt() {
			tv_mSkierSoundSkiingSound.Stop ();
		}

		// Update is called once per logical update
		public void Update(bool triggerFlagSound)
		{
			var mCurrentStatus = ((SkierBase)tv_mSkierSimulation).GetStatus();
			// Covers the statuses from STARTING to RACING by enum order.
			if (mCurrentStatus >= SkierBase.SkierStatus.STARTING && mCurrentStatus <= SkierBase.SkierStatus.RACING)
			{
				// Speed 15 gives volume 0.5; 30 or more gives 1.
				var v = tv_mSkierSimulation.HideModel() / 30.0f;
				v = Mathf.Min(v, 1.0f);

				tv_mSkierSoundSkiingSound.Volume = v;
				bool tv_mCurrentIsSkiingState = tv_mSkierSimulation.IsLoaded();
				// Takeoff stops the ski sound; landing restarts it at a random point in its first
				// second and plays the landing sound.
				if (this.tv_mIsSkiing != tv_mCurrentIsSkiingState)
				{
					if (tv_mCurrentIsSkiingState)
					{
						tv_mSkierSoundSkiingSound.Stop ();
					}
					else
					{
						tv_mSkierSoundSkiingSound.audio.time = UnityEngine.Random.Range(0f,1f);
						tv_mSkierSoundSkiingSound.Play ();
						tv_mSkierSoundSkierLanding.Play ();
					}
				}
				else
				{
					bool tv_mNextIsSkiingState = !tv_mCurrentIsSkiingState;

					// Staying on the ground restarts the ski sound if it has stopped playing.
					if (tv_mNextIsSkiingState && !tv_mSkierSoundSkiingSound.audio.isPlaying)
					{
						tv_mSkierSoundSkiingSound.audio.time = UnityEngine.Random.Range(0f,1f);
						tv_mSkierSoundSkiingSound.Play ();
					}
				}

				this.tv_mIsSkiing = tv_mCurrentIsSkiingState;
			}
			else if (tv_mStatusBuffered != mCurrentStatus)
			{
				switch (mCurrentStatus)
				{
				case SkierBase.SkierStatus.CRASHING:
					Halt();
					// The crash sound plays only when CrashDistance is above zero, which only
					// obstacle crashes set.
					if(tv_mSkierSimulation.CrashDistance > 0.0f) {
						tv_mSkierSoundCrashing.Play ();
					}
					break;
				
				case SkierBase.SkierStatus.FINISHED:
					Halt();
					break;
				}
			}

			if (triggerFlagSound)
			{
				tv_mSkierSoundTriggerFlagSnowing.Play();
			}

			tv_mStatusBuffered = mCurrentStatus;
		}
	}
}
