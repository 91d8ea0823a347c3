/*
 * Provides the shared find-the-object logic that level scene controllers inherit. Each
 * FindItemObject groups one item type's pool of candidate scene objects with its remaining and
 * in-flight counts, its counter text and the logo the objects fly to. Level setup first builds
 * these groups from pool parents (InitFindItemType, BerryToPool, InitFindItemTypeOnPart), then
 * activates a random subset with one of the InitFindTypeObjects variants. At play time
 * TouchController matches a tapped collider and stores the match in two shared fields, which
 * FindingItemObject then reads to fly the object to its logo before OnObjectTaken updates the
 * counts. Hint helpers pick a still-active unfound object and make it blink.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

public class BaseFinder : BaseSceneController
{
    #region INIT_TYPES
    /// <summary>
    /// Per-type bookkeeping. targetFindingCount is how many objects still have to be collected and
    /// is what TextCount shows; currentFindingCount is how many tapped objects are still flying to
    /// the logo. AllItemObjects is the candidate pool, and ItemObjectsOnScene holds the objects
    /// activated for the player to find.
    /// </summary>
    public class FindItemObject
    {
        public bool ItemIsFound = false;
        public int targetFindingCount;
        public int currentFindingCount;
        public ItemsToFind typeOfItem;
        public Transform itemLogoTarget;
        public Text TextCount;
        public List<GameObject> AllItemObjects = new List<GameObject>();
        public List<GameObject> ItemObjectsOnScene = new List<GameObject>();

        public FindItemObject(int targetValue, int currentFinding, ItemsToFind itemType, Transform target, Text textcount)
        {
            TextCount = textcount;
            targetFindingCount = targetValue;
            currentFindingCount = currentFinding;
            typeOfItem = itemType;
            itemLogoTarget = target;
            // itemTypeName caches the enum name, and GetFindItemType and FindItemAlreadyCreated
            // look groups up by a substring match on it.
            itemTypeName = itemType.ToString();
        }

        public string itemTypeName { get; private set; }

        public void decrementCurrentCount()
        {
            currentFindingCount--;
        }

        public void incrementCurrentCount()
        {
            currentFindingCount++;
        }

        public void decrementTargetCount()
        {
            targetFindingCount--;
        }

        public void incrementTargetCount()
        {
            targetFindingCount++;
        }

        /// <summary>
        /// Shows only the remaining target count, so it is called after decrementTargetCount;
        /// TextCount must be assigned for this to work.
        /// </summary>
        public void UpdateObjectsCount()
        {
            TextCount.text = targetFindingCount.ToString();
        }
    }
    #endregion

    protected delegate void OnStateChanged(FinderStates state);
    protected enum FinderStates
    {
        STATE_TOUCH_ON_FIND_OBJECT,
        NONE
    }


    #region THIS_VARIABLES

    FinderStates _state;

    /// <summary>
    /// The setter raises OnStateChangedEvent directly, so a handler has to be subscribed before the
    /// first assignment or the call throws.
    /// </summary>
    protected FinderStates State
    {
        get { return _state; }
        set
        {
            _state = value;
            OnStateChangedEvent(value);
        }
    }

    /// <summary>
    /// Set by a successful TouchController and read by FindingItemObject, so those two calls work
    /// as a pair in that order.
    /// </summary>
    protected FindItemObject _currentTypeFindingObject = null;
    protected GameObject _currentFindingObject = null;

    protected event OnStateChanged OnStateChangedEvent;

    #endregion


    #region Balloon Level region
    //
    //BALLOON LEVEL REGION -> STARTS
    //

    //used for balloon Level =>> {begin}

    int RandomItemObjectsCount(int itemTargetCount)
    {
        // Returns a count no lower than itemTargetCount. The first draw is 1 to 4, because
        // Random.Range with int bounds excludes the upper bound, and it is redrawn until it is not
        // below the target. Example: target 3 yields 3 or 4; target 6 redraws from 1 to 6 until it
        // gets 6; target 0 or 1 keeps the first draw.
        int random = Random.Range(1, 5);
        while (random < itemTargetCount)
        {
            random = Random.Range(1, Mathf.Max(5, itemTargetCount + 1));
        }
        return random;
    }

    /// <summary>
    /// Activates a random set of inactive candidates for each type, with the count taken from
    /// RandomItemObjectsCount. A candidate is rejected if any 2D collider lies within radius of its
    /// position, so placed objects keep their distance from everything active.
    /// </summary>
    public void InitFindTypeObjects(List<FindItemObject> findTypesPool, float radius)
    {
        foreach (FindItemObject item in findTypesPool) //init list from item list
        {
            int counter = 0;

            int countOfRandomItemObjects = RandomItemObjectsCount(item.targetFindingCount);

            // RandomItemObjectsCount returns at least 1, so the placement loop runs at least once
            // for every type.
            if (counter < countOfRandomItemObjects)
            {
                // The loop repeats until the count is placed or BaseFinderController.CanSpawnAt
                // accepts none of the candidates, so a crowded pool can end up with fewer objects
                // than the count.
                do
                {
                    int objId = Random.Range(0, item.AllItemObjects.Count);
                    //checks that object is free and doesnt exist other object around
                    if (item.typeOfItem != ItemsToFind.FOREST_BLUEBERRIES)
                    {
                        // An inactive candidate's own collider is not in the physics scene, so the
                        // overlap test only sees other active colliders.
                        if (!item.AllItemObjects[objId].activeSelf &&
                            Physics2D.OverlapCircleAll(item.AllItemObjects[objId].transform.position, radius).Length == 0)
                        {
                            item.ItemObjectsOnScene.Add(item.AllItemObjects[objId]);
                            item.AllItemObjects[objId].SetActive(true);
                            counter++;
                        }
                        else
                        {
                            objId = Random.Range(0, item.AllItemObjects.Count);
                        }
                    }
                    else if (item.typeOfItem == ItemsToFind.FOREST_BLUEBERRIES)
                    {
                        // Blueberries are placed by bush. Only candidates whose name contains
                        // "bush" qualify, and the bush and all its children are activated. The
                        // children, not the bush, become the findable objects, and counter counts
                        // bushes, so one step can add several berries.
                        if (!item.AllItemObjects[objId].activeSelf &&
                            Physics2D.OverlapCircleAll(item.AllItemObjects[objId].transform.position, radius).Length == 0 &&
                                    item.AllItemObjects[objId].name.Contains("bush"))
                        {
                            item.AllItemObjects[objId].SetActive(true);
                            for (int i = 0; i < item.AllItemObjects[objId].transform.childCount; i++)
                            {
                                item.ItemObjectsOnScene.Add(item.AllItemObjects[objId].transform.GetChild(i).gameObject);
                                item.AllItemObjects[objId].transform.GetChild(i).gameObject.SetActive(true);
                            }
                            counter++;
                        }
                        else
                        {
                            objId = Random.Range(0, item.AllItemObjects.Count);
                        }
                    }
                }
                while (counter < countOfRandomItemObjects && item.AllItemObjects.Any(o => BaseFinderController.CanSpawnAt(item.typeOfItem, o, radius)));
            }
        }
    }

    /// <summary>
    /// Uses the same placement rules as the radius overload but aims for exactly targetFindingCount
    /// objects per type. A target of 0 or less places nothing, because the do-loop is guarded.
    /// </summary>
    public void InitFindTypeObjectsFixedCounts(List<FindItemObject> findTypesPool, float radius)
    {
        foreach (FindItemObject item in findTypesPool) //init list from item list
        {
            int counter = 0;
            int countOfRandomItemObjects = item.targetFindingCount;
            if (counter < countOfRandomItemObjects)
            {
                do
                {
                    int objId = Random.Range(0, item.AllItemObjects.Count);
                    //checks that object is free and doesnt exist other object around
                    if (item.typeOfItem != ItemsToFind.FOREST_BLUEBERRIES)
                    {
                        if (!item.AllItemObjects[objId].activeSelf &&
                            Physics2D.OverlapCircleAll(item.AllItemObjects[objId].transform.position, radius).Length == 0)
                        {
                            item.ItemObjectsOnScene.Add(item.AllItemObjects[objId]);
                            item.AllItemObjects[objId].SetActive(true);
                            counter++;
                        }
                        else
                        {
                            objId = Random.Range(0, item.AllItemObjects.Count);
                        }
                    }
                    else if (item.typeOfItem == ItemsToFind.FOREST_BLUEBERRIES)
                    {
                        if (!item.AllItemObjects[objId].activeSelf &&
                            Physics2D.OverlapCircleAll(item.AllItemObjects[objId].transform.position, radius).Length == 0 &&
                                    item.AllItemObjects[objId].name.Contains("bush"))
                        {
                            item.AllItemObjects[objId].SetActive(true);
                            for (int i = 0; i < item.AllItemObjects[objId].transform.childCount; i++)
                            {
                                item.ItemObjectsOnScene.Add(item.AllItemObjects[objId].transform.GetChild(i).gameObject);
                                item.AllItemObjects[objId].transform.GetChild(i).gameObject.SetActive(true);
                            }
                            counter++;
                        }
                        else
                        {
                            objId = Random.Range(0, item.AllItemObjects.Count);
                        }
                    }
                }
                while (counter < countOfRandomItemObjects && item.AllItemObjects.Any(o => BaseFinderController.CanSpawnAt(item.typeOfItem, o, radius)));
            }
        }
    }

    /// <summary>
    /// Variant without spacing: any inactive candidate may be picked, and the loop ends once the
    /// count is reached or every candidate is active.
    /// </summary>
    public void InitFindTypeObjects(List<FindItemObject> findTypesPool)
    {
        foreach (FindItemObject item in findTypesPool) //init list from item list
        {
            int counter = 0;
            int countOfRandomItemObjects = RandomItemObjectsCount(item.targetFindingCount);
            if (counter < countOfRandomItemObjects)
            {
                do
                {
                    int objId = Random.Range(0, item.AllItemObjects.Count);
                    if (!item.AllItemObjects[objId].activeSelf)
                    {
                        item.ItemObjectsOnScene.Add(item.AllItemObjects[objId]);
                        item.AllItemObjects[objId].SetActive(true);
                        counter++;
                    }
                    else
                    {
                        objId = Random.Range(0, item.AllItemObjects.Count);
                    }
                }
                while (counter < countOfRandomItemObjects && item.AllItemObjects.Any(o => !o.activeSelf));
            }
        }
    }


    /// <summary>
    /// Wraps the direct children of poolParent as candidates and appends a new group. It does not
    /// look for an existing group of the same type, so each call adds another group.
    /// </summary>
    public void InitFindItemType(List<FindItemObject> allTypesOfLevelItems, GameObject poolParent, int targetCount, int currentFinding, ItemsToFind typeOfItem, Transform target, Text textTargetCount = null)
    {
        FindItemObject findItem = new FindItemObject(targetCount, currentFinding, typeOfItem, target, textTargetCount);
        for (int i = 0; i < poolParent.transform.childCount; i++)
        {
            findItem.AllItemObjects.Add(poolParent.transform.GetChild(i).gameObject);
        }
        allTypesOfLevelItems.Add(findItem);
    }

    /// <summary>
    /// For berries the pool holds each bush followed by each of its children, so the "bush" name
    /// filter used during placement can find the parent objects. If a group of this type already
    /// exists, only its candidate list is cleared and refilled. Its counts, logo and text keep
    /// their earlier values, and the count arguments are not used in that case.
    /// </summary>
    public void BerryToPool(List<FindItemObject> allTypesOfLevelItems, GameObject poolParent, int targetCount, int currentFinding, ItemsToFind typeOfItem, Transform target, Text textTargetCount)
    {
        if (!FindItemAlreadyCreated(allTypesOfLevelItems, typeOfItem))
        {
            FindItemObject findItem = new FindItemObject(targetCount, currentFinding, typeOfItem, target, textTargetCount);
            for (int i = 0; i < poolParent.transform.childCount; i++)
            {
                findItem.AllItemObjects.Add(poolParent.transform.GetChild(i).gameObject);

                for (int j = 0; j < poolParent.transform.GetChild(i).transform.childCount; j++)
                {
                    findItem.AllItemObjects.Add(poolParent.transform.GetChild(i).transform.GetChild(j).gameObject);
                }
            }
            allTypesOfLevelItems.Add(findItem);
        }
        else
        {
            FindItemObject findItem = GetFindItemType(allTypesOfLevelItems, typeOfItem);
            findItem.AllItemObjects.Clear();
            for (int i = 0; i < poolParent.transform.childCount; i++)
            {
                findItem.AllItemObjects.Add(poolParent.transform.GetChild(i).gameObject);

                for (int j = 0; j < poolParent.transform.GetChild(i).transform.childCount; j++)
                {
                    findItem.AllItemObjects.Add(poolParent.transform.GetChild(i).transform.GetChild(j).gameObject);
                }
            }
        }
    }
    //
    //BALLOON LEVEL REGION -> ENDS
    //
    #endregion


    #region HERO_LEVEL_COMMON
    //
    //FROM HERO LEVEL -> STARTS
    //

    public Tween TouchController(Collider2D _touchedCollider, List<FindItemObject> ItemsToFindList, bool canvasToParent = false)
    {
        // Holds the tapped collider's name in lower case, not a scene name.
        string sceneName = _touchedCollider.name.ToLower();
        Scene scene = SceneManager.GetActiveScene();

        // A tap counts only on an object whose name contains the first four letters of the active
        // scene's name, compared without regard to case. The scene name needs at least four
        // characters for Substring.
        if (sceneName.Contains(scene.name.ToLower().Substring(0, 4)))
        {
            foreach (FindItemObject item in ItemsToFindList)
            {
                if (_touchedCollider.name.ToLower().Contains(item.typeOfItem.ToString().ToLower()))
                {
                    foreach (GameObject currentItem in item.AllItemObjects)
                    {
                        // Requires an exact case-insensitive name match and more items remaining
                        // than are already in flight. Example: with target 1 and one object flying
                        // (current 1), further taps are rejected until OnObjectTaken brings the
                        // target to 0.
                        if ((_touchedCollider.name.ToLower() == currentItem.name.ToLower()) &
                            (item.targetFindingCount > 0 && item.targetFindingCount > item.currentFindingCount))
                        {
                            _currentTypeFindingObject = item;
                            _currentFindingObject = currentItem;

                            // A non-null zero-delay tween that ignores time scale signals a hit;
                            // null means the tap matched nothing.
                            return DOVirtual.DelayedCall(0, () => { }, true);
                        }
                    }
                }
            }
        }
        return null;
    }

    public virtual Tween FindingItemObject(float itemMovingspeed)
    {
        // Copied to locals so that the completion callback still handles this object if another
        // tap overwrites the shared fields in the meantime.
        FindItemObject currentObjectType = _currentTypeFindingObject;
        GameObject currentObject = _currentFindingObject;

        currentObjectType.incrementCurrentCount();
        // Disabling the collider keeps the flying object from being tapped again.
        currentObject.GetComponent<CircleCollider2D>().enabled = false;
        Vector3 targetItemPosition = new Vector3(currentObjectType.itemLogoTarget.position.x, currentObjectType.itemLogoTarget.position.y, 0.0f);
        float itemDistance = Vector3.Distance(currentObject.transform.position, targetItemPosition);
        float punchAnimDuration = 1.0f;
        // Travel time scales with distance. For example, 6 units at speed 3 take 2 s, which makes
        // 3 s in total with the 1 s punch.
        float itemMovingDuration = itemDistance / itemMovingspeed;

        SpriteRenderer backgroundItemRenderer = currentObject.GetComponent<SpriteRenderer>();
        // Raised by 15 sorting steps so the object draws above the scene while it flies.
        backgroundItemRenderer.sortingOrder += 15;

        Sequence tweenSequence = DOTween.Sequence();
        Vector3 tempItemScale = currentObject.transform.localScale;
        tweenSequence.Append(currentObject.transform.DOPunchScale(new Vector3(tempItemScale.x + 0.5f, tempItemScale.y + 0.5f, 1.0f), punchAnimDuration, 0, 0.0f)).SetEase(Ease.Linear)
                     .Append(currentObject.transform.DOMove(targetItemPosition, itemMovingDuration)).OnComplete(() =>
                        {
                            OnObjectTaken(currentObjectType, currentObject);
                        }
                    );
        // The returned delay matches the sequence length, so callers can wait for the flight to
        // finish without holding the sequence.
        return DOVirtual.DelayedCall(punchAnimDuration + itemMovingDuration, () => { }, true);

    }

    /// <summary>
    /// True when every group is marked found; an empty list also yields true.
    /// </summary>
    protected bool IsAllObjectsFound(List<FindItemObject> ItemsToFindList)
    {
        for (int i = 0; i < ItemsToFindList.Count; i++)
        {
            if (!ItemsToFindList[i].ItemIsFound)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Completes a catch by reducing both the remaining count and the in-flight count by one.
    /// Example: target 3 and current 1 become target 2 and current 0. When the target reaches 0 or
    /// below, the type is marked found, and with moveUp its logo slides up 3 units over 1 s.
    /// </summary>
    public void OnObjectTaken(FindItemObject currentObjectType, GameObject currentObject, bool moveUp = true)
    {
        currentObject.SetActive(false);

        currentObjectType.decrementTargetCount();
        currentObjectType.decrementCurrentCount();
        currentObjectType.UpdateObjectsCount();

        if (currentObjectType.targetFindingCount <= 0)
        {
            currentObjectType.ItemIsFound = true;
            if (moveUp)
            {
                currentObjectType.itemLogoTarget.DOMoveY(currentObjectType.itemLogoTarget.position.y + 3.0f, 1.0f);
            }
        }
    }

    /// <summary>
    /// make blink
    /// </summary>
    public void ShowHelpObject(GameObject helpItemObject)
    {
        // Unity's object truth test also skips objects that have been destroyed.
        if (helpItemObject)
        {
            Sequence tweenSequence = DOTween.Sequence();
            // Expects the illuminator to be the object's first child and to have a SpriteRenderer.
            // Its sorting order is raised one step less than the object's, so it stays just behind
            // the object.
            GameObject illuminator = helpItemObject.transform.GetChild(0).gameObject;
            SpriteRenderer objSprite = helpItemObject.GetComponent<SpriteRenderer>();
            objSprite.sortingOrder += 15;
            SpriteRenderer illuminatorSprite = illuminator.GetComponent<SpriteRenderer>();
            illuminatorSprite.sortingOrder += 14;
            // Plays three 0.5 s punches. The illuminator is shown when the sequence starts, and it
            // is hidden and both sorting orders are restored when the third punch completes.
            tweenSequence.Append(helpItemObject.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 0, 0.0f))
                        .OnStart(() => 
                            { 
                                illuminator.SetActive(true);
                            })
                        .Append(helpItemObject.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 0, 0.0f))
                        .Append(helpItemObject.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 0, 0.0f)
                        .OnComplete(() => {
                            illuminator.SetActive(false);
                            objSprite.sortingOrder -= 15;
                            illuminatorSprite.sortingOrder -= 14;
                        }));
        }
    }

    public GameObject FindHelpObject(List<FindItemObject> _allLevelItems)
    {
        // Picks the last unfound group in list order and returns the first still-active object
        // placed for it; First throws if that group has no active object. Returns null when every
        // group is found or the list is empty.
        if (AvailableWasntFindItem(_allLevelItems))
        {
            FindItemObject helpTypeItemObject = _allLevelItems.Last((item) => !item.ItemIsFound);

            return helpTypeItemObject.ItemObjectsOnScene.First((helpTypeObject) => helpTypeObject.activeSelf);
        }
        return null;
    }

    private bool AvailableWasntFindItem(List<FindItemObject> _allLevelItems)
    {
        for (int i = 0; i < _allLevelItems.Count; i++)
        {
            if (!_allLevelItems[i].ItemIsFound)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region For_ultimately_hard_level18
    /// <summary>
    /// Places exactly one object, or one berry bush, per type, using the same spacing rule as
    /// InitFindTypeObjects. The loop ends only once that one object is placed.
    /// </summary>
    public void InitFindTypeObjectsOnPart(List<FindItemObject> findTypesPool, float radius)
    {
        foreach (FindItemObject item in findTypesPool) //init list from item list
        {
            int counter = 0;

            int countOfRandomItemObjects = RandomItemObjectsCount(item.targetFindingCount);

            if (counter < 1)
            {
                do
                {
                    int objId = Random.Range(0, item.AllItemObjects.Count);
                    //checks that object is free and doesnt exist other object around
                    if (item.typeOfItem != ItemsToFind.FOREST_BLUEBERRIES)
                    {
                        if (!item.AllItemObjects[objId].activeSelf &&
                            Physics2D.OverlapCircleAll(item.AllItemObjects[objId].transform.position, radius).Length == 0)
                        {
                            item.ItemObjectsOnScene.Add(item.AllItemObjects[objId]);
                            item.AllItemObjects[objId].SetActive(true);
                            counter++;
                        }
                        else
                        {
                            objId = Random.Range(0, item.AllItemObjects.Count);
                        }
                    }
                    else if (item.typeOfItem == ItemsToFind.FOREST_BLUEBERRIES)
                    {
                        if (!item.AllItemObjects[objId].activeSelf &&
                            Physics2D.OverlapCircleAll(item.AllItemObjects[objId].transform.position, radius).Length == 0 &&
                                    item.AllItemObjects[objId].name.Contains("bush"))
                        {
                            item.AllItemObjects[objId].SetActive(true);
                            for (int i = 0; i < item.AllItemObjects[objId].transform.childCount; i++)
                            {
                                item.ItemObjectsOnScene.Add(item.AllItemObjects[objId].transform.GetChild(i).gameObject);
                                item.AllItemObjects[objId].transform.GetChild(i).gameObject.SetActive(true);
                            }
                            counter++;
                        }
                        else
                        {
                            objId = Random.Range(0, item.AllItemObjects.Count);
                        }
                    }
                }
                while (counter < 1);
            }
        }
    }

    public void InitFindItemTypeOnPart(List<FindItemObject> allTypesOfLevelItems, GameObject poolParent, int targetCount, int currentFinding, ItemsToFind typeOfItem, Transform target, Text textTargetCount = null)
    {
        // Creates a group from the direct children of poolParent. If a group of this type already
        // exists, only its candidate list is cleared and refilled, and its counts and text are
        // kept.
        if (!FindItemAlreadyCreated(allTypesOfLevelItems, typeOfItem))
        {
            FindItemObject findItem = new FindItemObject(targetCount, currentFinding, typeOfItem, target, textTargetCount);
            for (int i = 0; i < poolParent.transform.childCount; i++)
            {
                findItem.AllItemObjects.Add(poolParent.transform.GetChild(i).gameObject);
            }
            allTypesOfLevelItems.Add(findItem);
        }
        else
        {
            FindItemObject findItem = GetFindItemType(allTypesOfLevelItems, typeOfItem);
            findItem.AllItemObjects.Clear();
            for (int i = 0; i < poolParent.transform.childCount; i++)
            {
                findItem.AllItemObjects.Add(poolParent.transform.GetChild(i).gameObject);
            }
        }
    }

    private FindItemObject GetFindItemType(List<FindItemObject> allTypesOfLevelItems, ItemsToFind typeOfItem)
    {
        // Matches on a substring of the stored name, so a stored type name that merely contains
        // the requested one also matches; First returns the earliest such group.
        return allTypesOfLevelItems.First((type) => type.itemTypeName.Contains(typeOfItem.ToString()));
    }

    private bool FindItemAlreadyCreated(List<FindItemObject> allTypesOfLevelItems, ItemsToFind typeOfItem)
    {
        return allTypesOfLevelItems.Any((type) => type.itemTypeName.Contains(typeOfItem.ToString()));
    }
    #endregion
}
