/*
 * Drives one skier's visual model and its animation from recorded race inputs, and records local
 * player input into that same key stream. SkierBase copies a base template into the scene with
 * LoadBase, then mounts a skier model on it with SetupSkier, and switches it between animated,
 * hidden, frozen and ragdoll states. Each frame, ReadSplits reads the input keys recorded for the
 * current physics step. SkierAnimator eases pose targets once per physics step, and Animate blends
 * pose and jump clips between the last two steps. InputController polls the selected control
 * scheme and appends changed values to a KeyEventStream on channels that ReadSplits decodes.
 * LoadBase must run before SetStatus, Simulate, HideModel or ShowModel, because those use the
 * mount point, rig and animator it creates.
 */
using System;
using System.Collections.Generic;
using App.Menu;
using AppCore;
using Audio;
using App.Services;
using App.Ipc;
using Client;
using Dynamics;
using Magic.Game.Common.User;
using UnityEngine;

namespace App.Skiing
{
    /// <summary>
    /// Base for a skier whose model is rebuilt from scene templates found by name and whose inputs
    /// are replayed from Race.KeyEvents one physics step at a time.
    /// </summary>
    public abstract class SkierBase
    {
        /// <summary>
        /// The order of these values matters: SkierAnimator.Animate tests "status &gt;= STARTING",
        /// so STARTING, RACING, CRASHING, FINISHED and FINISHANIMATION all count as past the start.
        /// UNINITIALIZED is the default value that SkierAnimator.LastStatus begins with.
        /// </summary>
        public enum SkierStatus
        {
            UNINITIALIZED,
            BEFORE_START,
            STARTANIMATION,
            STARTING,
            RACING,
            CRASHING,
            FINISHED,
            FINISHANIMATION
        }

        /// <summary>
        /// The order matters: SetupSkier tests "Quality &lt;= MEDIUM", so both LOW and MEDIUM
        /// change the level-of-detail distances.
        /// </summary>
        public enum SkierQuality
        {
            LOW,
            MEDIUM,
            HIGH
        }
        /// <summary>
        /// Textures in this list are destroyed by DestroyTextures on Teardown and Rebuild. While
        /// the list is empty, ApplyDress copies dress colours and the dress id onto the
        /// customizers.
        /// </summary>
        private List<Texture2D> customTextures = new List<Texture2D>();
        public RaceData Race;
        /// <summary>
        /// Stores the dependencies and finds the track collision mesh by its scene object name. If
        /// no object has that name, TrackCollider stays null, and Simulate's downward raycast
        /// depends on it.
        /// </summary>
        protected SkierBase(string modelAssetName, string instanceName, PhysicsWorld world, RaceData race, Weather weather, GameMode mode)
        {
            ModelAssetName = modelAssetName;
            InstanceName = instanceName;
            World = world;
            Race = race;
            Weather = weather;
            Mode = mode;
            GameObject trackObject = GameObject.Find("trackColl_low");
            if (trackObject != null)
            {
                TrackCollider = trackObject.GetComponent<MeshCollider>();
            }
        }

        /// <summary>
        /// Set by HideModel and cleared by ShowModel. While it is set, Simulate skips animation and
        /// SetRacing refuses to start racing.
        /// </summary>
        public bool IsHidden;

        /// <summary>
        /// Local height that SetStatus gives the mount point during the finish animation. The mount
        /// keeps its stored x and z.
        /// </summary>
        protected const float FinishYOffset = 0.1f;

        /// <summary>
        /// Cleared by EnableRagdoll when the rigidbodies take over. Set by SetRacing when racing
        /// starts.
        /// </summary>
        public bool PhysicsActive;

        public SkierAnimator Animator;

        public GameObject Model;

        public GameObject BaseInstance;
        public bool UseHighQuality;
        public SkierBaseSetup BaseSetup;

        public SkierSetup Setup;

        /// <summary>
        /// Shared body state for this skier, created with its constructor flag set to true.
        /// </summary>
        public BodyState Pose = new BodyState(true);
        protected bool IsReady;
        protected GameMode Mode;
        protected float JumpInput;
        protected float SteerAnalogInput;
        protected float QuickRestartInput;
        protected float SteerDigitalInput;
        protected float ThrottleInput;
        public SkierSounds Sounds;
        protected string InstanceName;
        protected string ModelAssetName;
        /// <summary>
        /// A one-frame request passed to Sounds.Update. UpdateFrame clears it after every call, so
        /// it must be set again each frame that needs it.
        /// </summary>
        protected bool UpdateRequested;
        protected PhysicsWorld World;
        /// <summary>
        /// Velocity captured from SetRacing(true). EnableRagdoll later gives it to every rigidbody
        /// so the ragdoll keeps the skier's momentum.
        /// </summary>
        protected Vector3 LaunchVelocity;
        protected Transform RightFootTransform;
        protected ShadowBlobCaster ShadowBlob;
        protected Transform AnimationRoot;
        protected Transform MountPoint;
        /// <summary>
        /// Mount point's local position as authored in the base template, captured once in
        /// LoadBase. SetStatus restores it after the lowered finish pose.
        /// </summary>
        protected Vector3 MountLocalPosition;
        protected Transform BaseTransform;
        protected Transform RigTransform;
        protected MeshCollider TrackCollider;
        protected Weather Weather;
        /// <summary>
        /// Makes FreezeBody act at most once per racing run. Only SetRacing(false) clears it.
        /// </summary>
        private bool bodyFrozen;
        /// <summary>
        /// Set by SetupSkier and consumed by the next Simulate. This lets a model rebuilt while
        /// hidden be hidden again.
        /// </summary>
        private bool modelRebuilt;
        /// <summary>
        /// After LoadBase, the largest level-of-detail distance of the skier meshes. It keeps 200
        /// if the meshes have no LevelOfDetail component.
        /// </summary>
        public float MaxLodDistance = 200f;
        public SkierQuality Quality = SkierQuality.HIGH;
        public bool TimingUpdated;
        public Transform CamTarget;
        protected Transform LeftFootTransform;
        private bool active;
        private SkierStatus status = SkierStatus.BEFORE_START;
        public bool IsActive()
        {
            return active;
        }

