/*
 * Runs a timed circus food-stand scene in which passers-by walk across the screen, one at a time
 * is pulled up to the bar with a random popcorn-and-sugar order, and the player serves it with
 * taps on popcorn packages, sugar packages, the cotton-candy machine and the tray. CallCustomer
 * reschedules itself through DOTween delayed calls, and the shared _barCustomer and
 * _selectableCustomer fields decide who may be called to the bar. Each served tray pushes a score
 * onto _serveQuality, and CalculateStars folds that into stars once time is over and the table
 * coins are gone. Awake must run before Start: Awake builds the packages, the tray and the timer,
 * and Start loads the walk paths and calls the first customer.
 */
using DG.Tweening;
using Extensions;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

public class CircusFeedingController : BaseSceneController
{
    #region Fields
    /// <summary>
    /// Pool of inactive customer characters; GetCustomer detaches a random child and
    /// ReturnCharacter puts it back here.
    /// </summary>
    [SerializeField]
    Transform _customersParent;
    /// <summary>
    /// Sorting-layer order values handed out to walking customers in turn, so that overlapping
    /// walkers draw in a stable order.
    /// </summary>
    CyclicList<int> _customerLayers = new CyclicList<int>(10.ToListOfIntegers());
    /// <summary>
    /// Walk paths built once by LoadPositions from the same pool children, one stack in each
    /// direction.
    /// </summary>
    Stack<Transform> _movePointsLeftToRight = new Stack<Transform>();
    Stack<Transform> _movePointsRightToLeft = new Stack<Transform>();
    [SerializeField]
    Transform _barCharacterPosition;
    [SerializeField]
    Animator _cloudsAnimator;
    [SerializeField]
    Transform _foodOrdered;
    /// <summary>
    /// Current order, rolled in CloseupCharacter and read by UpdateReadyFood, the tutorials and
    /// OnTrayGiven's scoring.
    /// </summary>
    CircusFeedingPopCorn _orderedPopcorn;
    CircusFeedingSugar _orderedSugar;
    /// <summary>
    /// Divisor for the "all served" share of the star score.
    /// </summary>
    int _maxCustomersToServe = 3;
    /// <summary>
    /// Walker that the next close-up may pull to the bar; each CallCustomer overwrites it.
    /// </summary>
    CircusFeedingCustomer _selectableCustomer;
    /// <summary>
    /// Customer standing at the bar with an order; null means no order is in progress and taps are
    /// ignored.
    /// </summary>
    CircusFeedingCustomer _barCustomer;
    List<CircusFeedingCustomer> _customersOnScene = new List<CircusFeedingCustomer>();
    /// <summary>
    /// One entry per given tray: 0, 0.5 or 1 depending on how many of the two ordered items
    /// matched.
    /// </summary>
    Stack<float> _serveQuality = new Stack<float>();
    /// <summary>
    /// Delayed calls and tweens that GameOver and OnDestroy kill so no customer or speech fires
    /// after the scene ends.
    /// </summary>
    Stack<Tween> _destroyableTweens = new Stack<Tween>();
    bool _isCloudsActive;
    [SerializeField]
    Transform _tableCoinsPosition;
    /// <summary>
    /// Set by the timer event; from then on no new close-ups start and no coins are paid.
    /// </summary>
    bool _timeIsOver;

    [SerializeField]
    Transform _positionsPoolParent;
    [SerializeField]
    Transform _packageSugarPinkPrefab;
    [SerializeField]
    Transform _packageSugarBluePrefab;
    [SerializeField]
    Transform _packageSugarYellowPrefab;
    List<CircusFeedingSugarPackage> _sugarPackages;
    [SerializeField]
    Transform _sugarEndPosition;

    [SerializeField]
    Transform _coverGreen;
    [SerializeField]
    Transform _coverPink;
    [SerializeField]
    Transform _coverBlue;
    [SerializeField]
    Transform _coverStartPosition;
    [SerializeField]
    Transform _coverEndPosition;
    [SerializeField]
    Transform _packagePopCornGreenPrefab;
    [SerializeField]
    Transform _packagePopCornPinkPrefab;
    [SerializeField]
    Transform _packagePopCornBluePrefab;
    [SerializeField]
    Transform _packageStartPosition;
    List<CircusFeedingPopcornPackage> _packagesOnScene;
    /// <summary>
    /// Seconds a new popcorn package takes to slide from _packageStartPosition to its prefab's
    /// spot.
    /// </summary>
    [SerializeField]
    float _packageGettingTime = 0f;
    Dictionary<CircusFeedingPopCorn, Transform> _popCornPackagePrefabs;
    Dictionary<CircusFeedingPopCorn, Transform> _popCornCovers;

    [SerializeField]
    Transform _trayPrefab;
    [SerializeField]
    Transform _trayOutOfScreenPosition;
    [SerializeField]
    float _trayGettingTime = 1f;
    CircusFeedingTray _currentTray;
    [SerializeField]
    SpriteRenderer _cottonCandyDummy;
    bool _dummyEnabled = false;
    [SerializeField]
    Transform _candyPrefab;

    bool _isMovingWheel = true;
    [SerializeField]
    Transform _wandStartPos;
    Transform _draggableCandy;
    /// <summary>
    /// Seconds the current candy has been spun; at _neededDragSugarTime (2.5) it goes onto the
    /// tray.
    /// </summary>
    float _currentDragSugarTime;
    float _neededDragSugarTime = 2.5f;


