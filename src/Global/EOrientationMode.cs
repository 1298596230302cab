// How a spline controller turns its nodes: as the control objects are turned, or along the curve.
public enum EOrientationMode
{
	OBJECT,
	TANGENT
}
