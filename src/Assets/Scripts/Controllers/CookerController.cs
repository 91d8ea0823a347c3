/*
 * Shows and hides the stove pizza and packed pizza objects assigned in the Inspector, and switches
 * the steam effects exposed by CafeSorterController.Instance, so that singleton's InitAwake must
 * have run before any of these methods are called.
 */
using VelbeLia.Controllers;
using UnityEngine;

public class CookerController : MonoBehaviour {
    [SerializeField]
    private GameObject pizzaInStove;
    [SerializeField]
    private GameObject pizzaInPack;

    public void ActivatePizzaInsStove()
    {
        pizzaInStove.SetActive(true);
    }
    
    public void DectivatePizzaInsStove()
    {
        pizzaInStove.SetActive(false);
        CafeSorterController.Instance.steamOnStove.GetComponent<ParticleSystem>().Stop();
        CafeSorterController.Instance.steam.GetComponent<ParticleSystem>().Play();
    }

    public void ActivatePizzInPack()
    {
        pizzaInPack.SetActive(true);
        CafeSorterController.Instance.steam.gameObject.SetActive(false);
    }

    /// <summary>
    /// Despite its name, this hides the packed pizza object, not the stove one.
    /// </summary>
    public void DeactivatePizzaInStove()
    {
        pizzaInPack.SetActive(false);
    }
}
