/*
 * Drives the attached AudioSource so that its output is this script's own volume multiplied by a
 * group volume set by SoundGroupManager. Playback starts only when Priority does not exceed the
 * manager's priority level. On mobile, volume changes also stop the source at zero and restart a
 * looping one that rises from silence.
 */
using JetBrains.Annotations;
using UnityEngine;

using AppCore;
using Audio;

[UsedImplicitly]
public class ScriptSoundGroup : AssetContext
{
    public int Priority = 1;
    public bool PlayOnAwake;
    public SoundGroupManager.SoundGroup SoundGroup;

    private float _groupVolume = 1;
    private bool _loop;
    private SoundGroupManager _manager;
    private float _volume = 1;
    private bool _removePriority;

    public AudioSource AudioSource
    {
        get { return GetComponent<AudioSource>(); }
    }

    public float GroupVolume
    {
        get { return _groupVolume; }
        set
        {
            _groupVolume = value;
            // Re-runs the Volume setter with the new factor: a volume of 0.5 with a group volume
            // of 0.4 gives an AudioSource volume of 0.2.
            Volume = _volume;
        }
    }

    public float Volume
    {
        get { return AudioSource.volume; }
        set
        {
            // AudioSource.volume is read before it is updated, so a restart happens only when the
            // volume rises from zero.
            if(_removePriority)
            {
                if (value == 0)
                {
                    AudioSource.Stop();
                }
                else if (Priority <= _manager.GetPriorityLevel() && AudioSource.volume == 0 && _loop)
                {
                    AudioSource.Play();
                }
            }
            _volume = value;
            AudioSource.volume = _volume*_groupVolume;
        }
    }

    public override void Awake()
    {
        base.Awake();
        _removePriority = GameLog.GetPlatform() == MagicPlatform.MOBILE;
        if (PlayOnAwake)
            Play();
    }

    public void Play()
    {
        // PlayOnAwake does nothing if the manager has not yet set itself.
        if (_manager == null)
            return;

        if(Priority <= _manager.GetPriorityLevel())
        {
            if (!_removePriority || AudioSource.volume > 0)
                AudioSource.Play();
        }
        
        // _loop is recorded even when priority blocks playback, which lets the mobile Volume path
        // start the looping source later.
        if(AudioSource.loop)
        {
            _loop = true;
        }
    }

    public void SetManager(SoundGroupManager manager)
    {
        _manager = manager;
    }

    public void Stop()
    {
        AudioSource.Stop();
        _loop = false;
    }
}
