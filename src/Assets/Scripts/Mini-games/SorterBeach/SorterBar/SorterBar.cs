/*
 * Runs one customer's ice-cream order at the beach bar as a state machine with four picking steps:
 * wafer, ice cream ball, jam and decor. After those come handing the order over and resetting the
 * bar. The constructor finds the bar parts by child name, subscribes the state handler and enters
 * the wafer step. Each time State is assigned, OnStateChangedHandler runs at once and plays
 * speech, moves the camera and moves the customer for the new step. SorterBarUpdate is polled and
 * waits for a click on the correct part. It then chains tweens that move the stand and the seller
 * and show the part on the stand, and finally assigns the next State. Most delayed calls are
 * pushed onto the controller's destroyableTweens.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using OBTAVEL_Tutorials;
using UnityEngine;

public partial class SorterBar
{
    private SorterCustomer _customer;
    private BeachSorterController _controller;
    private Transform _bar;
    private Transform _seller;
    private Animator _sellerAnimator;
    private Transform _iceCreamMachine;
    private Transform _jamMachine;
    private Transform _decorMachine;
    private Transform _stand;
    private Transform _waferList;
    private Transform _customerHand;
    private Transform _iceCream;
    /// <summary>
    /// Filled from the customer's order. Index 0 names the wafer, 1 the ice cream ball, 2 the jam
    /// and 3 the decor, which is how the tutorial lookups below index it.
    /// </summary>
    private List<string> _customerOrder = new List<string>();
    /// <summary>
    /// The part the player most recently picked correctly. CheckTouchToNecessaryComponent sets it,
    /// and the animation callbacks of the current step read it later.
    /// </summary>
    private Transform _necessaryComponent;
    private BeachSorterBarState _state;
    private Tween _audio;
    /// <summary>
    /// Every tween in this list is killed in OnDestroy, and also in STATE_GIVE_ORDER once time is
    /// over.
    /// </summary>
    private List<Tween> _destroyableTweens = new List<Tween>();
    /// <summary>
    /// Seconds ShowFingerTutorial waits when it is given no delay.
    /// </summary>
    private float _helperDelayDuration = 4f;
    /// <summary>
    /// The pending delayed call that will create the finger tutorial. HideFingerTutorial kills it,
    /// so a tutorial scheduled earlier cannot appear after it is hidden.
    /// </summary>
    private Tween _helperDelayTween;
    private FingerTutorial _fingerTutorial;
    private event OnStateChanged OnStateChangedEvent;

    private delegate void OnStateChanged(BeachSorterBarState state);

    private BeachSorterBarState State
    {
        get { return _state; }

        set
        {
            _state = value;
            // The event is invoked without a null check, so the constructor must subscribe before
            // the first assignment. The handler runs synchronously, so a State assignment made
            // inside the handler is handled before this setter returns.
            OnStateChangedEvent(value);
        }
    }

    /// <summary>
    /// Construct class.
    /// </summary>
    /// <param name="customer">Customer.</param>
    /// <param name="bar">Bar.</param>
    public SorterBar(BeachSorterController controller, SorterCustomer customer, Transform bar, Transform seller)
    {
        // Must come before State is first set below; otherwise invoking the event would find no
        // subscriber.
        OnStateChangedEvent += OnStateChangedHandler;
        _controller = controller;
        _customer = customer;
        _bar = bar;
        _seller = seller;
        _sellerAnimator = _seller.GetComponent<Animator>();
        _stand = _bar.Find("Stand");
        _iceCream = _stand.Find("IceCream");
        // The ice cream is parented to this hand transform when the order is handed over.
        _customerHand = _customer.GetCustomerTransform().Find("character/Telo/Ruka_1/stuff_ctrlr");
        _iceCreamMachine = _bar.Find("IceCream_machine");
        _decorMachine = _bar.Find("Decor_machine");
        _jamMachine = _bar.Find("Jam_machine");
        _waferList = _bar.Find("List_wafers");
        // The wafer list is hidden here so that ShowComponent can fade it in from transparent.
        _waferList.gameObject.SetActive(false);
        _customerOrder = _customer.GetOrder();
        // After 7 s a looping tap hint (-1 loops) points at the wafer whose child name is the
        // first order entry.
        ShowFingerTutorial(new Tap(_waferList.Find(_customer.GetOrder()[0]), false).SetLoops(-1), null, 7f);
        // Entering the wafer step makes the handler play its two speech lines.
        State = BeachSorterBarState.STATE_CHOICE_WAFER;
        _customer.SetCustomerState(CustomerBeachState.NONE);
        ShowComponent(_waferList, 1f);
    }

    /// <summary>
    /// Hides the finger tutorial.
    /// </summary>
    public void HideFingerTutorial()
    {
        // Cancels a show that is still waiting, then hides any tutorial already on screen.
        _helperDelayTween.KillIfPlaying();

        if (_fingerTutorial != null)
        {
            _fingerTutorial.Hide();
        }
    }

    /// <summary>
    /// Shows the finger tutorial after delay.
    /// </summary>
    /// <param name="primitive">Primitive.</param>
    /// <param name="OnShowTutorial">On show tutorial.</param>
    /// <param name="delay">Delay.</param>
    public void ShowFingerTutorial(TutorialPrimitiveBase primitive, System.Action OnShowTutorial = null, float? delay = null)
    {
        // Hiding first means at most one tutorial is pending or shown. With delay null the wait is
        // _helperDelayDuration (4 s). The FingerTutorial is only created when the delay ends.
        HideFingerTutorial();
        _helperDelayTween = DOVirtual.DelayedCall(delay.HasValue ? delay.Value : _helperDelayDuration, () =>
            {
                _fingerTutorial = new FingerTutorial(primitive);
                _fingerTutorial.Play();
                if (OnShowTutorial != null)
                {
                    OnShowTutorial();
                }
            }, false);
    }

    /// <summary>
    /// Reacts only on the frame the primary button goes down. It returns a zero-length delayed call
    /// when the click is correct, and null in every other case.
    /// </summary>
    private Tween CheckTouchToNecessaryComponent(string typeComponent)
    {
        if (Input.GetMouseButtonDown(0))
        {
            var touchPosition = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Finds the 2D collider under the click point in world space. Disabled colliders are
            // not found, which is why each step switches its machine's colliders off once a pick
            // is made.
            var box = Physics2D.OverlapPoint(touchPosition);

            // The type match is a lowercase substring test, for example "wafer". The order check
            // on the next line uses the exact, case-sensitive name.
            if (box && box.name.ToLower().Contains(typeComponent))
            {
                if (_customerOrder.Contains(box.name))
                {
                    _necessaryComponent = box.transform;
                    AudioPlayer.Instance.Play("vubor nyjnux predmetov", 0.0f);
                    // An empty tween that finishes right away, so callers can hang the next step
                    // on its OnComplete.
                    var endDelayTween = DOVirtual.DelayedCall(0f, () => { }, false);
                    _controller.destroyableTweens.Push(endDelayTween);
                    return endDelayTween;
                }

                // The click hit a part of the right type that is not in the order. Random.Range
                // with int bounds excludes the upper bound, so one of the speech clips hp-47 to
                // hp-49 plays.
                int id = Random.Range(47, 50);
                AudioPlayer.Instance.PlaySpeech("hp-" + id);
            }
        }

        return null;
    }

    /// <summary>
    /// Sets the parent and its direct children to alpha 0, makes the parent active and fades all of
    /// them to opaque over duration. The parent must have a SpriteRenderer. The returned tween is
    /// the parent's fade.
    /// </summary>
    private Tween ShowComponent(Transform component, float duration)
    {
        var spriteRenderer = component.GetComponent<SpriteRenderer>();
        spriteRenderer.color = new Color(1, 1, 1, 0);
        component.gameObject.SetActive(true);

        for (int i = 0; i < component.childCount; i++)
        {
            var child = component.GetChild(i);
            var childSpriteRenderer = child.GetComponent<SpriteRenderer>();

            if (childSpriteRenderer)
            {
                childSpriteRenderer.color = new Color(1, 1, 1, 0);

                if (child.gameObject.activeSelf)
                {
                    child.gameObject.SetActive(true);
                }
            }
        }

        // The fades start in a second pass, after every child has been set transparent.
        for (int i = 0; i < component.childCount; i++)
        {
            var childSpriteRenderer = component.GetChild(i).GetComponent<SpriteRenderer>();

            if (childSpriteRenderer)
            {
                childSpriteRenderer.DOFade(1f, duration);
            }
        }

        return spriteRenderer.DOFade(1f, duration);
    }

    /// <summary>
    /// Kills every tween held in _destroyableTweens.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var destroyableTween in _destroyableTweens)
        {
            destroyableTween.KillIfPlaying();
        }
    }

    /// <summary>
    /// Fades the direct children and the parent to transparent with an InCubic ease. Only the
    /// parent's tween is returned so the caller can chain on it, and the object stays active.
    /// </summary>
    private Tween HideComponent(Transform component, float duration)
    {
        for (int i = 0; i < component.childCount; i++)
        {
            var spriteRenderer = component.GetChild(i).GetComponent<SpriteRenderer>();

            if (spriteRenderer)
            {
                spriteRenderer.DOFade(0f, duration).SetEase(Ease.InCubic);
            }
        }

        var parentSpriteRenderer = component.GetComponent<SpriteRenderer>();
        return parentSpriteRenderer.DOFade(0f, duration).SetEase(Ease.InCubic);
    }

    /// <summary>
    /// Moves along x at a constant speed. For example, from x = 0 to 6 at speed 4 the move takes
    /// 1.5 s.
    /// </summary>
    private Tween MoveObjectToPoint(Transform transformObject, float point, float speed)
    {
        var path = Mathf.Abs(transformObject.position.x - point);
        var time = path / speed;
        return transformObject.DOMoveX(point, time);
    }

    /// <summary>
    /// Turns the seller by flipping the sign of localScale.x, then walks it linearly to point. A
    /// seller with positive scale flips when moving left, and one with negative scale flips when
    /// moving right or not moving at all. When it arrives, the scale is forced positive if
    /// rightSide is true and negative otherwise.
    /// </summary>
    private Tween MoveSellerToPoint(float point, float speed, bool rightSide = false)
    {
        float path = point - _seller.position.x;

        if (_seller.localScale.x > 0f)
        {
            if (path < 0f)
            {
                path = -path;
                _seller.localScale = new Vector3(-_seller.localScale.x, _seller.localScale.y, 1f);
            }
        }
        else
        {
            if (path < 0f)
                path = -path;
            else
            {
                _seller.localScale = new Vector3(-_seller.localScale.x, _seller.localScale.y, 1f);
            }
        }

        var time = path / speed;

        // A new walk replaces any tween still running on the seller.
        if (DOTween.IsTweening(_seller))
        {
            DOTween.Kill(_seller);
        }

        _sellerAnimator.SetBool("move", true);
        _seller.DOMoveX(point, time).SetEase(Ease.Linear).OnComplete(() =>
        {
            if (rightSide)
            {
                if (_seller.localScale.x < 0f)
                {
                    _seller.localScale = new Vector3(-_seller.localScale.x, _seller.localScale.y, 1f);
                }
            }
            else
            {
                if (_seller.localScale.x > 0f)
                {
                    _seller.localScale = new Vector3(-_seller.localScale.x, _seller.localScale.y, 1f);
                }
            }

            _sellerAnimator.SetTrigger("idle");
            _sellerAnimator.SetBool("move", false);
        });
        // The returned call ends 5% after the walk, so chained steps begin after the seller stops.
        // For example, from x = 2 to -4 at speed 3 the walk takes 2 s and the returned tween 2.1
        // s.
        var endDelayTween = DOVirtual.DelayedCall((time*1.05f), () => { }, false);
        _controller.destroyableTweens.Push(endDelayTween);
        return endDelayTween;
    }

    /// <summary>
    /// Adds raiseDelta to the sorting order of this object and of all its descendants.
    /// STATE_GIVE_ORDER raises the ice cream by 5, and ReturnIceCreamToPool lowers it by 5.
    /// </summary>
    private void RaiseOrder(Transform objectTransform, int raiseDelta)
    {
        var childCount = objectTransform.childCount;
        if (childCount > 0)
        {
            for (int i = 0; i < childCount; i++)
            {
                RaiseOrder(objectTransform.GetChild(i), raiseDelta);
            }
        }

        var spriteRenderer = objectTransform.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + raiseDelta;
        }
    }

    /// <summary>
    /// Recursively disables every BoxCollider2D in the hierarchy. After that, clicks on the machine
    /// no longer match while its animation runs.
    /// </summary>
    private void SwitchOffColliderOnObject(Transform transformObject)
    {
        for (int i = 0; i < transformObject.childCount; i++)
        {
            SwitchOffColliderOnObject(transformObject.GetChild(i));
        }

        var boxCollider = transformObject.GetComponent<BoxCollider2D>();

        if (boxCollider)
        {
            boxCollider.enabled = false;
        }
    }

    /// <summary>
    /// Recursively re-enables the BoxCollider2D components. STATE_RESET_BAR uses this to make all
    /// four stations clickable again.
    /// </summary>
    private void EnableColliderOnObject(Transform transformObject)
    {
        for (int i = 0; i < transformObject.childCount; i++)
        {
            EnableColliderOnObject(transformObject.GetChild(i));
        }

        var boxCollider = transformObject.GetComponent<BoxCollider2D>();

        if (boxCollider)
        {
            boxCollider.enabled = true;
        }
    }

    /// <summary>
    /// Straight-line distance divided by speed. A 3-unit gap at speed 4 gives 0.75 s.
    /// </summary>
    private float GetMoveTime(Vector3 from, Vector3 to, float speed)
    {
        var path = Vector3.Distance(from, to);
        var time = path / speed;
        return time;
    }

    /// <summary>
    /// Returns the ice cream to the pool.
    /// </summary>
    public void ReturnIceCreamToPool()
    {
        // Reparenting puts the ice cream last among the stand's children. The next line then moves
        // it to the first sibling position.
        _iceCream.parent = _stand;
        _stand.GetChild(_stand.childCount - 1).SetAsFirstSibling();
        // Takes the position and rotation of the stand's second child.
        _iceCream.position = _stand.GetChild(1).position;
        _iceCream.rotation = _stand.GetChild(1).rotation;
        // Undoes the +5 sorting raise applied when the ice cream was handed to the customer.
        RaiseOrder(_iceCream, -5);

        // Deactivates any active grandchild of the ice cream, which clears the parts shown on it
        // for the next order.
        for (int i = 0; i < _iceCream.childCount; i++)
        {
            for (int j = 0; j < _iceCream.GetChild(i).childCount; j++)
            {
                if(_iceCream.GetChild(i).GetChild(j).gameObject.activeSelf)
                    _iceCream.GetChild(i).GetChild(j).gameObject.SetActive(false);
            }
        }
    }

    private void OnStateChangedHandler(BeachSorterBarState state)
    {
        switch (state)
        {
            case BeachSorterBarState.STATE_CHOICE_WAFER:
                // The value PlaySpeech returns, plus 0.3 s, is the delay before the follow-up line
                // plays.
                var f = DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-85", 0.0f) + 0.3f, () =>
                {
                    AudioPlayer.Instance.PlaySpeech("hp-86");
                }, false);

                _controller.destroyableTweens.Push(f);
                break;
            case BeachSorterBarState.STATE_CHOICE_ICE_CREAM:
                // Zooms in to orthographic size 5 and centres the camera 2.5 units left of the ice
                // cream machine.
                Camera.main.DOOrthoSize(5f, 1f).SetEase(Ease.OutSine);
                Camera.main.transform.DOMoveX(_iceCreamMachine.position.x - 2.5f, 1f).SetEase(Ease.OutSine);

                var e = DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-88"), () =>
                {
                    AudioPlayer.Instance.PlaySpeech("hp-89");
                }, false);

                _controller.destroyableTweens.Push(e);
                break;
            case BeachSorterBarState.STATE_CHOISE_JAM:
                // Sends the customer to 4 units left of the jam machine, and the camera follows to
                // 2.5 units left of it.
                _customer.MoveToPoint(_jamMachine.position.x - 4f, 4f);
                Camera.main.transform.DOMoveX(_jamMachine.position.x - 2.5f, 1.5f).SetEase(Ease.OutSine);

                var g = DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-90"), () =>
                {
                    AudioPlayer.Instance.PlaySpeech("hp-91");
                }, false);

                _controller.destroyableTweens.Push(g);
                break;
            case BeachSorterBarState.STATE_CHOICE_DECOR:
                _customer.MoveToPoint(_decorMachine.position.x - 4f, 4f);
                Camera.main.transform.DOMoveX(_decorMachine.position.x - 2.5f, 1.5f).SetEase(Ease.OutSine);

                var h = DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-92"), () =>
                {
                    AudioPlayer.Instance.PlaySpeech("hp-93");
                }, false);

                _controller.destroyableTweens.Push(h);
                break;
            case BeachSorterBarState.STATE_GIVE_ORDER:

                // Once time is over, clouds and food are hidden for every customer and all local
                // tweens are killed. Every Collider2D in the scene is disabled so nothing more can
                // be picked, and the star popup is shown if it is not showing already. The handoff
                // below still runs afterwards.
                if (_controller.TimeIsOver)
                {
                    foreach (var item in _controller._customer)
                    {
                        item.HideCloud();
                        item.HideFood();
                    }

                    foreach (var destroyableTween in _destroyableTweens)
                    {
                        destroyableTween.KillIfPlaying();
                    }

                    var cols = Object.FindObjectsOfType<Collider2D>();

                    foreach (var col in cols)
                    {
                        col.enabled = false;
                    }

                    if (!PopUpController.IsShowing())
                    {
                        PopUpController.Instance.ShowPopUpMenu(_controller.CalculateStars());
                    }
                }

                Camera.main.DOOrthoSize(6f, 1f).SetEase(Ease.OutSine);
                Camera.main.transform.DOMoveX(0f, 1f).SetEase(Ease.OutSine);
                _iceCream.parent = _customerHand;
                // The local path first goes to a point 0.6 left of and 1.6 above the ice cream's
                // current local position, then ends at the hand's local origin.
                var path = new Vector3[] { new Vector3(_iceCream.localPosition.x - 0.6f, _iceCream.localPosition.y + 1.6f, 1f), new Vector3(0, 0, 0) };
                var time = GetMoveTime(_customerHand.position, _iceCream.position, 4f);

                var mySequence = DOTween.Sequence();
                mySequence.
                    Append(_iceCream.DOLocalRotate(new Vector3(0, 0, -80f), time)).
                    Join(_iceCream.DOLocalPath(path, time, PathType.Linear, PathMode.Sidescroller2D).SetEase(Ease.OutSine));
            
                // The landing effect fires at two thirds of the flight. For a flight of 0.75 s it
                // fires after 0.5 s, playing the sound and raising the sorting order so the ice
                // cream draws above the hand.
                time -= time / 3f;
                var q = DOVirtual.DelayedCall(time, () =>
                {
                    AudioPlayer.Instance.Play("Zvyk zaleta");
                    RaiseOrder(_iceCream, 5);
                }, false);

                _controller.destroyableTweens.Push(q);
                // This assignment runs the STATE_RESET_BAR case at once, before the money, serve
                // quality and customer-state lines below.
                State = BeachSorterBarState.STATE_RESET_BAR;
                MoneyController.Instance.ReceiveMoney(_customer.GetCustomerTransform().position, 4);
                _controller.ServeQuality.Push(1f);
                _customer.SetCustomerState(CustomerBeachState.STATE_CUSTOMER_RECEIVE_ORDER);
                break;
            case BeachSorterBarState.STATE_RESET_BAR:

                // Re-enables the colliders of all four stations only while time remains. Otherwise
                // it shows the star popup if that is not already up.
                if (_controller.TimeIsOver == false)
                {
                    EnableColliderOnObject(_waferList);
                    EnableColliderOnObject(_iceCreamMachine);
                    EnableColliderOnObject(_jamMachine);
                    EnableColliderOnObject(_decorMachine);
                }
                else if (!PopUpController.IsShowing())
                {
                    PopUpController.Instance.ShowPopUpMenu(_controller.CalculateStars());
                }

                // After 4.6 s the camera moves back to x = -4.
                var w = DOVirtual.DelayedCall(4.6f, () =>
                {
                    Camera.main.transform.DOMoveX(-4, 1).SetEase(Ease.OutSine);
                }, false);

                _controller.destroyableTweens.Push(w);
                break;
        }
    }

    /// <summary>
    /// Updates tutorial by states.
    /// </summary>
    public void SorterBarUpdate()
    {
        // Each step waits for a correct pick. Until then, CheckTouchToNecessaryComponent returns
        // null on every frame. State changes only in the final callback of each chain, so the
        // colliders switched off first are what stop repeated picks while the chain runs.
        switch (State)
        {
            case BeachSorterBarState.STATE_CHOICE_WAFER:
                CheckTouchToNecessaryComponent("wafer").OnComplete(() =>
                {
                    // Schedules the hint for the next step, which is the ball named by order entry
                    // 1.
                    ShowFingerTutorial(new Tap(_iceCreamMachine.Find(_customer.GetOrder()[1]), false).SetLoops(-1), null, 7f);
                    SwitchOffColliderOnObject(_waferList);
                    _necessaryComponent.DOShakeScale(0.3f, 1f, 5, 0);
                    // The wafer list fades out over 1 s and is then deactivated before the wafer
                    // is shown on the stand.
                    HideComponent(_waferList, 1f).OnComplete(() =>
                    {
                        _waferList.gameObject.SetActive(false);
                        _controller.destroyableTweens.Push(DisplayComponentOnStand(_necessaryComponent, 0.7f).OnComplete(() =>
                        {
                            State = BeachSorterBarState.STATE_CHOICE_ICE_CREAM;
                            // The stand stops 2 units right of the ice cream machine and the
                            // seller 3.5 units right of it.
                            MoveObjectToPoint(_stand, _iceCreamMachine.position.x + 2f, 4f);
                            MoveSellerToPoint((_iceCreamMachine.position.x + 3.5f), 3f);
                        }));
                    });

                });
                break;
            case BeachSorterBarState.STATE_CHOICE_ICE_CREAM:
                CheckTouchToNecessaryComponent("ball").OnComplete(() =>
                {
                    // The jam hint points at the "tapPosition" child of the jam named by order
                    // entry 2.
                    ShowFingerTutorial(new Tap(_jamMachine.Find(_customer.GetOrder()[2]).Find("tapPosition"), false).SetLoops(-1), null, 7f);
                    SwitchOffColliderOnObject(_iceCreamMachine);

                    // The seller first walks to 2 units right of the chosen ball. Only then does
                    // the stand slide under it.
                    MoveSellerToPoint((_necessaryComponent.position.x + 2f), 3f).OnComplete(() =>
                    {
                        MoveObjectToPoint(_stand, _necessaryComponent.position.x, 4f).OnComplete(() =>
                        {
                            _sellerAnimator.SetBool("work", true);
                            _controller.destroyableTweens.Push(DOVirtual.DelayedCall(0.5f, () =>
                            {
                                AudioPlayer.Instance.Play("Kofe i morojenoe");
                            }, false));

                            // The ball tilts 45° and its first child is switched on while the
                            // scoop is placed. Both are undone when placement completes.
                            _necessaryComponent.DORotate(new Vector3(0f, 0f, 45f), 0.4f).OnComplete(() =>
                            {
                                _necessaryComponent.GetChild(0).gameObject.SetActive(true);

                                _controller.destroyableTweens.Push(DisplayComponentOnStand(_necessaryComponent, 0.85f).OnComplete(() =>
                                {
                                    _necessaryComponent.DORotate(new Vector3(0f, 0f, 0f), 0.4f);
                                    State = BeachSorterBarState.STATE_CHOISE_JAM;
                                    _necessaryComponent.GetChild(0).gameObject.SetActive(false);
                                    _sellerAnimator.SetBool("work", false);
                                    MoveObjectToPoint(_stand, _jamMachine.position.x, 4f);
                                    // Passing rightSide true forces positive scale on arrival at
                                    // the jam machine.
                                    MoveSellerToPoint(_jamMachine.position.x - 3f, 3f, true);
                                }));
                            });
                        });
                    });
                });
                break;
            case BeachSorterBarState.STATE_CHOISE_JAM:
                CheckTouchToNecessaryComponent("jam").OnComplete(() =>
                {
                    SwitchOffColliderOnObject(_jamMachine);
                    // The decor hint uses order entry 3, the last part.
                    ShowFingerTutorial(new Tap(_decorMachine.Find(_customer.GetOrder()[3]), false).SetLoops(-1), null, 7f);

                    MoveSellerToPoint((_jamMachine.position.x - 1.7f), 3f, true).OnComplete(() =>
                    {
                        MoveObjectToPoint(_stand, _necessaryComponent.position.x, 4f).OnComplete(() =>
                        {
                            _sellerAnimator.SetBool("work", true);

                            _controller.destroyableTweens.Push(DOVirtual.DelayedCall(0.5f, () =>
                            {
                                AudioPlayer.Instance.Play("Kofe i morojenoe");
                            }, false));

                            // Unlike the ball step, the jam is not rotated. Its first child is
                            // switched on after a fixed 0.4 s wait.
                            _controller.destroyableTweens.Push(DOVirtual.DelayedCall(0.4f, () =>
                            {
                                _necessaryComponent.GetChild(0).gameObject.SetActive(true);

                                _controller.destroyableTweens.Push(DisplayComponentOnStand(_necessaryComponent, 0.85f).OnComplete(() =>
                                {
                                    State = BeachSorterBarState.STATE_CHOICE_DECOR;
                                    _necessaryComponent.GetChild(0).gameObject.SetActive(false);
                                    _sellerAnimator.SetBool("work", false);
                                    MoveObjectToPoint(_stand, _decorMachine.position.x - 2f, 4f);
                                    MoveSellerToPoint(_decorMachine.position.x - 3f, 3f, true);
                                }));
                            }, false));
                        });
                    });
                });
                break;
            case BeachSorterBarState.STATE_CHOICE_DECOR:
                CheckTouchToNecessaryComponent("decor").OnComplete(() =>
                {
                    SwitchOffColliderOnObject(_decorMachine);
                    // Decor is the last pick, so no next hint is scheduled.
                    HideFingerTutorial();

                    MoveSellerToPoint((_necessaryComponent.position.x - 1.7f), 3f, true).OnComplete(() =>
                    {
                        MoveObjectToPoint(_stand, _necessaryComponent.position.x, 4f).OnComplete(() =>
                        {
                            _sellerAnimator.SetBool("work", true);

                            _controller.destroyableTweens.Push(DOVirtual.DelayedCall(0.5f, () =>
                            {
                                AudioPlayer.Instance.Play("Kofe i morojenoe");
                            }, false));

                            _controller.destroyableTweens.Push(DisplayComponentOnStand(_necessaryComponent, 1.3f).OnComplete(() =>
                            {
                                // Entering STATE_GIVE_ORDER hands the ice cream to the customer
                                // and then resets the bar through the handler.
                                State = BeachSorterBarState.STATE_GIVE_ORDER;
                                _sellerAnimator.SetBool("work", false);
                                MoveSellerToPoint((_jamMachine.position.x + 3.5f), 3f);
                            }));
                        });
                    });
                });
                break;
        }
    }
}
