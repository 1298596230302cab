using UnityEngine;

// Turns the race camera toward its Target (the skier) while the follow camera is paused, as after a crash;
// ManualDeltaTime is the frame time the race sets.
public class SmoothLookAtGame : MonoBehaviour
{
	public Transform Target;
	public bool Pause = true;
	public float ManualDeltaTime;
	public float Damping = 6f;

	public void LateUpdate()
	{
		if (Pause || Target == null) {
			return;
		}
		Vector3 look = Target.position - transform.position;
		if (look.sqrMagnitude > 0f) {
			Vector3 forward = transform.rotation * Vector3.forward;
			transform.rotation = Quaternion.LookRotation(forward + (look.normalized - forward) * Mathf.Min(Damping * ManualDeltaTime, 1f));
		}
	}
}
