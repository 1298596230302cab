using System.Collections.Generic;
using App.Ipc;
using App.Menu;
using App.Skiing;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The shipped track data run by SkierController: RaceManager loads the track's three files through TrackPhysics,
	// TrackCurveLoader and FlagsLoader, spawns and places the skier (RaceScene) and steps it at 30 Hz. The spline
	// controller the track's centre line is made from, moving an object.
	public class TrackTests
	{
		/// <summary>
		/// Offsets from the centre line: within HalfGate counts as through the gate, and beyond
		/// HalfTrack counts as off the course.
		/// </summary>
		private const float HalfGate = 5f;
		private const float HalfTrack = 20f;

		private class Ride
		{
			public Vector3F Start;
			public Vector3F End;
			public float Distance;
			/// <summary>
			/// Stays NaN if the skier never reaches the gate. NaN &lt; HalfGate is false, so such a
			/// ride fails the centre-line test and passes the check at the end of the steering
			/// test.
			/// </summary>
			public float OffsetAtFirstGate = float.NaN;
			public float MostOffset;
			public App.Menu.RaceData Race;
			public List<NullPhysics> Events = new List<NullPhysics>();
		}

		/// <summary>
		/// The horizontal distance from the skier to the TrackSurface point at FreezeBody(). Y is
		/// zeroed so height differences don't count.
		/// </summary>
		private static float Offset(SkierController skier)
		{
			Vector3F offset = skier.ReadSplits() - skier.TrackSurface.GetPointAt(skier.FreezeBody());
			offset.Y = 0f;
			return offset.Magnitude();
		}

		private static Ride Ski(float steer, float seconds)
		{
			Ride ride = new Ride();
			RaceManager course = RaceScene.Course("Kiz");
			ride.Race = RaceScene.NewRace("Kiz");
			// Both keys are at frame 0, so throttle and steering stay fixed for the whole ride.
			ride.Race.KeyEvents.AddKey(0, (int)InputController.Controls.THROTTLE, 1f);
			ride.Race.KeyEvents.AddKey(0, (int)InputController.Controls.STEERING_DIGITAL, steer);
			bool started = false;
			SkierController skier = RaceScene.Run(course, ride.Race, seconds, ride.Events, s =>
			{
				if (!started) {
					started = true;
					ride.Start = s.ReadSplits();
				}
				// The crossing frame is the one where the previous distance was below the first
				// flag's Width and this one is at or past it.
				float gate = s.Flags[0].Width;
				if (ride.Distance < gate && s.FreezeBody() >= gate) {
					ride.OffsetAtFirstGate = Offset(s);
				}
				ride.Distance = s.FreezeBody();
				// Starts at 0, so it only grows.
				ride.MostOffset = System.Math.Max(ride.MostOffset, Offset(s));
			});
			ride.End = skier.ReadSplits();
			return ride;
		}

		[Fact]
		public void SkierHeldOnThrottleRunsDownTheCentreLineThroughTheFirstGate()
		{
			// Every ride on the shared scene holds RaceScene.Lock.
			lock (RaceScene.Lock) {
				Ride ride = Ski(0f, 10f);
				Assert.Equal(0, ride.Race.CheckpointCount);
				Assert.DoesNotContain(ride.Events, e => e is MissedFlagEvent);
				// Going downhill means ending more than 10 lower than the start.
				Assert.True(ride.End.Y < ride.Start.Y - 10f);
				Assert.True(ride.OffsetAtFirstGate < HalfGate);
				Assert.True(ride.MostOffset < 1f);
			}
		}

		// a spline controller moving an object along three control points 10 m apart: drawing the spline's gizmos while
		// it runs leaves the object's motion where it was
		[Fact]
		public void DrawingTheSplineKeepsTheMotionOfItsObject()
		{
			GameObject curve = new GameObject("FollowedCurve");
			DSplineController spline = curve.AddComponent<DSplineController>();
			for (int i = 0; i < 3; i++) {
				// Each point is the next child, so GetChild(i) is the point just made. The points
				// sit at z 0, 10 and 20.
				new GameObject("P" + i).transform.parent = curve.transform;
				curve.transform.GetChild(i).position = new Vector3(0f, 0f, 10f * i);
			}
			spline.ControlledObject = new GameObject("Follower");
			spline.Start();
			spline.Advance(0.25f);
			spline.OnDrawGizmos();
			spline.Advance(0.25f);
			// Two advances of 0.25 put the object at z 10, the middle point, whether or not gizmos
			// were drawn in between.
			Assert.Equal(10f, spline.ControlledObject.transform.position.z, 3);
			UnityEngine.Object.Destroy(spline.ControlledObject);
			UnityEngine.Object.Destroy(curve);
		}

		[Fact]
		public void SkierSteeringHardLeavesTheCourseAndMissesTheGate()
		{
			lock (RaceScene.Lock) {
				Ride ride = Ski(1f, 10f);
				Assert.True(ride.Race.CheckpointCount > 0);
				Assert.True(ride.MostOffset > HalfTrack);
				Assert.False(ride.OffsetAtFirstGate < HalfGate);
			}
		}
	}
}
