/*
 * Builds the list of gate WallSegment objects for a level. It first tries to protobuf-deserialize
 * a bytes asset. When that fails, it falls back to measuring flag meshes in the scene against the
 * SplineTrack passed to the constructor, but only in the editor. Load is the entry point: it tries
 * LoadFromAsset, and on failure in the editor it runs BuildFromScene and then Save, which writes
 * the result to the same relative file name under Assets/Physic. Flags is null until one of the
 * two paths assigns it.
 */
using App.Menu;
using b;
using B;
using AppCore;
using App.Ipc;
using Audio;
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace App.Skiing {
  public class FlagsLoader {
    /// <summary>
    /// After BuildFromScene the gates are in order of distance along the curve, indexed from 0;
    /// after an asset load they keep the serialized order.
    /// </summary>
    public List<WallSegment> Flags;
    private SplineTrack curve;
    private const string FlagsFileName = @"PhysicFlags.bytes";
    private string level;

    public FlagsLoader(string level, SplineTrack closedCurve) {
      this.level = level;
      curve = closedCurve;
    }
    /// <summary>
    /// A player build returns false whenever the asset cannot be loaded. In the editor, Save runs
    /// even when BuildFromScene returned false, and then writes no flags because Flags is null or
    /// empty.
    /// </summary>
    public bool Load() {
      bool ok = LoadFromAsset();

      if (!ok) {
        if (!Application.isEditor) {
          GameLog.LogWarning(@"flag deserialization failed!");
          return false;
        }
        ok = BuildFromScene();
        if (Application.isEditor)
          Save();
      }
      return ok;
    }

    private bool BuildFromScene() {
      // Either spelling of the root object is accepted, and the capitalized name is tried first.
      GameObject gameObject = GameObject.Find("Flags");
      if (gameObject == null) {
        gameObject = GameObject.Find("flags");
      }
      if (gameObject == null) {
        GameLog.LogWarning("Flags not found.");
        return false;
      }

      Flags = new List<WallSegment>();
      // Every MeshFilter under the root counts as one flag, including one on the root itself.
      // GetComponentsInChildren returns Component values, so ToMeshFilter casts each one.
      List<MeshFilter> list = new List<Component>(gameObject.GetComponentsInChildren(typeof(MeshFilter))).ConvertAll(ToMeshFilter);
      // The name sort only fixes the order of the log lines and of the loop below, because gate
      // order is set later by distance. When two flags map to the same distance, the later one by
      // name overwrites the earlier in dictionary.
      list.Sort(CompareByName);
      List<float> list2 = new List<float>();
      Dictionary<float, Vector3F> dictionary = new Dictionary<float, Vector3F>();

      GameLog.Log(LogCat.PHYSICS, "Flag count: " + list.Count);
      foreach (MeshFilter meshFilter in list) {
        // The flag position is the mesh bounds center added to the transform position, so the
        // transform's rotation and scale are not applied to the center.
        var wordl = new Vector3F(meshFilter.transform.position);
        var local = new Vector3F(meshFilter.sharedMesh.bounds.center);
        local += wordl;
        var position = local;
        GameLog.Log(LogCat.PHYSICS, meshFilter.name + " get spline pos at " + position);
        // key is the distance along curve of the curve point nearest to the flag.
        float key = curve.GetNearestDistance(position);
        list2.Add(key);
        dictionary[key] = local;
      }
      // After sorting, consecutive distances are paired: distances 10, 12, 40 and 43 give gate 0
      // from (10, 12) and gate 1 from (40, 43).
      list2.Sort();
      for (int i = 0, ib = 0; i < list2.Count; i += 2, ib++) {
        float key2 = list2[i];
        float key3 = list2[i + 1];
        Vector3F vector3 = dictionary[key2];
        Vector3F vector4 = dictionary[key3];
        // t is the pair's midpoint distance divided by the curve length: (10 + 12) / 2 = 11 on a
        // curve of length 500 gives 0.022.
        float t = ((key2 + key3) / 2f);
        t /= curve.GetLength(); // normalized
        var closestPoint = curve.GetPointAtParameter(t);
        Vector3F rotationVec;
        curve.GetTangent(out rotationVec, t);
        // The normal (Z, -X) is perpendicular to the tangent's X and Z parts, so the line runs
        // along the track through the curve point and separates the two flags sideways in the XZ
        // plane.
        ParameterRange normal = new ParameterRange(rotationVec.Z, -rotationVec.X);
        SignedLine plane = new SignedLine(normal,
            new ParameterRange(closestPoint.X, closestPoint.Z));

        float num2 = plane.SignedDistance(new ParameterRange(vector3.X, vector3.Z));
        // When vector3 lies on the negative side it is passed first; otherwise vector4 is passed
        // first. This keeps the same side order for every gate.
        var flag = num2 < 0.0 ? new WallSegment(ib, vector3, vector4) : new WallSegment(ib, vector4, vector3);
        // Width receives the midpoint distance in curve units rather than the normalized t, which
        // is 11 in the example above.
        flag.Width = (key2 + key3) / 2f;
        Flags.Add(flag);
      }
      return true;
    }

    private bool LoadFromAsset() {
      double startTime = GameLog.g();
      bool successfulLoading = false;

      TextAsset asset = TextureLoader.Load(null, "Physic/" + level + "/" + @"PhysicFlags.bytes") as TextAsset;
      double afterlook = GameLog.g();
      if (asset != null) {
        using (MemoryStream memoryStream = new MemoryStream(asset.bytes)) {
          try {
            // A deserialization exception is only logged; Flags then keeps its previous value and
            // the count check below decides the result.
            this.Flags = ProtoBuf.Serializer.Deserialize<List<WallSegment>>((Stream) memoryStream);
          }
          catch (Exception ex) {
            GameLog.LogWarning(ex.Message);
          }
          memoryStream.Close();
        }

        // An empty list counts as a failure, so Load falls back to the scene in the editor.
        if (this.Flags != null && this.Flags.Count > 0) {
          var endParsing = GameLog.g();
          successfulLoading = true;
          GameLog.A(LogCat.PHYSICS, @"flag loading done: " + this.Flags.Count);
          GameLog.Log(LogCat.PHYSICS, "Load Times: ");
          GameLog.Log(LogCat.PHYSICS, "GetAsset = " + (afterlook - startTime));
          GameLog.Log(LogCat.PHYSICS, "Deserialize = " + (endParsing - afterlook));

        } else {
          GameLog.A(LogCat.PHYSICS, "flag loading failed.");
        }
        // The asset is unloaded on both the success and failure branches, after its bytes have
        // been read.
        Resources.UnloadAsset(asset);
      }
      else {
        GameLog.A(LogCat.PHYSICS, "flag asset not found.");
      }

      return successfulLoading;
    }
    private void Save() {
      GameLog.A(LogCat.PHYSICS, "serializing flags ...");
      // FileMode.Create replaces any existing file at this path.
      using (FileStream fileStream = new FileStream(@"Assets/Physic/" + level + "/" + @"PhysicFlags.bytes", FileMode.Create, FileAccess.Write, FileShare.None)) {
        if (this.Flags != null && this.Flags.Count > 0) {
          try {
            ProtoBuf.Serializer.Serialize((Stream) fileStream, this.Flags);
            GameLog.A(LogCat.PHYSICS, @"serialized " + this.Flags.Count);
          }
          catch (Exception ex) {
            GameLog.LogWarning(ex.Message);
          }
        }
        fileStream.Close();
      }
    }
    private static MeshFilter ToMeshFilter(Component component) {
      return (MeshFilter) component;
    }
    /// <summary>
    /// string.CompareTo compares culture-sensitively.
    /// </summary>
    private static int CompareByName(MeshFilter first, MeshFilter second) {
      return first.name.CompareTo(second.name);
    }
  }
}