    /// <summary>
    /// Minimum gap in seconds between two redraws of the candy sugar parts in AnimateCandyMaking.
    /// </summary>
    float _animDelay = 0.08f;
    float _nextTimeAnimPlayed;
    CircusFeedingSugar _sugarTaken;
    [SerializeField]
    Transform _patienceBar;
    /// <summary>
    /// Seconds a bar customer waits before leaving disappointed; UpdatePatience counts
    /// _currentWaitingTime toward it.
    /// </summary>
    float _maxWaitingTime = 30f;
    float _currentWaitingTime;
    bool _isBarActive;
    RandomList<Color> _throatColors = new RandomList<Color>(new List<Color>() { Color.green, Color.red, Color.yellow, Color.magenta, Color.cyan, Color.blue });
    [SerializeField]
    Transform _wheel;
    Transform _cabinsParent;
    [SerializeField]
    SpriteRenderer _clownsThroat;
    float _lightingIntensity;
    #endregion

    #region Methods

    CircusFeedingCustomer GetCustomer()
    {
        // Picks a random pooled character and unparents it so it moves in world space
        // independently of the pool.
        Transform character = _customersParent.GetChild(UnityEngine.Random.Range(0, _customersParent.childCount));
        character.SetParent(null);
        CircusFeedingCustomer newCustomer = new CircusFeedingCustomer(character, this);
        newCustomer.animator.Play("walk_footOUT", 0, 0f);
        _customersOnScene.Add(newCustomer);
        return newCustomer;
    }

    void ReturnCharacter(CircusFeedingCustomer customer)
    {
        // Removes the customer from the scene list and parents it back to the pool, where
        // GetCustomer can pick it again.
        _customersOnScene.Remove(customer);
        customer.transform.SetParent(_customersParent);
        customer = null;
    }

    void LoadPositions()
    {
        // Pushing children from last to first leaves child 0 on top, so ToArray (which lists a
        // stack top first) yields children 0..n-1; the second loop pushes in the other order, so
        // its array runs n-1..0, the reverse path.
        for (int index = _positionsPoolParent.childCount - 1; index > -1; index--)
        {
            _movePointsLeftToRight.Push(_positionsPoolParent.GetChild(index));
        }

        for (int index = 0; index < _positionsPoolParent.childCount; index++)
        {
            _movePointsRightToLeft.Push(_positionsPoolParent.GetChild(index));
        }
    }

    /// <summary>
    /// Shows in the bar's order bubble only the corn and candy children whose names contain the
    /// ordered colour.
    /// </summary>
    void UpdateReadyFood()
    {
        // Strips the enum prefix and lower-cases the rest, e.g. POPCORN_PINK gives "pink", which
        // is then matched against each child name.
        string popcorn = _orderedPopcorn.ToString().Remove(0, "POPCORN_".Length).ToLower();
        foreach (Transform trans in _foodOrdered.transform.Find("corn"))
        {
            trans.gameObject.SetActive(trans.name.ToLower().Contains(popcorn));
        }
        string sugar= _orderedSugar.ToString().Remove(0, "SUGAR_".Length).ToLower();
        foreach (Transform trans in _foodOrdered.transform.Find("candy"))
        {
            trans.gameObject.SetActive(trans.name.ToLower().Contains(sugar));
        }
    }

    /// <summary>
    /// Rolls a fresh random order, moves the waiting walker into _barCustomer with sorting layer 15
    /// and returns the tween that brings them to the bar.
    /// </summary>
    Tween CloseupCharacter()
    {
        _orderedPopcorn = new RandomList<CircusFeedingPopCorn>((CircusFeedingPopCorn[])Enum.GetValues(typeof(CircusFeedingPopCorn))).Get();
        _orderedSugar = new RandomList<CircusFeedingSugar>((CircusFeedingSugar[])Enum.GetValues(typeof(CircusFeedingSugar))).Get();
        // The tutorial is picked here, before the order bubble opens, using the new _orderedSugar
        // and _orderedPopcorn.
        ShowTakeFoodTutorial();
        _barCustomer = _selectableCustomer;
        _barCustomer.orderController.layer = 15;
        _selectableCustomer = null;
        return _barCustomer.StopWalkingAndGetCloser(_barCharacterPosition);
    }

    /// <summary>
    /// Spawns a walker on a random path and, through two delayed calls, may pull it to the bar and
    /// then calls itself again, so customers keep coming until those tweens are killed.
    /// </summary>
    void CallCustomer()
    {
        CircusFeedingCustomer newCustomer = GetCustomer();
        _selectableCustomer = newCustomer;
        newCustomer.orderController.layer = _customerLayers.Get();
        newCustomer.orderController.editorLayer = SortingLayer.NameToID("Characters");

        // A coin flip chooses the direction.
        Stack<Transform> movePoints = (UnityEngine.Random.Range(0, 2) == 0) ? _movePointsLeftToRight : _movePointsRightToLeft;

        Tween move = newCustomer.Walk(movePoints.ToArray(), Vector3.one * 0.4f, true)
                                          .OnComplete(() => { ReturnCharacter(newCustomer); });
        // The next walker comes after about a third of this walk's full length, jittered by up to
        // half a second; e.g. a 9 s walk gives 2.5 to 3.5 s.
        float activationDelay = move.Duration(true) / 3f + UnityEngine.Random.Range(-.5f, .5f);

        // The close-up check runs at 90% of that delay, so it still sees this walker in
        // _selectableCustomer before the next CallCustomer overwrites it.
        _destroyableTweens.Push(DOVirtual.DelayedCall(activationDelay * 0.9f, () =>
        {
            // Only one bar customer at a time, and none once the time is over; a walker that is
            // not pulled in finishes its path and is returned by the OnComplete above.
            if (_selectableCustomer != null && _barCustomer == null && _timeIsOver == false)
            {
                Tween closeUp = CloseupCharacter()
                                    .OnComplete(() =>
                {
                    // Order bubble and patience bar appear only after the customer has reached the
                    // bar.
                    IsCloudsActive = true;
                    IsBarActive = true;
                });
                _destroyableTweens.Push(closeUp);
            }
        }, false));
        _destroyableTweens.Push(DOVirtual.DelayedCall(activationDelay, CallCustomer, false));
    }

