/*
 * Drives the physics layer directly, with each test building its own world and calling Initialize
 * before any body is created or added. The tests cover ray casts against a mesh body, the
 * agreement of the basis, quaternion and vector rotation forms, and a skier's ground contact after
 * being moved to another surface. They also cover the friction limit of a sliding tire and where a
 * mesh shape keeps its vertices.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Ipc;
using App.Menu;
using Dynamics;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PhysicsTests
	{
		// a world holding one slope triangle on the plane y = -x, of material 1
		private static AdLoading.PhysicsWorld SlopeWorld(out RigidBody body)
		{
			AdLoading.PhysicsWorld world = new AdLoading.PhysicsWorld();
			world.Initialize();
			// In the xz plane the triangle covers x ≥ 0, z ≥ 0 and x + z ≤ 10, so a vertical ray
			// at (2, 2) hits it and one at (20, 20) misses.
			Mesh mesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 10f), new Vector3(10f, -10f, 0f) }, triangles = new[] { 0, 1, 2 } };
			body = world.CreateBody(world.Factory.CreateGrid(mesh, null), true);
			body.SetMaterial(new SurfaceMaterial(1, 0.85f));
			world.AddBody(body);
			return world;
		}

		[Fact]
		public void RayQueryFindsATriangleWithItsNormalFractionAndMaterial()
		{
			RigidBody body;
			AdLoading.PhysicsWorld world = SlopeWorld(out body);
			CollisionResult hit;
			// The ray runs from y = 10 to y = -10 and meets the plane at y = -x = -2, so the
			// fraction is 12 / 20 = 0.6. The normal (1, 1, 0), normalised, has √0.5 in x and y.
			Assert.True(world.CastRay(out hit, new Vector3F(2f, 10f, 2f), new Vector3F(2f, -10f, 2f)));
			Assert.Equal(0.6f, hit.fraction, 4);
			Assert.Equal(2f, hit.position.X, 4);
			Assert.Equal(-2f, hit.position.Y, 4);
			Assert.Equal(2f, hit.position.Z, 4);
			Assert.Equal(MathF.Sqrt(0.5f), hit.normal.X, 4);
			Assert.Equal(MathF.Sqrt(0.5f), hit.normal.Y, 4);
			Assert.Equal(0f, hit.normal.Z, 4);
			Assert.Equal(1, hit.material.MaterialId);
			Assert.Same(body, hit.body);

			// This ray ends at y = 0, above the hit at y = -2, so no hit is expected.
			Assert.False(world.CastRay(out hit, new Vector3F(2f, 10f, 2f), new Vector3F(2f, 0f, 2f)));
			Assert.False(world.CastRay(out hit, new Vector3F(20f, 10f, 20f), new Vector3F(20f, -30f, 20f)));
			// Once the body sleeps, the same ray that hit before is expected to find nothing.
			body.SetSleeping(true);
			Assert.False(world.CastRay(out hit, new Vector3F(2f, 10f, 2f), new Vector3F(2f, -10f, 2f)));
		}

		[Fact]
		public void BasisQuaternionAndVectorRotationsAgree()
		{
			Vector3F axis = new Vector3F(1f, 2f, 3f);
			axis.Normalize();
			Basis3 basis = Basis3.FromAxisAngle(axis, 0.7f);
			Quaternion2 rotation = Quaternion2.FromBasis(basis);
			Basis3 back = Basis3.FromQuaternion(rotation);
			Vector3F v = new Vector3F(0.3f, -1.2f, 2f);
			// byBasis sums the columns weighted by v's components, and byRows dots each row with
			// v. Both are the matrix times v, so they agree for any matrix. The other three forms
			// check the quaternion, Unity's rotation and CurveTo against that result within 1e-5.
			Vector3F byBasis = basis.GetColumn(0) * v.X + basis.GetColumn(1) * v.Y + basis.GetColumn(2) * v.Z;
			Vector3F byRows = new Vector3F(basis.GetRow(0).Dot(v), basis.GetRow(1).Dot(v), basis.GetRow(2).Dot(v));
			Vector3F byUnity = new Vector3F(rotation.ToQuaternion() * v.ToVector3());
			Vector3F byCurve = v.CurveTo(axis, 0.7f);
			foreach (Vector3F other in new[] { byRows, byUnity, byCurve, back.GetColumn(0) * v.X + back.GetColumn(1) * v.Y + back.GetColumn(2) * v.Z })
			{
				Assert.True((other - byBasis).Magnitude() < 1e-5f, other + " != " + byBasis);
			}
			Vector3F x = basis.GetColumn(0), y = basis.GetColumn(1), z = basis.GetColumn(2);
			Quaternion2 fromAxes = Quaternion2.FromBasis(new Basis3(ref x, ref y, ref z, true));
			// q and -q give the same rotation, so the quaternions are compared by the absolute
			// value of their dot product, which is 1 for equal rotations.
			Assert.True(Math.Abs(Math.Abs(fromAxes.X * rotation.X + fromAxes.Y * rotation.Y + fromAxes.Z * rotation.Z + fromAxes.W * rotation.W) - 1f) < 1e-5f);
		}

		// a skier that rested on the track and is then put on an obstacle has no contact there: it falls freely
		[Fact]
		public void SkierOnAnObstacleKeepsNoContactOfTheTrack()
		{
			AdLoading.PhysicsWorld world = new AdLoading.PhysicsWorld();
			world.Initialize();
			for (int material = 0; material < 2; material++) {
				float x = material * 100f;
				// This builds two flat 20 by 20 squares at y = 0: material 0 centred at the origin
				// and material 1 centred at x = 100.
				Mesh mesh = new Mesh { vertices = new[] { new Vector3(x - 10f, 0f, -10f), new Vector3(x - 10f, 0f, 10f), new Vector3(x + 10f, 0f, 10f), new Vector3(x + 10f, 0f, -10f) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
				RigidBody ground = world.CreateBody(world.Factory.CreateGrid(mesh, null), true);
				ground.SetMaterial(new SurfaceMaterial(material, 0.85f));
				world.AddBody(ground);
			}
			App.Skiing.SkierMotion skier = new App.Skiing.SkierMotion(world, Weather.SUN, 1, 0);
			skier.ApplyInput(new RaceSettings { SpeedValue = 50, TurnValue = 50, BalanceValue = 50 });
			skier.PlaceAt(Vector3F.ZeroVector, new Quaternion2(0f, 0f, 0f, 1f));
			for (int i = 0; i < 60; i++) {
				skier.Step();
			}
			// With the velocity cleared, the downward speed checked after the next single step
			// comes from that step alone.
			skier.SetVelocity(Vector3F.ZeroVector);
			skier.PlaceAt(new Vector3F(100f, 0f, 0f), new Quaternion2(0f, 0f, 0f, 1f));
			skier.Step();
			Assert.Equal(1, skier.GetGroundHit().material.MaterialId);
			Assert.True(skier.GetVelocity().Y < -0.3f, skier.GetVelocity().ToString());
		}

		// a tire sliding sideways: its force is cut back to the friction limit, not below it
		[Fact]
		public void SlidingTireForceIsHeldAtTheFrictionLimit()
		{
			AdLoading.PhysicsWorld world = new AdLoading.PhysicsWorld();
			world.Initialize();
			RigidBody body = world.CreateBody(world.Factory.CreateSphere(1f), true);
			body.SetVelocity(new Vector3F(10f, 0f, 0f));
			TireForceModel tire = new TireForceModel();
			TireSettings settings = new TireSettings();
			settings.Curve.FrictionRatio = 0.3f;
			Assert.True(tire.Initialize(new VehicleInput(body), settings));
			tire.HasContact = true;
			tire.Contact.normal = new Vector3F(0f, 1f, 0f);
			tire.PlaneReaction = 1000f;
			Vector3F position, force;
			Assert.True(tire.ComputeContactForce(1f / 30f, out position, out force));
			// 1000 * 0.3 * 0.85 = 255 and √2.5 ≈ 1.581, so the expected magnitude is about 403.2,
			// checked to one decimal.
			Assert.Equal(1000f * 0.3f * 0.85f * MathF.Sqrt(2.5f), force.Magnitude(), 1);
		}

		// a mesh shape of an object placed away from the origin holds its vertices where the object is
		[Fact]
		public void MeshShapeHoldsItsVerticesAtTheObjectsPosition()
		{
			GameObject placed = new GameObject("placed");
			placed.transform.position = new Vector3(5f, 2f, 0f);
			Mesh mesh = new Mesh { vertices = new[] { new Vector3(1f, 0f, 0f) } };
			MeshShape shape = (MeshShape)new ShapeFactory().CreateMesh(mesh, placed.transform);
			List<b.Vector3d> points = (List<b.Vector3d>)typeof(B.PointCloudGeometry).GetField("points", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shape.Geometry);
			// The new object has no rotation or scale, so the vertex (1, 0, 0) plus the position
			// (5, 2, 0) is expected as (6, 2, 0). Assert.Single also expects exactly one point in
			// the list read by reflection.
			Assert.Equal(new Vector3F(6f, 2f, 0f), AdLoading.ShapeConvert.ToVector3(Assert.Single(points)));
		}
	}
}
