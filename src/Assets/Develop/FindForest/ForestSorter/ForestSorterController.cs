/*
 * Runs a timed grilling round. Customers are sent one at a time to a single serving point, and
 * each customer waiting with an unhandled order gets a new ForestSorterGrill. A score pop-up
 * appears once time is up and every customer is back in a reset or ready state. The serving point
 * counts as busy while its name carries an "_employed" suffix, which each customer adds and
 * removes itself. Update drives all of this every frame: ambient sounds, spawning, order hand-off,
 * customer updates and then the current grill. Delayed calls go onto a stack so that OnDestroy can
 * kill the ones still running.
 */
using DG.Tweening;
using Extensions;
using System.Collections.Generic;
using UnityEngine;

public class ForestSorterController : MonoBehaviour
{
    [SerializeField]
    private Transform _customers;
    [SerializeField]
    private Transform _points;
    [SerializeField]
    private Transform _coockingpoints;
    [SerializeField]
    private Transform _grill;
    [SerializeField]
    private Transform _helpSticker;
    [SerializeField]
    private Transform _grillHelperPoint;


    public Transform GrillHelperPoint => _grillHelperPoint;

    private List<ForestSorterCustomer> _customer = new List<ForestSorterCustomer>();
    private ForestSorterGrill _sorterGrill;
    private Transform _startPoint;
    private Transform _finalPoint;
    private Transform _afterServicePoint;
    private bool getFirstOrder;
    private bool _timeIsOver;
    private bool _popUpWasShown;
    /// <summary>
    /// With a zero delta, the first ambient sound plays once Time.time passes 5 seconds.
    /// </summary>
    private float _lastRandomSoundTime = 5;
    private float _randomSoundDelta;
    private int _successfulBarbecueCount;
    private RandomList<ForestSorterCustomer> _randomCustomer;
    private List<string> _sauces;
    public RandomList<string> _randomSauces;

    /// <summary>
    /// Only the delayed calls pushed here are killed in OnDestroy. Other tweens this class starts
    /// are not tracked.
    /// </summary>
    private Stack<Tween> _destroyedTweens = new Stack<Tween>();

    /// <summary>
    /// Assigned in Awake. Customers read sauces through it when they build an order, so it has to
    /// exist before any customer reaches that step.
    /// </summary>
    private static ForestSorterController _instance;
    public static ForestSorterController Instance => _instance;

    private void Awake()
    {
        _instance = this;

        _sauces = new List<string> { "ketchup", "mustard", "mayo" };
        _randomSauces = new RandomList<string>(_sauces);

        MoneyController.Instance.SetActiveState(true);
        TimeController.Instance.ActivateTimer(new Vector3(280, 220));
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(0f, -2.3f, 0), Vector3.one * 8.5f);

        // Transform.Find matches exact child names, and a missing name leaves the point null until
        // it is used.
        _startPoint = _points.Find("Start_point");
        _finalPoint = _points.Find("Final_point");
        _afterServicePoint = _points.Find("After_service_point");

        // Wraps each child of the customers root in its own ForestSorterCustomer. All of them
        // start in the ready state.
        for(int i = 0; i < _customers.childCount; i++)
        {
            ForestSorterCustomer customerInit = new ForestSorterCustomer(_customers.GetChild(i));
            _customer.Add(customerInit);
        }

