/*
 * Wraps one tray GameObject of the forest feeding scene: its order_places slots, the food objects
 * added to it, its highlight child and its starting position. Slot use is tracked only through
 * names, where a slot whose name contains "_employed" counts as taken. Food is matched by name
 * substring and picked or moved by its x position relative to a customer's x. MoveTrayToPool sends
 * the tray back to the shared pool, clears the slot markers, returns the listed food to the
 * ForestController's ingredient pool and hides the tray.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using DG.Tweening;
using OBTAVEL_Prototype;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class ForestFeedingTray
{
    private ForestController _forestFeedingController;
    private List<Transform> _placesOnTray = new List<Transform>();
    private List<GameObject> _foodOnTray = new List<GameObject>();

    public Vector3 _startPosition { get; private set; }

    public GameObject _trayIllumination { get; private set; }

    public GameObject _trayObject { get; private set; }

    private Transform _allTraysPool;

    public bool foodIsMovingOnTray = false;

    
    public bool allorderOnTray { set; get; }

    /// <summary>
    /// Needs children named tray_illumination and order_places. The slots are stored in child
    /// order.
    /// </summary>
    public ForestFeedingTray(GameObject trayObject, Transform allTraysPool, ForestController fController)
    {
        _forestFeedingController = fController;
        _allTraysPool = allTraysPool;
        _startPosition = trayObject.transform.position;
        _trayObject = trayObject;
        _trayIllumination = trayObject.transform.Find("tray_illumination").gameObject;

        Transform orderPlaces = trayObject.transform.Find("order_places");
        for (int i = 0; i < orderPlaces.childCount; i++)
        {
            _placesOnTray.Add(orderPlaces.GetChild(i));
        }
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect the tray directly.
    /// </summary>
    public List<Transform> GetPlacesOntray()
    {
        return _placesOnTray;
    }

    public List<GameObject> GetFoodOntray()
    {
        return _foodOnTray;
    }

    /// <summary>
    /// Matches on a substring of the object name, so a type name that appears inside another name
    /// also matches.
    /// </summary>
    public bool IsOrderobjectOnTray(string itemtype)
    {
        foreach (var obj in _foodOnTray)
        {
            if (obj.name.Contains(itemtype))
                {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True as soon as any slot lacks the "_employed" marker.
    /// </summary>
    public bool FreePlacesIsAvailableOnTray()
    {
        for (int i = 0; i < _placesOnTray.Count; i++)
        {
            if (!_placesOnTray[i].name.Contains("_employed"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scale drops by a tenth for each unit between the two positions. With startpos 2 and
    /// currentpos 5 the scale is 0.7, and beyond 10 units it goes negative.
    /// </summary>
    public void TrayScaler(GameObject scaledObject, float startpos, float currentpos)
    {
        float scaler = 1 - Mathf.Abs((startpos - currentpos) / 10);
        scaledObject.transform.localScale = new Vector3(scaler, scaler, scaler);
    }


    /// <summary>
    /// LINQ First throws InvalidOperationException when every slot is taken, so callers should
    /// check FreePlacesIsAvailableOnTray first.
    /// </summary>
    public Transform CheckFreePlaceOnTray()
    {
        return _placesOnTray.First(trayplace => !trayplace.name.Contains("_employed"));
    }

    public void PutFoodOnTray(GameObject foodObject)
    {
        _foodOnTray.Add(foodObject);
    }

    /// <summary>
    /// True only when there are at least as many food items as slots and every item's parent name
    /// contains "traypoint".
    /// </summary>
    public bool IsAllFoodOnTray()
    {
        if (_foodOnTray.Count >= _placesOnTray.Count)
        {
            return _foodOnTray.All((food) => food.transform.parent.name.Contains("traypoint"));
        }
        return false;
    }

    /// <summary>
    /// Returns the food item on the customer's side: the lowest x when the customer is left of the
    /// tray, otherwise the highest x. Returns null when the tray is empty.
    /// </summary>
    public GameObject GetClosestOrderObject(float customerPos)
    {
        if (_foodOnTray.Count>0)
        {
            if (_foodOnTray.Count >= 1) 
            {
                if (customerPos < _trayObject.transform.position.x)
                {
                    // Min is recomputed for each element, and on a tie the first item in the list
                    // wins.
                    return _foodOnTray.First((item) => item.transform.position.x == _foodOnTray.Min((trayFood) => trayFood.transform.position.x));
                }
                else
                {
                    return _foodOnTray.First((item) => item.transform.position.x == _foodOnTray.Max((trayFood) => trayFood.transform.position.x));
                }
            }
            else
            {
                return _foodOnTray[0];
            }
        }
        return null;
    }

    /// <summary>
    /// Moves the food item farthest from the customer into the slot nearest the customer. A
    /// customer on the left gets the leftmost slot filled with the rightmost food.
    /// </summary>
    public void TakeFoodCloserOntray(float customerPos)
    {
        GameObject _pointForOrderObject = _placesOnTray[0].gameObject;
        GameObject _orderObject = null;

        if (_foodOnTray.Count > 0)
        {
            if (customerPos < _trayObject.transform.position.x)
            {
                 _pointForOrderObject  = _placesOnTray.First((item) => item.transform.position.x == _placesOnTray.Min((trayFood) => trayFood.transform.position.x)).gameObject;
                _orderObject = _foodOnTray.First((item) => item.transform.position.x == _foodOnTray.Max((trayFood) => trayFood.transform.position.x));
            }
            else
            {
                _pointForOrderObject = _placesOnTray.First((item) => item.transform.position.x == _placesOnTray.Max((trayFood) => trayFood.transform.position.x)).gameObject;
                _orderObject = _foodOnTray.First((item) => item.transform.position.x == _foodOnTray.Min((trayFood) => trayFood.transform.position.x));
            }

            // Food is only moved into an empty slot; a slot that already has a child is left
            // alone.
            if (_orderObject && _pointForOrderObject.transform.childCount == 0)
            {
                _orderObject.transform.DOMove(_pointForOrderObject.transform.position, 0.5f);
            }
        }
    }

    /// <summary>Flashes the tray's light to say the order is ready to serve.</summary>
    public void TrayIlluminator()
    {
        _trayIllumination.SetActive(true);
        _trayIllumination.transform.DOPunchScale(Vector3.one * 0.1f, 1f, 2, 1f).OnComplete(() =>
        {
            _trayIllumination.SetActive(false);
        });
    }

    public void MoveTrayToPool()
    {
               // The slot and food resets only run after the 0.5 s move has finished.
               _trayObject.transform.DOMove(_allTraysPool.position, 0.5f).OnComplete(() =>
               {
                   _trayObject.GetComponent<SpriteRenderer>().sortingOrder = 105;
                   foreach (Transform trayPlace in _placesOnTray)
                   {
                       string employedSuffix = "_employed";
                       if (trayPlace.name.Contains(employedSuffix))
                       {
                           // Cuts the suffix length off the end of the name, so "place1_employed"
                           // becomes "place1".
                           trayPlace.name = trayPlace.name.Remove(trayPlace.name.Length-employedSuffix.Length, employedSuffix.Length);
                       }
                   }
                   if (_foodOnTray.Count>0)
                   {
                       foreach (var food in _foodOnTray)
                       {
                           _forestFeedingController.SetOrderObjectToPool(food.transform, _forestFeedingController.GetAllIngredientsPool());
                       }
                   }
  
                   _trayObject.SetActive(false);
               });
    }
}
