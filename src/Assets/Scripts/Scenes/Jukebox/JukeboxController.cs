/*
 * Runs the room view of the jukebox. Four decorations bounce with a click sound when pressed, and
 * the two flowers also fire their particles. Each frame, two lighting sprites fade toward alphas
 * taken from GetCurrentMusicLinear. A tap on the collider named "Jukebox" zooms the camera in and
 * makes the scroll interactive, and a second tap zooms out and turns the scroll off. The state
 * flips only when the 2-second zoom ends, and the tapped collider stays disabled until then.
 */
using Extensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class JukeboxController : BaseSceneController 
{
    [SerializeField]
    private JukeboxScroll _scroll;

    private JukeboxState _sceneState;

    private float _dragDistance;

    private bool _jukeboxSliderTouched;

    [SerializeField]
    private EffectHandler _pictureEffect;

    [SerializeField]
    private EffectHandler _signboardEffect;

    [SerializeField]
    private EffectHandler _leftFlowerEffect;

    [SerializeField]
    private EffectHandler _rightFlowerEffect;

    [SerializeField]
    private SpriteRenderer _jukeboxLightingOut;

    [SerializeField]
    private SpriteRenderer _jukeboxLightingOn;

    //Взаимодействие
    //1
    private void Awake()
    {
        // Awake only wires the press listeners; Start then sets the initial state and turns the
        // scroll off.
        _pictureEffect.mousePress.AddListener(OnPicturePressed);
        _signboardEffect.mousePress.AddListener(OnSignboardPressed);
        _leftFlowerEffect.mousePress.AddListener(OnLeftFlowerPressed);
        _rightFlowerEffect.mousePress.AddListener(OnRightFlowerPressed);
    }

    /// <summary>
    /// A press restarts the bounce only when the animator is not in "bounce" or is past 20% of it:
    /// a press at normalizedTime 0.1 is ignored, while one at 0.3 restarts from 0. This keeps rapid
    /// presses from pinning the animation at its first frame.
    /// </summary>
    private void OnPicturePressed()
    {
        var animator            = _pictureEffect.GetComponent<Animator>();
        var animatorStateInfo   = animator.GetCurrentAnimatorStateInfo(0);
        if (!animatorStateInfo.IsName("bounce") || (animatorStateInfo.IsName("bounce") && animatorStateInfo.normalizedTime > 0.2f))
        {
            AudioPlayer.Instance.Play("knopka");
            animator.Play("bounce", 0, 0);
        }
    }

    private void OnSignboardPressed()
    {
        var animator            = _signboardEffect.GetComponent<Animator>();
        var animatorStateInfo   = animator.GetCurrentAnimatorStateInfo(0);
        if (!animatorStateInfo.IsName("bounce") || (animatorStateInfo.IsName("bounce") && animatorStateInfo.normalizedTime > 0.2f))
        {
            AudioPlayer.Instance.Play("knopka");
            animator.Play("bounce", 0, 0);
        }
    }

    private void OnLeftFlowerPressed()
    {
        var animator            = _leftFlowerEffect.GetComponent<Animator>();
        var animatorStateInfo   = animator.GetCurrentAnimatorStateInfo(0);
        if (!animatorStateInfo.IsName("bounce") || (animatorStateInfo.IsName("bounce") && animatorStateInfo.normalizedTime > 0.2f))
        {
            AudioPlayer.Instance.Play("knopka");
            animator.Play("bounce", 0, 0);
            // Every particle system under the "Image_Tree" child plays together with the bounce.
            var upTransform = animator.transform.Find("Image_Tree");
            foreach (var particleSystem in upTransform.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.Play();
            }
        }
    }

    private void OnRightFlowerPressed()
    {
        var animator            = _rightFlowerEffect.GetComponent<Animator>();
        var animatorStateInfo   = animator.GetCurrentAnimatorStateInfo(0);
        if (!animatorStateInfo.IsName("bounce") || (animatorStateInfo.IsName("bounce") && animatorStateInfo.normalizedTime > 0.2f))
        {
            AudioPlayer.Instance.Play("knopka");
            animator.Play("bounce", 0, 0);
            var upTransform = animator.transform.Find("Image_Tree");
            foreach (var particleSystem in upTransform.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.Play();
            }   
        }
    }

    //2
    private void Start()
    {
        _sceneState         = JukeboxState.STATE_OUT;
        _scroll.interactible = false;
    }

    //3
    protected override void SUpdate()
    {
        float parameter = AudioPlayer.Instance.GetCurrentMusicLinear();
        float contrastThreshold = 0.6f;
        float parameterLinear = parameter / 1f;
        // Adds a 0.6 base to the music level: at level 0.4 this gives 1.0, so the first sprite
        // aims at 1.0 / 2.5 = 0.4 and the second aims at 1.0.
        float parameterCurrent = contrastThreshold + parameter;

        var col = _jukeboxLightingOut.color;
        // A Lerp with t 0.7 each frame closes 70% of the gap, which smooths sudden jumps; alpha
        // 0.1 heading for 0.4 becomes 0.1 + 0.7 × 0.3 = 0.31.
        col.a = Mathf.Lerp(col.a, parameterCurrent/2.5f, 0.7f);
        _jukeboxLightingOut.color = col;

        var col2 = _jukeboxLightingOn.color;
        col2.a = Mathf.Lerp(col2.a, parameterCurrent, 0.7f);
        _jukeboxLightingOn.color = col2;
        
        var touchedCollider  = TouchedColliderWorld();
        switch (_sceneState)
        {
            case JukeboxState.STATE_OUT:
            {
                // Only the collider named "Jukebox" triggers the zoom; taps on anything else are
                // ignored in both states.
                if (mouseDown && touchedCollider && touchedCollider.name == "Jukebox")
                {
                    touchedCollider.enabled = false;
                    _scroll.interactible = true;
                    Camera.main.DOOrthoSize(3.0f, 2.0f).OnComplete( () =>
                    {
                        touchedCollider.enabled = true;
                        _sceneState = JukeboxState.STATE_CHOOSING_MUSIC;
                    });
                }
                break;
            }
            case JukeboxState.STATE_CHOOSING_MUSIC:
            {
                if (mouseDown && touchedCollider && touchedCollider.name == "Jukebox")
                {
                    touchedCollider.enabled = false;
                    // The scroll is turned off as the zoom-out begins, just as it was turned on as
                    // the zoom-in began.
                    _scroll.interactible = false;
                    Camera.main.DOOrthoSize(7.84f, 2.0f).OnComplete( () =>
                    {
                        touchedCollider.enabled = true;
                        _sceneState = JukeboxState.STATE_OUT;
                    });
                }
                break;
            }
        }
    }
}