        _randomCustomer = new RandomList<ForestSorterCustomer>(_customer);
    }

    private void Start()
    {
        // The timer starts 3 seconds in with 100 as its count. The time-out handler is only
        // subscribed at that point, and unsubscribing earlier in OnDestroy does no harm.
        _destroyedTweens.Push(DOVirtual.DelayedCall(3, () =>
        {
            TimeController.Instance.ShowTimer(new Vector3(280, 0));
            TimeController.Instance.StartCount(100);

            TimeController.Instance.TimeIsOverEvent += TimeIsOverHandler;
        }));
    }

    private void OnDestroy()
    {
        // Kills the tracked delayed calls before the shared controllers are switched off, so none
        // of them fires into a torn-down scene.
        while(_destroyedTweens.Count != 0)
        {
            _destroyedTweens.Pop().KillIfPlaying();
        }

        MoneyController.Instance.SetActiveState(false);
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.DeactivateTimer();

        TimeController.Instance.TimeIsOverEvent -= TimeIsOverHandler;
    }

    private void Update()
    {
        // The round ends only when time is up and every customer is reset or ready, so anyone
        // still being served finishes first. _popUpWasShown makes sure this runs once.
        if(_timeIsOver && _customer.TrueForAll(customer => (customer.GetCustomerState() == ForestSorterCustomerState.STATE_RESET_CUSTOMER || customer.GetCustomerState() == ForestSorterCustomerState.STATE_CUSTOMER_IS_READY_TO_START) &&
                                                            !_popUpWasShown))
        {
            _popUpWasShown = true;
            EndOfTheGame();
        }

        if(!_timeIsOver)
        {
            if(Time.time > _lastRandomSoundTime + _randomSoundDelta)
            {
                _lastRandomSoundTime = Time.time;
                // Integer Random.Range excludes its maximum, so the next gap is 8 or 9 seconds and
                // the sound index is 0 or 1.
                _randomSoundDelta = Random.Range(8, 10);

                int _randomSounds = Random.Range(0, 2);

                switch(_randomSounds)
                {
                    case 0:
                        {
                            AudioPlayer.Instance.Play("Ptizu", 0, .3f);
                            break;
                        }
                    case 1:
                        {
                            AudioPlayer.Instance.Play("datel", 0, .3f);
                            break;
                        }
                }
            }

            // StartCustomer marks the point as employed straight away, so this check lets through
            // at most one customer per free spot.
            if(IsFinalPointAvailable())
            {
                _randomCustomer.Get().StartCustomer(_startPoint, _finalPoint, _afterServicePoint);
            }
        }


        for(int i = 0; i < _customer.Count; i++)
        {
            // The made-order flag makes sure a waiting customer is handed to a grill only once.
            // Each hand-off replaces the previous grill reference.
            if(_customer[i].GetCustomerState() == ForestSorterCustomerState.STATE_WAITING_ORDER && _customer[i].GetIsMadeOrder() == false)
            {
                // The first order always waits for the length of the "hp-97" clip, which Play
                // returns, before the grill begins. Later orders wait only on a 1-in-5 roll (Range
                // 1..5 equal to 3) when no sound is playing; otherwise the grill starts at once.
                if(getFirstOrder == false)
                {
                    _customer[i].SetIsMadeOrder(true);
                    getFirstOrder = true;
                    _sorterGrill = new ForestSorterGrill(_customer[i], _coockingpoints, _grill, _helpSticker, this);

                    _destroyedTweens.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.Play("hp-97", 0), () =>
                    {
                        _sorterGrill.SetForestGrillState(ForestSorterGrillState.STATE_GET_SKEWER);
                    }));
                }
                else
                {
                    _customer[i].SetIsMadeOrder(true);
                    _sorterGrill = new ForestSorterGrill(_customer[i], _coockingpoints, _grill, _helpSticker, this);

                    int motivationSound = Random.Range(1, 6);

                    if(motivationSound == 3 && !AudioPlayer.Instance.IsSoundPlaying())
                    {
                        _destroyedTweens.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.Play("hp-97", 0), () =>
                        {
                            _sorterGrill.SetForestGrillState(ForestSorterGrillState.STATE_GET_SKEWER);
                        }));
                    }
                    else
                    {
                        _sorterGrill.SetForestGrillState(ForestSorterGrillState.STATE_GET_SKEWER);
                    }
                }
            }
        }

        for(int i = 0; i < _customer.Count; i++)
            _customer[i].UpdateCustomer();

        if(_sorterGrill != null)
            _sorterGrill.ForestGrillUpdate();
    }

    /// <summary>
    /// Setting the flag stops spawning and ambient sounds. Customers already in the scene keep
    /// acting until Update sees them all idle.
    /// </summary>
    private void TimeIsOverHandler()
    {
        _timeIsOver = true;
        TimeController.Instance.HideTimer(new Vector3(280, 220));
    }

    private void EndOfTheGame()
    {
        // Kills every running tween, including tweens owned by other objects, then zooms the
        // camera to size 5 at the origin.
        DOTween.KillAll();
        AudioPlayer.Instance.Stop(0);

        Sequence _mySequence = DOTween.Sequence();

        _mySequence.Prepend(Camera.main.DOOrthoSize(5f, 0.4f)).Join(Camera.main.transform.DOMove(new Vector3(0, 0, -10), 0.4f).OnComplete(() =>
        {
            // Runs after the camera move ends. It disables every circle collider in the scene,
            // hides the customers and shows the pop-up. The reward is two per successful barbecue,
            // so 3 barbecues give 3 stars and 6.
            Collider2D[] objs = FindObjectsOfType<CircleCollider2D>();
            foreach(var obj in objs)
            {
                obj.GetComponent<CircleCollider2D>().enabled = false;
            }

            _customers.gameObject.SetActive(false);
            _helpSticker.GetComponent<RectTransform>().DOAnchorPos(new Vector3(0, 70), 0.5f);
            PopUpController.Instance.ShowPopUpMenu(SetStarsCount(), _successfulBarbecueCount * 2, 0);
        }));
    }

    public string GetRandomSauce()
    {
        return _randomSauces.Get();
    }

    public bool IsGettingFirstOrder()
    {
        return getFirstOrder;
    }

    private bool IsFinalPointAvailable()
    {
        return !_finalPoint.name.Contains("_employed");
    }

    public bool IsFirstCustomerServed()
    {
        if(_successfulBarbecueCount <= 0) return false;

        return true;
    }

    public void SetSuccessfulBarbecuesCount(int value)
    {
        _successfulBarbecueCount = value;
    }

    public int GetSuccessfulBarbecueCount()
    {
        return _successfulBarbecueCount;
    }

    /// <summary>
    /// Maps barbecue counts to stars: 1 gives 1, 2 gives 2, 3 or more gives 3, and zero or a
    /// negative count gives 0. The non-short-circuit &amp; gives the same result on bools.
    /// </summary>
    private int SetStarsCount()
    {
        if(_successfulBarbecueCount > 0 & _successfulBarbecueCount < 2)
            return 1;
        else
        if(_successfulBarbecueCount >= 2 & _successfulBarbecueCount < 3)
            return 2;
        else
        if(_successfulBarbecueCount >= 3)
            return 3;
        else
            return 0;
    }
}
