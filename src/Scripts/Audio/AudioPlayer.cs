using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the game's sounds, speech and music by clip name. Sounds are loaded from Resources "Sounds/NonLanguage",
/// speech from "Sounds/Speech"; each play returns the clip's length. Sounds and speech follow the sounds setting,
/// music the music setting (GameSettings). It lives on one object that survives scene loads: the music goes on
/// across scenes, while a scene's sounds and speech stop when the scene is unloaded.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    private const string SOUNDS_PATH = "Sounds/NonLanguage/";
    private const string SPEECH_PATH = "Sounds/Speech/";

    private static AudioPlayer _instance;

    private readonly List<AudioSource> _sounds = new List<AudioSource>();
    private AudioSource _speech;
    private AudioSource _music;
    private GameObject _soundsHolder;
    private readonly float[] _outputSamples = new float[256];

    /// <summary>
    /// Instances come only from AddComponent in Instance.
    /// </summary>
    private AudioPlayer()
    {
    }

    public static AudioPlayer Instance
    {
        get
        {
            // Unity's null check also catches a destroyed player, which is then created again on a
            // fresh holder that survives scene loads.
            if (!_instance)
            {
                var holder = new GameObject("AudioPlayer");
                DontDestroyOnLoad(holder);
                _instance = holder.AddComponent<AudioPlayer>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        _soundsHolder = CreateChild("sound");
        _speech = CreateChild("speech").AddComponent<AudioSource>();
        _music = CreateChild("music").AddComponent<AudioSource>();
        _music.loop = true;
        // The sceneUnloaded event is static; OnDestroy removes the handler.
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    private void OnSceneUnloaded(Scene scene)
    {
        Stop();
    }

    private GameObject CreateChild(string childName)
    {
        var child = new GameObject(childName);
        child.transform.SetParent(transform);
        return child;
    }

    private AudioClip LoadClip(string path, string clipName)
    {
        var clip = Resources.Load<AudioClip>(path + clipName);
        if (clip == null)
            Logger.Warning("Audio clip not found: " + clipName);
        return clip;
    }

    /// <summary>
    /// Answers the clip length (the delay not included) even when sounds are off, so callers can
    /// time steps the same way; 0 if the clip is missing.
    /// </summary>
    public float Play(string clipName, float delay = 0f, float volume = 1f, bool loop = false)
    {
        var clip = LoadClip(SOUNDS_PATH, clipName);
        if (clip == null)
            return 0f;

        if (GameSettings.IsSoundsEnabled())
        {
            // A source that is not playing is reused; if every source is busy, the pool grows by
            // one.
            var source = GetFreeSoundSource();
            source.clip = clip;
            source.volume = volume * GameSettings.GetSoundsVol();
            source.loop = loop;
            source.PlayDelayed(delay);
        }

        return clip.length;
    }

    public float PlayIfNotPlaying(string clipName, float delay = 0f, float volume = 1f, bool loop = false)
    {
        var playing = FindSoundSource(clipName);
        if (playing != null)
            return playing.clip.length - playing.time;
        return Play(clipName, delay, volume, loop);
    }

    /// <summary>Plays a voice line after the delay and answers its length; it cuts the line being said unless interrupt is false.</summary>
    public float PlaySpeech(string clipName, float delay = 0f, bool interrupt = true)
    {
        var clip = LoadClip(SPEECH_PATH, clipName);
        if (clip == null)
            return 0f;

        if (GameSettings.IsSoundsEnabled())
        {
            // With interrupt false and a line already being said, the new line plays on a sound
            // source, so both are heard.
            var source = interrupt || !_speech.isPlaying ? _speech : GetFreeSoundSource();
            // A pending fade is killed so it cannot quiet or stop the new line; volume is then set
            // afresh.
            source.DOKill();
            source.clip = clip;
            source.loop = false;
            source.volume = GameSettings.GetSoundsVol();
            source.PlayDelayed(delay);
        }

        return clip.length;
    }

    public float PlaySpeechIfNotPlaying(string clipName)
    {
        if (_speech.isPlaying && _speech.clip.name == clipName)
            return _speech.clip.length - _speech.time;
        return PlaySpeech(clipName);
    }

    public void PlayMusic(AudioClip clip)
    {
        if (clip == null)
            return;

        _music.clip = clip;
        if (GameSettings.IsMusicEnabled())
        {
            // The clip is kept even when music is off; it starts only when music is enabled.
            _music.volume = PrototypeHelpers.MusicVolume();
            _music.Play();
        }
    }

    public void StopMusic()
    {
        _music.Stop();
    }

    public void StopSpeech(float fade = 0f)
    {
        StopSource(_speech, fade);
    }

    /// <summary>Stops the sounds of that name; with a fade they go quiet over that many seconds first.</summary>
    public void Stop(string clipName, float fade = 0f)
    {
        foreach (var source in _sounds)
        {
            if (source.clip != null && source.clip.name == clipName)
                StopSource(source, fade);
        }

        if (_speech.clip != null && _speech.clip.name == clipName)
            StopSource(_speech, fade);
    }

    /// <summary>Stops every sound and the speech; the music goes on.</summary>
    public void Stop(float fade = 0f)
    {
        foreach (var source in _sounds)
            StopSource(source, fade);
        StopSource(_speech, fade);
    }

    private void StopSource(AudioSource source, float fade)
    {
        if (!source.isPlaying)
            return;
        if (fade <= 0f)
        {
            source.Stop();
            return;
        }

        // The source stops after the fade only if it still holds the same clip, so a clip started
        // there during the fade keeps playing.
        var clip = source.clip;
        source.DOFade(0f, fade).OnComplete(() =>
        {
            if (source.clip == clip)
                source.Stop();
        });
    }

    public bool IsMusicPlaying()
    {
        return _music.isPlaying;
    }

    public bool IsSpeechPlaying()
    {
        return _speech.isPlaying;
    }

    public bool IsSoundPlaying()
    {
        return _sounds.Exists(source => source.isPlaying);
    }

    /// <summary>The music's current output level (linear amplitude, 0..1).</summary>
    public float GetCurrentMusicLinear()
    {
        if (!_music.isPlaying)
            return 0f;

        _music.GetOutputData(_outputSamples, 0);
        float sum = 0f;
        foreach (var sample in _outputSamples)
            sum += sample * sample;
        // Root mean square of 256 output samples. Example: every sample at ±0.5 gives 0.5.
        return Mathf.Clamp01(Mathf.Sqrt(sum / _outputSamples.Length));
    }

    private AudioSource FindSoundSource(string clipName)
    {
        return _sounds.Find(source => source.isPlaying && source.clip != null && source.clip.name == clipName);
    }

    private AudioSource GetFreeSoundSource()
    {
        var free = _sounds.Find(source => !source.isPlaying);
        if (free == null)
        {
            free = _soundsHolder.AddComponent<AudioSource>();
            _sounds.Add(free);
        }

        return free;
    }
}
