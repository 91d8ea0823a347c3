/*
 * Holds the scene anchors for mug spots and tray items, and picks one random variant for each tray
 * slot. A mug spot counts as taken while its object name contains "employed", so the free-spot
 * queries read names instead of keeping a separate flag. Whether a spot gets the left or right
 * tray item depends on whether its name contains "left".
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BackgroundMug : MonoBehaviour
{
    [SerializeField]
    private Transform _leftMugPoint;
    [SerializeField]
    private Transform _rightMugPoint;
    [SerializeField]
    private List<Transform> _mugPoints;
    [SerializeField]
    private Transform _leftFoodOnMugTray;
    [SerializeField]
    private Transform _rightFoodOnMugTray;
    [SerializeField]
    private Transform _leftDrinkOnMugTray;
    [SerializeField]
    private Transform _rightDrinkOnMugTray;

    public Transform LeftMugPoint => _leftMugPoint;
    public Transform RightMugPoint => _rightMugPoint;
    public Transform LeftFoodOnMugTray => _leftFoodOnMugTray;
    public Transform RightFoodOnMugTray => _rightFoodOnMugTray;
    public Transform LeftDrinkOnMugTray => _leftDrinkOnMugTray;
    public Transform RightDrinkOnMugTray => _rightDrinkOnMugTray;

    /// <summary>
    /// Each slot field starts as a parent and is replaced by one random child, which is then shown;
    /// a parent with 3 children gives an index from 0 to 2. A second call would pick among the
    /// chosen child's own children, and every slot parent needs at least one child.
    /// </summary>
    public void InitMugTray()
    {
        _leftFoodOnMugTray = _leftFoodOnMugTray.GetChild(Random.Range(0, _leftFoodOnMugTray.childCount));
        _leftFoodOnMugTray.gameObject.SetActive(true);
        _rightFoodOnMugTray = _rightFoodOnMugTray.GetChild(Random.Range(0, _rightFoodOnMugTray.childCount));
        _rightFoodOnMugTray.gameObject.SetActive(true);

        _leftDrinkOnMugTray = _leftDrinkOnMugTray.GetChild(Random.Range(0, _leftDrinkOnMugTray.childCount));
        _leftDrinkOnMugTray.gameObject.SetActive(true);
        _rightDrinkOnMugTray = _rightDrinkOnMugTray.GetChild(Random.Range(0, _rightDrinkOnMugTray.childCount));
        _rightDrinkOnMugTray.gameObject.SetActive(true);
    }

    public bool IsAllMugPointsEmployed()
    {
        // Returns true on an empty list, because TrueForAll has no element to fail on.
        return _mugPoints.TrueForAll(point => point.name.Contains("employed"));
    }

    public Transform GetFreeMugPoint()
    {
        // First throws when every spot is taken, so callers should check IsAllMugPointsEmployed
        // first.
        return _mugPoints.First(point => !point.name.Contains("employed"));
    }

    public Transform GetDrinkBasedOnPoint(Transform point)
    {
        // Any name without "left", including names with "right", gets the right-hand item.
        if(point.name.Contains("left"))
        {
            return _leftDrinkOnMugTray;
        }
        else
        {
            return _rightDrinkOnMugTray;
        }
    }

    public Transform GetFoodBasedOnPoint(Transform point)
    {
        if(point.name.Contains("left"))
        {
            return _leftFoodOnMugTray;
        }
        else
        {
            return _rightFoodOnMugTray;
        }
    }
}
