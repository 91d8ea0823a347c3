/*
 * Populates a forest section with collectibles by turning on one random, unobstructed child in
 * each mushroom pool and each berry pool, and later turning them off again. ActivateObjects
 * shuffles the two serialized pool lists and walks them in that order. Pools handled first claim
 * space before later ones run their overlap test. ClearPart deactivates the active pool children,
 * which makes them candidates again, because activation only considers inactive children.
 * FillFindObjectsPools separately looks up named pool transforms under allItemsPool and stores
 * them in the private fields.
 */
using OBTAVEL_Prototype;
using System.Collections.Generic;
using UnityEngine;

public class ForestPart : BaseFinderController
{
    /// <summary>
    /// Each entry is a pool parent whose direct children are the mushroom candidates;
    /// ActivateMushrooms enables at most one child per entry.
    /// </summary>
    [SerializeField] List<Transform> _mushrooms;
    /// <summary>
    /// Each entry is a pool parent of berry candidates; only children whose name contains "bush"
    /// can be enabled, together with their own children.
    /// </summary>
    [SerializeField] List<Transform> _barries;
    private Transform _strawberryPool;
    private Transform _cranberryPool;
    private Transform _blueberryPool;
    private Transform _rubusPool;
    private Transform _ribesPool;
    private Transform _chamaemorusPool;

    private Transform _blackberryPool;
    private Transform _raspberryPool;
    private Transform _hippophaePool;
    private Transform _crataegusPool;

    private Transform _chanterellePool;
    private Transform _dubovikPool;
    private Transform _boletusPool;
    private Transform _badiusPool;
    private Transform _gyroporusPool;
    private Transform _edulisPool;
    private Transform _lycoperdonPool;
    private Transform _cibariusPool;
    private Transform _armillariaPool;
    private Transform _pleurotusPool;

    /// <summary>
    /// Transform.Find returns null when a path is absent, so a pool missing from the hierarchy
    /// leaves its field null instead of throwing.
    /// </summary>
    public void FillFindObjectsPools()
    {
        //for barries
        _strawberryPool = transform.Find("allItemsPool/forest_strawberryPool");
        _cranberryPool = transform.Find("allItemsPool/forest_cranberryPool");
        _blueberryPool = transform.Find("allItemsPool/forest_blueberriesPool");
        _rubusPool = transform.Find("allItemsPool/forest_rubusPool");
        _ribesPool = transform.Find("allItemsPool/forest_ribesPool");
        _chamaemorusPool = transform.Find("allItemsPool/forest_chamaemorusPool");

        _blackberryPool = transform.Find("allItemsPool/forest_blackberryPool");
        _raspberryPool = transform.Find("allItemsPool/forest_raspberryPool");
        _hippophaePool = transform.Find("allItemsPool/forest_hippophaePool");
        _crataegusPool = transform.Find("allItemsPool/forest_crataegusPool");

        //for mushrooms
        _chanterellePool = transform.Find("allItemsPool/forest_chanterellePool");
        _dubovikPool = transform.Find("allItemsPool/forest_dubovikPool");
        _boletusPool = transform.Find("allItemsPool/forest_boletusPool");
        _badiusPool = transform.Find("allItemsPool/forest_badiusPool");
        _gyroporusPool = transform.Find("allItemsPool/forest_gyroporusPool");
        _edulisPool = transform.Find("allItemsPool/forest_edulisPool");
        _lycoperdonPool = transform.Find("allItemsPool/forest_lycoperdonPool");
        _cibariusPool = transform.Find("allItemsPool/forest_cibariusPool");
        _armillariaPool = transform.Find("allItemsPool/forest_armillariaPool");
        _pleurotusPool = transform.Find("allItemsPool/forest_pleurotusPool");
    }

    public void ActivateObjects()
    {
        // The shuffled order decides which pool claims a spot first, since later overlap tests can
        // detect colliders on items enabled earlier in this pass.
        _mushrooms = _mushrooms.Shuffle();
        foreach (var mushroomsObjectsPool in _mushrooms)
        {
            ActivateMushrooms(mushroomsObjectsPool);
        }

        _barries = _barries.Shuffle();
        foreach (var barriesObjectPool in _barries)
        {
            ActivateBarries(barriesObjectPool);
        }
    }

