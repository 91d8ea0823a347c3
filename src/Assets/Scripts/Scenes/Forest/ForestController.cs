/*
 * Runs a timed feeding mini-game in the forest scene. Customers arrive at random free start
 * points. The player taps baskets and thermoses to load food and juice onto a shared tray, then
 * hands the tray to a waiting customer, either by tapping it or, when AgeController reports
 * AGE_FIVE_PLUS, by dragging it. Awake finds the ingredient pools and builds the tray, start-point
 * and sitting-point lists. Start pans the camera, raises the food panel and starts the timer with
 * 60. Update drives the customers, input, tray scaling, ambient sounds and the end check. The
 * CheckFoodOnTray coroutine consumes each delivered tray one item at a time and adds to the
 * customer's reward; CalculateStars turns the collected rewards into stars.
 */
using DG.Tweening;
using Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene controller that shares its tray list, ingredient pools and serviced-customer slot with the
/// ForestFeedingTray and ForestFeedingCustomer objects it creates or drives.
/// </summary>
public class ForestController : BaseSceneController
{
    [SerializeField]
    private GameObject _sittinPointsPool;
    [SerializeField]
    private GameObject _startPointsPool;
    [SerializeField]
    private List<ForestFeedingCustomer> _customerPool;
    [SerializeField]
    private Transform _foodAsortment;

    /// <summary>
    /// At most this many customers are generated while the count below stays under it.
    /// </summary>
    private int _maxCustomerCountInScene = 2;
    /// <summary>
    /// Served-customer count that yields a full customer coefficient in CalculateStars.
    /// </summary>
    private int _maxCustomersToServe = 5;

    private Transform _trayPool;
    private Transform _appleJuicePool;
    private Transform _orangeJuicePool;
    private Transform _kiwiJuicePool;
    private Transform _meatBurgerPool;
    private Transform _greenBurgerPool;
    private Transform _paniniPool;
    private Transform _sausageBurgerPool;

    #region generator variables

    private Vector3 _prevMousePos;
    private Vector3 _currentMousePos;

    private bool _readyToStart = false;
    private bool _timeIsOver;
    private bool _popupWasShown;
    private bool _getFirstCustomer;

    private int _currentCustomerCountInScene = 0;

    private float _lastGenerationTime;
    private float _customGeneratorDeltaTime = 5f;
    private float _lastRandomSoundTime = 5f;
    private float _randomSoundDelta;

    private List<GameObject> _startPoints = new List<GameObject>();
    private List<GameObject> _endPoints = new List<GameObject>();
    /// <summary>
    /// Filled by InitializePoolObjects with every juice and burger pool; SetOrderObjectToPool
    /// searches it to return eaten items.
    /// </summary>
    private List<Transform> _allIngredientsPool = new List<Transform>();
    /// <summary>
    /// Trays free to be filled. Index 0 is always the tray being worked on. A tray is removed while
    /// a customer holds it and added back once it is emptied or refused.
    /// </summary>
    public List<ForestFeedingTray> _allTrays = new List<ForestFeedingTray>();
    /// <summary>
    /// Holds every tray permanently, so TraysScaler keeps scaling trays even while they are out of
    /// _allTrays.
    /// </summary>
    private List<ForestFeedingTray> _traysToScale = new List<ForestFeedingTray>();
    /// <summary>
    /// One reward value is pushed per customer whose tray is emptied; CalculateStars pops them all.
    /// </summary>
    private Stack<float> _serveQuality = new Stack<float>();
    /// <summary>
    /// Delayed speech calls from Start are pushed here and exposed through DestroyableTweens.
    /// </summary>
    private Stack<Tween> _destroyableTweens = new Stack<Tween>();

    private GameObject _draggableObject;
    private Collider2D colliderTouched;
    private ForestFeedingTray currentTray;
    private Extensions.RangeI _randomCustomerNumber;
    private ForestFeedingCustomer _currentServicedCustomer;

    public Stack<Tween> DestroyableTweens
    {
        get { return _destroyableTweens; }
    }
    public ForestFeedingCustomer CurrentServicedCustomer
    {
        get { return _currentServicedCustomer; }
        set { _currentServicedCustomer = value; }
    }

    #endregion


