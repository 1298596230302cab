using System.Collections.Generic;
using UnityEngine;

// Settings of a spline whose control points are the children of its object, in name order.
public class SplineControllerBase : MonoBehaviour
{
	public enum eWrapMode
	{
		ONCE,
		LOOP
	}

	public GameObject ControlledObject;
	public float Speed = 1f;
	public int DrawSteps = 100;
	public bool AutoClose;
	public bool HideControlPoints;
	public eWrapMode WrapMode = eWrapMode.ONCE;
	public EOrientationMode OrientationMode = EOrientationMode.TANGENT;
	protected Transform[] controlPoints;
	protected float progress;

	public Transform[] GetPoints()
	{
		List<Transform> points = new List<Transform>();
		for (int i = 0; i < transform.GetChildCount(); i++)
		{
			points.Add(transform.GetChild(i));
		}
		points.Sort((first, second) => first.name.CompareTo(second.name));
		return points.ToArray();
	}
}
