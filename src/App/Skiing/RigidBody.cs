/*
 * Holds one rigid body's state and advances it in two steps. Forces and torques gathered by
 * AddForce, AddForceAt or SetForce become momentum in IntegrateForces, and IntegrateMotion then
 * moves Position and updates the inertia matrices. Velocity is kept as mass times velocity:
 * GetVelocity and GetPointVelocity multiply it by InvMass, ApplyImpulse adds to it directly, and
 * SetVelocityFromMomentum multiplies by Mass. WorldInertia is rebuilt from LocalInertia,
 * RotationInverse and InvLocalInertia by the constructor, SetRotation and IntegrateMotion.
 */
using AppCore;
using App.Ipc;
using System;
using UnityEngine;

namespace App.Skiing {
  public class RigidBody {
    public Vector3F Force;
    public Vector3F Velocity;
    public Matrix3 Rotation;
    public Matrix3 RotationInverse;
    public float InvMass;
    public Matrix3 InvLocalInertia;
    public float Mass;
    public Vector3F Position;
    public Vector3F AngularMomentum;
    public Matrix3 LocalInertia;
    public Vector3F Torque;
    public Matrix3 WorldInertia;

    /// <summary>
    /// massRotation is the mass and rotation is the local inertia matrix. InvMass is 1 / Mass, so a
    /// zero mass gives infinity, and InvLocalInertia is the transpose of LocalInertia.
    /// </summary>
    public RigidBody(Matrix3 orientation, float massRotation, Vector3F position, Matrix3 rotation) {
      Rotation = orientation;
      Mass = massRotation;
      LocalInertia = rotation;
      Position = position;
      InvMass = 1f / Mass;
      InvLocalInertia = LocalInertia.Transpose();
      RotationInverse = Rotation.Inverse();
      WorldInertia = LocalInertia * RotationInverse;
      WorldInertia *= InvLocalInertia;
    }
    /// <summary>
    /// A force whose magnitude exceeds 2,000,000 is still kept; it is only logged as an error.
    /// </summary>
    public void AddForce(Vector3F deltaForce) {
      Force += deltaForce;
      float num = Force.Magnitude();
      if (num > 2000000.0) {
        GameLog.Error("HUGE FORCE");
      }
    }
    /// <summary>
    /// The torque is arm × deltaForce, so arm is the offset from the body's reference point.
    /// </summary>
    public void AddForceAt(Vector3F arm, Vector3F deltaForce) {
      Torque += Vector3F.Cross(arm, deltaForce);
      Force += deltaForce;
    }
    /// <summary>
    /// deltaForce is added to Velocity unscaled, so it acts as a momentum change; the division by
    /// mass happens only when the velocity is read.
    /// </summary>
    public void ApplyImpulse(Vector3F deltaForce) {
      Velocity += deltaForce;
    }
    public void ApplyImpulseAt(Vector3F arm, Vector3F deltaForce) {
      AngularMomentum += Vector3F.Cross(arm, deltaForce);
      Velocity += deltaForce;
    }
    /// <summary>
    /// Returns InvMass plus direction · ((WorldInertia (arm × direction)) × arm).
    /// </summary>
    public float EffectiveMassAlong(Vector3F arm, Vector3F direction) {
      Vector3F vector3 = Vector3F.Cross(WorldInertia * Vector3F.Cross(arm, direction), arm);
      return Vector3F.Dot(direction, vector3) + InvMass;
    }
    public Vector3F GetVelocity() {
      return Velocity * InvMass;
    }

    /// <summary>
    /// The angular velocity is WorldInertia times AngularMomentum. point enters the cross product
    /// as given, so it acts as an offset from the reference point.
    /// </summary>
    public Vector3F GetPointVelocity(Vector3F point) {
      return Vector3F.Cross(WorldInertia * AngularMomentum, point) + Velocity * InvMass;
    }
    public void ClearForces() {
      Force = Vector3F.ZeroVector;
      Torque = Vector3F.ZeroVector;
    }
    public void SetForce(Vector3F newForce) {
      Force = newForce;
      float num = Force.Magnitude();
      if (num > 2000000.0) {
        GameLog.Error("HUGE FORCE");
      }
    }
    /// <summary>
    /// The argument is stored as given, in the same mass-scaled units as Velocity.
    /// </summary>
    public void SetVelocity(Vector3F newForce) {
      Velocity = newForce;
    }
    /// <summary>
    /// WorldInertia depends on the rotation, so it is rebuilt here along with RotationInverse.
    /// </summary>
    public void SetRotation(Matrix3 rot) {
      Rotation = rot;
      RotationInverse = Rotation.Inverse();
      WorldInertia = LocalInertia * RotationInverse;
      WorldInertia *= InvLocalInertia;
    }
    public void SetVelocityFromMomentum(Vector3F velo) {
      Velocity = velo * Mass;
    }

    /// <summary>
    /// Force and Torque are not cleared here, so they keep accumulating until ClearForces is
    /// called.
    /// </summary>
    public void IntegrateForces(float fixedDeltaTime) {
      ApplyImpulse(Force * fixedDeltaTime);
      AngularMomentum += Torque * fixedDeltaTime;
    }

    public void IntegrateMotion(float fixedDeltaTime) {
      Vector3F vector3 = Position;
      Position += Velocity * InvMass * fixedDeltaTime;
      // vec is the step's displacement reversed; only its length is checked against 100.
      Vector3F vec = vector3 - Position;
      if (vec.Magnitude() > 100f) {
        GameLog.Log(@"HUGE BODY TRANSLATION DELTA - SIM ERROR", null);
      }
      Vector3F vec2 = WorldInertia * AngularMomentum;
      // num1 is the squared rotation per step. Above 9.8696..., which is a step of more than about
      // 3.14 radians, the angular momentum is zeroed instead of rotating.
      float num1 = vec2.SqrMagnitude() * fixedDeltaTime * fixedDeltaTime;
      if (num1 > 9.8696050643920898) {
        AngularMomentum = Vector3F.ZeroVector;
      }
      else if (num1 > 0.0) {
        // The value Normalize returns, multiplied by the step, becomes the rotation angle about
        // vec2.
        float angle = vec2.Normalize() * fixedDeltaTime;
        Matrix3 quaternion = Matrix3.FromAxisAngle(vec2, angle);
        LocalInertia = quaternion * LocalInertia;
        // Orthonormalize runs only once the determinant has drifted more than 0.03 from 1.
        if (MathUtil.Abs(LocalInertia.Determinant() - 1f) > 0.029999999329447746)
          LocalInertia.Orthonormalize();
      }
      // The inverse and world matrices are rebuilt even when no rotation was applied in this step.
      InvLocalInertia = LocalInertia.Transpose();
      WorldInertia = LocalInertia * RotationInverse;
      WorldInertia *= InvLocalInertia;
      num1 = Position.Magnitude();
      if (num1 >= 2000000.0)
        GameLog.Log(@"HUGE BODY TRANSLATION - SIM ERROR", null);
    }
  }
}
