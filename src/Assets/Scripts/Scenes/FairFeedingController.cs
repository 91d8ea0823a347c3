/*
 * Runs a timed serving minigame in which the player fills a tray for the current client and drags
 * it over to them. The player taps a candy cup and a lollipop; each one animates onto the tray and
 * adds one part of its name to an order list. Touch input is routed by currStateCafe:
 * STATE_CHOISE_ORDER picks an item, STATE_MOVE_TRAY_TO_CLIENT lets only the tray be dragged, and
 * NONE ignores input while animations play. _isCandyContained and _isLollipopContained record
 * which items are on the tray, and once both are set they are cleared and tray delivery begins.
 * The game ends when the coin reward counter reaches zero, either after the timer has run out or
 * once endOfGame is set.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using VelbeLia.Common;
using Extensions;
using UnityEngine;

public class FairFeedingController : ABaseLevel
{
    public static FairFeedingController Instance;

    /// <summary>
    /// Tweens registered here from outside are popped and killed in OnDestroy.
    /// </summary>
    public Stack<Tween> destroyableTweens { get; set; }

    private static readonly string _prefabPath = "Game/Prefabs/fair_feeding_scene_logo";
    private GameObject _lollipopsContainer;
    private GameObject _candyCupPrefabs;
    private GameObject _lollipopContainer;
    private GameObject _trayPrefab;
    private GameObject _servicedClient;    
    private GameObject _rand_clients_spawner;    
    private GameObject _candyContainer;    
    private FairFeedingSpawner _spawner;

    /// <summary>
    /// Counter point the tray is measured against. It is compared with the tray's 3D position at z
    /// = 0, and a distance under 1.5 counts as delivered.
    /// </summary>
    private Vector2 _checkingPos;

    private bool _isCandyContained;
    private bool _trayClientReached;
    private bool _isLollipopContained;    
    private bool _endOfServicedClient;

    /// <summary>
    /// Lowered by each coin payout, and the game can end only when it is exactly zero.
    /// </summary>
    public int rewardForSceneCount { get; set; }

    public int servicedFailed { get; set; }

    public FairFeedingState currStateCafe { get; set; }

    public GameObject servicedClient
    {
        get
        {
            return _servicedClient;
        }
        set
        {
            _servicedClient = value;
        }
    }

    /// <summary>
    /// Looping punch-scale hint on the item the client still wants; KillTween stops it once the
    /// player picks something.
    /// </summary>
    private Tween _helperTween;

    /// <summary>
    /// Name parts of the items on the tray, in the order they were added, handed to the client on
    /// delivery.
    /// </summary>
    private List<string> _orders;

    public bool endOfGame { get; set; }
    public bool hasNextClient { get; set; }

    /// <summary>
    /// Every lookup goes by child name under the "FairFeeding" root, so a renamed child makes Find
    /// return null and the following .gameObject throws.
    /// </summary>
    protected override void InitAwake()
    {
        Instance = this;

        var rootTransf = GameObject.Find("FairFeeding").transform;
        _lollipopsContainer = rootTransf.Find("lollipops_container").gameObject;
        _candyContainer = rootTransf.Find("candy_container").gameObject;
        _lollipopContainer = rootTransf.Find("lollipops_container").gameObject;
        _candyCupPrefabs = rootTransf.Find("candy_cup_prefab").gameObject;
        _trayPrefab = rootTransf.Find("tray_prefab").gameObject;
        _servicedClient = rootTransf.Find("serviced_client").gameObject;
        _rand_clients_spawner = rootTransf.Find("Rand_ckients_on_background").gameObject;
        _spawner = rootTransf.Find("clients_pool").GetComponent<FairFeedingSpawner>();

        TimeController.Instance.ActivateTimer(new Vector3(-260f, 220f, 0), false);
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-2f, -0.9f, 0), Vector3.one * 8.5f, false);
        MoneyController.Instance.SetActiveState(true);
    }

    protected override void InitStart()
    {
        // Both the order list and the tween stack must exist before any touch or OnDestroy runs,
        // because ClearTray and OnDestroy use them without null checks.
        _orders = new List<string>();

        _checkingPos = new Vector2(-0.03f, 0.35f);

        currStateCafe = FairFeedingState.NONE;

        destroyableTweens = new Stack<Tween>();

        _rand_clients_spawner.GetComponent<RandomClientsSpawner>().SpawnRandomCharacter();

        TimeController.Instance.ShowTimer(new Vector2(-260f, -4.5f), 1f);
        // Starts a 50-unit countdown; when it runs out, TimeIsOverEvent calls IsReceivedAllCoins.
        TimeController.Instance.StartCount(50);

        MoneyController.Instance.OnCoinsReceived += OnCoinsReceivedHandler;
        TimeController.Instance.TimeIsOverEvent += IsReceivedAllCoins;
    }

    /// <summary>
    /// Turns the Collider2D on every candy and lollipop child on or off, which decides whether they
    /// can be tapped.
    /// </summary>
    public void SetActiveAllSelection(bool active)
    {
        SetActiveSelection(_lollipopsContainer.transform, active);
        SetActiveSelection(_candyContainer.transform, active);
    }

    /// <summary>
    /// Gets ready for the next client: clears both item flags and the tray, blocks dragging and
    /// input, and slides the tray back to (0.6, -2.53) over 0.5 s.
    /// </summary>
    public void ResetClientServiced()
    {
        _isCandyContained = false;
        _isLollipopContained = false;
        _isDragable = false;

        ClearTray();

        currStateCafe = FairFeedingState.NONE;

        _trayPrefab.transform.DOMove(new Vector2(0.6f, -2.53f), 0.5f);
    }

    /// <summary>
    /// Any argument other than "candy" is treated as a lollipop. The item's key is taken from a
    /// fixed segment of the client's item name (segment 3 for candy, 2 for lollipop) and matched
    /// against a fixed segment of the container children's names (0 and 2).
    /// </summary>
    public void ShowOrderTutorial(string orderName)
    {
        GameObject unit;

        if (orderName.Equals("candy"))
        {
            var candyName = _servicedClient.GetComponent<FairFeedingClient>().candy.name.Split('_')[3];
            unit = FindObjectByName(_candyContainer, candyName, 0);

            // The tween loops forever (-1) until KillTween stops it. If no child matches, unit is
            // null and this line throws.
            _helperTween = unit.transform.DOPunchScale(unit.transform.localScale * 0.15f, 1f).SetEase(Ease.Linear).SetLoops(-1);
        }
        else
        {
            var lollipopName = _servicedClient.GetComponent<FairFeedingClient>().lollipop.name.Split('_')[2];
            unit = FindObjectByName(_lollipopsContainer, lollipopName, 2);

            _helperTween = unit.transform.DOPunchScale(unit.transform.localScale * 0.15f, 1f).SetEase(Ease.Linear).SetLoops(-1);
        }
    }

    private void OnCoinsReceivedHandler(int count)
    {
        rewardForSceneCount-= count;

        IsReceivedAllCoins();
    }

    /// <summary>
    /// Runs both on coin receipt and on timer expiry. Once time is up, a zero reward ends the game;
    /// while time remains, it also needs endOfGame to be set. For example, with 10 s left,
    /// endOfGame false and reward 0, nothing happens.
    /// </summary>
    private void IsReceivedAllCoins()    
    {
        if (TimeController.Instance.LeftTime < 0.001f)
        {
            if (rewardForSceneCount.Equals(0))
            {                
                EndOfTheGame();
            }
        }
        else
        {
            if (endOfGame)
            {
                if (rewardForSceneCount.Equals(0))
                {
                    EndOfTheGame();
                }
            }
        }
    }

    /// <summary>
    /// Compares each child's name segment with the lowercased key, leaving the child's own segment
    /// unchanged. If several children match, the last one wins; if none match, it returns null. A
    /// child name with too few '_' parts throws IndexOutOfRange.
    /// </summary>
    private GameObject FindObjectByName(GameObject holder, string name, int index)
    {
        GameObject resultUnit = null;

        foreach (Transform unit in holder.transform)
        {
            var namePart = unit.name.Split('_')[index];

            if (namePart.Equals(name.ToLower()))
            {
                resultUnit = unit.gameObject;
            }
        }

        return resultUnit;
    }

    private void KillTween()
    {
        // Only a tween that is still alive and playing is killed; otherwise the call does nothing.
        if (_helperTween.IsActive() && _helperTween.IsPlaying())
        {
            _helperTween.Kill();
        }
    }

    private void MoveCandiesCupToTray(string touchedName)
    {
        // Looks for the first cup whose lowercased name contains the first '_' segment of the
        // tapped name; if none matches, candyCupTransf stays null and GetChild below throws.
        var cupName = touchedName.Split('_').ToList().First();        

        Transform candyCupTransf = null;

        foreach (Transform child in _candyCupPrefabs.transform)
        {
            if(child.name.ToLower().Contains(cupName))
            {
                candyCupTransf = child;

                break;
            }
        }

        // The cup's child layout is assumed: child 1 is the filling that gets pressed down, and
        // child 2 is the pour particle.
        var particle = candyCupTransf.GetChild(2).GetComponent<ParticleSystem>();
        particle.Play();
        AudioPlayer.Instance.Play("Nasipayt kofetu");

        var icecreamBottom = candyCupTransf.GetChild(1);

        // ChoiseOrder has already set the candy flag, so this is true while the lollipop is
        // missing. The hint then moves to the lollipops and item selection stays open.
        if (!_isCandyContained || !_isLollipopContained)
        {
            ShowOrderTutorial("lollipop");

            currStateCafe = FairFeedingState.STATE_CHOISE_ORDER;
        }

        // Timeline: 0.5 s pour, 0.5 s press the filling to local y 1.9, 0.5 s shrink to zero,
        // record the order, then 0.5 s later rebuild the cup and slide it back up 1.5 units over
        // 0.5 s.
        DOVirtual.DelayedCall(.5f, () =>
        {
            particle.Stop();

            //Сжимаем стаканчик
            icecreamBottom.DOLocalMoveY(1.9f, .5f).SetEase(Ease.Linear).OnComplete(() => 
            {
                candyCupTransf.DOScale(Vector2.zero, .5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    List<string> listCupName = candyCupTransf.name.Split('_').ToList();
                    // Drops the last name segment so that the one before it becomes the order key
                    // and the suffix of the tray image name.
                    listCupName.RemoveAt(listCupName.Count - 1);

                    AudioPlayer.Instance.Play("Zvyk zaleta");

                    _orders.Add(listCupName.Last().ToLower());

                    _trayPrefab.transform.Find($"Candies_holder/Image_cup_{listCupName.Last().ToLower()}").gameObject.SetActive(true);

                    candyCupTransf.gameObject.SetActive(false);

                    DOVirtual.DelayedCall(0.5f, () => 
                    {
                        var heightOfLayer = icecreamBottom.localPosition;
                        // After the press tween the filling is at y 1.9, so subtracting 1.9 puts
                        // it back at 0, ready for the next order.
                        candyCupTransf.GetChild(1).localPosition = new Vector2(heightOfLayer.x, heightOfLayer.y - 1.9f);
                        candyCupTransf.localScale = Vector2.one * 0.3f;

                        var oldCupPos = new Vector2(candyCupTransf.position.x, candyCupTransf.position.y);
                        candyCupTransf.position = new Vector2(candyCupTransf.position.x, candyCupTransf.position.y - 1.5f);

                        candyCupTransf.gameObject.SetActive(true);                        

                        candyCupTransf.DOMove(oldCupPos, .5f).SetEase(Ease.Linear).OnComplete(() => 
                        {
                            // The flags are checked only when this animation ends, so whichever
                            // item finishes last switches the game to tray delivery.
                            if (_isCandyContained && _isLollipopContained)
                            {
                                ResetParameters();

                                currStateCafe = FairFeedingState.STATE_MOVE_TRAY_TO_CLIENT;
                            }
                        });
                    });
                });
            });
        });
    }

    private void MoveLollipopToTray(Transform lollipop, Transform container)
    {
        // Blocks further lollipop taps; this lollipop's own collider is also disabled just below.
        SetActiveSelection(container, false);

        var oldPos = new Vector2(lollipop.position.x, lollipop.position.y);

        lollipop.GetComponent<Collider2D>().enabled = false;

        AudioPlayer.Instance.Play("Zvyk zaleta");

        // Same check as in MoveCandiesCupToTray: while the candy is still missing, the hint moves
        // to the candy cups.
        if (!_isCandyContained || !_isLollipopContained)
        {
            ShowOrderTutorial("candy");

            currStateCafe = FairFeedingState.STATE_CHOISE_ORDER;
        }

        // Flies to the tray's first child, tilts 40° over 0.25 s, and then snaps back to its shelf
        // spot; the tray shows it through an image named after the last '_' segment.
        lollipop.DOMove(_trayPrefab.transform.GetChild(0).position, .5f).SetEase(Ease.Linear).OnComplete(() => 
        {
            lollipop.DORotate(Vector3.forward * 40, .25f).SetEase(Ease.Linear).OnComplete(() => 
            {
                lollipop.position = new Vector2(oldPos.x, oldPos.y);
                lollipop.eulerAngles = Vector2.zero;

                var lollipopName = lollipop.name.Split('_').ToList();
                _orders.Add(lollipopName.Last());
                _trayPrefab.transform.Find($"Lollipop_holder/Image_lollipop_{lollipopName.Last()}").gameObject.SetActive(true);

                if (_isCandyContained && _isLollipopContained)
                {
                    ResetParameters();

                    currStateCafe = FairFeedingState.STATE_MOVE_TRAY_TO_CLIENT;
                }
            });
        });
    }

    private void ResetParameters()
    {
        _isCandyContained = false;
        _isLollipopContained = false;
    }

    /// <summary>
    /// Acts only on objects whose name contains "lollipop" or "candies"; anything else taken in
    /// this state is ignored.
    /// </summary>
    void ChoiseOrder()
    {
        var choiseObject = _takenObject;

        if (choiseObject.name.Contains("lollipop") || choiseObject.name.Contains("candies"))
        {
            KillTween();

            // After 0.1 s, resets the scale that the killed punch tween may have left mid-bounce:
            // all candy cups go to 0.71, or the picked lollipop to 0.4.
            DOVirtual.DelayedCall(.1f, () => 
            {
                if (choiseObject.name.Contains("candies"))
                {
                    foreach (Transform child in _candyContainer.transform)
                    {                        
                        child.localScale = Vector2.one * 0.71f;                        
                    }
                }
                else
                {
                    choiseObject.transform.localScale = Vector2.one * 0.4f;
                }
            });

            var choiseObjectTransf = choiseObject.transform;            
            var container = choiseObjectTransf.name.Contains("lollipop") ? _lollipopContainer.transform : _candyContainer.transform;            

            SetActiveSelection(container, false);

            if (choiseObject.name.Contains("candies"))
            {
                _isCandyContained = true;

                // NONE blocks touches until the item animation puts the state back to choosing or
                // to tray delivery.
                currStateCafe = FairFeedingState.NONE;

                MoveCandiesCupToTray(choiseObject.name);
            }
            else
            {
                _isLollipopContained = true;

                currStateCafe = FairFeedingState.NONE;

                MoveLollipopToTray(choiseObjectTransf, container);
            }
        }
    }

    /// <summary>
    /// Runs every drag frame. Delivery needs the client's patienceAmount to be above 0.025 and the
    /// tray to be within 1.5 units of _checkingPos.
    /// </summary>
    private void CheckTrayPosition()
    {
        if (_spawner.activeClient.patienceAmount > 0.025f && Vector3.Distance(_trayPrefab.transform.position, _checkingPos) < 1.5f)
        {
            _isDragable = false;
            currStateCafe = FairFeedingState.NONE;
            
            _trayPrefab.transform.DOScale(Vector2.zero, .25f).OnComplete(() =>
            {                
                ClearTray();

                _trayPrefab.transform.position = _oldPos;

                _trayPrefab.transform.DOScale(Vector2.one * 0.8f, .25f).SetEase(Ease.Linear);
            });

            // TakeOrders gets the list right away, 0.25 s before the shrink callback runs
            // ClearTray and empties that same list.
            _spawner.activeClient.TakeOrders(_orders);
        }
    }

    private void ClearTray()
    {
        var containerLollipop = _trayPrefab.transform.Find("Lollipop_holder").gameObject;
        var containerCandy = _trayPrefab.transform.Find("Candies_holder").gameObject;
        _orders.Clear();

        foreach (Transform unit in containerLollipop.transform)
        {
            unit.gameObject.SetActive(false);
        }

        foreach (Transform unit in containerCandy.transform)
        {
            unit.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// On release in delivery mode, glides the taken object back to _oldPos over 0.5 s with input
    /// blocked, then turns dragging back on.
    /// </summary>
    private void MoveThingToback()
    {
        var takenObject = _takenObject;

        if (!_trayClientReached)
        {
            currStateCafe = FairFeedingState.NONE;

            _isDragable = false;

            takenObject.transform.DOMove(_oldPos, .5f).SetEase(Ease.Linear).OnComplete(() => 
            {
                _isDragable = true;

                currStateCafe = FairFeedingState.STATE_MOVE_TRAY_TO_CLIENT;
            });
        }
    }

    void SetActiveSelection(Transform containerTransf, bool active)
    {
        foreach (Transform child in containerTransf)
        {
            if (child.GetComponent<Collider2D>() != null)
            {
                child.GetComponent<Collider2D>().enabled = active;
            }            
        }
    }

    /// <summary>
    /// Kills every registered tween before detaching from the timer and coin events, so their
    /// callbacks and the event handlers don't reach this destroyed scene.
    /// </summary>
    private void OnDestroy()
    {
        while (destroyableTweens.Count > 0)
        {
            destroyableTweens.Pop().KillIfPlaying();
        }        

        MoneyController.Instance.SetActiveState(false);

        TimeController.Instance.DeactivateTimer();
        TimeController.Instance.StopCount();        
        TimeController.Instance.TimeIsOverEvent -= IsReceivedAllCoins;
        MoneyController.Instance.OnCoinsReceived -= OnCoinsReceivedHandler;

        PopUpController.Instance.DeactivatePopUpMenu();
    }

    /// <summary>
    /// Hides the active client and disables selection, clears the tray after 0.5 s, and stops the
    /// timer. Unsubscribing here keeps later coin or timeout events from running it again.
    /// </summary>
    void EndOfTheGame()
    {
        SetActiveAllSelection(false);        

        _spawner.activeClient.gameObject.SetActive(false);

        DOVirtual.DelayedCall(.5f, () => 
        {
            ClearTray();
        });
        _rand_clients_spawner.GetComponent<RandomClientsSpawner>().KillTween();

        TimeController.Instance.HideTimer(new Vector2(.0f, 220f), 1f);
        TimeController.Instance.StopCount();

        TimeController.Instance.TimeIsOverEvent -= IsReceivedAllCoins;
        MoneyController.Instance.OnCoinsReceived -= OnCoinsReceivedHandler;

        PopUpController.Instance.ShowPopUpMenu(SetStarsCount());
    }

    /// <summary>
    /// Adds countServedClients to servicedFailed and maps the sum to stars: 0→3, 1→2, 2→1, 3→0, and
    /// any other sum→0. For example, served 1 with failed 0 gives a sum of 1, which is 2 stars.
    /// </summary>
    private int SetStarsCount()
    {
        var resultCount = _spawner.countServedClients;

        resultCount += servicedFailed;

        switch (resultCount)
        {
            case 3:
                {
                    return 0;
                }

            case 2:
                {
                    return 1;
                }

            case 1:
                {
                    return 2;
                }

            case 0:
                {
                    return 3;
                }

            default:
                return 0;
        }
    }

    /// <summary>
    /// Touch-down does something only in the two active states; in NONE, taps are ignored while
    /// animations run.
    /// </summary>
    protected override void OnTouchDown()
    {
        switch (currStateCafe)
        {
            case FairFeedingState.STATE_CHOISE_ORDER:
                {
                    TakeObject(() => 
                    {
                        ChoiseOrder();
                    });

                    break;
                }

            case FairFeedingState.STATE_MOVE_TRAY_TO_CLIENT:
                {
                    TakeObject(() => 
                    {
                        // Only an object named exactly "tray_prefab" can be dragged; tapping any
                        // other object leaves dragging off.
                        if (_takenObject.name.Equals("tray_prefab"))
                        {
                            _isDragable = true;
                        }                        
                    });

                    break;
                }
        }           
    }

    /// <summary>
    /// Each frame of a held touch moves the tray and checks whether it has reached the client.
    /// </summary>
    protected override void OnTouch()
    {
        if (_isDragable && !_trayClientReached)
        {
            DragItem();

            CheckTrayPosition();
        }            
    }

    protected override void OnTouchUp()
    {
        switch (currStateCafe)
        {
            case FairFeedingState.STATE_CHOISE_ORDER:
                {
                    ReleaseObject();
                    break;
                }

            case FairFeedingState.STATE_MOVE_TRAY_TO_CLIENT:
                {
                    ReleaseObject(() =>
                    {
                        MoveThingToback();
                    });
                    
                    break;
                }
        }
    }
}
