using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using App.Skiing;
using b;
using Dynamics;
using UnityEngine;

namespace TrackGen
{
	// Writes each track's Physic/<track>/PhysicTrack.bytes, PhysicTrackCurve.bytes and PhysicFlags.bytes the way the
	// editor does: it builds a scene (collision meshes trackColl and obstacleColl, the centre-line spline TrackCurve,
	// the gate poles under Flags) and lets the game's TrackPhysics, TrackCurveLoader and FlagsLoader read it and save
	// it (their scene readers and Save run only in the editor, so they are called here by reflection).
	// usage: dotnet run --project tests/TrackGen -- [folder holding Physic/, default src/Assets/Resources]
	public static class Program
	{
		private const float HalfWidth = 20f;
		private const float ObstacleWidth = 10f;
		private const float HalfGate = 5f;
		private const float RowLength = 20f;

		// name, length (m), drop per metre, heading (degrees from +z), first gate (m), gate spacing (m)
		private static readonly object[][] Tracks =
		{
			new object[] { "Kiz", 1000f, 0.30f, 0f, 120f, 150f },
			new object[] { "Wen", 1100f, 0.28f, 30f, 130f, 160f },
			new object[] { "Bor", 1200f, 0.32f, -45f, 120f, 170f },
			new object[] { "Gro", 900f, 0.26f, 90f, 140f, 140f }
		};

		public static void Main(string[] args)
		{
			string output = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("src", "Assets", "Resources"));
			string scratch = Path.Combine(Path.GetTempPath(), "TrackGen-" + Environment.ProcessId);
			Directory.CreateDirectory(scratch);
			Resources.AssetRoot = scratch;
			string start = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(scratch);
			foreach (object[] track in Tracks)
			{
				Write((string)track[0], (float)track[1], (float)track[2], (float)track[3] * Mathf.Deg2Rad, (float)track[4], (float)track[5]);
				string from = Path.Combine(scratch, "Assets", "Physic", (string)track[0]);
				string to = Path.Combine(output, "Physic", (string)track[0]);
				Directory.CreateDirectory(to);
				foreach (string file in Directory.GetFiles(from))
				{
					File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
					Console.WriteLine(Path.Combine(to, Path.GetFileName(file)) + " " + new FileInfo(file).Length + " bytes");
				}
			}
			Directory.SetCurrentDirectory(start);
			Directory.Delete(scratch, true);
		}

		private static void Write(string name, float length, float drop, float heading, float firstGate, float gateSpacing)
		{
			Vector3 forward = new Vector3(Mathf.Sin(heading), 0f, Mathf.Cos(heading));
			Vector3 right = new Vector3(forward.z, 0f, -forward.x);
			Func<float, float, Vector3> at = (along, across) => forward * along + right * across + Vector3.up * (-drop * along);

			// the slope: rows every RowLength metres from 20 m before the start to 50 m past the end
			List<GameObject> scene = new List<GameObject>();
			scene.Add(Surface("trackColl", at, length, new[] { -HalfWidth, 0f, HalfWidth }));
			scene.Add(Surface("obstacleColl", at, length, new[] { -HalfWidth - ObstacleWidth, -HalfWidth, float.NaN, HalfWidth, HalfWidth + ObstacleWidth }));

			// the centre line: a control point every 50 m
			GameObject curve = new GameObject("TrackCurve");
			curve.AddComponent<DSplineInterpolator>();
			curve.AddComponent<DSplineController>();
			for (int i = 0; i * 50f <= length; i++)
			{
				new GameObject("P" + i.ToString("D3")).transform.parent = curve.transform;
				curve.transform.GetChild(i).position = at(i * 50f, 0f);
			}

			// the gates: two poles, the left one half a metre further down the line
			GameObject flags = new GameObject("Flags");
			scene.Add(flags);
			int gate = 0;
			for (float along = firstGate; along < length - 50f; along += gateSpacing, gate++)
			{
				Pole("Gate" + gate.ToString("D2") + "a", at(along + 0.25f, -HalfGate)).transform.parent = flags.transform;
				Pole("Gate" + gate.ToString("D2") + "b", at(along - 0.25f, HalfGate)).transform.parent = flags.transform;
			}

			AdLoading.PhysicsWorld world = new AdLoading.PhysicsWorld();
			TrackPhysics physics = new TrackPhysics(world, name);
			physics.Load(true);
			Dictionary<string, List<GridCell>> data = new Dictionary<string, List<GridCell>>();
			foreach (KeyValuePair<string, List<Dynamics.RigidBody>> group in physics.physicGroups)
			{
				data[group.Key] = new List<GridCell> { ((GridMeshShape)group.Value[0].shape).Geometry as GridCell };
			}
			Call(physics, "Save", data);

			TrackCurveLoader curveLoader = new TrackCurveLoader(name);
			Call(curveLoader, "BuildFromScene");
			Call(curveLoader, "Save");

			FlagsLoader flagsLoader = new FlagsLoader(name, curveLoader.trackCurve);
			Call(flagsLoader, "BuildFromScene");
			Call(flagsLoader, "Save");

			foreach (GameObject gameObject in scene)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}

		// a surface of quads between the given offsets across the line (NaN: a gap)
		private static GameObject Surface(string name, Func<float, float, Vector3> at, float length, float[] across)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();
			int rows = 0;
			for (float along = -20f; along <= length + 50f; along += RowLength, rows++)
			{
				foreach (float offset in across)
				{
					vertices.Add(at(along, float.IsNaN(offset) ? 0f : offset));
				}
				for (int i = 0; rows > 0 && i + 1 < across.Length; i++)
				{
					if (float.IsNaN(across[i]) || float.IsNaN(across[i + 1]))
					{
						continue;
					}
					int a = (rows - 1) * across.Length + i, c = rows * across.Length + i;
					triangles.AddRange(new[] { a, c, a + 1, a + 1, c, c + 1 });
				}
			}
			GameObject surface = new GameObject(name);
			surface.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
			return surface;
		}

		// a pole 1.8 m high standing at the point
		private static GameObject Pole(string name, Vector3 foot)
		{
			GameObject pole = new GameObject(name);
			pole.transform.position = foot;
			pole.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 1.8f, 0f) } };
			return pole;
		}

		private static void Call(object target, string method, params object[] arguments)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
		}
	}
}
