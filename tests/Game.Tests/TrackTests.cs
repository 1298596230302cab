using System.Collections.Generic;
using App.Ipc;
using App.Menu;
using App.Skiing;
using E;
using Magic.Game.Common.User;
using Xunit;

namespace Game.Tests
{
	// The shipped track data run through the skier simulation at the level below SkierController: the world and
	// TrackPhysics, TrackCurveLoader and FlagsLoader as RaceManager sets them up, SkierMotion stepped as
	// SkierController.UpdatePhysics steps it (start rules, track distance window).
	public class TrackTests
	{
		private const float HalfGate = 5f;

		private class Run
		{
			public SplineTrack Line;
			public List<WallSegment> Flags;
			public Vector3F Start;
			public Vector3F End;
			public float Distance;
			public float OffsetAtFirstGate = float.NaN;
			public bool Crashed;
		}

		private static Run Ski(string track, RaceSettings.Preset preset, float steer, float seconds)
		{
			Run run = new Run();
			AdLoading.PhysicsWorld world = new AdLoading.PhysicsWorld();
			TrackPhysics physics = new TrackPhysics(world, track);
			Assert.True(physics.Load(false));
			TrackCurveLoader curve = new TrackCurveLoader(track);
			Assert.True(curve.Load());
			FlagsLoader flags = new FlagsLoader(track, curve.trackCurve);
			Assert.True(flags.Load());
			run.Line = curve.trackCurve;
			run.Flags = flags.Flags;
			world.StepCount = 0;
			world.Reset();
			physics.AddAllToWorld();

			SkierMotion skier = new SkierMotion(world, Weather.SUN, 7, 0);
			RaceSettings settings = new RaceSettings();
			settings.ApplyPreset(preset);
			skier.ApplyInput(settings);
			Vector3F direction;
			run.Line.A(out direction, run.Line.b(0f));
			direction.Y = 0f;
			direction.Normalize();
			Vector3F right = Vector3F.Cross(Vector3F.UpVector, direction), up = Vector3F.UpVector;
			skier.PlaceAt(run.Line.a(0f), Quaternion2.A(new Basis3(ref right, ref up, ref direction, true)));
			skier.SetRotation(5f);
			run.Start = skier.GetSteerPoint();
			while (world.b() < seconds && !run.Crashed)
			{
				world.StepCount++;
				float time = world.b();
				skier.Grip = time <= 1f ? 0f : 1f;
				skier.Throttle = time <= 3f ? 0f : steer;
				skier.Reset();
				run.Crashed = !skier.IsAirborne || skier.GetState().material.MaterialId == EB.CH;
				float reach = (skier.GetSteerPoint() - skier.GetTarget()).Magnitude() * 2f + 1f;
				float previous = run.Distance;
				run.Distance = run.Line.A(skier.GetSteerPoint(), MathUtil.b(0f, run.Distance - reach), MathUtil.C(run.Line.b(), run.Distance + reach), false);
				if (previous < run.Flags[0].Width && run.Distance >= run.Flags[0].Width)
				{
					Vector3F offset = skier.GetSteerPoint() - run.Line.a(run.Distance);
					offset.Y = 0f;
					run.OffsetAtFirstGate = offset.Magnitude();
				}
			}
			run.End = skier.GetSteerPoint();
			return run;
		}

		[Fact]
		public void SkierHeldOnThrottleRunsDownTheCentreLineThroughTheFirstGate()
		{
			Run run = Ski("Kiz", RaceSettings.Preset.BALANCED, 0f, 10f);
			Assert.False(run.Crashed);
			Assert.True(run.End.Y < run.Start.Y - 10f);
			Assert.True(run.Distance > run.Flags[0].Width);
			Vector3F offset = run.End - run.Line.a(run.Distance);
			offset.Y = 0f;
			Assert.True(offset.Magnitude() < 1f);
			Assert.True(run.OffsetAtFirstGate < HalfGate);
		}

		[Fact]
		public void SkierSteeringHardLeavesTheCourseAndMissesTheGate()
		{
			Run run = Ski("Kiz", RaceSettings.Preset.BALANCED, 1f, 10f);
			Assert.True(run.Crashed);
			Assert.False(run.OffsetAtFirstGate < HalfGate);
		}
	}
}
