/*
 * Runs a fair cake-serving scene. Awake restores the customer name, order and served count from
 * BufferController's temporary data. Start builds one FairSorterCustomer per child of _customers
 * and, when an order was restored, shows it as a layered cake on the plate. Each frame SUpdate
 * sends a randomly picked customer toward the final point while that point is free, then handles
 * input: at five-plus age the cake is dragged onto a customer, at two-plus a tap hands it to the
 * current customer. Serving increments _customersServed, pays money and sets the customer to
 * receive the order. The shared TimeController countdown ends the round through OnTimeEnded, and
 * GameOver turns the served count into stars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

public class FairSorterController : BaseSceneController
{
    /// <summary>
    /// Parent whose direct children each become one FairSorterCustomer in Start.
    /// </summary>
    [SerializeField] private Transform _customers;
    /// <summary>
    /// Holds children named Start_point, Final_point and End_point, which Start looks up by name.
    /// </summary>
    [SerializeField] private Transform _points;
    
    private Transform _startPoint;
    private Transform _finalPoint;
    private Transform _endPoint;

    /// <summary>
    /// Searched by GetCreamPrint; a sprite matches when its lowercased name contains the lowercased
    /// print enum name.
    /// </summary>
    public List<Sprite> prints;
    public Sprite blackCornSprite;
    public Sprite whiteCornSprite;

    [SerializeField] private Transform _plate;
    /// <summary>
    /// Its children are the layer corns in layer order, and the print layer sits at the index equal
    /// to the number of cream layers.
    /// </summary>
    [SerializeField] private Transform _cake;

    /// <summary>
    /// Candidate customers; Start removes the restored customer from this list before the
    /// RandomList is built from it.
    /// </summary>
    private List<FairSorterCustomer> _customer = new List<FairSorterCustomer>();
    private RandomList<FairSorterCustomer> _randomCustomer;

    /// <summary>
    /// When set, Awake fills in a default customer name and a default order (two cream layers plus
    /// a print top layer) if none were buffered, so the scene can run on its own.
    /// </summary>
    [SerializeField] private bool _isOnDebug;

    private string _customerName;
    private FairSorterCookingRemadeController.FairSorterOrder _order;


    private bool _timeIsOver;

    public bool TimeIsOver
    {
        get { return _timeIsOver; }
        set { _timeIsOver = value;}
    }

    /// <summary>
    /// Read from the buffer in Awake and incremented once per hand-over in SUpdate; CalculateStars
    /// derives the star count from it.
    /// </summary>
    private int _customersServed;

    public int customersServed
    {
        get { return _customersServed; }
    }
 
    [SerializeField] private Animator _leoPapaAnimator;
    [SerializeField] private Animator _pumaMamaAnimator;

    private void Awake()
    {
        // The two idle loops start at different normalized times (0.5 and 0.0), so they are not in
        // step.
        _leoPapaAnimator.Play("idle", 0, 0.5f);
        _pumaMamaAnimator.Play("idle", 0, 0.0f);
        
        _customerName =
            (string) BufferController.GetTemporaryDataByKey(BufferKey.KEY_FAIR_SORTER_CUSTOMER);
        
        _order = (FairSorterCookingRemadeController.FairSorterOrder) BufferController.GetTemporaryDataByKey(
            BufferKey.KEY_FAIR_SORTER_CUSTOMER_ORDER);

        object customersServedAmount = BufferController.GetTemporaryDataByKey(BufferKey.KEY_CUSTOMERS_SERVED);
        // A missing key reads as null and counts as zero served; any other value must be a boxed
        // int, or the cast throws.
        _customersServed = customersServedAmount == null ? 0 : (int) customersServedAmount;

        if (_isOnDebug)
        {
            if (_customerName == null || _customerName == String.Empty)
            {
                _customerName = "char_dog_dad";
            }
            
            
            if (_order == null)
            {
                _order = new FairSorterCookingRemadeController.FairSorterOrder(
                    new List<FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>>()
                    {
                        new FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>(
                            FairSorterCorn.CORN_BLACK, FairSorterIngredient.INGREDIENT_RASPBERRY,
                            6, FairSorterCream.CREAM_BLACK),
                        new FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>(
                            FairSorterCorn.CORN_BLACK, FairSorterIngredient.INGREDIENT_STRAWBERRY,
                            6, FairSorterCream.CREAM_WHITE)
                    },
                    new FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterPrint>(
                        FairSorterCorn.CORN_WHITE, FairSorterIngredient.INGREDIENT_PINEAPPLE,
                        6, FairSorterPrint.Print_1)
                );
            }
        }

        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-0.02f, -3.4f, 0f), Vector3.one * 5.3f, false);
        TimeController.Instance.ActivateTimer(new Vector2(0, 115));
        TimeController.Instance.ShowTimer(new Vector2(0, -10),1);
        // With a restored order the round continues on the existing countdown, and if no time is
        // left OnTimeEnded runs at once instead of subscribing. Without an order a fresh 180 count
        // starts.
        if (_order != null)
        {
            TimeController.Instance.Continue();
            
            if (TimeController.Instance.LeftTime > 0)
            {
                TimeController.Instance.TimeIsOverEvent += OnTimeEnded;
            }
            else
            {
                OnTimeEnded();
            }
        }
        else
        {
            TimeController.Instance.StartCount(180);
        }
        MoneyController.Instance.SetActiveState(true);
    }

    /// <summary>
    /// Disables every Collider2D in the scene so no further taps or drags register, then shows the
    /// popup with the star count.
    /// </summary>
    public void GameOver()
    {
        HideFingerTutorial();
        var allColliders = FindObjectsOfType<Collider2D>();
        
        foreach (var collider2D in allColliders)
        {
            collider2D.enabled = false;
        }

        PopUpController.Instance.ShowPopUpMenu(CalculateStars());
    }

    public bool customerServed { get; set; }

    /// <summary>
    /// Sets the time-over flag and tears down the timer. The game-over popup appears here only if
    /// customerServed is already true; otherwise only the flag changes.
    /// </summary>
    private void OnTimeEnded()
    {
        _timeIsOver = true;
        DestroyTimer();
       
        if (customerServed)
        {
            HideFingerTutorial();
            GameOver();
        }
    }
    
    private int CalculateStars()
    {
        return _customersServed.Normalize(1, 3);
    }

    /// <summary>
    /// Guards DestroyTimer so the hide, stop and unsubscribe run once, even though both OnTimeEnded
    /// and OnDestroy call it.
    /// </summary>
    private bool _destroyedTimer;
    public void DestroyTimer()
    {
        if (!_destroyedTimer)
        {
            _destroyedTimer = true;        
            TimeController.Instance.HideTimer(new Vector2(343, 115), 1);
            TimeController.Instance.StopCount();
            TimeController.Instance.TimeIsOverEvent -= OnTimeEnded;
        }
    }

    public static int maxCustomersToServe = 3;

    /// <summary>
    /// Tweens pushed here are killed one by one in OnDestroy, last pushed first, so they stop
    /// acting on objects once the scene goes away.
    /// </summary>
    private Stack<Tween> _destroyableTweens = new Stack<Tween>();

    public Stack<Tween> DestroyableTweens
    {
        get { return _destroyableTweens; }
        set { _destroyableTweens = value; }
    }

    private void OnDestroy()
    {
        HideFingerTutorial();
        MoneyController.Instance.SetActiveState(false);
        while (_destroyableTweens.Count != 0)
        {
            _destroyableTweens.Pop().KillIfPlaying();
        }
        
        TimeController.Instance.DeactivateTimer();
        DestroyTimer();
        
        PopUpController.Instance.DeactivatePopUpMenu();
    }

    private FairSorterCustomer _currentCustomer;

    /// <summary>
    /// Runs after Awake, so _customerName and _order are already resolved here.
    /// </summary>
    private void Start()
    {
        _startPoint = _points.Find("Start_point");
        _finalPoint = _points.Find("Final_point");
        _endPoint = _points.Find("End_point");
        
        for (int i = 0; i < _customers.childCount; i++)
        {
            var customer = new FairSorterCustomer(_customers.GetChild(i), this);
            _customer.Add(customer);
        }
        
        _plate.gameObject.SetActive(false);
        
        // Only with both a restored name and order is the matching customer placed in the waiting
        // state, walked to the final point and shown the order in a cloud. Once that move
        // completes, a looping finger hint appears: a drag from the cake to above the customer for
        // five-plus, otherwise a tap on the cake.
        if (_customerName != null && _order != null)
        {
            for (int i = 0; i < _customer.Count; i++)
            {
                // Assigned before the name test, so when no name matches it is left at the last
                // customer checked.
                _currentCustomer = _customer[i];
                
                if (_customer[i].GetCustomerName() == _customerName)
                {
                    _currentCustomer.SetToIdle();
                    _currentCustomer.StartCustomer(_startPoint, _finalPoint, _endPoint);
                    _currentCustomer.SetCustomerState(CustomerBeachState.STATE_WAITING_ORDER);
                    // Copied to a local so the completion callback uses this customer even if
                    // _currentCustomer changes later.
                    var customer = _currentCustomer;
                    _currentCustomer.MoveToFinalPoint(0).OnComplete(() =>
                    {
                        if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
                        {
                            ShowFingerTutorial((new DragNDrop(_cake.position, customer.GetCustomerTransform().transform.position + Vector3.up, 2f)
                                .SetLoops(-1)), null, 5f);
                        }
                        else
                        {
                            ShowFingerTutorial(new Tap(_cake).SetLoops(-1), null, 5f);
                        }
                    });
                    
                    _currentCustomer.ShowCloud(0);
                    _currentCustomer.SetOrder(_order);
                    _currentCustomer.ShowFood(_order, 0, 0);
                    
                    ShowFood(_order, 0, 0);
                    
                    _plate.gameObject.SetActive(true);
                    
                    // The break right after RemoveAt ends the loop before any shifted index is
                    // read.
                    _customer.RemoveAt(i);
                    break;
                }
            }
            
            DOVirtual.DelayedCall(2f, () =>
            {
                AudioPlayer.Instance.PlaySpeech("hp-114");
            });
        }
        else
        {
            AudioPlayer.Instance.PlaySpeech("hp-104");
        }
        
        _randomCustomer = new RandomList<FairSorterCustomer>(_customer);
    }

    /// <summary>
    /// Cream types outside the four cases keep the default "FFFFFFFF"; the HexToColor extension
    /// turns the string into a Color.
    /// </summary>
    private Color GetNeededCreamColor(FairSorterCream creamChosen)
    {
        string colorHex = "FFFFFFFF";
        switch (creamChosen)
        {
            case FairSorterCream.CREAM_GREEN:
                colorHex = "A8C385FF";
                break;

            case FairSorterCream.CREAM_PURPLE:
                colorHex = "BB99DDFF";
                break;

            case FairSorterCream.CREAM_WHITE:
                colorHex = "F8E8BEFF";
                break;

            case FairSorterCream.CREAM_BLACK:
                colorHex = "492817FF";
                break;
        }

        return colorHex.HexToColor();
    }

    /// <summary>
    /// Returns the first sprite in list order whose name contains the print name, or null when none
    /// does. Because the test is containment, a sprite whose name holds "print_10" would also match
    /// Print_1 if it came first.
    /// </summary>
    private Sprite GetCreamPrint(FairSorterPrint fairSorterPrint)
    {
        int printsLength = prints.Count;
        string creamPrintToLower = fairSorterPrint.ToString().ToLower();
        for (int i = 0; i < printsLength; i++)
        {
            if (prints[i].name.ToLower().Contains(creamPrintToLower))
            {
                return prints[i];
            }
        }
        return null;
    }
    
    public void ShowCakeCreamLayer(FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream> cakeLayer, Transform corn)
    {
        corn.gameObject.SetActive(true);
        
        corn.GetComponent<SpriteRenderer>().sprite =
            cakeLayer.corn == FairSorterCorn.CORN_WHITE ? whiteCornSprite : blackCornSprite;
        
        // The ingredient enum name loses its "INGREDIENT_" prefix and is lowercased, so
        // INGREDIENT_RASPBERRY becomes "raspberry". That name part is then searched for under the
        // Ingredients child.
        corn.Find("Ingredients")
            .FindByNamePartToLowerInChildren(
                cakeLayer.ingridient.ToString().Remove(0, "INGREDIENT_".Length ).ToLower())
            .gameObject.SetActive(true);

        var cream = corn.Find("Cream");
        cream.gameObject.SetActive(true);
        cream.GetComponent<SpriteRenderer>().color = GetNeededCreamColor(cakeLayer.creamChosen);
    }
    
    public void ShowCakePrintLayer(FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterPrint> cakeLayer, Transform corn)
    {
        corn.gameObject.SetActive(true);
        
        corn.GetComponent<SpriteRenderer>().sprite =
            cakeLayer.corn == FairSorterCorn.CORN_WHITE ? whiteCornSprite : blackCornSprite;

        // The cream renderer is set to white so the print sprite shows its own colors, and the
        // outline child is switched on.
        var sprite = corn.Find("Cream").GetComponent<SpriteRenderer>();
        corn.Find("CreamOutline").gameObject.SetActive(true);
        sprite.gameObject.SetActive(true);
        sprite.color = Color.white;
        sprite.sprite = GetCreamPrint(cakeLayer.creamChosen);
    }
    
    /// <summary>
    /// Children 0 to n-1 of _cake get the cream layers and child n gets the print layer. The debug
    /// order's two cream layers fill children 0 and 1 and the print fills child 2, so _cake needs
    /// at least n+1 children.
    /// </summary>
    public void ShowFood(FairSorterCookingRemadeController.FairSorterOrder order, float delay, float fadeTime)
    {
        var layersLength = order.creamLayers.Count;
        for (int i = 0; i < layersLength; i++)
        {
            ShowCakeCreamLayer(_order.creamLayers[i], _cake.GetChild(i));
        }
        var corn = _cake.GetChild(layersLength);
        ShowCakePrintLayer(_order.printLayer, corn);
        _cake.FadeRecursively(1, 0, 0);
    }
    
    /// <summary>
    /// The final point counts as occupied while its name contains "_employed".
    /// </summary>
    private bool IsFinalPointAvailable()
    {
        return !_finalPoint.name.Contains("_employed");
    }

    private Vector3 _startPosition;
    private Transform _draggableObject;

    /// <summary>
    /// Clears _draggableObject before the tween so later drag frames no longer move the cake while
    /// it slides back.
    /// </summary>
    private void MoveToStartPoint()
    {
        var objectToDrag = _draggableObject;
        _draggableObject = null;
        MoveToPoint(objectToDrag, _startPosition, 8).OnComplete(() =>
        {
        });
    }
    
    /// <summary>
    /// Moves at a constant speed by setting the duration to distance divided by speed: 4 units at
    /// speed 8 takes 0.5 s, and zero distance gives a zero-length tween.
    /// </summary>
    private Tween MoveToPoint(Transform transformObject, Vector3 toPoint, float speed)
    {
        float distance = Vector3.Distance(transformObject.position, toPoint);
        float time = distance / speed;
        
        return transformObject.DOMove(toPoint, time);
    }
    
    protected override void SUpdate()
    {
        if (IsFinalPointAvailable())
        {
            // The chosen customer's lowercased name is written to the buffer under the same key
            // that Awake reads.
            var customer = _randomCustomer.Get();
            BufferController.AddTemporaryData(BufferKey.KEY_FAIR_SORTER_CUSTOMER,
                customer.GetCustomerName().ToLower());
            
            customer.StartCustomer(_startPoint, _finalPoint, _endPoint);
            customer.SetCustomerState(CustomerBeachState.STATE_MOVING_TO_FINAL_POINT);
        }

        switch (AgeController.GetAge())
        {
            case Age.AGE_FIVE_PLUS:
            {
                if (mouseDown)
                {
                    var touchedCollider = TouchedColliderWorld();
                    if (touchedCollider != null && touchedCollider.name.ToLower().Contains("cake"))
                    {
                        HideFingerTutorial();
                        // A touched cake with no children has its collider turned off and the rest
                        // of the frame is skipped.
                        if (touchedCollider.transform.childCount == 0)
                        {
                            touchedCollider.enabled = false;
                            return;
                        }
                        else
                        {
                            _draggableObject = touchedCollider.transform;
                            _startPosition = _draggableObject.position;
                        }
                    }
                }

                if (mouseDrag)
                {
                    if (_draggableObject)
                    {
                        // A null pointer position falls back to the origin. The z value is kept,
                        // and a lerp factor of 0.5 closes half the remaining gap each frame, so
                        // the cake trails the finger.
                        var pos = Camera.main.ScreenToWorldPoint(currMouseScreenPos ?? Vector3.zero);
                        pos.z = _draggableObject.transform.position.z;
                        _draggableObject.transform.position =
                            Vector3.Lerp(_draggableObject.transform.position, pos, 0.5f);
                    }
                }


                if (mouseUp)
                {
                     if (_draggableObject)
                    {
                        // The dragged cake's collider is turned off around the hit test so it
                        // finds what lies under the cake rather than the cake itself, then turned
                        // back on.
                        var draggableCollider = _draggableObject.GetComponent<Collider2D>();
                        
                        if (draggableCollider)
                        {
                            draggableCollider.enabled = false;
                        }
                        
                        
                        var touchedObject = TouchedColliderWorld(); 
                        
                        if (draggableCollider)
                        {
                            draggableCollider.enabled = true;
                        }
                        
                        if (touchedObject)
                        {
                            // Any collider whose lowercased name contains "char" counts as a
                            // customer. The cake is parented to that character's hand path,
                            // shrinks to 70 percent and settles over 0.5 s, and the state change
                            // goes to _currentCustomer.
                            if (touchedObject.name.ToLower().Contains("char"))
                            {
                                _customersServed++;

                                _draggableObject.parent = touchedObject.transform.Find(
                                    "character/Telo/Ruka_2/stuff_ctrlr");

                                // The integer overload of Random.Range excludes its maximum, so
                                // the payout is 5, 6 or 7.
                                MoneyController.Instance.ReceiveMoney(_draggableObject.parent.position, Random.Range(5,8));
                                
                                _draggableObject.GetComponent<Collider2D>().enabled = false;

                                _draggableObject.DOScale(
                                    new Vector3(_draggableObject.localScale.x * 0.7f,
                                        _draggableObject.localScale.y * 0.7f,
                                        1f), 0.5f);
                                _draggableObject.DOLocalMove(new Vector3(0.11f, -0.34f, 0), 0.5f);
                                _draggableObject.DOLocalRotate(new Vector3(0, 0, -10), 0.5f);
                                _draggableObject = null;

                                _currentCustomer.SetCustomerState(
                                    CustomerBeachState.STATE_CUSTOMER_RECEIVE_ORDER);
                            }
                            else
                            {
                                // A drop on anything other than a character sends the cake back to
                                // where the drag began, at speed 8.
                                MoveToStartPoint();
                            }
                        }
                        else
                        {
                            MoveToStartPoint();
                        }
                    }
                }
            }
                break;
            
            // A single tap on a cake serves _currentCustomer directly, with no drag and no drop
            // target.
            case Age.AGE_TWO_PLUS:

            {
                if (mouseDown)
                {
                    var touchedCollider = TouchedColliderWorld();
                    if (touchedCollider != null && touchedCollider.name.ToLower().Contains("cake"))
                    {
                        HideFingerTutorial();
                        _customersServed++;

                        var cakeTransform = touchedCollider.transform;
                        cakeTransform.parent =
                            _currentCustomer.GetCustomerTransform()
                                .Find("character/Telo/Ruka_2/stuff_ctrlr");

                        MoneyController.Instance.ReceiveMoney(cakeTransform.parent.position, Random.Range(5,8));

                        cakeTransform.GetComponent<Collider2D>().enabled = false;

                        cakeTransform.DOScale(
                            new Vector3(cakeTransform.localScale.x * 0.7f, cakeTransform.localScale.y * 0.7f,
                                1f), 0.5f);
                        cakeTransform.DOLocalMove(new Vector3(0.11f, -0.34f, 0), 0.5f);
                        cakeTransform.DOLocalRotate(new Vector3(0, 0, -10), 0.5f);

                        _currentCustomer.SetCustomerState(CustomerBeachState.STATE_CUSTOMER_RECEIVE_ORDER);
                    }
                }
            }
                break;
        }
    }
    
    /// <summary>
    /// Walks the subtree depth-first and adds raiseDelta to the sortingOrder of every
    /// SpriteRenderer, the root included. For example, a delta of 10 turns an order of 3 into 13,
    /// and a negative delta lowers it.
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

        SpriteRenderer sprite = objectTransform.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.sortingOrder += raiseDelta;
        }
    }
}
