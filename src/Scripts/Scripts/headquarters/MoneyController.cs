/*
 * A persistent wallet singleton, built lazily from a Resources prefab, that animates coin sprites.
 * A coin either flies to the wallet counter and credits one coin to CoinsController, or lands on a
 * "table", where the player taps it to collect it. Delayed tweens go onto a stack; on every scene
 * load they are killed, and the remaining table coins are destroyed. Once TimeController reports
 * no time left, a 4 s timer collects all table coins, and each click or new table coin restarts
 * that timer. A reminder sound plays 5 s after time runs out if coins are still waiting.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MoneyController : MonoBehaviour
{
    /// <summary>
    /// Raised with an argument of 1 each time a single coin reaches the wallet.
    /// </summary>
    public event Action<int> OnCoinsReceived;

    [SerializeField] private Text _coinsCountDisplay;
    [SerializeField] private float _jumpingCoinAmount = 3;
    [SerializeField] private float _coinSpeed = 25;
    [SerializeField] private GameObject _coinPrefab;
    [SerializeField] private RectTransform _coinsRectTransform;
    /// <summary>
    /// Half-width, in screen pixels, of the random scatter around the start point used by
    /// ReceiveMoney.
    /// </summary>
    [SerializeField] private Vector2 _randomRangeCoinPosition = new Vector2(5, 5);

    /// <summary>
    /// Holds every delayed call scheduled here, so a scene load can kill the ones still pending.
    /// </summary>
    private Stack<Tween> _destroyableTweens;
    private List<GameObject> _coinsOnTable;

    public List<GameObject> CoinsOnTable
    {
        get { return _coinsOnTable; }
        set { _coinsOnTable = value; }
    }

    private static readonly string _prefabPath = "Game/Prefabs/Canvas_Wallet1";

    private static MoneyController _instance;

    /// <summary>
    /// Instantiate runs Awake, which builds the table list and hides the wallet, before this getter
    /// assigns the tween stack and the scene hook.
    /// </summary>
    public static MoneyController Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject prefab = Resources.Load<GameObject>(_prefabPath);
                GameObject gameObject = Instantiate(prefab);
                gameObject.name = "MoneyController";
                _instance = gameObject.GetComponent<MoneyController>();
                _instance._destroyableTweens = new Stack<Tween>();
                // The object survives scene loads, so this handler fires for every later scene.
                SceneManager.sceneLoaded += _instance.OnSceneLoadedHandler;
            }

            return _instance;
        }
    }

    private void OnSceneLoadedHandler(Scene scene, LoadSceneMode mode)
    {
        // Kills delayed coin spawns and sounds from the old scene so they don't fire in the new
        // one.
        while (_destroyableTweens.Count != 0)
        {
            _destroyableTweens.Pop().KillIfPlaying(false);
        }

        foreach (GameObject gameObject in _coinsOnTable)
        {
            // Unity's null check skips coins that were already destroyed, for example along with a
            // parent from the old scene.
            if (gameObject)
            {
                Destroy(gameObject);
            }
        }

        _coinsOnTable.Clear();
    }

    private void ReceiveCoins(int coins)
    {
        CoinsController.ReceiveCoins(coins);
        _coinsCountDisplay.text = CoinsController.GetCoins().ToString();
    }

    private Tween _callForCoinsGot;

    private void OnTimeIsOverCallForCoins()
    {
        if (_coinsOnTable.Count > 0)
        {
            // ignoreTimeScale is true here, so the reminder plays 5 s later even if the game is
            // paused. Tapping any coin cancels it through KillHelperCall.
            _callForCoinsGot = DOVirtual.DelayedCall(5, () =>
            {
                AudioPlayer.Instance.Play("hp-121", 0, 1, false);
            }, true);
        }
    }

    private void KillHelperCall()
    {
        _callForCoinsGot.KillIfPlaying(false);
    }


    private void AnimateCoin(GameObject animated, bool addOnEnd, Vector3 screenStartPosition,
        Vector3 screenEndPosition, Transform parent = null, string layerName = "Foreground",
        int sortingOrder = 15000, bool scaleCoins = false)
    {
        // Reuses the tapped coin when one is passed in; otherwise a new prefab instance is created
        // under parent.
        GameObject coin = animated ? animated : Instantiate(_coinPrefab, parent);
        Vector3 worldStartPos = Camera.main.ScreenToWorldPoint(screenStartPosition);
        Vector3 worldEndPos = Camera.main.ScreenToWorldPoint(screenEndPosition);
        if (scaleCoins)
        {
            coin.transform.localScale *= 1.5f;
        }

        // Places the coin halfway between the camera and the z=0 plane; with the camera at z=-10,
        // coins sit at z=-5.
        float z = Camera.main.transform.position.z / 2;
        worldStartPos.z = z;
        worldEndPos.z = z;
        coin.transform.position = worldStartPos;
        // addOnEnd true means the coin flies to the wallet; false means it lands on the table, is
        // registered there, and restarts the auto-collect timer.
        if (addOnEnd)
        {
            AudioPlayer.Instance.Play("moneta", 0, 1, false);
        }
        else
        {
            _coinsOnTable.Add(coin);
            _finishSceneTween.KillIfPlaying(false);
            CallEndTween();
        }

        SpriteRenderer spriteRenderer = coin.GetComponent<SpriteRenderer>();
        Renderer renderer = coin.GetComponent<Renderer>();
        spriteRenderer.sortingLayerName = layerName;
        spriteRenderer.sortingOrder = sortingOrder;
        renderer.sortingLayerName = layerName;
        // If the SpriteRenderer is the only renderer, both references point to one component and
        // it ends with sortingOrder + 1.
        renderer.sortingOrder = sortingOrder + 1;
        // First a 0.5 s upward punch of _jumpingCoinAmount, then a move whose duration comes from
        // distance and _coinSpeed.
        coin.transform.DOPunchPosition(Vector3.up * _jumpingCoinAmount, 0.5f, 1, 1f)
            .OnComplete(() =>
            {
                coin.transform.DOMove(worldEndPos, MathExtensions.GetTimeBySpeed(worldStartPos, worldEndPos, _coinSpeed))
                    .OnComplete(() =>
                    {
                        if (addOnEnd)
                        {
                            // Each coin credits exactly one coin, whatever amount started the
                            // animation.
                            int coinsReceived = 1;
                            ReceiveCoins(coinsReceived);
                            _coinsOnTable.Remove(coin);
                            if (OnCoinsReceived != null)
                                OnCoinsReceived(coinsReceived);
                            Destroy(coin.gameObject);
                        }
                        else
                        {
                            _destroyableTweens.Push(DOVirtual.DelayedCall(0.1f,
                                () =>
                                {
                                    AudioPlayer.Instance.Play("CoinDrop", 0, 1, false);
                                }, false));
                            // The collider is enabled only after landing, so a coin can't be
                            // tapped in mid-flight.
                            Collider2D coinCollider = coin.GetComponent<Collider2D>();
                            if (coinCollider)
                            {
                                coinCollider.enabled = true;
                            }
                        }
                    });
            });
    }

    private Tween _finishSceneTween;

    private void CallEndTween()
    {
        // While time remains, no timer is scheduled; table coins wait to be tapped.
        if (TimeController.Instance.LeftTime > 0)
        {
            return;
        }

        _finishSceneTween = DOVirtual.DelayedCall(4, () =>
        {
            TakeAllCoins();
        }, false);
    }

    public void ReceiveMoney(Vector3 worldPositionStart, int amount, Transform parent = null)
    {
        // Staggers the coins: with amount 3, they start at 0 s, after 0.2–0.4 s, and after 0.4–0.8
        // s.
        float delay = 0;
        for (int i = 0; i < amount; i++)
        {
            _destroyableTweens.Push(DOVirtual.DelayedCall(delay, () =>
            {
                // The start point is the world position in pixels plus a random offset; the end
                // point is the wallet RectTransform position, passed as a screen position.
                AnimateCoin(null, true,
                    Camera.main.WorldToScreenPoint(worldPositionStart) +
                    new Vector3(Random.Range(-_randomRangeCoinPosition.x, _randomRangeCoinPosition.x),
                        Random.Range(-_randomRangeCoinPosition.y, _randomRangeCoinPosition.y), 0),
                    _coinsRectTransform.GetComponent<RectTransform>().position, parent);
            }, false));
            delay += Random.Range(0.2f, 0.4f);
        }
    }

    public void PutCoinOnTable(Vector3 worldPositionStart, Vector3 tablePosition, int amount, Transform parent = null,
        float deviation = 0.1f, string layerName = "Foreground", int sortingOrder = 15000, bool scaleCoins = false)
    {
        float delay = 0;
        for (int i = 0; i < amount; i++)
        {
            _destroyableTweens.Push(DOVirtual.DelayedCall(delay, () =>
            {
                // Picks a point inside a circle of radius deviation: x is the vertical offset and
                // y is the half-width of the chord at that height. With deviation 0.1 and x 0.06,
                // y is 0.08, so the coin lands 0.06 above tablePosition and within ±0.08 of its x.
                float x = Random.Range(-deviation, deviation);
                float xSquared = x * x;
                float deviationSquared = deviation * deviation;
                float y = Mathf.Sqrt((deviationSquared - xSquared));
                float range = Random.Range(tablePosition.x - y, tablePosition.x + y);
                Vector3 screenEndPos =
                    Camera.main.WorldToScreenPoint(new Vector3(range, x + tablePosition.y, 0));


                // When AgeController.IsAge(Age.AGE_TWO_PLUS) holds, the coin skips the table,
                // flies straight to the wallet and is credited.
                AnimateCoin(null, false || AgeController.IsAge(Age.AGE_TWO_PLUS), Camera.main.WorldToScreenPoint(worldPositionStart),
                    AgeController.IsAge(Age.AGE_TWO_PLUS)
                        ? _coinsRectTransform.GetComponent<RectTransform>().position
                        : screenEndPos, parent, layerName, sortingOrder, scaleCoins);
            }, 
            false));
            delay += Random.Range(0.2f, 0.4f);
        }
    }

    private void Awake()
    {
        _coinsOnTable = new List<GameObject>();
        _coinsCountDisplay.text = CoinsController.GetCoins().ToString();
        DontDestroyOnLoad(gameObject);
        SetActiveState(false);
        // Hooks the reminder sound to the end of the timer.
        TimeController.Instance.TimeIsOverEvent += OnTimeIsOverCallForCoins;
    }

    public void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Every press restarts the 4 s auto-collect wait, so auto-collect only happens after 4
            // s without clicks.
            _finishSceneTween.KillIfPlaying(false);
            CallEndTween();
            
            Collider2D touchedCollider =
                Physics2D.OverlapPoint((Vector2) Camera.main.ScreenToWorldPoint(Input.mousePosition));
            // OverlapPoint ignores disabled colliders, so coins in flight or already tapped can't
            // match.
            if (touchedCollider && _coinsOnTable.Contains(touchedCollider.gameObject))
            {
                TouchCoinAndReceive(touchedCollider);
            }
        }
    }

    private void TouchCoinAndReceive(Collider2D touchedCollider)
    {
        KillHelperCall();
        // Puts the coin in front of other sprites for its flight to the wallet.
        touchedCollider.GetComponent<SpriteRenderer>().sortingLayerName = "Foreground";
        touchedCollider.GetComponent<SpriteRenderer>().sortingOrder = 15000;
        (touchedCollider).enabled = false;
        AudioPlayer.Instance.Play("moneta", 0, 1, false);
        AnimateCoin(touchedCollider.gameObject, true,
            Camera.main.WorldToScreenPoint(touchedCollider.transform.position),
            _coinsRectTransform.GetComponent<RectTransform>().position);
    }

    public void TakeAllCoins()
    {
        float delay = 0;
        // Random.Range(0.5f, 0.5f) is always 0.5, so three coins start at 0, 0.5 and 1.0 s.
        for (int i = 0; i < _coinsOnTable.Count; i++)
        {
            // Each collider is captured now because the list is cleared right after the loop;
            // AnimateCoin's later Remove then finds nothing to remove.
            Collider2D coinCollider = _coinsOnTable[i].GetComponent<Collider2D>();
            _destroyableTweens.Push(DOVirtual.DelayedCall(delay, () => { TouchCoinAndReceive(coinCollider); }, false));
            delay += Random.Range(0.5f, 0.5f);
        }

        _coinsOnTable.Clear();
    }

    public void SetActiveState(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

    public void OnFeedingEnded(int maxCustomers)
    {
    }
}
