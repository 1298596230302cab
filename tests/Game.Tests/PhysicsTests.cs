using System;
using App.Ipc;
using Dynamics;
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
			world.a();
			Mesh mesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 10f), new Vector3(10f, -10f, 0f) }, triangles = new[] { 0, 1, 2 } };
			body = world.A(world.aDq.CreateGrid(mesh, null), true);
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
			Assert.True(world.A(out hit, new Vector3F(2f, 10f, 2f), new Vector3F(2f, -10f, 2f)));
			Assert.Equal(0.6f, hit.fraction, 4);
			Assert.Equal(2f, hit.position.X, 4);
			Assert.Equal(-2f, hit.position.Y, 4);
			Assert.Equal(2f, hit.position.Z, 4);
			Assert.Equal(MathF.Sqrt(0.5f), hit.normal.X, 4);
			Assert.Equal(MathF.Sqrt(0.5f), hit.normal.Y, 4);
			Assert.Equal(0f, hit.normal.Z, 4);
			Assert.Equal(1, hit.material.MaterialId);
			Assert.Same(body, hit.body);

			Assert.False(world.A(out hit, new Vector3F(2f, 10f, 2f), new Vector3F(2f, 0f, 2f)));
			Assert.False(world.A(out hit, new Vector3F(20f, 10f, 20f), new Vector3F(20f, -30f, 20f)));
			body.SetSleeping(true);
			Assert.False(world.A(out hit, new Vector3F(2f, 10f, 2f), new Vector3F(2f, -10f, 2f)));
		}

		[Fact]
		public void BasisQuaternionAndVectorRotationsAgree()
		{
			Vector3F axis = new Vector3F(1f, 2f, 3f);
			axis.Normalize();
			Basis3 basis = Basis3.A(axis, 0.7f);
			Quaternion2 rotation = Quaternion2.A(basis);
			Basis3 back = Basis3.a(rotation);
			Vector3F v = new Vector3F(0.3f, -1.2f, 2f);
			Vector3F byBasis = basis.a(0) * v.X + basis.a(1) * v.Y + basis.a(2) * v.Z;
			Vector3F byRows = new Vector3F(basis.A(0).Dot(v), basis.A(1).Dot(v), basis.A(2).Dot(v));
			Vector3F byUnity = new Vector3F(rotation.A() * v.ToVector3());
			Vector3F byCurve = v.CurveTo(axis, 0.7f);
			foreach (Vector3F other in new[] { byRows, byUnity, byCurve, back.a(0) * v.X + back.a(1) * v.Y + back.a(2) * v.Z })
			{
				Assert.True((other - byBasis).Magnitude() < 1e-5f, other + " != " + byBasis);
			}
			Vector3F x = basis.a(0), y = basis.a(1), z = basis.a(2);
			Quaternion2 fromAxes = Quaternion2.A(new Basis3(ref x, ref y, ref z, true));
			Assert.True(Math.Abs(Math.Abs(fromAxes.UG * rotation.UG + fromAxes.Ug * rotation.Ug + fromAxes.UH * rotation.UH + fromAxes.Uf * rotation.Uf) - 1f) < 1e-5f);
		}
	}
}