        protected void SetActive(bool value)
        {
            active = value;
        }
        /// <summary>
        /// Empty hook called when the race starts, for subclasses to override.
        /// </summary>
        public virtual void OnRaceStart()
        {
        }
        /// <summary>
        /// Releases the custom dress textures and destroys the base instance created by LoadBase.
        /// </summary>
        public virtual void Teardown()
        {
            DestroyTextures();
            UnityEngine.Object.Destroy(BaseInstance);
        }

        /// <summary>
        /// Runs once per frame. It updates sounds and advances the animator's pose easing by one
        /// physics time step, World.TimeStep, not by the render delta. When the skier has FINISHED,
        /// the pose targets are forced to an upright, centred posture. TargetExtension -0.5 maps to
        /// a stance of (-0.5 + 1) / 2 = 0.25 in SkierAnimator.Step.
        /// </summary>
        public virtual void UpdateFrame()
        {
            if (Sounds != null)
            {
                Sounds.Update(UpdateRequested);
            }
            if (Animator != null)
            {
                if (GetStatus() == SkierStatus.FINISHED)
                {
                    Animator.TargetExtension = -0.5f;
                    Animator.TargetLean = 0.0f;
                    Animator.TargetRoll = 0.0f;
                }
                Animator.Update(World.TimeStep);
            }
            UpdateRequested = false;
        }

        public SkierStatus GetStatus()
        {
            return status;
        }

        /// <summary>
        /// The mount point must already exist, so LoadBase has to have run. Entering
        /// FINISHANIMATION drops the mount to FinishYOffset on y. Any other status puts back the
        /// authored local position. For example, a stored (0, 0.4, 0.2) becomes (0, 0.1, 0.2) and
        /// later returns to (0, 0.4, 0.2).
        /// </summary>
        public void SetStatus(SkierStatus value)
        {
            if (value == SkierStatus.FINISHANIMATION)
            {
                Vector3 position = MountLocalPosition;
                position.y = FinishYOffset;
                MountPoint.localPosition = position;
            }
            else
            {
                MountPoint.localPosition = MountLocalPosition;
            }
            status = value;
        }

        /// <summary>
        /// Reads every key recorded for the current World.StepCount and keeps the last value seen
        /// on each channel. The channels match InputController.Controls and its value indices: 0 is
        /// throttle, 1 analog steering, 2 jump, 3 quick restart and 4 digital steering. Each input
        /// field keeps its value until a later key changes it, because InputController only records
        /// changes.
        /// </summary>
        public virtual void ReadSplits()
        {
            TimingUpdated = false;
            int key;
            float value;
            // ReadKey is called again until it reports no further key for this step. Several
            // channels can change in the same step.
            for (bool found = Race.KeyEvents.ReadKey(World.StepCount, out key, out value); found; found = Race.KeyEvents.ReadKey(World.StepCount, out key, out value))
            {
                int channel = key;
                if (channel != 0)
                {
                    if (channel != 1)
                    {
                        if (channel != 4)
                        {
                            if (channel == 2)
                            {
                                JumpInput = value;
                            }
                            else if (channel == 3)
                            {
                                // Channel 3 only takes effect when the DevMode debug flag passes
                                // the GameLog.A check. Otherwise QuickRestartInput keeps its
                                // previous value.
                                if (GameLog.A(DebugFlags.DevMode))
                                {
                                    QuickRestartInput = value;
                                }
                            }
                        }
                        else
                        {
                            SteerDigitalInput = value;
                        }
                    }
                    else
                    {
                        SteerAnalogInput = value;
                    }
                }
                else
                {
                    ThrottleInput = value;
                }
            }
        }

        /// <summary>
        /// Hands the model over to Unity physics. Every child rigidbody becomes non-kinematic,
        /// collides, falls under gravity, weighs 0.5 and starts at the velocity captured when
        /// racing began. PhysicsActive is cleared first so the skier's own physics stops driving
        /// the body.
        /// </summary>
        public void EnableRagdoll()
        {
            PhysicsActive = false;
            foreach (Component component in Model.GetComponentsInChildren(typeof(Rigidbody)))
            {
                Rigidbody Rigidbody = (Rigidbody)component;
                Rigidbody.isKinematic = false;
                Rigidbody.detectCollisions = true;
                Rigidbody.useGravity = true;
                Rigidbody.mass = 0.5f;
                Rigidbody.velocity = LaunchVelocity;
            }
        }

        /// <summary>
        /// Hides every visual part of the skier: level-of-detail switching, ghost alpha blending,
        /// the skinned meshes, the rig's plain meshes, all animation clip weights and the shadow
        /// blob. It needs Setup, RigTransform and Animator from SetupSkier. ShowModel reverses each
        /// step except the clip clearing.
        /// </summary>
        public virtual void HideModel()
        {
            IsHidden = true;
            LevelOfDetail component = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            // Disabled first, so level-of-detail switching does not turn the renderers below back
            // on.
            component.enabled = false;
            GhostAlphaBlender[] componentsInChildren = BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
            if (componentsInChildren != null)
            {
                GhostAlphaBlender[] array = componentsInChildren;
                for (int i = 0; i < array.Length; i++)
                {
                    GhostAlphaBlender ghostAlphaBlender = array[i];
                    ghostAlphaBlender.enabled = false;
                }
            }
            SkinnedMeshRenderer[] componentsInChildren2 = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            SkinnedMeshRenderer[] array2 = componentsInChildren2;
            for (int j = 0; j < array2.Length; j++)
            {
                SkinnedMeshRenderer skinnedMeshRenderer = array2[j];
                skinnedMeshRenderer.enabled = false;
            }
            MeshRenderer[] componentsInChildren3 = RigTransform.GetComponentsInChildren<MeshRenderer>();
            MeshRenderer[] array3 = componentsInChildren3;
            for (int k = 0; k < array3.Length; k++)
            {
                MeshRenderer meshRenderer = array3[k];
                meshRenderer.enabled = false;
            }
            // Clears the animation clip weights and enabled flags. Simulate returns before Animate
            // while hidden, so nothing turns the clips back on.
            Animator.ClearClips();
            if (ShadowBlob != null)
            {
                ShadowBlob.enabled = false;
                ShadowBlob.gameObject.renderer.enabled = false;
            }
        }

