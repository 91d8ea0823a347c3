/*
 * Runs a timed find-the-objects scene with one item type, circus packages, and a target of 15.
 * Awake wires the events, locates the package logo and its count label, and registers the item
 * type through the base class's InitFindItemType. Start waits out the tornado clip, then lays out
 * the objects, slides the scene and the target into place, starts a 60-second timer and opens
 * input. Update turns a mouse press on a collider into STATE_TOUCH_ON_FIND_OBJECT;
 * OnStateChangedHandler answers it by chaining TouchController, FindingItemObject and, at the end
 * of the flight tween, OnObjectTaken. The round ends either from the timer (EndOfTheGame) or when
 * everything is found (AllElementsFoundHandler), and both paths show the pop-up with a star rating
 * from SetStarsCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Extensions;

using Random = UnityEngine.Random;

/// <summary>
/// Setting State in Update is what reaches OnStateChangedHandler, which Awake subscribes to the
/// base class's OnStateChangedEvent.
/// </summary>
public class CircusFindController : BaseFinderController
{
    [SerializeField]
    private GameObject _packagePool;
    [SerializeField]
    private GameObject _targetPoint;
    [SerializeField]
    private GameObject _tornado;
    [SerializeField]
    private GameObject _allObjectsToFind;
    /// <summary>
    /// Together with rewardForSceneCount this gives the coin total that IsReceivedAllCoins compares
    /// with CoinsController.GetCoins(); neither value is assigned in this class.
    /// </summary>
    public int beforeReceiveCount
    {
        get;
        set;
    }
    public int rewardForSceneCount
    {
        get;
        set;
    }
    private Text _packageTextCount;
    private GameObject _packageLogo;
    private int _foundMovingSpeed = 3;
    private int _packageTargetCount;
    private int _findingBallCount;
    private int _foundObjectsCount;
    /// <summary>
    /// Seconds without a tap before Update plays a sound and shows a hint object.
    /// </summary>
    private int _timeWithoutFound = 8;
    private bool _isReadyToFind;
    private bool _winThisGame;
    /// <summary>
    /// Stays zero until the objects finish sliding in, which keeps the hint check in Update
    /// switched off; every tap and every hint resets it.
    /// </summary>
    private float _lastFoundTime;
    private Collider2D _dragCollider;
    private Tween _audio;
    /// <summary>
    /// One entry per item type. Only the package type is registered here, which is why
    /// OnStateChangedHandler reads index 0.
    /// </summary>
    private readonly List<FindItemObject> _objectsToFind = new List<FindItemObject>();
    private static readonly string _prefabPath = "Game/Prefabs/cirus_find_scene_logo";
    protected event AllElementsFound AllElementsFoundEvent;
    private void Awake()
    {
        MoneyController.Instance.SetActiveState(true);
        AllElementsFoundEvent += AllElementsFoundHandler;
        OnStateChangedEvent += OnStateChangedHandler;

        _packageTargetCount = 15;

        // The logo child is found by the lowercased enum name plus "_logo", and its "count" child
        // holds the label that starts out showing the target.
        _packageLogo = _allObjectsToFind.transform.Find(ItemsToFind.CIRCUS_PACKAGE.ToString().ToLower() + "_logo").gameObject;
        _packageTextCount = _allObjectsToFind.transform.Find(ItemsToFind.CIRCUS_PACKAGE.ToString().ToLower() + "_logo/count").GetComponent<Text>();
        _packageTextCount.text = _packageTargetCount.ToString();

        InitFindItemType(_objectsToFind, _packagePool, _packageTargetCount, _findingBallCount, ItemsToFind.CIRCUS_PACKAGE, _targetPoint.transform, _packageTextCount);

        // The timer is activated now but only shown and started in Start, after the intro.
        TimeController.Instance.ActivateTimer(new Vector3(-150f, 0f, 0f), false);
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-2f, -0.9f, 0f), Vector3.one * 8.5f, true);
    }
    private void Start()
    {
        _tornado.GetComponent<Animator>().enabled = true;
        // The whole setup waits for one playback of the "tornado_move" clip; the trailing true
        // makes the delay ignore Time.timeScale.
        float clipLen = _tornado.GetComponent<Animator>().GetCurrentClipLength("tornado_move");
        DOVirtual.DelayedCall(clipLen, () =>
        {
            _tornado.GetComponent<Animator>().enabled = false;
            InitFindTypeObjectsFixedCounts(_objectsToFind, 0.5f);
            _tornado.SetActive(false);

            // The objects slide down 1.7 units over 2 seconds. Only when the slide completes does
            // _lastFoundTime become non-zero, which starts the idle-hint countdown.
            _allObjectsToFind.transform.DOMoveY(_allObjectsToFind.transform.position.y - 1.7f, 2f).OnComplete(() =>
            {
                _lastFoundTime = Time.time;
            });

            // The target starts below the view and rises to y = -3.85. Its third child then moves
            // and tilts to -9 degrees, and AllElementsFoundHandler later moves it to a different
            // pose.
            _targetPoint.transform.position = new Vector2(-4.3f, -7f);
            _targetPoint.transform.DOMoveY(-3.85f, 1f).OnComplete(() =>
            {
                _targetPoint.transform.GetChild(2).DOLocalMove(new Vector3(-1.45f, 2.46f, 0f), 0.7f);
                _targetPoint.transform.GetChild(2).DOLocalRotate(new Vector3(0f, 0f, -9f), 0.7f);
            });
            TimeController.Instance.ShowTimer(new Vector3(-150f, 0f, 0f), 1f);
            TimeController.Instance.StartCount(60);
            // This subscription is removed in AllElementsFoundHandler, so a timeout after
            // everything is found does not open the pop-up a second time. OnDestroy removes it as
            // well.
            TimeController.Instance.TimeIsOverEvent += EndOfTheGame;
            _isReadyToFind = true;
            // The value returned by Play("hp-50") is used as the delay. "hp-51" follows only if no
            // sound is playing by then.
            DOVirtual.DelayedCall(AudioPlayer.Instance.Play("hp-50"),
                () =>
                {
                    if (!AudioPlayer.Instance.IsSoundPlaying())
                        AudioPlayer.Instance.Play("hp-51");
                }, true);
        }, true);
    }

    /// <summary>
    /// Ends the round when the timer arrow is at about zero and the coins reach beforeReceiveCount
    /// + rewardForSceneCount. The count parameter is not read.
    /// </summary>
    private void IsReceivedAllCoins(int count)
    {
        if ((TimeController.Instance.TimeToArrowAngle < 0.001f) &&
        (CoinsController.GetCoins() >= (beforeReceiveCount + rewardForSceneCount)))
            AllElementsFoundHandler();
    }

    /// <summary>
    /// Timeout path. Setting _winThisGame also stops idle hints, and clearing _isReadyToFind stops
    /// input. The stars come from however many objects were found so far.
    /// </summary>
    private void EndOfTheGame()
    {    
        _winThisGame = true;
        _isReadyToFind = false;
        TimeController.Instance.HideTimer(new Vector3(0f, 220f, 0f), 1f);
        PopUpController.Instance.ShowPopUpMenu(SetStarsCount(_foundObjectsCount, _packageTargetCount), _foundObjectsCount, 0f);
    }
    private void OnDestroy()
    {
        MoneyController.Instance.SetActiveState(false);
        TimeController.Instance.DeactivateTimer();
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.TimeIsOverEvent -= EndOfTheGame;
    }
    /// <summary>
    /// All-found path. It detaches EndOfTheGame before the timer can fire it, then moves and
    /// rotates the target's third child to its final pose.
    /// </summary>
    private void AllElementsFoundHandler()
    {
        _winThisGame = true;
        TimeController.Instance.TimeIsOverEvent -= EndOfTheGame;
        TimeController.Instance.HideTimer(new Vector3(0f, 220f, 0f), 1f);
        PopUpController.Instance.ShowPopUpMenu(SetStarsCount(_foundObjectsCount, _packageTargetCount), _foundObjectsCount, 0f);
        _targetPoint.transform.GetChild(2).DOLocalMove(new Vector3(0f, 1.37f, 0f), 0.7f);
        _targetPoint.transform.GetChild(2).DOLocalRotate(new Vector3(0f, 0f, -90f), 0.7f);
    }
    private void OnStateChangedHandler(FinderStates state)
    {
        switch (state)
        {
            case FinderStates.STATE_TOUCH_ON_FIND_OBJECT:
                {
                    // The chain is touch feedback first, then the flight to the target. The checks
                    // below run only after both tweens have finished.
                    TouchController(_dragCollider, _objectsToFind, false).OnComplete(() =>
                    {
                        FindingItemObject(_foundMovingSpeed).OnComplete(() =>
                        {
                            // The difference is how many objects are already counted as found. If
                            // targetFindingCount started at 15, this fires once it drops to 14,
                            // stopping the current audio and playing "hp-52".
                            if (_packageTargetCount - _objectsToFind[0].targetFindingCount == 1)
                            {
                                AudioPlayer.Instance.Stop(0f);
                                AudioPlayer.Instance.Play("hp-52");
                            }
                            // AllElementsFoundEvent is always subscribed in Awake, so it is
                            // non-null when invoked here.
                            if (IsAllObjectsFound(_objectsToFind))
                                AllElementsFoundEvent();
                        });
                    });
                    break;
                }
        }
    }
    private void Update()
    {
        if (_isReadyToFind)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector2 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // OverlapPoint returns whatever 2D collider lies under the click. Any hit counts
                // as a touch on a find object.
                _dragCollider = Physics2D.OverlapPoint(worldPos);
                if(_dragCollider)
                {
                    _lastFoundTime = Time.time;
                    AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                    State = FinderStates.STATE_TOUCH_ON_FIND_OBJECT;
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                _dragCollider = null;
            }

            // Example: if the last tap was at t = 20 s and nothing is won, a hint appears once
            // Time.time passes 28 s, and the timer restarts from then.
            if (!_winThisGame && _lastFoundTime != 0 && Time.time > _lastFoundTime + _timeWithoutFound)
            {
                _lastFoundTime = Time.time;
                AudioPlayer.Instance.Play("Zvyk zaleta");
                ShowHelpObject(FindHelpObject(_objectsToFind));
            }
        }
    }
    /// <summary>
    /// The current type and object are copied from base fields into locals before any tween starts,
    /// so a later tap cannot change what the callbacks act on. Disabling the collider keeps the
    /// object from being tapped again mid-flight.
    /// </summary>
    protected override Tween FindingItemObject(float itemMovingspeed)
    {
        var currentObjectType = _currentTypeFindingObject;
        var currentObject = _currentFindingObject;
        currentObjectType.incrementCurrentCount();
        currentObject.GetComponent<CircleCollider2D>().enabled = false;
        Vector3 endPos = new Vector3(currentObjectType.itemLogoTarget.position.x, currentObjectType.itemLogoTarget.position.y, 0f);
        float distance = Vector3.Distance(currentObject.transform.position, endPos);
        float punchScale = 1f;
        // Flight time is distance divided by speed. For example, 6 units at speed 3 gives 2 s, and
        // adding the 1 s punch gives a 3 s sequence.
        float itemTime = distance / itemMovingspeed;
        SpriteRenderer spr = currentObject.GetComponent<SpriteRenderer>();
        // The +15 draws the flying object above the scene. OnObjectTaken subtracts 15 only when it
        // is given a startObject.
        spr.sortingOrder = spr.sortingOrder + 15;

        // The path passes through a point 3 units above the target and then drops straight into
        // it.
        Vector3[] fixedEndSpot =
        {
            new Vector3(endPos.x, endPos.y+3, 0f),
            endPos
        };

        var seq = DOTween.Sequence();
        var defaultScale = currentObject.transform.localScale;
        seq.Append(
                currentObject.transform.DOPunchScale(
                                                    new Vector3(defaultScale.x + 0.5f,
                                                    defaultScale.y + 0.5f, 1f), punchScale, 0, 0))
                                                    .SetEase(Ease.Linear).Append(
                                                        currentObject.transform.DOPath(
                                                                                    fixedEndSpot,
                                                                                    itemTime,
                                                                                    PathType.Linear,
                                                                                    PathMode.Full3D,
                                                                                    10,
                                                                                    null)).OnComplete(() =>
                                        {
                                            AudioPlayer.Instance.Play("Zvyk zaleta");
                                            AudioPlayer.Instance.Play("mysor");
                                            OnObjectTaken(currentObjectType, currentObject, null, false);
                                        });
        // The returned delayed call lasts as long as the punch plus the flight, so callers can
        // chain OnComplete on it without holding the sequence.
        return DOVirtual.DelayedCall(punchScale + itemTime, () => { }, true);
    }
    /// <summary>
    /// Called from the flight with no startObject and moveUp false, so the reparenting branch and
    /// the logo lift are skipped. Only the counters change and the object is hidden.
    /// </summary>
    protected override void OnObjectTaken(FindItemObject currentObjectType, GameObject currentObject, Transform startObject = null, bool moveUp = true)
    {
        _foundObjectsCount++;
        currentObject.SetActive(false);
        currentObjectType.decrementTargetCount();
        currentObjectType.decrementCurrentCount();
        currentObjectType.UpdateObjectsCount();
        if (startObject)
        {
            currentObject.transform.SetParent(startObject);
            currentObject.transform.localPosition = Vector3.zero;
            SpriteRenderer spr = currentObject.GetComponent<SpriteRenderer>();
            spr.sortingOrder = spr.sortingOrder - 15;
            currentObject.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = currentObject.GetComponent<SpriteRenderer>().sortingOrder - 1;
        }
        // When targetFindingCount reaches zero the type is marked found, which is what
        // IsAllObjectsFound can then observe.
        if (currentObjectType.targetFindingCount <= 0)
        {
            currentObjectType.ItemIsFound = true;
            if (moveUp)
                currentObjectType.itemLogoTarget.DOLocalMoveY(currentObjectType.itemLogoTarget.localPosition.y + 180f, 0.8f);
        }
    }
    /// <summary>
    /// Integer percent of the target. For example, 10 of 15 gives 66 and 2 stars, 14 of 15 gives 93
    /// and 2 stars, 15 of 15 gives 100 and 3 stars, and 0 found gives 0 stars.
    /// </summary>
    private int SetStarsCount(int foundObjectsCount, int targetObjectsCount)
    {
        int percentage = (foundObjectsCount * 100) / targetObjectsCount;

        if (percentage > 0 && percentage < 30)
            return 1;
        else
            if (percentage >=30 && percentage < 94)
                return 2;
            else
                if (percentage > 94)
                    return 3;
        return 0;
    }
    protected delegate void AllElementsFound();
}