    /// <summary>
    /// Order bubble visibility; true means an order is in progress, and OnTimeIsOverHandler and
    /// SUpdate read it that way.
    /// </summary>
    public bool IsCloudsActive
    {
        get { return _isCloudsActive; }
        set
        {
            // The bubble contents are refreshed before the animator flag changes, so the bubble
            // opens on the current order.
            UpdateReadyFood();
            _isCloudsActive = value;
            _cloudsAnimator.SetBool("isActive", _isCloudsActive);
        }
    }

    /// <summary>
    /// Sends the bar customer off to one of the first two children of _barCharacterPosition at
    /// double walk speed and clears _barCustomer at once, so the next close-up may start.
    /// </summary>
    void MoveCustomerToEnd(bool isDisappointed = false)
    {
        int indexPositionUnderBarToMove = UnityEngine.Random.Range(0, 2);
        CircusFeedingCustomer service = _barCustomer;
        // Moves the leaving customer to the "Closest" sorting layer and 20 order values lower than
        // before.
        service.orderController.editorLayer = SortingLayer.NameToID("Closest");
        service.orderController.layer -= 20;
        if (isDisappointed)
        {
            service.animator.SetTrigger("disguise");
            // A disappointed customer first plays its trigger animation and starts walking only
            // after a delay equal to the "sad" clip length.
            DOVirtual.DelayedCall(service.animator.GetCurrentClipLength("sad"), () =>
            {
                service.Walk(_barCharacterPosition.GetChild(indexPositionUnderBarToMove), 2f * walkSpeed)
                .OnComplete(() => { ReturnCharacter(service); });
            }, false);
        }
        else
        {
            service.Walk(_barCharacterPosition.GetChild(indexPositionUnderBarToMove), 2f * walkSpeed)
                .OnComplete(() => { ReturnCharacter(service); });
        }
        _barCustomer = null;
    }

    /// <summary>
    /// Scores and sends off the current tray: one coin per matching item, so a fully correct tray
    /// gives 2 coins and a quality of 1.0.
    /// </summary>
    void OnTrayGiven()
    {
        HideFingerTutorial();
        IsBarActive = false;
        IsCloudsActive = false;
        int coinCount = 0;
        if (_currentTray != null)
        {
            if (_currentTray.containsCandy && _currentTray.candyType == _orderedSugar)
                coinCount++;
            if (_currentTray.containsPopcorn && _currentTray.package.packageColor == _orderedPopcorn)
                coinCount++;
        }
        // Only this path pushes a quality value, so customers who leave disappointed do not count
        // toward the served ratio in CalculateStars.
        _serveQuality.Push(0.5f * coinCount);
        if (_timeIsOver == false)
            MoneyController.Instance.PutCoinOnTable(_currentTray.transform.position, _tableCoinsPosition.transform.position, coinCount);
        // The tray is kept in a local because PutTrayOnTable below replaces _currentTray while
        // this one is still fading out.
        CircusFeedingTray going = _currentTray;
        going.transform.GetComponent<Collider2D>().enabled = false;
        going.transform.DOScale(0.5f, 1f);

        going.transform.FadeRecursively(0, 1).OnComplete(() =>
        {
            ReturnTray(going);
            MoveCustomerToEnd();
            // If time ran out while this order was open, OnTimeIsOverHandler left GameOver for
            // this point.
            if (_timeIsOver)
                GameOver();
        });
        PutTrayOnTable();
        // Sugar has to be poured again for the next order.
        sugarReady = false;
    }

    /// <summary>
    /// Patience ran out: same tray teardown as OnTrayGiven but with no coins and no quality entry,
    /// and the customer leaves with the disappointed animation.
    /// </summary>
    void OnDisappointed()
    {
        if (_timeIsOver == false)
        {
            _speechDelay.KillIfPlaying(false);
            AudioPlayer.Instance.PlaySpeech("hp-27");
        }
        HideFingerTutorial();
        HideDummy();
        IsBarActive = false;
        IsCloudsActive = false;
        CircusFeedingTray going = _currentTray;
        going.transform.GetComponent<Collider2D>().enabled = false;
        going.transform.DOScale(0.5f, 1f);

        going.transform.FadeRecursively(0, 1).OnComplete(() =>
        {
            IsCloudsActive = false;
            ReturnTray(going);
            MoveCustomerToEnd(true);
        });
        PutTrayOnTable();
        sugarReady = false;
    }

    public float walkSpeed
    { get; set; }

    public Transform SugarEndPosition
    {
        get { return _sugarEndPosition; }
        private set { _sugarEndPosition = value; }
    }

