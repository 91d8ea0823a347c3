/*
 * Loops ambient dolphin swims. Each cycle takes a transform from a RandomList built in Awake,
 * moves it horizontally toward the other side of the scene while playing its animation, then after
 * a random delay between _minDelay and _maxDelay puts it back at its start and begins the next
 * cycle.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Extensions;
using Random = UnityEngine.Random;

public class DolphinsController : MonoBehaviour
{
    [SerializeField]
    private List<Transform> _dolphinsOnScene;
    [SerializeField]
    private float _time = 10f;
    [SerializeField]
    private float _distance = 20f;
    [SerializeField]
    private float _minDelay = 15f;
    [SerializeField]
    private float _maxDelay = 20f;

    private RandomList<Transform> _dolphins;

    private void StartDolphin()
    {
        Transform dolphin = _dolphins.Get();

        Vector3 startPos = dolphin.position;
        // Dolphins right of x = 0 swim left, and the others swim right. For example, x = 8 with
        // _distance 20 ends at x = -12 after _time seconds.
        dolphin.DOMoveX(dolphin.position.x + (dolphin.position.x > 0 ? -1 : 1)*_distance, _time).SetEase(Ease.Linear);
        dolphin.GetComponentInChildren<Animator>().Play("delfin 0001", 0, 0);
        // Passing false makes the delay follow scaled time. The recursion keeps exactly one
        // pending cycle alive.
        DOVirtual.DelayedCall(Random.Range(_minDelay, _maxDelay), () =>
            {
                dolphin.position = startPos;
                StartDolphin();
            }, false);

    }

    private void Awake()
    {
        _dolphins = new RandomList<Transform>(_dolphinsOnScene);
    }

    private void Start()
    {
        StartDolphin();
    }
}
