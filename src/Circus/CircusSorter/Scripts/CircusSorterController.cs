/*
 * Runs a circus food-serving scene in two passes. On a fresh run, a random character walks in and
 * shows its order in clouds, and after 2.5 s the order, customer and served count are stored in
 * BufferController before the scene switches to cooking. When the scene loads with a stored order,
 * the same character is rebuilt at the end point and the ready food is shown. SUpdate then lets
 * the player pack the food and hand it over, by dragging for five-plus ages or tapping otherwise.
 * Shared flags gate these steps, and a delivery after the timer has run out ends the game with a
 * star popup.
 */
using OBTAVEL_Prototype;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;
using Extensions;
public class CircusSorterController : BaseSceneController
{
    [SerializeField]
    private Transform _startPoint;
    [SerializeField]
    private Transform _endPoint;
    [SerializeField]
    private Transform _charactersParent;
    [SerializeField]
    private Collider2D _bushLCollider;
    [SerializeField]
    private Collider2D _bushRCollider;
    [SerializeField]
    private Collider2D _ropesCollider;
    [SerializeField]
    private Animator _cloudsAnimator;
    /// <summary>
    /// Delayed call that buffers the order and switches scenes; it is kept apart from
    /// _destroyableTweens so OnDestroy can kill it if it is still pending.
    /// </summary>
    private Tween _levelTransition;
    private bool _isCloudsActive;

    /// <summary>
    /// When set, LoadCustomer discards any buffered order and builds one from the inspector fields
    /// below, with a customer made from _characterToCall.
    /// </summary>
    [SerializeField]
    private bool _isOnDebug;
    [SerializeField]
    private CircusSorterFoodType _foodType = CircusSorterFoodType.FOOD_HOTDOG;
    [SerializeField]
    private CircusSorterBunsColor _color;
    [SerializeField]
    private CircusSorterIngridient _ingridient1 = CircusSorterIngridient.INGRIDIENT_CABBAGE;
    [SerializeField]
    private CircusSorterIngridient _ingridient2 = CircusSorterIngridient.INGRIDIENT_CHEESE;
    [SerializeField]
    private CircusSorterIngridient _ingridient3 = CircusSorterIngridient.INGRIDIENT_MUSHROOMS;
    [SerializeField]
    private CircusSorterSauce _sauce;

    [SerializeField]
    private Transform _foodOrdered;
    [SerializeField]
    private Transform _foodReady;

    [SerializeField]
    private Transform _finalPackageOffsetDummy;

    [SerializeField]
    private string _characterToCall = "Character_Hippo_mama";

    public static int maxCustomersToServe = 3;

    /// <summary>
    /// Walk and hand-over tweens are pushed here so that OnDestroy can kill any that are still
    /// playing before their callbacks touch this scene.
    /// </summary>
    private Stack<Tween> _destroyableTweens = new Stack<Tween>();

    /// <summary>
    /// _isPuttingFoodIn is true while the packing animation runs, which blocks a second tap;
    /// _isFoodIn turns true once packing ends and allows the food to be delivered.
    /// </summary>
    private bool _isPuttingFoodIn, _isFoodIn;
    /// <summary>
    /// Carried across scene reloads through KEY_CUSTOMERS_SERVED and turned into stars by
    /// CalculateStars.
    /// </summary>
    private int _customersServed;
    private CircusSorterOrder _order;

    public CircusCustomer currentCustomer
    {
        get;
        private set;
    }

    public Transform startPoint
    {
        get
        {
            return _startPoint;
        }
    }

    public Transform endPoint
    {
        get
        {
            return _endPoint;
        }
    }

    public Transform charactersParent
    {
        get
        {
            return _charactersParent;
        }
    }

    public bool IsCloudsActive
    {
        get
        {
            return _isCloudsActive;
        }
        // Does anything visible only when an animator is assigned. Turning the clouds on fades the
        // ordered-food picture in after 1 s, unless time is already over. Turning them off fades
        // it out over 0.7 s.
        set
        {
            _isCloudsActive = value;
            if (_cloudsAnimator)
            {
                _cloudsAnimator.SetBool("isActive", _isCloudsActive);
                if (_isCloudsActive)
                {
                    if (!_timeIsOver)
                    {
                        DOVirtual.DelayedCall(1f, () =>
                        {
                            _foodOrdered.FadeRecursively(1f, 0.7f, 0f);
                        });
                    }
                }
                else
                {
                    _foodOrdered.FadeRecursively(0, 0.7f);
                }
            }
        }
    }

