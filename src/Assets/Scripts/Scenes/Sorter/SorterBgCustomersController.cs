/*
 * Seats background customers at the background mugs when the scene starts. Awake wraps the
 * customer list in a RandomList and prepares every mug's tray before Start uses those mugs. Start
 * loops the crowd sound, then fills each mug's free points one at a time. Each seated customer is
 * moved onto its point, turned to face it, given that point's food and drink, and starts its
 * animation loop after a delay.
 */
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

public class SorterBgCustomersController : MonoBehaviour
{
    [SerializeField]
    private List<SorterBgCustomer> _backgroundCustomers;

    [SerializeField]
    private List<BackgroundMug> _backgroundMugs;

    private RandomList<SorterBgCustomer> _randomBgCustomers;

    private void Awake()
    {
        _randomBgCustomers = new RandomList<SorterBgCustomer>(_backgroundCustomers);
        foreach (var bgMug in _backgroundMugs)
        {
            bgMug.InitMugTray();
        }
    }

    private void Start() 
    {
        AudioPlayer.Instance.Play("Tolpa v menu", 0f, 0.2f, true);
        PutBgCustomersOnMugs();
    }

    private void PutBgCustomersOnMugs()
    {
        float delay = 0f;
        foreach (var bgMug in _backgroundMugs)
        {
            if (!bgMug.IsAllMugPointsEmployed())
            {
                while (!bgMug.IsAllMugPointsEmployed())
                {
                    var customer = _randomBgCustomers.Get();
                    var mugPoint = bgMug.GetFreeMugPoint();
                    // Facing is decided from the point's name before the "employed" suffix is
                    // added below.
                    customer.CheckScaleBeforePutOnMug(mugPoint.name);
                    customer.CharacterTransform.transform.position = mugPoint.position;
                    customer.JuiceToDrink = bgMug.GetDrinkBasedOnPoint(mugPoint);
                    customer.FoodToEat = bgMug.GetFoodBasedOnPoint(mugPoint);
                    // The suffix marks the point as taken; the loop keeps asking for free points
                    // until the mug reports all points employed.
                    mugPoint.name += "employed";
                    // The delay is passed by value when DelayedCall is made, so the increment
                    // below only affects later customers: with draws of 0.7 and 0.9, animations
                    // start at 0, 0.7 and 1.6 seconds.
                    DOVirtual.DelayedCall(delay, () =>
                    {
                        customer.PlayRandomAnimation();
                    });
                    delay += UnityEngine.Random.Range(0.5f, 1f);
                }
            }
        }
    }
}
