// Stand-in for the Unity engine: the animation and particle calls of the skier model.
namespace UnityEngine
{
	public partial class Animation
	{
		public void Stop(string name)
		{
			AnimationState state = this[name];
			state.enabled = false;
			state.time = 0f;
		}
	}

	public partial class ParticleEmitter
	{
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Emit();
			}
		}
	}
}