    public bool isRandomIngridientsCount
    {
        get;
        private set;
    }

    public float walkSpeed
    {
        get;
        private set;
    }

    public int minIngridients
    {
        get;
        private set;
    }

    public int maxIngridients
    {
        get;
        private set;
    }

    public int defaultIngridientsCount
    {
        get;
        private set;
    }

    /// <summary>
    /// Sorting-order offsets passed to ChangeOrder. On hand-over the ready food gets -200 + 25 =
    /// -175.
    /// </summary>
    private int _foodReadyOrderOffset = 200;
    private int _foodReadyToHandOffset = 25;
    private int _characterOrderOffset = 50;

    /// <summary>
    /// Picks a random child and detaches it, so it cannot be picked again until it is reparented.
    /// Random.Range with int bounds excludes the max, so every child index can come up.
    /// </summary>
    private Transform GetCharacter()
    {
        Transform character = _charactersParent.GetChild(UnityEngine.Random.Range(0, _charactersParent.childCount));
        character.SetParent(null);
        return character;
    }


    /// <summary>
    /// Looks the character up by exact child name and detaches it in the same way as the random
    /// overload.
    /// </summary>
    private Transform GetCharacter(string characterName)
    {
        Transform character = _charactersParent.FindChild(characterName);
        character.SetParent(null);
        return character;
    }

    private void ReturnCharacter(Transform customerTransform)
    {
        customerTransform.SetParent(_charactersParent);
    }


    /// <summary>
    /// Marks the customer served so that OnTimeEnded can end the game. It pays 4 or 5 coins at the
    /// hand (the int Range max is exclusive), reparents the food to the hand and tweens it to local
    /// zero before the customer receives it. A delivery after time is over ends the game instead of
    /// adding to the served count.
    /// </summary>
    private void OnOrderGiven()
    {
        _isCustomerServed = true;
        AudioPlayer.Instance.Play("vubor nyjnux predmetov");
        AudioPlayer.Instance.Play("Zvyk zaleta");
        MoneyController.Instance.ReceiveMoney(currentCustomer.hand.position, UnityEngine.Random.Range(4, 6));
        _foodReady.ChangeOrder(-_foodReadyOrderOffset + _foodReadyToHandOffset);
        _foodReady.SetParent(currentCustomer.hand);
        _destroyableTweens.Push(_foodReady.DOLocalMove(Vector3.zero, 0.5f).OnComplete(() =>
        {
            currentCustomer.ReceiveOrder();
        }));
        if (_timeIsOver)
        {
            GameOver();
        }
        else
        {
            _customersServed++;
        }
    }

    /// <summary>
    /// Does nothing once time is over. After the walk tween finishes it checks the time again,
    /// because the timer may run out mid-walk. It then shows the order and schedules the buffering
    /// and the scene switch 2.5 s later.
    /// </summary>
    public void CallCustomer()
    {
        if (_timeIsOver)
        {
            return;
        }
        currentCustomer = new CircusCustomer(GetCharacter(), this);
        _destroyableTweens.Push(currentCustomer.Walk(_endPoint, _startPoint).OnComplete(() => 
        {
            if (_timeIsOver)
            {
                return;
            }
            AudioPlayer.Instance.PlaySpeech("hp-76");
            IsCloudsActive = true;
            LoadOrderedFood(currentCustomer.orderedFood);
            _levelTransition = DOVirtual.DelayedCall(2.5f, () =>
            {
                BufferController.AddTemporaryData(BufferKey.KEY_CIRCUS_SORTER_ORDER, currentCustomer.orderedFood);
                BufferController.AddTemporaryData(BufferKey.KEY_CIRCUS_SORTER_CUSTOMER, currentCustomer);
                BufferController.AddTemporaryData(BufferKey.KEY_CUSTOMERS_SERVED, _customersServed);
                // The timer is detached before the switch, so OnTimeEnded stops firing for this
                // controller. The final check still prevents a switch if time ran out during the
                // 2.5 s wait.
                DestroyTimer();
                if (!_timeIsOver)
                {
                    SceneLoader.Instance.SwitchToScene(Scenes.CircusCooking);
                }
            });
        }));
        // During the walk the character's order gets _characterOrderOffset + 50, which is 100.
        currentCustomer.transform.ChangeOrder(_characterOrderOffset + 50);
    }

