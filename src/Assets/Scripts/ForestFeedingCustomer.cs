/*
 * Runs one forest customer as a state machine. The controller calls InitCustomer once, then
 * StartCustomer with a start and a target point, and then calls ForestCharUpdate repeatedly.
 * ForestCharUpdate acts on state: the moving state starts a walk to the rug, the waiting state
 * drains patience, and the success and failure states send the customer back to the start point.
 * On the way back the customer frees the start point's name, resets itself to ready and notifies
 * the controller. The order, one food and one drink, is picked at init, while the tray and reward
 * are set from outside and read by PayForOrder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Extensions;
using Random = UnityEngine.Random;

public class ForestFeedingCustomer : MonoBehaviour
{
    /// <summary>
    /// Notified when the customer finishes walking out; it is asked about free places, the current
    /// serviced customer and generating the next customer.
    /// </summary>
    [SerializeField] private ForestController _forestFeedingController;

    private RandomList<GameObject> _randFoodActive;
    private RandomList<GameObject> _randDrinkActive;

    /// <summary>
    /// Filled in InitCustomerAssortment with the active food and then the active drink;
    /// GetCustomerOrderList hands out this same list.
    /// </summary>
    private List<GameObject> _order = new List<GameObject>();

    private Transform _waitingProgressBar;
    private Transform _helperCloud;

    private Transform _foodcontainer;
    private Transform _drinkcontainer;

    private Transform _startpoint;
    private Transform _targetpoint;

    private List<string> chompingSounds = new List<string>() { "chavkaet", "polu" };

    private ForestFeedingTray _customersTray;

    private List<GameObject> _assortmentFood;
    private List<GameObject> _assortmentDrink;

    /// <summary>
    /// Holds the length of the sad sitting clip, used as the delay before a failed customer walks
    /// out.
    /// </summary>
    private float _time;

    private float _speed;
    /// <summary>
    /// Walk time in seconds, distance divided by _speed, used for both walking in and walking out;
    /// 8 units at speed 4 gives 2 s.
    /// </summary>
    private float _duration;
    private float _customerReward;

    /// <summary>
    /// Patience is stored directly as the progress bar's x scale, so this value is a full bar.
    /// </summary>
    private float _maxPatience = 0.71f;
    /// <summary>
    /// Drains 0.0007 × 50 = 0.035 per second, so a full 0.71 bar empties in about 20.3 s.
    /// </summary>
    private float _deltaDecrementOfPatience = 0.0007f;
    private float _timeMultiplier = 50f;

    public Animator customerAnimator { get; private set; }
    public Transform customer { get; private set; }
    public CustomerForestState state { get; set; }

    public GameObject _activeFood { get; private set; }
    public GameObject _activeDrink { get; private set; }

    public float _patienceAmount { get; private set; }

    public bool receivedOrder { get; set; }

    /// <summary>
    /// Must run before StartCustomer: the customer root is the parent transform, and child paths
    /// under it locate the bar, the cloud and the item containers. The order is picked here, and
    /// each call appends another pair to _order.
    /// </summary>
    public void InitCustomer()
    {
        _speed = 4f;

        customer = transform.parent;

        _waitingProgressBar = customer.transform.Find("patience_bar/progress");
        _helperCloud = customer.Find("helper_cloud");

        _foodcontainer = _helperCloud.Find("switcher/cloud_wish_char/cloud_base/staff_сontainer/food_container");
        _drinkcontainer = _helperCloud.Find("switcher/cloud_wish_char/cloud_base/staff_сontainer/drink_container");

        _patienceAmount = _waitingProgressBar.localScale.x;

        customerAnimator = GetComponent<Animator>();

        InitCustomerAssortment();

        state = CustomerForestState.STATE_CUSTOMER_IS_READY_TO_START;      
    }

    public ForestFeedingTray GetCustomersTray() => _customersTray;
    public void SetCustomersTray(ForestFeedingTray value) => _customersTray = value;

    public List<GameObject> GetCustomerOrderList() => _order;

    public float GetCustomerReward() => _customerReward;
    public void SetCustomerReward(float value) => _customerReward = value;

    public void ConfirmReceivingOrder() => receivedOrder = true;

    /// <summary>
    /// Only rewards of exactly 0.5 or 1 place coins (1 or 2); any other value pays nothing. The
    /// integer Random.Range(1, 4) yields 1 to 3, so the speech plays in one case of three.
    /// </summary>
    public void PayForOrder()
    {
        if (_customerReward == 0.5f)
        {
            MoneyController.Instance.PutCoinOnTable(_customersTray._trayObject.transform.position, new Vector3(0.16f, -0.13f, 0f), 1);
            var _sound = UnityEngine.Random.Range(1, 4);
            if (_sound == 2)
            {
                AudioPlayer.Instance.Stop(0f);
                AudioPlayer.Instance.PlaySpeech("hp-25", 0f, false);
            }
        }
        else if (_customerReward == 1f)
        {
            MoneyController.Instance.PutCoinOnTable(_customersTray._trayObject.transform.position, new Vector3(0.16f, -0.13f, 0f), 2);
            var _sound = UnityEngine.Random.Range(1, 4);
            if (_sound == 2)
            {
                AudioPlayer.Instance.Stop(0f);
                AudioPlayer.Instance.PlaySpeech("hp-24", 0f, false);
            }
        }
    }

    /// <summary>
    /// The "_employed" suffix marks the start point as taken and is added only once; the walk-out
    /// callbacks strip it. Patience refills to the maximum before walking starts.
    /// </summary>
    public void StartCustomer(Transform startPoint, Transform endPoint)
    {
        _startpoint = startPoint;
        _targetpoint = endPoint;
        if (!(_startpoint.name.Contains("_employed")))
        {
            _startpoint.name += "_employed";
        }

        customer.transform.position = _startpoint.position;
        _duration = Vector3.Distance(_startpoint.position, _targetpoint.position) / _speed;
        _patienceAmount = _maxPatience;

        state = CustomerForestState.STATE_MOVING_TO_FINAL_POINT;
    }

    /// <summary>
    /// The clamp keeps patience within 0 to _maxPatience whatever the frame time.
    /// </summary>
    private void DecreasePatience()
    {
        _patienceAmount = Mathf.Clamp(_patienceAmount - _deltaDecrementOfPatience * Time.deltaTime * _timeMultiplier, 0f, _maxPatience);
    }

    /// <summary>
    /// ForestCharUpdate calls this before DecreasePatience, so the bar shows the previous value,
    /// and failure is noticed on the call after patience reaches zero.
    /// </summary>
    private void UpdatePatience()
    {
        if (_patienceAmount > 0f)
        {
            _waitingProgressBar.localScale = new Vector2(_patienceAmount, _waitingProgressBar.localScale.y);
        }
        else
        {
            state = CustomerForestState.STATAE_FAILED_ORDER;
        }
    }

    /// <summary>
    /// Mirrors the customer's first child, its visual, by negating its x scale.
    /// </summary>
    private void FlipObject()
    {
        var _localScale = customer.transform.GetChild(0).localScale;
        _localScale.x *= -1;

        customer.transform.GetChild(0).localScale = _localScale;
    }

    /// <summary>
    /// Positive x scale means facing right: the sprite turns right for targets to the right and
    /// left for targets to the left, and stays as it is when the x values are equal.
    /// </summary>
    private void SetParametersBeforeWalk(Vector3 _target)
    {
        if (_target.x > customer.transform.position.x)
        {
            if (customer.transform.GetChild(0).localScale.x < 0)
            {
                FlipObject();
            }
        }
        else if (_target.x < customer.transform.position.x)
        {
            if (customer.transform.GetChild(0).localScale.x > 0)
            {
                FlipObject();
            }
        }
    }

    /// <summary>
    /// Mirrors the cloud's local x position and its first child's scale, plus the local x positions
    /// of tray_place and the customer's second child.
    /// </summary>
    private void FlipCloudAndBar()
    {
        Vector2 _localPosForCloud = _helperCloud.localPosition;
        _localPosForCloud.x *= -1;

        _helperCloud.localPosition = _localPosForCloud;

        var _localScale = _helperCloud.GetChild(0).localScale;
        _localScale.x *= -1;

        _helperCloud.GetChild(0).localScale = _localScale;

        var _pos = customer.Find("tray_place").transform.localPosition;
        _pos.x *= -1;
        customer.Find("tray_place").localPosition = _pos;

        var _trayPos = customer.GetChild(1).transform.localPosition;
        _trayPos.x *= -1;
        customer.GetChild(1).localPosition = _trayPos;
    }

    /// <summary>
    /// The flip runs only when the target's local x is negative, the sprite faces right and the
    /// progress bar sits at a negative local x.
    /// </summary>
    private void BarAndCloudPosController(Vector3 target)
    {
        if (target.x < 0)
        {
            if (customer.GetChild(0).localScale.x > 0)
            {
                if (_waitingProgressBar.localPosition.x < 0)
                {
                    FlipCloudAndBar();
                }
            }
        }
    }

    public void HideProgressBar()
    {
        // After the parent shrinks to zero, the bar width resets to full, so it is full the next
        // time MoveToRug grows the parent to 0.2.
        _waitingProgressBar.parent.DOScale(Vector2.zero, 0.5f).OnComplete(() => _waitingProgressBar.localScale = new Vector2(_maxPatience, _waitingProgressBar.localScale.y));
    }

    /// <summary>
    /// Only the food item has its success and fail marks reset before both items are hidden.
    /// </summary>
    public void HideIndicators()
    {
        HideProgressBar();
        _helperCloud.Find("switcher/cloud_wish_char").GetComponent<Animator>().SetTrigger("cloud_wish_hide");

        _activeFood.transform.Find("marks/success_mark").localScale = Vector3.zero;
        _activeFood.transform.Find("marks/fail_mark").localScale = Vector3.zero;

        _activeFood.SetActive(false);
        _activeDrink.SetActive(false);
    }

    /// <summary>
    /// Setting NONE first stops ForestCharUpdate from re-entering this method. Random.Range(1, 3)
    /// gives 1 or 2, so a customer who got no order complains half the time.
    /// </summary>
    private void CharServedFailed()
    {
        state = CustomerForestState.NONE;

        if (!receivedOrder)
        {
            int _sound = UnityEngine.Random.Range(1, 3);
            if (_sound == 1)
            {
                AudioPlayer.Instance.Stop(0f);
                AudioPlayer.Instance.PlaySpeech("hp-27", 0f, false);
            }
        }

            _customerReward = 0f;

        customerAnimator.GetComponent<Animator>().SetTrigger("Char_sad_on_chair");

        HideIndicators();

        _time = Extensions.Extensions.GetCurrentClipLength(customerAnimator, "sit_on_chair_sad");

        DOVirtual.DelayedCall(_time, LeaveAfterFailedOrder);
    }

    /// <summary>
    /// Remove from IndexOf strips "_employed" and anything after it. The controller generates a new
    /// customer only when free places exist, and it clears its current serviced customer if that is
    /// this one.
    /// </summary>
    private void LeaveAfterFailedOrder()
    {
        SetParametersBeforeWalk(_startpoint.position);

        customerAnimator.SetTrigger("Char_walk_out");
        customer.transform.DOMove(_startpoint.position, _duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            _startpoint.name = _startpoint.name.Remove(_startpoint.name.IndexOf("_employed"));
            customer.GetComponent<BoxCollider2D>().enabled = true;
            receivedOrder = false;
            state = CustomerForestState.STATE_CUSTOMER_IS_READY_TO_START;
            if (_forestFeedingController.FreePlacesIsAvailable())
            {
                if (_forestFeedingController.CurrentServicedCustomer == this) _forestFeedingController.CurrentServicedCustomer = null;
                _forestFeedingController.CustomerGeneratorController();
            }
            _forestFeedingController.IncreaseCurrentCustomersCount();
        });
    }

    /// <summary>
    /// Same exit as a failure, but without the sad delay, with footsteps, and the next customer is
    /// always generated.
    /// </summary>
    public void SuccessfulOrder()
    {
        state = CustomerForestState.NONE;

        _customerReward = 0f;

        HideIndicators();

        SetParametersBeforeWalk(_startpoint.position);

        customerAnimator.SetTrigger("Char_walk_out");
        AudioPlayer.Instance.Play("shagi trava" , 0f, 0.1f, true);
        customer.transform.DOMove(_startpoint.position, _duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            _startpoint.name = _startpoint.name.Remove(_startpoint.name.IndexOf("_employed"));
            customer.GetComponent<BoxCollider2D>().enabled = true;
            AudioPlayer.Instance.Stop("shagi trava" , 0f);
            state = CustomerForestState.STATE_CUSTOMER_IS_READY_TO_START;
            receivedOrder = false;
            _forestFeedingController.IncreaseCurrentCustomersCount();
            _forestFeedingController.CustomerGeneratorController();
        });
    }

    /// <summary>
    /// State goes to NONE at once, so later ForestCharUpdate calls do not restart the tween. The
    /// talking walk switches to a plain walk after the random greeting's length. On arrival the
    /// customer sits; 1 s later the bar and cloud appear, the sound plays 0.5 s after that, and
    /// patience starts draining.
    /// </summary>
    private void MoveToRug()
    {
        _activeFood.SetActive(true);
        _activeDrink.SetActive(true);

        state = CustomerForestState.NONE;
       

            customerAnimator.Play("walk_talk_foot");

        List<string> MessageList = new List<string> {"Random 1", "Random 2", "Random 3", "Random 4" };
        var _message = MessageList[UnityEngine.Random.Range(0, MessageList.Count)];

        var speechDuration = AudioPlayer.Instance.Play(_message, 0f, 1f, false);
            AudioPlayer.Instance.Play("shagi trava" , 0f, 0.1f, true);

            DOVirtual.DelayedCall(speechDuration, () =>
            {
                 customerAnimator.Play("walk_foot");
            });
            customer.transform.DOMove(_targetpoint.transform.position, _duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            AudioPlayer.Instance.Stop("shagi trava", 0f);
            customerAnimator.SetTrigger("Char_sit");
            
            DOVirtual.DelayedCall(1f, () =>
            {
                _waitingProgressBar.parent.DOScale(Vector2.one * 0.2f, 0.5f);
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    AudioPlayer.Instance.Play("Zvyk zaleta", 0f, 0.5f, false);
                });
                _helperCloud.gameObject.SetActive(true);
                state = CustomerForestState.STATE_WAITING_ORDER;
            });

           
        });
    }

    /// <summary>
    /// Items are gathered in child order, and one food and one drink are drawn as the active order.
    /// </summary>
    private void InitCustomerAssortment()
    {
        _assortmentFood = new List<GameObject>();

        for (int i = 0; i < _foodcontainer.transform.childCount; i++)
        {
            _assortmentFood.Add(_foodcontainer.GetChild(i).gameObject);
        }

        _randFoodActive = new RandomList<GameObject>(_assortmentFood);

        _assortmentDrink = new List<GameObject>();

        for (int i = 0; i < _drinkcontainer.transform.childCount; i++)
        {
            _assortmentDrink.Add(_drinkcontainer.GetChild(i).gameObject);
        }

        _randDrinkActive = new RandomList<GameObject>(_assortmentDrink);

        _activeFood = _randFoodActive.Get();
        _activeDrink = _randDrinkActive.Get();

        _order.Add(_activeFood);
        _order.Add(_activeDrink);
    }

    /// <summary>
    /// Every branch runs its handler once: MoveToRug, SuccessfulOrder and CharServedFailed all set
    /// state to NONE, and only waiting repeats until patience runs out.
    /// </summary>
    public void ForestCharUpdate()
    {
        switch (state)
        {
            case CustomerForestState.STATE_MOVING_TO_FINAL_POINT:
                SetParametersBeforeWalk(_targetpoint.transform.position);
                BarAndCloudPosController(_targetpoint.transform.localPosition);
                MoveToRug();
                break;
            case CustomerForestState.STATE_WAITING_ORDER:
                UpdatePatience();
                DecreasePatience();
                break;
            case CustomerForestState.STATE_SUCCESSFUL_ORDER:
                SuccessfulOrder();
                break;
            case CustomerForestState.STATAE_FAILED_ORDER:
                CharServedFailed();
                break;
        }
    }

    /// <summary>
    /// The integer Random.Range(0, 2) yields 0 or 1, an even choice. The sound loops until
    /// EndChompingSound stops both variants.
    /// </summary>
    public void StartСhompingSound()
    {
        var chompingVariant = UnityEngine.Random.Range(0, 2);
        if (chompingVariant == 0)
        {
            AudioPlayer.Instance.Play("chavkaet", 0f, 0.7f, true);
        }
        else
        {
            AudioPlayer.Instance.Play("polu", 0f, 0.7f, true);
        }
    }

    public void EndChompingSound()
    {
        AudioPlayer.Instance.Stop("chavkaet", 0f);
        AudioPlayer.Instance.Stop("polu", 0f);
    }
   
    /// <summary>
    /// A single non-looping play, so there is no matching stop method.
    /// </summary>
    public void StartDrinkingSound()
    {
        AudioPlayer.Instance.Play("stakan2", 0f, 0.5f, false);
    }


}