    /// <summary>
    /// Wraps a sugar package scene object with its particles, collider and animator and a
    /// per-colour tint; a colour not listed keeps white.
    /// </summary>
    CircusFeedingSugarPackage LoadSugarPackage(Transform packagePrefab, CircusFeedingSugar sugarColor)
    {
        Color sugarHdrColor = Color.white;
        switch (sugarColor)
        {
            case CircusFeedingSugar.SUGAR_BLUE:
                sugarHdrColor = CustomExtensions.HexToColor("#75CDF7FF");
                break;
            case CircusFeedingSugar.SUGAR_PINK:
                sugarHdrColor = CustomExtensions.HexToColor("#F774C3FF");
                break;
            case CircusFeedingSugar.SUGAR_YELLOW:
                sugarHdrColor = CustomExtensions.HexToColor("#F7E93CFF");
                break;
        }
        return new CircusFeedingSugarPackage(this, packagePrefab.GetComponentInChildren<ParticleSystem>(),
            packagePrefab.transform, sugarColor, packagePrefab.GetComponent<Collider2D>(), packagePrefab.GetComponentInChildren<Animator>(), sugarHdrColor);
    }

    void LoadSugarPackages()
    {
        _sugarPackages = new List<CircusFeedingSugarPackage>();
        _sugarPackages.Add(LoadSugarPackage(_packageSugarBluePrefab, CircusFeedingSugar.SUGAR_BLUE));
        _sugarPackages.Add(LoadSugarPackage(_packageSugarPinkPrefab, CircusFeedingSugar.SUGAR_PINK));
        _sugarPackages.Add(LoadSugarPackage(_packageSugarYellowPrefab, CircusFeedingSugar.SUGAR_YELLOW));
    }

    /// <summary>
    /// Maps a tapped collider back to its sugar package; null when the tap hit something else.
    /// </summary>
    CircusFeedingSugarPackage TouchedSugar(Collider2D touchedCollider)
    {
        int count = _sugarPackages.Count;
        for (int index = 0; index < count; index++)
        {
            CircusFeedingSugarPackage sugar = _sugarPackages[index];
            if (sugar.collider2d == touchedCollider)
                return sugar;
        }
        return null;
    }

    CircusFeedingSugarPackage FindSugar(CircusFeedingSugar sugarType)
    {
        int count = _sugarPackages.Count;
        for (int index = 0; index < count; index++)
        {
            CircusFeedingSugarPackage sugar = _sugarPackages[index];
            if (sugar.packageColor == sugarType)
                return sugar;
        }
        return null;
    }

    /// <summary>
    /// Gathers the parts of a spawned popcorn package; the cover slides between the start and end
    /// markers' heights while keeping its own x, and the two-argument Vector3 puts z at 0.
    /// </summary>
    CircusFeedingPopcornPackage LoadPopCornPackage(Transform transform, CircusFeedingPopCorn packageColor, Transform cover)
    {
        Animator animator = transform.GetComponent<Animator>();
        ParticleSystem coreEffect = transform.GetComponentInChildren<ParticleSystem>();
        Transform corn = transform.FindByNamePartInChildren("PopCorn_Parts");
        Vector3 coverStart = new Vector3(cover.localPosition.x, _coverStartPosition.localPosition.y);
        Vector3 coverEnd = new Vector3(cover.localPosition.x, _coverEndPosition.localPosition.y);
        Collider2D collider = transform.GetComponent<Collider2D>();

        return new CircusFeedingPopcornPackage(this, coreEffect, transform, cover, coverStart, coverEnd, corn, packageColor, collider, animator);
    }

    /// <summary>
    /// Spawns a fresh package of the given colour as a copy of its hidden prefab and slides it into
    /// the prefab's spot; it joins _packagesOnScene so taps can find it.
    /// </summary>
    public CircusFeedingPopcornPackage GetPopCorn(CircusFeedingPopCorn packageColor)
    {
        // Throws for enum values that are not defined, before any sound or object is created.
        if (Enum.IsDefined(typeof(CircusFeedingPopCorn), packageColor) == false)
            throw new Exception("Package color isn't defined");
        AudioPlayer.Instance.Play("Zvyk zaleta");

        Transform prefab = _popCornPackagePrefabs[packageColor];
        // The clone's name is set back to the prefab's so lookups by name match it.
        Transform newPack = Instantiate(_popCornPackagePrefabs[packageColor], prefab.parent);
        newPack.name = prefab.name;
        newPack.transform.position = _packageStartPosition.position;
        newPack.gameObject.SetActive(true);
        newPack.transform.DOMove(prefab.position, _packageGettingTime);
        CircusFeedingPopcornPackage readyPopcornPackage = LoadPopCornPackage(newPack, packageColor, _popCornCovers[packageColor]);
        _packagesOnScene.Add(readyPopcornPackage);

        return readyPopcornPackage;
    }

    /// <summary>
    /// Drops the package from tap lookup and destroys its scene object; a null package throws.
    /// </summary>
    void ReturnPackage(CircusFeedingPopcornPackage package)
    {
        if (package == null)
            throw new Exception("Missing package.");
        _packagesOnScene.Remove(package);
        Destroy(package.transform.gameObject);
    }

