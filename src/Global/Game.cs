/*
 * Startup controller that begins the menu walk with the game's menu builder and license-test
 * config. On enable it sets music to half volume, initializes the Fb plugin with the edition's app
 * id, sets up audio on Android, and starts AdMob ads and Flurry sessions only when their ids are
 * set. Disabling destroys the ad before the base teardown.
 */
using System.Xml.Serialization;
using App.Menus;
using App.Services;
using App.Skiing;
using AppCore;
using Audio;
using Dynamics;
using UnityEngine;
using Magic.Gui.Unity.Controls;

public class Game : StartupController
{
	public override string ProfileExchangeServer
	{
		get
		{
			return "http://203.0.113.8:8000/sc13/server";
		}
	}

	public override void StartMenuWalk()
	{
		G.MenuWalk.Begin(new GameMenuBuilder(), new LicenseTestConfig());
	}

	public override void OnEnable2()
	{
		base.OnEnable2();
		State.GetState<SoundGroupManager>().SetGroupVolume(SoundGroupManager.SoundGroup.MUSIC, 0.5f);
		XmlGameSettings xmlGameSettings = (XmlGameSettings)State.GetState<EditionState>().GameSettings;
		State.GetState<FbPluginManager>().Call("init", new string[]
		                                       {
					xmlGameSettings.FbAppId
			});
		if (Application.platform == RuntimePlatform.Android)
		{
			State.GetState<AudioPluginManager>().InitAudio(1000);
		}
		// An empty AdMobId skips both initializing and requesting an ad; the test-mode argument is
		// read from the debug flags.
		if (!string.IsNullOrEmpty(xmlGameSettings.AdMobId))
		{
			State.GetState<AdMobPluginManager>().InitAd(xmlGameSettings.AdMobId, GameLog.A(DebugFlags.AdTestMode));
			State.GetState<AdMobPluginManager>().RequestNewAd();
		}
		if (!string.IsNullOrEmpty(xmlGameSettings.FlurryId))
		{
			// HTTPS use is set before the session starts.
			State.GetState<FlurryPluginManager>().SetUseHttps(true);
			State.GetState<FlurryPluginManager>().StartSession(xmlGameSettings.FlurryId);
		}
	}

	public override void OnDisable2()
	{
		State.GetState<AdMobPluginManager>().DestroyAd();
		base.OnDisable2();
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			State.GetState<FlurryPluginManager>().HasResult();
		}
	}
}
