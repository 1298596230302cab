using Dynamics;
using UnityEngine;

// The race camera on the track's "Camera" object: sits in the skier's head (first person) or trails the skier's
// camera body by Distance and Height (third person), eased over the simulation ticks and placed between the last two.
// Pause stops it; FreezePosition keeps its place while it still turns to the Target.
public class SmoothFollowGame : MonoBehaviour
{
	public Transform Target;
	public bool Pause;
	public bool FreezePosition;
	public bool IsFirstPersonFlying;
	public float FirstPersonSpeed;
	public float Distance = 5f;
	public float Height = 2f;
	public float Damping = 4f;
	private BodyState followBody;
	private bool firstPerson;
	private bool snap = true;
	private float deltaTime;
	private Vector3 trail;
	private Vector3 previousTrail;

	public bool IsFirstPerson
	{
		get { return firstPerson; }
	}

	public void SetFirstPerson(bool value)
	{
		firstPerson = value;
		// The next frame places the camera afresh instead of easing over from the old view.
		snap = true;
	}

	public void SetFollowBody(BodyState body)
	{
		followBody = body;
		snap = true;
	}

	public void SetDeltaTime(float value)
	{
		deltaTime = value;
	}

	public void Reset()
	{
		snap = true;
		FreezePosition = false;
	}

	// one simulation step: the trailing point eases toward its place behind the body
	public void OnTick(float step)
	{
		if (Pause || followBody == null) {
			return;
		}
		// Kept so that each frame can blend from the last tick's point to this one.
		previousTrail = trail;
		// Each tick closes the share Damping*step of the remaining gap. The cap at 1 makes a long
		// step land on the target without overshooting. Damping 4 and a step of 0.02 close 8% per
		// tick.
		trail += (Behind(followBody.GetPosition().ToVector3(), followBody.GetRotation().ToQuaternion()) - trail) * Mathf.Min(Damping * step, 1f);
	}

	// places the camera at alpha (0..1) between the last two ticks
	public void UpdateByDeltaTime(float alpha)
	{
		if (Pause || followBody == null) {
			return;
		}
		Vector3 position = followBody.InterpolatePosition(alpha).ToVector3();
		Quaternion rotation = followBody.InterpolateRotation(alpha).ToQuaternion();
		if (snap) {
			// After a new body, a new view or a reset, the trail starts at its place with both
			// ends equal, instead of sweeping over from the old place.
			trail = previousTrail = Behind(position, rotation);
			snap = false;
		}
		if (firstPerson) {
			if (!FreezePosition) {
				transform.position = position;
			}
			// in the air the view follows the body slowly; speed widens it
			transform.rotation = IsFirstPersonFlying ? Turn(rotation * Vector3.forward, Mathf.Min(Damping * deltaTime, 1f)) : rotation;
			Camera view = GetComponentInChildren<Camera>();
			if (view != null) {
				// Field of view grows with speed up to 40: it is 60 at rest, 70 at speed 20, and
				// never over 80.
				view.fieldOfView = 60f + Mathf.Min(FirstPersonSpeed, 40f) * 0.5f;
			}
			return;
		}
		if (!FreezePosition) {
			transform.position = previousTrail + (trail - previousTrail) * alpha;
		}
		transform.rotation = Turn((Target != null ? Target.position : position) - transform.position, 1f);
	}

	private Vector3 Behind(Vector3 position, Quaternion rotation)
	{
		return position - rotation * Vector3.forward * Distance + Vector3.up * Height;
	}

	// the rotation turned by the share t toward looking along direction
	private Quaternion Turn(Vector3 direction, float t)
	{
		// A zero direction keeps the current rotation.
		if (direction.sqrMagnitude <= 0f) {
			return transform.rotation;
		}
		Vector3 forward = transform.rotation * Vector3.forward;
		return Quaternion.LookRotation(forward + (direction.normalized - forward) * t);
	}
}
