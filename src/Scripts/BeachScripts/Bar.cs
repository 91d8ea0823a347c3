/*
 * Runs a beach-bar minigame on a canvas made up of an icebox with two sliding doors full of
 * drinks, a fruit box, and a tray with slot points. The constructor caches transforms by fixed
 * sibling index, keys drinks and fruits by their lowercase name prefix, and turns off their
 * colliders. UpdateBar is then called with each touched collider. Touching a box unlocks the next
 * layer of colliders, touching a door slides it and swaps which drinks respond, and touching an
 * item tweens its first child onto the first free tray slot. Slot occupancy lives only in each
 * slot's name, through an "_employed" suffix.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Bar : BeachController
{
    Transform _canvasFoodBoxes;
    Transform _fruitBox;
    Transform _icebox;
    Transform _tray;
    Transform _trayFront;

	/// <summary>
	/// Movement speed in world units per second, which GetTimeMoving uses to turn a distance into a
	/// tween duration.
	/// </summary>
	float _foodSpeed ;

    /// <summary>
    /// Tray slots in hierarchy order; GetFreePoint scans them in this order, so items fill the
    /// earliest unused slot first.
    /// </summary>
    List<Transform> _trayPoints = new List<Transform>();
    /// <summary>
    /// Keys are lowercase name prefixes such as "orange", and the item branches of UpdateBar index
    /// these dictionaries directly, so a missing prefix throws KeyNotFoundException there.
    /// </summary>
    Dictionary<string, Transform> _drinks = new Dictionary<string, Transform>();
    Dictionary<string, Transform> _fruits = new Dictionary<string, Transform>();

    Transform _rightDoor;
    Transform _rightDoorYellowDrinks;
    Transform _rightDoorGreenDrinks;
    /// <summary>
    /// World positions captured once in the constructor; the door tweens slide only the x
    /// coordinate between these two stored values.
    /// </summary>
    Vector3 _rightDoorPosition;

    Transform _leftDoor;
    Vector3 _leftDoorPosition;
    Transform _leftDoorOrangeDrinks;
    Transform _leftDoorRedDrinks;

    /// <summary>
    /// These strings must match the child-name prefixes used as dictionary keys, and they also form
    /// the exact collider names, such as "orange_drinks", that UpdateBar compares against.
    /// </summary>
    string _purple = "purple";
    string _orange = "orange";
    string _pink = "pink";
    string _brown = "brown";
    string _red = "red";
    string _yellow = "yellow";
    string _green = "green";

    /// <summary>
    /// The hierarchy is read by index: canvas children 0, 1 and 2 are icebox, fruit box and tray.
    /// Tray child 1 is the front layer and child 2 holds the slots. Icebox child 0 holds the drinks
    /// and children 1 and 2 are the doors. Fruit box child 0 holds the fruits. Reordering any of
    /// these breaks the lookups.
    /// </summary>
    public Bar(Transform canvasFoodBoxes)
    {

        _canvasFoodBoxes = canvasFoodBoxes;

		_foodSpeed = 4f;

        _canvasFoodBoxes.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;

        _icebox = _canvasFoodBoxes.GetChild(0);
        _fruitBox = _canvasFoodBoxes.GetChild(1);
        _tray = _canvasFoodBoxes.GetChild(2);
        _trayFront = _tray.GetChild(1);

        for ( var i = 0 ; i < _tray.GetChild(2).childCount; i ++)
            _trayPoints.Add(_tray.GetChild(2).GetChild(i));

        for ( var i = 0; i < _icebox.GetChild(0).childCount; i++)
        {
            var child = _icebox.GetChild(0).GetChild(i);
            child.GetComponent<BoxCollider2D>().enabled = false;
            // Key derivation example: "Orange_drinks" has its underscore at index 6, so the key is
            // "orange". A name without "_" makes IndexOf return -1 and Remove throw. A repeated
            // prefix makes Dictionary.Add throw.
            _drinks.Add(child.name.ToLower().Remove(child.name.IndexOf("_")), child);
        }

        for ( var i = 0; i < _fruitBox.GetChild(0).childCount; i++)
        {
            var child = _fruitBox.GetChild(0).GetChild(i);
            child.GetComponent<BoxCollider2D>().enabled = false;
            _fruits.Add(child.name.ToLower().Remove(child.name.IndexOf("_")), child);
        }

        _leftDoor = _icebox.GetChild(1);
        // The doors start locked and become touchable only after the icebox itself has been
        // touched.
        _leftDoor.GetComponent<BoxCollider2D>().enabled = false;
        _leftDoorPosition = _leftDoor.position;

        _rightDoor = _icebox.GetChild(2);
        _rightDoor.GetComponent<BoxCollider2D>().enabled = false;
        _rightDoorPosition = _rightDoor.position;

        // Screens with an aspect ratio strictly between 1.3 and 1.4, such as 4:3 (about 1.333),
        // get both boxes scaled to 80%.
        if (1.3f < Camera.main.aspect && Camera.main.aspect < 1.4f )
        {
            _icebox.localScale = new Vector3(.8f, .8f, 1f);
            _fruitBox.localScale = new Vector3(.8f, .8f, 1f);
        }
    }

    /// <summary>
    /// Duration is distance divided by speed, so every item travels at the same pace. For example,
    /// 6 units at speed 4 takes 1.5 seconds.
    /// </summary>
    float GetTimeMoving(Vector3 startPosition, Vector3 finalPosition, float speed) => 
        Vector3.Distance(startPosition, finalPosition) / speed;

    /// <summary>
    /// Returns the first slot whose name lacks "_employed", or null when all are taken. Bar never
    /// strips the suffix, so a slot stays occupied unless its name is changed elsewhere.
    /// </summary>
    Transform GetFreePoint(List<Transform> points)
    {
        for (var i = 0; i < points.Count; i++)
            if (!points[i].name.ToLower().Contains("_employed"))
                return points[i];
            
        return null;
    }

    /// <summary>
    /// A null or destroyed collider is skipped by Unity's bool conversion. The branches are tested
    /// in order: the box and door branches use substring checks, so the earlier match wins, while
    /// the item branches need an exact lowercase name.
    /// </summary>
    public void UpdateBar(Collider2D colliderTouched)
    {
        if (colliderTouched)
        {
            print("collider toched");
            
            if (colliderTouched.name.ToLower().Contains("icebox"))
            {                
                // Opening the icebox disables its own collider so it cannot be reopened, and
                // enables both doors.
                _icebox.GetComponent<BoxCollider2D>().enabled = false;
                _leftDoor.GetComponent<BoxCollider2D>().enabled = true;
                _rightDoor.GetComponent<BoxCollider2D>().enabled = true;
            }
            else if (colliderTouched.name.ToLower().Contains("fruitbox"))
            {
                // The fruit box works in one step: its collider turns off and every fruit becomes
                // touchable at once.
                _fruitBox.GetComponent<BoxCollider2D>().enabled = false;
                foreach (KeyValuePair<string, Transform> fruit in _fruits)
                {
                    fruit.Value.GetComponent<BoxCollider2D>().enabled = true;
                }

            }
            else if (colliderTouched.name.ToLower().Contains("door"))
            {
                
                // The other door's collider acts as the state flag. While it is enabled, this door
                // is closed: tapping slides it open, unlocks its drinks and locks the other door.
                // A second tap reverses all three.
                if (colliderTouched.name.ToLower().Contains("left"))
                {
                    if (_rightDoor.GetComponent<BoxCollider2D>().enabled == true)
                    {
                        _drinks[_orange].GetComponent<BoxCollider2D>().enabled = true;
                        _drinks[_red].GetComponent<BoxCollider2D>().enabled = true;
                        _rightDoor.GetComponent<BoxCollider2D>().enabled = false;
                        // Moves over one second to the right door's stored x, uncovering the
                        // orange and red drinks.
                        _leftDoor.DOMoveX(_rightDoorPosition.x, 1f);
                    }
                    else
                    {
                        _drinks[_orange].GetComponent<BoxCollider2D>().enabled = false;
                        _drinks[_red].GetComponent<BoxCollider2D>().enabled = false;
                        _rightDoor.GetComponent<BoxCollider2D>().enabled = true;
                        _leftDoor.DOMoveX(_leftDoorPosition.x, 1f);
                    }
                }
                else if (colliderTouched.name.ToLower().Contains("right"))
                {
                    // Mirror of the left-door logic: here the left door's collider is the flag,
                    // and yellow and green are the drinks unlocked.
                    if (_leftDoor.GetComponent<BoxCollider2D>().enabled == true)
                    {
                        _drinks[_yellow].GetComponent<BoxCollider2D>().enabled = true;
                        _drinks[_green].GetComponent<BoxCollider2D>().enabled = true;
                        _leftDoor.GetComponent<BoxCollider2D>().enabled = false;
                        // Slides onto the left door's stored x, uncovering the yellow and green
                        // drinks.
                        _rightDoor.DOMoveX(_leftDoorPosition.x, 1f);
                    }
                    else
                    {
                        _drinks[_yellow].GetComponent<BoxCollider2D>().enabled = false;
                        _drinks[_green].GetComponent<BoxCollider2D>().enabled = false;
                        _leftDoor.GetComponent<BoxCollider2D>().enabled = true;
                        _rightDoor.DOMoveX(_rightDoorPosition.x, 1f);
                    }

                }

            }
            else if (colliderTouched.name.ToLower() == _orange + "_drinks")
            {
                // With no free slot, the tap does nothing and the drink stays where it is.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    // Only the first child of the drink container moves. Once it is reparented,
                    // the next tap picks the next child, and an empty container makes GetChild(0)
                    // throw.
                    float time = GetTimeMoving(_drinks[_orange].GetChild(0).position, point.position, _foodSpeed);

                    _drinks[_orange].GetChild(0).DOMove(point.position, time);
                    // Reparenting to the tray takes the item out of the container, so that
                    // container's next child becomes index 0. The DOMove tween keeps running
                    // toward the slot's world position.
                    _drinks[_orange].GetChild(0).parent = _tray;
                    // Moving the front layer to the last sibling draws it over the newly added
                    // item, so items appear to sit inside the tray.
                    _trayFront.SetAsLastSibling();
                    // Marks the slot as taken so GetFreePoint skips it from now on.
                    point.name += "_employed";
                }

            }

            else if (colliderTouched.name.ToLower() == _red + "_drinks")
            {
                // Same sequence as the orange drink, applied to the red drink container.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_drinks[_red].GetChild(0).position, point.position, _foodSpeed);

                    _drinks[_red].GetChild(0).DOMove(point.position, time);
                    _drinks[_red].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _yellow + "_drinks")
            {
                // Same sequence for the yellow drink container.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_drinks[_yellow].GetChild(0).position, point.position, _foodSpeed);

                    _drinks[_yellow].GetChild(0).DOMove(point.position, time);
                    _drinks[_yellow].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _green + "_drinks")
            {
                // Same sequence for the green drink container.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_drinks[_green].GetChild(0).position, point.position, _foodSpeed);

                    _drinks[_green].GetChild(0).DOMove(point.position, time);
                    _drinks[_green].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _purple + "_fruits")
            {
                // Fruits follow the drink sequence but also grow while moving.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_fruits[_purple].GetChild(0).position, point.position, _foodSpeed);

                    _fruits[_purple].GetChild(0).DOMove(point.position, time);
                    // Scales uniformly to 1.3 over the same duration as the move, so the growth
                    // finishes when the fruit lands.
                    _fruits[_purple].GetChild(0).DOScale(1.3F, time);
                    _fruits[_purple].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _orange + "_fruits")
            {
                // Same fruit sequence for the orange fruit container.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_fruits[_orange].GetChild(0).position, point.position, _foodSpeed);

                    _fruits[_orange].GetChild(0).DOMove(point.position, time);
                    _fruits[_orange].GetChild(0).DOScale(1.3F, time);
                    _fruits[_orange].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _pink + "_fruits")
            {
                // Same fruit sequence for the pink fruit container.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_fruits[_pink].GetChild(0).position, point.position, _foodSpeed);
                    _fruits[_pink].GetChild(0).DOMove(point.position, time);
                    _fruits[_pink].GetChild(0).DOScale(1.3F, time);
                    _fruits[_pink].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _brown + "_fruits")
            {
                // Same fruit sequence for the brown fruit container.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_fruits[_brown].GetChild(0).position, point.position, _foodSpeed);

                    _fruits[_brown].GetChild(0).DOMove(point.position, time);
                    _fruits[_brown].GetChild(0).DOScale(1.3F, time);
                    _fruits[_brown].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _red + "_fruits")
            {
                // Same fruit sequence for the red fruit container.
                var point = GetFreePoint(_trayPoints);
                if (point)
                {
                    float time = GetTimeMoving(_fruits[_red].GetChild(0).position, point.position, _foodSpeed);
                    _fruits[_red].GetChild(0).DOMove(point.position, time);
                    _fruits[_red].GetChild(0).DOScale(1.3F, time);
                    _fruits[_red].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
            else if (colliderTouched.name.ToLower() == _yellow + "_fruits")
            {
                // Same fruit sequence for the yellow fruit container, the last branch; any other
                // exact name falls through and does nothing.
                var point = GetFreePoint(_trayPoints);
                if (point)
				{
					float time = GetTimeMoving(_fruits[_yellow].GetChild(0).position, point.position, _foodSpeed);
					_fruits[_yellow].GetChild(0).DOMove(point.position, time);
                    _fruits[_yellow].GetChild(0).DOScale(1.3F, time);
                    _fruits[_yellow].GetChild(0).parent = _tray;
                    _trayFront.SetAsLastSibling();
                    point.name += "_employed";
                }

            }
        }
    }

}
