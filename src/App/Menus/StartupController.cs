/*
 * Root host of the app: on enable it reads the version hash, picks a device quality tier, and sets
 * localizer parameters and audio volumes. It then attaches the channel and asset replacement
 * managers, sets RaceStartState's LoadCompleted to open the mode menu, and sets ModeMenu's play
 * action to open RaceStartState. The ad slot registry is attached late and refreshed after each of
 * these transitions. DeviceQuality is static and is read by ApplyAudioSettings, so OnEnable2 calls
 * DetectDeviceQuality first. License denial events open the license cancel state; the license
 * plugin itself is initialized only on Android with the feature flag on.
 */
namespace App.Menus
{
	using UnityEngine;
	using System;
	using System.IO;
	using Magic.Gui.Unity;
	using System.Xml;
	using Magic.Game.Common;
	using System.Xml.Serialization;
	using Magic.Game.Common.User;
	using System.Runtime.CompilerServices;
	using AppCore;
	using Audio;
	using AdLoading;
	using Client;
	using App.Services;

	public class StartupController : AppHost
	{
		public static XmlAppQuality DeviceQuality;

		public override void OnDisable2()
		{
			base.OnDisable2();
			this.c().RemoveChild(State.GetState<ChannelManager>());
			this.c().RemoveChild(State.GetState<AssetReplacementManager>());
			this.c().RemoveChild(State.GetState<AdSlotRegistry>());
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			if (PD != null)
			{
				string versionHash = PD.Get("versionhash");
				// An empty hash or the literal OK means no update; any other value marks an update
				// as required.
				if (versionHash.Length > 0 && versionHash != "OK")
				{
					GameLog.Log("got versionhash " + versionHash, null);
					State.GetState<EditionState>().SetUpdateRequired(true);
				}
				else
				{
					GameLog.Log("got no versionhash " + versionHash, null);
				}
			}
			this.DetectDeviceQuality();
			this.SetupLocalizer();
			this.ApplyAudioSettings();
			ControlNode.GetNode().AddChild(State.GetState<ChannelManager>());
			ControlNode.GetNode().AddChild(State.GetState<AssetReplacementManager>());
			State.GetState<AssetReplacementManager>().Edition = State.GetState<EditionState>().Edition.Id;
			// Registers AdImage.Create with the GUI reader so layouts can build that control from
			// XML nodes.
			Magic.Gui.Unity.Reader.GuiReader.AddControlFactory(new Func<State, XmlNode, Magic.Gui.Unity.Controls.Control>(AdImage.Create));
			State.GetState<ModeMenu>().GotoModePlayAction = new Action(this.OpenPlayMode);
			State.GetState<RaceStartState>().LoadCompleted = new Action(this.OpenModeMenu);
			State.GetState<AdSlotRegistry>().Refresh();
			if (GameLog.b() == MagicBuildTarget.Android && FeatureFlags.IsEnabled)
			{
				string productId = State.GetState<global::b.AppConfigLoader>().Package.ProductIdentifier;
				string publicKey = "YOUR_LICENSE_PUBLIC_KEY";
				ControlNode.GetNode().AddChild(State.GetState<LicensePluginManager>());
				State.GetState<LicensePluginManager>().Initialize(productId, SystemInfo.deviceUniqueIdentifier, publicKey);
			}
		}

		public override void OnEvent(object evt, ref bool handled)
		{
			base.OnEvent(evt, ref handled);
			LicensePluginManager.LicenseDeniedEvent deniedEvent = evt as LicensePluginManager.LicenseDeniedEvent;
			if (deniedEvent != null)
			{
				// The same cancel state instance is reused, so its retry flag is set from the
				// latest event before it is added again.
				State cancelState = State.GetState<LicenseCancelState>();
				if (cancelState.IsOpen())
				{
					cancelState.j();
				}
				LicenseCancelState licenseCancelState = State.GetState<LicenseCancelState>();
				licenseCancelState.RetryAvailable = deniedEvent.Retryable;
				AddChild(licenseCancelState);
			}
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			ControlNode.GetNode().AddChild(State.GetState<AdSlotRegistry>());
		}

		public override void CheckDebugShortcut()
		{
			base.CheckDebugShortcut();
			// F9 reapplies localization only in dev mode with debug shortcuts enabled.
			if (GameLog.A(DebugFlags.DevMode) && AppHost.DebugShortcutsEnabled() && Input.GetKeyDown(KeyCode.F9))
			{
				this.ResetToRoot();
			}
		}

		public virtual void OpenModeMenu()
		{
			// Tournament info survives only when the configured race type is a tournament.
			if (State.GetState<UserConfigState>().GetConfig().RaceType != (int)RaceType.TOURNAMENT)
			{
				State.GetState<ModeMenu>().TournamentInfo = null;
			}
			this.AddChild<ModeMenu>(ChildOptions.None);
			State.GetState<AdSlotRegistry>().Refresh();
		}

