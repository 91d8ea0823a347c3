/*
 * Runs one cafe customer who wants two things from a cloud: InitClient resolves child objects and
 * must run before LaunchClient, which picks two random things into the cloud, and MoveCharToTable
 * walks the client in and starts the patience countdown. CharacterUpdate drains patience each
 * call; CheckGivenThing matches a dropped thing by sprite name and hands it to ResultOfChoice,
 * which pays a coin and, on the second match, sends the client away. ClientServedFinished plays
 * the exit, raises OnReleseClient and either pans the camera and spawns the next client or ends
 * the game. Game flow is shared through the CafeFindController singleton's state and counters, and
 * Release resets the instance for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using VelbeLia.Controllers;
using VelbeLia.Settings;
using Extensions;
using VelbeLia.Spawners;
using VelbeLia.Tutorials;
using UnityEngine;
using OBTAVEL_Tutorials;

namespace VelbeLia.Objects
{
    /// <summary>
    /// Per-client state lives in this instance and is cleared by Release, so one object can serve
    /// several clients in turn.
    /// </summary>
    public class AnimalCafeFindBehavior : MonoBehaviour, IPoolElement
    {
        #region Constants

        /// <summary>
        /// Patience runs from this value down to 0, and the progress line's x scale shows it
        /// directly.
        /// </summary>
        const float MAX_PATIENCE = 1f;
        /// <summary>
        /// Scales the drain, so patience falls by decreaseValue * 50 each second; with 0.01 a full
        /// bar empties in 2 seconds.
        /// </summary>
        const float TIME_MULTIPLIER = 50;

        #endregion

        /// <summary>
        /// While true, CharacterUpdate stops draining patience; CheckGivenThing sets it on the
        /// second match so the client cannot time out during the reward animation.
        /// </summary>
        public bool decreaseOff { get; set; }
        /// <summary>
        /// Becomes true 1.5 seconds after the client reaches the table and false once it has walked
        /// out.
        /// </summary>
        public bool clientIsActive { get; set; }
        public float patienceAmount { get { return _patienceAmount; } }

        /// <summary>
        /// Looks the Animator up on every read instead of caching it.
        /// </summary>
        public Animator cloudAnimator
        {
            get
            {
                return _helperCloud.GetComponent<Animator>();
            }
        }

        //Container for main staff
        GameObject _staffContainer;
        //Helper cloud with things
        GameObject _helperCloud;
        //Character client
        GameObject _charClient;
        //Patience bar
        GameObject _patienceBar;
        //Hiden lost things
        GameObject _usedThings;
        //Active lost thing
        GameObject _activeLostThing;
        //Given thing
        GameObject _givenThing;
        //Thing which choise for cloud
        GameObject _thingForCloud;
        //All game lost things holder
        GameObject _lostThingsHolder;
        //Coins target position
        Vector2 _targetCoinsPos;
        //Dynamic tween
        Tween _tweenCallback;
        //Random range for lost things
        private Extensions.RangeI _randLostActive;
        //Progress line
        SpriteRenderer _progressLine;
        //Start scales for things
        List<Vector2> _startScaleThings;
        //Things in client cloud
        List<GameObject> _thingsCloudContainer;
        //All things scale
        Dictionary<string, Vector2> _givenThingList;
        //spawner component
        CafeFindClientsSpawner _spawner;
        //Swipe off
        bool _swipeOff;
        //Target reached
        bool _targetReached;
        //Start
        bool _decreaseStart;
        //Global check time
        float _time;
        //Decrese patience amount
        float _patienceDecValue;
        //Impatience
        float _patienceAmount;
        //Cout active things
        int _countActiveThings;


        /// <summary>
        /// Frame-rate independent because of Time.deltaTime; the clamp keeps the value in 0..1, so
        /// CharacterUpdate's "&gt; 0" test is reached exactly when the bar is spent.
        /// </summary>
        void DecreasePatience()
        {
            // Please Use Time.deltaTime, fps is not stable
            _patienceAmount = Mathf.Clamp(_patienceAmount - _patienceDecValue * Time.deltaTime * TIME_MULTIPLIER, 0, MAX_PATIENCE);
        }

        void UpdatePatience()
        {
            // Only x changes, so the bar shrinks horizontally; it runs before DecreasePatience in
            // CharacterUpdate and so shows the value from the previous call.
            _progressLine.transform.localScale = new Vector2(_patienceAmount, _progressLine.transform.localScale.y);
        }

        /// <summary>
        /// Picks things for the cloud from _thingForCloud's children and reparents them under the
        /// cloud's lost_things holder, which is the same object as _lostThingsHolder.
        /// </summary>
        void InitClientsLostThings()
        {

            var clientCloud = _staffContainer.transform.Find("lost_things");

            // The lists are created once and reused; Release clears them rather than replacing
            // them.
            if (_thingsCloudContainer == null)
            {
                _startScaleThings = new List<Vector2>();
                _thingsCloudContainer = new List<GameObject>();
            }

            // Exactly two things are taken, matching the two slots in CafeSettings.lostThingsPos
            // and the count of 2 that finishes a client.
            for (var i = 0; i < 2; i++)
            {

                var randI = _randLostActive.GetRandom();

                _thingsCloudContainer.Add(_thingForCloud.transform.GetChild(randI).gameObject);
                // Each scale is stored at the same index as its object, so _startScaleThings stays
                // parallel to _thingsCloudContainer; DeactivationLostThing relies on that.
                _startScaleThings.Add(_thingForCloud.transform.GetChild(randI).localScale);

            }

            foreach (var childItem in _thingsCloudContainer)
            {

                childItem.transform.parent = clientCloud;

            }

            _thingsCloudContainer.ElementAt(0).transform.localPosition = CafeSettings.lostThingsPos[0];
            _thingsCloudContainer.ElementAt(1).transform.localPosition = CafeSettings.lostThingsPos[1];

        }

        /// <summary>
        /// Negating x mirrors the character; it is applied on walk-out and again in Release, so two
        /// calls restore the original facing.
        /// </summary>
        void FlipObject(Transform flipTransf)
        {
            var scaleTemp = flipTransf.localScale;
            scaleTemp.x *= -1;
            flipTransf.localScale = scaleTemp;
        }

        /// <summary>
        /// Matches direct children by sprite name, not object name, and returns the first match or
        /// null. Each child is expected to carry a SpriteRenderer with a sprite.
        /// </summary>
        GameObject FindThingInHolder(string thingName, GameObject holder)
        {

            GameObject activeThing = null;

            foreach (Transform thingItem in holder.transform)
            {

                var sprite = thingItem.GetComponent<SpriteRenderer>().sprite;

                if (sprite.name.Equals(thingName))
                {

                    activeThing = thingItem.gameObject;


                    return activeThing;
                }

            }


            return activeThing;

        }

        /// <summary>
        /// activeOrder is the matched thing in this client's cloud. Its first child, the particle,
        /// pops from zero to its own scale over 0.7 seconds, and the rest of the reward runs only
        /// after that tween completes.
        /// </summary>
        void ResultOfChoice(GameObject activeOrder)
        {

            float tempScaleX = activeOrder.transform.GetChild(0).localScale.x;
            float tempScaleY = activeOrder.transform.GetChild(0).localScale.y;

            //Set particle scale to 0
            activeOrder.transform.GetChild(0).localScale = Vector2.zero;

            //Activate particle object
            activeOrder.transform.GetChild(0).gameObject.SetActive(true);

            activeOrder.transform.GetChild(0).DOScale(new Vector2(tempScaleX, tempScaleY), 0.7f).SetEase(Ease.OutBounce).OnComplete(() =>
            {

                Vector2 givenScale;

                // Sprites listed in _givenThingList get their own in-hand scale; any other sprite
                // keeps the given thing's current scale, which is 0.7 after Release.
                var foundScale = _givenThingList.TryGetValue(activeOrder.GetComponent<SpriteRenderer>().sprite.name, out givenScale);

                if (foundScale)
                {
                    _givenThing.transform.localScale = new Vector2(givenScale.x, givenScale.y);
                }


                _givenThing.GetComponent<SpriteRenderer>().sprite = activeOrder.GetComponent<SpriteRenderer>().sprite;

                PlayRandomVoice(new string[] { "hp-44", "hp-45", "hp-46" });

                activeOrder.transform.GetChild(0).gameObject.SetActive(false);

                activeOrder.SetActive(false);

                //Increse current activ scene
                CafeFindController.Instance.rewardForSceneCount++;

                // Each matched thing adds one; at 2 the client is done, so the first match takes
                // the first branch below and the second the else branch.
                _countActiveThings++;

                //Statistic
                if (_countActiveThings.Equals(2))
                {
                    _spawner.countServedClients++;
                }

                //Coin
                MoneyController.Instance.PutCoinOnTable(new Vector2(6.05f, -0.45f), _targetCoinsPos, 1, null, 0.1f);

                // After the first match the served thing leaves the cloud, so index 0 now holds
                // the remaining wanted thing and the tutorial points at it.
                if (!_countActiveThings.Equals(2))
                {
                    //Find used thing container
                    foreach (var item in _thingsCloudContainer)
                    {

                        // Compares sprite names because activeOrder came from a sprite-name
                        // lookup; the matching cloud item is then removed by its object name.
                        if (item.GetComponent<SpriteRenderer>().sprite.name.Equals(activeOrder.GetComponent<SpriteRenderer>().sprite.name))
                        {

                            DeactivationLostThing(item);

                            break;

                        }

                    }

                    //Show tutorial
                    ShowLostThingTutorial(0);

                    _spawner.activeClient.decreaseOff = false;

                    CafeFindController.Instance.currStateCafeFind = AnimalCafeFindState.STATE_MOVE_THING_TO_CLIENT;
                }
                //End of client
                else
                {

                    CafeFindController.Instance.hasNextClient = false;

                    CafeFindController.Instance.currStateCafeFind = AnimalCafeFindState.NONE;

                    //Release the patience bar
                    _patienceBar.transform.localScale = Vector2.zero;
                    _patienceBar.transform.localPosition = Vector2.zero;

                    var sounds = new[] { "Smex 1", "smex 2" };

                    // Random.Range with int bounds excludes the upper bound, so index is 0 or 1,
                    // one of the two sounds.
                    var index = UnityEngine.Random.Range(0, 2);

                    AudioPlayer.Instance.Play(sounds[index], 0, 1, false);

                    //Play current client animations and sounds!
                    ClientServedFinished("Char_joy");

                }

            });

        }

        void PlayRandomVoice(string[] randVoice)
        {
            // The integer range excludes randVoice.Length, so any element can be chosen and the
            // index stays in bounds.
            AudioPlayer.Instance.Play(randVoice[UnityEngine.Random.Range(0, randVoice.Length)], 0, 1, false);
        }

        /// <summary>
        /// Returns one cloud thing to _usedThings, restores its recorded scale, hides it and
        /// removes it from both parallel lists at the same index.
        /// </summary>
        void DeactivationLostThing(GameObject lostThing)
        {

            foreach (var item in _thingsCloudContainer)
            {

                if (lostThing.name.Equals(item.name))
                {

                    item.transform.parent = _usedThings.transform;
                    item.transform.localPosition = Vector2.zero;

                    // The index is read before either list changes; the scale entry and the object
                    // are then removed at that same position, so later entries still line up.
                    var indexScale = _thingsCloudContainer.IndexOf(item);
                    var storedScale = new Vector2(_startScaleThings[indexScale].x, _startScaleThings[indexScale].y);

     

                    _thingsCloudContainer[indexScale].transform.localScale = storedScale;
                    _startScaleThings.RemoveAt(indexScale);

                    item.SetActive(false);
                    _thingsCloudContainer.Remove(item);
                    // The list has just been modified, so the loop has to stop here; iterating
                    // further would throw an InvalidOperationException.
                    break;

                }

            }

        }

        /// <summary>
        /// Shared exit path for both outcomes. "Char_joy" selects the joy clip and any other
        /// trigger the sad clip, and every step waits for the previous animation's length.
        /// </summary>
        void ClientServedFinished(string trigger)
        {

            //Increse finished client count
            CafeFindController.Instance.countReleasedClient++;

            var animation = trigger == "Char_joy" ? "joy" : "sad";

            _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_hide");
            _time = _helperCloud.GetComponent<Animator>().GetCurrentClipLength("cloud_hide");
            // Only this outer delay is pushed to destroyableTweens. The true argument makes the
            // delays ignore Time.timeScale.
            CafeFindController.Instance.destroyableTweens.Push(DOVirtual.DelayedCall(_time, () =>
            {

                _charClient.GetComponent<Animator>().SetTrigger(trigger);

                if (trigger == "Char_sad")
                    AudioPlayer.Instance.Play("hp-43", 0, 1, false);



                _time = _charClient.GetComponent<Animator>().GetCurrentClipLength(animation);

                DOVirtual.DelayedCall(_time, () =>
                {
                    FlipObject(_charClient.transform);
                    _charClient.GetComponent<Animator>().SetTrigger("Char_walk_out");
                    // The client walks to a fixed point in 1.5 seconds, and all release and
                    // next-client logic runs when the move completes.
                    transform.DOMove(new Vector2(-1.69f, -1.25f), 1.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        // Ends the game once three clients have left and no coins remain on the
                        // table.
                        if (MoneyController.Instance.CoinsOnTable.Count == 0)
                        {
                            if (CafeFindController.Instance.countReleasedClient.Equals(3))
                                CafeFindController.Instance.EndOfTheGame();
                        }

                        gameObject.SetActive(false);

                        clientIsActive = false;

                        // Subscribers are notified after the object is already inactive; Release
                        // clears the event, so each subscription lasts one client.
                        if (OnReleseClient != null)
                        {
                            OnReleseClient(this);
                        }

                        CafeFindController.Instance.thingClientReached = false;

                        CafeFindController.Instance.currStateCafeFind = AnimalCafeFindState.NONE;

                        // Until the served count equals CafeSettings.randomCountClients, the
                        // camera pans back to x 0 and then spawns the next client, unless the game
                        // has already ended.
                        if (!_spawner.countServedClients.Equals(CafeSettings.randomCountClients))
                        {
                            if (!CafeFindController.Instance.endOfGame)
                            {
                                CafeFindController.Instance.hasNextClient = true;

                                _tweenCallback = Camera.main.transform.DOMoveX(0, 1.2f).SetEase(Ease.Linear).OnComplete(() =>
                                {
                                    _spawner.SpawnClient();
                                });
                            }
                            else
                            {
                                // Stops a pending camera pan so its OnComplete, and with it
                                // SpawnClient, does not run.
                                KillTween();
                            }

                        }
                        else if (MoneyController.Instance.CoinsOnTable.Count == 0)
                        {
                            // Reached when every required client was served and no coins are left
                            // to collect.
                            TimeController.Instance.HideTimer(new Vector3(0, 220, 0), 1);
                            CafeFindController.Instance.EndOfTheGame();
                        }

                        if (CafeFindController.Instance.endOfGame)
                        {
                            CafeFindController.Instance.EndOfTheGame();
                        }


                    });
                }, true);
            }, true));

        }

        void KillTween()
        {
            // Kill(false) skips the completion callback, which is why KillTween prevents the
            // queued spawn.
            if (_tweenCallback != null && _tweenCallback.IsActive() && _tweenCallback.IsPlaying())
            {
                _tweenCallback.Kill(false);
            }
        }

        /// <summary>
        /// index points into _thingsCloudContainer; the tutorial targets the scene object with the
        /// same sprite in the controller's lostThings holder, so that counterpart must exist or
        /// corresThing is null.
        /// </summary>
        public void ShowLostThingTutorial(int index)
        {

            var parentHolder = CafeFindController.Instance.lostThings;

            var corresThing = FindThingInHolder(_thingsCloudContainer[index].GetComponent<SpriteRenderer>().sprite.name, parentHolder);

            var corresThingScale = corresThing.transform.localScale.x;

            // The pulse target is 25% above the current scale, for example 0.8 becomes 1.0.
            var upScale = corresThingScale + corresThingScale * 0.25f;

            corresThing.GetComponent<SpriteRenderer>().sortingOrder = 1;

            // With swipeOff set, the target pulses in place; otherwise a finger animation drags
            // from the thing to this client over 1.2 seconds.
            if (CafeFindController.Instance.swipeOff)
            {
                TutorialController.Instance.isScalingAvailable = true;

                StartCoroutine(TutorialController.Instance.ScaleTargetObject(corresThing, upScale, corresThingScale));
            }
            else
            {
                CafeFindController.Instance.finger = new FingerTutorial(new Drag(corresThing.transform, transform, 1.2f));
                CafeFindController.Instance.finger.Play();
            }

        }

        public void ShowClientSelectedTutorial()
        {

            CafeFindController.Instance.finger = new FingerTutorial(new Tap(new Vector2(-1.27f, -2.5f), false));
            CafeFindController.Instance.finger.Play();

        }

        /// <summary>
        /// Child objects are found by fixed hierarchy paths and child indices, and the spawner is
        /// taken from the parent, so the prefab must keep this layout.
        /// </summary>
        public void InitClient(GameObject thingsForCloud, GameObject usedThings)
        {

            //Container for main staff
            _staffContainer = transform.Find("helper_cloud/cloud_wish_char/cloud_base/staff_сontainer").gameObject;
            //Helper cloud with things
            _helperCloud = transform.Find("helper_cloud/cloud_wish_char").gameObject;
            //Lost things holder
            _lostThingsHolder = _staffContainer.transform.Find("lost_things").gameObject;
            //Patience bar
            _patienceBar = transform.Find("patience_bar").gameObject;
            //Given thing
            _givenThing = transform.Find("character/Telo/Ruka_2/given_thing").gameObject;
            //Character client
            _charClient = transform.GetChild(0).gameObject;
            //Spawner
            _spawner = transform.parent.GetComponent<CafeFindClientsSpawner>();
            //Progress line
            _progressLine = _patienceBar.transform.GetChild(1).GetComponent<SpriteRenderer>();

            //Set start value patience
            _patienceAmount = MAX_PATIENCE;

            //Activate cloud
            _helperCloud.transform.parent.gameObject.SetActive(true);

            _thingForCloud = thingsForCloud;
            _usedThings = usedThings;

            // Rebuilds the given-thing scale table on every call, so repeated InitClient calls do
            // not hit duplicate keys.
            InitGivenThings();

            _targetCoinsPos = new Vector2(6.4f, -1.8f);

            // The range InitClientsLostThings draws child indices from, so _thingForCloud needs
            // enough children to cover it.
            _randLostActive = new RangeI(0, 14);

        }

        public virtual void SetActiveObject(bool activeState)
        {
            gameObject.SetActive(activeState);
        }

        /// <summary>
        /// Sprite name to the scale the thing takes in the character's hand after a match.
        /// </summary>
        public void InitGivenThings()
        {

            _givenThingList = new Dictionary<string, Vector2>();

            _givenThingList.Add("lost_images_26", Vector2.one * 0.4f);
            _givenThingList.Add("lost_images_28", Vector2.one * 0.5f);
            _givenThingList.Add("lost_images_4", Vector2.one * 0.9f);
            _givenThingList.Add("lost_images_1", Vector2.one * 0.8f);
            _givenThingList.Add("lost_images_11", Vector2.one * 0.8f);
            _givenThingList.Add("lollipops_images_1", Vector2.one * 0.5f);
            _givenThingList.Add("lollipops_images_4", Vector2.one * 0.5f);

        }

        /// <summary>
        /// Must follow InitClient, which sets _randLostActive and _thingForCloud.
        /// </summary>
        public void LaunchClient(float decreaseValue)
        {

            //Set patience decrease value
            _patienceDecValue = decreaseValue;

            //Init client things cloud
            InitClientsLostThings();

            //Activate all things for cloud
            foreach (var item in _thingsCloudContainer)
            {
                // The chosen things may have been deactivated by an earlier client's
                // DeactivationLostThing, so they are switched back on here.
                item.SetActive(true);
            }

        }

        public void MoveCharToTable(Vector2 clientTargetPos)
        {

            //Activate walk animation
            _charClient.GetComponent<Animator>().SetTrigger("Char_walk_out");
            // The camera pan takes 2.6 seconds and the walk 2.5, so the client arrives slightly
            // before the pan finishes.
            Camera.main.transform.DOMoveX(9.85f, 2.6f).SetEase(Ease.Linear);

            CafeFindController.Instance.destroyableTweens.Push(transform.DOMove(clientTargetPos, 2.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                _charClient.GetComponent<Animator>().SetTrigger("Char_find_idle");

                SetTriggerHelperCloud("cloud_wish_show");

                // playSoundOnce limits the greeting to the first client that arrives.
                if (!CafeFindController.Instance.playSoundOnce)
                {
                    AudioPlayer.Instance.Play("hp-42", 0, 1, false);
                    CafeFindController.Instance.playSoundOnce = true;
                }

                DOVirtual.DelayedCall(0.5f, () =>
                {
                    ShowLostThingTutorial(0);
                }, true);

                // Patience starts only 1.5 seconds after arrival, so the cloud and tutorial appear
                // before the countdown begins.
                DOVirtual.DelayedCall(1.5f, () =>
                {

                    clientIsActive = true;

                    _decreaseStart = true;

                    //Show patience bar
                    _patienceBar.transform.position = new Vector2(10.9f, 5.5f);

                    // The negative x scale mirrors the bar.
                    _patienceBar.transform.localScale = new Vector2(-0.5f, 0.25f);

                    CafeFindController.Instance.currStateCafeFind = AnimalCafeFindState.STATE_MOVE_THING_TO_CLIENT;

                }, true);

            }));

        }

        public void SetTriggerHelperCloud(string trigger)
        {
            _helperCloud.GetComponent<Animator>().SetTrigger(trigger);
        }

        /// <summary>
        /// thingObject is the object the player dropped; it counts as correct when a thing with the
        /// same sprite name is in this client's cloud.
        /// </summary>
        public void CheckGivenThing(GameObject thingObject)
        {
            var givenThingName = thingObject.GetComponent<SpriteRenderer>().sprite.name;

            var activeThing = FindThingInHolder(givenThingName, _lostThingsHolder);

            if (activeThing)
            {
                // _countActiveThings is still 1 here when the second match is being given, so the
                // drain stops for the rest of the client.
                if (_countActiveThings.Equals(1))
                {
                    decreaseOff = true;
                }

                // Without swipeOff, the object flies to CafeSettings.targetsPos[2] and shrinks
                // before the reward; with swipeOff it is hidden and rewarded at once.
                if (!CafeFindController.Instance.swipeOff)
                {
                    thingObject.transform.DOMove(CafeSettings.targetsPos[2], 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {

                        thingObject.transform.DOScale(Vector2.zero, 0.25f).OnComplete(() =>
                        {

                            thingObject.SetActive(false);

                            ResultOfChoice(activeThing);

                        });

                    });
                }
                else
                {

                    thingObject.SetActive(false);

                    ResultOfChoice(activeThing);

                }
            }
            else
            {

                // A wrong thing triggers a voice line and sets the state back only when swipeOff
                // is off; otherwise nothing happens.
                if (!CafeFindController.Instance.swipeOff)
                {
                    PlayRandomVoice(new string[] { "hp-47", "hp-48", "hp-49" });
                    CafeFindController.Instance.thingClientReached = false;
                    CafeFindController.Instance.currStateCafeFind = AnimalCafeFindState.STATE_MOVE_THING_TO_CLIENT;
                }
            }

        }

        public void CharacterUpdate()
        {

            // Does nothing until MoveCharToTable's delayed start sets _decreaseStart.
            if (_decreaseStart)
            {
                if (!decreaseOff)
                {
                    if (_patienceAmount > 0)
                    {

                        UpdatePatience();

                        DecreasePatience();

                    }
                    else
                    {
                        TutorialController.Instance.isScalingAvailable = false;

                        CafeFindController.Instance.hasNextClient = false;

                        // Clearing _decreaseStart makes the timeout branch run once instead of on
                        // every later call.
                        _decreaseStart = false;

                        _patienceBar.transform.localScale = Vector2.zero;

                        _patienceBar.transform.localPosition = Vector2.zero;

                        _helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_hide");

                        CafeFindController.Instance.currStateCafeFind = AnimalCafeFindState.NONE;

                        // Hands back whatever thing the player was holding before the sad exit
                        // starts.
                        CafeFindController.Instance.ReleseTakenThing();

                        ClientServedFinished("Char_sad");

                    }
                }
            }


        }

        /// <summary>
        /// Compares GameObject names, unlike the sprite-name checks elsewhere; the loop does not
        /// break, but the result is the same.
        /// </summary>
        public bool CheckSelectedThing(GameObject givenThing)
        {
            var thing = false;

            foreach (var item in _thingsCloudContainer)
            {
                if (item.name.Equals(givenThing.name))
                {
                    thing = true;

                }

            }

            return thing;
        }

        /// <summary>
        /// Puts the instance back into a fresh-client state: counters, flags, event subscribers,
        /// facing, cloud things and the hand sprite.
        /// </summary>
        public void Release()
        {

            decreaseOff = false;

            _decreaseStart = false;

            _countActiveThings = 0;

            OnReleseClient = null;

            // Undoes the flip made when the client walked out.
            FlipObject(_charClient.transform);

            // Each DeactivationLostThing call removes one entry from _thingsCloudContainer, so the
            // loop ends with the list empty and every remaining thing back in _usedThings at its
            // stored scale.
            _spawner.checkThingOnce = false;

            while (_thingsCloudContainer.Count > 0) DeactivationLostThing(_thingsCloudContainer[0]);

            _thingsCloudContainer.Clear();
            _startScaleThings.Clear();

            _patienceAmount = MAX_PATIENCE;

            // Resets the progress line, the same child held in _progressLine, to full width.
            _patienceBar.transform.GetChild(1).localScale = Vector2.one;

            _givenThing.GetComponent<SpriteRenderer>().sprite = null;

            // Sets the default hand scale that ResultOfChoice keeps for sprites not in
            // _givenThingList.
            _givenThing.transform.localScale = Vector2.one * 0.7f;

            CafeFindController.Instance.isDragable = false;


        }

        public delegate void ClientRelease(AnimalCafeFindBehavior currClient);

        /// <summary>
        /// Raised once when the client finishes walking out, passing this instance.
        /// </summary>
        public event ClientRelease OnReleseClient;
    }

    
}