    /// <summary>
    /// Switches off the active children of every mushroom and berry pool, so the next
    /// ActivateObjects can choose among all of them again.
    /// </summary>
    public void ClearPart()
    {
        foreach (var mushroomsObjectsPool in _mushrooms)
        {
            ClearPartMushroomsObjects(mushroomsObjectsPool);
        }
        foreach (var mushroomsObjectsPool in _barries)
        {
            ClearPartBarriesObjects(mushroomsObjectsPool);
        }

    }

    /// <summary>
    /// Samples children without replacement until one is enabled. For example, with children
    /// [0,1,2], child 1 is drawn but is already active, so it is dropped, leaving [0,2]. Child 0 is
    /// then drawn with nothing within 0.32 units, so it is enabled and the loop ends. An empty
    /// pool, or one where every child is active or blocked, enables nothing.
    /// </summary>
    private void ActivateMushrooms(Transform poolParent)
    {
        int count = 0;
        if (count < 1)
        {
            // Indices still eligible for a draw; each rejected index is removed so it is never
            // drawn twice.
            List<int> childs = new();
            for (int i = 0; i < poolParent.childCount; i++)
                childs.Add(i);

            do
            {
                if (childs.Count > 0)
                {
                    // choose random child
                    int idx = Random.Range(0, childs.Count);
                    GameObject item = poolParent.GetChild(childs[idx]).gameObject;

                    // OverlapCircleAll reports any enabled 2D collider within 0.32 world units of
                    // the child, so an occupied spot rejects the candidate.
                    if (!item.activeSelf && Physics2D.OverlapCircleAll(item.transform.position, 0.32f).Length == 0)
                    {
                        item.SetActive(true);
                        count++;
                    }
                    else
                    {
                        // Remove matches by value, and because the indices are unique this drops
                        // exactly the rejected candidate.
                        childs.Remove(childs[idx]);
                        idx = Random.Range(0, childs.Count);
                    }

                }
                else
                {
                    break;
                }
            }
            while (count < 1 && childs.Count > 0);
        }
    }

    /// <summary>
    /// Same draw-without-replacement search as ActivateMushrooms, but with a wider 0.4-unit
    /// clearance and a name filter.
    /// </summary>
    private void ActivateBarries(Transform poolParent)
    {
        int count = 0;
        if (count < 1)
        {
            List<int> childs = new();
            for (int i = 0; i < poolParent.childCount; i++)
                childs.Add(i);

            do
            {
                if (childs.Count > 0)
                {
                    // choose random child
                    int idx = Random.Range(0, childs.Count);
                    GameObject item = poolParent.GetChild(childs[idx]).gameObject;

                    // Contains is case-sensitive, so a child whose name has "Bush" but not "bush"
                    // never qualifies and is discarded.
                    if (!item.activeSelf &&
                        Physics2D.OverlapCircleAll(item.transform.position, 0.4f).Length == 0 &&
                        item.name.Contains("bush"))
                    {
                        item.SetActive(true);
                        // Only direct children are enabled here; deeper descendants keep their own
                        // active state.
                        for (int j = 0; j < item.transform.childCount; j++)
                        {
                            item.transform.GetChild(j).gameObject.SetActive(true);
                        }
                        count++;
                    }
                    else
                    {
                        childs.Remove(childs[idx]);
                        idx = Random.Range(0, childs.Count);
                    }

                }
                else
                {
                    break;
                }
            }
            while (count < 1 && childs.Count > 0);
        }
    }

    /// <summary>
    /// Turns off each active direct child of one mushroom pool; inactive children are left as they
    /// are.
    /// </summary>
    public void ClearPartMushroomsObjects(Transform ItemTypeOnPart)
    {
       for (int i = 0; i < ItemTypeOnPart.childCount; i++)
        {
            Transform item = ItemTypeOnPart.GetChild(i);
            if (item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    public void ClearPartBarriesObjects(Transform ItemTypeOnPart)
    {
        for (int i = 0; i < ItemTypeOnPart.childCount; i++)
        {
            Transform item = ItemTypeOnPart.GetChild(i);
            if (item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(false);
                // Children of bushes that were already inactive are not visited, so their state
                // stays as it was.
                for (int j = 0; j < item.childCount; j++)
                {
                    Transform secondItem = item.GetChild(j);
                    secondItem.gameObject.SetActive(false);
                }
            }
        }
    }
}
