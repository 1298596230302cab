using System.Collections.Generic;
using System.Linq;
using App.Ipc;
using B;
using b;
using Dynamics;
using UnityEngine;

namespace AdLoading
{
    public class ShapeBase : Shape
    {
        public Bn Geometry;
        #region overridden methods

        public override Vector3F GetSupportPoint(float distance)
        {
            return Vector3F.ZeroVector;
        }

        #endregion
    }

    public class ShapeConvert
    {

        public static Quaternion4 ToQuaternion4(Vector3d vector)
        {
            Quaternion4 quaternion = Quaternion4.LV;
            quaternion.LQ = vector.lN;
            quaternion.LS = vector.ln;
            quaternion.LU = vector.lO;
            return quaternion;
        }

        public static Vector3d ToVector3d(Vector3F vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        public static Vector3F ToVector3(Vector3d vector)
        {
            return new Vector3F(vector.lN, vector.ln, vector.lO);
        }

        public static Vector4d ToVector4d(Quaternion2 rotation)
        {
            return new Vector4d(rotation.X, rotation.Y, rotation.Z, rotation.W);
        }

        public static Quaternion2 ToQuaternion2(Vector4d vector)
        {
            return new Quaternion2(vector.lj, vector.lK, vector.lk, vector.lL);
        }

        public static Vector3d ToVector3d(Vector3 vector)
        {
            return new Vector3d(vector.x, vector.y, vector.z);
        }

        public static Quaternion2 ToQuaternion2(Quaternion4 rotation)
        {
            Vector4d vector = Vector4d.A(rotation);
            return new Quaternion2(vector.lj, vector.lK, vector.lk, vector.lL);
        }

        public static Quaternion4 ToQuaternion4(Quaternion2 rotation)
        {
            Vector4d vector = new Vector4d(rotation.X, rotation.Y, rotation.Z, rotation.W);
            return Quaternion4.A(vector);
        }
    }

    public class BodyShape : RigidBody
    {
        public ShapeBody Shape;
        private PhysicsSpace space;

        public BodyShape(Shape template, bool enabled, PhysicsSpace space) : base(template, enabled)
        {
            this.space = space;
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
                    body.B(GetEnabled());
                    body.A(ShapeBody.bD.kW);
                    Shape = body;
                    if (GetMaterial() != null || shape.material != null)
                    {
                        Shape.e().a((GetMaterial() == null) ? shape.material.Friction : GetMaterial().Friction);
                    }
                }
                else
                {
                    AppCore.GameLog.a("jShape.mShape is null", null);
                }
            }
        }

        public override void Activate()
        {
            if (Shape != null)
            {
                Shape.a(true);
            }
        }

        public override void AddForce(Vector3F force)
        {
            if (Shape != null)
            {
                Shape.a(ShapeConvert.ToVector3d(force));
            }
        }

        public override void AddForceAtPosition(Vector3F position, Vector3F force)
        {
            if (Shape != null)
            {
                Vector3d point = ShapeConvert.ToVector3d(position);
                Vector3d arm = point - Shape.H();
                AddForce(force);
                Shape.B(Vector3d.c(arm, ShapeConvert.ToVector3d(force)));
            }
        }

