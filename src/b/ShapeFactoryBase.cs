/*
 * Subclasses build each kind of collision Shape from a size, a radius, or a Unity Mesh and
 * Transform. A compound places a shape at an offset.
 */
using App.Ipc;
using Dynamics;
using UnityEngine;

namespace b
{
	// Makes the shapes of a physics world.
	public abstract class ShapeFactoryBase
	{
		public abstract Shape CreateBox(Vector3F size);
		public abstract Shape CreateCompound(Shape shape, Vector3F position, Quaternion2 rotation);
		public abstract Shape CreateMesh(Mesh mesh, Transform transform);
		public abstract Shape CreateSphere(float radius);
		public abstract Shape CreateGrid(Mesh mesh, Transform transform);

	}
}
