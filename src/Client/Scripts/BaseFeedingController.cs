/*
 * Drives a timed feeding round in which the player fills trays with food and serves waiting
 * customers. Awake wires the timer, popup and money singletons, builds the tray pool and the first
 * tray, then lets the subclass fill availableFood through LoadInfo. Start gathers seats, entry
 * points and customers from the scene hierarchy. SUpdate runs the round each frame: it serves or
 * drops trays automatically for younger ages, spawns customers, updates them, calls the subclass
 * hook FUpdate, and handles taps and tray dragging. When the timer ends, stored tweens are killed,
 * and once the coins are collected the stars are computed from ServeQuality and shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;
using DG.Tweening;

public abstract class BaseFeedingController<EnumFood> : BaseSceneController where EnumFood : struct, IConvertible
{
    [SerializeField]
    public Transform points;

    [SerializeField]
    public Transform customers;

    [SerializeField]
    public Transform trayPrefab;

    [SerializeField]
    protected Transform _outTrayPos;

    [SerializeField]
    protected Transform _resetTrayPos;
    
    [SerializeField]
    protected Transform _takeTrayPos;

    [SerializeField]
    protected Transform _startTrayPos;

    [SerializeField]
    protected Transform _trayL;

    [SerializeField]
    protected Transform _trayR;
    
    [SerializeField]
    public Transform tablePosition;
    
    /// <summary>
    /// Supplies every tray. TakeNewTray and DropCurrentTray do nothing once it has none left.
    /// </summary>
    private TransformPool _traysPool;

    public Dictionary<EnumFood, TransformPool> availableFood;
   
    private List<Customer<EnumFood>> _customers = new List<Customer<EnumFood>>();
       
    /// <summary>
    /// Filled in Start from children of points whose names contain visit (entry points) or final
    /// (seats).
    /// </summary>
    private List<Transform> _customerStartPoints = new List<Transform>();
  
    private List<Transform> _customerFinalPoints = new List<Transform>();

    /// <summary>
    /// Shared draw of customer indices used by StartCustomer.
    /// </summary>
    private RandomList<int> _randomCustomerNumber;

    protected Tray<EnumFood> currentTray { get; private set; }

    private FeedingState _sceneState;

    /// <summary>
    /// Tweens pushed here are killed when time runs out. Subclasses push through DestroyableTweens.
    /// </summary>
    private Stack<Tween> _destroyableTweens = new Stack<Tween>();

    private GameObject _draggableGameObject;

    private Vector3 _startPos;

    private float _delay;

    private float _endTime;

    private bool _timeIsOver;
    public bool TimeIsOver
    {
        get { return _timeIsOver; }
    }

    public Stack<Tween> DestroyableTweens {
        get { return _destroyableTweens; }
        set { _destroyableTweens = value; }
    }

    /// <summary>
    /// Runs from TimeController's event. It stops the round, clears each customer's cloud and food,
    /// and kills the stored tweens. The stack itself is not emptied.
    /// </summary>
    private void OnTimeIsOverHandler()
    {
        _timeIsOver = true;

        TimeController.Instance.HideTimer(new Vector2(0, 115), 1f);

        TimeController.Instance.StopCount();

        foreach (var c in _customers)
        {
            c.HideCloud();
            c.HideFood();
        }
        foreach (var tween in _destroyableTweens)
        {
            tween.KillIfPlaying ();
        }
    }

    private void OnAllMoneyTaken()
    {
        // Turning off every active Collider2D stops further taps from reaching the scene before
        // the result popup opens.
        foreach (var c in FindObjectsOfType<Collider2D>())
            c.enabled = false;

        int resultStars = CalculateStars();        
        PopUpController.Instance.ShowPopUpMenu(resultStars);
    }

    private void Awake()
    {
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-0.02f, -3.4f, 0), Vector3.one * 5.3f, false);
        TimeController.Instance.ActivateTimer(new Vector2(0, 115), false);
        TimeController.Instance.ShowTimer(new Vector2(0, -10), 1f);
        // The handler is subscribed before StartCount(60), so it is registered when the 60-second
        // count runs out.
        TimeController.Instance.TimeIsOverEvent += OnTimeIsOverHandler;
        TimeController.Instance.StartCount(60);
        // availableFood must exist before LoadInfo runs, because subclasses add their food pools
        // to it there.
        availableFood = new Dictionary<EnumFood, TransformPool>();
        _traysPool = new TransformPool(trayPrefab, 10, true);
        currentTray = new Tray<EnumFood>(this, _traysPool.Get());
        MoneyController.Instance.SetActiveState(true);        
        LoadInfo();
    }

    private void OnDestroy()
    {  
        // Undoes the setup from Awake, including the event subscription, so the timer no longer
        // calls into this controller after it is destroyed.
        MoneyController.Instance.SetActiveState(false);
        TimeController.Instance.HideTimer(new Vector2(0, 115), 1f);
        TimeController.Instance.StopCount();
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.TimeIsOverEvent -= OnTimeIsOverHandler;
        TimeController.Instance.DeactivateTimer();
    }

    /// <summary>
    /// Number of served customers that counts as a full score in CalculateStars.
    /// </summary>
    private int _maxCustomersToServe = 5;
    private Stack<float> _serveQuality = new Stack<float>();
    public Stack<float> ServeQuality
    {
        get { return _serveQuality; }
        set { _serveQuality = value; }
    }

    private bool _isPopupShown;

    /// <summary>
    /// Combines how many customers were served with their average quality. Example: 3 served with
    /// qualities averaging 0.8 gives 3/5 = 0.6, then 0.6 * 0.8 = 0.48, and 0.48 / 0.3 = 1.6, which
    /// is truncated to 1 before Normalize(1, 3).
    /// </summary>
    private int CalculateStars()
    {
        float count = _serveQuality.Count;
        float countResult = count / _maxCustomersToServe;        
        float qualityResult = 0;
        // Popping empties ServeQuality, so the stack holds nothing after the stars are calculated.
        while (_serveQuality.Count != 0)
            qualityResult += _serveQuality.Pop();
        qualityResult /= count;
        qualityResult = qualityResult.Normalize(0f, 1f);
        countResult = countResult.Normalize(0f, 1f);
        float result = countResult * qualityResult;
        int counter = (int)(result / 0.3f);
        counter = counter.Normalize(1, 3);
        return counter;
    }

    /// <summary>
    /// Unknown food types and full trays are ignored. Otherwise an item is taken from that type's
    /// pool, raised to sorting order 130 and placed on the current tray.
    /// </summary>
    public void TakeFood(EnumFood enumFood)
    {
        TransformPool transformPool;
        if (availableFood.TryGetValue(enumFood, out transformPool))
        {
            if (currentTray.IsFull())
                return;
            Transform newFood = transformPool.Get();
            newFood.GetComponent<SpriteRenderer>().sortingOrder = 130;
            currentTray.AddFood(enumFood, newFood);
        }
    }

    public bool isFirstItemTakenInTray { get; set; }

    /// <summary>
    /// Replaces currentTray with a fresh pooled tray that slides from _outTrayPos to the old tray's
    /// start position in 0.5 seconds. The old tray object is left where it is.
    /// </summary>
    public void TakeNewTray()
    {
        if (_traysPool.CountLeft <= 0)
            return;
        Tray<EnumFood> temp = currentTray;
        Transform newTray = _traysPool.Get();
        currentTray = new Tray<EnumFood>(this, newTray);
        newTray.position = _outTrayPos.position;
        newTray.transform.DOMove(temp.trayStartPos, 0.5f);
        newTray.GetComponent<Collider2D>().enabled = true;
    }

    /// <summary>
    /// Does the same swap as TakeNewTray, but the old tray also slides to _resetTrayPos. Only when
    /// that move completes are its items dropped and the tray returned to the pool.
    /// </summary>
    public void DropCurrentTray()
    {
        if (_traysPool.CountLeft <= 0)
            return;
        Tray<EnumFood> trayDropped = currentTray;
        Transform newTray = _traysPool.Get();
        currentTray = new Tray<EnumFood>(this, newTray);
        newTray.position = _outTrayPos.position;
        newTray.transform.DOMove(trayDropped.trayStartPos, 0.5f);
        newTray.GetComponent<Collider2D>().enabled = true;
        trayDropped.trayTransform.DOMove(_resetTrayPos.position, 0.5f).OnComplete(() => {
            trayDropped.DropFood();
            _traysPool.Return(trayDropped.trayTransform);
            trayDropped = null;
        });
    }

    /// <summary>
    /// Puts a food item back into its type's pool. Types with no pool are ignored.
    /// </summary>
    public void ReturnFood(EnumFood enumFood, Transform transformFood)
    {
        TransformPool transformPool;
        if (availableFood.TryGetValue(enumFood, out transformPool))
        {
            transformPool.Return(transformFood);
        }
    }

    /// <summary>
    /// Empties a served tray and gives it back to the tray pool.
    /// </summary>
    public void ReturnTray(Tray<EnumFood> trayReturned)
    {
        trayReturned.DropFood();
        _traysPool.Return(trayReturned.trayTransform);
        trayReturned = null;
    }

    private Dictionary<EnumFood, TransformPool> GetFoodDict()
    {
        return availableFood;
    }    

    private void Start()
    {
        AudioPlayer.Instance.Play("Zvyk morya", 1, 0.2f, true);
        // Each child of a points group whose lower-cased name contains visit becomes an entry
        // point, and each child of a group containing final becomes a seat. Other groups are
        // ignored.
        for (int i = 0;i < points.childCount;i++)
        {
            for (int j = 0;j < points.GetChild(i).childCount;j++)
            {
                if (points.GetChild(i).name.ToLower().Contains("visit"))
                {
                    _customerStartPoints.Add(points.GetChild(i).GetChild(j));
                }
                else if (points.GetChild(i).name.ToLower().Contains("final"))
                {
                    _customerFinalPoints.Add(points.GetChild(i).GetChild(j));
                }

            }
        }
        // Every child of customers becomes a Customer, and the random list draws among their
        // indices.
        for (int i = 0; i < customers.childCount; i++)
        {
            _customers.Add(new Customer<EnumFood>(this, customers.GetChild(i)));
        }
        _randomCustomerNumber = new RandomList<int>(customers.childCount.ToListOfIntegers());
        _delay = 2f;
    }

    protected virtual void LoadInfo()
    {        
    }

    protected override void SUpdate()
    {
        // True when at least one customer is waiting for an order. Food taps below depend on it.
        bool anyCharacter = _customers.Find((Customer<EnumFood> cust) => cust.state == CustomerState.STATE_WAITING_ORDER) != null;
        
        // For AGE_TWO_PLUS, any non-empty tray is checked every frame. It goes to the first
        // waiting customer whose ordered keys include the type of each item on the tray;
        // quantities and completeness are not compared. If someone is waiting but none matches,
        // isTheSame ends false and the tray is dropped. With no waiting customer it stays true and
        // nothing happens.
        if (AgeController.IsAge(Age.AGE_TWO_PLUS) && currentTray != null && currentTray.foodContaining.Count > 0)
        {
            bool isTheSame = true;
            foreach (var c in _customers)
            {
                if (c.state == CustomerState.STATE_WAITING_ORDER)
                {
                    isTheSame = true;
                    foreach (var o in c.orderedFood)
                    {
                        foreach (var tr in currentTray.foodContaining)
                        {
                            if (!c.orderedFood.Keys.ToList().Contains(tr.ownEnum))
                            {
                                isTheSame = false;
                                break;
                            }
                        }
                    }
                    if (isTheSame)
                    {
                        foreach (var cont in currentTray.foodContaining)
                        {
                            // Items shrink to 15 percent of their scale as the tray is handed
                            // over.
                            cont.ownTransform.localScale *= 0.15f;
                        }
                        c.ReceiveOrder(currentTray);                        
                        break;
                    }                    
                }
            }
            if (!isTheSame)
                DropCurrentTray();
        }        

        // The result popup waits until time is over and every coin is collected. _isPopupShown
        // keeps it to a single showing.
        if (_timeIsOver && MoneyController.Instance.CoinsOnTable.Count <= 0 && !_isPopupShown)
        {
            OnAllMoneyTaken();
            _isPopupShown = true;
        }

        bool chairAvailable = IsChairAvailable();
        bool customerAvailable = IsCustomerAvailable();
        // GetCharactersChairCount counts customers not in STATE_WAITING, so emptyChair means no
        // customer is currently active.
        bool emptyChair = GetCharactersChairCount() < 1;

        // A customer starts only while a free seat and an idle customer both exist, which
        // StartCustomer's loop relies on. It also needs the player to have taken an item or nobody
        // to be active.
        if (chairAvailable && customerAvailable && !_timeIsOver)
        {
            if (isFirstItemTakenInTray || emptyChair)
            {
                StartCustomer();
            }
        }

        for (int i = 0; i < _customers.Count; i++)
        {
            _customers[i].Update();
        }

        // The subclass hook runs after customers update and before tap handling.
        FUpdate();        
        
        switch (_sceneState)
        {
            case FeedingState.FEEDING_SCENE_RUNNING:
                // AGE_FIVE_PLUS players take food by tapping and serve by dragging the tray onto a
                // customer. Younger players serve by tapping the customer.
                if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
                {
                    if (mouseDown && !_timeIsOver)
                    {
                        //Touching available food
                        Collider2D touchedColliderWorld = TouchedColliderWorld();
                        if (touchedColliderWorld)
                            foreach (var food in availableFood)
                            {
                                if (food.Key.ToString() == touchedColliderWorld.transform.name && anyCharacter)
                                {
                                    isFirstItemTakenInTray = true;
                                    TakeFood(food.Key);
                                    break;
                                }
                            }
                        //touching tray and setting draggableTray to our touched tray
                        if (touchedColliderWorld)
                        {
                            // Any touched collider not named Tray returns from SUpdate here, which
                            // also skips the UpdateScale call at the end for this frame.
                            if (touchedColliderWorld.name != "Tray") return;
                            _draggableGameObject = touchedColliderWorld ? touchedColliderWorld.gameObject : null;
                            if (_draggableGameObject)
                            {
                                _startPos = _draggableGameObject.transform.position;
                            }
                        }
                    }
                    //dragging tray
                    if (mouseDrag && _draggableGameObject)
                    {
                        Vector3 fingerPos = Camera.main.ScreenToWorldPoint(currMouseScreenPos.Value);
                        fingerPos.z = _draggableGameObject.transform.position.z;
                        // Moving half the remaining distance each frame makes the tray trail the
                        // finger. Its z is kept so the tray stays at its own depth.
                        _draggableGameObject.transform.position = Vector3.Lerp(
                            _draggableGameObject.transform.position, fingerPos, 0.5f);
                    }

                    //Drop
                    if (mouseUp && _draggableGameObject)
                    {
                        var draggableObjectCollider = _draggableGameObject.GetComponent<Collider2D>();
                        // The collider is switched off before the drop test below. It is turned
                        // back on only when the tray is sent back, so a served tray stays
                        // untouchable.
                        draggableObjectCollider.enabled = false;
                        bool isDropped = false;
                        //Drop draggable tray
                        if (_draggableGameObject.name == "Tray" && currentTray.Count() > 0 && !_timeIsOver)
                        {
                            Collider2D touchedCollider2D = TouchedColliderWorld();
                            //Droping tray to customer
                            if (touchedCollider2D)
                            {
                                Customer<EnumFood> customer = null;
                                customer = GetCustomer(touchedCollider2D);
                                if (customer != null
                                    && customer.state == CustomerState.STATE_WAITING_ORDER)
                                {
                                    isDropped = true;
                                    customer.ReceiveOrder(currentTray);
                                }
                            }
                        }

                        //return Tray to start position and enable collider
                        if (!isDropped)
                            _draggableGameObject.transform.DOMove(_startPos, 0.5f).OnComplete(()=> draggableObjectCollider.enabled = true);

                        _draggableGameObject = null;
                    }
                }
                else
                {
                    if (mouseDown && !_timeIsOver && anyCharacter)
                    {
                        Collider2D touchedColliderWorld = TouchedColliderWorld();
                        if (touchedColliderWorld)
                            foreach (var food in availableFood)
                            {
                                // Younger players can take only food that some waiting customer
                                // has ordered.
                                if (food.Key.ToString() == touchedColliderWorld.transform.name && 
                                    _customers.Find((Customer<EnumFood> cust) => cust.state == CustomerState.STATE_WAITING_ORDER 
                                    && cust.orderedFood.Keys.ToList().Contains(food.Key)) != null)
                                {
                                    isFirstItemTakenInTray = true;
                                    TakeFood(food.Key);
                                    break;
                                }
                            }
                        // Serving happens on a later tap that lands on a waiting customer. The
                        // tray jumps to the customer's position and is rescaled before
                        // ReceiveOrder.
                        if (currentTray.Count() > 0)
                        {
                            Collider2D touchedCollider2D = TouchedColliderWorld();
                            if (touchedCollider2D)
                            {
                                Customer<EnumFood> customer = null;
                                customer = GetCustomer(touchedCollider2D);
                                if (customer != null
                                    && customer.state == CustomerState.STATE_WAITING_ORDER)
                                {
                                    currentTray.trayTransform.position = customer.customer.position;
                                    currentTray.UpdateScale();
                                    customer.ReceiveOrder(currentTray);
                                }
                            }
                        }
                    }
                }
                break;
        }
        
        // Rescales the tray on every frame that reaches the end of SUpdate.
        currentTray.UpdateScale();
    }

    /// <summary>
    /// Finds the customer whose own transform carries the given collider, or returns null if none
    /// does.
    /// </summary>
    private Customer<EnumFood> GetCustomer(Collider2D collider2d)
    {
        foreach (var customer in _customers)
        {
            if (customer.customer.GetComponent<Collider2D>() == collider2d)
            {
                return customer;
            }
        }
        return null;
    }

    protected virtual void FUpdate()
    {

    }

    /// <summary>
    /// Returns how many customers are not in STATE_WAITING. For example, 5 customers with 3 waiting
    /// gives 2.
    /// </summary>
    public int GetCharactersChairCount()
    {        
        int free = 0;
        for (int i = 0;i < _customers.Count;i++)
        {
            if (_customers[i].GetState() == CustomerState.STATE_WAITING)
                free++;
        }
        return _customers.Count - free;
    }

    
    /// <summary>
    /// A seat counts as taken while its name contains _employed.
    /// </summary>
    private bool IsChairAvailable()
    {
        for (int i = 0;i < _customerFinalPoints.Count;i++)
        {
            if (!_customerFinalPoints[i].name.Contains("_employed"))
                return true;
        }
        return false;
    }

    private bool IsCustomerAvailable()
    {
        for (int i = 0; i < _customers.Count; i++)
        {
            if (_customers[i].GetState() == CustomerState.STATE_WAITING)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Draws a random customer and a random seat until the seat is free and the customer is idle. A
    /// taken seat redraws the seat; a busy customer redraws the customer. The loop ends only
    /// because SUpdate checked that both exist.
    /// </summary>
    private void StartCustomer()
    {
        RandomList<int> finalPointsPool = new RandomList<int>(_customerFinalPoints.Count.ToListOfIntegers());
        int randomStartPoint = UnityEngine.Random.Range(0, _customerStartPoints.Count);
        int randomCustomer = _randomCustomerNumber.Get();
        int randomFinalPoint = finalPointsPool.Get();
        while (true)
        {
            if (!_customerFinalPoints[randomFinalPoint].name.Contains("_employed"))
            {
                if (_customers[randomCustomer].GetState() == CustomerState.STATE_WAITING)
                    break;
                randomCustomer = _randomCustomerNumber.Get();
            }
            else
                randomFinalPoint = finalPointsPool.Get();
        }
        // The entry point nearest the chosen seat is used, not a random one. With entry points 5,
        // 3 and 4 units from the seat, index 1 wins.
        float distanceToFinalPoint = Vector3.Distance(_customerStartPoints[0].position, _customerFinalPoints[randomFinalPoint].position);
        int randomPoint = 0;
        for (int i = 1; i < _customerStartPoints.Count; i++)
        {
            if (distanceToFinalPoint > Vector3.Distance(_customerStartPoints[i].position, _customerFinalPoints[randomFinalPoint].position))
            {
                distanceToFinalPoint = Vector3.Distance(_customerStartPoints[i].position, _customerFinalPoints[randomFinalPoint].position);
                randomPoint = i;
            }
        }

        float visitTime = 4f;
        _customers[randomCustomer].StartCustomer(_customerStartPoints[randomPoint], _customerFinalPoints[randomFinalPoint], visitTime);
    }
}