    /// <summary>
    /// Builds the colour-to-prefab and colour-to-cover maps; every package of a colour reuses that
    /// colour's single cover.
    /// </summary>
    void LoadCornPrefabs()
    {
        _packagesOnScene = new List<CircusFeedingPopcornPackage>();
        _popCornPackagePrefabs = new Dictionary<CircusFeedingPopCorn, Transform>();
        _popCornCovers = new Dictionary<CircusFeedingPopCorn, Transform>();

        _popCornPackagePrefabs.Add(CircusFeedingPopCorn.POPCORN_BLUE, _packagePopCornBluePrefab);
        _popCornPackagePrefabs.Add(CircusFeedingPopCorn.POPCORN_GREEN, _packagePopCornGreenPrefab);
        _popCornPackagePrefabs.Add(CircusFeedingPopCorn.POPCORN_PINK, _packagePopCornPinkPrefab);

        _popCornCovers.Add(CircusFeedingPopCorn.POPCORN_BLUE, _coverBlue);
        _popCornCovers.Add(CircusFeedingPopCorn.POPCORN_GREEN, _coverGreen);
        _popCornCovers.Add(CircusFeedingPopCorn.POPCORN_PINK, _coverPink);

        foreach (KeyValuePair<CircusFeedingPopCorn, Transform> pack in _popCornPackagePrefabs)
        {
            // Prefabs stay hidden as templates; GetPopCorn activates each copy.
            pack.Value.gameObject.SetActive(false);
        }
    }

    CircusFeedingPopcornPackage TouchedPopCorn(Collider2D touchedCollider)
    {
        int count = _packagesOnScene.Count;
        for (int index = 0; index < count; index++)
        {
            CircusFeedingPopcornPackage pack = _packagesOnScene[index];
            if (pack.collider2d == touchedCollider)
                return pack;
        }
        return null;
    }

    /// <summary>
    /// Reading this never gives null while _trayPrefab exists, because a missing tray is put on the
    /// table first.
    /// </summary>
    public CircusFeedingTray currentTray
    {
        get
        {
            if (_currentTray == null)
                PutTrayOnTable();

            return _currentTray;
        }
        set
        {
            _currentTray = value;
        }
    }

    /// <summary>
    /// Copies the hidden tray prefab, starts it at the off-screen point and slides it to the
    /// prefab's spot over _trayGettingTime.
    /// </summary>
    CircusFeedingTray GetTray()
    {
        AudioPlayer.Instance.Play("Zvyk zaleta");
        Transform newTray = Instantiate(_trayPrefab, _trayPrefab.parent);
        newTray.name = _trayPrefab.name;
        newTray.transform.position = _trayOutOfScreenPosition.position;
        newTray.gameObject.SetActive(true);
        newTray.transform.DOMove(_trayPrefab.position, _trayGettingTime);
        CircusFeedingTray readyPack = new CircusFeedingTray(newTray);
        return readyPack;
    }

    public void PutTrayOnTable()
    {
        _currentTray = GetTray();
    }

    void ReturnTray(CircusFeedingTray trayReturned)
    {
        if (trayReturned == null)
            throw new Exception("Missing tray.");
        Destroy(trayReturned.transform.gameObject);
    }

    /// <summary>
    /// Fades the machine's dummy candy to half alpha; _dummyEnabled lets DragCandy hide it only
    /// once.
    /// </summary>
    public void ShowDummy(float duration = 0.5f)
    {
        _dummyEnabled = true;
        _cottonCandyDummy.DOFade(0.5f, duration);
    }

    public void HideDummy(float duration = 0.5f)
    {
        _dummyEnabled = false;
        _cottonCandyDummy.DOFade(0, duration);
    }

    public bool sugarReady { get; set; }