        /// <summary>
        /// Stops the ragdoll in place. Every child rigidbody loses its velocity and becomes
        /// kinematic, without gravity or collisions. It acts only while the skier is active, and
        /// only once until SetRacing(false) clears bodyFrozen.
        /// </summary>
        public void FreezeBody()
        {
            if (!IsActive() || bodyFrozen)
            {
                return;
            }
            bodyFrozen = true;
            foreach (Component component in Model.GetComponentsInChildren(typeof(Rigidbody)))
            {
                Rigidbody Rigidbody = (Rigidbody)component;
                Rigidbody.velocity = Vector3.zero;
                Rigidbody.detectCollisions = false;
                Rigidbody.useGravity = false;
                Rigidbody.isKinematic = true;
            }
        }

        public bool IsLoaded()
        {
            return IsReady;
        }

        /// <summary>
        /// Switches between racing and not racing. Leaving racing always allows a later freeze. If
        /// the state does not change, a skier that is not racing and not hidden is shown again. A
        /// hidden skier is never put into racing. Stopping rebuilds a fresh model with SetupSkier.
        /// Starting records the launch velocity for EnableRagdoll, enables physics, and hands the
        /// shadow back to automatic mode.
        /// </summary>
        protected void SetRacing(bool racing, Vector3F velocity)
        {
            if (!racing)
            {
                bodyFrozen = false;
            }
            if (IsActive() == racing)
            {
                if (!racing && !IsHidden)
                {
                    ShowModel();
                }
                return;
            }
            if (racing && IsHidden)
            {
                return;
            }
            SetActive(racing);
            if (!racing)
            {
                SetupSkier();
            }
            else
            {
                LaunchVelocity = velocity.ToVector3();
                PhysicsActive = true;
                if (ShadowBlob != null)
                {
                    ShadowBlob.ManualMode = false;
                }
            }
        }

        /// <summary>
        /// Replaces the mounted model with a new copy of the template named ModelAssetName. It
        /// parents the copy to the mount point with zero offset and wires the shadow, meshes,
        /// camera target, feet, rig and a new SkierAnimator. It then applies the dress and quality
        /// settings. It needs MountPoint and CamTarget from LoadBase. It returns early, logging a
        /// warning, if the template, the copy or its SkierSetup is missing. In that case the later
        /// steps and the modelRebuilt flag are skipped.
        /// </summary>
        protected void SetupSkier()
        {
            GameObject gameObject = GameObject.Find(ModelAssetName);
            if (gameObject == null)
            {
                GameLog.LogWarning("Could not find skier model", null);
                return;
            }
            if (Model != null)
            {
                UnityEngine.Object.Destroy(Model);
            }
            Model = (UnityEngine.Object.Instantiate(gameObject) as GameObject);
            if (Model == null)
            {
                GameLog.LogWarning("Could not instantiate skier '" + ModelAssetName + "'", null);
                return;
            }
            GameLog.Log(LogCat.PHYSICS, "SetupSkier: model setup named '" + InstanceName + "'", null);
            Model.name = InstanceName + "Model";
            Model.transform.parent = MountPoint;
            Model.transform.localPosition = Vector3.zero;
            Model.transform.localRotation = Quaternion.identity;
            Setup = Model.GetComponent<SkierSetup>();
            if (Setup == null)
            {
                GameLog.LogWarning("Could not find SkierSetupScript", null);
                return;
            }
            // Only switchers whose original material is the shadow blob material change. Their
            // alternative materials get alpha 0.5 in snow and 1 in any other weather.
            MaterialSwitcher[] components = Setup.ShadowBlobMaterialSwitcher.GetComponents<MaterialSwitcher>();
            MaterialSwitcher[] array = components;
            for (int i = 0; i < array.Length; i++)
            {
                MaterialSwitcher materialSwitcher = array[i];
                if (materialSwitcher.OriginalMaterial.name == Setup.ShadowBlobMaterial.name)
                {
                    Material[] materials = materialSwitcher.Materials;
                    for (int j = 0; j < materials.Length; j++)
                    {
                        Material material = materials[j];
                        Color color = material.GetColor("_Color");
                        color.a = ((Weather != Weather.SNOW) ? 1f : 0.5f);
                        material.SetColor("_Color", color);
                    }
                }
            }
            Setup.MeshesRoot.transform.parent = Setup.SkierRig.transform;
            SkinnedMeshRenderer[] componentsInChildren = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            // UseHighQuality sets every skinned renderer to one-bone skinning, SkinQuality.Bone1.
            if (UseHighQuality)
            {
                SkinnedMeshRenderer[] array2 = componentsInChildren;
                for (int k = 0; k < array2.Length; k++)
                {
                    SkinnedMeshRenderer skinnedMeshRenderer = array2[k];
                    skinnedMeshRenderer.quality = SkinQuality.Bone1;
                }
            }
            // Moves the camera target onto the new model and keeps its local position, rotation
            // and scale values. Its world placement therefore follows the new parent.
            Transform camTargetRoot = Setup.CamTargetRoot;
            Vector3 localPosition = CamTarget.localPosition;
            Quaternion localRotation = CamTarget.localRotation;
            Vector3 localScale = CamTarget.localScale;
            CamTarget.parent = camTargetRoot;
            CamTarget.localPosition = localPosition;
            CamTarget.localRotation = localRotation;
            CamTarget.localScale = localScale;
            LeftFootTransform = Setup.LeftFoot.transform;
            RightFootTransform = Setup.RightFoot.transform;
            AnimationRoot = Setup.SkierAnimationRoot.transform;
            RigTransform = Setup.SkierRig.transform;
            // A new animator on every rebuild, so all easing and clip state starts again from
            // SkierAnimator.Reset.
            Animator = new SkierAnimator(this);
            ShadowBlob = Model.GetComponentInChildren<ShadowBlobCaster>();
            if (ShadowBlob == null)
            {
                GameLog.LogWarning("Could not find ShadowBlobCaster", null);
            }
            else
            {
                // The shadow stays in manual mode until SetRacing(true) switches it back.
                ShadowBlob.ManualMode = true;
            }
            ApplyDress();
            // MEDIUM and LOW set the first level-of-detail distance to 0. LOW also halves the next
            // two, so distances of 40 and 80 become 20 and 40. Start runs again to apply the
            // changed distances.
            if (Quality <= SkierQuality.MEDIUM)
            {
                LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
                lod.Distances[0] = 0f;
                if (Quality == SkierQuality.LOW)
                {
                    lod.Distances[1] /= 2f;
                    lod.Distances[2] /= 2f;
                }
                lod.Start();
            }
            modelRebuilt = true;
        }

