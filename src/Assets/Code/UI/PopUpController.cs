/*
 * Shows the end-of-game popup with stars and a coin reward, then returns to LevelSelection.
 * ActivatePopUpMenu subscribes the handlers and attaches the canvas to the main camera.
 * ShowPopUpMenu records progress, scales the menu in, plays the star sequence and asks
 * MoneyController for the coins. Each star raises OnStarsShownEvent, and each coin update reaches
 * IsAllCoinsReceive. Both can raise OnEndSceneEvent, and EndThisScene then decides whether the
 * scene switch happens yet. DeactivatePopUpMenu removes the handlers, resets the stars and hides
 * the popup. ActivatePopUpMenu must run before ShowPopUpMenu, which invokes OnStarsShownEvent with
 * no null check.
 */
using DG.Tweening;
using Extensions;
using OBTAVEL_Prototype;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PopUpController : MonoBehaviour
{
    [SerializeField] private Transform _confetti;
    [SerializeField] private Image _fadeBackground;
    [SerializeField] private Transform _popUpMenu;
    [SerializeField] private Transform _shineOutline;
    [SerializeField] private Transform _popUpCircle;
    [SerializeField] private List<Image> Stars;
    [SerializeField] private Image _levelImage;

    private GameObject _sceneLogo;

    private static readonly string _prefabPath = "Game/Prefabs/Canvas_Pop_Up";
    private static PopUpController _instance;

    private bool _canShineRotate;
    private bool _payForScene;
    private bool _isCollectingCoins;
    private bool _showStars;
    private bool _allCoinsReceived;
    private bool _allStarsShowed;

    private int _rewardForSceneCount;
    private int _targetReceiveCoins;
    private int _beforeReceiveCount;
    private int _targetShowingStars;
    private int _currentShowingStars;

    private static readonly List<Scenes> _backableScenes = new List<Scenes>
    {
        Scenes.BeachFeeding,
        Scenes.BeachFind,
        Scenes.BeachSorter,
        Scenes.CafeCooking,
        Scenes.CafeFeeding,
        Scenes.CafeFind,
        Scenes.CafeSorter,
        Scenes.CircusCooking,
        Scenes.CircusFeeding,
        Scenes.CircusFind,
        Scenes.CircusSorter,
        Scenes.FairCooking,
        Scenes.FairFeeding,
        Scenes.FairFind,
        Scenes.FairSorter,
        Scenes.ForestFeeding,
        Scenes.ForestFind,
        Scenes.ForestSorter
    };

    private Dictionary<Scenes, Sprite> _overridePopUpSprites;

    private event OnStarsShown OnStarsShownEvent;

    private event EndScene OnEndSceneEvent;

    /// <summary>
    /// Static, so IsShowing works without an instance. ShowPopUpMenu sets it. EndThisScene and
    /// DeactivatePopUpMenu clear it.
    /// </summary>
    private static bool _isShowing;

    /// <summary>
    /// The first access loads the popup prefab from Resources and instantiates it. Later accesses
    /// return the same component.
    /// </summary>
    public static PopUpController Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject prefab = Resources.Load<GameObject>(_prefabPath);

                GameObject obj = Instantiate(prefab);
                obj.name = "PopUpController";

                _instance = obj.GetComponent<PopUpController>();
            }

            return _instance;
        }
    }

    private delegate void EndScene();
    private delegate void OnStarsShown();

    public static bool IsShowing()
    {
        return _isShowing;
    }

    /// <summary>
    /// Enum.Parse throws if the active scene's name is not a member of Scenes.
    /// </summary>
    private Scenes GetCurrentScene()
    {
        Scene scene = SceneManager.GetActiveScene();
        return (Scenes)(Enum.Parse(typeof(Scenes), scene.name.ToString()));
    }

    private void Awake()
    {
        this._overridePopUpSprites = new Dictionary<Scenes, Sprite>
        {
            { Scenes.BeachFeeding, Resources.Load<Sprite>("Game/ScenesImages/BeachFeeding") },
            { Scenes.BeachFind, Resources.Load<Sprite>("Game/ScenesImages/BeachFind") },
            { Scenes.BeachSorter, Resources.Load<Sprite>("Game/ScenesImages/BeachSorter") },
            { Scenes.CafeCooking, Resources.Load<Sprite>("Game/ScenesImages/CafeSorter") },
            { Scenes.CafeFeeding, Resources.Load<Sprite>("Game/ScenesImages/CafeFeeding") },
            { Scenes.CafeFind, Resources.Load<Sprite>("Game/ScenesImages/CafeFind") },
            { Scenes.CafeSorter, Resources.Load<Sprite>("Game/ScenesImages/CafeSorter") },
            { Scenes.CircusCooking, Resources.Load<Sprite>("Game/ScenesImages/CircusSorter") },
            { Scenes.CircusFeeding, Resources.Load<Sprite>("Game/ScenesImages/CircusFeeding") },
            { Scenes.CircusFind, Resources.Load<Sprite>("Game/ScenesImages/CircusFind") },
            { Scenes.CircusSorter, Resources.Load<Sprite>("Game/ScenesImages/CircusSorter") },
            { Scenes.FairCooking, Resources.Load<Sprite>("Game/ScenesImages/FairSorter") },
            { Scenes.FairFeeding, Resources.Load<Sprite>("Game/ScenesImages/FairFeeding") },
            { Scenes.FairFind, Resources.Load<Sprite>("Game/ScenesImages/FairFind") },
            { Scenes.FairSorter, Resources.Load<Sprite>("Game/ScenesImages/FairSorter") },
            { Scenes.ForestFeeding, Resources.Load<Sprite>("Game/ScenesImages/ForestFeeding") },
            { Scenes.ForestFind, Resources.Load<Sprite>("Game/ScenesImages/ForestFind") },
            { Scenes.ForestSorter, Resources.Load<Sprite>("Game/ScenesImages/ForestSorter") }
        };
    }

    /// <summary>
    /// Rotates the shine 0.3 degrees clockwise per frame, so its speed follows the frame rate.
    /// </summary>
    private void Update()
    {
        if (this._canShineRotate)
        {
            this._shineOutline.Rotate(new Vector3(0, 0, -0.3f));
        }
    }

    /// <summary>
    /// DontDestroyOnLoad keeps the popup alive through the switch to LevelSelection. Each call adds
    /// another subscription to every event, and DeactivatePopUpMenu removes one of each.
    /// </summary>
    public void ActivatePopUpMenu(GameObject sceneLogo, Vector3 sceneLogoPosition, Vector3 sceneLogoLocalScale, bool payForScene = false)
    {
        DontDestroyOnLoad(gameObject);

        MoneyController.Instance.OnCoinsReceived += IsAllCoinsReceive;
        OnStarsShownEvent += IsAllStarsShown;
        OnEndSceneEvent += EndThisScene;

        gameObject.SetActive(true);
        GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        GetComponent<Canvas>().worldCamera = Camera.main;
        GetComponent<Canvas>().sortingLayerID = SortingLayer.NameToID("Foreground");
        GetComponent<Canvas>().sortingOrder = 9999;

        // Only the scenes listed in Awake have a sprite. Any other active scene makes this lookup
        // throw.
        this._levelImage.sprite = this._overridePopUpSprites[this.GetCurrentScene()];

        this._popUpMenu.transform.localScale = Vector3.zero;

        this._payForScene = payForScene;
    }

    private List<Sprite> _starsStartSprites;
    private Tween _showTween;
    private Sequence _starsSequence;

    /// <summary>Ends the mini-game: records it as finished, opens the next game, then shows the stars and pays the coins.</summary>
    public void ShowPopUpMenu(int stars, int coins = 0, float delay = 0f)
    {
        // Stars 5 with three star images gives 3, and -1 gives 0.
        this._targetShowingStars = Mathf.Clamp(stars, 0, this.Stars.Count);
        this._currentShowingStars = 0;
        this._rewardForSceneCount = coins;
        this._beforeReceiveCount = CoinsController.GetCoins();
        this._isCollectingCoins = true;
        this._allCoinsReceived = false;
        this._allStarsShowed = false;
        _isShowing = true;
        // The timesShown setter also clears rateMeShownOnLastCounter, so every new show resets
        // that flag.
        timesShown++;

        RecordFinishedGame();

        // The original sprites are captured once, before StartStarsEffect swaps them.
        // DeactivatePopUpMenu uses them to restore each star.
        if (this._starsStartSprites == null)
        {
            this._starsStartSprites = this.Stars.ConvertAll(star => star.sprite);
        }

        // Passing false makes the delay follow Time.timeScale.
        this._showTween = DOVirtual.DelayedCall(delay, () =>
        {
            this._canShineRotate = true;
            this._popUpMenu.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                StartCoroutine(StartStarsEffect(this._targetShowingStars));
                // With zero stars no sequence callback fires. The event is raised directly so
                // IsAllStarsShown sees 0 >= 0 and can end the scene.
                if (this._targetShowingStars == 0)
                {
                    OnStarsShownEvent();
                }
                // With no coins, _allCoinsReceived stays false, and EndThisScene's zero-reward
                // branch handles the paid case.
                if (coins > 0)
                {
                    MoneyController.Instance.ReceiveMoney(this._levelImage.transform.position, coins);
                }
            });
        }, false);
    }

    /// <summary>The game of this scene is finished and the next game in the wheel's order opens.</summary>
    private void RecordFinishedGame()
    {
        Scenes scene = GetCurrentScene();
        LocationType location = LocationType.LOCATION_CAFE;
        GameType game = GameType.GAME_FEEDER;
        LevelSelectionController.GetLocationAndGameByScene(scene, ref location, ref game);
        DataController.GetLocationInfo(location).FinishGameType(game, false);

        LevelSelectionController.GetLocationAndGameByScene(LevelSelectionController.GetNextScene(location, game), ref location, ref game);
        DataController.GetLocationInfo(location).OpenGameType(game);
    }

    /// <summary>
    /// Stops all running effects and restores each star's scale and sprite. This lets the same
    /// instance be shown again from a clean state.
    /// </summary>
    public void DeactivatePopUpMenu()
    {
        MoneyController.Instance.OnCoinsReceived -= IsAllCoinsReceive;
        OnStarsShownEvent -= IsAllStarsShown;
        OnEndSceneEvent -= EndThisScene;

        this._showTween.KillIfPlaying();
        this._starsSequence.KillIfPlaying();
        StopAllCoroutines();
        this._canShineRotate = false;
        this._isCollectingCoins = false;
        _isShowing = false;

        for (int i = 0; i < this.Stars.Count; i++)
        {
            this.Stars[i].transform.DOKill();
            this.Stars[i].transform.localScale = Vector3.one;
            if (this._starsStartSprites != null)
            {
                this.Stars[i].sprite = this._starsStartSprites[i];
            }
        }

        gameObject.SetActive(false);
    }

    private static bool _rateMeShownOnLastCounter = false;
    private static int _timesShown = 0;

    public static bool rateMeShownOnLastCounter
    {
        get
        {
            return _rateMeShownOnLastCounter;
        }
        set
        {
            _rateMeShownOnLastCounter = value;
        }
    }
    /// <summary>
    /// The private setter lets only ShowPopUpMenu increment the count, which clearing the rate-me
    /// flag depends on.
    /// </summary>
    public static int timesShown{
        get
        {
            return _timesShown;
        }
        private set
        {
            _timesShown = value;
            _rateMeShownOnLastCounter = false;
        }
    }

    /// <summary>
    /// Only acts in paid mode while coins are being collected. It compares the running total with
    /// the total before the reward. With 100 before and a reward of 30, it fires once the total
    /// reaches 130. Handler exceptions are logged, so they do not propagate into the caller's
    /// event.
    /// </summary>
    private void IsAllCoinsReceive(int count)
    {
        if (this._payForScene)
        {
            if (this._isCollectingCoins)
            {
                if (CoinsController.GetCoins() >= this._beforeReceiveCount + this._rewardForSceneCount)
                {
                    this._allCoinsReceived = true;

                    try
                    {
                        this.OnEndSceneEvent();
                    }
                    catch
                    {
                        Debug.LogError("OnEndSceneEvent() error callback.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after each star's callback and only ends the scene once the count reaches the target.
    /// With a target of 2, the first call sees 1 and does nothing. The second sees 2, sets
    /// _allStarsShowed and raises OnEndSceneEvent.
    /// </summary>
    private void IsAllStarsShown()
    {
        if (this._currentShowingStars >= this._targetShowingStars)
        {
            this._allStarsShowed = true;

            try
            {
                this.OnEndSceneEvent();
            }
            catch
            {
                Debug.LogError("OnEndSceneEvent() error callback.");
            }
        }
    }

    /// <summary>
    /// Either handler can call this. In paid mode the switch waits for both stars and coins, or for
    /// stars alone when the reward is zero. Whichever finishes last triggers it. Unpaid mode
    /// switches three seconds after the stars finish.
    /// </summary>
    private void EndThisScene()
    {
        _isShowing = false;

        if (this._payForScene)
        {
            if (this._allStarsShowed && this._allCoinsReceived)
            {
                SceneLoader.Instance.SwitchToScene(Scenes.LevelSelection, SceneLoader.TransitionMethod.Default, -1, LoadSceneMode.Single);
            }
            else if (this._allStarsShowed && _rewardForSceneCount == 0)
            {
                SceneLoader.Instance.SwitchToScene(Scenes.LevelSelection, SceneLoader.TransitionMethod.Default, -1, LoadSceneMode.Single);
            }
        }
        else
        {
            if (this._allStarsShowed)
            {
                DOVirtual.DelayedCall(3, () =>
                {
                    SceneLoader.Instance.SwitchToScene(Scenes.LevelSelection, SceneLoader.TransitionMethod.Default, -1, LoadSceneMode.Single);
                });
            }
        }
    }

    /// <summary>
    /// Builds one DOTween sequence in which each star grows to 1.5 over 0.5 seconds and then counts
    /// itself. It is stored in _starsSequence so DeactivatePopUpMenu can stop it. The coroutine
    /// only waits 0.05 seconds, and the sequence keeps running on its own.
    /// </summary>
    private IEnumerator StartStarsEffect(int starsCount)
    {
        Sequence sequence = this._starsSequence = DOTween.Sequence();

        for (int i = 0; i < starsCount; i++)
        {

            var star = this.Stars[i];

            sequence.Append(star.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.5f)).AppendCallback(() =>
            {
                this._currentShowingStars++;
                OnStarsShownEvent();
            });
            // The sprite swaps while the sequence is being built, so every lit star changes at
            // once, before its scale animation plays.
            star.sprite = Resources.Load<Sprite>("Game/LevelIndicator/MenuLevelStar_2");
        }
        yield return new WaitForSeconds(0.05f);
    }
}
