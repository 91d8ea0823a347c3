/*
 * Runs the main menu: it starts the music, wires the two age buttons and the jukebox button,
 * repeats a random helper phrase, and plays a tap animation when the tab collider is clicked.
 * Choosing an age stores it through AgeController and switches to LevelSelection.
 */
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using OBTAVEL_Prototype;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuSceneController : BaseSceneController
{
    [SerializeField] private Button               _jukeboxButton;
    [SerializeField] private Button               _twoPlusButton;
    [SerializeField] private Button               _fivePlusButton;
    [SerializeField] private Animator             _tabAnimator;

    private RandomList<string> phrases = new RandomList<string>(new List<string>()
    {
        "hp-1",
        "hp-2",
        "hp-3"
    });

    
    private Tween _speechDelayer;
    private float _minHelperDelay = 15.0f;
    private float _maxHelperDelay = 25.0f; 
    
    private void Awake()
    {
        AudioManager.Instance.PlayAvailableMusic();
        
        SetButtonsActiveState(true);

        _twoPlusButton.onClick.AddListener(OnClickTwoPlus);
        _fivePlusButton.onClick.AddListener(OnClickFivePlus);
        _jukeboxButton.onClick.AddListener(OnClickJukebox);

        SayHi();
    }

    private void SayHi()
    {
        // Each call schedules the next, so a phrase plays every 15 to 25 seconds until OnDestroy
        // kills the pending tween. The false argument lets the delay follow Time.timeScale.
        _speechDelayer = DOVirtual.DelayedCall(Random.Range(_minHelperDelay, _maxHelperDelay), () =>
        {
            AudioPlayer.Instance.PlaySpeech(phrases.Get());
            SayHi();
        }, false);
        
    }
    
    private void OnDestroy()
    {
        _speechDelayer.KillIfPlaying();
    }
    protected override void SUpdate()
    {
        if(mouseDown)
        {
            // Tests only the 2D collider at the mouse's world position, so the tab needs a
            // Collider2D on the animator's own transform.
            Collider2D hitObj = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (hitObj != null && hitObj.transform == _tabAnimator.transform)
            {
                OnClickTab();
            }
        }
    }

    private void SetButtonsActiveState(bool state)
    {
        _twoPlusButton.interactable = state;
        _fivePlusButton.interactable = state;
    }

    private void OnClickTab()
    {
        // Restarts the tap clip from its first frame, even in the middle of the animation.
        _tabAnimator.Play("tap",0, 0f);
        AudioPlayer.Instance.Play("vubor nyjnux predmetov");
    }
    
    private void OnClickAge(Age age, Button button)
    {
        // Both age buttons are disabled first, so a second tap during the scene switch cannot
        // choose another age. MainMenu is an overridden scene in AgeController, so SetAge logs its
        // warning here while still saving the age.
        SetButtonsActiveState(false);

        AudioPlayer.Instance.Play("knopka");
        AgeController.SetAge(age);
        button.transform.DOPunchScale(Vector3.one * 0.1f, 2, 10, 1);
        SceneLoader.Instance.SwitchToScene(Scenes.LevelSelection);
    }
    private void OnClickTwoPlus()
    {
        OnClickAge(Age.AGE_TWO_PLUS, _twoPlusButton);
    }

    private void OnClickFivePlus()
    {
        OnClickAge(Age.AGE_FIVE_PLUS, _fivePlusButton);
    }

    private void OnClickJukebox()
    {
        _jukeboxButton.transform.DOPunchScale(Vector3.one * 0.1f, 2, 10, 1);
        SceneLoader.Instance.SwitchToScene(Scenes.Jukebox);
    }
}