        /// <summary>
        /// Rewinds the input stream and creates the base instance from the template named
        /// ModelAssetName + "_Base". It takes the camera target and mount point from the instance's
        /// SkierBaseSetup, then builds the skier model. It returns early with a warning if the
        /// template, the copy or the setup component is missing.
        /// </summary>
        public virtual void LoadBase()
        {
            Reset();
            GameObject gameObject = GameObject.Find(ModelAssetName + "_Base");
            if (gameObject == null)
            {
                GameLog.LogWarning("Could not find skier model base", null);
                return;
            }
            BaseInstance = (UnityEngine.Object.Instantiate(gameObject) as GameObject);
            if (BaseInstance == null)
            {
                GameLog.LogWarning("Could not instantiate skier model base", null);
                return;
            }
            BaseInstance.name = InstanceName;
            BaseTransform = BaseInstance.transform;
            BaseSetup = BaseInstance.GetComponent<SkierBaseSetup>();
            if (BaseSetup == null)
            {
                GameLog.LogWarning("missing SkierBaseSetup.", null);
                return;
            }
            CamTarget = BaseSetup.CamTarget;
            MountPoint = BaseSetup.SkierMountPoint;
            MountLocalPosition = MountPoint.localPosition;
            SetupSkier();
            // Runs after SetupSkier, so any quality reductions are already applied. For example,
            // distances of 0, 20 and 40 give a MaxLodDistance of 40.
            LevelOfDetail component = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            if (component != null)
            {
                MaxLodDistance = 0f;
                using (List<float>.Enumerator enumerator = component.Distances.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        float num = enumerator.Current;
                        MaxLodDistance = Mathf.Max(MaxLodDistance, num);
                    }
                }
            }
        }