    /// <summary>
    /// Must run InitializePoolObjects first, because it assigns _trayPool, which the tray list
    /// initialisation reads on the next line.
    /// </summary>
    private void Awake()
    {
        MoneyController.Instance.SetActiveState(true);
        TimeController.Instance.ActivateTimer(new Vector3(0, 220, 0), false);
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-2f, -0.9f, 0), Vector3.one * 8.5f, false);

        InitializePoolObjects(_foodAsortment);
        InitializeArrayOfObjects(_allTrays, _trayPool.transform);
        InitializeArrayOfObjects(_startPoints, _startPointsPool.transform);
        InitializeArrayOfObjects(_endPoints, _sittinPointsPool.transform);

        // Places the camera to the left (x = -16); Start later pans it to x = 0.
        Camera.main.transform.position = GetCameraPosition(Camera.main.aspect);

        foreach (var customer in _customerPool)
        {
            customer.InitCustomer();
        }

        foreach (var tray in _allTrays)
        {
            _traysToScale.Add(tray);
        }

        // Random source of customer indices that CustomerGenerator draws from.
        _randomCustomerNumber = new Extensions.RangeI(0, _customerPool.Count);
    }
    private void Start()
    {
        // The pan lasts as long as the speech clip whose length PlaySpeech returns, so the camera
        // arrives when the speech ends.
        Camera.main.transform
            .DOMoveX(0, AudioPlayer.Instance.PlaySpeech("hp-34"))
            .SetEase(Ease.Linear)
            .SetDelay(0.3f)
            .OnComplete(() =>
            {
                var seq = DOTween.Sequence();
                // The food panel rises only after the pan. Input is enabled (_readyToStart) only
                // after the panel arrives, so taps during the intro are ignored.
                seq.Append(_foodAsortment
                    .DOMoveY(3.95f, 1))
                    .OnComplete(() =>
                    {
                        _readyToStart = true;
                        // After 3 s one speech plays, and a second follows 0.2 s after the first
                        // clip's length.
                        _destroyableTweens.Push(DOVirtual.DelayedCall(3f, delegate
                        {
                            _destroyableTweens.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-18") + 0.2f, delegate
                            {
                                AudioPlayer.Instance.PlaySpeech("hp-37");
                            }));
                        }));
                    });

                TimeController.Instance.ShowTimer(Vector3.zero, 1);
                TimeController.Instance.StartCount(60);
                // Unsubscribed in OnDestroy.
                TimeController.Instance.TimeIsOverEvent += OnTimeIsOverHandler;
            });
    }
    private void Update()
    {
        // The end popup waits until time is over, no coins remain on the table, and no customer is
        // waiting for or receiving an order. _popupWasShown makes EndOfTheGame run once.
        if (_timeIsOver && !_popupWasShown && MoneyController.Instance.CoinsOnTable.Count == 0 &&
            !IsSomebodyReceiveOrder(_customerPool) && !IsSomebodyWaitingOrder(_customerPool))
        {
            _popupWasShown = true;

            EndOfTheGame();
        }
        foreach (var customer in _customerPool)
        {
            customer.ForestCharUpdate();
        }

        // Taps are processed only after the intro sequence in Start sets _readyToStart.
        if (_readyToStart) TouchController();
        TraysScaler();

        if (TimeController.Instance.TimeToArrowAngle > 0.1f)
        {
            // Plays one of two ambient sounds at random intervals. Integer Random.Range excludes
            // its maximum, so the gap is 8 or 9 s and chosenSound is 0 or 1.
            if (Time.time > _lastRandomSoundTime + _randomSoundDelta)
            {
                _lastRandomSoundTime = Time.time;
                _randomSoundDelta = UnityEngine.Random.Range(8, 10);
                var chosenSound = UnityEngine.Random.Range(0, 2);
                switch (chosenSound)
                {
                    case 0:
                        AudioPlayer.Instance.Play("Ptizu", 0f);
                        break;
                    case 1:
                        AudioPlayer.Instance.Play("datel", 0f);
                        break;
                }
            }

            // The first customer is generated once. Later generations are triggered from
            // CheckFoodOnTray when a served tray still holds two items.
            if (_readyToStart && !_getFirstCustomer)
            {
                _getFirstCustomer = true;
                CustomerGeneratorController();
            }
        }
    }

    public List<Transform> GetAllIngredientsPool()
    {
        return this._allIngredientsPool;
    }

    private void OnTimeIsOverHandler()
    {
        // Only stops further customer generation and hides the timer; Update ends the game once
        // the remaining customers are done.
        _timeIsOver = true;

        TimeController.Instance.HideTimer(new Vector3(0, 220, 0), 1);
    }
    void EndOfTheGame()
    {
        // Disables every CircleCollider2D in the scene so nothing can be tapped under the final
        // popup.
        var colliders = FindObjectsOfType<CircleCollider2D>();
        foreach (var collider in colliders)
        {
            (collider.GetComponent<CircleCollider2D>()).enabled = false;
        }
        TimeController.Instance.StopCount();
        _foodAsortment.DOMoveY(-3.5f, 1f);
        PopUpController.Instance.ShowPopUpMenu(CalculateStars());
    }
    void OnDestroy()
    {
        MoneyController.Instance.SetActiveState(false);
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.DeactivateTimer();
        TimeController.Instance.TimeIsOverEvent -= OnTimeIsOverHandler;

    }
    #region Logic methods

    /// <summary>
    /// Generates a customer only if fewer than _maxCustomerCountInScene are present, time remains,
    /// a start point is free, some customer is ready to start, and no customer is currently being
    /// serviced. The free-point and ready-customer checks are what let the retry loop in
    /// CustomerGenerator end.
    /// </summary>
    public void CustomerGeneratorController()
    {
        if (_currentCustomerCountInScene < _maxCustomerCountInScene && !_timeIsOver && FreePlacesIsAvailable()
            && ReadyCustomersIsAvailable() && _currentServicedCustomer == null)
        {
            CustomerGenerator();
        }
    }
    /// <summary>
    /// On a mouse press, finds the collider under the pointer and dispatches on its GameObject
    /// name. Ingredient names add food or juice to the tray at _allTrays[0], so the list must not
    /// be empty at that point.
    /// </summary>
    void TouchController()
    {
        if (Input.GetMouseButtonDown(0))
        {
            var mouseTouchPosition = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
            colliderTouched = Physics2D.OverlapPoint(mouseTouchPosition);

            if (colliderTouched)
            {
                currentTray = _allTrays[0];
                currentTray._trayObject.SetActive(true);

                switch (colliderTouched.name)
                {
                    case "MeatBurger":

                        BurgerMaker(colliderTouched.gameObject, _meatBurgerPool, currentTray);

                        break;
                    case "GreenBurger":

                        BurgerMaker(colliderTouched.gameObject, _greenBurgerPool, currentTray);

                        break;
                    case "Panini":

                        BurgerMaker(colliderTouched.gameObject, _paniniPool, currentTray);

                        break;
                    case "SausageBurger":

                        BurgerMaker(colliderTouched.gameObject, _sausageBurgerPool, currentTray);

                        break;

                    case "apple_thermos":

                        JuiceMaker(colliderTouched.transform, _appleJuicePool, currentTray);

                        break;
                    case "kiwi_thermos":

                        JuiceMaker(colliderTouched.transform, _kiwiJuicePool, currentTray);

                        break;
                    case "orange_thermos":

                        JuiceMaker(colliderTouched.transform, _orangeJuicePool, currentTray);

                        break;

                    // For AGE_FIVE_PLUS, touching a fully loaded tray starts a drag. Seeding
                    // _currentMousePos makes the first drag frame's delta start from this press.
                    case "tray_pool":
                        if (AgeController.IsAge(Age.AGE_FIVE_PLUS)
                         && currentTray.IsAllFoodOnTray())
                        {
                            _draggableObject = currentTray._trayObject;
                            _currentMousePos = Input.mousePosition;
                        }
                        break;
                }

                if (AgeController.IsAge(Age.AGE_TWO_PLUS))
                {

                    // Tap delivery: touching a loaded tray while someone waits hands it to
                    // _currentServicedCustomer, but only if that customer is still waiting and
                    // their patience exceeds 0.015.
                    if (colliderTouched.name.Contains("tray")
                     && currentTray.IsAllFoodOnTray()
                     && currentTray.GetFoodOntray().Count >= currentTray.GetPlacesOntray().Count
                     && _customerPool.Any(customer => customer.state == CustomerForestState.STATE_WAITING_ORDER))
                    {
                        var _currentCust = _currentServicedCustomer;

                        if (_currentCust.state == CustomerForestState.STATE_WAITING_ORDER && _currentCust._patienceAmount > 0.015f)
                        {
                            var currentColliderTouch = colliderTouched;
                            currentTray = _allTrays[0];
                            currentTray._trayObject.SetActive(true);
                            // The tray collider stays disabled during the 0.6 s move so it cannot
                            // be tapped again; OnComplete re-enables it.
                            currentColliderTouch.enabled = false;
                            _allTrays.Remove(currentTray);

                            var posToSit = _currentCust.customer.transform.Find("tray_place").transform.position;
                            // The sorting order of the customer's hand sprite is read so the tray
                            // can be drawn two below it and its food one above the tray.
                            var handSpriteOrder = _currentCust.customer.transform.GetChild(0).Find("Telo/Ruka_2/a_0013").GetComponent<SpriteRenderer>().sortingOrder;

                            _currentCust.SetCustomersTray(currentTray);
                            _currentCust.state = CustomerForestState.STATE_GET_ORDER;
                            _currentCust.ConfirmReceivingOrder();

                            currentTray._trayObject.transform.DOMove(posToSit, 0.6f)
                                .OnStart(() =>
                                {
                                    currentTray._trayObject.GetComponent<SpriteRenderer>().sortingOrder = handSpriteOrder - 2;
                                    foreach (var food in currentTray.GetFoodOntray())
                                    {
                                        food.GetComponent<SpriteRenderer>().sortingOrder = currentTray._trayObject.GetComponent<SpriteRenderer>().sortingOrder + 1;
                                    }
                                })
                                .OnComplete(() =>
                                {
                                    currentColliderTouch.enabled = true;
                                    _currentCust.HideProgressBar();
                                    // Once the tray is in place, the coroutine starts consuming it
                                    // one item at a time.
                                    StartCoroutine(CheckFoodOnTray(_currentCust));
                                });
                        }
                    }
                }
            }
        }

        if (AgeController.IsAge(Age.AGE_FIVE_PLUS)) DragController();
    }
    /// <summary>
    /// While the button is held, moves the dragged tray by the world-space mouse movement since the
    /// last frame. On release, delivers the tray to the customer under the pointer or sends it back
    /// to the pool.
    /// </summary>
    void DragController()
    {
        if (Input.GetMouseButton(0) && _draggableObject)
        {
            _prevMousePos = _currentMousePos;
            _currentMousePos = Input.mousePosition;

            var deltaMouseInWorldPos = (Vector3)GetCurrentMouseDeltaWorld();

            _draggableObject.transform.position += deltaMouseInWorldPos;
        }

        if (Input.GetMouseButtonUp(0) && _draggableObject)
        {
            // The dragged tray's own collider is disabled so the point query below finds what lies
            // beneath the tray.
            _draggableObject.GetComponent<Collider2D>().enabled = false;

            var mousePos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
            var col = Physics2D.OverlapPoint(mousePos);

            // Delivery needs a collider tagged "customer" and a dragged object whose name contains
            // "tray".
            if (col && col.tag == "customer" && _draggableObject.name.Contains("tray"))
            {
                col.enabled = false;
                _allTrays.Remove(currentTray);

                var _currentCust = TakeCustomerByName(_customerPool, col.name);
                var posToSit = _currentCust.customer.transform.Find("tray_place").transform.position;
                var handSpriteOrder = _currentCust.customer.transform.GetChild(0).Find("Telo/Ruka_2/a_0013").GetComponent<SpriteRenderer>().sortingOrder;

                _currentCust.SetCustomersTray(currentTray);

                // Uses the same patience threshold (0.015) as tap delivery. A customer who is not
                // waiting or has run out of patience gets the tray sent back to the pool and
                // returned to _allTrays.
                if (_currentCust.state == CustomerForestState.STATE_WAITING_ORDER && _currentCust._patienceAmount > 0.015f)
                {
                    _currentCust.state = CustomerForestState.STATE_GET_ORDER;
                    _currentCust.ConfirmReceivingOrder();

                    _draggableObject.transform
                        .DOMove(posToSit, 0.6f)
                        .OnStart(delegate
                        {
                            currentTray._trayObject.GetComponent<SpriteRenderer>().sortingOrder = handSpriteOrder - 2;
                            foreach (var food in currentTray.GetFoodOntray())
                            {
                                food.GetComponent<SpriteRenderer>().sortingOrder = currentTray._trayObject.GetComponent<SpriteRenderer>().sortingOrder + 1;
                            }
                        })
                        .OnComplete(delegate
                        {
                            _currentCust.HideProgressBar();
                            StartCoroutine(CheckFoodOnTray(_currentCust));
                        });
                }
                else
                {
                    _allTrays.Add(currentTray);
                    currentTray.MoveTrayToPool();
                }

                _draggableObject = null;
                return;
            }
            else
            {
                // Dropping anywhere else tweens the tray back to the tray pool over 0.5 s.
                _draggableObject.transform.DOMove(this._trayPool.transform.position, 0.5f);
                _draggableObject = null;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            colliderTouched = null;
        }
    }

    void InitializeArrayOfObjects(List<GameObject> arrayObjects, Transform parentPoolObject)
    {
        for (int i = 0; i < parentPoolObject.childCount; i++)
        {
            arrayObjects.Add(parentPoolObject.GetChild(i).gameObject);
        }
    }
    /// <summary>
    /// Wraps each child of _trayPool in a ForestFeedingTray bound to this controller.
    /// </summary>
    void InitializeArrayOfObjects(List<ForestFeedingTray> arrayObjects, Transform parentPoolObject)
    {
        for (int i = 0; i < parentPoolObject.childCount; i++)
        {
            arrayObjects.Add(new ForestFeedingTray(_trayPool.transform.GetChild(i).gameObject, parentPoolObject, this));
        }
    }
    /// <summary>
    /// Finds the tray pool and the seven ingredient pools by fixed child paths under the food
    /// assortment and registers each ingredient pool in _allIngredientsPool.
    /// </summary>
    void InitializePoolObjects(Transform parentOfAllPoolObjects)
    {
        _trayPool = parentOfAllPoolObjects.Find("tray_pool");

        _appleJuicePool = parentOfAllPoolObjects.Find("apple_thermos/apple_juice_pool");
        _allIngredientsPool.Add(_appleJuicePool);

        _orangeJuicePool = parentOfAllPoolObjects.Find("orange_thermos/orange_juice_pool");
        _allIngredientsPool.Add(_orangeJuicePool);

        _kiwiJuicePool = parentOfAllPoolObjects.Find("kiwi_thermos/kiwi_juice_pool");
        _allIngredientsPool.Add(_kiwiJuicePool);

        _meatBurgerPool = parentOfAllPoolObjects.Find("meat_green_basket/food_meatburger_pool");
        _allIngredientsPool.Add(_meatBurgerPool);

        _greenBurgerPool = parentOfAllPoolObjects.Find("meat_green_basket/food_greenburger_pool");
        _allIngredientsPool.Add(_greenBurgerPool);

        _paniniPool = parentOfAllPoolObjects.Find("panini_sausage_basket/food_panini_pool");
        _allIngredientsPool.Add(_paniniPool);

        _sausageBurgerPool = parentOfAllPoolObjects.Find("panini_sausage_basket/food_sausageburger_pool");
        _allIngredientsPool.Add(_sausageBurgerPool);
    }

    bool IsSomebodyWaitingOrder(List<ForestFeedingCustomer> customerpool)
    {
        return customerpool.Any(customer => customer.state == CustomerForestState.STATE_WAITING_ORDER);
    }
    bool IsSomebodyReceiveOrder(List<ForestFeedingCustomer> customerpool)
    {
        return customerpool.Any(customer => customer.state == CustomerForestState.STATE_GET_ORDER);
    }

    /// <summary>
    /// Returns the first customer whose GameObject name contains the given name, or null if none
    /// does.
    /// </summary>
    ForestFeedingCustomer TakeCustomerByName(List<ForestFeedingCustomer> customers, string name)
    {
        foreach (var customer in customers)
        {
            if (customer.customer.name.Contains(name))
            {
                return customer;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds a burger only if the tray has a free place and no object marked "food" yet, so a tray
    /// holds at most one burger.
    /// </summary>
    private void BurgerMaker(GameObject kindOfBurger, Transform burgerPool, ForestFeedingTray currentTray)
    {
        if (currentTray.FreePlacesIsAvailableOnTray() && !currentTray.IsOrderobjectOnTray("food")
         && currentTray.GetFoodOntray().Count <= currentTray.GetPlacesOntray().Count)
        {

            Collider2D burgerCollider = kindOfBurger.GetComponent<Collider2D>();
            // Blocks repeat taps on this basket until the burger has landed on the tray.
            burgerCollider.enabled = false;

            var compartment = burgerPool.parent;
            // The lid is found by the tapped object's name plus "cap" inside the basket
            // compartment.
            Transform compartmentCap = compartment.Find(kindOfBurger.name + "cap");

            GameObject burger = burgerPool.GetChild(0).gameObject;
            burger.SetActive(true);

            // The burger first rises 0.8 above its pool, then travels to the free tray place.
            Vector3 getoutPoint = new Vector3(burgerPool.position.x, burgerPool.position.y + 0.8f, 0);

            Transform freePlace = currentTray.CheckFreePlaceOnTray();

            Vector3[] path = new Vector3[] { getoutPoint, freePlace.transform.position };
            // Travel time is the horizontal distance divided by speed 6; for example, 3 units
            // apart gives 0.5 s.
            float d = Mathf.Abs(freePlace.transform.position.x - burgerPool.transform.position.x);
            float foodSpeed = 6;

            // The place is marked "_employed" and the burger registered on the tray before any
            // animation, so a second tap already sees the slot taken.
            freePlace.name += "_employed";
            currentTray.PutFoodOnTray(burger);
            AudioPlayer.Instance.Play("korzina otkrivaetsa", 0f, 0.5f);

            // The lid opens to 140 degrees and closes back to 67 after the burger lands.
            compartmentCap.DORotate(new Vector3(compartmentCap.transform.eulerAngles.x, compartmentCap.transform.eulerAngles.y, 140), 0.5f, RotateMode.Fast)
                .OnComplete(() =>
                {
                    burger.transform.DOMove(getoutPoint, 0.3f).SetEase(Ease.Linear).
                        OnComplete(() =>
                        {
                            // Lifts the burger and its children by the place index plus 4; place
                            // index 1 adds 5 to each sorting order.
                            SetFoodSortingOrder(burger, currentTray.GetPlacesOntray().IndexOf(freePlace) + 4);
                            burger.transform.DOMove(freePlace.transform.position, d / foodSpeed).SetEase(Ease.Linear)
                        .OnComplete(() =>
                        {
                            burgerCollider.enabled = true;

                            burger.transform.SetParent(freePlace);

                            compartmentCap.DORotate(new Vector3(compartmentCap.transform.eulerAngles.x, compartmentCap.transform.eulerAngles.y, 67), 0.5f, RotateMode.Fast);

                            // The tray lights up once it holds more than one item.
                            if (currentTray.GetFoodOntray().Count > 1) currentTray.TrayIlluminator();
                        });
                        });
                });
        }
    }
    /// <summary>
    /// Adds a juice glass only if the tray has a free place and holds no object marked "juice". The
    /// timeline is: stream grows and button presses for 0.5 s; at 0.7 s the stream falls while the
    /// glass fills; the glass then moves to the tray; at 2 s the stream is reset.
    /// </summary>
    private void JuiceMaker(Transform thermos, Transform juicePool, ForestFeedingTray currentTray)
    {
        if (currentTray.FreePlacesIsAvailableOnTray() && !currentTray.IsOrderobjectOnTray("juice")
        && currentTray.GetFoodOntray().Count <= currentTray.GetPlacesOntray().Count)
        {
            var s = DOTween.Sequence();
            var fall = DOTween.Sequence();
            var b = DOTween.Sequence();

            var kindofjuice = thermos.Find("fall_of_juice");
            var juiceInGlass = thermos.Find("glass/juice_in_glass");
            var juiceCollider = thermos.GetComponent<Collider2D>();
            var thermosbutton = thermos.Find("thermos_button");
            var glass = juicePool.GetChild(0);

            var _startPos = kindofjuice.transform.localPosition;

            Transform freePlace = currentTray.CheckFreePlaceOnTray();

            Vector3[] move = new Vector3[] { new Vector3(2.4f, -2.6f, 0), freePlace.transform.position };
            float distanceToTray = Mathf.Abs(freePlace.transform.position.x - glass.position.x);
            float foodSpeed = 6;

            // Blocks repeat taps on the thermos until the pour finishes.
            juiceCollider.enabled = false;

            freePlace.name += "_employed";
            currentTray.PutFoodOnTray(glass.gameObject);
            AudioPlayer.Instance.Play("Voda v stakan", 0f, 0.5f);

            s.Append(kindofjuice.DOScaleY(1.1f, 0.5f))
             .Join(thermosbutton.DOLocalMoveY(thermosbutton.localPosition.y - 0.085f, 0.5f));

            DOVirtual.DelayedCall(0.7f, delegate
            {
                // The level inside the thermos glass rises 0.07 and is put back after the free
                // glass is activated, so the same thermos visual can be used for the next pour.
                fall.Prepend(kindofjuice.DOLocalMoveY(kindofjuice.localPosition.y - 1.2f, 0.4f))
                .Join(kindofjuice.DOScaleY(0f, 0.4f))
                .Join(juiceInGlass.DOLocalMoveY(juiceInGlass.localPosition.y + 0.07f, 0.3f).OnComplete(delegate
                {
                    juiceCollider.enabled = true;
                    glass.gameObject.SetActive(true);
                    juiceInGlass.localPosition = new Vector3(
                        juiceInGlass.localPosition.x,
                        juiceInGlass.localPosition.y - 0.07f,
                        juiceInGlass.localPosition.z);
                }))
                .Append(thermosbutton.DOLocalMoveY(thermosbutton.localPosition.y + 0.085f, 0.5f));
            })
            .OnComplete(delegate
            {
                // This runs when the 0.7 s delayed call completes, so the glass sets off 0.3 s
                // later, via the point (2.4, -2.6), at the same speed rule as burgers.
                SetFoodSortingOrder(glass.gameObject, currentTray.GetPlacesOntray().IndexOf(freePlace) + 4);

                glass.transform.DOPath(move, distanceToTray / foodSpeed, PathType.Linear, PathMode.Sidescroller2D, 10)
                .SetEase(Ease.Linear)
                .SetDelay(0.3f)
                .OnComplete(() =>
                {
                    glass.transform.SetParent(freePlace.transform);

                    if (currentTray.GetFoodOntray().Count > 1) currentTray.TrayIlluminator();
                });
            });

            DOVirtual.DelayedCall(2f, delegate
            {
                kindofjuice.transform.DOLocalMoveY(_startPos.y, 0.1f);
            });
        }
    }

    /// <summary>
    /// Rerolls the start point while it is marked "_employed" and rerolls the customer while it is
    /// not ready to start. It relies on CustomerGeneratorController having confirmed that both
    /// exist.
    /// </summary>
    private void CustomerGenerator()
    {
        int startPointIndex = UnityEngine.Random.Range(0, _startPoints.Count);
        int endPointIndex = UnityEngine.Random.Range(0, _endPoints.Count);

        var customerIndex = _randomCustomerNumber.GetRandom();

        while (_startPoints[startPointIndex].name.Contains("_employed") ||
        _customerPool[customerIndex].state != CustomerForestState.STATE_CUSTOMER_IS_READY_TO_START)
        {
            if (_startPoints[startPointIndex].name.Contains("_employed"))
            {
                startPointIndex = UnityEngine.Random.Range(0, _startPoints.Count);
            }
            else
            {
                customerIndex = _randomCustomerNumber.GetRandom();
            }
        }

        // The customer walks from the chosen start point to the sitting point at the same list
        // index.
        _customerPool[customerIndex].StartCustomer(_startPoints[startPointIndex].transform, _endPoints[startPointIndex].transform);
        _currentServicedCustomer = _customerPool[customerIndex];

        _lastGenerationTime = Time.time;

        _currentCustomerCountInScene += 1;
    }
    /// <summary>
    /// Lowers the in-scene customer count by one, freeing room for CustomerGeneratorController.
    /// </summary>
    public void IncreaseCurrentCustomersCount()
    {
        _currentCustomerCountInScene -= 1;
    }
    public bool FreePlacesIsAvailable()
    {
        return _startPoints.Any(point => !point.name.Contains("_employed"));
    }
    bool ReadyCustomersIsAvailable()
    {
        return _customerPool.Any(customer => customer.state == CustomerForestState.STATE_CUSTOMER_IS_READY_TO_START);
    }

    private Vector2 GetCurrentMouseDeltaWorld()
    {
        // Converts both stored screen positions to world space and subtracts them, giving the drag
        // offset for this frame.
        return Camera.main.ScreenToWorldPoint(_currentMousePos) - Camera.main.ScreenToWorldPoint(_prevMousePos);
    }

    /// <summary>
    /// Adds the offset to this object's SpriteRenderer, if it has one, and recurses into every
    /// descendant.
    /// </summary>
    void SetFoodSortingOrder(GameObject _resortingObject, int _orderCoefficient)
    {
        if (_resortingObject.GetComponent<SpriteRenderer>() != null)
        {
            SpriteRenderer orderobject = _resortingObject.GetComponent<SpriteRenderer>();
            orderobject.sortingOrder = orderobject.sortingOrder + _orderCoefficient;
        }

        if (_resortingObject.transform.childCount > 0)
        {
            for (int i = 0; i < _resortingObject.transform.childCount; i++)
            {
                SetFoodSortingOrder(_resortingObject.transform.GetChild(i).gameObject, _orderCoefficient);
            }
        }
    }

    /// <summary>
    /// Consumes a delivered tray one item per call and restarts itself until the tray is empty,
    /// then settles the order.
    /// </summary>
    IEnumerator CheckFoodOnTray(ForestFeedingCustomer currentCustomer)
    {
        var minusFood = currentCustomer.GetCustomersTray();
        var customerFood = minusFood.GetFoodOntray();
        var childbody = currentCustomer.customer.transform.GetChild(0);
        var customeranimator = currentCustomer.customerAnimator;

        if (customerFood.Count > 0)
        {
            // While two items remain, the serviced-customer slot is cleared and a new customer may
            // be generated.
            if (customerFood.Count == 2)
            {
                _currentServicedCustomer = null;
                CustomerGeneratorController();
            }

            // The item nearest the customer's x position is eaten first. A name containing "food"
            // selects the eating animation; anything else selects drinking.
            var burgerPoint = minusFood.GetClosestOrderObject(currentCustomer.customer.transform.position.x);
            var closestObjectName = burgerPoint.name;
            var handSpriteOrder = childbody.Find("Telo/Ruka_2/a_0013").GetComponent<SpriteRenderer>().sortingOrder;

            if (closestObjectName.Contains("food"))
            {
                ActivateCheckMark(burgerPoint, currentCustomer._activeFood, currentCustomer);    // активация чек-марков

                bool isInOrder = false;

                customeranimator.SetTrigger("eat_food");

                SpriteRenderer mouthSprite = childbody.Find("Telo/Ruka_2/dishes_11").GetComponent<SpriteRenderer>();
                Sprite foodSprite = burgerPoint.GetComponent<SpriteRenderer>().sprite;
                // The hand sprite takes the item's sprite, drawn just below the hand, so the
                // customer appears to hold it.
                mouthSprite.sprite = foodSprite;
                mouthSprite.sortingOrder = handSpriteOrder - 1;

                yield return new WaitUntil(() => customeranimator.GetCurrentAnimatorStateInfo(0).IsName("forest_eating"));

                // Pulls the item toward the hand, 0.058 per frame, until the eat clip reaches
                // 0.0926 of its length. After that the item is removed from the tray, faded,
                // returned to its pool, and the rest are shifted toward the customer.
                while (customeranimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.0926f)
                {
                    burgerPoint.transform.rotation = mouthSprite.transform.rotation;
                    burgerPoint.transform.position = Vector3.MoveTowards(burgerPoint.transform.position, mouthSprite.transform.position, 0.058f);
                    yield return null;
                }

                if (!isInOrder)
                {
                    isInOrder = !isInOrder;
                    minusFood.GetFoodOntray().Remove(burgerPoint);

                    burgerPoint.GetComponent<SpriteRenderer>().DOFade(0, 0.05f);
                    SetOrderObjectToPool(burgerPoint.transform, _allIngredientsPool);

                    minusFood.TakeFoodCloserOntray(currentCustomer.customer.transform.position.x);
                }

                // Waits for the eat clip to finish before going back to idle.
                yield return new WaitUntil(() => (customeranimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1));
            }
            else
            {
                //берем булевую переменную из OrderList  
                var thisIsInOrder = IsObjectInOrder(burgerPoint, currentCustomer);
                ActivateCheckMark(burgerPoint, currentCustomer._activeDrink, currentCustomer);    // активация чек-марков

                bool isInOrder = false;
                customeranimator.SetTrigger("drink_juice");

                SpriteRenderer mouthsprite = childbody.Find("Telo/Ruka_2/dishes_11").GetComponent<SpriteRenderer>();
                mouthsprite.sprite = burgerPoint.GetComponent<SpriteRenderer>().sprite;
                mouthsprite.sortingOrder = handSpriteOrder - 1;

                yield return new WaitUntil(() => customeranimator.GetCurrentAnimatorStateInfo(0).IsName("forest_drinkin"));

                while (customeranimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.0926f)
                {
                    burgerPoint.transform.rotation = mouthsprite.transform.rotation;
                    burgerPoint.transform.position = Vector3.MoveTowards(burgerPoint.transform.position, mouthsprite.transform.position, 0.058f);
                    yield return null;
                }

                if (!isInOrder)
                {
                    isInOrder = !isInOrder;
                    minusFood.GetFoodOntray().Remove(burgerPoint);

                    burgerPoint.GetComponent<SpriteRenderer>().DOFade(0, 0.05f);
                    SetOrderObjectToPool(burgerPoint.transform, _allIngredientsPool);

                    minusFood.TakeFoodCloserOntray(currentCustomer.customer.transform.position.x);
                }

                yield return new WaitUntil(() => (customeranimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1));
            }

            customeranimator.SetTrigger("idle_sit");

            // Scores the item against the order using the tray's place count as the divisor, then
            // recurses for the next item.
            CheckOrder(burgerPoint, currentCustomer, minusFood.GetPlacesOntray().Count);  // проверяем набор продуктов на наличии данного посетителя
            StartCoroutine(CheckFoodOnTray(currentCustomer));
            yield break;
        }
        else if (customerFood.Count == 0)
        {
            // An emptied tray records the final reward and goes back to _allTrays and the pool.
            _serveQuality.Push(currentCustomer.GetCustomerReward());

            _allTrays.Add(currentCustomer.GetCustomersTray());
            currentCustomer.GetCustomersTray().MoveTrayToPool();

            if (currentCustomer.GetCustomerReward() > 0)
            {
                // Expectations comes true
                currentCustomer.PayForOrder();
                currentCustomer.HideIndicators();
                var clipLength = currentCustomer.customerAnimator.GetCurrentClipLength("sit_on_chair_joy");
                currentCustomer.customerAnimator.SetTrigger("char_joy");
                AudioPlayer.Instance.Play("Smex 1", 0f);

                // The state switches to STATE_SUCCESSFUL_ORDER only after the joy clip's length
                // has passed.
                DOVirtual.DelayedCall(clipLength, delegate ()
                {
                    currentCustomer.state = CustomerForestState.STATE_SUCCESSFUL_ORDER;
                });
            }
            else
            {
                // Range(1, 4) yields 1, 2 or 3, so the disappointed speech plays on one failure in
                // three.
                int chosenResponse = UnityEngine.Random.Range(1, 4);
                if (chosenResponse == 2)
                {
                    AudioPlayer.Instance.Stop();
                    AudioPlayer.Instance.PlaySpeech("hp-26");
                }
                currentCustomer.state = CustomerForestState.STATAE_FAILED_ORDER;
            }
        }
    }

    /// <summary>
    /// Each item found in the order adds 1 / maxCountOfOrder to the reward; on a two-place tray,
    /// two matching items raise the reward by 0.5 each, to 1.
    /// </summary>
    void CheckOrder(GameObject orderObject, ForestFeedingCustomer currentCustomer, int maxCountOfOrder)
    {
        List<GameObject> orderList = currentCustomer.GetCustomerOrderList();
        float scoreAmount = 0;

        if (IsObjectInOrder(orderObject, currentCustomer))
        {
            scoreAmount++;
        }
        currentCustomer.SetCustomerReward(currentCustomer.GetCustomerReward() + (scoreAmount) / maxCountOfOrder);
    }
    /// <summary>
    /// Matches when the object's name contains any order entry's name.
    /// </summary>
    bool IsObjectInOrder(GameObject orderObject, ForestFeedingCustomer currentCustomer)
    {
        List<GameObject> orderList = currentCustomer.GetCustomerOrderList();

        for (int i = 0; i < orderList.Count; i++)
        {
            if (orderObject.name.Contains(orderList[i].name))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Shows the success mark when the item's name contains the order slot's name, otherwise the
    /// fail mark. Customers left of x = 0 get an unflipped mark and those right of it a flipped
    /// one; the mark scales to one, then gets a punch.
    /// </summary>
    void ActivateCheckMark(GameObject item, GameObject order, ForestFeedingCustomer customer)
    {
        if (item.name.Contains(order.name))
        {
            var successMark = order.transform.Find("marks/success_mark");

            if (customer.customer.transform.position.x < 0 && successMark.GetComponent<SpriteRenderer>().flipX)
            {
                successMark.GetComponent<SpriteRenderer>().flipX = false;
            }
            else if (customer.customer.transform.position.x > 0 && !(successMark.GetComponent<SpriteRenderer>().flipX))
            {
                successMark.GetComponent<SpriteRenderer>().flipX = true;
            }
            successMark.transform.DOScale(Vector3.one, 0.2f)
                         .SetEase(Ease.Linear)
                         .OnComplete(() =>
                         {
                             successMark.transform.DOPunchScale(
                                 successMark.transform.localScale * 1.05f, 0.3f, 0, 0);
                         });
        }
        else
        {
            var failMark = order.transform.Find("marks/fail_mark");

            if (customer.customer.transform.position.x < 0 && failMark.GetComponent<SpriteRenderer>().flipX)
            {
                failMark.GetComponent<SpriteRenderer>().flipX = false;
            }
            else if (customer.customer.transform.position.x > 0 && !(failMark.GetComponent<SpriteRenderer>().flipX))
            {
                failMark.GetComponent<SpriteRenderer>().flipX = true;
            }
            failMark.transform.DOScale(Vector3.one, 0.2f)
                         .SetEase(Ease.Linear)
                         .OnComplete(() =>
                         {
                             failMark.transform.DOPunchScale(
                                 failMark.transform.localScale * 1.05f, 0.3f, 0, 0);
                         });
        }
    }

    /// <summary>
    /// Passes each active tray's height, together with a reference height derived from the tray
    /// pool, to the tray's own TrayScaler.
    /// </summary>
    void TraysScaler()
    {
        foreach (var tray in _traysToScale)
        {
            //  0 уровень оси ординат подноса на панели.
            if (tray._trayObject.activeSelf)
            {
                var trayYLevel = _trayPool.transform.TransformVector(_trayPool.transform.position).y;//  высота точки подноса
                var currentpos = tray._trayObject.transform.position.y;         //  высота подноса

                tray.TrayScaler(tray._trayObject, trayYLevel, currentpos);
            }
        }
    }

    /// <summary>
    /// Returns an eaten item to every pool whose name contains the item's name, resetting its local
    /// transform, setting sorting order 103, restoring full opacity and deactivating it for reuse.
    /// </summary>
    public void SetOrderObjectToPool(Transform orderObject, List<Transform> poolList)
    {
        foreach (Transform pool in poolList)
        {
            if (pool.name.Contains(orderObject.name))
            {
                orderObject.SetParent(pool);
                orderObject.transform.localPosition = Vector3.zero;
                orderObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                orderObject.transform.localScale = Vector3.one;
                orderObject.GetComponent<SpriteRenderer>().sortingOrder = 103;
                orderObject.GetComponent<SpriteRenderer>().DOFade(1, 0.1f);

                orderObject.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Multiplies the share of _maxCustomersToServe that were served by the average reward, each
    /// passed through Normalize(0, 1). The product is divided by 0.3, truncated, and passed through
    /// Normalize(1, 3). For example, 5 customers each with reward 1 give 1 × 1 = 1, 1 / 0.3 = 3.33,
    /// truncated to 3.
    /// </summary>
    private int CalculateStars()
    {
        float maxCust = _serveQuality.Count;
        float custRewardCoef = maxCust / _maxCustomersToServe;
        float eachCustRewardCoef = 0f;

        while (_serveQuality.Count != 0)
        {
            eachCustRewardCoef += _serveQuality.Pop();
        }
        eachCustRewardCoef /= maxCust;

        eachCustRewardCoef = eachCustRewardCoef.Normalize(0, 1);
        custRewardCoef = custRewardCoef.Normalize(0, 1);

        var totalStars = custRewardCoef * eachCustRewardCoef;
        var starsReward = ((int)(totalStars / 0.3f)).Normalize(1, 3);

        return starsReward;
    }

    /// <summary>
    /// Rounds the aspect ratio to one decimal. A ratio of 1.0 gives y = 0.7, while 16:9 (1.78,
    /// rounded to 1.8) gives y = 0.
    /// </summary>
    private Vector3 GetCameraPosition(float aspect)
    {
        var aspectLimit = Math.Round(aspect, 1);
        if (aspectLimit <= 1.2f) return new Vector3(-16, 0.7f, -10);
        else return new Vector3(-16, 0f, -10);
    }
    #endregion
}
