/*
 * Turns a track's collision meshes into Dynamics.RigidBody objects grouped by collider name. The
 * grid data comes either from a protobuf-serialized bytes asset or from the trackColl and
 * obstacleColl meshes in the scene. Both paths end in CreateBodies, which makes one body per
 * GridCell through the PhysicsWorld and stores the bodies in physicGroups. AddAllToWorld then
 * hands every stored body to world.AddBody. In the editor, the scene path saves its grid data as
 * the asset before the bodies are created.
 */
using b;
using B;
using Audio;
using AppCore;
using App.Ipc;
using Dynamics;
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace App.Skiing {
  public class TrackPhysics {
    /// <summary>
    /// Maps each collider name to its bodies and is filled only by CreateBodies. Its Add throws if
    /// a name is already present, so a second load into one instance fails.
    /// </summary>
    public Dictionary<string, List<Dynamics.RigidBody>> physicGroups = new Dictionary<string, List<Dynamics.RigidBody>>();
    protected SurfaceMaterial obstacleMaterial = new SurfaceMaterial(1, 0.85f);
    protected SurfaceMaterial trackMaterial = new SurfaceMaterial(0, 0.85f);
    private const string TrackFileName = @"PhysicTrack.bytes";
    public const string TrackCollider = @"trackColl";
    public const string ObstacleCollider = @"obstacleColl";
    public const string TrackColliderLow = @"trackColl_low";
    private PhysicsWorld world;
    private string track;

    public TrackPhysics(PhysicsWorld motionGridManager, string track) {
      world = motionGridManager;
      this.track = track;
    }

    /// <summary>
    /// Called before any load, this adds nothing because physicGroups starts empty.
    /// </summary>
    public void AddAllToWorld() {
      foreach (KeyValuePair<string, List<Dynamics.RigidBody>> keyValuePair in physicGroups) {
        foreach (Dynamics.RigidBody gameObjectRepr in keyValuePair.Value) {
          world.AddBody(gameObjectRepr);
        }
      }
    }

    public bool Load(bool @try) {
      bool ok = LoadFromAsset();
      if (!ok) {
        if (@try) {
          if (!Application.isEditor) {
            GameLog.LogWarning("physic deserialization failed!");
          }
          BuildFromScene();
        }
      }
      return ok;
    }

    private void CreateBodies(Dictionary<string, List<GridCell>> data) {

      // Null or empty data is only logged, and physicGroups is left unchanged.
      if (data != null && data.Count > 0) {

        foreach (KeyValuePair<string, List<GridCell>> keyValuePair in data) {

          List<Dynamics.RigidBody> list = new List<Dynamics.RigidBody>();
          foreach (GridCell temp in keyValuePair.Value) {
            GridMeshShape temp2 = new GridMeshShape() { Geometry = temp };
            Dynamics.RigidBody gameObjectRepr = this.world.CreateBody(temp2, true);

            // Only the two named groups get a material; any other key gets no SetMaterial call.
            if (keyValuePair.Key == TrackCollider) {
              gameObjectRepr.SetMaterial(this.trackMaterial);
            } else if (keyValuePair.Key == ObstacleCollider) {
              gameObjectRepr.SetMaterial(this.obstacleMaterial);
            }

            list.Add(gameObjectRepr);
          }
          physicGroups.Add(keyValuePair.Key, list);
        }
      } else {
        GameLog.A(LogCat.PHYSICS, "physic creation failed.");
      }
    }
    private GridCell BuildGrid(MeshFilter originalMesh) {
      // The factory result is used only if it is a GridMeshShape. Otherwise, or when its Geometry
      // is not a GridCell, null is returned.
      var temp = this.world.Factory.CreateGrid(originalMesh.sharedMesh, originalMesh.transform) as GridMeshShape;
      if (temp != null) {
        temp.GridBoxSize = 4f;
        temp.Build();
        return temp.Geometry as GridCell;
      }
      return null;
    }
    private void BuildFromScene() {
      double startTime = GameLog.g();
      Dictionary<string, List<GridCell>> data = new Dictionary<string, List<GridCell>>();

      // The track collider is required: without the object or its grid, the method returns before
      // saving or creating anything. The obstacle collider is optional and is skipped with a
      // warning.
      GameObject trackCollParent = GameObject.Find(TrackCollider);
      if (trackCollParent == null) {
        GameLog.LogWarning("trackColl not found!");
        return;
      }

      MeshFilter trackColl = trackCollParent.GetComponent<MeshFilter>();
      GameLog.A(LogCat.PHYSICS, trackColl.name);

      GridCell trackCollGrid = this.BuildGrid(trackColl);

      if (trackCollGrid == null) {
        GameLog.LogWarning("grid is emty!");
        return;
      }
      data.Add(TrackCollider, new List<GridCell> {trackCollGrid});

      GameObject obstacleCollParent = GameObject.Find(ObstacleCollider);
      if (obstacleCollParent == null) {
        GameLog.LogWarning("obstacleColl not found!");
      } else {
        trackColl = obstacleCollParent.GetComponent<MeshFilter>();
        GameLog.A(LogCat.PHYSICS, trackColl.name);

        trackCollGrid = this.BuildGrid(trackColl);

        if (trackCollGrid == null) {
          GameLog.LogWarning("grid is emty!");
        } else {
          data.Add(ObstacleCollider, new List<GridCell> { trackCollGrid });
        }
      }
      
      var creationTime = GameLog.g();

      // Saving happens before CreateBodies, so the written file holds the same grids the bodies
      // are made from.
      if (Application.isEditor)
        Save(data);
			
      var serializationTime = GameLog.g();

      CreateBodies(data);

      GameLog.Log(LogCat.PHYSICS, "Create Times: ");
      GameLog.Log(LogCat.PHYSICS, "Create = " + (creationTime - startTime));
      if (Application.isEditor) {
        GameLog.Log(LogCat.PHYSICS, "Save = " + (serializationTime - creationTime));
      }
    }
    private bool LoadFromAsset() {
      double startTime = GameLog.g();
      bool successfulLoading = false;

      TextAsset asset = TextureLoader.Load(null, "Physic/" + track + "/" + @"PhysicTrack.bytes") as TextAsset;
      double afterlook = GameLog.g();
      if (asset != null) {

        Dictionary<string, List<GridCell>> dictionary = null;
        using (MemoryStream memoryStream = new MemoryStream(asset.bytes)) {
          try {
            dictionary = ProtoBuf.Serializer.Deserialize<Dictionary<string, List<GridCell>>>((Stream) memoryStream);
          }
          catch (Exception ex) {
            GameLog.LogWarning(ex.Message);
          }
          memoryStream.Close();
        }

        // Bodies are created inside the load, so a true return means physicGroups has already been
        // filled.
        if (dictionary != null && dictionary.Count > 0) {
          var endParsing = GameLog.g();
          successfulLoading = true;
          GameLog.A(LogCat.PHYSICS, @"physic loading done: " + dictionary.Count);
          CreateBodies(dictionary);
          var endFlagCreation = GameLog.g();
          GameLog.Log(LogCat.PHYSICS, "Load Times: ");
          GameLog.Log(LogCat.PHYSICS, "GetAsset = " + (afterlook - startTime));
          GameLog.Log(LogCat.PHYSICS, "Deserialize = " + (endParsing - afterlook));
          GameLog.Log(LogCat.PHYSICS, "CreateObject = " + (endFlagCreation - endParsing));

        } else {
          GameLog.A(LogCat.PHYSICS, "physic loading failed.");
        }
        // The asset is released on both branches after its bytes have been read.
        Resources.UnloadAsset(asset);
      } else {
        GameLog.A(LogCat.PHYSICS, "physic asset not found.");
      }
      return successfulLoading;
    }
    private void Save(Dictionary<string, List<GridCell>> data) {
      GameLog.A(LogCat.PHYSICS, "serializing physic ...");
      // The folder is created first because FileMode.Create does not create missing directories.
      if (!Directory.Exists(@"Assets/Physic/" + track)) {
        Directory.CreateDirectory(@"Assets/Physic/" + track);
      }
      using (FileStream fileStream = new FileStream(@"Assets/Physic/" + track + "/" + @"PhysicTrack.bytes", FileMode.Create, FileAccess.Write, FileShare.None)) {
        if (data.Count > 0) {

          try {
            ProtoBuf.Serializer.Serialize((Stream) fileStream, data);
            GameLog.A(LogCat.PHYSICS, @"serialized " + data.Count);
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