    void LoadCandies()
    {
        _candyPrefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// Throttles redraws: the loop steps _nextTimeAnimPlayed by 0.08 s until it passes now, and
    /// redraws only if at least one step was due; e.g. after 0.2 s without a redraw three steps run
    /// but only one redraw follows.
    /// </summary>
    void AnimateCandyMaking(Transform candyTransform)
    {
        bool isRisingFrame = false;
        while (_nextTimeAnimPlayed <= Time.time)
        {
            isRisingFrame = true;
            _nextTimeAnimPlayed += _animDelay;
        }
        if (isRisingFrame == false)
            return;


        Transform stepsParent = candyTransform.Find("SugarParts");
        stepsParent.gameObject.SetActive(true);
        foreach (Transform trans in stepsParent)
        {
            trans.gameObject.SetActive(false);
        }
        // Shows about 30% of the SugarParts children, drawn through a RandomList; with 10 parts,
        // (int)(10 * 0.3) = 3.
        RandomList<int> randomer = new RandomList<int>(stepsParent.childCount.ToListOfIntegers());
        int nextSugar = stepsParent.childCount;
        nextSugar = (int)(nextSugar * 0.3f);
        for (int index = 0; index < nextSugar; index++)
        {
            Transform sugar = stepsParent.GetChild(randomer.Get());
            sugar.gameObject.SetActive(true);
        }
    }

    void StopCandyAnimating(Transform candyTransform)
    {
        AudioPlayer.Instance.Stop("vata");
        candyTransform.Find("SugarParts").gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates a candy on the wand of the machine showing only the child for the given sugar
    /// colour, with zero x scale so DragCandy can grow it.
    /// </summary>
    public Transform GetCottonCandyTransform(CircusFeedingSugar sugarType)
    {
        Transform candyTransform = Instantiate(_candyPrefab, _candyPrefab.parent);
        candyTransform.position = _wandStartPos.position;
        candyTransform.name = _candyPrefab.name;
        candyTransform.gameObject.SetActive(true);

        if (Enum.IsDefined(typeof(CircusFeedingSugar), sugarType) == false)
            throw new Exception("Sugar Type not defined");

        foreach (Transform trans in candyTransform)
        {
            trans.gameObject.SetActive(false);
        }

        Transform desiredSugar = candyTransform.FindByNamePartToLowerInChildren(sugarType.ToString().Remove(0, "SUGAR_".Length).ToLower());
        desiredSugar.gameObject.SetActive(true);
        // Zero width at start; DragCandy lerps the x scale toward 0.5.
        desiredSugar.transform.localScale = new Vector3(0, desiredSugar.transform.localScale.y, desiredSugar.localScale.z);
        return candyTransform;
    }

    /// <summary>
    /// Called each frame while a candy is being spun: after 2.5 s in total it goes onto the tray,
    /// otherwise it grows, follows the pointer for 5+ players, and redraws the sugar effect.
    /// </summary>
    void DragCandy()
    {
        _currentDragSugarTime += Time.deltaTime;
        if (_currentDragSugarTime >= _neededDragSugarTime)
        {
            _currentDragSugarTime = 0;
            // Uses the currentTray property, which puts a tray on the table if none is there.
            currentTray.ReceiveCandy(_draggableCandy, _sugarTaken);
            ShowGiveTrayTutorial();
            StopCandyAnimating(_draggableCandy);
            HideDummy();
            _draggableCandy = null;
            // Clears the flag that keeps younger players spinning without holding.
            _sugarWasTakenTwoPlus = false;
        }
        else
        {
            if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
            {
                // Candy trails the pointer with an up-left offset; lerp factor deltaTime * 2.5 is
                // about 0.04 at 60 fps.
                Vector3 point = Camera.main.ScreenToWorldPoint(currMouseScreenPos.Value) + new Vector3(-0.6f, 0.5f);
                point.z = 0;
                _draggableCandy.transform.position = Vector3.Lerp(_draggableCandy.transform.position, point, Time.deltaTime * _neededDragSugarTime);
            }

            Transform sugarStep = _draggableCandy.FindByNamePartToLowerInChildren(_sugarTaken.ToString().Remove(0, "SUGAR_".Length).ToLower());
            Vector3 sugarScale = sugarStep.localScale;
            // Growth factor is 60% of the follow factor, so width nears 0.5 gradually rather than
            // reaching it in the 2.5 s.
            sugarScale = Vector3.Lerp(sugarScale, new Vector3(0.5f, sugarScale.y, sugarScale.z), Time.deltaTime * _neededDragSugarTime * 0.6f);
            sugarStep.localScale = sugarScale;
            AudioPlayer.Instance.PlayIfNotPlaying("vata", loop: true);
            if (_dummyEnabled)
                HideDummy();
            AnimateCandyMaking(_draggableCandy);
        }
    }

    /// <summary>
    /// Releasing early loses the candy: progress resets, it glides back to the wand over 1 s and is
    /// destroyed, and the dummy reappears for another try.
    /// </summary>
    void DropCandy()
    {
        _sugarWasTakenTwoPlus = false;
        _currentDragSugarTime = 0;
        Transform candy = _draggableCandy;
        StopCandyAnimating(_draggableCandy);
        ShowDummy();
        candy.transform.DOMove(_wandStartPos.position, 1f)
            .OnComplete(() =>
            {
                Destroy(candy.gameObject);
            });
        _draggableCandy = null;
    }

    void ReturnCandyTransform(Transform candyReturned)
    {
        if (candyReturned == null)
            throw new Exception("Missing candy.");
        Destroy(candyReturned.transform.gameObject);
    }

    /// <summary>
    /// Patience bar visibility; turning it on restarts the wait at zero and fades the bar in after
    /// a one-second delay.
    /// </summary>
    public bool IsBarActive
    {
        get { return _isBarActive; }
        set
        {
            UpdateReadyFood();
            _isBarActive = value;
            Transform parentBar = _patienceBar.parent;
            if (_isBarActive)
            {
                _currentWaitingTime = 0;
                DOVirtual.DelayedCall(1f, () =>
                                 {
                                     parentBar.FadeRecursively(1, 0.7f, 0);
                                 }, false);
            }

            else
                parentBar.FadeRecursively(0, 0.7f, 1);
        }
    }

    /// <summary>
    /// Shrinks the bar width to the remaining share of 30 s, e.g. 12 s waited gives 0.6, never
    /// below 0.
    /// </summary>
    void UpdatePatience()
    {
        if (IsBarActive)
        {
            Vector3 scale = _patienceBar.localScale;
            _currentWaitingTime += Time.deltaTime;
            _patienceBar.localScale = new Vector3(Mathf.Max(((_maxWaitingTime - _currentWaitingTime) / _maxWaitingTime), 0), scale.y, scale.z);
            // OnDisappointed turns the bar off, so this fires once per customer.
            if (_currentWaitingTime >= _maxWaitingTime && _barCustomer != null)
            {
                OnDisappointed();
            }
        }

    }

    /// <summary>
    /// Stars from two shares multiplied: served count over 3 and mean tray quality; e.g. three
    /// trays of 1, 0.5 and 1 give 1 * 0.833 = 0.833, which becomes 2.78 before Normalize(1, 3) and
    /// the int cast.
    /// </summary>
    int CalculateStars()
    {
        //1 star for all served
        float comparison = _serveQuality.Count;
        // More than 3 served trays gives a ratio above 1 before the Normalize call below.
        float servedRatio = comparison / _maxCustomersToServe;
        //2 star for quualirty 
        float dec = 0;
        // Popping empties the stack, so a second call would see no trays.
        while (_serveQuality.Count != 0)
        {
            dec += _serveQuality.Pop();
        }
        dec = comparison > 0 ? dec / comparison : 0;
        dec = dec.Normalize(0, 1); 
        servedRatio = servedRatio.Normalize(0, 1); 
        float totalQuality = servedRatio * dec;
        int stars = (int)(totalQuality / 0.3f).Normalize(1, 3);
        return stars;
    }

    /// <summary>
    /// Ends play: sends away any waiting customer, kills pending customer and speech tweens, and
    /// disables taps on packages, sugar and the tray.
    /// </summary>
    void GameOver()
    {
        HideFingerTutorial();
        if (_barCustomer != null)
        {
            OnDisappointed();
            // The disappointed customer is also pushed down off screen.
            _barCustomer.transform.DOMoveY(-15, 0.7f);
        }
        foreach (Tween tween in _destroyableTweens)
        {
            tween.KillIfPlaying(false);
        }

        // Three new packages are spawned so the table looks stocked, then their colliders are
        // switched off.
        List<CircusFeedingPopcornPackage> packages = new List<CircusFeedingPopcornPackage>();
        packages.Add(GetPopCorn(CircusFeedingPopCorn.POPCORN_BLUE));
        packages.Add(GetPopCorn(CircusFeedingPopCorn.POPCORN_PINK));
        packages.Add(GetPopCorn(CircusFeedingPopCorn.POPCORN_GREEN));
        foreach (CircusFeedingPopcornPackage package in packages)
        {
            package.collider2d.enabled = false;
        }

        foreach (CircusFeedingSugarPackage sugar in _sugarPackages)
        {
            sugar.collider2d.enabled = false;
        }

        if (currentTray != null)
        {
            Collider2D collider = currentTray.transform.GetComponent<Collider2D>();
            collider.enabled = false;
        }
    }

    /// <summary>
    /// If no order is open, the game ends now; otherwise OnTrayGiven calls GameOver once that tray
    /// has gone.
    /// </summary>
    void OnTimeIsOverHandler()
    {
        _timeIsOver = true;
        if (IsCloudsActive == false)
            GameOver();
        TimeController.Instance.HideTimer(new Vector2(0, 115f), 1f);
        TimeController.Instance.StopCount();
    }

    /// <summary>
    /// Disables every 2D collider in the scene before the result pop-up, so nothing behind it
    /// reacts.
    /// </summary>
    void OnAllCoinsTaken()
    {
        foreach (var col in FindObjectsOfType<Collider2D>())
        {
            col.enabled = false;
        }
        int stars = CalculateStars();
        PopUpController.Instance.ShowPopUpMenu(stars);
    }

    /// <summary>
    /// Points the finger at the next needed step for the new order: the ordered sugar if none is
    /// poured or queued, else the machine dummy, and the ordered popcorn if the tray has none.
    /// </summary>
    void ShowTakeFoodTutorial()
    {
        HideFingerTutorial();
        if (_currentTray != null)
        {
            if (_currentTray.containsCandy == false)
            {
                // A candy being spun counts as in progress, so no hint is shown for sugar then.
                if (sugarReady == false && _currentTray.candyQueued == false && !_draggableCandy)
                {
                    Transform sugar = FindSugar(_orderedSugar).transform;
                    if (sugar)
                        ShowFingerTutorial(new Tap(sugar).SetLoops(-1));
                }
                else
                    if (!_draggableCandy)
                {
                    _speechDelay.KillIfPlaying(false);
                    AudioPlayer.Instance.PlaySpeech("hp-125");
                    if (_cottonCandyDummy)
                    {
                        ShowFingerTutorial(new Tap(_cottonCandyDummy.transform).SetLoops(-1));
                    }
                }
            }

            if (_currentTray.containsPopcorn == false && _currentTray.cornQueued == false)
            {
                // Relies on a package of the ordered colour being in _packagesOnScene.
                Transform corn = _packagesOnScene.Find(pack => pack.packageColor == _orderedPopcorn).transform;
                if (corn)
                    ShowFingerTutorial(new Tap(corn).SetLoops(-1));
            }
        }
    }

    /// <summary>
    /// Once the tray holds a candy and has or is getting popcorn, points the finger at the tray to
    /// give it.
    /// </summary>
    void ShowGiveTrayTutorial()
    {
        if (_currentTray != null)
        {
            if (_currentTray.containsPopcorn || _currentTray.cornQueued)
            {
                if (_currentTray.containsCandy)
                {
                    _speechDelay.KillIfPlaying(false);
                    AudioPlayer.Instance.PlaySpeech("hp-122");
                    ShowFingerTutorial(new Tap(_currentTray.transform).SetLoops(-1));
                }
            }
        }
    }

    /// <summary>
    /// Sets up the scene in order: dummy hidden and pulsing, 60 s timer with its end event, hidden
    /// tray template, packages and tray, then the opening speech chain.
    /// </summary>
    void Awake()
    {
        HideDummy(0);
        _cottonCandyDummy.transform.DOScale(0.4f, 0.7f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InQuart);
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-0.02f, -3.4f, 0), Vector3.one * 5.3f);
        TimeController.Instance.ActivateTimer(new Vector2(0, 115f));
        TimeController.Instance.ShowTimer(new Vector2(0, -10), 1f);
        TimeController.Instance.StartCount(60);
        TimeController.Instance.TimeIsOverEvent += OnTimeIsOverHandler; ;
        walkSpeed = 3f;
        // The template must be hidden before copies are made; each copy activates itself in
        // GetTray.
        _trayPrefab.gameObject.SetActive(false);
        LoadSugarPackages();
        LoadCandies();
        LoadCornPrefabs();
        PutTrayOnTable();

        GetPopCorn(CircusFeedingPopCorn.POPCORN_BLUE);
        GetPopCorn(CircusFeedingPopCorn.POPCORN_GREEN);
        GetPopCorn(CircusFeedingPopCorn.POPCORN_PINK);

        MoneyController.Instance.SetActiveState(true);
        IsBarActive = false;
        Color color1 = _clownsThroat.color;
        color1.a = 0;
        _clownsThroat.color = color1;
        _cabinsParent = _wheel.Find("Cabins");
        _isMovingWheel = true;
        // Each speech starts after a delay equal to the value the previous PlaySpeech returned,
        // and the pending call is kept in _speechDelay so later speech can kill it.
        _destroyableTweens.Push(_speechDelay = DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-29"), () =>
        {
            _destroyableTweens.Push(_speechDelay = DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-30"), () =>
            {
                AudioPlayer.Instance.PlaySpeech("hp-31");
            }, false));
        }, false));
    }

    /// <summary>
    /// Undoes Awake: kills pending tweens and releases the timer, money and pop-up singletons,
    /// including the time-over subscription.
    /// </summary>
    void OnDestroy()
    {
        HideFingerTutorial();
        while (_destroyableTweens.Count != 0)
        {
            _destroyableTweens.Pop().KillIfPlaying();
        }
        MoneyController.Instance.SetActiveState(false);
        TimeController.Instance.HideTimer(new Vector2(343f, 115f), 1f);
        TimeController.Instance.StopCount();
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.TimeIsOverEvent -= OnTimeIsOverHandler;
        TimeController.Instance.DeactivateTimer();
    }

    /// <summary>
    /// Turns the wheel 10 degrees per second about z and resets each cabin to identity rotation
    /// every frame so cabins stay upright.
    /// </summary>
    void MoveWheel()
    {
        if(_isMovingWheel)
        _wheel.Rotate(new Vector3(0,0, 10 * Time.deltaTime));
        foreach (Transform trans in _cabinsParent)
        {
            trans.rotation = Quaternion.Euler(0,0,0);
        }
    }

    /// <summary>
    /// Paths must be loaded before the first CallCustomer reads them.
    /// </summary>
    void Start()
    {
        LoadPositions();
        CallCustomer();
    }

    /// <summary>
    /// Last scheduled speech delay; killed before a new speech so they do not overlap.
    /// </summary>
    Tween _speechDelay;
    /// <summary>
    /// True while a candy keeps spinning without the pointer held; set for players not in the 5+
    /// age group.
    /// </summary>
    bool _sugarWasTakenTwoPlus;
    /// <summary>
    /// Stops the result pop-up from opening more than once.
    /// </summary>
    bool _popupWasShown;

    /// <summary>
    /// The bar, frame by frame: the wheel turns, the waiting customer's patience drains, and while a customer waits
    /// the player taps the wished popcorn (it fills and goes on the tray), taps a sugar (it pours into the machine),
    /// takes the candy from the machine and spins it (5+ hold and drag it, younger players just tap), and taps the full
    /// tray to give it. When the time is over and the coins are taken, the pop-up shows the stars.
    /// </summary>
    protected override void SUpdate()
    {
        MoveWheel();
        UpdatePatience();

        // The pop-up waits for time over, a closed order bubble and an empty coin table.
        if (_timeIsOver && !IsCloudsActive && !_popupWasShown && MoneyController.Instance.CoinsOnTable.Count == 0)
        {
            _popupWasShown = true;
            OnAllCoinsTaken();
            return;
        }

        // While a candy exists every other tap is ignored; releasing the hold (5+ only) drops it.
        if (_draggableCandy)
        {
            if (mouseDrag || _sugarWasTakenTwoPlus)
                DragCandy();
            else
                DropCandy();
            return;
        }

        // Taps count only while a customer waits at the bar.
        if (!mouseDown || _barCustomer == null)
            return;

        Collider2D touched = TouchedColliderWorld();
        if (!touched)
            return;

        CircusFeedingPopcornPackage popcorn = TouchedPopCorn(touched);
        // Only one popcorn per tray; cornQueued blocks a second tap while the package is still
        // filling.
        if (popcorn != null && !currentTray.containsPopcorn && !currentTray.cornQueued)
        {
            currentTray.cornQueued = true;
            popcorn.Fill();
            return;
        }

        CircusFeedingSugarPackage sugar = TouchedSugar(touched);
        // A sugar tap is ignored once sugar is poured or the tray already has candy; sugarReady is
        // not set here.
        if (sugar != null && !sugarReady && !currentTray.containsCandy)
        {
            _sugarTaken = sugar.packageColor;
            sugar.PlaySpreadAnim(null);
            return;
        }

        // Spinning starts only after sugar is ready; _nextTimeAnimPlayed is set to now so the
        // first redraw is due at once.
        if (touched.transform == _cottonCandyDummy.transform && sugarReady && !currentTray.containsCandy)
        {
            HideFingerTutorial();
            _draggableCandy = GetCottonCandyTransform(_sugarTaken);
            _nextTimeAnimPlayed = Time.time;
            _sugarWasTakenTwoPlus = !AgeController.IsAge(Age.AGE_FIVE_PLUS);
            return;
        }

        // The tray is given only when it holds both items; whether they match the order is scored
        // in OnTrayGiven.
        if (touched.transform == currentTray.transform && currentTray.containsPopcorn && currentTray.containsCandy)
            OnTrayGiven();
    }
    #endregion
}
