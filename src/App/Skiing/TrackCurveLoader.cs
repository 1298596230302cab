/*
 * Produces the SplineTrack for a track. It first protobuf-deserializes a bytes asset, and only in
 * the editor falls back to building the curve from a scene object with a DSplineController and
 * saving it as that asset. Load tries LoadFromAsset first. On failure a player build returns
 * false, while the editor runs BuildFromScene and then Save. The result is left in trackCurve.
 */
using b;
using Audio;
using AppCore;
using System;
using UnityEngine;
using System.IO;

namespace App.Skiing {
  public class TrackCurveLoader {
    private const string CurveFileName = @"PhysicTrackCurve.bytes";
    public SplineTrack trackCurve;
    private string track;
    public TrackCurveLoader(string track) {
      this.track = track;
    }

    /// <summary>
    /// In the editor Save runs even if BuildFromScene fails, and then writes nothing because
    /// trackCurve is still null.
    /// </summary>
    public bool Load() {
      bool ok = LoadFromAsset();

      if (!ok) {
        if (!Application.isEditor) {
          GameLog.LogWarning("track curve deserialization failed!");
          return false;
        }
        ok = BuildFromScene();
        if (Application.isEditor)
          Save();
      }
      return ok;
    }
    private bool BuildFromScene() {
      GameObject gameObject = GameObject.Find("TrackCurve");
      if (gameObject == null) {
        GameLog.LogWarning(@"could not find track curve");
        return false;
      }
      // The object is renamed before use, so a later GameObject.Find("TrackCurve") no longer
      // returns it.
      gameObject.name = "TrackSpline";
      DSplineController component = gameObject.GetComponent<DSplineController>();
      if (component == null) {
        GameLog.LogWarning(@"could not find spline controller");
        return false;
      }
      component.Start();
      trackCurve = new SplineTrack(component, 1f, false, true);
      // Object.Destroy removes the scene object at the end of the frame, after trackCurve has been
      // built from its controller.
      UnityEngine.Object.Destroy(gameObject);
      GameLog.Log(LogCat.PHYSICS, "track curve length= " + trackCurve.GetLength());
      return true;
    }
    private bool LoadFromAsset() {
      double startTime = GameLog.g();
      bool successfulLoading = false;

      TextAsset asset = TextureLoader.Load(null, "Physic/" + track + "/" + @"PhysicTrackCurve.bytes") as TextAsset;
      double afterlook = GameLog.g();
      if (asset != null) {
        using (MemoryStream memoryStream = new MemoryStream(asset.bytes)) {
          try {
            // If this throws, trackCurve keeps its previous value, and the null check below then
            // reports failure.
            trackCurve = ProtoBuf.Serializer.Deserialize<SplineTrack>((Stream) memoryStream);
          }
          catch (Exception ex) {
            GameLog.LogWarning(ex.Message);
          }
          memoryStream.Close();
        }

        // There is no emptiness check here, so any non-null curve counts as success.
        if (trackCurve != null) {
          var endParsing = GameLog.g();
          successfulLoading = true;
          GameLog.A(LogCat.PHYSICS, "track curve loading done.");
          GameLog.Log(LogCat.PHYSICS, "Load Times: ");
          GameLog.Log(LogCat.PHYSICS, "GetAsset = " + (afterlook - startTime));
          GameLog.Log(LogCat.PHYSICS, "Deserialize = " + (endParsing - afterlook));

        } else {
          GameLog.A(LogCat.PHYSICS, "track curve loading failed.");
        }
        Resources.UnloadAsset(asset);
      } else {
        GameLog.A(LogCat.PHYSICS, "track curve asset not found.");
      }
      return successfulLoading;
    }
    private void Save() {
      GameLog.A(LogCat.PHYSICS, "serializing track curve ...");
      // Only the serialize call is guarded. An exception from opening the file, such as a missing
      // Assets/Physic/<track> folder, reaches the caller of Load.
      using (FileStream fileStream = new FileStream(@"Assets/Physic/" + track + "/" + @"PhysicTrackCurve.bytes", FileMode.Create, FileAccess.Write, FileShare.None)) {
        if (this.trackCurve != null) {
          try {
            ProtoBuf.Serializer.Serialize((Stream) fileStream, trackCurve);
            GameLog.A(LogCat.PHYSICS, "serialized track curve");
          }
          catch (Exception ex) {
            GameLog.LogWarning(ex.Message);
          }
        }
        fileStream.Close();
      }
    }

  }
}
