/*
 * Plays a fixed list of ten music clips in rotation, limited to clips that are active and not held
 * back as paid. The lazily created Instance loads the clips, marks all ten active and the last
 * three paid, and hooks scene changes. After that, each play, whether chosen or automatic,
 * schedules PlayNextAvailableSong after _musicSwitchDelay seconds, so the track advances about
 * once a minute. Track changes are announced through OnMusicChangedEvent, and AudioPlayer does the
 * actual playback.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using OBTAVEL_Prototype;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    public delegate void OnMusicChanged(string audioClipName);

    public event OnMusicChanged OnMusicChangedEvent;

    private List<AudioClip> _songs;
    private List<AudioClip> _activeClips;
    private List<AudioClip> _paidClips;
    private Tween           _musicPlayTween;

    private int _defaultAudioIndexToPlay = 0;
    
    private int                 _indexCurrentMusic;

    
    
    bool musicControlEnabled => true;
    public int currentPlayingIndex => _indexCurrentMusic;
    
    static AudioManager _instance;
    
    private AudioManager()
    {
    }
    
    private void Awake()
    {
        // AddComponent in the Instance getter runs Awake before _instance is assigned, so the
        // first manager takes the else branch and survives scene loads; only a second, separately
        // created manager is destroyed.
        if (_instance && _instance != this)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }


    private float _musicSwitchDelay = 60;
    /// <summary>
    /// With no active clips the music stops; a playing track that has been deactivated is replaced
    /// by the next available one; silent playback is restarted.
    /// </summary>
    private void OnActiveSceneChanged(Scenes scene)
    {
        if (_activeClips.Count == 0)
        {
            AudioPlayer.Instance.StopMusic();
            return;
        }

        if (AudioPlayer.Instance.IsMusicPlaying())
        {
            if (!_activeClips.Contains(_songs[_indexCurrentMusic]))
                PlayNextAvailableSong();
        }
        else
        {
            PlayAvailableMusic();
        }
    }

    public bool PlayChosenSong(int chosenIndex)
    {
        if (chosenIndex >= _songs.Count)
        {
            Logger.Error("Out of songs range");
            return false;
        }

        // Choosing the track that is already playing returns false and leaves the current timer
        // running.
        if (chosenIndex == _indexCurrentMusic && AudioPlayer.Instance.IsMusicPlaying())
        {
            return false;
        }
        
        // The old rotation timer is killed before a new one is scheduled, so only one delayed
        // switch is pending.
        if (_musicPlayTween != null && _musicPlayTween.IsPlaying())
            _musicPlayTween.Kill();

        PlayGivenClipIndex(chosenIndex);
        _musicPlayTween = DOVirtual.DelayedCall(_musicSwitchDelay, () => PlayNextAvailableSong());
        return true;
    }

    public void PlayAvailableMusic()
    {
        if (!AudioPlayer.Instance.IsMusicPlaying())
        {
            // Resumes the current track if it is still active, else moves on to the next available
            // one.
            if (IsActiveClip(_songs[_indexCurrentMusic]))
                PlayChosenSong(_indexCurrentMusic);
            else
                PlayNextAvailableSong();
        }
    }

    public List<AudioClip> GetMusicList()
    {
        // A copy is returned, so callers can add or remove entries without changing the rotation;
        // the clips themselves are shared.
        List<AudioClip> musicList = new List<AudioClip>();
        musicList.AddRange(_songs);
        
        return musicList;
    }
    
    public bool IsActiveClip(AudioClip audioClip)
    {
        return _activeClips.Contains(audioClip);
    }

    public bool IsActiveClip(string audioClipName)
    {
        for (int i = 0; i < _activeClips.Count; i++)
        {
            if (_activeClips[i].name == audioClipName)
                return true;
        }
        
        return false;
    }

    public bool ActivateClip(AudioClip audioClip)
    {
        // A clip that is not purchased starts a BillingManager purchase instead and is not
        // activated.
        if (!IsClipPurchased(audioClip))
        {
            BillingManager.Instance.Purchase(BillingManager.Products.SKU_ADMOB);
            
            return false;
        }

        if(!_songs.Contains(audioClip))
            return false;
        
        // There is no duplicate check: activating an already active clip adds a second entry, and
        // one DeactivateClip call removes only one of them.
        _activeClips.Add(audioClip);
        return true;
    }
    
    public bool ActivateClip(string audioClipName)
    {
        if (!IsClipPurchased(audioClipName))
        {
            BillingManager.Instance.Purchase(BillingManager.Products.SKU_ADMOB);
            
            return false;
        }

        for (int i = 0, iEnd = _songs.Count; i < iEnd; i++)
        {
            if (_songs[i].name == audioClipName)
            {
                _activeClips.Add(_songs[i]);
                return true;
            }
        }
        
        return false;
    }

    public bool DeactivateClip(AudioClip audioClip)
    {
        return _activeClips.Remove(audioClip);
    }
    
    public bool DeactivateClip(string audioClipName)
    {
        for (int i = 0; i < _activeClips.Count; i++)
        {
            if (_activeClips[i].name == audioClipName)
            {
                _activeClips.RemoveAt(i);
                return true;
            }
        }
        
        return false;
    }

    public bool IsClipPurchased(string audioClipName)
    {
        if (PrototypeHelpers.AdsEnabled())
        {
            // Scans _paidClips from the end; a name match means the clip is still locked. With ads
            // disabled every clip counts as purchased.
            for (int i = _paidClips.Count, iEnd = 0; i > iEnd; i--)
            {
                if (_paidClips[i - 1].name == audioClipName)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool IsClipPurchased(AudioClip audioClip)
    {
        if (PrototypeHelpers.AdsEnabled())
            return !_paidClips.Contains(audioClip);
        else
            return true;
    }

    private void PlayNextAvailableSong()
    {
        if (_musicPlayTween != null && _musicPlayTween.IsPlaying())
            _musicPlayTween.Kill();
        
        // Rescheduling itself first keeps the rotation going even when no song is found.
        _musicPlayTween = DOVirtual.DelayedCall(_musicSwitchDelay, () => PlayNextAvailableSong());

        if(!musicControlEnabled)
            return;

        var closestAvailableSong = GetClosestAvailableSong();

        if (closestAvailableSong != null) 
            PlayGivenClipIndex(closestAvailableSong.Value);

        // This also fires when no available song was found, naming the unchanged current track;
        // after a successful switch PlayGivenClipIndex has already fired it once.
        if (OnMusicChangedEvent != null) 
            OnMusicChangedEvent.Invoke(_songs[_indexCurrentMusic].name);
    }

    private void PlayGivenClipIndex(int chosenIndex)
    {
        _indexCurrentMusic = chosenIndex;
            
        AudioPlayer.Instance.PlayMusic(_songs[_indexCurrentMusic]);
            
        if (OnMusicChangedEvent != null) 
            OnMusicChangedEvent.Invoke(_songs[_indexCurrentMusic].name);
    }

    /// <summary>
    /// Searches forward from the track after the current one, wrapping with modulo and checking
    /// each index once, for a clip that is active and not in _paidClips. The paid list applies here
    /// whether or not ads are enabled. Example: with paid indexes 7 to 9 and current index 6, it
    /// checks 7, 8 and 9, then returns 0. Returns null when no clip qualifies.
    /// </summary>
    private int? GetClosestAvailableSong()
    {
        int currentChecking = _indexCurrentMusic + 1;
        currentChecking %= _songs.Count;
        for(int i = 0; i < _songs.Count; i++)
        {
            var song = _songs[currentChecking];

            if (_activeClips.Contains(song) && !_paidClips.Contains(song))
            {
                return currentChecking;
            }
            
            currentChecking++;
            currentChecking %= _songs.Count;
        }
        return null;
    }

    public static AudioManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = Instantiate(new GameObject()).AddComponent<AudioManager>();
                _instance.name = "AudioManager";
                _instance._songs = new List<AudioClip>();
                _instance._activeClips = new List<AudioClip>();
                _instance._paidClips = new List<AudioClip>();
                
                // The handler ignores its arguments and parses the active scene's name, which
                // throws for scenes missing from Scenes.
                SceneManager.activeSceneChanged += (a, b) =>
                {
                    _instance.OnActiveSceneChanged((Scenes) System.Enum.Parse(typeof(Scenes), SceneManager.GetActiveScene().name.ToString()));
                }; 
                
                for (int i = 0; i < 10; i++)
                {
                    _instance._songs.Add(Resources.Load<AudioClip>($"Sounds/NonLanguage/Loop {i + 1} song"));
                }

                for (int i = 0; i < 10; i++)
                {
                    _instance._activeClips.Add(_instance._songs[i]);
                }

                // Indexes 7 to 9 become paid, leaving 0 to 6 free.
                for (int i = 7; i < _instance._songs.Count; i++)
                {
                    _instance._paidClips.Add(_instance._songs[i]);
                }
                
                _instance._indexCurrentMusic = _instance._defaultAudioIndexToPlay;
            }

            
            return _instance;
        }
    }

}
