/*
 * Runs a cafe mini-game level where the player brings items from one randomly chosen item set to
 * clients that a spawner supplies, driven by a touch state machine held in currStateCafeFind.
 * InitAwake finds the scene objects and turns on the money, timer and pop-up controllers.
 * InitStart picks the item set, reads the age setting and subscribes to coin and timer events.
 * Touch-down dispatches by state to choosing a client or checking an item. Dragging moves the
 * taken item while the spawner tests its position, and releasing a wrong item flies it back to
 * _oldPos. EndOfTheGame closes the level once, and OnDestroy kills stored tweens and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VelbeLia.Common;
using DG.Tweening;
using Extensions;
using VelbeLia.Settings;
using VelbeLia.Spawners;
using VelbeLia.Tutorials;
using UnityEngine;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;

namespace VelbeLia.Controllers
{
    public class CafeFindController : ABaseLevel
    {
        #region Fields

        /// <summary>
        /// Set in InitAwake to whichever instance woke last, so other code can reach the running
        /// level.
        /// </summary>
        public static CafeFindController Instance;
        private GameObject _clientsPool;
        private GameObject _availableThings;
        private GameObject _winMenuObject;
        private GameObject _lostThings;
        /// <summary>
        /// Upper scale bound for ChangeThingScale: 1.25 times the scale at pickup, so (0.8, 0.8)
        /// becomes (1.0, 1.0).
        /// </summary>
        private Vector2 _finalScale;
        private Vector2 _startScale;
        /// <summary>
        /// Distance from the pickup point _oldPos to the client, measured once when a drag starts;
        /// it is the numerator of the scaling step.
        /// </summary>
        private float _fullDistanceToClient;
        private float _time;
        /// <summary>
        /// Keeps ChangeThingScale looping; cleared when a returned item lands back at _oldPos.
        /// </summary>
        private bool _lerpEnabled;
        /// <summary>
        /// Guard that lets the body of EndOfTheGame run only once.
        /// </summary>
        private bool _callOne;
        private bool _rotateIsAvailable;
        private CafeFindClientsSpawner _spawner;

        #endregion


        #region Props

        /// <summary>
        /// Every tween pushed here is killed in OnDestroy.
        /// </summary>
        public Stack<Tween> destroyableTweens { get; set; } 
        public bool thingClientReached { get; set; }
        public bool playSoundOnce { get; set; }
        public bool swipeOff { get; set; }
        /// <summary>
        /// Set when the timer reaches zero, even if coins or a client are still pending.
        /// </summary>
        public bool endOfGame { get; set; }
        public bool hasNextClient { get; set; }
        public bool showOnce { get; set; }

        /// <summary>
        /// Wraps the base field _isDragable; while true, OnTouch drags the taken item.
        /// </summary>
        public bool isDragable
        {
            get
            {
                return _isDragable;
            }
            set
            {
                _isDragable = value;
            }
        }
        public GameObject lostThings
        {
            get { return _lostThings; }
        }
        public int rewardForSceneCount { get; set; }
        public int countReleasedClient { get; set; }
        public OBTAVEL_Tutorials.FingerTutorial finger{ get; set; }
        public AnimalCafeFindState currStateCafeFind { get; set; }

        #endregion


        /// <summary>
        /// Expects an object named "cafe_find" with children clients_pool, available_things and
        /// win_menu; if any is absent, the chained .gameObject access throws.
        /// </summary>
        protected override void InitAwake()
        {
            Instance = this;
            var root = GameObject.Find("cafe_find").transform;
            _clientsPool = root.Find("clients_pool").gameObject;
            _availableThings = root.Find("available_things").gameObject;
            _winMenuObject = root.Find("win_menu").gameObject;
            MoneyController.Instance.SetActiveState(true);
            TimeController.Instance.ActivateTimer(Vector3.up * 220f + Vector3.left * 260f, false);
            PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-2f, -0.9f), Vector3.one * 8.5f,
                false);
        }

        protected override void InitStart()
        {
            // Integer Random.Range excludes its maximum, so 3 children give an index of 0, 1 or 2.
            var randThingChoice = Random.Range(0, _availableThings.transform.childCount);
            

            // For AGE_TWO_PLUS, swipeOff switches to tap mode, where a tapped item flies to the
            // client by itself instead of being dragged.
            if(AgeController.IsAge(Age.AGE_TWO_PLUS))
                swipeOff = true;
            destroyableTweens = new Stack<Tween>();
            _lostThings = _availableThings.transform.GetChild(randThingChoice).gameObject;
            _lostThings.SetActive(true);
            playSoundOnce = false;
            _spawner = _clientsPool.GetComponent<CafeFindClientsSpawner>();
            currStateCafeFind = AnimalCafeFindState.NONE;
            // Both subscriptions are removed in OnDestroy.
            MoneyController.Instance.OnCoinsReceived += OnCoinsReceivedHandler;
            TimeController.Instance.TimeIsOverEvent += IsReceivedAllCoins;
        }

        /// <summary>
        /// Ends the level when no coins remain on the table and the served count equals
        /// CafeSettings.randomCountClients; the count argument is not used.
        /// </summary>
        private void OnCoinsReceivedHandler(int count)
        {
            if (MoneyController.Instance.CoinsOnTable.Count == 0)
            {
                if (_spawner.countServedClients.Equals(CafeSettings.randomCountClients))
                {
                    EndOfTheGame();
                }
            }
        }

        /// <summary>
        /// LeftTime below 0.001 counts as zero. The level ends at once only if the table is empty
        /// and no next client is pending.
        /// </summary>
        private void IsReceivedAllCoins()
        {
            if (TimeController.Instance.LeftTime < 0.001f)
            {
                endOfGame = true;
                if (MoneyController.Instance.CoinsOnTable.Count == 0 && !hasNextClient)
                {
                    EndOfTheGame();
                }
            }
        }

        /// <summary>
        /// Runs after TakeObject in STATE_MOVE_THING_TO_CLIENT. It acts only while the active
        /// client's patience is still decreasing and above 0.015, and only if the taken object's
        /// name contains "thing".
        /// </summary>
        private void CheckThingChoice()
        {
            if (!_spawner.activeClient.decreaseOff)
                if (_spawner.activeClient.patienceAmount > 0.015f)
            if (_takenObject.name.Contains("thing"))
            {
                var thing = _takenObject;
                AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                if (!swipeOff) TutorialController.Instance.isScalingAvailable = false;
                // Draws the item above the scene; MoveThingToback resets the order to 0.
                thing.GetComponent<SpriteRenderer>().sortingOrder = 25;
                if (!swipeOff)
                {
                    _spawner.checkThingOnce = false;
                    thingClientReached = false;
                    _startScale = thing.transform.localScale;
                    var _endPos = _spawner.ClientCurrPos();
                    // Drag mode records the full pickup-to-client distance and target scale, then
                    // starts the scaling coroutine.
                    _fullDistanceToClient = Vector2.Distance(_oldPos, _endPos);
                    Vector2 _lastScale = thing.transform.localScale;
                    _finalScale = new Vector2(_lastScale.x + (_lastScale.x * 0.25f), _lastScale.y + (_lastScale.y * 0.25f));
                    _lerpEnabled = true;
                    StartCoroutine(ChangeThingScale(thing));
                    _isDragable = true;
                } else 
                {
                    print(currStateCafeFind);
                    // Tap mode needs patience above 0.025, so a tap with patience between 0.015
                    // and 0.025 does nothing.
                    if (_spawner.activeClient.patienceAmount > 0.025f)
                    //меняем состояние если нажали на вещь для отслеживания результатов действий играка
                        {
                            currStateCafeFind = AnimalCafeFindState.NONE;
                            if (_spawner.activeClient.CheckSelectedThing(thing))
                            {
                                //если это правильная вещь, то улетаем к клиенту
                                AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                                var endPos = _spawner.activeClient.transform.position;
                                // On arrival, the spawner runs the same position check it runs
                                // during a drag.
                                thing.transform.DOMove(endPos, 0.5f)
                                    .SetEase(Ease.Linear)
                                    .OnComplete(() => { _spawner.CheckThingPosition(thing); });
                            }
                            else
                            {
                                //если это не правильная вещь,то меняем состояния для того чтобы пользователь взял вещь правильною
                                AudioPlayer.Instance.PlayIfNotPlaying("hp-48");
                                AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                                // The state stays on item selection so the player can tap again.
                                currStateCafeFind = AnimalCafeFindState.STATE_MOVE_THING_TO_CLIENT;
                            }
                        }
                    print(currStateCafeFind);
                }
            }
            

        }
        /// <summary>
        /// Star count equals the number of served clients, the same value EndOfTheGame passes to
        /// the pop-up.
        /// </summary>
        private int SetStarsCount()
        {
            return _spawner.countServedClients;
        }

        /// <summary>
        /// Each frame, step = full distance / current distance from _oldPos × 0.1, and Vector2.Lerp
        /// clamps it to 0..1. With a full distance of 5, a current distance of 1 gives 0.5, halfway
        /// between scales, and a current distance of 5 gives 0.1, mostly the final scale. Near the
        /// pickup point the step reaches 1, which gives the start scale, so the item grows as it
        /// nears the client.
        /// </summary>
        private IEnumerator ChangeThingScale(GameObject thing)
        {
            while (_lerpEnabled && !thingClientReached)
            {
                var currDistance = Vector2.Distance(thing.transform.position, _oldPos);
                var step = _fullDistanceToClient/currDistance * 0.1f;
                thing.transform.localScale = Vector2.Lerp(_finalScale, _startScale, step);
                yield return null;
            }
        }

        /// <summary>
        /// The sound always plays, but the return only happens in drag mode, before the client is
        /// reached, and for objects that are not clients.
        /// </summary>
        private void MoveThingToback()
        {
            AudioPlayer.Instance.Play("Zvyk zaleta");
            var thing = _takenObject;
            if (!thingClientReached)
                if (!swipeOff)
                    if (!thing.name.Contains("char"))
                    {
                        // State NONE and a disabled collider block any touch until the flight back
                        // ends.
                        currStateCafeFind = AnimalCafeFindState.NONE;
                        _isDragable = false;
                        thing.GetComponent<Collider2D>().enabled = false;
                        thing.transform.DOMove(_oldPos, 0.5f).SetEase(Ease.Linear)
                            .OnComplete(() =>
                            {
                                thing.GetComponent<SpriteRenderer>().sortingOrder = 0;
                                thing.GetComponent<Collider2D>().enabled = true;
                                _lerpEnabled = false;
                                // If the client still has patience, the lost-thing tutorial shows
                                // and item selection reopens, even after a random item was
                                // dropped.
                                if (!_spawner.activeClient.decreaseOff)
                                    //появляется анимация потерянной даже если нажали рандомную вещь 
                                    if (_spawner.activeClient.patienceAmount > 0.015f)
                                    {
                                        _spawner.activeClient.ShowLostThingTutorial(0);
                                        currStateCafeFind = AnimalCafeFindState.STATE_MOVE_THING_TO_CLIENT;
                                    }
                            });
                    }
        }


        /// <summary>
        /// Clearing the state and the collider keeps the same client from being chosen twice; the
        /// spawner then fades the screen.
        /// </summary>
        private void ChoiceActiveClient()
        {
            var client = _takenObject;
            if (client != null && client.name.Contains("char"))
            {
                AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                currStateCafeFind = AnimalCafeFindState.NONE;
                client.GetComponent<Collider2D>().enabled = false;
                _spawner.FadeScreenOff();
            }
        }

        private void OnDestroy()
        {
            // Pops until the stack is empty, killing each tween that is still playing, then undoes
            // the InitStart subscriptions and the InitAwake activation.
            while (destroyableTweens.Count != 0)
            {
                destroyableTweens.Pop().KillIfPlaying();
            }
            TimeController.Instance.TimeIsOverEvent -= IsReceivedAllCoins;
            MoneyController.Instance.OnCoinsReceived -= OnCoinsReceivedHandler;
            MoneyController.Instance.SetActiveState(false);
            TimeController.Instance.DeactivateTimer();
            PopUpController.Instance.DeactivatePopUpMenu();
        }

        /// <summary>
        /// Public way to send a held item back; does nothing when no object is taken.
        /// </summary>
        public void ReleseTakenThing()
        {
            if (_takenObject) MoveThingToback();
        }

        /// <summary>
        /// Hides the active client, blocks input, flies a held drag-mode item back to _oldPos and
        /// shows the pop-up with the served count.
        /// </summary>
        public void EndOfTheGame()
        {
            if (!_callOne)
            {
                _callOne = true;
                TimeController.Instance.HideTimer(Vector3.up * 220, 1f);
  
                _spawner.activeClient.gameObject.SetActive(false);
                currStateCafeFind = AnimalCafeFindState.NONE;
                if (_takenObject != null)
                {
                    if(!swipeOff){
                    var thing = _takenObject;
                    _isDragable = false;
                    thing.transform.DOMove(_oldPos, 0.5f).SetEase(Ease.Linear);
                    }
                }
                TimeController.Instance.HideTimer(Vector3.up * 220, 1f);
                PopUpController.Instance.ShowPopUpMenu(_spawner.countServedClients, 0, 0f);
            }
        }

        /// <summary>
        /// Touches are ignored in NONE, which is the state used while animations run.
        /// </summary>
        protected override void OnTouchDown()
        {
            switch (currStateCafeFind)
            {
                case AnimalCafeFindState.STATE_CHOICE_CLIENT:
                    TakeObject(() => { ChoiceActiveClient(); });
                    break;
                case AnimalCafeFindState.STATE_MOVE_THING_TO_CLIENT:
                    TakeObject(() => { CheckThingChoice(); });
                    break;
                case AnimalCafeFindState.NONE:
                    break;
            }
        }

        protected override void OnTouch()
        {
            // Stops dragging once thingClientReached is set; until then the spawner checks the
            // item's position every frame.
            if (_isDragable && !thingClientReached)
            {
                DragItem();
                _spawner.CheckThingPosition(_takenObject);
            }
        }

        /// <summary>
        /// Releasing in item state calls MoveThingToback, which itself skips the return in tap mode
        /// or after the client is reached.
        /// </summary>
        protected override void OnTouchUp()
        {
            switch (currStateCafeFind)
            {
                case AnimalCafeFindState.STATE_CHOICE_CLIENT:
                    ReleaseObject();
                    break;
                case AnimalCafeFindState.STATE_MOVE_THING_TO_CLIENT:
                    ReleaseObject(() => { MoveThingToback(); });
                    break;
                case AnimalCafeFindState.NONE:
                    break;
            }
        }
    }
}
