using App.Ipc;

namespace Dynamics
{
	// Filter of a segment query: whether the hit on body with this normal and fraction counts.
	public delegate bool RayFilter(RigidBody body, Vector3F normal, float fraction);
}
