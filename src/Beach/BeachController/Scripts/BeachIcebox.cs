using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The beach bar's icebox: two sliding doors, each hiding drinks. A tap on a closed door slides it over the
/// other door and lets the drinks behind it be taken; a tap on the open door slides it back and hides them again.
/// </summary>
public class BeachIcebox : MonoBehaviour
{
    [SerializeField] private BoxCollider2D _leftDoor;
    [SerializeField] private BoxCollider2D _rightDoor;
    [SerializeField] private List<Collider2D> _leftDrinks;
    [SerializeField] private List<Collider2D> _rightDrinks;

    private float _leftDoorX;
    private float _rightDoorX;
    private BoxCollider2D _openDoor;

    private void Awake()
    {
        // Doors start closed, so these are the closed positions. An opened door slides to the
        // other door's closed x.
        _leftDoorX = _leftDoor.transform.position.x;
        _rightDoorX = _rightDoor.transform.position.x;
        SetDrinksEnabled(_leftDrinks, false);
        SetDrinksEnabled(_rightDrinks, false);
    }

    public void TapDoor(Collider2D tapped)
    {
        if (tapped != _leftDoor && tapped != _rightDoor)
            return;

        BoxCollider2D door = (BoxCollider2D)tapped;
        BoxCollider2D otherDoor = door == _leftDoor ? _rightDoor : _leftDoor;
        // A tap on the open door closes it. While one door is open the other's collider is off, so
        // both are never open at once.
        bool opening = _openDoor != door;
        float doorX = door == _leftDoor ? _leftDoorX : _rightDoorX;
        float otherX = door == _leftDoor ? _rightDoorX : _leftDoorX;

        _openDoor = opening ? door : null;
        otherDoor.enabled = !opening;
        SetDrinksEnabled(door == _leftDoor ? _leftDrinks : _rightDrinks, opening);
        // Stops a slide still running so the new target takes over.
        door.transform.DOKill();
        door.transform.DOMoveX(opening ? otherX : doorX, 1f);
    }

    private static void SetDrinksEnabled(List<Collider2D> drinks, bool isEnabled)
    {
        foreach (var drink in drinks)
            drink.enabled = isEnabled;
    }
}
