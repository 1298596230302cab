/*
 * Supplies the shape types and factory that give templates engine geometry, plus the
 * engine-neutral body model they plug into. ShapeFactory creates box, compound, mesh, sphere and
 * grid shapes; mesh and sphere shapes load Geometry at once, while grid shapes buffer vertices and
 * triangles until Build. Each RigidBody keeps a BodyState: Sync copies the engine transform into
 * it while the body is awake, and Commit pushes positions or rotations set through the state back
 * to the engine. BodyState can hold two snapshots so callers can interpolate between the last two
 * SetState calls.
 */
using System;
using System.Collections.Generic;
using App.Ipc;
using B;
using b;
using UnityEngine;

namespace Dynamics
{
    /// <summary>
    /// Builds a point-cloud geometry from the mesh vertices alone; the triangle list is not read.
    /// </summary>
    public class MeshShape : AdLoading.ShapeBase, IMeshShapeLoader
    {
        public MeshShape()
        {
        }

        public bool LoadMesh(Mesh mesh, Transform transform)
        {
            // Unity's bool conversion makes mesh false when null or destroyed; that case and an
            // empty vertex array return false and leave Geometry unchanged.
            if (mesh && (mesh.vertices.Length > 0))
            {
                List<Vector3d> points = new List<Vector3d>();

                foreach (Vector3 vertex in mesh.vertices)
                {
                    Vector3 point = vertex;
                    // Only scale and translation are applied, not rotation, and the scale comes
                    // from the root's localScale; e.g. vertex (1,2,0), root scale (2,2,2) and
                    // position (0,5,0) give (2,9,0).
                    if (transform != null)
                    {
                        // actually no need to multiply it by the rootScale as root scale of prefabs is always 1, but who knows ..
                        point.Scale(transform.root.localScale);
                        point += transform.position;
                    }
                    Vector3d converted = AdLoading.ShapeConvert.ToVector3d(point);
                    points.Add(converted);
                }

                Geometry = new PointCloudGeometry(points);
                return true;
            }
            return false;
        }
    }


    /// <summary>
    /// Compound and grid shapes get their Geometry only when BodyShape calls Build; LoadMesh's
    /// result is dropped, so a failed load yields a shape whose Geometry stays null, which
    /// BodyShape later logs.
    /// </summary>
    public class ShapeFactory : ShapeFactoryBase
    {
        public ShapeFactory()
        {
        }

        public override Shape CreateBox(Vector3F size)
        {
            AdLoading.BoxShape box = new AdLoading.BoxShape();
            box.LoadBox(size);
            return box;
        }

        public override Shape CreateCompound(Shape shape, Vector3F position, Quaternion2 rotation)
        {
            AdLoading.CompoundShape compound = new AdLoading.CompoundShape();
            // Starts the compound with one part; further parts can be added through AddPart until
            // a body built from it triggers Build.
            compound.AddPart(shape, position, rotation);
            return compound;
        }

        public override Shape CreateMesh(Mesh mesh, Transform transform)
        {
            MeshShape meshShape = new MeshShape();
            meshShape.LoadMesh(mesh, transform);
            return meshShape;
        }

        public override Shape CreateSphere(float radius)
        {
            SphereShape sphere = new SphereShape();
            // The call binds to SphereShape's own method because sphere is typed as SphereShape,
            // so it builds the sphere geometry; made through a Shape or ShapeBase reference, the
            // same call would reach the virtual base method, which only returns the zero vector.
            sphere.GetSupportPoint(radius);
            return sphere;
        }

        public override Shape CreateGrid(Mesh mesh, Transform transform)
        {
            GridMeshShape grid = new GridMeshShape();
            grid.LoadGrid(mesh, transform);
            return grid;
        }
    }

    public class SphereShape : AdLoading.ShapeBase, ISphereShapeLoader
    {

        public SphereShape()
        {
        }

        /// <summary>
        /// Declared with new, it hides ShapeBase.GetSupportPoint instead of overriding it, takes
        /// the value as a radius and returns nothing.
        /// </summary>
        public new void GetSupportPoint(float radius)
        {
            B.SphereGeometry sphere = new B.SphereGeometry(radius);
            Geometry = sphere;
        }
    }