        public override Vector3F GetAngularVelocity()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToVector3(Shape.g());
            }
            return Vector3F.ZeroVector;
        }

        public override Vector3F GetPointVelocity(Vector3F point)
        {
            if (Shape != null)
            {
                Vector3F offset = point - ShapeConvert.ToVector3(Shape.H());
                Vector3F velocity = ShapeConvert.ToVector3(Shape.G());
                Vector3F angularVelocity = ShapeConvert.ToVector3(Shape.g());
                return velocity + Vector3F.Cross(angularVelocity, offset);
            }
            return Vector3F.ZeroVector;
        }

        protected override Vector3F GetBodyPosition()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToVector3(Shape.H());
            }
            return Vector3F.ZeroVector;
        }

        protected override Quaternion2 GetBodyRotation()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToQuaternion2(Shape.h());
            }
            return default(Quaternion2);
        }

        public override Vector3F GetVelocity()
        {
            if (Shape != null)
            {
                return ShapeConvert.ToVector3(Shape.G());
            }
            return Vector3F.ZeroVector;
        }

        public override bool IsAwake()
        {
            return Shape != null && Shape.b();
        }

        public override void SetActive(bool active)
        {
            if (Shape != null)
            {
                Shape.c(active);
            }
        }

        public override void SetVelocity(Vector3F velocity)
        {
            if (Shape != null)
            {
                Shape.C(ShapeConvert.ToVector3d(velocity));
            }
        }

        public override void SetMass(float mass)
        {
            if (Shape != null)
            {
                Shape.A(mass);
            }
        }

        public override void SetAngularVelocity(Vector3F velocity)
        {
            if (Shape != null)
            {
                Shape.D(ShapeConvert.ToVector3d(velocity));
            }
        }

        public override void SetDamping(float linearDamping, float angularDamping)
        {
            if (Shape != null)
            {
                Shape.A(ShapeBody.bD.kW);
                if (angularDamping > 0f)
                {
                    Shape.A(ShapeBody.bD.kw);
                }
                else if (linearDamping > 0f)
                {
                    Shape.A(ShapeBody.bD.kX);
                }
                space.A(angularDamping, linearDamping);
            }
        }

        public override void SetSleeping(bool sleeping)
        {
            base.SetSleeping(sleeping);
            if (Shape != null)
            {
                Shape.b(sleeping);
            }
        }

        public override void RotateAround(float amount, Vector3F axis)
        {
            if (Shape != null)
            {
                Quaternion4 rotation = ShapeConvert.ToQuaternion4(ShapeConvert.ToVector3d(axis));
                Shape.A(rotation, amount, false);
            }
        }

        public override void SetMaterial(SurfaceMaterial material)
        {
            if (Shape != null)
            {
                Shape.e().a(material.Friction);
                Shape.e().B(material.Friction);
            }
            base.SetMaterial(material);
        }

        protected override void SetTransform(Vector3F position, Quaternion2 rotation)
        {
            if (Shape == null)
            {
                return;
            }
            Shape.c(ShapeConvert.ToVector3d(position));
            Shape.A(ShapeConvert.ToQuaternion4(rotation));
        }

        protected override void SetBodyPosition(Vector3F position)
        {
            if (Shape != null)
            {
                Shape.c(ShapeConvert.ToVector3d(position));
            }
        }

        public override void SetRestitution(float restitution)
        {
            if (Shape != null)
            {
                Shape.e().A(restitution);
            }
        }

        protected override void SetBodyRotation(Quaternion2 rotation)
        {
            if (Shape != null)
            {
                Shape.A(ShapeConvert.ToQuaternion4(rotation));
            }
        }

        public override void SetInertia(Vector3F inertia)
        {
            if (Shape != null)
            {
                Shape.b(ShapeConvert.ToVector3d(inertia));
            }
        }
    }

    public class PhysicsWorld : Dynamics.PhysicsWorld
    {
        // the collision system used for ray casts
        private BC collisionSystem;
        // the main physics space (containing all active shapes)
        private PhysicsSpace space;
        // dictionary to convert a physic shape back into its body (used for result interpretation)
        private Dictionary<ShapeBody, RigidBody> bodies = new Dictionary<ShapeBody, RigidBody>();

        public PhysicsWorld()
        {
            aDq = new ShapeFactory();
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
            if ((GetSpace() != null) && (body is BodyShape))
            {
                BodyShape bodyShape = body as BodyShape;
                if (bodyShape.Shape != null)
                {
                    GetSpace().a(bodyShape.Shape);
                    bodies.Add(bodyShape.Shape, bodyShape);
                }
            }
        }

        // clean up
        public override bool A()
        {
            base.A();
            SetSpace(null);
            collisionSystem = null;

            return true;
        }

        // create a body for the given shape
        public override RigidBody A(Shape shape, bool enabled)
        {
            return new BodyShape(shape, enabled, GetSpace());
        }

        // spawn a new collision system and physics space
        public override bool a()
        {
            base.a();
            collisionSystem = new Bd();
            collisionSystem.IE = false;
            SetSpace(new PhysicsSpace(collisionSystem));
            GetSpace().B().b(0.1f);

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
                    GetSpace().A(bodyShape.Shape);
                    bodies.Remove(bodyShape.Shape);
                }
            }
            base.RemoveBody(body);
        }

        // reset the world, delete all shapes, bodies
        public override bool Reset()
        {
            base.Reset();
            A();
            a();

            return true;
        }

        public override void B()
        {
            c();
            if (GetSpace() != null)
            {
                GetSpace().A(aDr, false);
            }
            base.B();
            C();
        }

        public override bool A(out CollisionResult result, Vector3F from, Vector3F to, uint layerMask, ff filter)
        {
            aDs = layerMask;
            Vector3d origin = ShapeConvert.ToVector3d(from);
            Vector3d direction = ShapeConvert.ToVector3d(to - from);

            aDT = filter;

            ShapeBody hitBody;
            Vector3d hitNormal;
            float fraction;
            bool hit = collisionSystem.A(origin, direction, FilterHit, out hitBody, out hitNormal, out fraction);
            result = new CollisionResult();
            if (hit && (hitBody != null) && fraction <= 1f)
            {
                result.fraction = fraction;
                result.normal = ShapeConvert.ToVector3(hitNormal);
                result.normal.Normalize();
                result.position = ShapeConvert.ToVector3(origin + direction * fraction);

                result.body = bodies[hitBody];
                result.material = ((result.body.GetMaterial() != null) ? result.body.GetMaterial() : result.body.shape.material);

                return true;
            }

            return false;
        }

        private bool FilterHit(ShapeBody body, Vector3d normal, float fraction)
        {
            RigidBody rigidBody = bodies[body];
            return A(rigidBody, ShapeConvert.ToVector3(normal), fraction);
        }
    }

    public class BoxShape : ShapeBase, IBoxShapeLoader
    {

        public BoxShape()
        {
        }

        public void LoadBox(Vector3F size)
        {
            Geometry = new BJ(ShapeConvert.ToVector3d(size));
        }
    }

    public class CompoundShape : ShapeBase, ICompoundShapeLoader
    {
        private List<BK.Bk> parts = new List<BK.Bk>();

        public CompoundShape()
        {
        }

        public void AddPart(Shape shape, Vector3F position, Quaternion2 rotation)
        {
            if (shape is ShapeBase)
            {
                ShapeBase part = shape as ShapeBase;

                Vector3d offset = ShapeConvert.ToVector3d(position);
                Quaternion4 orientation = ShapeConvert.ToQuaternion4(rotation);

                BK.Bk entry = new BK.Bk(part.Geometry, orientation, offset);

                parts.Add(entry);
            }
        }

        public void RemovePart(Shape shape)
        {
            if (shape is ShapeBase)
            {
                ShapeBase part = shape as ShapeBase;
                foreach (BK.Bk entry in parts.Where(candidate => candidate.A() == part.Geometry).ToList())
                {
                    parts.Remove(entry);
                }
            }
        }

        public void Build()
        {
            if (parts.Count > 0)
            {
                Geometry = new BK(parts);
            }
        }
    }
}