		public virtual void OpenPlayMode()
		{
			this.AddChild<RaceStartState>(ChildOptions.None);
			State.GetState<AdSlotRegistry>().Refresh();
		}

		public void ResetToRoot()
		{
			this.SetupLocalizer();
			Localizer.Reload();
			Magic.Gui.Unity.Controls.Control.LocalizeAll(ControlNode.GetNode());
		}

		public void ApplyAudioSettings()
		{
			AudioListener.volume = this.GetSoundVolume("VOLUME");
			SoundGroupManager soundGroupManager = State.GetState<SoundGroupManager>();
			float ambienceVolume = this.GetSoundVolume(SoundGroupManager.SoundGroup.AMBIENCE.ToString());
			soundGroupManager.ApplyGroupVolume(SoundGroupManager.SoundGroup.AMBIENCE, ambienceVolume);
			soundGroupManager.ApplyGroupVolume(SoundGroupManager.SoundGroup.MUSIC, this.GetSoundVolume(SoundGroupManager.SoundGroup.MUSIC.ToString()));
			if (Application.platform == RuntimePlatform.Android)
			{
				// Without a detected tier, Android is treated as level 2; only tiers below 2 get
				// SetPriorityLevel(0), e.g. level 1 does and level 2 doesn't.
				int qualityLevel = 2;
				if (DeviceQuality != null)
				{
					qualityLevel = DeviceQuality.Level;
				}
				if (qualityLevel < 2)
				{
					soundGroupManager.SetPriorityLevel(0);
				}
			}
		}

		private float GetSoundVolume(string soundId)
		{
			// The user's setting wins, then the app's default config; a group found in neither
			// plays at full volume 1.
			SoundGroupPair pair = State.GetState<UserConfigState>().GetConfig().SoundVolumes.Find((SoundGroupPair sound) => sound.Id == soundId)
				?? ConfigApp.Get<XmlUserConfig>().SoundVolumes.Find((SoundGroupPair sound) => sound.Id == soundId);
			return pair == null ? 1f : pair.Value;
		}

		private void DetectDeviceQuality()
		{
			GameLog.Log(LogCat.PHYSICS, "HW: Model=" + DeviceInfo.GetDeviceModel(), null);
			GameLog.Log(LogCat.PHYSICS, "HW: Cpu=" + DeviceInfo.GetProcessorType(), null);
			string cpuFreqText = DeviceInfo.GetProcessorFrequency();
			// An empty frequency string counts as 0 for the spec-based lookup.
			int cpuFreq = cpuFreqText != string.Empty ? Convert.ToInt32(cpuFreqText) : 0;
			GameLog.Log(LogCat.PHYSICS, "HW: CpuFreq=" + cpuFreq, null);
			GameLog.Log(LogCat.PHYSICS, "HW: Width=" + Screen.width, null);
			GameLog.Log(LogCat.PHYSICS, "HW: Height=" + Screen.height, null);
			// Without a device quality section, DeviceQuality keeps its previous value.
			if (!ConfigApp.HasSection<XmlAppSectionDeviceQuality>())
			{
				return;
			}
			XmlAppSectionDeviceQuality section = ConfigApp.Get<XmlAppSectionDeviceQuality>();
			// An exact device model match is tried first; only if it yields nothing is the tier
			// derived from CPU type, frequency and screen size.
			DeviceQuality = section.GetQualityByDevice(DeviceInfo.GetDeviceModel());
			if (DeviceQuality != null)
			{
				GameLog.Log(LogCat.PHYSICS, "found quality by device", null);
				return;
			}
			DeviceQuality = section.GetQualityBySpecs(DeviceInfo.GetProcessorType(), cpuFreq, Screen.width, Screen.height);
			if (DeviceQuality != null)
			{
				GameLog.Log(LogCat.PHYSICS, "found quality by specs", null);
			}
		}

		private void SetupLocalizer()
		{
			XmlUserConfig userConfig = State.GetState<UserConfigState>().GetConfig();
			EditionState editionState = State.GetState<EditionState>();
			XmlAppEdition edition = editionState.Edition;
			// Parameters are cleared first so a reload, as in ResetToRoot, starts from only these
			// four.
			Localizer.ClearParameters();
			Localizer.SetParameter("language", userConfig.Language);
			Localizer.SetParameter("edition", edition.Id);
			Localizer.SetParameter("platform", Enum.GetName(typeof(MagicBuildTarget), GameLog.b()));
			Localizer.SetParameter("package", editionState.GetTemplateId());
		}
	}
}
