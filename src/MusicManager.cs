/*
 * Plays named background music through one AudioSource, with optional fade-in, fade-out and pitch
 * tweens driven by HOTween. playingMusicName records the current track: Play uses it to ignore a
 * request for the track already playing, and OnMusicStatusChanged uses it to restart or stop the
 * source when music is toggled. The intended volume lives in _volume, apart from the source's
 * actual volume, so Mute can silence output, UnMute can restore it, and tweens can animate it
 * through UpdateVolume.
 */
using UnityEngine;
using Holoville.HOTween;

public class MusicManager : MonoBehaviour
{
    #region Structs

    [System.Serializable]
    public struct MusicItem
    {
        public string name;
        public AudioClip sound;
    }

    #endregion

    #region Variables

    private static MusicManager _instance;

    private AudioSource source;
    private float defaultVolume;
    private bool isMuted;
    /// <summary>
    /// When false, Play only sets the clip and volume without starting playback, and Stop only
    /// clears the track name.
    /// </summary>
    private bool isEnabled = true;
    [System.NonSerialized]
    public float _volume;
    private string playingMusicName;

    public MusicItem[] musics;

    #endregion

    #region Properties

    public static MusicManager Instance
    {
        get
        {
            return _instance;
        }
    }

    #endregion

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            Init();
        }
    }

    private void Init()
    {
        source = GetComponent<AudioSource>();
        defaultVolume = source.volume;
        isEnabled = DataManager.Instance.isMusicEnabled;
    }

    public void Play(string name, float volume = -1, float fadeInDuration = 0, bool loop = true)
    {
        // A repeated name returns here, so calling Play again with a different volume or loop
        // setting changes nothing.
        if (name == null || playingMusicName == name)
        {
            return;
        }

        playingMusicName = name;

        AudioClip music = GetMusic(name);

        if (music == null)
        {
            return;
        }

        // A fade still running from the last track would go on setting the volume and stop this one.
        HOTween.Kill(this);
        source.clip = music;
        source.loop = loop;

        // -1 selects the source volume read in Init; for example, Play("x") ends at that default,
        // while Play("x", 0.3f) ends at 0.3.
        float endVolume = (volume == -1 ? defaultVolume : volume);

        if (!isEnabled)
        {
            SetVolume(endVolume);
            return;
        }

        if (fadeInDuration == 0)
        {
            SetVolume(endVolume);
            source.Play();
        }
        else
        {
            SetVolume(0);
            source.Play();
            HOTween.To(this, fadeInDuration, new TweenParms().Prop("_volume", endVolume).OnUpdate(UpdateVolume));
        }
    }

    public void Stop(float fadeOutDuration = 0)
    {
        if (playingMusicName == null)
        {
            return;
        }

        if (!isEnabled)
        {
            playingMusicName = null;
            return;
        }

        if (fadeOutDuration == 0)
        {
            source.Stop();
            playingMusicName = null;
        }
        else
        {
            // The track name stays set until OnFadeOutDidFinish, when the fade completes.
            HOTween.To(this, fadeOutDuration, new TweenParms().Prop("_volume", 0)
                       .OnUpdate(UpdateVolume)
                       .OnComplete(OnFadeOutDidFinish)
                      );
        }
    }

    void UpdateVolume()
    {
        SetVolume(_volume);
    }

    void SetVolume(float volume)
    {
        _volume = volume;

        // While muted only _volume changes, so UnMute can restore the latest value.
        if (!isMuted)
        {
            source.volume = volume;
        }
    }

    public void Mute()
    {
        if (isMuted)
        {
            return;
        }

        isMuted = true;
        source.volume = 0;
    }

    public void UnMute()
    {
        if (!isMuted)
        {
            return;
        }

        isMuted = false;
        source.volume = _volume;
    }

    void OnFadeOutDidFinish()
    {
        source.Stop();
        playingMusicName = null;
    }

    AudioClip GetMusic(string name)
    {
        foreach (MusicItem musicItem in musics)
        {
            if (musicItem.name == name)
            {
                return musicItem.sound;
            }
        }

        return null;
    }

    public void SetPitch(float value, float fadeDuration = 0)
    {
        if (fadeDuration == 0)
        {
            source.pitch = value;
        }
        else
        {
            // This tween targets the AudioSource rather than this component, so HOTween.Kill(this)
            // in Play leaves it running.
            HOTween.To(source, fadeDuration, new TweenParms().Prop("pitch", value));
        }
    }

    #region Events

    private void OnMusicStatusChanged(bool enabled)
    {
        if (enabled && playingMusicName != null)
        {
            source.Play();
        }
        else if (!enabled && playingMusicName != null)
        {
            source.Stop();
        }

        // Set after the play or stop call, so that call acts on a track that is already recorded.
        isEnabled = enabled;
    }

    private void OnEnable()
    {
        EventManager.OnMusicStatusChanged += OnMusicStatusChanged;
    }

    private void OnDisable()
    {
        UnregisterEvents();
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }

        UnregisterEvents();
    }

    void UnregisterEvents()
    {
        EventManager.OnMusicStatusChanged -= OnMusicStatusChanged;
    }

    #endregion
}
