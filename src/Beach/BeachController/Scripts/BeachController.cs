/*
 * Sets up the beach feeding scene on top of the generic feeding controller. When the base Awake
 * calls LoadInfo, the three animal animators start sitting idle, two speech clips are queued and
 * one pool per drink and fruit type is registered in availableFood. Each frame the base update
 * calls FUpdate, which passes any tapped collider to the icebox.
 */
using UnityEngine;
using DG.Tweening;
using Extensions;

public class BeachController : BaseFeedingController<BeachFood>
{    
    [SerializeField]
    private BeachIcebox _icebox;

    [SerializeField]
    private Animator _leoPapaAnimator;

    [SerializeField]
    private Animator _jiraffeDadAnimator;

    [SerializeField]
    private Animator _jiraffeMomAnimator;

    [SerializeField]
    private Transform drinkGreen;

    [SerializeField]
    private Transform drinkOrange;

    [SerializeField]
    private Transform drinkYellow;

    [SerializeField]
    private Transform drinkRed;

    [SerializeField]
    private Transform fruitDarkblue;

    [SerializeField]
    private Transform fruitOrange;

    [SerializeField]
    private Transform fruitGreen;

    [SerializeField]
    private Transform fruitPink;

    [SerializeField]
    private Transform fruitBrown;

    [SerializeField]
    private Transform fruitStrange;    

    protected override void LoadInfo()
    {
        // Starting the same clip at normalized times 0.3, 0.6 and 0.9 keeps the three animals out
        // of step with each other.
        _jiraffeDadAnimator.Play("idle_sit", 0, 0.3f);
        _jiraffeMomAnimator.Play("idle_sit",0, 0.6f);
        _leoPapaAnimator.Play("idle_sit", 0, 0.9f);

        // Both delayed calls go on DestroyableTweens so the base time-over handler kills them. The
        // inner delay is the value PlaySpeech returns for the first clip, which is the wait before
        // the second clip starts.
        DestroyableTweens.Push(DOVirtual.DelayedCall(1, delegate {
            DestroyableTweens.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-32"), delegate {
                AudioPlayer.Instance.PlaySpeech("hp-33");
            }));
        }));

        // The base Awake creates availableFood just before calling LoadInfo. Each key's ToString
        // is compared with the tapped object's name, so the food objects must carry the enum
        // names. Dictionary.Add throws if a key is added twice.
        availableFood.Add(BeachFood.FOOD_DRINK_GREEN, new TransformPool(drinkGreen, 6, true));
        availableFood.Add(BeachFood.FOOD_DRINK_ORANGE, new TransformPool(drinkOrange, 6, true));
        availableFood.Add(BeachFood.FOOD_DRINK_RED, new TransformPool(drinkRed, 6, true));
        availableFood.Add(BeachFood.FOOD_DRINK_YELLOW, new TransformPool(drinkYellow, 6, true));
        availableFood.Add(BeachFood.FOOD_FRUIT_BROWN, new TransformPool(fruitBrown, 6, true));
        availableFood.Add(BeachFood.FOOD_FRUIT_DARKBLUE, new TransformPool(fruitDarkblue, 6, true));
        availableFood.Add(BeachFood.FOOD_FRUIT_GREEN, new TransformPool(fruitGreen, 6, true));
        availableFood.Add(BeachFood.FOOD_FRUIT_ORANGE, new TransformPool(fruitOrange, 6, true));
        availableFood.Add(BeachFood.FOOD_FRUIT_PINK, new TransformPool(fruitPink, 6, true));
        availableFood.Add(BeachFood.FOOD_FRUIT_STRANGE, new TransformPool(fruitStrange, 6, true));
    }

    protected override void FUpdate()
    {
        if (mouseDown)
        {
            var touchedCollider = TouchedColliderWorld();
            if (touchedCollider)
                _icebox.TapDoor(touchedCollider);
        }
    }
}
