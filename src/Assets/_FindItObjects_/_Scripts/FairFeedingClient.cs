/*
 * Drives one customer in the fair feeding game, as a pooled element. InitClient caches child
 * objects and the spawner on the parent, and LaunchClient then picks a random candy and lollipop
 * order and shows only the matching wish icons. MoveCharToTable walks the character to the counter
 * and starts patience drain. CharacterUpdate, called from outside each frame, drains patience, and
 * both TakeOrders and running out of patience lead to ClientWalkAway, which may spawn the next
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Extensions;

using Random = UnityEngine.Random;

public class FairFeedingClient : MonoBehaviour, IPoolElement
{
    private const float MAX_PATIENCE = 1f;
    /// <summary>
    /// Patience falls by decreaseValue × deltaTime × 50 per frame. For example, decreaseValue 0.001
    /// drains 0.05 per second, so a full bar empties in 20 s.
    /// </summary>
    private const float TIME_MULTIPLIER = 50f;
    private GameObject _staffContainer;
    private GameObject _charClient;
    private GameObject _patienceBar;
    private GameObject _helperCloud;
    private SpriteRenderer _progressLine;
    private Vector2 _targetScale;
    private Vector2 _targetPos;
    private float _patienceDecValue;
    private float _patienceAmount;
    private float _time;
    private bool _decreaseStart;
    private bool _oneIsRight;
    private FairFeedingSpawner _spawner;
    private FairFeedingCandies _orderedCandies;
    private FairFeedingLollipop _orderedLollipop;
    public bool decreaseOff
    {
        get;
        set;
    }
    public bool clientIsActive
    {
        get;
        set;
    }

    public float patienceAmount
    {
        get { return _patienceAmount; }
    }
    public GameObject candy
    {
        get;
        set;
    }
    public GameObject lollipop
    {
        get;
        set;
    }
    /// <summary>
    /// Must run before LaunchClient. It depends on the exact child paths and on the parent carrying
    /// a FairFeedingSpawner.
    /// </summary>
    public void InitClient()
    {
        _staffContainer = transform.Find("helper_cloud/cloud_wish_char/cloud_base/staff_сontainer").gameObject;
        _helperCloud = transform.Find("helper_cloud/cloud_wish_char").gameObject;
        _patienceBar = transform.Find("patience_bar").gameObject;
        _patienceAmount = MAX_PATIENCE;
        _progressLine = _patienceBar.transform.GetChild(1).GetComponent<SpriteRenderer>();
        _charClient = transform.GetChild(0).gameObject;
        _targetScale = new Vector2(-3f, 3f);
        _targetPos = new Vector2(2.3f, -2.25f);
        _spawner = transform.parent.GetComponent<FairFeedingSpawner>();
    }
    public void LaunchClient(Vector2 startPos, float decreaseValue)
    {
        _patienceDecValue = decreaseValue;
        // A fresh RandomList over every enum value is built per launch, so each order is drawn
        // independently.
        _orderedCandies = new RandomList<FairFeedingCandies>((FairFeedingCandies[])Enum.GetValues(typeof(FairFeedingCandies))).Get();
        _orderedLollipop = new RandomList<FairFeedingLollipop>((FairFeedingLollipop[])Enum.GetValues(typeof(FairFeedingLollipop))).Get();
        transform.position = startPos;
        
        // The part of the enum name after "CANDIES_" is lowercased and matched as a substring.
        // Every matching child is shown and the others hidden, and if several match, the last one
        // becomes candy.
        var prefix1 = _orderedCandies.ToString().Remove(0, "CANDIES_".Length).ToLower();
        foreach (Transform child in _staffContainer.transform.Find("candies_container"))
        {
            child.gameObject.SetActive(child.name.ToLower().Contains(prefix1));
            if(child.gameObject.activeSelf)
                candy = child.gameObject;
        }


        var prefix2 = _orderedLollipop.ToString().Remove(0, "LOLLIPOP_".Length).ToLower();

        foreach (Transform child in _staffContainer.transform.Find("lollipop_container"))
        {
            child.gameObject.SetActive((child.name.ToLower().Contains(prefix2)));
            if (child.gameObject.activeSelf)
                lollipop = child.gameObject;
        }
    }
    public void MoveCharToTable()
    {
        // The negative x scale mirrors the sprite. On arrival the client shows its wish cloud and
        // starts draining patience, and the controller enables selection and switches to the
        // order-choosing state.
        transform.DOScale(_targetScale, 3.7f).SetEase(Ease.Linear);
        transform.DOMove(new Vector2(0.5f, -1.91f), 3.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            _helperCloud.transform.parent.gameObject.SetActive(true);
            _charClient.GetComponent<Animator>().SetTrigger("Set_char_idle");
            _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_show");
            _patienceBar.transform.localScale = new Vector2(0.18f, 0.22f);
            _decreaseStart = true;
            clientIsActive = true;
            FairFeedingController.Instance.SetActiveAllSelection(true);
            FairFeedingController.Instance.ShowOrderTutorial("candy");
            FairFeedingController.Instance.currStateCafe = FairFeedingState.STATE_CHOISE_ORDER;
        });
    }
    /// <summary>
    /// Each order is compared by the last underscore-separated part of its enum name, lowercased.
    /// Both matching pays 2 coins, one pays 1, and none pays 0.
    /// </summary>
    public void TakeOrders(List<string> orders)
    {
        int prizeValue = 0;
        var candiesOrder = _orderedCandies.ToString().Split('_').Last().ToLower();
        var lollipopOrder = _orderedLollipop.ToString().Split('_').Last().ToLower();
        if (orders.Contains(candiesOrder) && orders.Contains(lollipopOrder))
        {
            prizeValue = 2;
        }
        else
        {
            prizeValue = (!orders.Contains(candiesOrder) && !orders.Contains(lollipopOrder) ? 0 : 1);
        }

        FairFeedingController.Instance.rewardForSceneCount += prizeValue;
        // The served-client counter counts down. Reaching zero here flags the end of the game.
        _spawner.countServedClients--;
        if (_spawner.countServedClients.Equals(0))
            FairFeedingController.Instance.endOfGame = true;

        MoneyController.Instance.PutCoinOnTable(new Vector2(3.5f, 1.3f), _targetPos, prizeValue, null, 0.1f, "Foreground", 15000, false);
        // The delayed coin pickup is pushed onto the controller's destroyableTweens stack.
        FairFeedingController.Instance.destroyableTweens.Push(DOVirtual.DelayedCall(3.5f, () =>
            {
                MoneyController.Instance.TakeAllCoins();
            }, false));

        // Any non-zero prize counts as joy and plays one of two laugh clips at random. A zero
        // prize plays the sad trigger.
        string mood = (!prizeValue.Equals(0) ? "Set_char_joy" : "Set_char_sad");
        string animationName = mood.Equals("Set_char_joy") ? "joy" : "sad";
        if (animationName == "joy")
        {
            string audioPath = new[] { "Smex 1", "smex 2" }[Random.Range(0, 2)];
            AudioPlayer.Instance.Play(audioPath);
        }

        _charClient.GetComponent<Animator>().SetTrigger(mood);
        // The walk-away starts after the length of the reaction clip.
        _time = _charClient.GetComponent<Animator>().GetCurrentClipLength(animationName);
        _patienceBar.SetActive(false);
        _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_hide");
        DOVirtual.DelayedCall(_time, () =>
        {
            ClientWalkAway();
        });
    }
    public void CharacterUpdate()
    {
        // Patience runs only after arrival and while decreaseOff is false. The empty branch clears
        // _decreaseStart, so the failure handling runs just once.
        if (_decreaseStart && !decreaseOff)
        {
            if (_patienceAmount > 0)
            {
                UpdatePatience();
                DecreasePatience();
            }
            else
            {
                _decreaseStart = false;
                clientIsActive = false;
                // A timed-out client also counts toward the served total and adds one to
                // servicedFailed.
                _spawner.countServedClients--;
                if (_spawner.countServedClients.Equals(0))
                    FairFeedingController.Instance.endOfGame = true;
                FairFeedingController.Instance.servicedFailed++;
                FairFeedingController.Instance.hasNextClient = false;
                _patienceBar.SetActive(false);
                _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_hide");
                FairFeedingController.Instance.ResetClientServiced();
                _charClient.GetComponent<Animator>().SetTrigger("Set_char_sad");
                _time = _charClient.GetComponent<Animator>().GetCurrentClipLength("sad");
                DOVirtual.DelayedCall(_time, () =>
                {
                    ClientWalkAway();
                });
            }
        }
    }
    public virtual void SetActiveObject(bool activeState)
    {
        gameObject.SetActive(activeState);
    }
    /// <summary>
    /// The character walks in two legs, then is reparented under the controller's servicedClient
    /// and deactivated. The next client is spawned right away rather than after the walk.
    /// </summary>
    private void ClientWalkAway()
    {
        FairFeedingController.Instance.hasNextClient = false;
        _charClient.GetComponent<Animator>().SetTrigger("Set_char_walk");
        transform.DOScale(new Vector2(-1.5f, 1.5f), 1.5f).SetEase(Ease.Linear);
        transform.DOMove(new Vector2(-2.5f, 1.15f), 1.5f).SetEase(Ease.Linear).OnComplete(() =>
        {
            transform.DOMove(new Vector2(-11.5f, 2.25f), 2.5f).SetEase(Ease.Linear).OnComplete(() =>
               {
                   transform.parent = FairFeedingController.Instance.servicedClient.transform;
                   gameObject.SetActive(false);
               });
        });

        // The counter was already decremented by the caller, so a zero here means this was the
        // final client.
        if (!_spawner.countServedClients.Equals(0))
        {
            FairFeedingController.Instance.hasNextClient = true;
            _spawner.SpawnClient();
        }
    
    }
    private void DecreasePatience()
    {
        // The clamp keeps patience within 0 to 1, so it never goes negative and the zero check in
        // CharacterUpdate is reached.
        _patienceAmount = Mathf.Clamp(_patienceAmount - _patienceDecValue * Time.deltaTime * TIME_MULTIPLIER, 0f, 1f);
    }
    private void UpdatePatience()
    {
        // The bar's x scale equals patience, so 0.5 shows a half-length line.
        _progressLine.transform.localScale = new Vector2(_patienceAmount, _progressLine.transform.localScale.y);
    }
}
