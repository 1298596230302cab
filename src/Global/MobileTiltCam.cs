/*
 * Rolls this transform about its local z axis by Angle times 90 degrees. Angle follows the
 * accelerometer's y reading on iPhone and Android. Enabled can only be switched on for those
 * platforms, and only after Start has detected them.
 */
using UnityEngine;


[AddComponentMenu("Camera-Control/Tilt Cam")]
public class MobileTiltCam : MonoBehaviour
{
	public void LateUpdate()
	{
		if (!this.Enabled)
		{
			return;
		}
		if (this.hasAccelerometer)
		{
			float y = Input.acceleration.y;
			if (this.isIPhone && Screen.orientation == ScreenOrientation.LandscapeRight)
			{
				y *= -1f;
			}
			if (this.Damping > 0f)
			{
				// Eases toward the reading by Damping times frame time, about 1.6 percent per
				// frame at Damping 1 and 60 frames per second.
				this.Angle = Mathf.Lerp(this.Angle, y, this.Damping * Time.deltaTime);
			}
			else
			{
				this.Angle = y;
			}
		}
		this.cachedTransform.localRotation = new Quaternion
		{
			eulerAngles = new Vector3(0f, 0f, this.Angle * 90f)
		};
	}

	public void Start()
	{
		this.cachedTransform = base.transform;
		this.hasAccelerometer = (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android);
		this.isIPhone = (Application.platform == RuntimePlatform.IPhonePlayer);
	}

	public bool Enabled
	{
		get
		{
			return this.tiltEnabled;
		}
		set
		{
			if (!this.hasAccelerometer)
			{
				return;
			}
			this.tiltEnabled = value;
			// Turning tilt off puts the roll and Angle back to zero.
			if (!this.tiltEnabled && this.cachedTransform != null)
			{
				this.cachedTransform.localRotation = Quaternion.identity;
				this.Angle = 0f;
			}
		}
	}

	public float Angle;

	private bool tiltEnabled;

	private bool hasAccelerometer;

	private bool isIPhone;

	private Transform cachedTransform;

	public float Damping = 1f;
}
