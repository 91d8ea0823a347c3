/*
 * Base for hidden-object scenes. Each item type is a FindItemObject whose pool holds the children
 * of a parent object, and the Init methods activate a random subset of that pool on the scene. A
 * tap runs through TouchController, which records the tapped object in two protected fields.
 * FindingItemObject then reads those fields and flies the object to its type's logo. When the
 * flight ends, OnObjectTaken lowers the remaining count and marks the type found once that count
 * reaches zero. The HELP methods pick an active object of the last unfound type and pulse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using DG.Tweening;

public class BaseFinderController : BaseSceneController
{
	protected Vector3 helpObjectStartScale;
	protected bool isShowingHelp = false;
	protected Sequence helperSequence;

	/// <summary>
	/// The State setter raises OnStateChangedEvent directly, so a handler has to be attached before
	/// State is first assigned.
	/// </summary>
	private FinderStates _state;
	protected delegate void OnStateChanged(FinderStates state);
	protected event OnStateChanged OnStateChangedEvent;
	protected FinderStates State
	{
		get { return _state; }
		set
		{
			_state = value;
			OnStateChangedEvent(value);
		}
	}

	protected enum FinderStates
	{
		STATE_TOUCH_ON_FIND_OBJECT, NONE
	}

	/// <summary>
	/// One item type to find. targetFindingCount is how many are still left to collect, and
	/// currentFindingCount is how many are flying to the logo right now. ItemObjectsOnScene lists
	/// only the pool objects that the Init methods activated.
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
		public string itemTypeName { get; private set; }

		public FindItemObject (int targetValue, int currentFinding, ItemsToFind itemType, Transform target, Text textcount)
		{
			TextCount = textcount;
			targetFindingCount = targetValue;
			currentFindingCount = currentFinding;
			typeOfItem = itemType;
			itemLogoTarget = target;
			itemTypeName = itemType.ToString();
		}

		public void decrementCurrentCount ()
		{ currentFindingCount--; }
		public void incrementCurrentCount ()
		{ currentFindingCount++; }

		public void decrementTargetCount ()
		{ targetFindingCount--; }
		public void incrementTargetCount ()
		{ targetFindingCount++; }

		public void UpdateObjectsCount()
		{
            if (TextCount)
            {
                // обновляем UI к-во
                TextCount.text = targetFindingCount.ToString();
            }
		}
	}

	#region Init
	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the first draw is 1–4, and redraws go on
	/// until the count reaches the target. For example, a target of 6 redraws from 1–6 until it
	/// gets 6. A target of 3 gives 3 or 4. Any target of 1 or less keeps the first draw.
	/// </summary>
	private int RandomItemObjectsCount (int itemTargetCount)
	{
		int count = UnityEngine.Random.Range (1, 5);
		while (count < itemTargetCount)
		{ count = UnityEngine.Random.Range (1, Mathf.Max (5, itemTargetCount + 1)); }
		return count;
	}

	// An object of the type that can still be put on the scene: inactive, with nothing around it (blueberries grow on bushes only).
	public static bool CanSpawnAt (ItemsToFind typeOfItem, GameObject item, float radius)
	{
		// A candidate must be inactive and have no collider within radius of its position. For
		// blueberries, its name must also contain "bush".
		return !item.activeSelf && Physics2D.OverlapCircleAll (item.transform.position, radius).Length == 0
			&& (typeOfItem != ItemsToFind.FOREST_BLUEBERRIES || item.name.Contains ("bush"));
	}

	// COMMON
	// Coords - valid
	public void InitFindTypeObjects (List<FindItemObject> findTypesPool, float radius)
	{
		// Spawns a random count per type, at least its target. It picks random pool indices and
		// activates each one that passes the same checks as CanSpawnAt. The loop stops early when
		// no candidate is left, so fewer objects than planned can appear. The pool must not be
		// empty, because index 0 is read even when Count is 0.
		foreach (FindItemObject findType in findTypesPool)
		{
			int lastSpawnedIndex = 0;
			int countToSpawn = RandomItemObjectsCount (findType.targetFindingCount);
			if (lastSpawnedIndex < countToSpawn)
			{
				do
				{
					int index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
					if (findType.typeOfItem != ItemsToFind.FOREST_BLUEBERRIES)
					{
						if (!findType.AllItemObjects [index].activeSelf)
						{
							//test coords
							if (Physics2D.OverlapCircleAll (findType.AllItemObjects [index].transform.position, radius).Length == 0 )
							{
								findType.ItemObjectsOnScene.Add (findType.AllItemObjects [index]);
								findType.AllItemObjects [index].SetActive (true);
								lastSpawnedIndex++;
							}
							else
								index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
						}
					}
					else if (findType.typeOfItem == ItemsToFind.FOREST_BLUEBERRIES)
					{
						//test coords
						if (!findType.AllItemObjects [index].activeSelf &&
							Physics2D.OverlapCircleAll (findType.AllItemObjects [index].transform.position, radius).Length == 0
							&& findType.AllItemObjects [index].name.Contains ("bush"))
						{
							// A blueberry bush counts as one spawn but adds every child to
							// ItemObjectsOnScene, so the scene can hold more berries than
							// countToSpawn.
							findType.AllItemObjects [index].SetActive (true);
							// обяъекты на спрайте куста
							for (int i = 0; i < findType.AllItemObjects [index].transform.childCount; i++)
							{
								findType.ItemObjectsOnScene.Add (findType.AllItemObjects [index].transform.GetChild (i).gameObject);
								findType.AllItemObjects [index].transform.GetChild (i).gameObject.SetActive (true);
							}
							lastSpawnedIndex++;
						}
						else
							index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
					}
				} while (lastSpawnedIndex < countToSpawn && findType.AllItemObjects.Any (item => CanSpawnAt (findType.typeOfItem, item, radius)));
			}
		}
	}
	// Coords - valid - FIXED
	public void InitFindTypeObjectsFixedCounts (List<FindItemObject> findTypesPool, float radius)
	{
		// Same placement rules as the random-count overload, but it aims for exactly
		// targetFindingCount spawns per type, or fewer if candidates run out.
		foreach (var findType in findTypesPool)
		{
			int lastSpawnedIndex = 0;
			int countToSpawn = findType.targetFindingCount;
			if (lastSpawnedIndex < countToSpawn)
			{
				do
				{
					int index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
					if (findType.typeOfItem != ItemsToFind.FOREST_BLUEBERRIES)
					{
						if (!findType.AllItemObjects [index].activeSelf)
						{
							//test coords
							if (Physics2D.OverlapCircleAll (findType.AllItemObjects [index].transform.position, radius).Length == 0 )
							{
								findType.ItemObjectsOnScene.Add (findType.AllItemObjects [index]);
								findType.AllItemObjects [index].SetActive (true);
								lastSpawnedIndex++;
							}
							else
								index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
						}
					}
					else if (findType.typeOfItem == ItemsToFind.FOREST_BLUEBERRIES)
					{
						//test coords
						if (!findType.AllItemObjects [index].activeSelf &&
							Physics2D.OverlapCircleAll (findType.AllItemObjects [index].transform.position, radius).Length == 0
							&& findType.AllItemObjects [index].name.Contains ("bush"))
						{
							findType.AllItemObjects [index].SetActive (true);
							// обяъекты на спрайте куста
							for (int i = 0; i < findType.AllItemObjects [index].transform.childCount; i++)
							{
								findType.ItemObjectsOnScene.Add (findType.AllItemObjects [index].transform.GetChild (i).gameObject);
								findType.AllItemObjects [index].transform.GetChild (i).gameObject.SetActive (true);
							}
							lastSpawnedIndex++;
						}
						else
							index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
					}
				} while (lastSpawnedIndex < countToSpawn && findType.AllItemObjects.Any (item => CanSpawnAt (findType.typeOfItem, item, radius)));
			}
		}
	}


	/// <summary>
	/// Variant with no overlap or bush check: any inactive pool object can be activated, until the
	/// random count is reached or every object is active.
	/// </summary>
	public void InitFindTypeObjects (List<FindItemObject> findTypesPool)
	{
		foreach (FindItemObject findType in findTypesPool)
		{
			int lastSpawnedIndex = 0;
			int countToSpawn = RandomItemObjectsCount (findType.targetFindingCount);
			if (lastSpawnedIndex < countToSpawn)
			{
				do
				{
					int index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
					if (!findType.AllItemObjects [index].activeSelf)
					{
							findType.ItemObjectsOnScene.Add (findType.AllItemObjects [index]);
							findType.AllItemObjects [index].SetActive (true);
							lastSpawnedIndex++;
					}
					else
						index = UnityEngine.Random.Range (0, findType.AllItemObjects.Count);
				} while (lastSpawnedIndex < countToSpawn && findType.AllItemObjects.Any (item => !item.activeSelf));
			}
		}
	}

	/// <summary>
	/// Registers a type whose pool is the direct children of poolParent, in their sibling order.
	/// Nothing is activated here.
	/// </summary>
	public void InitFindItemType (List<FindItemObject> allTypesOfLevelItems, GameObject poolParent, int targetCount, int currentFinding, 
		ItemsToFind typeOfItem, Transform target, Text textTargetCount = null)
	{
		FindItemObject newType = new FindItemObject (targetCount, currentFinding, typeOfItem, target, textTargetCount);
		// Инициализация пула объектов искомого типа 
		for(int i = 0; i < poolParent.transform.childCount; i++)
		{ newType.AllItemObjects.Add (poolParent.transform.GetChild (i).gameObject); }
		allTypesOfLevelItems.Add (newType);
	}
	#endregion Init
	/// <summary>
	/// Three filters apply in turn. The collider name must contain the first four letters of the
	/// active scene's name, so scene names need at least four characters or Substring throws. It
	/// must also contain the type name, and it must exactly match a pool object's name, all
	/// compared in lowercase. A hit is accepted only while the number already flying is below the
	/// number still left. It then returns an instant tween, and a miss returns null.
	/// </summary>
	protected virtual Tween TouchController (Collider2D _touchedCollider, List<FindItemObject> ItemsToFindList, bool canvasToParent = false)
	{
		if (_touchedCollider.name.ToLower ().Contains(SceneManager.GetActiveScene().name.ToLower().Substring(0, 4)))
		{
			foreach (FindItemObject type in ItemsToFindList)
			{
				if (_touchedCollider.name.ToLower ().Contains (type.typeOfItem.ToString ().ToLower ()))
				{
					foreach (GameObject obj in type.AllItemObjects)
					{
						// если кликнули по объекту искомого типа
						if (_touchedCollider.name.ToLower () == obj.name.ToLower () && type.targetFindingCount > 0 && type.targetFindingCount > type.currentFindingCount)
						{
							// FindingItemObject reads these two fields, so it must only run after
							// this method has returned a non-null tween.
							_currentTypeFindingObject = type;
							_currentFindingObject = obj;

							return DOVirtual.DelayedCall (0, delegate {});
						}

					}
				}
			}
		}
		return null;
	}

    protected FindItemObject _currentTypeFindingObject;
    protected GameObject _currentFindingObject;
    protected virtual Tween FindingItemObject (float itemMovingspeed)
	{
		FindItemObject currentObjectType = _currentTypeFindingObject;
		GameObject currentObject = _currentFindingObject;
		// Counts the item as in flight at once, so rapid taps cannot claim more items than remain.
		// The disabled collider keeps this object from being tapped again.
		currentObjectType.incrementCurrentCount ();
        currentObject.GetComponent<CircleCollider2D>().enabled = false;
        Vector3 distance = new Vector3 (currentObjectType.itemLogoTarget.position.x, currentObjectType.itemLogoTarget.position.y, 0);

		float dist = Vector3.Distance (currentObject.transform.position, distance);
		float punchTime = 1; // литерал - шаблонное анимационное значение
		// Flight time scales with distance, for example 6 units at speed 3 gives 2 s. With the 1 s
		// punch, the returned delay lasts 3 s.
		float moveTime = dist / itemMovingspeed;

		// костыль для коректной работы сорт. слоев спрайта
		SpriteRenderer spr = currentObject.GetComponent<SpriteRenderer> ();
		// OnObjectTaken subtracts the same 15 only when a startObject is passed, and this path
		// passes null.
		spr.sortingOrder = spr.sortingOrder + 15;

		Sequence seq = DOTween.Sequence ();
        var scale = currentObject.transform.localScale;
        currentObject.GetComponent<SpriteRenderer> ().sortingLayerName = "Canvas";
        seq.Append(currentObject.transform.DOPunchScale(new Vector3(scale.x + 0.5f, scale.y + 0.5f, 1f), punchTime, 0, 0f))
            .SetEase(Ease.Linear)
            .Append (currentObject.transform.DOMove (distance, moveTime)).OnComplete (()=> { OnObjectTaken (currentObjectType, currentObject, null); });
        // The caller gets a plain delay of the same length as the sequence, not the sequence
        // itself.
        return DOVirtual.DelayedCall (punchTime + moveTime, delegate {});
	}

	/// <summary>
	/// An empty list counts as all found.
	/// </summary>
	protected bool IsAllObjectsFound(List<FindItemObject> ItemsToFindList)
	{
		for (int i = 0; i < ItemsToFindList.Count; i++)
		{
			if (!ItemsToFindList [i].ItemIsFound)
				return false;
		}

		return true;
	}

	/// <summary>
	/// With a target of 3 and nothing in flight, a tap raises the in-flight count to 1, and this
	/// method then leaves target 2 and in-flight 0. With a startObject, the item is reparented to
	/// it and its sorting order and its first child's order are restored. The logo rises 180 local
	/// units only when the last item of the type is taken.
	/// </summary>
	protected virtual void OnObjectTaken (FindItemObject currentObjectType, GameObject currentObject, Transform startObject = null, bool moveUp = true)
	{
		// Отлавливаем момент нахождения и дисейблим объект - уникальный спрайт сбоку
		currentObject.SetActive (false);

		// уменьшаем к-во искомых обьектов
		currentObjectType.decrementTargetCount ();
		// устанавливаем к-во найденных
		currentObjectType.decrementCurrentCount ();
		// обновляем UI к-во
		currentObjectType.UpdateObjectsCount();

		if (startObject)
		{
			currentObject.transform.SetParent (startObject);
			currentObject.transform.localPosition = Vector3.zero;
			// вернем на место
			SpriteRenderer spr = currentObject.GetComponent<SpriteRenderer> ();
			spr.sortingOrder = spr.sortingOrder - 15;
			currentObject.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = currentObject.GetComponent<SpriteRenderer>().sortingOrder - 1;
		}

		// Если найдены ВСЕ экземпляры объекта поиска
		if (currentObjectType.targetFindingCount <= 0)
		{
			AudioPlayer.Instance.Play ("galochka", 0f, 1f, false);
			currentObjectType.ItemIsFound = true;
			// Анимируем логотип найденого объекта
			var spr = currentObjectType.itemLogoTarget;

            if (moveUp)
            {
                spr.DOLocalMoveY(spr.localPosition.y+180,0.8f);
            }
		}

	}
    #region HELP
    /// <summary>
    /// Three 1 s punches at sorting order 200. When the sequence completes, the saved order is
    /// restored and isShowingHelp is cleared.
    /// </summary>
    public void ShowHelpObject(GameObject helpItemObject)
    {
        if (helpItemObject)
        {
            isShowingHelp = true;
            helpObjectStartScale = helpItemObject.transform.localScale;
            // Show shake animation
            helperSequence = DOTween.Sequence();
            int helpItemStartOrder = helpItemObject.GetComponent<SpriteRenderer>().sortingOrder;
            helpItemObject.GetComponent<SpriteRenderer>().sortingOrder = 200;
            helperSequence
                    .Append(helpItemObject.transform.DOPunchScale(helpItemObject.transform.localScale * 1.05f, 1f))
                    .Append(helpItemObject.transform.DOPunchScale(helpItemObject.transform.localScale * 1.05f, 1f))
                    .Append(helpItemObject.transform.DOPunchScale(helpItemObject.transform.localScale * 1.05f, 1f)).OnComplete(() => {
                        isShowingHelp = false;
                        helpItemObject.GetComponent<SpriteRenderer>().sortingOrder = helpItemStartOrder;
                    });

        }
    }

    /// <summary>
    /// Must follow ShowHelpObject, which creates helperSequence. Kill(true) completes the sequence
    /// first, so its completion callback still restores the order and the flag. The scale then
    /// eases back to the saved value over 0.5 s.
    /// </summary>
    public Tween StopShowingHelp(GameObject helpItemObject)
    {
        if(helpItemObject)
        {
            helperSequence.Kill(true);
            return helpItemObject.transform.DOScale(helpObjectStartScale, 0.5f);
        }
        return null;
    }

    public GameObject FindHelpObject(List<FindItemObject> _allLevelItems)
    {
        //Last not found object type in _allLevelItems
        if (AvailableWasntFindItem(_allLevelItems))
        {
            // First throws InvalidOperationException if the chosen type has no active object left
            // in ItemObjectsOnScene.
            FindItemObject lastType = _allLevelItems.Last(item => item.ItemIsFound == false);
            return lastType.ItemObjectsOnScene.First(helpTypeObject => helpTypeObject.activeSelf == true);
        }
        return null;
    }

    private bool AvailableWasntFindItem(List<FindItemObject> _allLevelItems)
    {
        for (int i = 0; i < _allLevelItems.Count; i++)
        {
            if (_allLevelItems[i].ItemIsFound == false)
            {
                return true;
            }
        }
        return false;
    }
    #endregion HELP

    #region Utilities
    /// <summary>
    /// Only the type name is lowercased, so callers are expected to pass objName already in
    /// lowercase. Matching uses Contains, so the first type whose name appears inside objName wins.
    /// </summary>
    protected bool IsObjectOfSomeFindType(string objName, List<FindItemObject> findTypesPool)
	{
		for(int i = 0; i < findTypesPool.Count; i++)
		{
			if (objName.Contains (findTypesPool[i].itemTypeName.ToLower ()))
				return true;
		}
		return false;
	}
	protected FindItemObject GetFindTypeByObjectName (string objName, List<FindItemObject> findTypesPool)
	{
		for(int i = 0; i < findTypesPool.Count; i++)
		{
			if (objName.Contains (findTypesPool[i].itemTypeName.ToLower ()))
				return findTypesPool[i];
		}
		return null;
	}
	/// <summary>
	/// Unlike the method above, this match is case-sensitive against the enum name.
	/// </summary>
	protected FindItemObject GetFindTypeByEnum (string objName, List<FindItemObject> findTypesPool)
	{
		for(int i = 0; i < findTypesPool.Count; i++)
		{
			if (objName.Contains (findTypesPool[i].itemTypeName))
				return findTypesPool[i];
		}
		return null;
	}

	/// <summary>
	/// Throws if no type matches. FindItemAlreadyCreated can be called first to check.
	/// </summary>
	protected FindItemObject GetFindItemType (List<FindItemObject> allTypesOfLevelItems, ItemsToFind typeOfItem)
	{ return allTypesOfLevelItems.First (type => type.itemTypeName.Contains (typeOfItem.ToString ())); }

	protected bool FindItemAlreadyCreated (List<FindItemObject> allTypesOfLevelItems, ItemsToFind typeOfItem)
	{ return allTypesOfLevelItems.Any (type => type.itemTypeName.Contains (typeOfItem.ToString ())); }

	/// <summary>
	/// Returns the first object whose name contains objName and throws if none does.
	/// </summary>
	protected GameObject GetItemObjectByType (string objName, List<GameObject> allObjectsOfType)
	{ return allObjectsOfType.First (item => item.name.Contains (objName)); }
	#endregion Utilities
}
