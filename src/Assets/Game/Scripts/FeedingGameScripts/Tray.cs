/*
 * Models a serving tray with a fixed set of slot transforms found under its "Positions" child.
 * AddFood flies a dish into the last free slot, GetFood hands the most recently added dish to a
 * new parent and frees its slot, and DropFood returns every dish to the controller. Fullness,
 * emptiness and count are read from the free-slot list rather than from foodContaining.
 * UpdateScale shrinks the tray as it moves upward.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Tray<EnumFood> where EnumFood : struct, IConvertible
{

    /// <summary>
    /// Captured at construction; UpdateScale measures height change from this point and scales
    /// relative to trayStartScale.
    /// </summary>
    public readonly Vector3 trayStartPos;
    public readonly Vector3 trayStartScale;
    /// <summary>
    /// Fly speed in local units per second, used by GetFlyTime.
    /// </summary>
    private float _foodSpeed = 45f;
    private float _deltaScale = 6f;
    private float _maxDelta = 4;

    /// <summary>
    /// All slots and the currently free ones; slots are taken from the end of the free list and
    /// returned to its end.
    /// </summary>
    private List<Transform> _foodPosAll;
    private List<Transform> _foodPosLeft;

    private BaseFeedingController<EnumFood> _controller;
    public List<Food<EnumFood>> foodContaining;

    private float _xOffset;

    private int _trayFrontStartOrder;
    private int _trayStartOrder;

    public Tray(BaseFeedingController<EnumFood> controller, Transform trayTransform)
    {
        foodContaining = new List<Food<EnumFood>>();
        _foodPosAll = new List<Transform>();
        _foodPosLeft = new List<Transform>();
        _trayStartOrder = trayTransform.GetComponent<SpriteRenderer>().sortingOrder;
        _trayFrontStartOrder = trayTransform.Find("Tray_Front").GetComponent<SpriteRenderer>().sortingOrder;
        Transform foodPositions = trayTransform.Find("Positions");
        foreach (Transform tr in foodPositions)
        {
            _foodPosAll.Add(tr);
        }

        _foodPosLeft.AddRange(_foodPosAll);
        _controller = controller;
        trayStartPos = trayTransform.position;
        trayStartScale = trayTransform.localScale;
        this.trayTransform = trayTransform;
    }
    public Transform trayTransform { get; private set; }

    private Transform OccupyPos()
    {
        return _foodPosLeft.GetLastAndRemove();
    }

    private void FreePos(Transform position)
    {
        // Only the tray's own slots are returned, so freeing a parent that is not a slot changes
        // nothing.
        if (_foodPosAll.Contains(position))
        {
            _foodPosLeft.Add(position);
        }
    }

    private void ResetPos()
    {
        _foodPosLeft.Clear();
        _foodPosLeft.AddRange(_foodPosAll);
    }

    public void AddFood(EnumFood foodEnum, Transform foodTransform)
    {
        AudioPlayer.Instance.Play("Zvyk zaleta");
        Food<EnumFood> food = new Food<EnumFood>(foodEnum, foodTransform);
        Transform position = OccupyPos();
        var initScale = foodTransform.localScale;
        food.ownTransform.SetParent(position);
        // Flight time is the food's local distance from its new slot divided by 45, so every dish
        // flies at the same speed: 9 units takes 0.2 s.
        float flyTime = GetFlyTime(foodTransform, Vector3.zero);
        MoveWithSameSpeed(foodTransform, Vector3.zero, flyTime);
        // Scale grows fourfold over the flight.
        food.ownTransform.DOScale(initScale*4, flyTime).SetEase(Ease.Linear);
        foodContaining.Add(food);
    }

    public Food<EnumFood> GetFood(Transform nextParent)
    {
        Food<EnumFood> food = foodContaining.GetLastAndRemove();
        if (food != null)
        {
            FreePos(food.ownTransform.parent);
            // DOKill(true) completes running tweens first, so a dish taken mid-flight snaps to its
            // end state before being reparented.
            food.ownTransform.DOKill(true);
            food.ownTransform.SetParent(nextParent);
            food.ownTransform.localPosition = Vector3.zero;
            food.ownTransform.localScale = Vector3.one * 0.8f;
            food.ownTransform.eulerAngles = new Vector3(0, 0, -115);
        }

        return food;
    }

    public void DropFood()
    {
        foreach (Food<EnumFood> food in foodContaining)
        {
            _controller.ReturnFood(food.ownEnum, food.ownTransform);
        }

        foodContaining.Clear();
        ResetPos();
    }

    private float GetFlyTime(Transform food, Vector3 point)
    {
        return (Vector3.Magnitude(food.transform.localPosition - point))/_foodSpeed;
    }

    private Tween MoveWithSameSpeed(Transform food, Vector3 point, float flyTime)
    {
        // Y eases with InBack while X moves linearly, giving an arc; both tweens share the same
        // duration.
        var tween = food.DOLocalMoveY(point.y, flyTime).SetEase(Ease.InBack);
        return food.DOLocalMoveX(point.x, flyTime).SetEase(Ease.Linear);
    }

    public void UpdateScale()
    {
        float delta = trayTransform.position.y - trayStartPos.y;
        // Scale falls linearly with height: 3 units above the start gives 1 - 3/6 = 0.5 of the
        // start scale. Updates stop at 4 units or more, leaving at least about a third of the
        // size, and moving below the start enlarges the tray.
        float newScale = 1 - delta/_deltaScale;
        if (delta < _maxDelta)
        {
            trayTransform.localScale = newScale*trayStartScale;
        }
    }
    
    public bool IsFull()
    {
        return _foodPosLeft.Count == 0;
    }

    public bool IsEmpty()
    {
        // Empty means every slot is free; Count is the number of taken slots.
        return _foodPosLeft.Count == _foodPosAll.Count;
    }

    public int Count()
    {
        return _foodPosAll.Count - _foodPosLeft.Count;
    }
}
