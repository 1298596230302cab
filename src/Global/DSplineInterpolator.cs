using System;
using System.Collections.Generic;
using App.Ipc;
using UnityEngine;

// Hermite (Catmull-Rom) spline through timed nodes, each with a place, a turn and an ease in/out.
public class DSplineInterpolator : MonoBehaviour
{
	private List<Node> nodes;
	private bool rotations;
	private SplineControllerBase.eWrapMode wrapMode;
	private Action onEnd;

	public void Construct()
	{
		nodes = new List<Node>();
	}

	public void Reset()
	{
		nodes.Clear();
	}

	public void Add(Vector3F point, Quaternion2 rotation, float time, ParameterRange easeInOut)
	{
		nodes.Add(new Node { Point = point, Rotation = rotation, Time = time, Ease = easeInOut });
	}

	// a node back at the first point at the given time
	public void CloseLoop(float time)
	{
		Node first = nodes[0];
		// The closing node copies the first node's place, rotation and ease.
		nodes.Add(new Node { Point = first.Point, Rotation = first.Rotation, Time = time, Ease = first.Ease });
	}

	// ready for Interp: the end nodes doubled so the curve runs through every node
	public void Init(Action endCallback, bool withRotations, SplineControllerBase.eWrapMode mode)
	{
		onEnd = endCallback;
		rotations = withRotations;
		wrapMode = mode;
		// The end nodes are doubled once per Init: A B C becomes A A B C C. This keeps the last
		// real node at Count - 2. Init again and more copies are added.
		nodes.Insert(0, nodes[0]);
		nodes.Add(nodes[nodes.Count - 1]);
	}

	public Vector3F Interp(float t)
	{
		int index;
		float param;
		if (!Segment(t, out index, out param))
		{
			return nodes[nodes.Count - 2].Point;
		}
		return Hermite(index, param);
	}

	public void Interp(float t, ref Vector3F point, ref Quaternion2 rotation)
	{
		int index;
		float param;
		if (!Segment(t, out index, out param))
		{
			point = nodes[nodes.Count - 2].Point;
			if (rotations)
			{
				rotation = nodes[nodes.Count - 2].Rotation;
			}
			if (onEnd != null)
			{
				onEnd();
			}
			return;
		}
		point = Hermite(index, param);
		if (rotations)
		{
			// The rotation is slerped on the eased parameter, not along the curve.
			rotation = Quaternion2.Slerp(nodes[index].Rotation, nodes[index + 1].Rotation, param);
		}
	}

	// the segment holding time t and the eased parameter in it; false past the last node
	private bool Segment(float t, out int index, out float param)
	{
		float end = nodes[nodes.Count - 2].Time;
		if (wrapMode == SplineControllerBase.eWrapMode.LOOP && end > 0f)
		{
			// In LOOP mode t is wrapped into [0, end), negatives too. With end 1, -0.25 becomes
			// 0.75.
			t = ((t % end) + end) % end;
		}
		index = 0;
		param = 0f;
		if (t >= end)
		{
			return false;
		}
		int c = 1;
		// Starts at the first real node and stops at the first later node whose time is past t.
		// Index is the node before it.
		while (c < nodes.Count - 2 && nodes[c].Time <= t)
		{
			c++;
		}
		index = c - 1;
		float span = nodes[index + 1].Time - nodes[index].Time;
		param = span > 0f ? (t - nodes[index].Time) / span : 0f;
		param = Ease(param, nodes[index].Ease.Get(0), nodes[index].Ease.Get(1));
		return true;
	}

	private Vector3F Hermite(int i, float t)
	{
		// Catmull-Rom tangents are half the distance between neighbours. The doubled end nodes
		// make the end tangents half the first or last segment.
		Vector3F p0 = nodes[i - 1 < 0 ? 0 : i - 1].Point, p1 = nodes[i].Point, p2 = nodes[i + 1].Point, p3 = nodes[i + 2 < nodes.Count ? i + 2 : i + 1].Point;
		Vector3F t1 = (p2 - p0) * 0.5f, t2 = (p3 - p1) * 0.5f;
		float tt = t * t, ttt = tt * t;
		return p1 * (2f * ttt - 3f * tt + 1f) + p2 * (-2f * ttt + 3f * tt) + t1 * (ttt - 2f * tt + t) + t2 * (ttt - tt);
	}

	// sine ease in up to k1 and out from k2; linear for (0, 1)
	private static float Ease(float t, float k1, float k2)
	{
		float half = MathF.PI / 2f;
		// Each piece has slope 1 where they meet, and dividing by f makes Ease(1) = 1. For k1 0.2
		// and k2 0.8, f is about 0.855.
		float f = k1 / half + k2 - k1 + (1f - k2) / half;
		float s;
		if (t < k1)
		{
			s = k1 / half * (MathF.Sin(t / k1 * half - half) + 1f);
		}
		else if (t < k2)
		{
			s = k1 / half + t - k1;
		}
		else
		{
			s = k1 / half + k2 - k1 + (1f - k2) / half * MathF.Sin((t - k2) / (1f - k2) * half);
		}
		return s / f;
	}

	private class Node
	{
		public Vector3F Point;
		public Quaternion2 Rotation;
		public float Time;
		public ParameterRange Ease;
	}
}
