/*
 * Binds the engine-neutral rigid-body layer to a shape-body physics engine. ShapeConvert copies
 * components between the two sides' vector and quaternion types. BodyShape builds one engine body
 * from a ShapeBase template's Geometry and forwards body calls to it. PhysicsWorld owns the
 * collision system and the space, registers each engine body both in the space and in a map back
 * to its RigidBody, and uses that map to report ray hits. Initialize has to run before CreateBody
 * and AddBody for bodies to reach the engine, since both use the space it creates.
 */
using System.Collections.Generic;
using System.Linq;
using App.Ipc;
using B;
using b;
using Dynamics;
using UnityEngine;

namespace AdLoading
{
    /// <summary>
    /// Geometry is what BodyShape builds its engine body from; while it is null the body gets no
    /// engine counterpart.
    /// </summary>
    public class ShapeBase : Shape
    {
        public ShapeGeometry Geometry;
        #region overridden methods

        /// <summary>
        /// Returns the zero vector whatever the distance; SphereShape declares a same-named method
        /// with new that builds its geometry instead of overriding this one.
        /// </summary>
        public override Vector3F GetSupportPoint(float distance)
        {
            return Vector3F.ZeroVector;
        }

        #endregion
    }

    /// <summary>
    /// Copies components one to one between Vector3F, Quaternion2 and Unity's Vector3 on one side
    /// and Vector3d, Vector4d and Quaternion4 on the other, with no normalisation or axis swap.
    /// </summary>
    public class ShapeConvert
    {

        public static Quaternion4 ToQuaternion4(Vector3d vector)
        {
            // Only X, Y and Z are overwritten, so W keeps the value from Quaternion4.Identity;
            // RotateAround passes an axis to the engine this way.
            Quaternion4 quaternion = Quaternion4.Identity;
            quaternion.X = vector.X;
            quaternion.Y = vector.Y;
            quaternion.Z = vector.Z;
            return quaternion;
        }

        public static Vector3d ToVector3d(Vector3F vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        public static Vector3F ToVector3(Vector3d vector)
        {
            return new Vector3F(vector.X, vector.Y, vector.Z);
        }

        public static Vector4d ToVector4d(Quaternion2 rotation)
        {
            return new Vector4d(rotation.X, rotation.Y, rotation.Z, rotation.W);
        }

        public static Quaternion2 ToQuaternion2(Vector4d vector)
        {
            return new Quaternion2(vector.X, vector.Y, vector.Z, vector.W);
        }

        public static Vector3d ToVector3d(Vector3 vector)
        {
            return new Vector3d(vector.x, vector.y, vector.z);
        }

        public static Quaternion2 ToQuaternion2(Quaternion4 rotation)
        {
            Vector4d vector = Vector4d.FromQuaternion(rotation);
            return new Quaternion2(vector.X, vector.Y, vector.Z, vector.W);
        }

        public static Quaternion4 ToQuaternion4(Quaternion2 rotation)
        {
            Vector4d vector = new Vector4d(rotation.X, rotation.Y, rotation.Z, rotation.W);
            return Quaternion4.FromVector(vector);
        }
    }

    /// <summary>
    /// Wraps one engine ShapeBody; Shape stays null when the template is not a ShapeBase or has no
    /// geometry, and each override then skips its engine call or returns zero.
    /// </summary>
    public class BodyShape : RigidBody
    {
        public ShapeBody Shape;
        /// <summary>
        /// Target of SetDamping; taken from PhysicsWorld.GetSpace() at creation, so it is null if
        /// the world was not initialized first.
        /// </summary>
        private PhysicsSpace space;

        public BodyShape(Shape template, bool enabled, PhysicsSpace space) : base(template, enabled)
        {
            this.space = space;
            // Compound and grid shapes are built here only while their Geometry is still null, so
            // a template shared by several bodies is built once.
            if (template is ShapeBase)
            {
                ShapeBase shapeBase = template as ShapeBase;
                if (shapeBase is CompoundShape)
                {
                    CompoundShape compound = shapeBase as CompoundShape;
                    if (compound.Geometry == null)
                    {
                        compound.Build();
                    }
                }
                if (shapeBase is GridMeshShape)
                {
                    GridMeshShape grid = shapeBase as GridMeshShape;
                    if (grid.Geometry == null)
                    {
                        grid.Build();
                    }
                }
                if (shapeBase.Geometry != null)
                {
                    ShapeBody body = new ShapeBody(shapeBase.Geometry);
                    // Bodies created enabled are made immovable and the rest stay movable; engine
                    // damping starts off until SetDamping picks a mode.
                    body.SetImmovable(GetEnabled());
                    body.SetDamping(ShapeBody.DampingMode.None);
                    Shape = body;
                    // The body's own material wins over the template's material; only static
                    // friction is set here, while SetMaterial sets both static and dynamic
                    // friction.
                    if (GetMaterial() != null || shape.material != null)
                    {
                        Shape.GetMaterial().SetStaticFriction((GetMaterial() == null) ? shape.material.Friction : GetMaterial().Friction);
                    }
                }
                else
                {
                    AppCore.GameLog.LogWarning("jShape.mShape is null", null);
                }
            }
        }

