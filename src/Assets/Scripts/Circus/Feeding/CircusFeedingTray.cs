/*
 * Tracks what one serving tray holds in its two slots, popcorn and cotton candy, each an anchor
 * child found by name. The Receive methods accept an item only into an empty slot, reparent it to
 * the anchor and tween it into place. The queued and contains flags are public, so other code sets
 * and clears them.
 */
using DG.Tweening;
using UnityEngine;

public class CircusFeedingTray
{
    public CircusFeedingTray(Transform transform)
    {
        this.transform = transform;
        popCornPosition = transform.Find("corn");
        cottonCandyPosition = transform.Find("candy");
        // Cast from -1 rather than a named member, as the value before any candy arrives.
        candyType = (CircusFeedingSugar)(-1);
        candyQueued = false;
        cornQueued = false;
    }

    public Transform transform { get; private set; }
    public Transform popCornPosition { get; private set; }
    public Transform cottonCandyPosition { get; private set; }
    public CircusFeedingPopcornPackage package { get; private set; }
    public CircusFeedingSugar candyType { get; private set; }
    public bool candyQueued { get; set; }
    public bool cornQueued { get; set; }
    public bool containsCandy { get; set; }
    public bool containsPopcorn { get; set; }

    public bool ReceiveCandy(Transform candy, CircusFeedingSugar candyType)
    {
        // An item offered to a filled slot is refused with false and left where it is; nothing
        // here empties the slot again.
        if (!containsCandy)
        {
            AudioPlayer.Instance.Play("Zvyk zaleta");
            containsCandy = true;
            this.candyType = candyType;
            candy.transform.SetParent(cottonCandyPosition);
            // Both tweens last 1 s: the item slides to the anchor's origin and takes the anchor's
            // local scale.
            candy.transform.DOLocalMove(Vector3.zero, 1);
            candy.transform.DOScale(cottonCandyPosition.localScale, 1);
            return true;
        }

        return false;
    }

    public bool ReceivePopcorn(Transform popcorn, CircusFeedingPopcornPackage package)
    {
        if (!containsPopcorn)
        {
            AudioPlayer.Instance.Play("Zvyk zaleta");
            containsPopcorn = true;
            this.package = package;
            popcorn.transform.SetParent(popCornPosition);
            popcorn.transform.DOLocalMove(Vector3.zero, 1);
            popcorn.transform.DOScale(popCornPosition.localScale, 1);
            return true;
        }

        return false;
    }
}
