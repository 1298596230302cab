/*
 * Tracks a volume level and a cap for each sound group and pushes the group volume to each
 * registered ScriptSoundGroup, while honouring a global mute. OnEnable2 builds the source list,
 * resets every cap to 1 and applies full ambience volume. Registered scripts receive their current
 * group volume at once. Applied volumes are clamped by the cap, and while muted only the stored
 * values change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Audio
{
    [UsedImplicitly]
    public class SoundGroupManager : State
    {
        public const string VolumeKey = "VOLUME";

        private bool _mute;
        private int _priorityLevel = 1;
        /// <summary>
        /// Indexed by (int)SoundGroup and sized from the enum's member count, so both arrays grow
        /// with the enum.
        /// </summary>
        private float[] _maxVolume = new float[Enum.GetNames(typeof(SoundGroup)).Length];
        /// <summary>
        /// Holds the last clamped level per group; MUSIC stays at 0 until applied, because
        /// OnEnable2 only applies AMBIENCE.
        /// </summary>
        private float[] _volumePercent = new float[Enum.GetNames(typeof(SoundGroup)).Length];

        private List<ScriptSoundGroup> _sources;

        public int GetPriorityLevel()
        {
            return _priorityLevel;
        }

        public void SetPriorityLevel(int value)
        {
            _priorityLevel = value;
        }

        public override void OnEnable2()
        {
            base.OnEnable2();
            _sources = new List<ScriptSoundGroup>();
            RegisterAwakeScriptList(_sources, Register, null);
            for (int i = 0; i < _maxVolume.Length; i++)
            {
                _maxVolume[i] = 1;
            }
            ApplyGroupVolume(SoundGroup.AMBIENCE, 1);
        }

        public bool IsMuted()
        {
            return _mute;
        }

        public void SetMuted(bool value)
        {
            _mute = value;
            // Before OnEnable2 there is no source list, so only the flag is stored.
            if (_sources == null)
                return;

            if (value)
            {
                foreach (var sound in _sources)
                {
                    sound.GroupVolume = 0;
                }
            }
            else
            {
                foreach (var sound in _sources)
                {
                    sound.GroupVolume = _volumePercent[(int)sound.SoundGroup];
                }
            }
        }

        public void SetGroupVolume(SoundGroup group, float percent)
        {
            // Re-applies the stored level under the new cap: a level of 0.8 with the cap set to
            // 0.5 becomes 0.5, and raising the cap later does not bring back 0.8.
            _maxVolume[(int)group] = percent;
            ApplyGroupVolume(group, _volumePercent[(int) group]);
        }

        public void ApplyGroupVolume(SoundGroup group, float percent)
        {
            percent = Mathf.Min(percent, _maxVolume[(int)group]);
            _volumePercent[(int) group] = percent;
            // The clamped level is still stored, so SetMuted(false) can restore it.
            if (_mute)
            {
                return;
            }

            foreach (var script in _sources.Where(a => a.SoundGroup == group))
            {
                script.GroupVolume = percent;
            }
        }

        private void Register(ScriptSoundGroup script)
        {
            script.SetManager(this);
            script.GroupVolume = _mute ? 0 : _volumePercent[(int)script.SoundGroup];
        }

        public enum SoundGroup
        {
            MUSIC,
            AMBIENCE
        }
    }
}