        public override void Activate()
        {
            if (Shape != null)
            {
                Shape.SetAwake(true);
            }
        }

        public override void AddForce(Vector3F force)
        {
            if (Shape != null)
            {
                Shape.AddForce(ShapeConvert.ToVector3d(force));
            }
        }

        public override void AddForceAtPosition(Vector3F position, Vector3F force)
        {
            if (Shape != null)
            {
                Vector3d point = ShapeConvert.ToVector3d(position);
                // The lever arm runs from the body's centre to the point and the torque is the
                // cross product of arm and force; e.g. force (0,0,1) one unit along +X from the
                // centre gives torque (0,-1,0).
                Vector3d arm = point - Shape.GetPosition();
                AddForce(force);
                Shape.AddTorque(Vector3d.Cross(arm, ShapeConvert.ToVector3d(force)));
            }
        }

        public override Vector3F GetAngularVelocity()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToVector3(Shape.GetAngularVelocity());
            }
            return Vector3F.ZeroVector;
        }

        public override Vector3F GetPointVelocity(Vector3F point)
        {
            if (Shape != null)
            {
                // Point velocity is v plus the cross product of angular velocity and the offset
                // from the centre; e.g. angular velocity (0,0,1), offset (1,0,0) and v zero give
                // (0,1,0).
                Vector3F offset = point - ShapeConvert.ToVector3(Shape.GetPosition());
                Vector3F velocity = ShapeConvert.ToVector3(Shape.GetVelocity());
                Vector3F angularVelocity = ShapeConvert.ToVector3(Shape.GetAngularVelocity());
                return velocity + Vector3F.Cross(angularVelocity, offset);
            }
            return Vector3F.ZeroVector;
        }

