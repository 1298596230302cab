using System.Linq;
using UnityEngine;
using App.Ipc;

[AddComponentMenu("Spline/DSpline Controller")]
[RequireComponent(typeof(DSplineInterpolator))]
public class DSplineController : SplineControllerBase
{
	private DSplineInterpolator _splineInterp;
	
	//
	// Properties
	//
	public DSplineInterpolator SplineInterp
	{
		get { return _splineInterp; }
		private set { _splineInterp = value; }
	}
	
	//
	// Methods
	//
	
	// Draw debug lines
	public void OnDrawGizmos()
	{
		var points = GetPoints();
		if (points.Length < 2) return;
		
		var spInterp = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
		if (spInterp == null) return;
		
		// step through the spline at small intervals and
		// draw lines to preview the curve. Color it red
		// depending on the segment length. A spline set up
		// by Start is drawn as it is: setting it up again
		// would restart the object it moves.
		//
		if (spInterp != _splineInterp)
		{
			SetInterpolationData(spInterp, points);
			// Rotations are off here because the gizmo draws positions only.
			spInterp.Init(null, false, WrapMode);
		}
		var currPos = points[0].position;
		for (int i = 1; i <= DrawSteps; ++i)
		{
			var t = i/((float)DrawSteps);
			var newPos = spInterp.Interp(t).ToVector3();
			// Full red once a step is 0.5 units or longer.
			var magn = (newPos - currPos).magnitude*2;
			Gizmos.color = new Color(magn, 0, 0, 1);
			Gizmos.DrawLine(currPos, newPos);
			currPos = newPos;
		}
	}
	
	// executed once upon start of script
	public void Start()
	{
		ResetSpline(0.0f);
	}
	
	public void ResetSpline(float offSet)
	{
		// progress is set after SetInitialData because SetInterpolationData resets it to 0.
		_splineInterp = GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
		controlPoints = GetPoints();
		if (_splineInterp != null)
		{
			_splineInterp.Construct();
			SetInitialData();
		}
		
		progress = offSet;
	}
	
	// Update is called once per frame
	public void Update()
	{
		if (HideControlPoints == true)
		{
			// Hides every child object but keeps this one active. The flag is cleared, so this
			// happens once.
			gameObject.SetActiveRecursively(false);
			gameObject.active = true;
			
			HideControlPoints = false;
		}
	}
	
	// Control the object followed through the spline
	public void Advance(float deltaTime)
	{
		// Capped at 1, the end of the normalized path, but not below 0.
		progress += deltaTime*Speed;
		if (progress > 1.0f) progress = 1.0f;
		
		if (ControlledObject != null)
		{
			var controlPoint = new Vector3F(ControlledObject.transform.position);
			var controlOrient = new Quaternion2(ControlledObject.transform.rotation);
			
			_splineInterp.Interp(progress, ref controlPoint, ref controlOrient);
	
			ControlledObject.transform.position = controlPoint.ToVector3();
			ControlledObject.transform.rotation = controlOrient.ToQuaternion();
		}
	}
	
	private void SetInitialData()
	{
		// With no control points the interpolator gets no nodes and no Init.
		if (controlPoints.Length > 0)
		{
			SetInterpolationData(_splineInterp, controlPoints);
			_splineInterp.Init(null, true, WrapMode);
		}
	}
	
	private void SetInterpolationData(DSplineInterpolator spInterp, Transform[] points)
	{
		progress = 0.0f;
		spInterp.Reset();	//reset the spline
		
		// Calculate new timings based on closed/open
		var newDelta = (AutoClose == false) ?
			1.0f / (float) (points.Length-1) :
			1.0f/(float) points.Length;
		
		// First we need to work out how long the entire path is, so we can
		// apply constant time/velocity along the entire path
		//
		float totalPath = 0;
		for (int i = 1; i < points.Length; i++)
		{
			var heading = points[i].position - points[i-1].position;
			totalPath += heading.magnitude;
		}
		
		// if the path is closed then add in the last segment
		if(AutoClose == true)
		{
			var lastheading = points[points.Length-1].position - points[0].position;
			totalPath += lastheading.magnitude;
		}
		
		// Build the curve..
		float runningTotal = 0;
		for (int i = 0; i < points.Length; i++)
		{
			// Get the heading of this segment only and work out how long this
			// segment is, and then calculate the normalized time for this segment
			//
			// We need to work this out here so we have a normalized time
			// along the spline, otherwise we have dangling orientations
			// where the normalized times dont match-up
			//
			if (i > 0)
			{
				var heading = points[i].position - points[i-1].position;
				runningTotal += heading.magnitude;
			}
			
			// The normalized arc length of the point. Points at 0, 3 and 4 along a line give 0,
			// 0.75 and 1. A zero-length path puts every node at 0.
			var nt = (totalPath > 0) ? runningTotal/totalPath : 0.0f;
			
			var rot = new Quaternion();
			// Only OBJECT and TANGENT add nodes.
			if (OrientationMode == EOrientationMode.OBJECT)
			{
				spInterp.Add(new Vector3F(points[i].position),
								new Quaternion2(points[i].rotation),
								nt, new ParameterRange(0, 1));
			}
			else if (OrientationMode == EOrientationMode.TANGENT)
			{
				// A node faces the next point. The last one faces the first point when closed, or
				// keeps the previous heading when open. A single point keeps its own rotation.
				if (i != points.Length - 1)
				{
					rot = Quaternion.LookRotation(points[i+1].position - points[i].position,
											points[i].up);
				}
				else
				{
					if (AutoClose == true)
					{
						rot = Quaternion.LookRotation(points[0].position - points[i].position,
											points[i].up);
					}
					else if(i > 0)
					{
						rot = Quaternion.LookRotation(points[i].position - points[i-1].position,
											points[i].up);
					}
					else
					{
						rot = points[i].rotation;
					}
				}
				spInterp.Add(new Vector3F(points[i].position),
								new Quaternion2(rot),
								nt, new ParameterRange(0, 1));
			}
		}
		
		// Close the loop from end to start node at 1.0f
		if (AutoClose == true) spInterp.CloseLoop(newDelta*points.Length);
	}
}
