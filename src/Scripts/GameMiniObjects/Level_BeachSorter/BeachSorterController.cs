/*
 * Runs the beach sorter level. Awake starts the ambient sound, the money display, the pop-up menu
 * and a timer counting from 80. Start finds the three route points, lowers the seller's sprites
 * and wraps each child of _customers in a SorterCustomer. Each frame Update sends a random
 * customer along the route while the final point is free and time remains, and it drives the
 * sorter bar for waiting customers. When time runs out, the result pop-up shows stars based on how
 * many entries ServeQuality holds, and OnDestroy undoes the Awake setup.
 */
using UnityEngine;
using DG.Tweening;

public class BeachSorterController : MonoBehaviour {
    [SerializeField]
    Transform _customers;
    [SerializeField]
    Transform _seller;
    [SerializeField]
    Transform _bar;

    SorterBar _sorterBar;
    [SerializeField]
    Transform _points;
    Transform _startPoint;
    Transform _finalPoint;
    Transform _endPoint;

    public System.Collections.Generic.List<SorterCustomer> _customer = new System.Collections.Generic.List<SorterCustomer>();
    /// <summary>
    /// Tweens pushed here are kept for later cleanup; Start pushes the camera pan.
    /// </summary>
    private System.Collections.Generic.Stack<Tween> _destroyableTweens = new System.Collections.Generic.Stack<Tween>();
    /// <summary>
    /// CalculateStars uses only the number of entries in this stack.
    /// </summary>
    private System.Collections.Generic.Stack<float> _serveQuality = new System.Collections.Generic.Stack<float>();
    Extensions.RandomList<SorterCustomer> _randomCustomer = null;
    int _maxCustomersToServe = 3;
    Tween _cameraMoveTween = null;

    bool _timeIsOver = false;

    public System.Collections.Generic.Stack<Tween> destroyableTweens
    {
        get
        {
            return _destroyableTweens;
        }
    }

    public System.Collections.Generic.Stack<float> ServeQuality
    {
        get
        {
            return _serveQuality;
        }
        set
        {
            _serveQuality = value;
        }
    }

    public bool TimeIsOver
    {
        get
        {
            return _timeIsOver;
        }
    }

    public int CalculateStars()
    {
        // The star count is the number of served entries passed through the Normalize extension
        // with bounds 1 and 3.
        return _serveQuality.Count.Normalize(1, 3);
    }

    void OnTimeIsOverHandler()
    {
        _timeIsOver = true;

        if (_sorterBar != null) _sorterBar.HideFingerTutorial();

        TimeController.Instance.HideTimer(new Vector2(343.0f, 115.0f), 1.0f);
        TimeController.Instance.StopCount();
        // The result pop-up appears here only if no customer is still walking to the final point,
        // ordering, waiting or in NONE; otherwise this handler shows nothing.
        if (!_customer.Exists(c => c.GetCustomerState() == CustomerBeachState.STATE_MOVING_TO_FINAL_POINT || c.GetCustomerState() == CustomerBeachState.STATE_CREATE_ORDER || c.GetCustomerState() == CustomerBeachState.STATE_WAITING_ORDER || c.GetCustomerState() == CustomerBeachState.NONE))
            PopUpController.Instance.ShowPopUpMenu(CalculateStars());
    }

    void Awake()
    {
        AudioPlayer.Instance.Play("Zvyk morya", 1.0f, 1.0f, true);
        MoneyController.Instance.SetActiveState(true);
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-0.02f, -3.4f, 0.0f),
                Vector3.one * 5.3f);
        TimeController.Instance.ActivateTimer(new Vector2(0.0f, 115.0f));
        // Subscribed here and removed in OnDestroy, so the timer singleton does not call a
        // destroyed controller.
        TimeController.Instance.TimeIsOverEvent += OnTimeIsOverHandler;
        TimeController.Instance.ShowTimer(new Vector2(0.0f, -10.0f), 1.0f);
        TimeController.Instance.StartCount(80);
    }

    void Start()
    {
        _startPoint = _points.Find("Start_point");
        _finalPoint = _points.Find("Final_point");
        _endPoint = _points.Find("End_point");

        // Recursively lowers every SpriteRenderer under the seller by 4; for example, order 10
        // becomes 6.
        RaiseOrder(_seller, -4);

        for (int i = 0; i < _customers.childCount; i++)
        {
            SorterCustomer customer = new SorterCustomer(this, _customers.GetChild(i));
            _customer.Add(customer);
        }

        _randomCustomer = new Extensions.RandomList<SorterCustomer>(_customer);

        // The camera pan starts after 0.7 s and is kept in _cameraMoveTween so OnDestroy can kill
        // it.
        destroyableTweens.Push(_cameraMoveTween = DOVirtual.DelayedCall(0.7f, () =>
        {
            Camera.main.GetComponent<Transform>().DOMoveX(-4.0f, 1.0f).SetEase(Ease.OutSine);
        }, false));
    }

    bool IsFinalPointAvailable()
    {
        // The final point counts as taken while its name contains "_employed", so whatever renames
        // that point controls spawning in Update.
        return !_finalPoint.name.Contains("_employed");
    }

    void OnDestroy()
    {
        if (_sorterBar != null) _sorterBar.HideFingerTutorial();

        MoneyController.Instance.SetActiveState(false);
        TimeController.Instance.HideTimer(new Vector2(0.0f, 115.0f), 1.0f);
        TimeController.Instance.StopCount();
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.TimeIsOverEvent -= OnTimeIsOverHandler;
        TimeController.Instance.DeactivateTimer();
        Extensions.Extensions.KillIfPlaying(_cameraMoveTween);
    }

    void Update()
    {
        if (IsFinalPointAvailable() && !TimeIsOver)
        {
            _randomCustomer.Get().StartCustomer(_startPoint, _finalPoint, _endPoint);
        }

        for (int i = 0; i < _customer.Count; i++)
        {
            if (_customer[i].GetCustomerState() == CustomerBeachState.STATE_WAITING_ORDER)
            {
                // A new SorterBar is built every frame for each waiting customer; only the last
                // one built is kept and updated below.
                _sorterBar = new SorterBar(this, _customer[i], _bar, _seller.GetChild(0));
                _customer[i].SetSorterBar(_sorterBar);
            }
        }

        if (_sorterBar != null)
        {
            _sorterBar.SorterBarUpdate();
        }
    }

    void RaiseOrder(Transform objectTransform, int raiseDelta)
    {
        // Visits the children before the object itself and adds raiseDelta to every SpriteRenderer
        // it finds; objects without one are skipped.
        int objectTransformChildCount = objectTransform.childCount;

        if (objectTransformChildCount > 0)
        {
            for (int i = 0; i < objectTransformChildCount; i++)
            {
                RaiseOrder(objectTransform.GetChild(i), raiseDelta);
            }
        }

        SpriteRenderer sprite = objectTransform.GetComponent<SpriteRenderer>();

        if (sprite != null)
        {
            sprite.sortingOrder = sprite.sortingOrder + raiseDelta;
        }
    }
}