    /// <summary>
    /// Accumulates several meshes into one vertex and triangle buffer across LoadGrid calls; Build
    /// turns the buffers into a grid-index geometry and then drops them.
    /// </summary>
    public class GridMeshShape : AdLoading.ShapeBase, IGridShapeLoader
    {
        // buffer arrays till we build the mesh shape, later set to null:
        private Octree.TriangleIndex[] triangles;
        private Vector3d[] vertices = null;
        private bool useGrid = true;
        public float GridBoxSize = 5.0f;

        public GridMeshShape()
        {
        }

        /// <summary>
        /// Read out vertices and triangles of the given mesh object and add them to the mesh shape.
        /// Vertices are scaled and moved by the given transform, if any.
        /// This method can be called multiple times to add several meshes e.g the mesh can be
        /// composited
        /// </summary>
        /// <param name="mesh">The mesh to add</param>
        /// <param name="transform">The transform of the mesh, may be null</param>
        /// <returns>true on success, false on failure</returns>
        public bool LoadGrid(Mesh mesh, Transform transform)
        {
            if (mesh && (mesh.vertices.Length > 0) && (mesh.triangles.Length > 0))
            {
                // Vertices of this call go after those already buffered; e.g. a first mesh of 4
                // vertices then a second of 3 gives vertexOffset 4 and a 7-entry array with the
                // new ones at 4 to 6.
                int vertexOffset = (vertices == null) ? 0 : vertices.Length;
                Vector3d[] newVertices = new Vector3d[vertexOffset + mesh.vertices.Length];
                if (vertices != null)
                {
                    vertices.CopyTo(newVertices, 0);
                }
                vertices = newVertices;

                AppCore.GameLog.Log(LogCat.PHYSICS, "convert vertices(" + mesh.vertices.Length + ")", null);

                int k = 0;
                foreach (Vector3 vertex in mesh.vertices)
                {
                    Vector3 point = vertex;
                    // mesh object has a transformation value, that means it has been scaled/translated ..
                    if (transform != null)
                    {
                        // lossyScale is the world-space scale, unlike the root localScale used by
                        // MeshShape; rotation is not applied here either.
                        point.Scale(transform.lossyScale);
                        point += transform.position;
                    }
                    Vector3d converted = AdLoading.ShapeConvert.ToVector3d(point);
                    vertices[vertexOffset + k] = converted;
                    k++;
                }
                AppCore.GameLog.Log(LogCat.PHYSICS, "convert triangles(" + mesh.triangles.Length + ")", null);
                {
                    // read out triangles as well
                    int[] indices = mesh.triangles;
                    // the indices are shifted, since the vertices of this mesh were added at the end of the main
                    // vertex array
                    {
                        int triangleOffset = (triangles == null) ? 0 : triangles.Length;
                        {
                            // Unity stores triangles as index triples, so indices.Length / 3
                            // entries are appended after those of earlier calls.
                            Octree.TriangleIndex[] newTriangles = new Octree.TriangleIndex[triangleOffset + indices.Length / 3];
                            if (triangles != null)
                            {
                                triangles.CopyTo(newTriangles, 0);
                            }
                            triangles = newTriangles;
                            for (int t = 0; t < indices.Length; t += 3)
                            {
                                // The second and third indices are swapped, which reverses each
                                // triangle's winding relative to the Unity mesh, and each index is
                                // shifted by vertexOffset; e.g. with vertexOffset 4 the Unity
                                // triple (0,1,2) becomes (4,6,5).
                                Octree.TriangleIndex triangle = new Octree.TriangleIndex(indices[t] + vertexOffset, indices[t + 2] + vertexOffset, indices[t + 1] + vertexOffset);
                                triangles[(triangleOffset + (t / 3))] = triangle;
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs at least one successful LoadGrid, since it reads both buffers; BodyShape calls it
        /// only while Geometry is null.
        /// </summary>
        public void Build()
        {
            if (!useGrid)
            {
                // use normal octree shape (which is more exact but does not scale to
                // big meshes)
                AppCore.GameLog.Log(LogCat.PHYSICS, "Warning: using normal JOctree instead of JGrid -> could lead to problems on big meshes.", null);

                List<Vector3d> vertexList = new List<Vector3d>(vertices);
                List<Octree.TriangleIndex> triangleList = new List<Octree.TriangleIndex>(triangles);
                Octree octree = new Octree(vertexList, triangleList);
                Geometry = new MeshGeometry(octree);
            }
            else
            {
                // Reads vertices.Length, so this throws when no LoadGrid has succeeded or a
                // previous Build already cleared the buffers.
                AppCore.GameLog.Log("vertices: " + vertices.Length + " " + "triangles: " + triangles.Length, null);
                GridIndex grid = new GridIndex(vertices, triangles, GridBoxSize);
                Geometry = new GridCell(grid);
            }

            // buffers are not needed anymore
            vertices = null;
            // With the buffers gone, a LoadGrid after Build starts a new mesh set, and a second
            // Build needs such a load first.
            triangles = null;
        }
    }


    /// <summary>
    /// Holds a body's position and rotation as one slot or as two alternating slots for
    /// interpolation; the dirty flags mark values set from outside that Commit must still push to
    /// the engine.
    /// </summary>
    public class BodyState
    {
        // Readonly values:

        // position values (two when interpolating)
        private readonly Vector3F[] positions;

        // orientation values (two when interpolating)
        private readonly Quaternion2[] rotations;

        // Set on creation:

        // use two values and flip them ..
        private readonly bool interpolate = true;
        // index of the previous values
        private uint previousIndex;
        // dirty flags
        private bool positionDirty;
        private bool rotationDirty;
        // index of the current values
        private uint currentIndex = 1;

        public BodyState(bool interpolate)
        {
            // With interpolation, two slots start as previous 0 and current 1; without it there is
            // one slot and currentIndex is set to 0 so both indices point at it.
            this.interpolate = interpolate;

            int count = (!this.interpolate) ? 1 : 2;
            positions = new Vector3F[count];
            rotations = new Quaternion2[count];
            for (int i = 0; i < count; i++)
            {
                positions[i] = Vector3F.ZeroVector;
                rotations[i] = new Quaternion2();
            }
            if (!this.interpolate)
            {
                currentIndex = 0;
            }
        }

        // Properties
        public bool GetDirtyPosition()
        {
            return positionDirty;
        }

        private void SetDirtyPosition(bool value)
        {
            positionDirty = value;
        }

        public bool GetDirtyRotation()
        {
            return rotationDirty;
        }

        private void SetDirtyRotation(bool value)
        {
            rotationDirty = value;
        }


        // Methods

        public void ClearDirty()
        {
            SetDirtyPosition(false);
            SetDirtyRotation(false);
        }

        public Vector3F GetPosition()
        {
            return positions[currentIndex];
        }

        public Vector3F InterpolatePosition(float t)
        {
            if (!interpolate)
            {
                return positions[currentIndex];
            }
            // t is clamped to 0..1 before blending; e.g. previous (0,0,0), current (10,0,0) and t
            // 0.25 give (2.5,0,0), while t 1.5 is treated as 1 and gives (10,0,0).
            t = Mathf.Max(t, 0.0f);
            t = Mathf.Min(t, 1.0f);

            return positions[previousIndex] * (1.0f - t) + positions[currentIndex] * t;
        }

        public Quaternion2 GetRotation()
        {
            return rotations[currentIndex];
        }

        public Quaternion2 InterpolateRotation(float t)
        {
            if (!interpolate)
            {
                return rotations[currentIndex];
            }
            t = Mathf.Max(t, 0.0f);
            t = Mathf.Min(t, 1.0f);
            return Quaternion2.Slerp(rotations[previousIndex], rotations[currentIndex], t);
        }

        public void GetState(out Vector3F position, out Quaternion2 rotation)
        {
            position = GetPosition();
            rotation = GetRotation();
        }

        public void GetInterpolatedState(out Vector3F position, out Quaternion2 rotation, float t)
        {
            position = InterpolatePosition(t);
            rotation = InterpolateRotation(t);
        }

        public void SetState(Vector3F position, Quaternion2 rotation)
        {
            // The former current slot becomes previous and the other slot is overwritten; e.g.
            // from previous 0 and current 1 the first call writes slot 0 and makes 1 previous, and
            // the next writes slot 1 and makes 0 previous.
            if (interpolate)
            {
                // swap values if wanted
                if (previousIndex == 0)
                {
                    currentIndex = 0;
                    previousIndex = 1;
                }
                else
                {
                    currentIndex = 1;
                    previousIndex = 0;
                }
            }
            // No dirty flag is set, so Commit never pushes these values back; this is the
            // read-back path that Sync uses.
            positions[currentIndex] = position;
            rotations[currentIndex] = rotation;
        }

        public void SetPosition(Vector3F position)
        {
            // Writing both slots makes interpolation start and end at the new position, so the
            // body jumps rather than blends; the dirty flag hands the value to the next Commit.
            positions[currentIndex] = position;
            if (interpolate)
            {
                // copy to both values
                positions[previousIndex] = position;
            }
            SetDirtyPosition(true);
        }

        public void SetRotation(Quaternion2 rotation)
        {
            rotations[currentIndex] = rotation;
            if (interpolate)
            {
                rotations[previousIndex] = rotation;
            }
            SetDirtyRotation(true);
        }

        public void SetPositionAndRotation(Vector3F position, Quaternion2 rotation)
        {
            SetPosition(position);
            SetRotation(rotation);
        }
    }

    public class SurfaceMaterial
    {
        public int MaterialId;
        public float Friction;

        public SurfaceMaterial(int id, float friction)
        {
            MaterialId = id;
            Friction = friction;
        }
    }

    /// <summary>
    /// Engine-neutral body whose abstract members are the engine hooks; Sync and Commit move
    /// transforms between those hooks and the BodyState.
    /// </summary>
    public abstract class RigidBody
    {
        protected bool isSleeping = false;
        public Shape shape = null;                  // base shape template
        public long positionMask = 0xffffffff;
        public long rotationMask = 0xffffffff;

        public BodyState state = null;              // motion state
        private bool enabled;
        private SurfaceMaterial material;

        protected RigidBody(Shape shape, bool enabled)
        {
            this.shape = shape;
            SetEnabled(enabled);
            // The state interpolates only for bodies created disabled, the ones BodyShape leaves
            // movable; enabled bodies, made immovable there, keep a single slot.
            state = new BodyState(!enabled);
        }

        public bool GetSleeping()
        {
            return isSleeping;
        }

        public bool GetEnabled()
        {
            return enabled;
        }

        private void SetEnabled(bool value)
        {
            enabled = value;
        }

        public SurfaceMaterial GetMaterial()
        {
            return material;
        }

        private void AssignMaterial(SurfaceMaterial value)
        {
            material = value;
        }

        public abstract void Activate();
        public abstract void AddForce(Vector3F force);
        public abstract void AddForceAtPosition(Vector3F position, Vector3F force);
        public abstract Vector3F GetAngularVelocity();
        public abstract Vector3F GetPointVelocity(Vector3F point);
        protected abstract Vector3F GetBodyPosition();
        protected abstract Quaternion2 GetBodyRotation();
        public abstract Vector3F GetVelocity();
        public abstract bool IsAwake();
        public abstract void SetActive(bool active);
        public abstract void SetVelocity(Vector3F velocity);
        public abstract void SetMass(float mass);
        public abstract void SetAngularVelocity(Vector3F velocity);
        public abstract void SetDamping(float linearDamping, float angularDamping);
        public abstract void RotateAround(float amount, Vector3F axis);
        protected abstract void SetBodyPosition(Vector3F position);
        public abstract void SetRestitution(float restitution);
        protected abstract void SetBodyRotation(Quaternion2 rotation);
        public abstract void SetInertia(Vector3F inertia);


        protected virtual void GetBodyTransform(out Vector3F position, out Quaternion2 rotation)
        {
            position = GetBodyPosition();
            rotation = GetBodyRotation();
        }

        public virtual void Sync()
        {
            // Bodies that are not awake leave state unchanged, so interpolation keeps blending the
            // last two transforms read.
            if (IsAwake())
            {
                state.SetState(GetBodyPosition(), GetBodyRotation());
            }
        }

        public virtual void Commit()
        {
            // Only values changed through BodyState's setters since the last Commit reach the
            // engine, position and rotation separately; the flags are cleared afterwards even if
            // nothing was dirty.
            if (state.GetDirtyPosition())
            {
                SetBodyPosition(state.GetPosition());
            }
            if (state.GetDirtyRotation())
            {
                SetBodyRotation(state.GetRotation());
            }
            state.ClearDirty();
        }

        public virtual void SetSleeping(bool sleeping)
        {
            isSleeping = sleeping;
        }

        public virtual void SetMaterial(SurfaceMaterial material)
        {
            AssignMaterial(material);
        }

        protected virtual void SetTransform(Vector3F position, Quaternion2 rotation)
        {
            SetBodyPosition(position);
            SetBodyRotation(rotation);
        }


    }

    /// <summary>
    /// Base template for shapes; material is the fallback that BodyShape and CastRay use when a
    /// body has no material of its own.
    /// </summary>
    public class Shape
    {
        public SurfaceMaterial material = null;

        public virtual Vector3F GetSupportPoint(float distance)
        {
            return Vector3F.ZeroVector;
        }
    }

    public class PhysicsMath
    {
        // Methods
        /// <summary>
        /// Calculate the inertia of an axes-aligned box around the Origin:
        /// The x is the width
        /// y is height
        /// z is depth
        /// 
        /// The center of mass is assumed in the middle of the box.
        /// </summary>
        /// <param name="size">the size of the box</param>
        /// <param name="mass">the mass of the box</param>
        /// <returns>the inertia per axis</returns>
        public static Vector3F ComputeInertia(Vector3F size, float mass)
        {
            // Calculating scaleFactors
            float xx = size.X * size.X;
            float yy = size.Y * size.Y;
            float zz = size.Z * size.Z;

            // Solid-box inertia, mass times the sum of the other two squared extents over 12 for
            // each axis; e.g. size (2,4,6) and mass 12 give (52,40,20).
            Vector3F inertia = new Vector3F((yy + zz) * mass / 12.0f, (xx + zz) * mass / 12.0f, (xx + yy) * mass / 12.0f);

            return inertia;
        }

        public static Vector3F ToVector3F(UnityEngine.Vector3 vector)
        {
            return new Vector3F(vector.x, vector.y, vector.z);
        }

        public static UnityEngine.Vector3 ToVector3(Vector3F vector)
        {
            return new UnityEngine.Vector3(vector.X, vector.Y, vector.Z);
        }

        public static Quaternion2 ToQuaternion2(UnityEngine.Quaternion rotation)
        {
            return new Quaternion2(rotation.x, rotation.y, rotation.z, rotation.w);
        }

        public static UnityEngine.Quaternion ToQuaternion(Quaternion2 rotation)
        {
            return new UnityEngine.Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
        }

        public static UnityEngine.Quaternion ToQuaternion(Basis3 basis)
        {
            Quaternion2 rotation = Quaternion2.FromBasis(basis);
            return new UnityEngine.Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
        }

        public static Basis3 ToBasis3(Quaternion rotation)
        {
            Quaternion2 converted = new Quaternion2(rotation.x, rotation.y, rotation.z, rotation.w);
            return Basis3.FromQuaternion(converted);
        }
    }

    /// <summary>
    /// Filled by PhysicsWorld.CastRay with the fraction along the from-to segment, the hit point, a
    /// normalized normal, the hit RigidBody and its resolved material.
    /// </summary>
    public struct CollisionResult
    {
        public float fraction;
        public SurfaceMaterial material;
        public Vector3F normal;
        public RigidBody body;
        public Vector3F position;

        public CollisionResult(float fraction, Vector3F position, Vector3F normal, RigidBody body, SurfaceMaterial material)
        {
            this.fraction = fraction;
            this.position = position;
            this.normal = normal;
            this.body = body;
            this.material = material;
        }
    }
}
