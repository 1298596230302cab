/*
 * Feeds the plug-in managers the answer strings they would receive and checks what each does with
 * them. Small subclasses expose the protected callbacks. A Listener state hung under ControlNode
 * records the licence events, so the licence test can follow the order of answers and the state
 * each one leaves behind.
 */
using System.Collections.Generic;
using Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PluginTests
	{
		// the plug-ins' answers as the Java side sends them (UnitySendMessage to "Callback")
		private class AudioAnswer : AudioPluginManager
		{
			public void Receive(string message) { Callback(message); }
		}

		private class AdMobAnswer : AdMobPluginManager
		{
			public void Receive(string message) { Callback(message); }
		}

		private class Licence : LicensePluginManager
		{
			public void Respond(ServerResponseCode code) { HandleServerResponse(code, string.Empty, string.Empty); }
			public void Apply(LicenseState state) { ApplyLicenseState(state); }
		}

		// what the licence check tells the game
		private class Listener : State
		{
			public readonly List<object> Events = new List<object>();

			public override void OnEvent(object evt, ref bool handled)
			{
				// Only licence events are kept, and handled is left as it came.
				if (evt is LicensePluginManager.LicensedEvent || evt is LicensePluginManager.LicenseDeniedEvent) {
					Events.Add(evt);
				}
			}
		}

		[Fact]
		public void TheAudioPluginMutesAndUnmutesTheSound()
		{
			AudioAnswer plugin = new GameObject("AudioPluginManager").AddComponent<AudioAnswer>();
			// Answers are a key and a value split by a semicolon. The mute state is read back from
			// the SoundGroupManager state.
			plugin.Receive("sound;muted");
			Assert.True(State.GetState<SoundGroupManager>().IsMuted());
			plugin.Receive("sound;unmuted");
			Assert.False(State.GetState<SoundGroupManager>().IsMuted());
		}

		[Fact]
		public void TheAdMobPluginTellsTheBannerHeight()
		{
			AdMobAnswer plugin = new GameObject("AdMobPluginManager").AddComponent<AdMobAnswer>();
			plugin.Receive("height;75");
			Assert.Equal(75, plugin.AdHeight);
		}

		[Fact]
		public void LicenceAnswersGiveLicensedGraceAndDenied()
		{
			// Clearing the kept retry count and timestamp keeps values from an earlier run out of
			// this test's answers.
			PlayerPrefs.DeleteKey("licenseMaxRetries");
			PlayerPrefs.DeleteKey("licenseTimestamp");
			Listener listener = new GameObject("Listener").AddComponent<Listener>();
			ControlNode.GetNode().AddChild(listener);
			Licence licence = new GameObject("Licence").AddComponent<Licence>();
			// the key the game carries is a placeholder: no signed answer can be verified with it
			licence.Initialize("com.example.game", "device", "YOUR_LICENSE_PUBLIC_KEY");

			// Even LicensedOk, with empty signed data, is expected to arrive as a retryable
			// denial, like the unreachable-server answer after it.
			licence.Respond(LicensePluginManager.ServerResponseCode.LicensedOk);
			Assert.True(((LicensePluginManager.LicenseDeniedEvent)listener.Events[0]).Retryable);
			licence.Respond(LicensePluginManager.ServerResponseCode.ServerUnreachable);
			Assert.True(((LicensePluginManager.LicenseDeniedEvent)listener.Events[1]).Retryable);

			licence.Apply(LicensePluginManager.LicenseState.Licensed);
			Assert.IsType<LicensePluginManager.LicensedEvent>(listener.Events[2]);
			// Once licensed, each of these four error answers is expected to leave a LicensedEvent
			// as the latest one.
			foreach (LicensePluginManager.ServerResponseCode code in new[] { LicensePluginManager.ServerResponseCode.ServerUnreachable, LicensePluginManager.ServerResponseCode.ServerError, LicensePluginManager.ServerResponseCode.OverQuota, LicensePluginManager.ServerResponseCode.InvalidPackage }) {
				licence.Respond(code);
				Assert.IsType<LicensePluginManager.LicensedEvent>(listener.Events[listener.Events.Count - 1]);
			}

			licence.Apply(LicensePluginManager.LicenseState.NotLicensed);
			Assert.False(((LicensePluginManager.LicenseDeniedEvent)listener.Events[listener.Events.Count - 1]).Retryable);
			// After a NotLicensed state, a server error is again a retryable denial.
			licence.Respond(LicensePluginManager.ServerResponseCode.ServerError);
			Assert.True(((LicensePluginManager.LicenseDeniedEvent)listener.Events[listener.Events.Count - 1]).Retryable);
			// The listener is taken off the node so it does not keep recording events during later
			// tests.
			ControlNode.GetNode().RemoveChild(listener);
		}
	}
}