    /// <summary>
    /// Restores state from the buffer. A missing served count counts as 0. If either the order or
    /// the customer is missing, a new customer is called, which is the fresh-run path.
    /// </summary>
    private void LoadCustomer()
    {
        
        _order = (CircusSorterOrder)BufferController.GetTemporaryDataByKey(BufferKey.KEY_CIRCUS_SORTER_ORDER);
        currentCustomer = (CircusCustomer)BufferController.GetTemporaryDataByKey(BufferKey.KEY_CIRCUS_SORTER_CUSTOMER);
        object customersServed = BufferController.GetTemporaryDataByKey(BufferKey.KEY_CUSTOMERS_SERVED);
        _customersServed = customersServed == null? 0 : (int)customersServed;
        if (_isOnDebug)
        {
            _order = new CircusSorterOrder(_foodType, _color, new List<CircusSorterIngridient>() { _ingridient1, _ingridient2, _ingridient3}, _sauce);
            currentCustomer = new CircusCustomer(_characterToCall, this, _order);
        }
        if (currentCustomer == null || _order == null)
        {
            CallCustomer();
        }
        else
        {
            AudioPlayer.Instance.PlaySpeech("hp-84");
            // The buffered customer is used only for its Name and order. A new CircusCustomer is
            // built around the character of that name found under _charactersParent.
            CircusCustomer beforeCustomer = currentCustomer;
            Transform customer = GetCharacter(beforeCustomer.Name);
            currentCustomer = new CircusCustomer(customer, this, beforeCustomer.orderedFood);
            // Placed straight at the end point with its scale, so no walk is replayed.
            currentCustomer.transform.position = _endPoint.position;
            currentCustomer.transform.localScale = _endPoint.localScale;
            // Both the ordered picture and the ready food are built from the same order. The ready
            // food is then shown for packing.
            LoadOrderedFood(currentCustomer.orderedFood);
            LoadReadyFood(currentCustomer.orderedFood);
            _foodReady.gameObject.SetActive(true);
        }
        // Runs on both paths, so it also applies after CallCustomer has set its walking offset.
        currentCustomer.transform.ChangeOrder(_characterOrderOffset);
    }


    /// <summary>
    /// Sets up a food template with "ingridients", "buns" and "sauce" children so that only the
    /// parts matching the order are active. Children are matched by the lowercased enum name with
    /// its prefix removed; for example, INGRIDIENT_CHEESE becomes "cheese" and FOOD_HOTDOG becomes
    /// "hotdog". Every descendant of each section goes on the disable stack, and the matching
    /// objects go on the enable stack.
    /// </summary>
    private void LoadOrder(Transform preparedFoodTransform, CircusSorterOrder order)
    {
        Stack<Transform> disabledParts = new Stack<Transform>();
        Stack<GameObject> enabledParts = new Stack<GameObject>();
        GameObject enabledPartGO;
        
        //ingridients
        Transform ingridientsRoot = preparedFoodTransform.Find("ingridients");
        ingridientsRoot.GetComponentsInChildrenRecursively<Transform>(ref disabledParts);
        foreach (CircusSorterIngridient ingridient in order.ingridients)
        {
            switch (ingridient)
            {
                // Meat has no child of its own name. It selects the part named after the food type
                // instead, so meat on a FOOD_HOTDOG enables the child matching "hotdog".
                case CircusSorterIngridient.INGRIDIENT_MEAT:
                    enabledPartGO = ingridientsRoot.FindByNamePartToLowerInChildren(order.foodType.ToString().ToLower().Remove(0, "FOOD_".Length)).gameObject;
                    enabledParts.Push(enabledPartGO);
                    continue;
            }
            GameObject ingridientGO = ingridientsRoot.FindByNamePartToLowerInChildren(ingridient.ToString().ToLower().Remove(0, "INGRIDIENT_".Length)).gameObject;
            enabledParts.Push(ingridientGO);
        }

        //buns 
        Transform bunsTypeTF = preparedFoodTransform.Find("buns").Find(order.foodType.ToString().ToLower().Remove(0, "FOOD_".Length));
        Transform bunstypeColorRootTF = preparedFoodTransform.Find("buns");
        bunstypeColorRootTF.GetComponentsInChildrenRecursively<Transform>(ref disabledParts);
        enabledParts.Push(bunsTypeTF.gameObject);
        foreach (Transform part in bunsTypeTF)
        {
            if (part.name.ToLower().Contains(order.bunsColor.ToString().ToLower().Remove(0, "COLOR_".Length)))
            {
                enabledParts.Push(part.gameObject);
            }
        }

        //sauce 
        Transform preparedFoodSauce = preparedFoodTransform.Find("sauce").FindByNamePartToLowerInChildren(order.sauce.ToString().ToLower().Remove(0, "SAUСE_".Length));
        preparedFoodTransform.Find("sauce").GetComponentsInChildrenRecursively<Transform>(ref disabledParts);
        enabledParts.Push(preparedFoodSauce.gameObject);

        // Disabling must come first. The parts to show are also descendants on the disable stack,
        // so the reverse order would leave them hidden.
        while (disabledParts.Count != 0)
        {
            disabledParts.Pop().gameObject.SetActive(false);
        }

        while (enabledParts.Count != 0)
        {
            enabledParts.Pop().SetActive(true);
        }
    }

