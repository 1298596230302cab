using System.Collections.Generic;
using System.IO;
using App.Menu;
using App.Menus;
using App.Skiing;
using App.Services;
using Audio;
using Client;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Whole training races through RaceManager (RaceScene): the replay of a race's key stream, and the race events of
	// a crash and of a missed gate; the crash map's interpolated reading and the track's crowd; a training race and the
	// pause menu of a race run through the game's states.
	public class RaceTests
	{
		[Fact]
		public void TrainingRaceGivesTheSameFinalTimeWhenReplayedFromItsKeyStream()
		{
			lock (RaceScene.Lock) {
				RaceManager course = RaceScene.Course("Kiz");
				// Steering 1 at step 400, 0 at 401, -1 at 500, 0 at 501.
				App.Menu.RaceData race = RaceScene.Recorded(400f, 1f, 401f, 0f, 500f, -1f, 501f, 0f);
				RaceScene.Run(course, race, 120f, new List<NullPhysics>());
				Assert.True(race.FinalTime > 20000);
				Assert.Equal(4, race.CheckpointTimes.Count);
				Assert.Equal(0, race.CheckpointCount);

				App.Menu.RaceData replay;
				// The replay runs only from the serialized race, so an equal final time and
				// checkpoint list require a deterministic simulation.
				Assert.True(App.Menu.RaceData.TryLoad(race.Serialize(), out replay));
				Assert.NotEmpty(replay.KeyEvents.GetStateEvents());
				// The same course is reused; Run resets it.
				RaceScene.Run(course, replay, 120f, new List<NullPhysics>());
				Assert.Equal(race.FinalTime, replay.FinalTime);
				Assert.Equal(race.CheckpointTimes, replay.CheckpointTimes);
			}
		}

		[Fact]
		public void CrashAndMissedGateGiveTheirRaceEvents()
		{
			lock (RaceScene.Lock) {
				RaceManager course = RaceScene.Course("Kiz");
				List<NullPhysics> missed = new List<NullPhysics>();
				// Steering held for 3 steps (95 to 98) misses the first gate; held for 8 steps (95
				// to 103) it crashes.
				App.Menu.RaceData race = RaceScene.Recorded(95f, 1f, 98f, 0f);
				RaceScene.Run(course, race, 12f, missed);
				// RaceEvents are filtered out; exactly one other event must remain.
				MissedFlagEvent flag = Assert.IsType<MissedFlagEvent>(Assert.Single(missed, e => !(e is RaceEvent)));
				Assert.Equal(0, flag.Index);
				Assert.Equal(0, race.CheckpointCount);

				List<NullPhysics> crashed = new List<NullPhysics>();
				race = RaceScene.Recorded(95f, 1f, 103f, 0f);
				RaceScene.Run(course, race, 12f, crashed);
				Assert.IsType<EmptyEvent>(Assert.Single(crashed, e => !(e is RaceEvent)));
				Assert.Equal(1, race.CheckpointCount);
			}
		}

		// the crash map read with interpolation: the pixels around the point, weighted by where it lies between them
		[Fact]
		public void CrashMapInterpolatesThePixelsAroundAPoint()
		{
			GameObject map = new GameObject("InterpolatedMap");
			map.SetActive(false);
			// The mesh spans 0 to 2 in x and z over a 2 × 2 bitmap.
			map.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 2f) } };
			Texture2D bitmap = new Texture2D(2, 2);
			// Rows go bottom up: the left column is clear and the right is white. The centre (0.5,
			// 0.5) averages all four pixels to 0.5 in every channel, alpha too.
			bitmap.SetPixels(new[] { Color.clear, Color.white, Color.clear, Color.white });
			FeatureMap feature = map.AddComponent<FeatureMap>();
			feature.Bitmap = bitmap;
			// No flips, so pixel order maps straight onto the mesh.
			feature.FlipHorizontal = feature.FlipVertical = false;
			map.SetActive(true);
			Color color;
			Assert.True(feature.GetFeature(new Vector2(0.5f, 0.5f), out color, true));
			Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), color);
			UnityEngine.Object.Destroy(map);
		}

		// the crowd of a track: the emitter's particles made into quads of the source geometry, combined into one mesh
		private static ScriptParticleInstancer Crowd(GameObject geometry, bool alignToView, float scaleFactor)
		{
			ScriptParticleInstancer crowd = new GameObject("Crowd").AddComponent<ScriptParticleInstancer>();
			crowd.ParticeSystemEmitter = crowd.gameObject.AddComponent<ParticleEmitter>();
			// Four particles; with one four-vertex quad each, the combined mesh has 16 vertices.
			crowd.ParticeSystemEmitter.Emit(4);
			crowd.InstanceGeometry = new[] { geometry };
			crowd.AlignToView = alignToView;
			crowd.ScaleFactor = scaleFactor;
			return crowd;
		}

		private static GameObject Quad()
		{
			GameObject quad = new GameObject("CrowdQuad");
			quad.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[4], uv = new Vector2[4] };
			return quad;
		}

		[Fact]
		public void CrowdScaledAboveOneMakesAQuadPerParticle()
		{
			GameObject quad = Quad();
			ScriptParticleInstancer crowd = Crowd(quad, false, 2f);
			crowd.LateUpdate();
			Assert.Equal(16, crowd.GetComponent<MeshFilter>().mesh.vertices.Length);
			UnityEngine.Object.Destroy(crowd.gameObject);
			UnityEngine.Object.Destroy(quad);
		}

		[Fact]
		public void CrowdFacingTheViewKeepsItsSourceMeshWhenDestroyed()
		{
			GameObject quad = Quad();
			ScriptParticleInstancer crowd = Crowd(quad, true, 1f);
			crowd.LateUpdate();
			UnityEngine.Object.Destroy(crowd.gameObject);
			// Destroying the crowd must leave the source geometry's shared mesh in place.
			Assert.True(quad.GetComponent<MeshFilter>().sharedMesh != null);
			UnityEngine.Object.Destroy(quad);
		}

		// a training race through the game's states: Start, the skier held to the finish of Kiz, the results page
		// (StateGameRaceFinished) shows the time and keeps the run as the training ghost, and the camera at the track's end
		// camera; Restart races against the ghost. The results page reads the selected track and the signed track
		// calendar, which nobody here has: the test supplies them by its own call (Kiz selected, a decoded empty calendar)
		// and takes them back at the end.
		[Fact]
		public void TrainingRaceFinishesToItsResultsAndKeepsItsGhostForTheNextRace()
		{
			lock (RaceScene.Lock) {
				App.Skiing.RaceState race = RaceScene.OpenStartMenu(() => RaceScene.Frames(1));
				// The finish looks up EndPosition and EndCamera under Track by name.
				new GameObject("EndPosition").transform.parent = GameObject.Find("Track").transform;
				GameObject endCamera = new GameObject("EndCamera");
				endCamera.transform.parent = GameObject.Find("Track").transform;
				TrackSelectionState selection = State.GetState<TrackSelectionState>();
				selection.selectedTrack = new TrackSelectionState.TrackEntry { TrackName = "Kiz", TrackId = 1 };
				// With no arguments the params array is empty, so this supplies an empty decoded
				// calendar.
				RaceScene.Calendar();
				try {
					RaceStartMenu menu = State.GetState<RaceStartMenu>();
					RaceResultsPage page = State.GetState<RaceResultsPage>();
					menu.ButtonStart.Clicked(menu.ButtonStart);
					Input.SetKeyDown(KeyCode.UpArrow);
					// At most 1500 frames, which is 50 s at 1/30 s.
					for (int i = 0; i < 1500 && !page.IsOpen(); i++) {
						RaceScene.Frames(1);
					}
					Input.SetKeyUp(KeyCode.UpArrow);
					int time = race.GetController().GetSkier().Race.FinalTime;
					Assert.True(page.IsOpen() && time > 20000);
					Assert.Equal(Localizer.Get("Kiz"), page.LabelRankTitleSub.Text);
					Assert.Equal(App.Skiing.RaceState.SetTrackId(time), page.GetLayout().GetControlById<Magic.Gui.Unity.Controls.Label>("LabelResult").Text);
					XmlGameUserConfig.GhostDataPair ghost = Assert.Single(((XmlGameUserConfig)State.GetState<UserConfigState>().GetConfig()).TrainingGhosts);
					Assert.Equal("Kiz", ghost.Track);
					Transform camera = race.GetController().CameraRig.transform;
					Assert.Same(endCamera.transform, camera.parent);
					Assert.Equal(Vector3.one, camera.localScale);

					page.ButtonRestart.Clicked(page.ButtonRestart);
					Assert.True(State.GetState<RaceRacingState>().IsOpen());
					// The player's skier and the training ghost.
					Assert.Equal(2, race.GetController().GetSkiers().Count);
				} finally {
					selection.selectedTrack = null;
					RaceScene.Calendar(null);
					race.Close();
				}
			}
		}

		// the pause menu of a training race: Escape pauses (the race time stands), Resume counts down 3-2-1 and the race
		// goes on, Restart starts again from the start, Replay plays the paused run from its key stream to where it stopped
		[Fact]
		public void PauseMenuPausesResumesRestartsAndReplays()
		{
			lock (RaceScene.Lock) {
				App.Skiing.RaceState race = RaceScene.OpenStartMenu(() => RaceScene.Frames(1));
				RaceStartMenu menu = State.GetState<RaceStartMenu>();
				RaceManager course = race.GetController();
				// Taken before Start, for the Restart check below.
				Vector3 start = course.GetSkier().Pose.GetPosition().ToVector3();
				menu.ButtonStart.Clicked(menu.ButtonStart);
				RaceScene.Frames(60, KeyCode.UpArrow);
				Assert.True(course.GetClock().GetSimulatedTime() > 0.5f);

				RaceScene.Frames(1, KeyCode.Escape);
				RacePauseState pause = State.GetState<RacePauseState>();
				Assert.True(pause.IsOpen());
				float time = course.GetClock().GetSimulatedTime();
				// 30 paused frames must leave the simulated time unchanged.
				RaceScene.Frames(30);
				Assert.Equal(time, course.GetClock().GetSimulatedTime());

				RaceOverlay overlay = State.GetState<RaceOverlay>();
				overlay.ButtonResume.Clicked(overlay.ButtonResume);
				RaceResumeState resume = State.GetState<RaceResumeState>();
				// 45 frames is 1.5 s into the countdown, in the middle of "2".
				RaceScene.Frames(45);
				Assert.Equal("2", resume.LabelResumeCountdown.Text);
				Assert.Equal(time, course.GetClock().GetSimulatedTime());
				// 60 more frames reach 3.5 s, so the countdown is over and the race runs again.
				RaceScene.Frames(60);
				Assert.False(resume.IsOpen());
				Assert.True(course.GetClock().GetSimulatedTime() > time);

				RaceScene.Frames(1, KeyCode.Escape);
				pause.ButtonRestart.Clicked(pause.ButtonRestart);
				Assert.False(pause.IsOpen());
				Assert.Equal(0f, course.GetClock().GetSimulatedTime());
				Assert.Equal(start, course.GetSkier().Pose.GetPosition().ToVector3());

				RaceScene.Frames(300, KeyCode.UpArrow);
				RaceScene.Frames(1, KeyCode.Escape);
				time = course.GetClock().GetSimulatedTime();
				Vector3 stopped = course.GetSkier().Pose.GetPosition().ToVector3();
				Assert.NotEqual(start, stopped);
				pause.ButtonReplay.Clicked(pause.ButtonReplay);
				Assert.True(race.IsLoaded());
				// 400 frames is more than the 301 frames recorded after Restart, so the replay has
				// reached where it stopped.
				RaceScene.Frames(400);
				Assert.Equal(stopped, course.GetSkier().Pose.GetPosition().ToVector3());
				race.Close();
			}
		}
	}
}
