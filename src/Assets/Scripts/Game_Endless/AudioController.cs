/*
 * Decides whether sound effects and music are on. An external AudioSetting can force them on or
 * off; otherwise the player's saved "Sound" and "Music" settings apply, defaulting to on when
 * nothing is saved. Each value is cached on first read, and the setters save changes and push them
 * to MusicBehaviour and the global listener volume. Start applies both values once.
 */
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    /// <summary>
    /// null until first read or set.
    /// </summary>
    private bool? _sfxEnabled;
    private bool? _musicEnabled;
    
    public bool sfxEnabled
    {
        get
        {
            // Only values other than Off and On fall through to the saved setting.
            switch (MyGamezSDKHelper.Instance.AudioSetting)
            {
                case MyGamezSDKHelper.eAudioSetting.Off:
                    return false;

                case MyGamezSDKHelper.eAudioSetting.On:
                    return true;

                default:
                    if (!_sfxEnabled.HasValue)
                    {
                        bool uSfxEnabled;
                        if (User.Instance.GetSetting("Sound", out uSfxEnabled))
                            _sfxEnabled = uSfxEnabled;
                        else
                            _sfxEnabled = true;
                    }
                    return _sfxEnabled.Value;
            }
        }
        set
        {
            // A null cache compares unequal, so the first set always saves. OnSfxChanged reads the
            // getter, so while AudioSetting forces a value, that forced value is what gets
            // applied.
            if (_sfxEnabled != value)
            {
                _sfxEnabled = value;
                User.Instance.SetSetting("Sound", _sfxEnabled.Value);
                OnSfxChanged();
            }
        }
    }

    public bool musicEnabled
    {
        get
        {
            switch (MyGamezSDKHelper.Instance.AudioSetting)
            {
                case MyGamezSDKHelper.eAudioSetting.Off:
                    return false;

                case MyGamezSDKHelper.eAudioSetting.On:
                    return true;

                default:
                    if (!_musicEnabled.HasValue)
                    {
                        bool uMusicEnabled;
                        if (User.Instance.GetSetting("Music", out uMusicEnabled))
                            _musicEnabled = uMusicEnabled;
                        else
                            _musicEnabled = true;
                    }
                    return _musicEnabled.Value;
            }
        }
        set
        {
            // Switches back to game settings first so the stored value takes effect.
            MyGamezSDKHelper.Instance.AudioSetting = MyGamezSDKHelper.eAudioSetting.GameSettings;
            if (_musicEnabled != value)
            {
                _musicEnabled = value;
                User.Instance.SetSetting("Music", _musicEnabled.Value);
                // During Endless play, the value is saved but not applied here.
                if (GameController.Instance.state != GameController.State.Endless)
                {
                    OnMusicChanged();
                    MusicBehaviour.Instance.PauseMusic(true);   
                }
            }
        }
    }

    private void OnMusicChanged()
    {
        MusicBehaviour.Instance.OnOff = musicEnabled;
    }

    private void OnSfxChanged()
    {
        var areEnabled = sfxEnabled;
        MusicBehaviour.Instance.SoundOnOff = areEnabled;
        // A volume of 0 silences everything heard through the listener, music included.
        AudioListener.volume = areEnabled ? 1 : 0;
    }

    public void Start()
    {
        OnMusicChanged();
        OnSfxChanged();
    }
}
