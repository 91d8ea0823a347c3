/*
 * Drives the close-up of the jukebox. A row of song buttons swaps between on and off sprites so
 * that only one is lit, and the lit button follows the song the audio manager is playing. Awake
 * builds one ToggableButton per child of Buttons/ButtonsItself, subscribes each button to a
 * handler that turns the others off, and lights the button for the current song. SUpdate runs a
 * two-state machine: a tap on the jukebox or on a button zooms the camera in, and while choosing,
 * a tap on a button requests that song and a tap on the jukebox zooms back out. Song changes made
 * elsewhere arrive through OnMusicChangedEvent and force the matching button on, and OnDestroy
 * removes these subscriptions and kills the stored scene tweens.
 */
using System.Collections.Generic;
using Extensions;
using DG.Tweening;
using UnityEngine;

public class JukeboxButtonsController : BaseSceneController 
{
    /// <summary>
    /// Holds one renderer with its two sprites, so a single bool decides which sprite the renderer
    /// shows.
    /// </summary>
    private class SwitchableSprite
    {
        public SwitchableSprite(SpriteRenderer spriteRenderer, Sprite spriteOn, Sprite spriteOff)
        {
            this.spriteRenderer = spriteRenderer;
            this.spriteOn       = spriteOn;
            this.spriteOff      = spriteOff;
        }

        public SpriteRenderer   spriteRenderer  { get; private set; }
        public Sprite           spriteOn        { get; private set; }
        public Sprite           spriteOff       { get; private set; }

        public Sprite GetSpriteByState(bool active)
        {
            return active ? spriteOn : spriteOff;
        }

        public void Toggle(bool active)
        {
            spriteRenderer.sprite = GetSpriteByState(active);
        }
    }

    /// <summary>
    /// Couples a background sprite and an image sprite with the collider used to find this button
    /// from a touch. Toggle sets isActive first, then both sprites, then raises OnToggled, so
    /// handlers already see the new state. The constructor calls Toggle(false) before anything can
    /// subscribe, so each button starts on its off sprites without notifying the controller.
    /// </summary>
    private class ToggableButton
    {
        public delegate void OnButtonEvent(ToggableButton button);

        public ToggableButton(SpriteRenderer buttonBackgroundSpriteRenderer, SpriteRenderer buttonImageSpriteRenderer, Collider2D collider2d, Sprite buttonBackgroundOn, Sprite buttonBackgroundOff, Sprite buttonImageOn, Sprite buttonImageOff)
        {
            buttonBackground    = new SwitchableSprite(buttonBackgroundSpriteRenderer, buttonBackgroundOn, buttonBackgroundOff);
            buttonImage         = new SwitchableSprite(buttonImageSpriteRenderer, buttonImageOn, buttonImageOff);
            this.collider2d     = collider2d;
            Toggle(false);
        }

        public event OnButtonEvent OnToggled;
        public bool isActive { get; private set; }

        public SwitchableSprite buttonBackground    { get; private set; }
        public SwitchableSprite buttonImage         { get; private set; }
        public Collider2D       collider2d          { get; private set; }

        public void Toggle(bool pressed)
        {
            isActive = pressed;

            buttonBackground.Toggle(pressed);
            buttonImage.Toggle(pressed);

            // OnToggled fires for both on and off, so listeners must check isActive themselves.
            if (OnToggled != null) OnToggled(this);
        }
    }

    private List<Tween> _sceneTweens = new List<Tween>();

    private JukeboxState _sceneState;

    [SerializeField]
    private List<Sprite> _activeButtonImages;
    [SerializeField]
    private List<Sprite> _inactiveButtonImages;
    [SerializeField]
    private Sprite _activeButtonBackground;
    [SerializeField]
    private Sprite _inactiveButtonBackground;

    private Animator _mechanism;

    private List<ToggableButton> _buttons = new List<ToggableButton>();

    /// <summary>
    /// Earliest Time.time at which a tap may request another song; it is set after each disc
    /// change.
    /// </summary>
    private float _nextToggleTime;

    /// <summary>
    /// The button's sibling index picks its images, so the children of ButtonsItself must be in the
    /// same order as _activeButtonImages and _inactiveButtonImages, and an index past the end of
    /// either list throws. Each child also needs a "Status" child with a SpriteRenderer.
    /// </summary>
    private ToggableButton LoadButton(Transform button)
    {
        var buttonBackground    = button.GetComponent<SpriteRenderer>();
        var buttonImage         = button.Find("Status").GetComponent<SpriteRenderer>();
        var index               = button.GetSiblingIndex();
        Sprite activeImage      = _activeButtonImages[index];
        Sprite inactiveImage    = _inactiveButtonImages[index];

        var collider = button.GetComponent<Collider2D>();

        return new ToggableButton(buttonBackground, buttonImage, collider, _activeButtonBackground, _inactiveButtonBackground, activeImage, inactiveImage);
    }

    private void LoadButtons()
    {
        var buttonsRoot = transform.Find("Buttons/ButtonsItself");

        foreach (Transform button in buttonsRoot)
        {
            _buttons.Add(LoadButton(button));
        }

        // Handlers are attached only after every button exists, because the handler walks the
        // whole _buttons list.
        foreach (var toggableButton in _buttons)
        {
            toggableButton.OnToggled += OnToggleHandler;
        }
    }

    /// <summary>
    /// Only a switch-on does anything here: every other button is turned off, which keeps one
    /// button lit. Those Toggle(false) calls come back into this handler, but with isActive false
    /// they return at once.
    /// </summary>
    private void OnToggleHandler(ToggableButton button)
    {
        if (button.isActive)
        {
            foreach (var toggableButton in _buttons)
            {
                if (toggableButton != button)
                {
                    toggableButton.Toggle(false);
                }
            }
        }
    }