        protected override Vector3F GetBodyPosition()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToVector3(Shape.GetPosition());
            }
            return Vector3F.ZeroVector;
        }

        protected override Quaternion2 GetBodyRotation()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToQuaternion2(Shape.GetOrientation());
            }
            return default(Quaternion2);
        }

        public override Vector3F GetVelocity()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToVector3(Shape.GetVelocity());
            }
            return Vector3F.ZeroVector;
        }

        public override bool IsAwake()
        {
            return Shape != null && Shape.IsAwake();
        }

        public override void SetActive(bool active)
        {
            if (Shape != null)
            {
                Shape.SetEnabled(active);
            }
        }

        public override void SetVelocity(Vector3F velocity)
        {
            if (Shape != null)
            {
                Shape.SetVelocity(ShapeConvert.ToVector3d(velocity));
            }
        }

        public override void SetMass(float mass)
        {
            if (Shape != null)
            {
                Shape.SetMass(mass);
            }
        }

        public override void SetAngularVelocity(Vector3F velocity)
        {
            if (Shape != null)
            {
                Shape.SetAngularVelocity(ShapeConvert.ToVector3d(velocity));
            }
        }

        public override void SetDamping(float linearDamping, float angularDamping)
        {
            if (Shape != null)
            {
                // Angular damping above zero selects linear-and-angular mode even when linear
                // damping is zero; e.g. (0.2, 0) gives LinearOnly, (0, 0.5) gives LinearAndAngular
                // and (0, 0) leaves None.
                Shape.SetDamping(ShapeBody.DampingMode.None);
                if (angularDamping > 0f)
                {
                    Shape.SetDamping(ShapeBody.DampingMode.LinearAndAngular);
                }
                else if (linearDamping > 0f)
                {
                    Shape.SetDamping(ShapeBody.DampingMode.LinearOnly);
                }
                // The rates go to the shared space object, angular first and linear second, the
                // reverse of this method's parameter order.
                space.SetDamping(angularDamping, linearDamping);
            }
        }

        public override void SetSleeping(bool sleeping)
        {
            base.SetSleeping(sleeping);
            if (Shape != null)
            {
                Shape.SetSleeping(sleeping);
            }
        }

        public override void RotateAround(float amount, Vector3F axis)
        {
            if (Shape != null)
            {
                Quaternion4 rotation = ShapeConvert.ToQuaternion4(ShapeConvert.ToVector3d(axis));
                Shape.Rotate(rotation, amount, false);
            }
        }

        public override void SetMaterial(SurfaceMaterial material)
        {
            if (Shape != null)
            {
                Shape.GetMaterial().SetStaticFriction(material.Friction);
                Shape.GetMaterial().SetDynamicFriction(material.Friction);
            }
            // Runs even without an engine body, so GetMaterial, and with it CastRay results, see
            // the new material.
            base.SetMaterial(material);
        }

        protected override void SetTransform(Vector3F position, Quaternion2 rotation)
        {
            if (Shape == null)
            {
                return;
            }
            Shape.SetPosition(ShapeConvert.ToVector3d(position));
            Shape.SetOrientation(ShapeConvert.ToQuaternion4(rotation));
        }

        protected override void SetBodyPosition(Vector3F position)
        {
            if (Shape != null)
            {
                Shape.SetPosition(ShapeConvert.ToVector3d(position));
            }
        }

        public override void SetRestitution(float restitution)
        {
            if (Shape != null)
            {
                Shape.GetMaterial().SetRestitution(restitution);
            }
        }

        protected override void SetBodyRotation(Quaternion2 rotation)
        {
            if (Shape != null)
            {
                Shape.SetOrientation(ShapeConvert.ToQuaternion4(rotation));
            }
        }

        public override void SetInertia(Vector3F inertia)
        {
            if (Shape != null)
            {
                Shape.SetInertia(ShapeConvert.ToVector3d(inertia));
            }
        }
    }

    /// <summary>
    /// Keeps the engine space and collision system next to the base world; the bodies map lets
    /// CastRay and FilterHit turn engine bodies back into RigidBody instances.
    /// </summary>
    public class PhysicsWorld : Dynamics.PhysicsWorld
    {
        // the collision system used for ray casts
        private CollisionSystem collisionSystem;
        // the main physics space (containing all active shapes)
        private PhysicsSpace space;
        // dictionary to convert a physic shape back into its body (used for result interpretation)
        private Dictionary<ShapeBody, RigidBody> bodies = new Dictionary<ShapeBody, RigidBody>();

        public PhysicsWorld()
        {
            Factory = new ShapeFactory();
        }

        // Properties

        public PhysicsSpace GetSpace()
        {
            return space;
        }

        protected void SetSpace(PhysicsSpace value)
        {
            space = value;
        }

        // other methods

        // add a body to the main world (which physically will be represented by a shape)
        public override void AddBody(RigidBody body)
        {
            base.AddBody(body);
            // Base registration comes first; only a BodyShape that has an engine body enters the
            // space and the map, and Dictionary.Add throws if the same engine body is added twice.
            if ((GetSpace() != null) && (body is BodyShape))
            {
                BodyShape bodyShape = body as BodyShape;
                if (bodyShape.Shape != null)
                {
                    GetSpace().AddBody(bodyShape.Shape);
                    bodies.Add(bodyShape.Shape, bodyShape);
                }
            }
        }

        // clean up
        public override bool Shutdown()
        {
            // CastRay reads collisionSystem unconditionally, so it must not be called after
            // Shutdown until Initialize runs again; Step just skips the engine while the space is
            // null.
            base.Shutdown();
            SetSpace(null);
            collisionSystem = null;

            return true;
        }

        // create a body for the given shape
        public override RigidBody CreateBody(Shape shape, bool enabled)
        {
            // The body captures the current space, so Initialize has to run first for the body's
            // SetDamping to have a space to write to.
            return new BodyShape(shape, enabled, GetSpace());
        }

        // spawn a new collision system and physics space
        public override bool Initialize()
        {
            base.Initialize();
            collisionSystem = new BruteForceCollisionSystem();
            collisionSystem.IncludeDisabledBodies = false;
            SetSpace(new PhysicsSpace(collisionSystem));
            GetSpace().GetCollisionSystem().SetTolerance(0.1f);

            return true;
        }

        // remove a body from the main world
        public override void RemoveBody(RigidBody body)
        {
            if ((GetSpace() != null) && (body is BodyShape))
            {
                BodyShape bodyShape = body as BodyShape;
                if (bodyShape.Shape != null)
                {
                    GetSpace().RemoveBody(bodyShape.Shape);
                    bodies.Remove(bodyShape.Shape);
                }
            }
            base.RemoveBody(body);
        }

        // reset the world, delete all shapes, bodies
        public override bool Reset()
        {
            base.Reset();
            // Shutdown and Initialize after base.Reset swap in a fresh, empty space and collision
            // system; engine bodies added before are not put into the new space here.
            Shutdown();
            Initialize();

            return true;
        }

        public override void Step()
        {
            // The engine space advances by TimeStep between the base-class CommitBodies and
            // SyncBodies calls.
            CommitBodies();
            if (GetSpace() != null)
            {
                GetSpace().Step(TimeStep, false);
            }
            base.Step();
            SyncBodies();
        }

        public override bool CastRay(out CollisionResult result, Vector3F from, Vector3F to, uint layerMask, RayFilter filter)
        {
            LayerMask = layerMask;
            Vector3d origin = ShapeConvert.ToVector3d(from);
            // The direction is to minus from without normalising, so fraction 0 is the start and 1
            // the end point; e.g. from (0,0,0) to (0,10,0) with fraction 0.3 yields position
            // (0,3,0).
            Vector3d direction = ShapeConvert.ToVector3d(to - from);

            HitFilter = filter;

            ShapeBody hitBody;
            Vector3d hitNormal;
            float fraction;
            bool hit = collisionSystem.SegmentIntersect(origin, direction, FilterHit, out hitBody, out hitNormal, out fraction);
            result = new CollisionResult();
            if (hit && (hitBody != null) && fraction <= 1f)
            {
                result.fraction = fraction;
                result.normal = ShapeConvert.ToVector3(hitNormal);
                result.normal.Normalize();
                result.position = ShapeConvert.ToVector3(origin + direction * fraction);

                // A fraction above 1 lies past the end point and counts as a miss; a hit body must
                // have been registered through AddBody, or this lookup throws
                // KeyNotFoundException.
                result.body = bodies[hitBody];
                // The body's own material wins over its template shape's material; both may be
                // null.
                result.material = ((result.body.GetMaterial() != null) ? result.body.GetMaterial() : result.body.shape.material);

                return true;
            }

            return false;
        }

        private bool FilterHit(ShapeBody body, Vector3d normal, float fraction)
        {
            // Converts the engine body and normal back to world types and leaves the accept
            // decision to the base class's AcceptsHit.
            RigidBody rigidBody = bodies[body];
            return AcceptsHit(rigidBody, ShapeConvert.ToVector3(normal), fraction);
        }
    }

    /// <summary>
    /// Geometry is set only by LoadBox, which ShapeFactory.CreateBox calls right after
    /// construction.
    /// </summary>
    public class BoxShape : ShapeBase, IBoxShapeLoader
    {

        public BoxShape()
        {
        }

        public void LoadBox(Vector3F size)
        {
            Geometry = new BoxGeometry(ShapeConvert.ToVector3d(size));
        }
    }

    public class CompoundShape : ShapeBase, ICompoundShapeLoader
    {
        private List<CompoundGeometry.Part> parts = new List<CompoundGeometry.Part>();

        public CompoundShape()
        {
        }

        public void AddPart(Shape shape, Vector3F position, Quaternion2 rotation)
        {
            // Shapes that are not ShapeBase are dropped without notice; the part's Geometry
            // reference is captured now, so a grid or compound part must already be built.
            if (shape is ShapeBase)
            {
                ShapeBase part = shape as ShapeBase;

                Vector3d offset = ShapeConvert.ToVector3d(position);
                Quaternion4 orientation = ShapeConvert.ToQuaternion4(rotation);

                CompoundGeometry.Part entry = new CompoundGeometry.Part(part.Geometry, orientation, offset);

                parts.Add(entry);
            }
        }

        public void RemovePart(Shape shape)
        {
            if (shape is ShapeBase)
            {
                ShapeBase part = shape as ShapeBase;
                // ToList takes a snapshot of the matches because removing from parts while still
                // enumerating a Where over it would throw InvalidOperationException; every entry
                // sharing that geometry instance is removed.
                foreach (CompoundGeometry.Part entry in parts.Where(candidate => candidate.GetGeometry() == part.Geometry).ToList())
                {
                    parts.Remove(entry);
                }
            }
        }

        public void Build()
        {
            // With no parts, Geometry is left as it was, which is null for a fresh compound.
            if (parts.Count > 0)
            {
                Geometry = new CompoundGeometry(parts);
            }
        }
    }
}
