/*
 * Drives one customer's visit through a state machine that UpdateCustomer advances each frame. The
 * customer walks to the serving point, shows an order bubble, waits, celebrates, walks off and
 * then resets. Each acting state first switches to NONE so its work runs only once, and a tween
 * callback later sets the next state. The receive-order and reset states arrive from outside
 * through SetCustomerState. The serving point's name carries "_employed" from StartCustomer until
 * the customer leaves, which is how the controller tells that the spot is busy.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Extensions;

public partial class ForestSorterCustomer : MonoBehaviour
{
    private Transform _customer;
    private Transform _food;
    private Transform _cloud;
    private Transform _startPoint;
    private Transform _finalPoint;
    private Transform _afterServicePoint;
    private Animator _customerAnimator;
    private List<string> _order = new List<string>();
    private ForestSorterCustomerState _customerState;
    private Sequence _cloudSequence;
    private Sequence _foodSequence;
    private bool _madeOrder;

    /// <summary>
    /// Wraps an existing scene object and finds the cloud, the barbecue order tree and the animator
    /// by fixed child paths. It hides the cloud and raises the sorting order of every sprite under
    /// the customer by 20.
    /// </summary>
    public ForestSorterCustomer(Transform customer)
    {
        _customer = customer;

        _cloud = _customer.Find("Helper_clouds/Clouds");
        _food = _customer.Find("Helper_clouds/Orders/Food/Barbecue");
        _customerAnimator = _customer.Find("character").GetComponent<Animator>();

        _cloud.gameObject.SetActive(false);

        RaiseOrder(_customer, 20);

        _customerState = ForestSorterCustomerState.STATE_CUSTOMER_IS_READY_TO_START;
    }

    public ForestSorterCustomerState GetCustomerState()
    {
        return _customerState;
    }

    public void SetCustomerState(ForestSorterCustomerState state)
    {
        _customerState = state;
    }

    public void StartCustomer(Transform startPoint, Transform finalPoint, Transform afterServicePoint)
    {
        _startPoint = startPoint;
        _finalPoint = finalPoint;
        _afterServicePoint = afterServicePoint;

        // Throws if the point is already taken, so callers have to check the name first, as the
        // controller does. The suffix is removed after the customer is served.
        if(!_finalPoint.name.Contains("_employed"))
            _finalPoint.name += "_employed";
        else
            throw new System.Exception("Point already employed");

        _customerState = ForestSorterCustomerState.STATE_MOVING_TO_FINAL_POINT;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a reset also clears what the caller holds.
    /// </summary>
    public List<string> GetOrder()
    {
        return _order;
    }

    Tween MoveToPoint(Vector3 fromPoint, Vector3 toPoint, Transform transformObject, float speed)
    {
        // The duration is distance divided by speed, so 8 units at speed 4 takes 2 seconds. The
        // object is snapped to the start point first and then moves linearly.
        float time = Vector3.Distance(fromPoint, toPoint) / speed;
        transformObject.position = fromPoint;

        return transformObject.DOMove(toPoint, time).SetEase(Ease.Linear);
    }

    public void HideCloud()
    {
        Transform mainCloud = _cloud.GetChild(0);
        SpriteRenderer mainCloudSprite = mainCloud.GetComponent<SpriteRenderer>();

        Transform middleCloud = _cloud.GetChild(1);
        SpriteRenderer middleCloudSprite = middleCloud.GetComponent<SpriteRenderer>();

        Transform smallCloud = _cloud.GetChild(2);
        SpriteRenderer smallCloudSprite = smallCloud.GetComponent<SpriteRenderer>();

        DOVirtual.DelayedCall(1.2f, () =>
        {
        });
    }

    /// <summary>
    /// Recurses through the whole subtree, so the root and every descendant with a SpriteRenderer
    /// get the same offset.
    /// </summary>
    void RaiseOrder(Transform objectTransform, int raiseDelta)
    {
        int childCount = objectTransform.childCount;

        if(childCount > 0)
        {
            for(int i = 0; i < childCount; i++)
                RaiseOrder(objectTransform.GetChild(i), raiseDelta);
        }

        SpriteRenderer _spriteRenderer = objectTransform.GetComponent<SpriteRenderer>();

        if(_spriteRenderer != null)
            _spriteRenderer.sortingOrder += raiseDelta;
    }

    /// <summary>
    /// The order starts with a random sauce, then adds one random child name from each ingredient
    /// group, starting at the third child of the barbecue tree. When the picked name contains "2",
    /// the next group is skipped: with groups 2, 3 and 4, such a pick in group 2 leaves out group
    /// 3. Every group needs at least one child.
    /// </summary>
    void ChooseFood()
    {
        string _sauce = ForestSorterController.Instance.GetRandomSauce();

        _order.Add(_sauce);

        for(int i = 2; i < _food.childCount; i++)
        {
            Transform ingredientType = _food.GetChild(i);

            int index = Random.Range(0, ingredientType.childCount);

            if(ingredientType.GetChild(index).name.Contains("2"))
            {
                i++;
            }

            _order.Add(ingredientType.GetChild(index).name);
        }
    }

    /// <summary>
    /// Sprites are matched to the order by name, so every child whose name is on the order becomes
    /// visible. Matches are made transparent and active right away, then fade in over 0.35 s after
    /// a one-second delay, at the same time as the skewer group.
    /// </summary>
    void ShowFood()
    {
        for(int i = 0; i < _food.childCount; i++)
        {
            Transform currentTypeIngredient = _food.GetChild(i);
            int childCount = currentTypeIngredient.childCount;

            if(currentTypeIngredient.name.Contains("skewer"))
            {
                DOVirtual.DelayedCall(1, () =>
                {
                    currentTypeIngredient.gameObject.SetActive(true);
                    currentTypeIngredient.GetComponent<SpriteRenderer>().DOFade(1, 0.35f);
                });
            }

            for(int j = 0; j < childCount; j++)
            {
                Transform currentIngredient = currentTypeIngredient.GetChild(j);

                if(_order.Contains(currentIngredient.name))
                {
                    SpriteRenderer currentIngredientSprite = currentIngredient.GetComponent<SpriteRenderer>();

                    if(currentIngredientSprite)
                    {
                        currentIngredientSprite.color = new Color(currentIngredientSprite.color.r, currentIngredientSprite.color.g, currentIngredientSprite.color.b, 0);
                        currentIngredient.gameObject.SetActive(true);

                        DOVirtual.DelayedCall(1, () =>
                        {
                            currentIngredientSprite.DOFade(1, 0.35f);
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only children that are currently active are faded and deactivated, each after a one-second
    /// delay. _order is left as it is until the reset state.
    /// </summary>
    public void HideFood()
    {
        for(int i = 0; i < _food.childCount; i++)
        {
            Transform currentTypeIngredient = _food.GetChild(i);
            int childCount = currentTypeIngredient.childCount;

            if(currentTypeIngredient.name.Contains("skewer"))
            {
                DOVirtual.DelayedCall(1, () =>
                {
                    currentTypeIngredient.GetComponent<SpriteRenderer>().DOFade(0, 0.35f).OnComplete(() =>
                    {
                        currentTypeIngredient.gameObject.SetActive(false);
                    });
                });
            }

            for(int j = 0; j < childCount; j++)
            {
                Transform currentIngredient = currentTypeIngredient.GetChild(j);

                if(currentIngredient.gameObject.activeSelf)
                {
                    SpriteRenderer currentIngredientSprite = currentIngredient.GetComponent<SpriteRenderer>();

                    DOVirtual.DelayedCall(1, () =>
                    {
                        currentIngredientSprite.DOFade(0, 0.35f).OnComplete(() =>
                        {
                            currentIngredient.gameObject.SetActive(false);
                        });
                    });
                }
            }
        }
    }

    public Transform GetCustomerTransform()
    {
        return _customer;
    }

    public void UpdateCustomer()
    {
        switch(_customerState)
        {
            case ForestSorterCustomerState.STATE_CUSTOMER_IS_READY_TO_START:
                {
                    break;
                }
            case ForestSorterCustomerState.STATE_MOVING_TO_FINAL_POINT:
                {
                    // Switching to NONE first keeps this entry work from repeating on the next
                    // frame while the walk tween runs.
                    _customerState = ForestSorterCustomerState.NONE;

                    AudioPlayer.Instance.Play("shagi trava", 0, 0.1f, true);

                    _customerAnimator.Play("walk_talk_foot");

                    // One of four talk clips plays, and the animation switches from talking to
                    // plain walking once that clip's length, returned by Play, has passed.
                    List<string> sounds = new List<string> { "Random 1", "Random 2", "Random 3", "Random 4" };
                    string sound = sounds[Random.Range(0, sounds.Count)];
                    float time = AudioPlayer.Instance.Play(sound, 0, 1);

                    DOVirtual.DelayedCall(time, () =>
                    {
                        _customerAnimator.Play("walk_foot");
                    });

                    MoveToPoint(_startPoint.position, _finalPoint.position, _customer, 4f).OnComplete(() =>
                    {
                        _customerAnimator.SetTrigger("wait_order");
                        AudioPlayer.Instance.Stop("shagi trava", 0);
                        _customerState = ForestSorterCustomerState.STATE_CREATE_ORDER;
                    });

                    break;
                }
            case ForestSorterCustomerState.STATE_CREATE_ORDER:
                {
                    _customerState = ForestSorterCustomerState.NONE;

                    ShowCloud();
                    ChooseFood();
                    ShowFood();

                    // This one-second wait matches the bubble's fade-in delay. The controller sees
                    // the customer as waiting only after the order is shown.
                    DOVirtual.DelayedCall(1, () =>
                    {
                        _customerState = ForestSorterCustomerState.STATE_WAITING_ORDER;
                    });

                    break;
                }
            case ForestSorterCustomerState.STATE_CUSTOMER_RECEIVE_ORDER:
                {
                    _customerState = ForestSorterCustomerState.NONE;

                    // After half a second the customer reacts. Once the "joy" clip's length has
                    // passed, the serving point is freed by cutting its name at "_employed", and
                    // the customer walks to the after-service point.
                    DOVirtual.DelayedCall(.5f, () =>
                    {
                        _customerAnimator.SetTrigger("receive_order");
                        AudioPlayer.Instance.Play("Smex 1", 0, 1);

                        DOVirtual.DelayedCall(_customerAnimator.GetCurrentClipLength("joy"), () =>
                        {
                            _finalPoint.name = _finalPoint.name.Remove(_finalPoint.name.IndexOf("_employed"));
                            _customerState = ForestSorterCustomerState.NONE;

                            AudioPlayer.Instance.Play("shagi trava", 0, 0.1f, true);

                            MoveToPoint(_customer.position, _afterServicePoint.position, _customer, 4f).OnComplete(() =>
                            {
                                AudioPlayer.Instance.Stop("shagi trava", 0);
                            });
                        });

                    });

                    break;
                }
            case ForestSorterCustomerState.STATE_RESET_CUSTOMER:
                {
                    // Clearing the order and the made-order flag lets the controller hand this
                    // customer to a new grill on a later visit. After half a second the customer
                    // is ready to be sent again.
                    _customerState = ForestSorterCustomerState.NONE;

                    _order.Clear();
                    _madeOrder = false;

                    DOVirtual.DelayedCall(.5f, () =>
                    {
                        _customerState = ForestSorterCustomerState.STATE_CUSTOMER_IS_READY_TO_START;
                    });

                    break;
                }

            default:
                break;
        }
    }

    public void SetIsMadeOrder(bool value)
    {
        _madeOrder = value;
    }

    public bool GetIsMadeOrder()
    {
        return _madeOrder;
    }
}
