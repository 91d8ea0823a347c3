/*
 * Drives one pooled cafe customer through a visit: walking to the counter, showing a
 * dessert-and-coffee order, reacting to what is served, sitting on a chair and walking away.
 * InitClient caches child objects and the menu lists and must run first; LaunchClient then picks
 * the chair, the patience rate and the random order. MoveCharToTable chains movement tweens and
 * starts the patience countdown, which the owner advances by calling CharacterUpdate each frame.
 * CheckGivenProduct5Plus grades each served item into eat, drink or throw-away animation chains
 * that end by walking the client off and raising OnReleseClient, which is also raised when
 * patience runs out. Flags such as _dessertIsGone, _coffeeIsGone, _mismatchOfOne and _doNotCharge
 * carry state across the served items, and Release clears them so the pool can reuse the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Extensions;
using VelbeLia.Controllers;
using VelbeLia.Settings;
using VelbeLia.Spawners;

namespace VelbeLia.Objects
{
    /// <summary>
    /// Pool element whose per-visit state is cleared in Release; the scene references it caches in
    /// InitClient stay in place between visits.
    /// </summary>
    public class AnimalFeedingBehavior : MonoBehaviour, IPoolElement
    {
        public delegate void ClientReachedChair(AnimalFeedingBehavior currClient);

        public delegate void ConsumedEventHandler(GameObject salver, string holder);

        /// <summary>
        /// Carries the x scale and position captured in InitClient, so the listener can put a
        /// reused client back where it started.
        /// </summary>
        public delegate void ClientRelease(AnimalFeedingBehavior currClient, float xScale, Vector2 startPos);

        /// <summary>
        /// InitClient subscribes the controller's OrderConsumption with +=, and MoveCharToChair
        /// raises it once the client is seated.
        /// </summary>
        public event ClientReachedChair OnReachedChair;

        /// <summary>
        /// Raised with "dessert" or "coffee" partway through the take animation, before the coin
        /// payout; Release sets it to null.
        /// </summary>
        public event ConsumedEventHandler OnConsumedProduct;

        public event ClientRelease OnReleseClient;

        /// <summary>
        /// Patience runs from this value down to 0 and is also written directly as the bar's x
        /// scale, so 1 means a full-width bar.
        /// </summary>
        private const float MAX_PATIENCE = 1.0f;
        /// <summary>
        /// Scales the per-frame drop. With a decrease value of 0.001 the loss is 0.001 * 50 = 0.05
        /// per second, so a full bar empties in about 20 seconds whatever the frame rate.
        /// </summary>
        private const float TIME_MULTIPLIER = 50;

        private GameObject _staffContainer;
        private GameObject _activeDessert;
        private GameObject _activeCoffee;

        private GameObject _patienceBar;
        private GameObject _parent;
        private GameObject _coinPos;
        private GameObject _charClient;
        private GameObject _trashObject;
        private GameObject _foodPlaceHolder;
        private GameObject _chairObject;
        private GameObject _helperCloud;

        private List<GameObject> _assortmentDessert;
        private List<GameObject> _assortmentCoffee;

        private SpriteRenderer _progressLine;

        /// <summary>
        /// Used in LaunchClient to index both the dessert list and the coffee list, so each list
        /// needs enough children to cover every value it can return.
        /// </summary>
        private RangeI _randOrderActive;
        private RangeI _randOrderChoice;

        private Tween _tweenCallback;

        private Vector2 _startClientPos;

        private FeedingClientsSpawner _spawner;

        private float _patienceAmount = 0;
        private float _patienceDecValue = 0;
        private float _startLocalScaleX = 0;
        private float _time = 0;

        /// <summary>
        /// Set when the client accepts a wrong item of the right kind. A second wrong item after
        /// that is thrown away, and the flag also picks the sound played on success.
        /// </summary>
        private bool _mismatchOfOne = false;
        private bool _dessertIsGone = false;
        private bool _coffeeIsGone = false;
        /// <summary>
        /// Once set, ResultOfChoice skips the coin payout for every item that follows in this
        /// visit.
        /// </summary>
        private bool _doNotCharge = false;
        /// <summary>
        /// Turned on after the order cloud appears and turned off when patience hits zero, so the
        /// failure branch in CharacterUpdate runs only once.
        /// </summary>
        private bool _decreaseStart = false;
        /// <summary>
        /// Set by an exact match so that the next payout gives 2 coins instead of 1; it is cleared
        /// inside the delayed payout.
        /// </summary>
        private bool _fullPayment = false;
        private bool _coffeeIsActive = false;

        /// <summary>
        /// Counts calls to CheckGivenProduct5Plus. It is reset only in InitClientsAssortment and
        /// not in Release.
        /// </summary>
        private int _processedOrders = 0;

        public bool clientIsActive { get; set; }
        public bool decreaseOff { get; set; }
        public bool servicedFailed { get; set; }
        public GameObject activeCoffee { get { return _activeCoffee; } }
        public GameObject activeDessert { get { return _activeDessert; } }
        public Vector2 startClientPos { get; set; }
        public GameObject clientSalver { get; set; }
        public GameObject charClient { get { return _charClient; } }
        public string chairName { get { return _chairObject.name; } set { {} } }
        public float patienceAmount { get { return _patienceAmount; } }
        public AnimalActivityState animalState { get; set; }

        /// <summary>
        /// Fills both lists from the container children in hierarchy order, so the indexes chosen
        /// in LaunchClient refer to that order.
        /// </summary>
        private void InitClientsAssortment()
        {
            Transform dessertContainer = _staffContainer.transform.Find("dessert_container");
            Transform coffeeContainer = _staffContainer.transform.Find("coffee_container");

            _processedOrders = 0;

            _assortmentDessert = new List<GameObject>();

            foreach(Transform child in dessertContainer)
            {
                _assortmentDessert.Add(child.gameObject);
            }

            _assortmentCoffee = new List<GameObject>();

            foreach(Transform child in coffeeContainer)
            {
                _assortmentCoffee.Add(child.gameObject);
            }
        }

        private void DecreasePatience()
        {
            // The clamp holds the value at exactly 0, which is the point where the "> 0" check in
            // CharacterUpdate switches to the failure branch.
            _patienceAmount = Mathf.Clamp(_patienceAmount - _patienceDecValue * Time.deltaTime * TIME_MULTIPLIER, 0, MAX_PATIENCE);
        }

        private void UpdatePatience()
        {
            // Because CharacterUpdate calls this before DecreasePatience, the bar shows the
            // previous frame's value.
            _progressLine.transform.localScale = new Vector2(_patienceAmount, _progressLine.transform.localScale.y);
        }

        /// <summary>
        /// Only the right chair gets mirrored here; the left chair keeps the holder's current
        /// facing.
        /// </summary>
        private void SetOrientationsBeforeWalk()
        {
            if(_chairObject.name == "client_chair_right")
            {
                FlipObject(_charClient.transform.parent);
            }
        }
        #region Serviced client's nuances
        /// <summary>
        /// Sets final set of objects after character's act
        /// </summary>
        private void CharServedFinished(Vector2 posToJump)
        {
            // The controller state is restored before the hop so the next client and the counter
            // view can proceed while this one leaves.
            ClientsFeedingController.Instance.hasNextClient = false;

            ClientsFeedingController.Instance.ChangePerspectiveBack();
            ClientsFeedingController.Instance.SalverChangeLayerName(clientSalver, "Foreground");

            // After 0.3 s the client hops to posToJump over 0.15 s, turns to face the exit and
            // walks there over 3.5 s; the served-client count drops as the walk begins.
            transform.DOMove(posToJump, 0.15f).SetEase(Ease.Linear).SetDelay(0.3f).OnComplete
                (
                () =>
                {
                    FlipObject(_charClient.transform.parent);
                    _charClient.GetComponent<Animator>().SetTrigger("Char_move_to_target");

                    _spawner.countServedClients --;

                    transform.DOMove(GetPosToLeaveChar(), 3.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        // clientIsActive is cleared before the release event, so listeners already
                        // see the client as inactive.
                        clientIsActive = false;
                        OnReleseClient?.Invoke(this, _startLocalScaleX, _startClientPos);
                    });
                }
                );
        }

        /// <summary>
        /// Plays the trigger, then waits for the length returned for the matching sit clip (sad or
        /// joy) before running callBack, so the next step starts when the reaction animation ends.
        /// </summary>
        private void CharJoyAfterConsumption(string trigger, Action callBack)
        {
            var childName = trigger == "Char_idle_sad" ? "sit_on_chair_sad" : "sit_on_chair_joy";
            _charClient.GetComponent<Animator>().SetTrigger(trigger);
            _time = _charClient.GetComponent<Animator>().GetCurrentClipLength(childName);

            DOVirtual.DelayedCall(_time, () =>
            {
                callBack?.Invoke();
            });
        }
        
        /// <summary>
        /// Reached only from CharConsumesProduct once both the dessert and the coffee have been
        /// consumed.
        /// </summary>
        private void ServedCharSuccessfully()
        {
            if(!_mismatchOfOne)
            {
                AudioPlayer.Instance.Play("hp-24");
            }else
            {
                AudioPlayer.Instance.Play("hp-25");
            }

            HideIndicators(true);

            // Reset food's icon on salver
            ClientsFeedingController.Instance.ResetSalver(clientSalver);

            // The jump target is taken from the seated position now, before the joy animation
            // plays.
            var posToJump = SetCharJumpPos();
            var charSounds = new string[2]{"Smex 1", "smex 2"};
            // Unity's integer Random.Range excludes the upper bound, so this gives 0 or 1, a valid
            // index into the two-element array.
            var rand = UnityEngine.Random.Range(0, 2);

            AudioPlayer.Instance.Play(charSounds[rand]);

            CharJoyAfterConsumption("Char_idle_joy", () =>
            {
                CharServedFinished(posToJump);
            });
        }
        #endregion

        /// <summary>
        /// Pops the child at index choice (0 for an exact match, 1 for a substitute) from zero
        /// scale to 1.05 over 0.7 s. It then queues the payout unless _doNotCharge is set, hides
        /// the child and the order, and runs callBack straight away while the payout waits another
        /// 0.5 s.
        /// </summary>
        private void ResultOfChoice(GameObject activeOrder, int choice, Action callBack)
        {
            activeOrder.transform.GetChild(choice).localScale = Vector2.zero;
            activeOrder.transform.GetChild(choice).gameObject.SetActive(true);

            activeOrder.transform.GetChild(choice).DOScale(1.05f, 0.7f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                if (!_doNotCharge)
                {
                    DOVirtual.DelayedCall(0.5f, () =>
                    {
                        // Example: an exact dessert sets _fullPayment, so 2 coins are added here;
                        // a substitute leaves it false and 1 coin is added.
                        var coinCount = _fullPayment.Equals(true) ? 2 : 1;
                        ClientsFeedingController.Instance.rewardForSceneCount += coinCount;

                        var chairParent = _chairObject.transform.parent.parent;
                        // The coins land 0.75 to the right of and 0.25 above the chair's
                        // grandparent.
                        var endPos = new Vector2(chairParent.position.x + 0.75f, chairParent.position.y + 0.25f);

                        // Money throws in player's wallet
                        MoneyController.Instance.PutCoinOnTable(new Vector2(0.74f, 0.10f), endPos, coinCount, _chairObject.transform.parent.parent, 0.1f, "Foreground", 15000);

                        //Destroyable tween to destoy all tweens when reload scene
                        ClientsFeedingController.Instance.destroyableTweens.Push
                        (
                            DOVirtual.DelayedCall(3.5f, () =>
                            {
                                MoneyController.Instance.TakeAllCoins();
                            }, false)
                        );

                        // Cleared here so a later substitute item pays only 1 coin.
                        _fullPayment = false;
                    });
                }
                // The icon is hidden as soon as the pop ends, even though the coin payout is still
                // pending.
                activeOrder.transform.GetChild(choice).gameObject.SetActive(false);
                activeOrder.SetActive(false);

                callBack?.Invoke();
            });
        }
        
        /// <summary>
        /// Plays the eating or drinking loop, then checks whether both items are gone. Example: a
        /// dessert served first sets only _dessertIsGone, so nothing more happens; once the coffee
        /// is served too, the success sequence starts.
        /// </summary>
        private void CharConsumesProduct(string trigger)
        {
            AudioPlayer.Instance.Play("Klient est");

            var childName = trigger == "Char_idle_eating" ? "eating_idle" : "drinking_idle";
            _charClient.GetComponent<Animator>().SetTrigger(trigger);

            _time = _charClient.GetComponent<Animator>().GetCurrentClipLength(childName);

            DOVirtual.DelayedCall(_time, () =>
            {
                if(_dessertIsGone && _coffeeIsGone)
                {
                    ServedCharSuccessfully();
                }
            });
        }

        /// <summary>
        /// Ends the visit without a reward: the wrong item is shown in the hand and the throw clip
        /// plays. After the clip, the sprite is copied onto the trash object's third child and the
        /// side-specific trash animation runs before the client leaves.
        /// </summary>
        private void CharThrowsProductAway(Sprite sprite)
        {
            _foodPlaceHolder.GetComponent<SpriteRenderer>().sprite = sprite;

            _charClient.GetComponent<Animator>().SetTrigger("Char_throw_product");
            _time = _charClient.GetComponent<Animator>().GetCurrentClipLength("throw_order");

            ClientsFeedingController.Instance.ResetSalver(clientSalver);

            AudioPlayer.Instance.Play("hp-26");
            DOVirtual.DelayedCall(_time, () =>
            {
                _trashObject.transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = sprite;

                var childName = _chairObject.name == "client_chair_left" ?  "Left_throw" : "Right_throw";

                _trashObject.GetComponent<Animator>().SetTrigger(childName);

                HideIndicators(true);

                var posToJump = SetCharJumpPos();
                CharServedFinished(posToJump);
            });
        }

        /// <summary>
        /// callBack fires 0.5 s before the take clip ends, so the order icon reacts while the hand
        /// is still moving.
        /// </summary>
        private void CharTakeDessert(GameObject activeOrder, Sprite sprite, int indicator, Action callBack)
        {
            _foodPlaceHolder.GetComponent<SpriteRenderer>().sprite = sprite;
            _charClient.GetComponent<Animator>().SetTrigger("Char_take_dessert");

            _time = _charClient.GetComponent<Animator>().GetCurrentClipLength("take_dessert");

            DOVirtual.DelayedCall(_time - 0.5f, () =>
            {
                OnConsumedProduct?.Invoke(clientSalver, "dessert");
                ResultOfChoice(activeOrder, indicator, callBack);
            });
        }

        /// <summary>
        /// Same timing as CharTakeDessert, but it uses the coffee trigger, the "take_coffee_test"
        /// clip and the "coffee" event argument.
        /// </summary>
        private void CharTakeCoffee(GameObject activeOrder, Sprite sprite, int indicator, Action callBack)
        {
            _foodPlaceHolder.GetComponent<SpriteRenderer>().sprite = sprite;
            _charClient.GetComponent<Animator>().SetTrigger("Char_take_coffee");

            _time = _charClient.GetComponent<Animator>().GetCurrentClipLength("take_coffee_test");

            DOVirtual.DelayedCall(_time - 0.5f, () =>
            {
                OnConsumedProduct?.Invoke(clientSalver, "coffee");
                ResultOfChoice(activeOrder, indicator, callBack);
            });
        }
        #region Before Walk to Chair
        /// <summary>
        /// Sets the facing for the chair: afterwards the right chair has a positive x scale and the
        /// left chair a negative one. Mathf.Sign returns 1 for 0, so a zero scale counts as
        /// positive.
        /// </summary>
        private void ChangeDirectionBefore(Transform objTransf)
        {
            var currScale = objTransf.localScale;

            if(Mathf.Sign(currScale.x) < 0)
            {
                if(_chairObject.name.Equals("client_chair_right"))
                {
                    FlipObject(objTransf);
                }
            }else if(Mathf.Sign(currScale.x) > 0)
            {
                if (_chairObject.name.Equals("client_chair_left"))
                {
                    FlipObject(objTransf);
                }
            }
        }

        /// <summary>
        /// Mirrors by negating only the x scale, so calling it twice restores the original facing.
        /// </summary>
        private void FlipObject(Transform flipTransf)
        {
            var currScale = flipTransf.localScale;

            currScale.x *= -1;

            flipTransf.localScale = currScale;
        }

        private Vector3 GetPosToLeaveChar()
        {
            var result = new Vector3();

            // A chair name other than the two known ones falls through and returns the zero
            // vector.
            switch (_chairObject.name)
            {
                case "client_chair_right":
                    result = CafeSettings.clientLeavePos[0];
                    break;
                case "client_chair_left":
                    result = CafeSettings.clientLeavePos[1];
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Grows both axes by scale while keeping the sign of x. Example: (-2, 2) with 0.3 gives
        /// (-2.3, 2.3), and (2, 2) gives (2.3, 2.3). The y axis always gets +scale.
        /// </summary>
        private Vector2 GetScaleBySign(Vector2 localScale, float scale)
        {
            Vector2 result;
            if(Mathf.Sign(localScale.x) < 0)
            {
                result = new Vector2(localScale.x - scale, localScale.y + scale);
            }else
            {
                result = new Vector2(localScale.x + scale, localScale.y + scale);
            }

            return result;
        }
        #endregion
        #region JumpOrder

        private Vector2 SetCharJumpPos()
        {
            var result = new Vector2();

            // From the seated position, the right chair jumps 0.45 left, any other chair 0.45
            // right, and both jump 0.95 down.
            if(_chairObject.name == "client_chair_right")
            {
                result.x = transform.position.x - 0.45f;
            }else
            {
                result.x = transform.position.x + 0.45f;
            }

            result.y = transform.position.y - 0.95f;

            return result;
        }
        #endregion
        #region Moving Stages

        private Vector2 GetPosToMove()
        {
            // Only the exact name "client_chair_left" uses index 0; any other name uses index 1.
            return _chairObject.name == "client_chair_left" ? CafeSettings.targetPosChair[0] : CafeSettings.targetPosChair[1];
        }
        #endregion
        #region Realize Methods
        /// <summary>
        /// Caches children by fixed hierarchy paths, captures the start position and x scale used
        /// for release, and builds the assortment. It must run before LaunchClient and the movement
        /// methods, which all use these references; each call adds another OnReachedChair
        /// subscription.
        /// </summary>
        public void InitClient(GameObject trash)
        {
            _staffContainer = transform.Find("helper_cloud/cloud_wish_char/cloud_base/staff_сontainer").gameObject;
            _helperCloud = transform.Find("helper_cloud/cloud_wish_char").gameObject;

            _foodPlaceHolder = transform.Find("character/Telo/Ruka_2/2324_10").gameObject;
            _patienceBar = transform.Find("patience_bar").gameObject;
            _coinPos = transform.Find("coin_pos").gameObject;

            _trashObject = trash;

            _parent = transform.parent.gameObject;
            _charClient = transform.GetChild(0).gameObject;

            _startClientPos = transform.position;
            _startLocalScaleX = transform.localScale.x;

            animalState = AnimalActivityState.NONE;

            _helperCloud.transform.parent.gameObject.SetActive(true);

            OnReachedChair += ClientsFeedingController.Instance.OrderConsumption;

            // The bar's third child is the stretching line; Release resets the scale of this same
            // child.
            _progressLine = _patienceBar.transform.GetChild(2).GetComponent<SpriteRenderer>();

            _randOrderActive = new RangeI(0, 7);
            _randOrderChoice = new RangeI(0, 1);

            _patienceAmount = MAX_PATIENCE;
            InitClientsAssortment();

            _spawner = transform.parent.GetComponent<FeedingClientsSpawner>();
        }

        public void LaunchClient(GameObject chairObject, float decreaseValue)
        {
            _chairObject = chairObject;
            _patienceDecValue = decreaseValue;

            // The same random range picks both items, so the dessert and coffee indexes are chosen
            // independently.
            _activeDessert = _assortmentDessert[_randOrderActive.GetRandom()];
            _activeCoffee = _assortmentCoffee[_randOrderActive.GetRandom()];

            _activeDessert.SetActive(true);
            _activeCoffee.SetActive(true);
        }

        /// <summary>
        /// Walks in three chained 1.5 s legs: to a fixed point, to a chair-specific midpoint while
        /// growing, and then to the counter point. _tweenCallback always holds the current leg so
        /// KillTween can stop the chain; the laughing sounds of a previous client are stopped
        /// first.
        /// </summary>
        public void MoveCharToTable()
        {
            AudioPlayer.Instance.Stop("Smex 1");
            AudioPlayer.Instance.Stop("smex 2");

            var clientHolder = _charClient.transform.parent;
            _charClient.GetComponent<Animator>().SetTrigger("Char_move_to_target");

            _tweenCallback = transform.DOMove(new Vector2(0.15f, 2.41f), 1.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                ChangeDirectionBefore(clientHolder);

                var midPos = (Vector2)(_chairObject.name.Equals("client_chair_left") ? CafeSettings.middleTargetPos[0] : CafeSettings.middleTargetPos[1]);

                // While the client passes in front of the chair, its sorting order rises and the
                // chair sprite is set to 40. The next leg lowers both so the client ends up
                // behind.
                _charClient.transform.ChangeOrderRecursively(15);
                _chairObject.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 40;

                clientHolder.DOScale(GetScaleBySign(clientHolder.localScale, 0.3f), 1.5f);

                _tweenCallback = clientHolder.DOMove(midPos, 1.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    FlipObject(clientHolder);
                    _charClient.transform.ChangeOrderRecursively(-30);
                    _chairObject.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = -15;

                    clientHolder.DOScale(GetScaleBySign(clientHolder.localScale, 0.3f), 1.5f);

                    _tweenCallback = clientHolder.transform.DOMove(new Vector2(-0.09f, -2.75f), 1.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        // Activate and get a "clientSalver"
                        ClientsFeedingController.Instance.salver.SetActive(true);
                        clientSalver = ClientsFeedingController.Instance.salver;

                        _charClient.GetComponent<Animator>().SetTrigger("Char_idle");

                        // View/Take "Salver" and set it to character's hands
                        clientHolder.parent = ClientsFeedingController.Instance.clientHolder.transform;
                        clientHolder.localPosition = Vector2.left * 0.63f;

                        // Make orders icons active
                        ClientsFeedingController.Instance.SetActiveOrdersIcons(CafeSettings.dessertOrdersPos, "dessert_menu_list", _activeDessert.name);
                        ClientsFeedingController.Instance.SetActiveOrdersIcons(CafeSettings.coffeeOrdersPos, "coffee_menu_list", _activeCoffee.name);

                        // The perspective change is skipped once the controller reports the end of
                        // the level.
                        if (!ClientsFeedingController.Instance.isEndOflevel)
                        {
                            ClientsFeedingController.Instance.ChangePerspective();
                        }

                        // After 1.2 s the order cloud shows, the client becomes active and
                        // patience starts draining. The bar reappears by restoring the scale that
                        // HideIndicators set to zero.
                        DOVirtual.DelayedCall(1.2f, () =>
                        {
                            _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_show");

                            clientIsActive = true;
                            _decreaseStart = true;

                            _patienceBar.transform.localScale = new Vector2(0.18f, 0.22f);
                        });
                    });
                });
            });
        }
        /// <summary>
        /// Waits for the cloud-hide clip, faces the chair, then scales the root to a fixed size and
        /// moves it over 1.5 s. The sorting order rises at 0.9 s, partway through the walk. On
        /// arrival it snaps to the sit position and raises OnReachedChair.
        /// </summary>
        public void MoveCharToChair()
        {
            _time = _helperCloud.GetComponent<Animator>().GetCurrentClipLength("cloud_hide");

            DOVirtual.DelayedCall(_time, () =>
            {
                ChangeDirectionBefore(_charClient.transform.parent);

                _charClient.GetComponent<Animator>().SetTrigger("Char_move_to_target");

                transform.DOScale(new Vector2(-2.31f, 4.51f), 1.5f);

                DOVirtual.DelayedCall(0.9f, () =>
                {
                    _charClient.transform.ChangeOrderRecursively(30);
                });

                transform.DOMove(GetPosToMove(), 1.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    FlipObject(_charClient.transform.parent);

                    // clientSitPos lists the right chair first, while targetPosChair in
                    // GetPosToMove lists the left chair first.
                    var endPos = _chairObject.name == "client_chair_right" ? CafeSettings.clientSitPos[0] : CafeSettings.clientSitPos[1];

                    transform.position = endPos;

                    _charClient.GetComponent<Animator>().SetTrigger("Char_idle_sit");
                    _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_show");
                    OnReachedChair?.Invoke(this);
                });
            });
        }

        /// <summary>
        /// Grades one served item. An exact name match is taken as the dessert or the coffee for
        /// double pay. A wrong item whose name contains "dessert" is treated as a dessert, and
        /// anything else as a coffee. The first such substitute is eaten or drunk; a later one sets
        /// _doNotCharge and is thrown away. Example: dessert C replaces ordered dessert A, then a
        /// wrong coffee comes; the coffee branch finds _mismatchOfOne set and throws it.
        /// </summary>
        public void CheckGivenProduct5Plus(string givenProduct, Sprite sprite)
        {
            AudioPlayer.Instance.Play("galochka");
            _processedOrders++;

            if(givenProduct.Equals(_activeDessert.name))
            {
                _dessertIsGone = true;
                _fullPayment = true;
                CharTakeDessert(_activeDessert, sprite, 0, () =>
                {    
                    CharConsumesProduct("Char_idle_eating");
                });
            }else if(givenProduct.Equals(_activeCoffee.name))
            {
                _coffeeIsGone = true;
                _fullPayment = true;

                CharTakeCoffee(_activeCoffee, sprite, 0, () =>
                {
                    CharConsumesProduct("Char_idle_drinking");
                });
            }
            else if(givenProduct.Contains("dessert"))
            {
                if(!_dessertIsGone && !_mismatchOfOne)
                {
                    _dessertIsGone = true;
                    CharTakeDessert(_activeDessert, sprite, 1, () =>
                    {
                        CharConsumesProduct("Char_idle_eating");
                    });

                    _mismatchOfOne = true;
                }
                else
                {
                    _doNotCharge = true;

                    // Animates on whichever order icon is still pending: the coffee if it has not
                    // been served, otherwise the dessert.
                    var lastActiveOrder = !_coffeeIsGone ? _activeCoffee : _activeDessert;

                    CharTakeDessert(lastActiveOrder, sprite, 1, () =>
                    {
                        CharThrowsProductAway(sprite);
                    });
                }
                
            }else
            {
                if (!_coffeeIsGone && !_mismatchOfOne)
                {
                    _coffeeIsGone = true;
                    CharTakeCoffee(_activeCoffee, sprite, 1, () =>
                    {
                        CharConsumesProduct("Char_idle_drinking");
                    });

                    _mismatchOfOne = true;
                }else
                {
                    _doNotCharge = true;
                    // This mirrors the dessert branch: the dessert icon is used if the dessert is
                    // still pending, otherwise the coffee icon.
                    var lastActiveOrder = !_dessertIsGone ? _activeDessert : _activeCoffee;

                    CharTakeCoffee(lastActiveOrder, sprite, 1, () =>
                    {
                        CharThrowsProductAway(sprite);
                    });
                }
            }
        }

        /// <summary>
        /// Setting the bar scale to zero hides it; passing true also hides the two order objects
        /// chosen in LaunchClient.
        /// </summary>
        public void HideIndicators(bool offActiveOrders)
        {
            _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_hide");
            _patienceBar.transform.localScale = Vector2.zero;

            if (offActiveOrders)
            {
                _activeDessert.SetActive(false);
                _activeCoffee.SetActive(false);
            }
        }

        /// <summary>
        /// Must be called every frame by the owner. It does nothing until the order cloud has
        /// appeared, and nothing while decreaseOff is true.
        /// </summary>
        public void CharacterUpdate()
        {
            if(_decreaseStart && !decreaseOff)
            {
                if (_patienceAmount > 0)
                {
                    UpdatePatience();
                    DecreasePatience();
                }
                else
                {
                    _decreaseStart = false;

                    // Decrements the served-client count, as the success path does in
                    // CharServedFinished.
                    _spawner.countServedClients--;

                    ClientsFeedingController.Instance.ResetAllChosenProduct();
                    ClientsFeedingController.Instance.hasNextClient = false;

                    HideIndicators(true);

                    _charClient.GetComponent<Animator>().SetTrigger("Char_idle_sad");
                    AudioPlayer.Instance.Play("hp-27");
                    servicedFailed = true;

                    // The machine and perspective are reset 0.5 s later, while the sad animation
                    // plays.
                    DOVirtual.DelayedCall(0.5f, () =>
                    {
                        ClientsFeedingController.Instance.MoveMachineToStartPos();
                        ClientsFeedingController.Instance.ChangePerspectiveBack();
                    });

                    _time = _charClient.GetComponent<Animator>().GetCurrentClipLength("sad");

                    DOVirtual.DelayedCall(_time, () =>
                    {
                        // if player doesn take a dessert/coffee
                        if (_chairObject.name == "client_chair_left")
                        {
                            FlipObject(_charClient.transform.parent);
                        }

                        transform.DOMove(GetPosToLeaveChar(), 3.2f).SetEase(Ease.Linear).OnComplete(() =>
                        {
                            clientIsActive = false;
                            OnReleseClient?.Invoke(this, _startLocalScaleX, _startClientPos);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Stops only the leg stored in _tweenCallback, which only MoveCharToTable sets.
        /// Kill(false) skips the completion callback, so the later legs of that chain never start.
        /// </summary>
        public void KillTween()
        {
            if(_tweenCallback != null && _tweenCallback.IsActive() && _tweenCallback.IsPlaying())
            {
                _tweenCallback.Kill(false);
            }
        }

        /// <summary>
        /// Clears the per-visit flags and the two events, and refills patience to 1, which equals
        /// MAX_PATIENCE. It leaves the OnReachedChair subscription, _processedOrders, _fullPayment
        /// and servicedFailed unchanged.
        /// </summary>
        public void Release()
        {
            _dessertIsGone = false;
            _coffeeIsGone = false;
            _mismatchOfOne = false;
            _doNotCharge = false;

            OnConsumedProduct = null;
            OnReleseClient = null;
            decreaseOff = false;

            _patienceBar.transform.GetChild(2).localScale = Vector2.one;
            _patienceAmount = 1;
        }

        /// <summary>
        /// Virtual so derived clients can change how pool activation shows or hides them.
        /// </summary>
        public virtual void SetActiveObject(bool activeState)
        {
            gameObject.SetActive(activeState);
        }
        #endregion
    }
}