    /// <summary>
    /// Disables every Collider2D in the scene so no further input lands, hides the clouds, and
    /// opens the popup with the star count and the star count plus 2.
    /// </summary>
    private void GameOver()
    {
        foreach (Collider2D collider in FindObjectsOfType<Collider2D>())
        {
            collider.enabled = false;
        }
        IsCloudsActive = false;
        int stars = CalculateStars();
        PopUpController.Instance.ShowPopUpMenu(stars, 2 + stars);
    }

    /// <summary>
    /// If the customer was already served, the game ends here. Otherwise it ends later, when
    /// OnOrderGiven sees _timeIsOver.
    /// </summary>
    private void OnTimeEnded()
    {
        _timeIsOver = true;
        TimeController.Instance.HideTimer(new Vector2(275.3f, 115), 1f);
        TimeController.Instance.StopCount();
        if (_isCustomerServed)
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
    /// The guard makes this idempotent. It runs both before the scene switch and from OnDestroy,
    /// and the timer is stopped and unsubscribed only once.
    /// </summary>
    private void DestroyTimer()
    {
        if (_destroyedTimer)
        {
            return;
        }
        _destroyedTimer = true;
        TimeController.Instance.StopCount();
        TimeController.Instance.TimeIsOverEvent -= OnTimeEnded;
    }

    /// <summary>
    /// _isCustomerServed is set on delivery. _timeIsOver blocks new customers, cloud fade-ins and
    /// the scene switch.
    /// </summary>
    private bool _isCustomerServed;
    private bool _destroyedTimer;
    private bool _timeIsOver;

    /// <summary>
    /// Kills pending tweens and the scene transition, then shuts down the timer, money and popup
    /// singletons that this scene activated in Awake.
    /// </summary>
    private void OnDestroy()
    {
        HideFingerTutorial();
        while (_destroyableTweens.Count != 0)
        {
            _destroyableTweens.Pop().KillIfPlaying();
        }
        _levelTransition.KillIfPlaying();
        TimeController.Instance.DeactivateTimer();
        DestroyTimer();
        MoneyController.Instance.SetActiveState(false);
        PopUpController.Instance.DeactivatePopUpMenu();
    }

    /// <summary>
    /// LoadCustomer must run first, because the timer setup below depends on whether a buffered
    /// order was found.
    /// </summary>
    private void Awake()
    {
        MoneyController.Instance.SetActiveState(true);

        _foodOrdered.ChangeOrder(25);

        #region Const_debug
        isRandomIngridientsCount = false;
        walkSpeed = 4f;
        minIngridients = 2;
        maxIngridients = 3;
        defaultIngridientsCount = 3; 
        #endregion

        LoadCustomer();
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-0.02f, -3.4f, 0), Vector3.one *5.3f);
        TimeController.Instance.ActivateTimer(new Vector2(275.3f, 115), false);
        TimeController.Instance.ShowTimer(new Vector2(275.3f, -10), 1f);
        // Returning from cooking: the timer continues from its remaining time and the tap hint
        // points at the food.
        if (_order != null)
        {
            AudioPlayer.Instance.Play("hp-119");
            ShowFingerTutorial(new Tap(_foodReady).SetLoops(-1), null, 5f);
            TimeController.Instance.Continue();
            // If the time already reached zero while away, OnTimeEnded is called directly, since
            // the event would not fire again.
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
            // Fresh run: an 80-unit countdown starts while the customer walks in.
            TimeController.Instance.StartCount(80);
        }
    }

    private void LoadReadyFood(CircusSorterOrder order)
    {
        LoadOrder(_foodReady, order);
        _foodReady.ChangeOrder(_foodReadyOrderOffset);
    }

    /// <summary>
    /// After building the ordered picture, it sets the alpha of every sprite to 0 so that the fade
    /// in the IsCloudsActive setter reveals it.
    /// </summary>
    private void LoadOrderedFood(CircusSorterOrder order)
    {
        LoadOrder(_foodOrdered, order);
        Stack<SpriteRenderer> renderers = new Stack<SpriteRenderer>();
        _foodOrdered.GetComponentsInChildrenRecursively<SpriteRenderer>(ref renderers);
        while (renderers.Count != 0)
        {
            SpriteRenderer renderer = renderers.Pop();
            Color c = renderer.color;
            c.a = 0;
            renderer.color = c;
        }
    }

    private void Start()
    {

    }

    /// <summary>
    /// Per-frame input. Five-plus ages drag the packed food onto the customer, and younger ages
    /// deliver it with a second tap. Both paths share the packing step and the decorative bush and
    /// rope taps.
    /// </summary>
    protected override void SUpdate()
    {
        Collider2D col = TouchedColliderWorld();
        if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
        {
            //PUT FOOD IN
            if (mouseDown && col)
            {
                if (col == _bushLCollider)
                {
                    col.GetComponent<Animator>().Play("touched");
                    AudioPlayer.Instance.Play("knopka");
                }
                if (col == _bushRCollider)
                {
                    col.GetComponent<Animator>().Play("touched");
                    AudioPlayer.Instance.Play("knopka");
                }
                if (col == _ropesCollider)
                {
                    col.GetComponent<Animator>().Play("touched");
                    AudioPlayer.Instance.Play("knopka");
                }



                // The first tap on "Food" packs it, and later taps, once _isFoodIn is set, grab it
                // for dragging. The parts rise 2 units while the package moves to the dummy
                // offset, then drop 1.5 units, for a net +0.5. After 0.5 s a drag hint runs from
                // the food to a point 2 units above the customer.
                if (col.name == "Food")
                {
                    if (_isFoodIn)
                    {
                        HideFingerTutorial();
                        draggableObject = col.gameObject;
                        draggableStartPosition = draggableObject.transform.position;
                    }
                    else if (!_isPuttingFoodIn)
                    {
                        HideFingerTutorial();
                        _isPuttingFoodIn = true;
                        AudioPlayer.Instance.Stop("hp-119");
                        AudioPlayer.Instance.Play("hp-122");
                        AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                        Transform package = col.transform.Find("Package");
                        List<Transform> jumpingParts = new List<Transform>();
                        jumpingParts.Add(_foodReady.Find("ingridients"));
                        jumpingParts.Add(_foodReady.Find("buns"));
                        jumpingParts.Add(_foodReady.Find("sauce"));
                        foreach (Transform part in jumpingParts)
                        {
                            part.DOLocalMoveY(part.localPosition.y + 2, 0.5f);
                        }
                        package.DOLocalMove(_finalPackageOffsetDummy.localPosition, 0.5f).OnComplete(() =>
                        {
                            DOVirtual.DelayedCall(0.1f, () =>
                            {
                                AudioPlayer.Instance.Play("mysor");
                            });
                            foreach (Transform part in jumpingParts)
                            {
                                part.DOLocalMoveY(part.localPosition.y - 1.5f, 0.5f);
                            }
                            DOVirtual.DelayedCall(0.5f, () =>
                            {
                                DragNDrop dragNDrop = new DragNDrop(_foodReady.position, currentCustomer.transform.position + new Vector3(0f, 2f), 2.5f);
                                ShowFingerTutorial(dragNDrop.SetLoops(-1, LoopType.Restart), null, 5f);
                                _isPuttingFoodIn = false;
                                _isFoodIn = true;
                            });
                        });
                    }
                }
            }

            if (mouseDrag && draggableObject)
            {
                // The object follows the pointer by its world-space delta each frame.
                draggableObject.transform.position += (Vector3) GetMouseDeltaWorld();
            }

            if (mouseUp && draggableObject)
            {
                // The food's collider is disabled before the hit test, so the test finds what lies
                // under the food rather than the food itself. On a successful delivery the
                // collider stays off, so the food cannot be grabbed again.
                Collider2D collider = draggableObject.GetComponent<Collider2D>();
                if (collider)
                {
                    collider.enabled = false;
                }
                Collider2D col2 = TouchedColliderWorld();
                if (col2 && col2.name.Contains("Character_"))
                {
                    OnOrderGiven();
                    draggableObject = null;
                }
                else
                {
                    // If the drop misses a character, the food tweens back to where the drag
                    // started. Its collider is re-enabled only after it arrives.
                    draggableObject.transform.DOMove(draggableStartPosition, 0.5f).OnComplete(()=> 
                    {
                        if (collider)
                        {
                            collider.enabled = true;
                        }
                    });
                    draggableObject = null;
                }
            }

        }
        else
        {
            //PUT FOOD IN
            if (mouseDown)
            {
                // These comparisons run even when nothing was touched, because a null col simply
                // matches none of the colliders.
                if (col == _bushLCollider)
                {
                    col.GetComponent<Animator>().Play("touched");
                    AudioPlayer.Instance.Play("knopka");
                }
                if (col == _bushRCollider)
                {
                    col.GetComponent<Animator>().Play("touched");
                    AudioPlayer.Instance.Play("knopka");
                }
                if (col == _ropesCollider)
                {
                    col.GetComponent<Animator>().Play("touched");
                    AudioPlayer.Instance.Play("knopka");
                }


                if (col)
                {
                    if (col.name == "Food")
                    {
                        if (_isFoodIn)
                        {
                            HideFingerTutorial();
                            draggableObject = col.gameObject;
                            draggableStartPosition = draggableObject.transform.position;
                        }
                        else if (!_isPuttingFoodIn)
                        {
                            HideFingerTutorial();
                            _isPuttingFoodIn = true;
                            AudioPlayer.Instance.Stop("hp-119");
                            AudioPlayer.Instance.Play("hp-122");
                            AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                            Transform package = col.transform.Find("Package");
                            List<Transform> jumpingParts = new List<Transform>();
                            jumpingParts.Add(_foodReady.Find("ingridients"));
                            jumpingParts.Add(_foodReady.Find("buns"));
                            jumpingParts.Add(_foodReady.Find("sauce"));
                            foreach (Transform part in jumpingParts)
                            {
                                part.DOLocalMoveY(part.localPosition.y + 2, 0.5f);
                            }
                            package.DOLocalMove(_finalPackageOffsetDummy.localPosition, 0.5f).OnComplete(() => 
                            {
                                DOVirtual.DelayedCall(0.1f, () => 
                                {
                                    AudioPlayer.Instance.Play("mysor");
                                });
                                foreach (Transform part in jumpingParts)
                                {
                                    part.DOLocalMoveY(part.localPosition.y - 1.5f, 0.5f);
                                }
                                DOVirtual.DelayedCall(0.5f, () =>
                                {
                                    // The younger path shows a tap hint on the food instead of a
                                    // drag hint.
                                    ShowFingerTutorial(new Tap(_foodReady).SetLoops(-1), null, 5f);
                                    _isPuttingFoodIn = false;
                                    _isFoodIn = true;
                                });
                            });
                        }
                    }

                    // The draggableObject was set by this same tap, so delivery happens at once.
                    // The customer's own collider is checked rather than a hit test, and its name
                    // must still contain "Character_".
                    if (draggableObject)
                    {
                        Collider2D collider = draggableObject.GetComponent<Collider2D>();
                        if (collider)
                        {
                            collider.enabled = false;
                        }
                        Collider2D col2 = currentCustomer.transform.GetComponent<Collider2D>();
                        if (col2 && col2.name.Contains("Character_"))
                        {
                            OnOrderGiven();
                            draggableObject = null;
                        }
                        else
                        {
                            draggableObject.transform.DOMove(draggableStartPosition, 0.5f).OnComplete(() =>
                            {
                                if (collider)
                                {
                                    collider.enabled = true;
                                }
                            });
                            draggableObject = null;
                        }
                    }
                }
            }
        }
    }
}