    /// <summary>
    /// Compares colliders by reference and returns null when the touched collider is not a song
    /// button, for example the jukebox's own collider.
    /// </summary>
    private ToggableButton GetTouchedButton(Collider2D touchedCollider)
    {
        foreach (var toggableButton in _buttons)
        {
            if (toggableButton.collider2d == touchedCollider)
            {
                return toggableButton;
            }
        }
        return null;
    }

    //1
    private void Awake()
    {
        _sceneState = JukeboxState.STATE_OUT;
        _mechanism  = transform.Find("Mechanism").GetComponent<Animator>();
        LoadButtons();
        // Must run after LoadButtons; it treats currentPlayingIndex as an index into _buttons, so
        // songs and buttons share one order.
        _buttons[AudioManager.Instance.currentPlayingIndex].Toggle(true);
        AudioManager.Instance.OnMusicChangedEvent += OnMusicChangedHandler;
    }

    //2
    private void Start()
    {
        // The value returned by the first PlaySpeech call is the delay before "hp-12" plays. The
        // tween is stored so OnDestroy can kill it if the scene closes early.
        _sceneTweens.Add(DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-11"), () =>
        {
         AudioPlayer.Instance.PlaySpeech("hp-12");   
        }, false));
    }

    /// <summary>
    /// An already lit button is ignored. For a tap (forced false), the song is requested only after
    /// the cooldown has passed, and because of short-circuiting PlayChosenSong is not even called
    /// during the cooldown; the button lights only if that call returns true. A change reported by
    /// AudioManager (forced true) skips both checks. On success it plays the click, restarts
    /// disc_change from frame 0 and layers the record sounds.
    /// </summary>
    private void ToggleChosenButton(ToggableButton button, bool forced)
    {
        if (!button.isActive && (forced || (Time.time >= _nextToggleTime && AudioManager.Instance.PlayChosenSong(button.collider2d.transform.GetSiblingIndex()))))
        {
            button.Toggle(true);
            AudioPlayer.Instance.Play("knopka");
            _mechanism.Play("disc_change", 0, 0);
            AudioPlayer.Instance.Play("plastinka", delay: 0f, volume: 0.1f);
            DOVirtual.DelayedCall(1f, () => {
                AudioPlayer.Instance.Play("plastinka", delay: 0f, volume: 0.1f);
                AudioPlayer.Instance.Play("Plastinka 2", delay: 0f, volume: 0.1f);
            });
            // Sets the cooldown: at Time.time 10 with a 2-second disc_change clip, taps are
            // refused until 12.
            _nextToggleTime = Time.time + _mechanism.GetCurrentClipLength("disc_change");
        }
    }

    //3
    private void OnDestroy()
    {
        foreach (var toggableButton in _buttons)
        {
            toggableButton.OnToggled -= OnToggleHandler;
        }
        foreach (var sceneTween in _sceneTweens)
        {
            sceneTween.KillIfPlaying(true);
        }
        AudioManager.Instance.OnMusicChangedEvent -= OnMusicChangedHandler;
    }

    /// <summary>
    /// Finds the song's position in the music list by name and forces on the button at the same
    /// index; the first match wins, and an unknown name changes nothing.
    /// </summary>
    private void OnMusicChangedHandler(string nextSongName)
    {
        var soundtrack = AudioManager.Instance.GetMusicList();
        int length = soundtrack.Count;
        for(int i = 0; i < length; i++)
        {
            if (soundtrack[i].name == nextSongName)
            {
                ToggleChosenButton(_buttons[i], true);
                break;
            }
        }
    }

    protected override void SUpdate()
    {
        var touchedCollider  = TouchedColliderWorld();
        switch (_sceneState)
        {
            case JukeboxState.STATE_OUT:
            {
                if (mouseDown && touchedCollider)
                {
                    AudioPlayer.Instance.Play("vubor nyjnux predmetov", 0f, 0.05f);
                    var button = GetTouchedButton(touchedCollider);
                    // The selection sound plays for any collider hit, but only the jukebox's own
                    // collider or a song button starts the zoom-in.
                    if (touchedCollider == GetComponent<Collider2D>() || button != null)
                    {
                        // The tapped collider stays disabled during the 2-second move, and the
                        // state switches to choosing only when the zoom ends.
                        touchedCollider.enabled = false;
                        Camera.main.transform.DOMoveY(0.67f, 2.0f);
                        Camera.main.DOOrthoSize(3.0f, 2.0f).OnComplete( () =>
                        {
                            touchedCollider.enabled = true;
                            _sceneState = JukeboxState.STATE_CHOOSING_MUSIC;
                        });
                    }
                }
                break;
            }
            case JukeboxState.STATE_CHOOSING_MUSIC:
            {
                if (mouseDown && touchedCollider)
                {
                    ToggableButton button = GetTouchedButton(touchedCollider);
                    if (button != null)
                    {
                        ToggleChosenButton(button, false);
                    }

                    // Button taps and the jukebox tap are checked separately, and only a tap on
                    // this object's own collider zooms out.
                    if (touchedCollider == GetComponent<Collider2D>())
                    {
                        AudioPlayer.Instance.Play("knopka", 0f, 0.05f);
                        touchedCollider.enabled = false;
                        // Unlike zooming in, the state changes at once, so button taps stop
                        // counting as soon as the zoom-out starts.
                        _sceneState = JukeboxState.STATE_OUT;
                        Camera.main.transform.DOMoveY(0.98f, 2.0f);
                        Camera.main.DOOrthoSize(7.84f, 2.0f).OnComplete( () =>
                        {
                            touchedCollider.enabled = true;
                        });
                    }
                }
                break;
            }
        }
    }
}
