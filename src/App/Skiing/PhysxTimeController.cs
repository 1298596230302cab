/*
 * Switches Unity's global time settings between a fast physics mode and a stopped mode, and tracks
 * whether physics setup is pending. EnablePhysicsTiming saves the current time scale, applies the
 * fast scale and step sizes, and records a start value from GameLog.g(). RestoreTimeScale puts the
 * saved scale back and marks setup pending. GetInitElapsed then consumes that flag once and marks
 * physics active.
 */
namespace App.Skiing {
    #region Using Directives

    using AppCore;

    using UnityEngine;

    #endregion

    internal class PhysxTimeController {

        /// <summary>
        /// Besides setting speed, this value is the marker that every method compares
        /// Time.timeScale against to tell whether fast mode is on.
        /// </summary>
        private const float PhysicsTimeScale = 99f;

        public bool PhysicsInitPending;

        public bool PhysicsActive;

        private float prepareStartTime;
        /// <summary>
        /// Starts at 1 so a reset or restore before any enable returns time to normal speed.
        /// </summary>
        private float savedTimeScale = 1f;

        public PhysxTimeController()
        {
            // Constructing an instance therefore already changes Unity's global Time settings.
            this.ResetPhysicsTiming();
        }

        public float GetInitElapsed()
        {
            // Only the first call after RestoreTimeScale gets a measured value; later calls return
            // 0 until the flag is set again.
            if (!this.PhysicsInitPending) {
                return 0f;
            }
            this.PhysicsInitPending = false;
            this.PhysicsActive = true;
            GameLog.Log(LogCat.PHYSICS, "PhysxDoInit", null);
            return GameLog.g() - this.prepareStartTime;
        }

        public void EnablePhysicsTiming()
        {
            GameLog.Log(LogCat.PHYSICS, "PhysxPrepare", null);
            // Returning here keeps savedTimeScale from being overwritten with 99 on a repeat call,
            // which would leave time fast after a restore.
            if (Time.timeScale == PhysicsTimeScale) {
                return;
            }
            Time.fixedDeltaTime = 0.02f;
            Time.maximumDeltaTime = 0.1f;
            this.savedTimeScale = Time.timeScale;
            Time.timeScale = PhysicsTimeScale;
            this.prepareStartTime = GameLog.g();
        }

        public void ResetPhysicsTiming()
        {
            GameLog.Log(LogCat.PHYSICS, "PhysxStop", null);
            this.PhysicsActive = false;
            Time.fixedDeltaTime = 10f;
            Time.maximumDeltaTime = 10f;
            if (Time.timeScale == PhysicsTimeScale) {
                Time.timeScale = this.savedTimeScale;
            }
        }

        public void RestoreTimeScale()
        {
            if (Time.timeScale == PhysicsTimeScale) {
                Time.timeScale = this.savedTimeScale;
                this.PhysicsInitPending = true;
                GameLog.Log(LogCat.PHYSICS, "PhysxUpdateUnityPhysic", null);
            }
        }
    }
}
