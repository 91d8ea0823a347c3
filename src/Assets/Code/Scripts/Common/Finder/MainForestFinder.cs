/*
 * Runs a timed hidden-object round over an endlessly scrolling forest. Awake prepares the forest
 * pieces, places the first two side by side and picks seven item types to find. Start waits a
 * second, then a voiced camera intro ends by enabling input and starting a 60-second timer. Each
 * frame, Update scrolls the camera right, recycles pieces that have left the screen and turns a
 * click on a collider into a state change. A valid tap reserves the item, flies it to its logo in
 * the list and, once every type is done before time runs out, shows the result popup; running out
 * of time shows the same popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using Extensions;
using System;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

public class MainForestFinder : BaseFinderController {

    #region serialized variables
    #region editor test
    /// <summary>
    /// The fields in this region are read only by the context-menu helpers at the end of the class.
    /// </summary>
    public string mushroomName;
    public float scaleSize;
    public List<GameObject> exempleList;
    public List<GameObject> renameList;
    public List<Transform> allBarries;
    #endregion
    #region General
    /// <summary>
    /// UI panel holding one logo per item type. Each logo is looked up by name and must have a
    /// "count" Text child and, at child index 1, a check mark.
    /// </summary>
    [SerializeField]
    private GameObject _allFoodToFind;
    [SerializeField]
    private GameObject _startForestPart;
    /// <summary>
    /// Pool of inactive pieces available for placement. A piece leaves the pool while it is shown
    /// and returns when it is recycled.
    /// </summary>
    [SerializeField]
    private List<GameObject> ForestParts = new List<GameObject>();
    private RandomList<GameObject> _randForestParts;
    /// <summary>
    /// Pieces currently shown, in no set order; the rightmost one is found by position, not by
    /// index.
    /// </summary>
    private List<GameObject> _currentActiveParts = new List<GameObject>();
    /// <summary>
    /// Item types picked for this round, filled once by GetFindingTypes in Awake.
    /// </summary>
    private List<FindItemObject> _foodToFind = new List<FindItemObject>();
    #endregion
    #region Animations
    private float _punchDuration = 0.5f;
    /// <summary>
    /// Flight speed in world units per second, used to turn the distance to the logo into a tween
    /// duration.
    /// </summary>
    private int _foundmovingspeed = 5;
    #endregion
    #endregion

    private Collider2D _dragCollider;
    private float _lastFoundTime;
    private int _foundObjectsCount = 0;
    private int _timeWithoutFound = 8;
    private bool _isReadyToFind = false;
    private bool _winThisGame = false;
    private bool _isFirstFound;
    /// <summary>
    /// Raised when the last item type is completed while the timer check still passes.
    /// </summary>
    protected event AllElementsFound AllElementsFoundEvent;
    protected delegate void AllElementsFound();

    private RandomList<int> _randomSpeech;

    private void Awake() {
        TimeController.Instance.ActivateTimer(new Vector3(345f, 120f, 0f));
        MoneyController.Instance.SetActiveState(true);
        PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-1.4f, 2f, 0f), Vector3.one * 8.5f, true);

        // These handlers are attached before any state change can happen. The timer's time-over
        // event is attached later, only when the intro ends.
        AllElementsFoundEvent += AllElementsFoundHandler;
        OnStateChangedEvent += OnStateChangedHandler;

        // Every piece fills its pools and is hidden first, so CreateStartingForestParts can
        // activate just the starting pair.
        foreach(var item in ForestParts) {
            item.GetComponent<ForestPart>().FillFindObjectsPools();
            item.SetActive(false);
        }

        CreateStartingForestParts();

        GetFindingTypes();
    }

    private void OnDestroy() {
        MoneyController.Instance.SetActiveState(false);
        PopUpController.Instance.DeactivatePopUpMenu();
        TimeController.Instance.DeactivateTimer();
        // Removes the subscription added at the end of FocusOnFindingPlace.
        TimeController.Instance.TimeIsOverEvent -= AllElementsFoundHandler;
    }

    void Start() {

        // The camera intro starts one second after the scene starts, and input stays off until the
        // intro ends.
        DOVirtual.DelayedCall(1f, () => { 
            FocusOnFindingPlace();
        });
    }

    private void Update() {

        // Nothing moves and taps are ignored until FocusOnFindingPlace sets this flag at the end
        // of the intro. When _winThisGame is set, all per-frame work stops.
        if(_isReadyToFind) {

            if (_winThisGame) {
                return;
            }

            // The camera scrolls by a fixed amount per frame, not per second, so its speed depends
            // on the frame rate: at 60 fps it moves 0.9 units a second.
            MoveCamera();

            PartsMover();

            if (Input.GetMouseButtonDown(0)) {

                // The click is mapped to world space, and only a collider under that exact point
                // counts; a click on empty space changes nothing.
                Vector2 _worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                _dragCollider = Physics2D.OverlapPoint(_worldPos);

                if (_dragCollider) {
                    _lastFoundTime = Time.time;
                    // The tap is handed on through the base class State. OnStateChangedHandler,
                    // subscribed in Awake, handles this value.
                    State = FinderStates.STATE_TOUCH_ON_FIND_OBJECT;
                }
            }

            if (Input.GetMouseButtonUp(0)) {
                _dragCollider = null;
            }
        }
    }

    private void OnStateChangedHandler(FinderStates state) {

        switch (state) {

            case FinderStates.STATE_TOUCH_ON_FIND_OBJECT:
                // Three steps run in order: TouchController decides whether the tap hit a needed
                // item, FindingItemObject animates it to its logo, and only after that does the
                // round check for completion. The check also requires the timer's arrow angle to
                // be above 0.001.
                TouchController(_dragCollider, _foodToFind).OnComplete(() => { 
                    FindingItemObject(_foundmovingspeed).OnComplete(() => { 
                        if (IsAllObjectsFound(_foodToFind) && TimeController.Instance.TimeToArrowAngle > 0.001f) {
                            AllElementsFoundEvent();
                        }
                    });
                });
                break;
        }
    }

    private void FocusOnFindingPlace() {

        // Both target values are taken before the pan starts, so the zoom and the final move share
        // one framing.
        float focusCamSize = GetFindingFocusSize(Camera.main.aspect);
        Vector3 focusCamPos = GetFindingCameraPosition(Camera.main.aspect);

        var focusOnFinding = DOTween.Sequence();

        // The pan and the zoom are timed to voice clips. The zoom and move together last half of
        // the second clip's length, e.g. 2 seconds for a 4-second clip.
        MoveToStartPos(focusCamPos).OnComplete(() => {
            float time = AudioPlayer.Instance.Play("hp-56");
            focusOnFinding.Append(Camera.main.DOOrthoSize(focusCamSize, time/2).SetEase(Ease.Linear))
                .Join(Camera.main.transform.DOMove(focusCamPos, time/2).SetEase(Ease.Linear).OnComplete(() => {
                    _isReadyToFind = true;
                    TimeController.Instance.ShowTimer(new Vector3(345f, 0f, 0f));
                    // The time-over handler is attached only now, so the popup cannot appear
                    // during the intro; OnDestroy detaches it.
                    TimeController.Instance.TimeIsOverEvent += AllElementsFoundHandler;
                    TimeController.Instance.StartCount(60);
                }));
        });
    }

    /// <summary>
    /// Returns the live list, so callers see the counts change as items are taken.
    /// </summary>
    public List<FindItemObject> GetListFoodToFind() {
        return _foodToFind;
    }

    private Tween MoveToStartPos(Vector3 startPos) {

        // Play returns the clip length, which sets how long the pan lasts.
        float time = AudioPlayer.Instance.Play("hp-55");

        // The item list slides in during the last 1.5 seconds of the clip, so both end together.
        // With a 5-second clip, the slide starts at 3.5 seconds.
        DOVirtual.DelayedCall(time - 1.5f, () => {
            _allFoodToFind.GetComponent<RectTransform>().DOAnchorPos(new Vector3(-56, 0, 0), 1.5f);
        });

        // The camera stops 3 units left of the focus point, leaving the last 3 units to the
        // zoom-and-move step.
        return Camera.main.transform.DOMoveX(startPos.x - 3, time).SetEase(Ease.Linear);
    }

    private void CreateStartingForestParts() {

        _startForestPart.SetActive(true);
        Vector3 startPartCurrentPos = _startForestPart.transform.position;
        SpriteRenderer startPartSprite = _startForestPart.GetComponent<SpriteRenderer>();

        GameObject rightPart = GetRandomForestPart(_startForestPart);
        rightPart.SetActive(true);
        SpriteRenderer rightPartSprite = rightPart.GetComponent<SpriteRenderer>();
        // The centres are placed half the sum of the widths apart so the edges meet. A start piece
        // at x = 0 that is 20 wide and an 18-wide neighbour put the neighbour at x = 19.
        rightPart.transform.position = new Vector3(
            startPartCurrentPos.x + startPartSprite.bounds.size.x / 2 + rightPartSprite.bounds.size.x / 2,
            startPartCurrentPos.y,
            startPartCurrentPos.z);

        _currentActiveParts.Add(_startForestPart);
        _currentActiveParts.Add(rightPart);
        // The start piece leaves the pool here; the random neighbour already left it inside
        // GetRandomForestPart.
        ForestParts.Remove(_startForestPart);

        foreach(var item in _currentActiveParts) {
            item.GetComponent<ForestPart>().ActivateObjects();
        }
    }

    /// <summary>
    /// A piece counts as gone once its right edge is more than 3 units past the screen's left edge.
    /// It is then cleared, hidden and returned to the pool, and a fresh piece is attached to the
    /// right of the rightmost shown piece, so the number of shown pieces stays the same.
    /// </summary>
    private void PartsMover() {
        for (int i = 0; i < _currentActiveParts.Count; i++) {

            GameObject currentPart = _currentActiveParts[i];
            SpriteRenderer currentPartSprite = currentPart.GetComponent<SpriteRenderer>();

            if (currentPartSprite.bounds.max.x + 3 < GetScreen.left) {

                currentPart.GetComponent<ForestPart>().ClearPart();
                _currentActiveParts.Remove(currentPart);
                ForestParts.Add(currentPart);
                currentPart.SetActive(false);

                // The rightmost piece is found before the new piece is added, so the new piece is
                // placed after the existing row.
                GameObject rightPart = GetRightPart();
                // Passing the recycled piece excludes it, so a piece just returned to the pool is
                // not shown again right away.
                GameObject newPart = GetRandomForestPart(currentPart);
                _currentActiveParts.Add(newPart);

                newPart.SetActive(true);
                newPart.GetComponent<ForestPart>().ActivateObjects();

                Vector3 rightPartPos = rightPart.transform.position;
                SpriteRenderer rightPartSprite = rightPart.GetComponent<SpriteRenderer>();

                newPart.transform.position = new Vector3(
                    rightPartPos.x + newPart.GetComponent<SpriteRenderer>().bounds.size.x / 2 + rightPartSprite.bounds.size.x / 2,
                    rightPartPos.y,
                    rightPartPos.z);
            }
        }
    }

    /// <summary>
    /// Aspect is rounded to one decimal and compared with 1.2. A 16:9 screen (1.78, rounded to 1.8)
    /// gets size 3.6, while a square screen (1.0) gets the tighter size 3.4.
    /// </summary>
    private float GetFindingFocusSize(float aspect) {

        double x = Math.Round(aspect, 1);

        if (x <= 1.2f) {
            return 3.4f;
        }

        return 3.6f;
    }

    /// <summary>
    /// Uses the same rounding and threshold as GetFindingFocusSize, so size and position always
    /// come from matching branches: 16:9 gives (-7, -1.1), a square screen gives (-8.4, -1.3).
    /// </summary>
    private Vector3 GetFindingCameraPosition(float aspect) {

        double x = Math.Round(aspect, 1);

        if (x <= 1.2f) {
            return new Vector3(-8.4f, -1.3f, -10f);
        }

        return new Vector3(-7f, -1.1f, -10f);
    }

    /// <summary>
    /// Выбирает самый правый объект из всех активных объектов
    /// </summary>
    private GameObject GetRightPart() {
        // If two pieces share the largest x, the first one in the list is returned. The list must
        // not be empty, or First throws.
        return _currentActiveParts.First(part => part.transform.position.x == _currentActiveParts.Max(fpart => fpart.transform.position.x));
    }

    private void MoveCamera() {
        Vector3 camPos = Camera.main.transform.position;
        camPos.x += 0.015f;
        Camera.main.transform.position = camPos;
    }

    protected override Tween FindingItemObject(float itemMovingspeed) {

        // The reserved count goes up and the collider is disabled at once. This stops the same
        // object from being tapped again and stops the type from being over-claimed while the
        // flight is still running.
        FindItemObject currentObjectType = _currentTypeFindingObject;
        currentObjectType.incrementCurrentCount();
        GameObject currentObject = _currentFindingObject;
        currentObject.GetComponent<CircleCollider2D>().enabled = false;
        Vector3 startLocalPos = currentObject.transform.localPosition;

        Vector3 ciTarget = new Vector3(currentObjectType.itemLogoTarget.position.x, currentObjectType.itemLogoTarget.position.y, 0);
        float distanceToPoint = Vector3.Distance(currentObject.transform.position, ciTarget);
        // The duration follows the distance: an item 10 units from its logo at speed 5 flies for 2
        // seconds.
        float movingTime = distanceToPoint / itemMovingspeed;

        // Raising the sorting order by 15 and switching to the "Canvas" layer keep the item drawn
        // above the scene during flight; OnObjectTaken undoes both.
        currentObject.GetComponent<SpriteRenderer>().sortingOrder += 15;
        Transform startParent = currentObject.transform.parent;
        // Reparenting to the logo lets the move target local zero, which stays the logo's own
        // position while the camera keeps scrolling.
        currentObject.transform.SetParent(currentObjectType.itemLogoTarget.transform);

        Vector3 startScale = currentObject.transform.localScale;

        var objectAnimation = DOTween.Sequence();
        currentObject.GetComponent<SpriteRenderer>().sortingLayerName = "Canvas";

        // A reply plays only when no other sound is playing, so replies never overlap.
        _randomSpeech = new RandomList<int>(new List<int>() { 44, 45, 46, 52 });
        if (!AudioPlayer.Instance.IsSoundPlaying()) {
            AudioPlayer.Instance.Play("hp-"+_randomSpeech.Get().ToString());
        }

        objectAnimation.Append(currentObject.transform.DOPunchScale(new Vector3(startScale.x * 1.2f, startScale.y * 1.2f, 1), _punchDuration, 0, 0)).SetEase(Ease.Linear)
                        .Append(currentObject.transform.DOLocalMove(Vector3.zero, movingTime).SetEase(Ease.Linear))
                        .OnComplete(() => {
                            OnObjectTaken(currentObjectType, currentObject, startParent, startLocalPos);
                        });

        // The returned tween only waits for the punch plus the flight, e.g. 0.5 + 2 = 2.5 seconds.
        // It is timed to end with the sequence, so the caller's completion check runs about when
        // the item arrives.
        return DOVirtual.DelayedCall(_punchDuration + movingTime, () => {

        });
    }

    protected override Tween TouchController(Collider2D _touchedCollider, List<FindItemObject> ItemsToFindList, bool canvasToParent = false) {

        // A tap is handled only when the collider's name contains the first four letters of the
        // active scene's name, ignoring case.
        string _loweredTouchedName = _touchedCollider.name.ToLower();
        Scene scene = SceneManager.GetActiveScene();

        if (_loweredTouchedName.Contains(scene.name.ToLower().Substring(0, 4))) {

            if (IsObjectOfSomeFindType(_touchedCollider.name, ItemsToFindList)) {

                FindItemObject findItemObj = GetFindTypeByObjectName(_touchedCollider.name, ItemsToFindList);

                // A type accepts a tap while its reserved count is below its remaining target; a
                // type already completed fails this test.
                if (findItemObj.targetFindingCount > 0 && findItemObj.targetFindingCount > findItemObj.currentFindingCount) {

                    _currentTypeFindingObject = findItemObj;
                    _currentFindingObject = _touchedCollider.gameObject;
                    // A zero-delay tween is returned so the caller's OnComplete chain still runs.
                    // The other paths return null, and no find animation follows them.
                    return DOVirtual.DelayedCall(0, () => {

                    });

                }
                else {
                    // A needed type with no free slot only gets a punch and a reply.
                    Vector3 startScale = _touchedCollider.transform.localScale;
                    _touchedCollider.transform.DOPunchScale(new Vector3(startScale.x * 1.2f, _touchedCollider.transform.localScale.y * 1.2f, 1), _punchDuration, 0, 0).SetEase(Ease.Linear);
                    _randomSpeech = new RandomList<int>(new List<int>() { 47, 117 });
                    if (!AudioPlayer.Instance.IsSoundPlaying()) {
                        AudioPlayer.Instance.Play("hp-" + _randomSpeech.Get().ToString());
                    }
                }
            }
            else {
                // An object with a matching name that is not one of this round's types gets the
                // same punch, with a different set of replies.
                _touchedCollider.transform.DOPunchScale(new Vector3(_touchedCollider.transform.localScale.x * 1.2f, _touchedCollider.transform.localScale.y * 1.2f, 1), _punchDuration, 0, 0).SetEase(Ease.Linear);
                _randomSpeech = new RandomList<int>(new List<int>() { 47, 48, 49 });
                if (!AudioPlayer.Instance.IsSoundPlaying()) {
                    AudioPlayer.Instance.Play("hp-" + _randomSpeech.Get().ToString());
                }
            }
        }

        return null;
    }

    private void OnObjectTaken(FindItemObject currentObjectType, GameObject currentObject, Transform startObject, Vector3 startLocalPosition) {

        _foundObjectsCount++;
        Transform checkMark = currentObjectType.itemLogoTarget.transform.GetChild(1);
        Color startColor = currentObjectType.itemLogoTarget.GetComponent<Image>().color;

        // Hiding the object and restoring its parent, local position and sorting put it back in
        // its forest piece as it was before the tap.
        currentObject.SetActive(false);
        // Both counts drop together: the item is no longer reserved, and one fewer remains to be
        // found.
        currentObjectType.decrementTargetCount();
        currentObjectType.decrementCurrentCount();
        currentObjectType.UpdateObjectsCount();
           
        currentObject.transform.SetParent(startObject);
        currentObject.transform.localPosition = startLocalPosition;

        currentObject.GetComponent<SpriteRenderer>().sortingOrder -= 15;
        currentObject.GetComponent<SpriteRenderer>().sortingLayerName = "Default";

        // When nothing remains, the type is marked found: the logo becomes fully transparent, the
        // check mark (logo child 1) appears and the count text is hidden.
        if (currentObjectType.targetFindingCount <= 0) {
            currentObjectType.ItemIsFound = true;
            currentObjectType.itemLogoTarget.GetComponent<Image>().color = new Color(startColor.r, startColor.g, startColor.b, 0);
            checkMark.gameObject.SetActive(true);
            currentObjectType.TextCount.gameObject.SetActive(false);
        }
    }

    private GameObject GetRandomForestPart(GameObject previousPart) {
        // The candidates are the pool minus previousPart. The chosen piece is removed from the
        // pool so it cannot be shown twice at once.
        _randForestParts = new RandomList<GameObject>(ForestParts.Where(part => part != previousPart).ToList());
        GameObject obj = _randForestParts.Get();
        ForestParts.Remove(obj);
        return obj;
    }

    private void GetFindingTypes() {

        Array values = Enum.GetValues(typeof(ItemsToFind));
        int length = values.GetLength(0);

        // Draws random enum values until seven distinct types whose names contain "FOREST" are
        // chosen, retrying any draw that fails either test. Each chosen type's logo is named after
        // the lowercased value plus "logo" and is shown in the list.
        while (true) {

            if (_foodToFind.Count >= 7) {
                return;
            }

            ItemsToFind randomType = (ItemsToFind)UnityEngine.Random.Range(0, length);
           
            if (!randomType.ToString().Contains("FOREST") || _foodToFind.Any(type => type.itemTypeName.Contains(randomType.ToString()))) {
                randomType = (ItemsToFind)UnityEngine.Random.Range(0, length);
                continue;
            }

            Transform checkMark = _allFoodToFind.transform.Find(randomType.ToString().ToLower()+"logo");
            Text itemCountText = checkMark.transform.Find("count").gameObject.GetComponent<Text>();

            checkMark.gameObject.SetActive(true);
            _foodToFind.Add(new FindItemObject(1, 0, randomType, checkMark.transform, itemCountText));
        }
    }

    private int SetStarsCount(int foundObjectsCount, int targetObjectsCount) {
        // Stars come from the integer percentage found. With 7 types, 1 found gives 14 (one star),
        // 5 found gives 71 (two stars), 7 found gives 100 (three stars), and none found gives no
        // stars.
        var x = (foundObjectsCount * 100) / targetObjectsCount;
        if (x > 0 && x < 30) {
            return 1;
        }
        else if (x >= 30 && x < 86) {
            return 2;
        }
        else if (x > 86) {
            return 3;
        }
        return 0;
    }

    #region Editor Tests
    /// <summary>
    /// The context-menu helpers below are run by hand in the editor on lists set in the inspector;
    /// nothing in this class calls them.
    /// </summary>
    [ContextMenu("RenameListBarry")]
    public void RenameObjects() {

        // Bushes get numbered names such as "forest_crataegus_bush1 (0)", and each bush's first
        // child gets the matching "forest_crataegus(0)". All of them are left inactive.
        string name = "forest_crataegus_bush1 ";
        string crataegusName = "forest_crataegus";
        for (int i = 0; i < renameList.Count; i++) {

            renameList[i].name = name + "(" + i + ")";
            renameList[i].transform.GetChild(0).name = crataegusName + "(" + i + ")";
            renameList[i].SetActive(false);
            renameList[i].transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    [ContextMenu("RenameListMushroom")]
    public void RenameMush() {

        string name = "forest_" + mushroomName + " ";
        for (int i = 0; i < renameList.Count; i++) {

            renameList[i].name = name + "(" + i + ")";
            renameList[i].SetActive(false);
        }
    }

    [ContextMenu("RaiseOrder")]
    public void RaiseOrder() {
        foreach(var item in renameList) {
            if (item.GetComponent<SpriteRenderer>()) {
                item.GetComponent<SpriteRenderer>().sortingOrder += 25;
            }
        }
    }

    [ContextMenu("scaler")]
    public void Scaler() {

        foreach(var item in renameList) {
            item.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
        }
    }

    [ContextMenu("getTransformBarries")]
    public void TransformBarries() {

        // Copies position, rotation, mirroring and sorting order pair by pair, and only when both
        // lists have the same length. The sign of the x scale is flipped to match the example,
        // keeping its size.
        if(exempleList.Count == renameList.Count) {

            for (int i = 0; i < exempleList.Count; i++) {

                renameList[i].transform.position = exempleList[i].transform.position;
                renameList[i].transform.rotation = exempleList[i].transform.rotation;
                if (renameList[i].transform.localScale.x < 0 && exempleList[i].transform.localScale.x > 0) {
                    var localscale = renameList[i].transform.localScale;
                    localscale.x *= -1;
                    renameList[i].transform.localScale = localscale;
                }
                if(renameList[i].transform.localScale.x > 0 && exempleList[i].transform.localScale.x < 0) {
                    var localscale = renameList[i].transform.localScale;
                    localscale.x *= -1;
                    renameList[i].transform.localScale = localscale;
                }

                renameList[i].GetComponent<SpriteRenderer>().sortingOrder = exempleList[i].GetComponent<SpriteRenderer>().sortingOrder;
                // The first child's sorting order is copied too, so each bush's child stays
                // layered as in the example.
                renameList[i].transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = exempleList[i].transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder;

            }
        }
        else {
            print("Чёт не то...");
        }
    }

    [ContextMenu("getTransformMushrooms")]
    public void TransformMushrooms() {

        // Works like TransformBarries, but without the child sorting order.
        if (exempleList.Count == renameList.Count) {

            for (int i = 0; i < exempleList.Count; i++) {

                renameList[i].transform.position = exempleList[i].transform.position;
                renameList[i].transform.rotation = exempleList[i].transform.rotation;
                if (renameList[i].transform.localScale.x < 0 && exempleList[i].transform.localScale.x > 0) {
                    var localscale = renameList[i].transform.localScale;
                    localscale.x *= -1;
                    renameList[i].transform.localScale = localscale;
                }
                if (renameList[i].transform.localScale.x > 0 && exempleList[i].transform.localScale.x < 0) {
                    var localscale = renameList[i].transform.localScale;
                    localscale.x *= -1;
                    renameList[i].transform.localScale = localscale;
                }

                renameList[i].GetComponent<SpriteRenderer>().sortingOrder = exempleList[i].GetComponent<SpriteRenderer>().sortingOrder;
            }
        }
        else {
            print("Чёт не то...");
        }
    }

    [ContextMenu("clearLists")]
    public void ClearLists() {

        exempleList.Clear();
        renameList.Clear();
    }

    [ContextMenu("TransformAllMushrooms")]
    public void TransformAllMushrooms() {

        // Applies the example layout to every parent in allBarries whose child count equals the
        // example count. Other parents are skipped with a message.
        for (int b = 0; b < allBarries.Count; b++) {

            Transform parentGO = allBarries[b];

            if(parentGO.childCount == exempleList.Count) { 

                for (int i = 0; i < exempleList.Count; i++) {

                    parentGO.GetChild(i).transform.position = exempleList[i].transform.position;
                    parentGO.GetChild(i).transform.rotation = exempleList[i].transform.rotation;
                    if (parentGO.GetChild(i).transform.localScale.x < 0 && exempleList[i].transform.localScale.x > 0) {
                        var localscale = parentGO.GetChild(i).transform.localScale;
                        localscale.x *= -1;
                        parentGO.GetChild(i).transform.localScale = localscale;
                    }
                    if (parentGO.GetChild(i).transform.localScale.x > 0 && exempleList[i].transform.localScale.x < 0) {
                        var localscale = parentGO.GetChild(i).transform.localScale;
                        localscale.x *= -1;
                        parentGO.GetChild(i).transform.localScale = localscale;
                    }

                    parentGO.GetChild(i).GetComponent<SpriteRenderer>().sortingOrder = exempleList[i].GetComponent<SpriteRenderer>().sortingOrder;
                }
            }
            else {
                print("У "+ parentGO.name + " другое количество элементов");
            }
        }
    }

    [ContextMenu("resizer")]
    public void Resize() {

        // Sets a uniform scaleSize but keeps a negative x, so mirrored items stay mirrored.
        foreach (var item in renameList) {

            if(item.transform.localScale.x < 0) {
                item.transform.localScale = new Vector3(-scaleSize, scaleSize, scaleSize);
            }
            else {
                item.transform.localScale = new Vector3(scaleSize, scaleSize, scaleSize);
            }
           
        }
    }

    [ContextMenu("SetAllTransform")]
    public void SetLocalPositionAndScale() {

        // Copies only the local scale, index by index. exempleList must be at least as long as
        // renameList.
        for (int i = 0; i < renameList.Count; i++) {

            renameList[i].transform.localScale = new Vector3(exempleList[i].transform.localScale.x, exempleList[i].transform.localScale.y, exempleList[i].transform.localScale.z);
        }
    }

    [ContextMenu("Activate All")]
    public void ActivateAll() {
        // Sets every child of each listed object inactive, along with the children of any child
        // whose name contains "bush".
        foreach(var go in renameList) {
            for(int i = 0; i < go.transform.childCount; i++) {
                go.transform.GetChild(i).gameObject.SetActive(false);
                if (go.transform.GetChild(i).name.Contains("bush")) {
                    for(int c = 0; c < go.transform.GetChild(i).transform.childCount; c++) {
                        go.transform.GetChild(i).GetChild(c).gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Shared by the completion event and the timer's time-over event, so the popup shows whether
    /// the round ends with everything found or with time running out.
    /// </summary>
    private void AllElementsFoundHandler() {
        PopUpController.Instance.ShowPopUpMenu(SetStarsCount(_foundObjectsCount, _foodToFind.Count), _foundObjectsCount, 0f);
    }
}