        /// <summary>
        /// Always clears IsHidden. While the skier is active it then stops and leaves the renderers
        /// alone. Otherwise it turns level-of-detail switching, the skinned meshes, the rig's plain
        /// meshes, the ghost blenders and the shadow blob back on.
        /// </summary>
        public virtual void ShowModel()
        {
            IsHidden = false;
            if (IsActive())
            {
                return;
            }
            LevelOfDetail component = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            component.enabled = true;
            SkinnedMeshRenderer[] componentsInChildren = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            SkinnedMeshRenderer[] array = componentsInChildren;
            for (int i = 0; i < array.Length; i++)
            {
                SkinnedMeshRenderer skinnedMeshRenderer = array[i];
                skinnedMeshRenderer.enabled = true;
            }
            MeshRenderer[] componentsInChildren2 = RigTransform.GetComponentsInChildren<MeshRenderer>();
            MeshRenderer[] array2 = componentsInChildren2;
            for (int j = 0; j < array2.Length; j++)
            {
                MeshRenderer meshRenderer = array2[j];
                meshRenderer.enabled = true;
            }
            GhostAlphaBlender[] componentsInChildren3 = BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
            if (componentsInChildren3 != null)
            {
                GhostAlphaBlender[] array3 = componentsInChildren3;
                for (int k = 0; k < array3.Length; k++)
                {
                    GhostAlphaBlender ghostAlphaBlender = array3[k];
                    ghostAlphaBlender.enabled = true;
                }
            }
            if (ShadowBlob != null)
            {
                ShadowBlob.enabled = true;
                ShadowBlob.gameObject.renderer.enabled = true;
            }
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// Runs at render time with alpha, the fraction of the way between the last two physics
        /// steps. A hidden skier is not animated. If the model was rebuilt since the last call, the
        /// new model's renderers are hidden again. While the skier is active and not frozen, a ray
        /// is cast straight down up to 10000 units from the rig. If it misses the track collider,
        /// the body is frozen in place.
        /// </summary>
        public virtual void Simulate(float deltaTime, float alpha)
        {
            bool rebuilt = modelRebuilt;
            // Cleared before the hidden check so a rebuild triggers HideModel only once.
            modelRebuilt = false;
            if (IsHidden)
            {
                if (rebuilt)
                {
                    HideModel();
                }
                return;
            }
            Animator.Animate(deltaTime, alpha);
            if (!bodyFrozen && IsActive())
            {
                Ray ray = new Ray(RigTransform.position, new Vector3(0f, -1f, 0f));
                RaycastHit hit;
                if (!TrackCollider.Raycast(ray, out hit, 10000f))
                {
                    FreezeBody();
                }
            }
        }

        /// <summary>
        /// Clearing the texture list first makes ApplyDress treat the dress as not yet applied.
        /// </summary>
        public void Rebuild()
        {
            DestroyTextures();
            ApplyDress();
        }

        /// <summary>
        /// Sets the shadow blob's Stop flag, if there is a shadow blob.
        /// </summary>
        public virtual void StopShadow()
        {
            if (ShadowBlob != null)
            {
                ShadowBlob.Stop = true;
            }
        }

        /// <summary>
        /// Rewinds the key stream to position 0, so ReadSplits replays the recorded inputs from the
        /// beginning.
        /// </summary>
        public virtual void Reset()
        {
            Race.KeyEvents.RewindKeyTo(0);
        }

        private void DestroyTextures()
        {
            foreach (Texture2D texture2D in customTextures)
            {
                UnityEngine.Object.Destroy(texture2D);
            }
            customTextures.Clear();
        }

        /// <summary>
        /// Copies the two dress colours and the dress id from the race configuration onto each
        /// DressCustomizer in the model. It does nothing when the edition disables dress
        /// customization or the custom texture list is not empty. Customizers are left unchanged
        /// when the configuration is not DressData.
        /// </summary>
        private void ApplyDress()
        {
            DressCustomizer[] componentsInChildren = Model.GetComponentsInChildren<DressCustomizer>();
            XmlGameEdition edition = (XmlGameEdition)State.GetState<EditionState>().Edition;
            if (componentsInChildren == null || !edition.DressCustomization)
            {
                return;
            }
            bool setupNeeded = customTextures.Count <= 0;
            if (setupNeeded)
            {
                foreach (DressCustomizer d in componentsInChildren)
                {
                    DressData skier = Race.Configuration as DressData;
                    if (skier != null)
                    {
                        d.Color0 = skier.DressColor1;
                        d.Color1 = skier.DressColor2;
                        d.ColorblendTexture = skier.DressId;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Blends a skier's animation clips from a few eased values: stance, steer offset, crouch, lean
    /// and roll. Step eases them once per physics step and keeps the previous values. Animate runs
    /// at render time and interpolates between the two sets.
    /// </summary>
    public class SkierAnimator
    {


        /// <summary>
        /// Caches, in index order, the pose clips named by the numbers MinClipIndex to MaxClipIndex
        /// that exist on the animation root, and the three jump clips. It reads Owner.Setup, so it
        /// can only be created after SetupSkier has found the SkierSetup. ApplyBlend indexes
        /// PoseClips by list position, not by clip name.
        /// </summary>
        public SkierAnimator(SkierBase owner)
        {
            Owner = owner;
            AnimationObject = Owner.Setup.SkierAnimationRoot.gameObject;
            List<AnimationState> list = new List<AnimationState>();
            for (int i = MinClipIndex; i <= MaxClipIndex; i++)
            {
                if (AnimationObject.animation[i.ToString()] != null)
                {
                    list.Add(AnimationObject.animation[i.ToString()]);
                }
            }
            PoseClips = list.ToArray();
            JumpLeftClip = AnimationObject.animation["jump0"];
            JumpCenterClip = AnimationObject.animation["jump1"];
            JumpRightClip = AnimationObject.animation["jump2"];
            Reset();
        }
        public float GetStance()
        {
            return Stance;
        }
        /// <summary>
        /// Disables every pose clip and jump clip and zeroes its weight. The jump clips' speed is
        /// also set to 0, so their time can be set directly. Animate calls this first each frame,
        /// so a clip only plays if this frame's blend turns it on again.
        /// </summary>
        public void ClearClips()
        {
            AnimationState[] array = PoseClips;
            for (int i = 0; i < array.Length; i++)
            {
                AnimationState animationState = array[i];
                animationState.enabled = false;
                animationState.weight = 0f;
            }
            JumpLeftClip.weight = 0f;
            JumpLeftClip.enabled = false;
            JumpLeftClip.speed = 0f;
            JumpCenterClip.weight = 0f;
            JumpCenterClip.enabled = false;
            JumpCenterClip.speed = 0f;
            JumpRightClip.weight = 0f;
            JumpRightClip.enabled = false;
            JumpRightClip.speed = 0f;
        }
        public float GetSteerOffset()
        {
            return SteerOffset;
        }

        /// <summary>
        /// Clears all clip weights and handles status changes. It then fades the start clip into
        /// pose blending and, if any blend is left, applies it. While crashing it only stops the
        /// start clips and returns. The start and finish clips are only triggered when the status
        /// changes, compared with LastStatus.
        /// </summary>
        public void Animate(float deltaTime, float alpha)
        {
            ClearClips();
            SkierBase.SkierStatus c = Owner.GetStatus();
            if (c == SkierBase.SkierStatus.CRASHING)
            {
                this.StopStartClips();
                return;
            }
            if (c != LastStatus)
            {
                if (c == SkierBase.SkierStatus.BEFORE_START)
                {
                    AnimationObject.animation["start_prepare"].enabled = true;
                    AnimationObject.animation["start_prepare"].weight = 1f;
                    AnimationObject.animation.Play("start_prepare");
                }
                else if (c == SkierBase.SkierStatus.STARTANIMATION)
                {
                    AnimationObject.animation.Stop("start_prepare");
                    AnimationObject.animation["start_prepare"].enabled = false;
                    AnimationObject.animation["start_prepare"].weight = 0f;
                    AnimationObject.animation["start"].enabled = true;
                    AnimationObject.animation["start"].weight = 1f;
                    AnimationObject.animation.Play("start");
                }
                else if (c == SkierBase.SkierStatus.RACING)
                {
                    // Entering RACING directly from UNINITIALIZED skips the start clip and goes
                    // straight to full pose blending.
                    if (LastStatus == SkierBase.SkierStatus.UNINITIALIZED)
                    {
                        FinishBlend = 1f;
                        StartComplete = true;
                    }
                }
                else if (c == SkierBase.SkierStatus.FINISHANIMATION)
                {
                    // FinishBlend 0 turns off the pose blend in ApplyBlend, so only the win or
                    // lose clip drives the body.
                    FinishBlend = 0f;
                    string text = (!UseWinClip) ? "finish_loose" : "finish_win";
                    AnimationObject.animation[text].enabled = true;
                    AnimationObject.animation[text].weight = 1f;
                    AnimationObject.animation.Play(text);
                }
            }
            LastStatus = c;
            // From STARTING onward, until the start is complete: once the start clip passes
            // StartBlendEnd, FinishBlend rises over UnitBlend seconds and the start clip's weight
            // falls by the same amount. For example, a clip time of 3.8 gives (3.8 - 3.3) / 1 =
            // 0.5 for each. When the clip stops playing, blending is set to full.
            if (LastStatus >= SkierBase.SkierStatus.STARTING && !StartComplete)
            {
                if (AnimationObject.animation.IsPlaying("start"))
                {
                    float startTime = AnimationObject.animation["start"].time;
                    if (startTime > StartBlendEnd)
                    {
                        FinishBlend = (startTime - StartBlendEnd) / UnitBlend;
                        FinishBlend = Mathf.Min(FinishBlend, 1f);
                        AnimationObject.animation["start"].weight = 1f - FinishBlend;
                    }
                }
                else
                {
                    AnimationObject.animation["start"].enabled = false;
                    AnimationObject.animation["start"].weight = 0f;
                    FinishBlend = 1f;
                    StartComplete = true;
                }
            }
            if (FinishBlend > 0f)
            {
                ApplyBlend(deltaTime, alpha);
            }
        }
        /// <summary>
        /// Resets the eased values to a neutral pose, a stance of 0.5 with no crouch, steer or
        /// roll, and stops the start clips. LastStatus, StartComplete, FinishBlend and LeanWeight
        /// keep their values.
        /// </summary>
        public void Reset()
        {
            CrouchWeight = 0f;
            PreviousCrouch = CrouchWeight;
            BlendCache = 0f;
            SteerOffset = 0f;
            PreviousSteerOffset = SteerOffset;
            Stance = 0.5f;
            PreviousStance = Stance;
            currentRoll = 0f;
            StopStartClips();
        }
        /// <summary>
        /// Advances the easing by one step of the given length.
        /// </summary>
        public void Update(float detlaTime)
        {
            Step(detlaTime);
        }
        private void StopStartClips()
        {
            AnimationObject.animation.Stop("start_prepare");
            AnimationObject.animation.Stop("start");
            AnimationObject.animation.Stop("bind_pose");
        }

        /// <summary>
        /// Saves the current values as the previous ones for ApplyBlend's interpolation, then moves
        /// each value toward its target. Stance, crouch and steer move by Lerp with t = min(rate *
        /// deltaTime, 1). Roll moves at a constant rate and snaps to its target once within one
        /// step. The result stays in range: stance 0 to 1, crouch 0.3 to 1, lean weight 0 to 1,
        /// steer -1 to 1.
        /// </summary>
        private void Step(float deltaTime)
        {
            PreviousStance = Stance;
            PreviousSteerOffset = SteerOffset;
            PreviousCrouch = CrouchWeight;
            PreviousLeanWeight = LeanWeight;
            // TargetExtension runs from -1 to 1 and becomes a stance from 0 to 1. For example, -1
            // gives 0 and 1 gives 1.
            float targetStance = (TargetExtension + 1f) / 2f;
            if (targetStance != Stance)
            {
                float stanceT = Mathf.Min(ExtensionRate * deltaTime, 1f);
                Stance = Mathf.Lerp(Stance, targetStance, stanceT);
                Stance = Mathf.Min(Stance, 1f);
                Stance = Mathf.Max(Stance, 0f);
            }
            if (currentRoll != TargetRoll)
            {
                // With rollRate 4 and a 0.02 second step, roll moves 0.08 per step toward the
                // target. If 0.05 is left, it moves by exactly 0.05.
                float rollStep = rollRate * deltaTime;
                rollStep *= ((currentRoll >= TargetRoll) ? -1f : 1f);
                float rollDelta = TargetRoll - currentRoll;
                if (Mathf.Abs(rollDelta) < Mathf.Abs(rollStep))
                {
                    rollStep = rollDelta;
                }
                currentRoll += rollStep;
                currentRoll = Mathf.Clamp(currentRoll, -1f, 1f);
            }
            // The lean used for crouch and steer is whichever of TargetLean and the current roll
            // has the larger magnitude, with its sign.
            float lean = TargetLean;
            float leanAmount = Mathf.Abs(TargetLean);
            float rollAmount = Mathf.Abs(currentRoll);
            if (leanAmount < rollAmount)
            {
                leanAmount = rollAmount;
                lean = currentRoll;
            }
            if (leanAmount != CrouchWeight)
            {
                // Crouch recovers at twice the rate it deepens, and never falls below 0.3.
                float crouchRate = (leanAmount >= CrouchWeight) ? CrouchRate : (CrouchRate * 2f);
                float crouchT = Mathf.Min(crouchRate * deltaTime, 1f);
                CrouchWeight = Mathf.Lerp(CrouchWeight, leanAmount, crouchT);
                CrouchWeight = Mathf.Min(CrouchWeight, 1f);
                CrouchWeight = Mathf.Max(CrouchWeight, 0.3f);
            }
            // LeanWeight rises at LeanRate while Turning and falls four times as fast otherwise.
            // At 0.75 per second and a 0.1 second step, that is +0.075 or -0.3.
            LeanWeight += ((!Turning) ? (-LeanRate * deltaTime * 4f) : (LeanRate * deltaTime));
            LeanWeight = Mathf.Min(LeanWeight, 1f);
            LeanWeight = Mathf.Max(LeanWeight, 0f);
            // Steer target is SteerTarget minus lean, negated. For example, SteerTarget 0.2 with
            // lean -0.3 gives -0.5.
            float targetSteer = (SteerTarget - lean) * -1f;
            if (targetSteer != SteerOffset)
            {
                float steerT = Mathf.Min(SteerRate * deltaTime, 1f);
                SteerOffset = Mathf.Lerp(SteerOffset, targetSteer, steerT);
                SteerOffset = Mathf.Min(SteerOffset, 1f);
                SteerOffset = Mathf.Max(SteerOffset, -1f);
            }
        }

        /// <summary>
        /// Interpolates the eased values by alpha and blends eight pose clips from a grid of 3
        /// stances by 3 steer columns by 2 crouch layers. The clip index is stance row + 3 * steer
        /// column + 9 * crouch layer, so the grid needs 18 clips. Each clip's weight is the product
        /// of its three axis weights, times (1 - lean) and FinishBlend. Clips whose weight is zero
        /// or below stay disabled from ClearClips.
        /// </summary>
        private void ApplyBlend(float deltaTime, float alpha)
        {
            float stance = Mathf.Lerp(PreviousStance, Stance, alpha);
            float steer = Mathf.Lerp(PreviousSteerOffset, SteerOffset, alpha);
            float crouch = Mathf.Lerp(PreviousCrouch, CrouchWeight, alpha);
            float lean = Mathf.Lerp(PreviousLeanWeight, LeanWeight, alpha);
            // Picks two neighbouring steer columns and the weight of the first one. Steer 0.4 uses
            // columns 1 and 2 with weights 0.6 and 0.4. Steer -0.4 uses columns 0 and 1 with
            // weights 0.4 and 0.6.
            float steerWeight = (steer >= 0f) ? (1f - steer) : (-steer);
            int steerStride = 3;
            int steerStart = (steer < 0f) ? 0 : 1;
            float stanceWeight = stance;
            int stanceSteps = 3;
            // Stance 1 maps to row 0 and stance 0 to row 3. The lower segment spans one row and
            // the upper segment two. Stance 0.8 gives position 0.6, rows 0 and 1 and weights 0.4
            // and 0.6. Stance 0.5 gives position 1.5, rows 1 and 2 and weights 0.75 and 0.25.
            float stancePosition = stanceSteps * (1f - stanceWeight);
            int stanceStart = (stancePosition <= 1f) ? 0 : 1;
            float stanceSpan = (stancePosition > 1f) ? 2 : 1;
            stanceWeight = 1f - (stancePosition - stanceStart) / stanceSpan;
            int stanceStride = 1;
            float leanShare = lean * 0.75f;
            // Layer 0 takes 1 - (crouch + 0.75 * lean) and layer 1 takes the rest. Crouch 0.3 with
            // no lean splits the layers 0.7 and 0.3.
            float crouchWeight = 1f - (crouch + leanShare);
            int crouchStride = 9;
            for (int i = 0; i <= 1; i++)
            {
                for (int j = stanceStart; j <= stanceStart + 1; j++)
                {
                    for (int k = steerStart; k <= steerStart + 1; k++)
                    {
                        int clipIndex = j * stanceStride + k * steerStride + i * crouchStride;
                        float weight = steerWeight * stanceWeight * crouchWeight * (1f - lean) * FinishBlend;
                        if (clipIndex < PoseClips.Length)
                        {
                            AnimationState animationState = PoseClips[clipIndex];
                            if (weight > 0f)
                            {
                                animationState.enabled = true;
                                animationState.weight = weight;
                            }
                        }
                        else
                        {
                            GameLog.LogWarning("Animation not found: " + clipIndex, null);
                        }
                        // Each axis weight flips to its complement after every use. An inner loop
                        // has two passes, so the weight is back to its first value when the
                        // enclosing loop moves on.
                        steerWeight = 1f - steerWeight;
                    }
                    stanceWeight = 1f - stanceWeight;
                }
                crouchWeight = 1f - crouchWeight;
            }
            // With any lean weight, the jump clips are posed by time rather than played. The time
            // is 0.1 * (1 - stance). Half the steer splits the clips between centre and one side.
            // For example, steer 0.4 gives centre 0.8 and right 0.2, each multiplied by lean.
            if (lean > 0f)
            {
                float extension = 1f - stance;
                float jumpTime = extension * 0.1f;
                float side = steer / 2f;
                float centerWeight = 1f - Mathf.Abs(side);
                float leftWeight = Mathf.Max(-side, 0f);
                float rightWeight = Mathf.Max(side, 0f);
                if (centerWeight > 0f)
                {
                    JumpCenterClip.time = jumpTime;
                    JumpCenterClip.weight = centerWeight * lean;
                    JumpCenterClip.enabled = true;
                }
                if (leftWeight > 0f)
                {
                    JumpLeftClip.time = jumpTime;
                    JumpLeftClip.weight = leftWeight * lean;
                    JumpLeftClip.enabled = true;
                }
                if (rightWeight > 0f)
                {
                    JumpRightClip.time = jumpTime;
                    JumpRightClip.weight = rightWeight * lean;
                    JumpRightClip.enabled = true;
                }
            }
        }


        protected AnimationState[] PoseClips;
        protected const string BindPoseClip = "bind_pose";
        protected const string FinishLooseClip = "finish_loose";
        protected AnimationState JumpRightClip;
        protected AnimationState JumpLeftClip;
        protected AnimationState JumpCenterClip;
        protected float PreviousLeanWeight;
        public bool UseWinClip = true;
        protected const string FinishWinClip = "finish_win";
        protected const string StartClip = "start";
        protected float PreviousCrouch;
        protected float BlendCache;
        protected float CrouchRate = 1f;
        protected float LeanWeight;
        /// <summary>
        /// Time in the start clip after which it begins to fade into pose blending.
        /// </summary>
        protected const float StartBlendEnd = 3.3f;
        protected float SteerOffset;
        protected float LeanRate = 0.75f;
        protected float PreviousSteerOffset;
        /// <summary>
        /// 0 means no pose blending and 1 means full pose blending. It multiplies every pose clip
        /// weight in ApplyBlend.
        /// </summary>
        protected float FinishBlend;
        protected float SteerRate = 1.5f;
        /// <summary>
        /// Status seen on the previous Animate call. It starts as UNINITIALIZED.
        /// </summary>
        protected SkierBase.SkierStatus LastStatus;
        protected bool StartComplete;
        private float rollRate = 4f;
        protected float PreviousStance;
        protected float Stance;
        protected const float UnitBlend = 1f;
        protected const string StartPrepareClip = "start_prepare";
        /// <summary>
        /// Range of numeric clip names searched when the pose clips are collected. Only names that
        /// exist are kept.
        /// </summary>
        protected const int MaxClipIndex = 156;
        protected const int MinClipIndex = 90;
        protected float ExtensionRate = 5f;
        private float currentRoll;
        /// <summary>
        /// Targets set from outside. SkierBase.UpdateFrame overrides lean, roll and extension once
        /// the skier has finished.
        /// </summary>
        public float SteerTarget;
        public float TargetLean;
        public float TargetRoll;
        public float TargetExtension;
        protected float CrouchWeight;
        public bool Turning;
        protected SkierBase Owner;
        protected GameObject AnimationObject;
    }

    /// <summary>
    /// Turns the selected control scheme's readings into key events on five channels. Update
    /// appends only the values that change, after a first full set. Schemes are chosen and saved
    /// through the profile config's Controls dictionary.
    /// </summary>
    public class InputController
    {
        /// <summary>
        /// The order gives the channel numbers and value indices used by Update, ReadKeyboard,
        /// ReadPad and SkierBase.ReadSplits. QUANTITY equals ControlCount.
        /// </summary>
        public enum Controls
        {
            THROTTLE,
            STEERING_ANALOG,
            JUMP,
            QUICKCP,
            STEERING_DIGITAL,
            QUANTITY
        }

        /// <summary>
        /// The order of the list decides selectedIndex. LoadSettings runs immediately, so the
        /// constructor needs the ProfileManager state to be available.
        /// </summary>
        public InputController()
        {
            smoothing = false;
            raceState = State.GetState<RaceState>();
            selectedIndex = 0;
            schemes = new List<ControlBase>
            {
                new TiltControl("TiltAuto", true),
                new TiltControl("TiltMan", false),
                new TwoZoneControl("Digital"),
                new ThumbControl("PadAuto", true),
                new ThumbControl("PadMan", false)
            };
            LoadSettings();
        }
        public bool GetCameraTilt()
        {
            return cameraTilt;
        }
        public ControlBase GetSelectedScheme()
        {
            return schemes[selectedIndex];
        }
        public int GetSelectedIndex()
        {
            return selectedIndex;
        }
        public List<ControlBase> GetSchemes()
        {
            return schemes;
        }
        /// <summary>
        /// Reads the CameraTilt and CurrentScheme entries from the profile controls and initializes
        /// every scheme. bool.Parse throws for text other than true or false. If no scheme's
        /// ControlName matches the stored name, selectedIndex keeps its previous value.
        /// </summary>
        public void LoadSettings()
        {
            XmlDictionary Controls = State.GetState<ProfileManager>().GetConfig().Controls;
            string x = string.Empty;
            cameraTilt = false;
            if (Controls.TryGetValue("CameraTilt", out x))
            {
                cameraTilt = bool.Parse(x);
            }
            Controls.TryGetValue("CurrentScheme", out x);
            for (int i = 0; i < schemes.Count; i++)
            {
                ControlBase s = schemes[i];
                s.Initialize();
                if (s.ControlName == x)
                {
                    selectedIndex = i;
                }
            }
        }
        /// <summary>
        /// Writes the camera tilt and selected scheme name from ControlsOptions into the profile
        /// controls. It reports a change when either entry was missing or different, or when any
        /// listed scheme needs a redraw. On a change it reloads the settings, which initializes
        /// every scheme again. The return value tells the caller whether anything changed.
        /// </summary>
        public bool StoreSettings()
        {
            ControlsOptions options = State.GetState<ControlsOptions>();
            XmlDictionary Controls = State.GetState<ProfileManager>().GetConfig().Controls;
            bool flag = false;
            string value = string.Empty;
            if (Controls.TryGetValue("CameraTilt", out value))
            {
                flag |= !value.Equals(options.CamTilt.ToString());
            }
            else
            {
                flag = true;
            }
            Controls["CameraTilt"] = options.CamTilt.ToString();
            string scheme = string.Empty;
            if (Controls.TryGetValue("CurrentScheme", out scheme))
            {
                flag |= !scheme.Equals(options.selectedItem.SchemeName);
            }
            else
            {
                flag = true;
            }
            Controls["CurrentScheme"] = options.selectedItem.SchemeName;
            foreach (ControlsOptions.SwipeItem item in options.Items)
            {
                ControlBase control = item.Scheme;
                flag |= control.NeedsRedraw();
            }
            if (flag)
            {
                LoadSettings();
            }
            return flag;
        }
        /// <summary>
        /// Records this frame's control values into keyEvents at the given frame. A null stream is
        /// ignored, and the previous values are left unchanged. While the player's skier reports
        /// IsLoaded as true, every value is set to zero. Otherwise the pad is read on Android and
        /// iPhone and the keyboard path on any other platform. The first recorded call writes all
        /// five channels. Later calls write only channels whose value differs from the last call.
        /// </summary>
        public void Update(ref KeyEventStream keyEvents, int frame)
        {
            if (keyEvents == null)
            {
                return;
            }
            if (((SkierBase)raceState.GetController().GetPlayerSkier()).IsLoaded())
            {
                for (int i = 0; i < ControlCount; i++)
                {
                    currentValues[i] = 0f;
                }
            }
            else if ((Application.platform == RuntimePlatform.Android) || (Application.platform == RuntimePlatform.IPhonePlayer))
            {
                ReadPad();
            }
            else
            {
                ReadKeyboard();
            }
            if (!initialSent)
            {
                initialSent = true;
                for (int i = 0; i < ControlCount; i++)
                {
                    keyEvents.AddKey(frame, i, currentValues[i]);
                }
            }
            else
            {
                for (int i = 0; i < ControlCount; i++)
                {
                    if (currentValues[i] != previousValues[i])
                    {
                        keyEvents.AddKey(frame, i, currentValues[i]);
                    }
                }
            }
            // Remembers this frame's values for the change test on the next call.
            currentValues.CopyTo(previousValues, 0);
        }
        /// <summary>
        /// Takes throttle and both steering values from the selected scheme. F5 sets quick restart
        /// and Space sets jump, each as 1 or 0.
        /// </summary>
        protected void ReadKeyboard()
        {
            GetSelectedScheme().Update();
            float throttle = GetSelectedScheme().GetThrottle();
            float steering = GetSelectedScheme().GetSteering();
            float horizontal = GetSelectedScheme().GetHorizontal();
            currentValues[0] = throttle;
            currentValues[4] = horizontal;
            currentValues[1] = steering;
            currentValues[3] = (Input.GetKey(KeyCode.F5) ? 1f : 0f);
            currentValues[2] = (Input.GetKey(KeyCode.Space) ? 1f : 0f);
        }
        /// <summary>
        /// Takes the selected scheme's values but never sets jump or quick restart, so those slots
        /// keep their last values. With smoothing on, throttle and analog steering are the mean of
        /// the last five samples in a ring buffer. Samples 1, 1, 1, 0, 0 give 0.6. Until five
        /// samples have been stored, the unfilled zero slots pull the mean down.
        /// </summary>
        protected void ReadPad()
        {
            GetSelectedScheme().Update();
            float throttle = GetSelectedScheme().GetThrottle();
            float steering = GetSelectedScheme().GetSteering();
            float horizontal = GetSelectedScheme().GetHorizontal();
            if (!smoothing)
            {
                currentValues[0] = throttle;
                currentValues[1] = steering;
            }
            else
            {
                throttleSamples[sampleIndex] = throttle;
                steeringSamples[sampleIndex] = steering;
                sampleIndex++;
                if (sampleIndex >= 5)
                {
                    sampleIndex = 0;
                }
                float throttleSum = 0f;
                float steeringSum = 0f;
                for (int i = 0; i < 5; i++)
                {
                    throttleSum += throttleSamples[i];
                    steeringSum += steeringSamples[i];
                }
                currentValues[0] = throttleSum / 5f;
                currentValues[1] = steeringSum / 5f;
            }
            currentValues[4] = horizontal;
        }
        /// <summary>
        /// Set by LoadSettings and returned by GetCameraTilt.
        /// </summary>
        private bool cameraTilt;
        /// <summary>
        /// False until the first full set of channel values has been written to a stream.
        /// </summary>
        private bool initialSent;
        private float[] previousValues = new float[ControlCount];
        /// <summary>
        /// Set to false in the constructor. It selects ReadPad's averaging path.
        /// </summary>
        private bool smoothing;
        /// <summary>
        /// Next write position in both five-entry sample buffers, wrapping from 4 back to 0.
        /// </summary>
        private int sampleIndex;
        private RaceState raceState;
        private float[] currentValues = new float[ControlCount];
        private int selectedIndex;
        private List<ControlBase> schemes;
        private float[] steeringSamples = new float[5];
        private float[] throttleSamples = new float[5];
        public bool Enabled = true;
        private const int ControlCount = 5;
    }
}
