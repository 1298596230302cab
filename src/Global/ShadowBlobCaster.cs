/*
 * Positions a shadow blob on the track beneath Source. In automatic mode, each LateUpdate casts a
 * ray straight down, up to 100 units, against the MeshCollider of the trackColl_low object. In
 * ManualMode, SetFrames records the point, normal and distance, and UpdateManual blends them by t.
 * Both paths end in PlaceBlob, which aligns the blob to the surface normal, turns it by Source's
 * yaw and shrinks it with height.
 */
using UnityEngine;


public class ShadowBlobCaster : MonoBehaviour
{
	public bool Stop
	{
		get
		{
			return this.stopped;
		}
		set
		{
			// Only a change to stopped resets the blob to its local origin and original scale.
			if (value != this.stopped && value)
			{
				this.Reset();
			}
			this.stopped = value;
		}
	}

	public void LateUpdate()
	{
		if (this.ManualMode || this.Stop || this.trackCollider == null || this.Source == null)
		{
			return;
		}
		Ray ray = new Ray(this.Source.position, new Vector3(0f, -1f, 0f));
		RaycastHit raycastHit;
		// On a miss, the blob keeps its last placement.
		if (this.trackCollider.Raycast(ray, out raycastHit, 100f))
		{
			this.PlaceBlob(raycastHit.point, raycastHit.normal, raycastHit.distance);
		}
	}

	public void UpdateManual(float t)
	{
		if (!this.ManualMode || this.Stop || this.trackCollider == null || this.Source == null)
		{
			return;
		}
		Vector3 point = this.pointState.InterpolatePosition(t).ToVector3();
		Vector3 normal = this.normalState.InterpolatePosition(t).ToVector3();
		float dist = Mathf.Lerp(this.previousDistance, this.currentDistance, t);
		this.PlaceBlob(point, normal, dist);
	}

	public void Start()
	{
		GameObject gameObject = GameObject.Find("trackColl_low");
		if (gameObject != null)
		{
			this.trackCollider = gameObject.GetComponent<MeshCollider>();
		}
		this.cachedTransform = base.transform;
		this.originalScale = this.cachedTransform.localScale;
		this.Stop = false;
	}

	public void SetFrames(App.Ipc.Vector3F point, App.Ipc.Vector3F normal, float distance)
	{
		this.pointState.SetState(point, default(App.Ipc.Quaternion2));
		this.normalState.SetState(normal, default(App.Ipc.Quaternion2));
		// Keeps the previous distance so UpdateManual can blend between the last two frames.
		this.previousDistance = this.currentDistance;
		this.currentDistance = distance;
	}

	private void Reset()
	{
		if (this.cachedTransform != null)
		{
			this.cachedTransform.localPosition = Vector3.zero;
			this.cachedTransform.localRotation = Quaternion.identity;
			this.cachedTransform.localScale = this.originalScale;
		}
	}

	private void PlaceBlob(Vector3 point, Vector3 normal, float distance)
	{
		Quaternion quaternion = Quaternion.AngleAxis(this.Source.rotation.eulerAngles.y, normal);
		this.cachedTransform.rotation = quaternion * Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), normal);
		this.cachedTransform.position = point + new Vector3(0f, 0.1f, 0f);
		// Full size at DistanceMin and zero at DistanceMax, clamped by Lerp; with 0.5 and 10, a
		// distance of 5.25 gives half scale.
		float scale = Mathf.Lerp(1f, 0f, (distance - this.DistanceMin) / (this.DistanceMax - this.DistanceMin));
		this.cachedTransform.localScale = this.originalScale * scale;
	}

	public bool ManualMode;

	public Transform Source;

	private float currentDistance;

	private float previousDistance;

	private Vector3 originalScale;

	private bool stopped;

	private Dynamics.BodyState normalState = new Dynamics.BodyState(true);

	private MeshCollider trackCollider;

	private Dynamics.BodyState pointState = new Dynamics.BodyState(true);

	private Transform cachedTransform;

	public float DistanceMax = 10f;

	public float DistanceMin = 0.5f;
}
