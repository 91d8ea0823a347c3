/*
 * Runs one timed hidden-object round at a fair. Awake sets up the shared popup, money and timer
 * UI, subscribes the handlers and registers the item types to find. Start begins a self-repeating
 * loop of walking passers-by and chains two intro speeches before moving the camera to the search
 * area. After that move ends, Update turns clicks into a FinderStates change. The state handler
 * checks the touched collider with TouchController, flies the item to its logo with
 * FindingItemObject, and OnObjectTaken updates the counts. The intro delays, the spawn loop and
 * the camera sequence are pushed onto _tweensToDestroy so OnDestroy can kill them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Extensions;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


/// <summary>
/// Public class FairFindController - класс для найдеталок зала аттракционов.
/// </summary>
public class FairFindController : BaseFinderController
{
    /// <summary>
    /// Rebuilt each time an item is found, then used to draw one of the listed speech ids.
    /// </summary>
    private RandomList<int> _randomSpeech;

    /// <summary> Movement points settings </summary> 
    [SerializeField] private Transform _customersParent, _positionsPoolParent;
    [SerializeField] private GameObject _hippyCakePool, _lollipopPool, _hippoSurprisePool, _hippoBarPool, _hippoChocolatePool, _lemonSodaPool, _mojitoSodaPool;
    /// <summary>
    /// Both stacks hold the same route points; LoadPositions fills them in opposite orders.
    /// </summary>
    private Stack<Transform> _movePointsLeftToRight = new Stack<Transform>();
    private Stack<Transform> _movePointsRightToLeft = new Stack<Transform>();

    /// <summary> Gameobjects customers settings </summary>
    private List<FairCustomer> _customersOnScene = new List<FairCustomer>();
    /// <summary>
    /// CallCustomer takes the next value from this list as each spawned customer's sort order.
    /// </summary>
    private CyclicList<int> _customerLayers = new CyclicList<int>(Extensions.Extensions.ToListOfIntegers(10));
    /// <summary>
    /// FairCustomer copies this in its constructor, so Awake must set it before Start spawns the
    /// first customer.
    /// </summary>
    public float walkSpeed {get; set; }

    /// <summary> Finding items settings </summary>
    [SerializeField] private Transform _allObjectsToFind;
    [SerializeField] private Transform _hippyCakeLogo, _lollipopLogo, _hippoSurpriseLogo, _hippoBarLogo, _hippoChocolateLogo, _lemonSodaLogo, _mojitoSodaLogo;

    /// <summary>
    /// Bound to AllElementsFoundHandler in Awake and raised only from OnStateChangedHandler.
    /// </summary>
    protected delegate void AllElementsFound();
    protected event AllElementsFound AllElementsFoundEvent;

    /// <summary> Current found details </summary>
    private int _foundObjectsCount;
    /// <summary>
    /// _isReadyToFind stays false until the camera focus completes, so Update ignores clicks during
    /// the intro.
    /// </summary>
    private bool _isReadyToFind, _winThisGame, _isFirstFound;

    /// <summary> Custumer speaks setting </summary>
    private int _foundMovingSpeed = 5;
    /// <summary>
    /// A zero _lastFoundTime means the hint timer has not started; a hint is due 8 seconds after
    /// the last reset.
    /// </summary>
    private float _lastFoundTime;
    private int _timeWithoutFound = 8;
    private List<FindItemObject> _objectsToFind = new List<FindItemObject>();
    private Collider2D _dragCollider;
    /// <summary>
    /// Killed in OnDestroy so that pending callbacks do not run after this controller is gone.
    /// </summary>
    private Stack<DG.Tweening.Tween> _tweensToDestroy = new Stack<DG.Tweening.Tween>();

    /// <summary>
    /// Subscribes the handlers before anything can change state, and loads route points before
    /// Start calls CallCustomer.
    /// </summary>
    private void Awake()
    {
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-0.02f, -3.4f, 0), Vector3.one * 5.3f);

        MoneyController.Instance.SetActiveState(true);

        TimeController.Instance.ActivateTimer(new Vector2(343, 115), false);

        walkSpeed = 1.5f;
        OnStateChangedEvent += OnStateChangedHandler;
        AllElementsFoundEvent += AllElementsFoundHandler;
        LoadPositions();

        // Adding all item types for find
        InitFindItemType(_objectsToFind, _hippyCakePool, 1, 0, ItemsToFind.FAIR_HIPPYCAKE, _hippyCakeLogo);
        InitFindItemType(_objectsToFind, _lollipopPool, 1, 0, ItemsToFind.FAIR_LOLLIPOP, _lollipopLogo);
        InitFindItemType(_objectsToFind, _hippoSurprisePool, 1, 0, ItemsToFind.FAIR_HIPPOSURPRISE, _hippoSurpriseLogo);
        InitFindItemType(_objectsToFind, _hippoBarPool, 1, 0, ItemsToFind.FAIR_HIPPOBAR, _hippoBarLogo);
        InitFindItemType(_objectsToFind, _hippoChocolatePool, 1, 0, ItemsToFind.FAIR_HIPPOCHOCOLATE, _hippoChocolateLogo);
        InitFindItemType(_objectsToFind, _lemonSodaPool, 1, 0, ItemsToFind.FAIR_LEMONSODA, _lemonSodaLogo);
        InitFindItemType(_objectsToFind, _mojitoSodaPool, 1, 0, ItemsToFind.FAIR_MOJITOSODA, _mojitoSodaLogo);

        // Runs after every type has been added, so it sees the full list.
        InitFindTypeObjectsFixedCounts(_objectsToFind, 0.2f);
    }

    /// <summary>
    /// The UI controllers are shared singletons, so this controller switches their UI off and
    /// unsubscribes from the time-over event to stop it calling into a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        MoneyController.Instance.SetActiveState(false);
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.TimeIsOverEvent -= AllElementsFoundHandler;
        TimeController.Instance.DeactivateTimer();
        while (_tweensToDestroy.Count != 0)
        {
            _tweensToDestroy.Pop().KillIfPlaying();
        }
    }

    /// <summary>
    /// Spawning starts at once. The intro waits 1 s, then the hp-57 speech plus 0.5 s, then hp-58.
    /// The value returned by PlaySpeech is used as each delay. Last, it stops the crowd sound and
    /// focuses the camera.
    /// </summary>
    private void Start()
    {
        CallCustomer();

        AudioPlayer.Instance.Play("Tolpa v menu", 0f, 0.3f);

        // Each nested delayed call is pushed when it is created, so whichever one is still pending
        // is killed on destroy.
        _tweensToDestroy.Push(DOVirtual.DelayedCall(1f, () =>
        {
            _tweensToDestroy.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-57") + 0.5f, () =>
            {
                _tweensToDestroy.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-58"), () =>
                {
                    AudioPlayer.Instance.Stop("Tolpa v menu");
                    FocusOnFindingPlace();
                }));
            }));
        }));
    }

    private void Update()
    {
        if (_isReadyToFind)
        {
            // Any collider under the click counts as a touch: it resets the hint timer and sets
            // the state, which runs OnStateChangedHandler; TouchController filters what was hit.
            if (Input.GetMouseButtonDown(0))
            {
                Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                _dragCollider = Physics2D.OverlapPoint(mousePosition);
                if (_dragCollider)
                {
                    _lastFoundTime = Time.time;
                    State = FinderStates.STATE_TOUCH_ON_FIND_OBJECT;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                _dragCollider = null;
            }

            //кинуть подсказку
            if (!_winThisGame && _lastFoundTime != 0 && Time.time > _lastFoundTime + _timeWithoutFound)
            {
                //чтобы помощь выкладывалась раз в 8 сек
                _lastFoundTime = Time.time;
                ShowHelpObject(FindHelpObject(_objectsToFind));
            }
        }
    }

    /// <summary>
    /// Метод TouchController(Collider2D touchedCollider, List<FindItemObject> ItemsToFindList) - метод для задания действий на каждый найденный предмет.
    /// </summary>
    /// <param name="_touchedCollider">Найденный предмет.</param>
    /// <param name="ItemsToFindList">Список типов найденных предметов.</param>
    /// <param name="canvasToParent"></param>
    /// <returns></returns>
    protected override Tween TouchController(Collider2D _touchedCollider, List<FindItemObject> ItemsToFindList, bool canvasToParent = false)
    {
        // Accepts a collider only if its name contains the first four letters of the active scene
        // name, ignoring case, and it belongs to a registered type. A scene name under four
        // characters makes Substring throw.
        if (_touchedCollider.name.ToLower().Contains(SceneManager.GetActiveScene().name.ToLower().Substring(0, 4)) && IsObjectOfSomeFindType(_touchedCollider.name, ItemsToFindList))
        {
            FindItemObject currentFindType = GetFindTypeByObjectName(_touchedCollider.name, ItemsToFindList);
            // The type still needs objects: example target 1, current 0 passes; once current
            // reaches 1 further touches of that type are refused.
            if (currentFindType.targetFindingCount > 0 && currentFindType.targetFindingCount > currentFindType.currentFindingCount)
            {
                // Stored in base-class fields that FindingItemObject reads next.
                GameObject currentObject = GetItemObjectByType(_touchedCollider.name, currentFindType.AllItemObjects);
                _currentTypeFindingObject = currentFindType;
                _currentFindingObject = currentObject;
                if (_touchedCollider.name.Contains("soda"))
                {
                    AudioPlayer.Instance.Play("bank_tap", 0f);
                }
                else
                {
                    AudioPlayer.Instance.Play("barry_tap", 0f, 0.7f);
                }
                
                // An empty tween that completes at once lets the caller chain OnComplete; a
                // rejected touch returns null.
                return DOVirtual.DelayedCall(0f, () => { });
            }
        }
        return null;
    }
    /// <summary>
    /// Метод OnStateChangedHandler(FinderStates state) - слушатель события смены состояния.
    /// </summary>
    /// <param name="state">Состояние FinderStates.</param>
    private void OnStateChangedHandler(FinderStates state)
    {
        switch (state)
        {
            case FinderStates.STATE_TOUCH_ON_FIND_OBJECT:
                TouchController(_dragCollider, _objectsToFind)
                    .OnComplete(() =>
                    {
                        FindingItemObject(_foundMovingSpeed).OnComplete(() =>
                        {
                            if (IsAllObjectsFound(_objectsToFind))
                            {
                                // Raises the completion event only while TimeToArrowAngle is above
                                // 0.001.
                                if(TimeController.Instance.TimeToArrowAngle > 0.001f)
                                {
                                    AllElementsFoundEvent();
                                }
                            }
                        });
                    });
                break;
        }
    }

    /// <summary>
    /// Метод GetCustomer() - создать прохожего.
    /// </summary>
    /// <returns></returns>
    private FairCustomer GetCustomer()
    {
        // Detaching the picked child shrinks the pool, so it cannot be picked again until
        // ReturnCharacter puts it back. An empty pool makes GetChild throw.
        Transform newCustomer = _customersParent.GetChild(UnityEngine.Random.Range(0, _customersParent.childCount));
        newCustomer.SetParent(null);
        FairCustomer customer = new FairCustomer(newCustomer, this);
        // Restarts the walk animation from its first frame.
        customer.animator.Play("walk_footOUT", 0, 0f);
        _customersOnScene.Add(customer);

        return customer;
    }

    /// <summary>
    /// Метод LoadPositions() - загрузка точек маршрута в стеки с обеих сторон.
    /// </summary>
    private void LoadPositions()
    {
        // Stack.ToArray returns the last pushed item first. With children A, B, C this stack
        // yields A, B, C, and the second yields C, B, A.
        for (int i = _positionsPoolParent.childCount - 1; i >= 0; i--) //слева-направо
        {
            _movePointsLeftToRight.Push(_positionsPoolParent.GetChild(i));
        }

        for (int i = 0; i < _positionsPoolParent.childCount; i++) //справа-налево
        {
            _movePointsRightToLeft.Push(_positionsPoolParent.GetChild(i));
        }
    }

    /// <summary>
    /// Метод ReturnCharacter() - вернуть покупателья.
    /// </summary>
    /// <param name="customer">Покупатель.</param>
    private void ReturnCharacter(FairCustomer customer)
    {
        // Reparenting returns the figure to the pool that GetCustomer picks from.
        _customersOnScene.Remove(customer);
        customer.transform.SetParent(_customersParent);
        customer = null;
    }

    /// <summary>
    /// Метод CallCustomer() - вывести покупателя.
    /// </summary>
    private void CallCustomer()
    {
        FairCustomer customer = GetCustomer();
        customer.orderController.layer = _customerLayers.Get();
        customer.orderController.editorLayer = SortingLayer.NameToID("Characters");

        // Random.Range with int bounds excludes the maximum, so each route is picked with one
        // chance in two.
        Stack<Transform> movePoints = UnityEngine.Random.Range(0, 2) == 0 ? _movePointsLeftToRight
            : _movePointsRightToLeft;

        // Starts at the first point of the route and returns the figure to the pool when the walk
        // ends.
        Tween walkTween = customer.Walk(movePoints.ToArray(), Vector3.one * 0.4f, true)
            .OnComplete(() => ReturnCharacter(customer));
        // Each spawn schedules the next one 2.5 to 3.5 seconds later, so the loop runs until
        // OnDestroy kills the pending call.
        float delayTime = 3 + UnityEngine.Random.Range(-0.5f, 0.5f);
        _tweensToDestroy.Push(DOVirtual.DelayedCall(delayTime, CallCustomer));
    }

    /// <summary>
    /// Метод FindingItemObject(float itemMovingspeed) - метод для задания действий на найденный предмет (положить на лоток, возвращать объект)
    /// </summary>
    /// <param name="itemMovingspeed">Скорость передвижения объекта.</param>
    /// <returns></returns>
    protected override Tween FindingItemObject(float itemMovingspeed)
    {
        // Copies into locals so the callbacks below keep this object even if a later touch
        // overwrites the fields.
        FindItemObject currentObjectType = _currentTypeFindingObject;
        GameObject currentObject = _currentFindingObject; 

        // Raised before the flight so TouchController refuses extra touches of this type while it
        // is in the air.
        currentObjectType.incrementCurrentCount();
        // Stops OverlapPoint from hitting the item again during its flight.
        currentObject.GetComponent<CircleCollider2D>().enabled = false; 

        // Returned duration: 0.5 s plus the flight time. At distance 10 and speed 5 that is 0.5 +
        // 2 = 2.5 s, the same as the punch plus the move.
        float newTime = 0.5f;
        Vector3 itemLogoPosition = new Vector3(currentObjectType.itemLogoTarget.position.x, currentObjectType.itemLogoTarget.position.y, 0);
        float itemDist = Vector3.Distance(currentObject.transform.position, itemLogoPosition);
        float ElementTimeToMove = itemDist / itemMovingspeed;

        SpriteRenderer itemSprite = currentObject.GetComponent<SpriteRenderer>();
        // Raised by 15 on the Canvas layer for the flight; OnObjectTaken subtracts 15 and sets the
        // Closest layer.
        itemSprite.sortingOrder += 15;
        itemSprite.sortingLayerName = "Canvas";

        // Saved so OnObjectTaken can put the object back where it was.
        Transform startParent = currentObject.transform.parent;
        Vector3 startLocalPos = currentObject.transform.localPosition;
        Sequence sec = DOTween.Sequence();
        Vector3 startScale = currentObject.transform.localScale;

        List<int> nonExceptionalSpeech = new List<int>() { 44, 45, 46, 52 };
        _randomSpeech = new RandomList<int>(nonExceptionalSpeech);

        // Skips the praise line if another speech is already playing.
        if (!AudioPlayer.Instance.IsSpeechPlaying())
            AudioPlayer.Instance.PlaySpeech($"hp-{_randomSpeech.Get()}");


        // Without a hint, a 0.5 s punch runs before the move. With a hint shown, the tween from
        // StopShowingHelp comes first.
        if (!isShowingHelp)
        {
            float delayTime = 0.5f;
            newTime += ElementTimeToMove;

            DOVirtual.DelayedCall(delayTime, () =>
            {
                AudioPlayer.Instance.Play("Zvyk zaleta", 0f, 0.7f, false);
            });

            sec.Append(currentObject.transform.DOPunchScale(startScale * 1.1f, delayTime, 0, 0f)).SetEase(Ease.Linear)
                .Append(currentObject.transform.DOMove(itemLogoPosition, ElementTimeToMove).SetEase(Ease.Linear))
                .OnComplete(() =>
                {
                    OnObjectTaken(currentObjectType, currentObject, startParent, startLocalPos);
                });
        }
        else
        {
            newTime += ElementTimeToMove;

            sec.Append(StopShowingHelp(currentObject).OnComplete(() =>
            {
                AudioPlayer.Instance.Play("Zvyk zaleta", 0f, 0.7f, false);
            }))
                .Append(currentObject.transform.DOMove(itemLogoPosition, ElementTimeToMove).SetEase(Ease.Linear))
                .OnComplete(() =>
                {
                    OnObjectTaken(currentObjectType, currentObject, startParent, startLocalPos);
                });
        }

        // Only a timer; the caller's OnComplete runs the all-found check when it ends.
        return DOVirtual.DelayedCall(newTime, () =>
        {
        });
    }

    /// <summary>
    /// Метод OnObjectTaken(FindItemObject currentObjectType, GameObject currentObject, Transform startObject, Vector3 startLocalPosition) - метод, который вызывается, когда предмет успешно положен на лоток.
    /// </summary>
    /// <param name="currentObjectType">Текущий тип найденного предмета.</param>
    /// <param name="currentObject">Текущий найденный предмет.</param>
    /// <param name="startObject">Начальный трансформ для найденного объекта.</param>
    /// <param name="startLocalPosition">Локальная позиция для найденного объекта.</param>
    private void OnObjectTaken(FindItemObject currentObjectType, GameObject currentObject, Transform startObject, Vector3 startLocalPosition)
    {
        // Hides the object and lowers both target and current counts, so their difference stays as
        // it was. It then restores the saved parent, position and sorting.
        _foundObjectsCount++;

        // The logo's child at index 1 is shown as the found mark, so the logo needs at least two
        // children.
        Transform foundMark = currentObjectType.itemLogoTarget.transform.GetChild(1);
        var tempImgColor = currentObjectType.itemLogoTarget.GetComponent<Image>().color;
        currentObject.SetActive(false);
        currentObjectType.decrementTargetCount();
        currentObjectType.decrementCurrentCount();
        currentObjectType.UpdateObjectsCount();

        currentObject.transform.SetParent(startObject);
        currentObject.transform.localPosition = startLocalPosition;

        SpriteRenderer newObj = currentObject.GetComponent<SpriteRenderer>();
        newObj.sortingOrder -= 15;
        currentObject.GetComponent<SpriteRenderer>().sortingLayerName = "Closest";

        // When the type's target reaches zero, the logo is made fully transparent, the mark is
        // shown and the count text is hidden.
        if (currentObjectType.targetFindingCount <= 0)
        {
            AudioPlayer.Instance.Play("galochka", 0f);
            currentObjectType.ItemIsFound = true;

            currentObjectType.itemLogoTarget.GetComponent<Image>().color = new Color(
            tempImgColor.r,
            tempImgColor.g,
            tempImgColor.b,
            0
            );

            foundMark.gameObject.SetActive(true);
            currentObjectType.TextCount.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Метод FocusOnFindingPlace() - размер FOV и ее положение во время игры на мсту.
    /// </summary>
    private void FocusOnFindingPlace()
    {
        float camSize = GetFindingFocusSize(Camera.main.aspect);
        Vector3 camPosition = GetFindingCameraPosition(Camera.main.aspect);

        Sequence seqCam = DOTween.Sequence();

        seqCam.Append(Camera.main.DOOrthoSize(camSize, 1f).SetEase(Ease.Linear)).
            Join(Camera.main.transform.DOMove(camPosition, 1f).SetEase(Ease.Linear).OnComplete(() =>
            {
                
                // Input, the hint timer, the 60-second countdown and the time-over subscription
                // start only once the camera has arrived.
                _isReadyToFind = true;
                _lastFoundTime = Time.time;
                //запуск счета
                TimeController.Instance.ShowTimer(new Vector2(343f, -10f));
                TimeController.Instance.TimeIsOverEvent += AllElementsFoundHandler;
                TimeController.Instance.StartCount(60);
                _allObjectsToFind.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-55f, -6f), 1f);
            }));

        _tweensToDestroy.Push(seqCam);
    }

    /// <summary>
    /// Метод GetFindingFocusSize(float aspect) - размер FOV во время игры на мсту в зависимости от соотношения сторон экрана.
    /// </summary>
    /// <param name="aspect">Соотношение сторон.</param>
    /// <returns></returns>
    private float GetFindingFocusSize(float aspect)
    {
        // Rounded to one decimal. An aspect of 1.0 gives size 3.13; 4:3 (1.33 to 1.3) and 16:9
        // (1.78 to 1.8) both give 2.98.
        double roundAspect = System.Math.Round(aspect, 1); //округляем до десятых 
        if (roundAspect <= 1.2f) //ipad
        {
            return 3.13f;
        }
        else
        {
            return 2.98f; //телефон
        }
    }

    /// <summary>
    /// Метод GetFindingCameraPosition(float aspect) - позиция камеры во время игры на мсту в зависимости от соотношения сторон экрана.
    /// </summary>
    /// <param name="aspect">Соотношение сторон.</param>
    /// <returns></returns>
    private Vector3 GetFindingCameraPosition(float aspect)
    {
        // Both branches return the same position.
        double roundAspect = System.Math.Round(aspect, 1); //округляем до десятых 
        if (roundAspect <= 1.2f) //ipad
        {
            return new Vector3(0, 0.173f, -10);
        }
        else
        {
            return new Vector3(0f, 0.173f, -10);
        }
    }

    /// <summary>
    /// Метод SetStarsCount(int foundObjectsCount, int targetObjectsCount) - высвилить количество звезд на всплывающее окно.
    /// </summary>
    /// <param name="foundObjectsCount">Количество найденных предметов.</param>
    /// <param name="targetObjectsCount">Количество предметов, которые нужно найти.</param>
    /// <returns></returns>
    private int SetStarsCount(int foundObjectsCount, int targetObjectsCount)
    {
        // The found ratio divided by 0.3 is rounded and passed to Normalize with min 1, max 3.
        // With 7 types, 5 found gives 2.38, so 2; 7 found gives 3.33, so 3; 0 found gives 0, then
        // min 1.
        float percentage = ((float)foundObjectsCount / targetObjectsCount) / 0.3f;
        return Mathf.RoundToInt(percentage).Normalize(min: 1, max: 3);
    }

    /// <summary>
    /// Метод, всплывающее окно звезд.
    /// </summary>
    private void AllElementsFoundHandler()
    {
        // Shared by the all-found path and the timer's time-over event.
        PopUpController.Instance.ShowPopUpMenu(SetStarsCount(_foundObjectsCount, _objectsToFind.Count), _foundObjectsCount, 4.32f);
    }
}
