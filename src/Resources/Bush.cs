/*
 * Holds a bush's hidden berries and drops them one at a time when the bush is touched. ResetBush
 * sets the bush sprite for an item type and shuffles _barries. It then sets up a random leading
 * part of the list as that type and pushes those berries onto _activeBarries, and also re-skins
 * the small decorative berries. Each TouchBush plays a sound, falling leaves and a shake, then
 * pops one berry and tweens it down near the bush's base height, reporting the landing point to
 * the NewForestFindController. ResetBarries blanks every berry in the list.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using OBTAVEL_Prototype;
using UnityEngine;
using Random = UnityEngine.Random;

public class Bush : MonoBehaviour
{
    [SerializeField] private NewForestFindController _mainController;
    [SerializeField] private List<ForestFindItem> _barries;
    [SerializeField] private ParticleSystem LeavesFall;
    [SerializeField] private Transform _barriesContainer;
    [SerializeField] private Transform _littleBarries;
    private float _fallingPosition;
    private float _distance;
    private float _moveDuration;
    /// <summary>
    /// Berries still hanging on the bush. TouchBush pops from this stack, so each berry falls at
    /// most once per ResetBush.
    /// </summary>
    private Stack<ForestFindItem> _activeBarries = new Stack<ForestFindItem>();


    /// <summary>
    /// Fall speed in units per second; the fall duration is the distance divided by this value.
    /// </summary>
    [SerializeField] private float itemMovingspeed = 1.3f;

    public void ResetBush(ItemsToFind type)
    {
        GetComponent<SpriteRenderer>().sprite = _mainController.GetBushSprite(type);

        // Cleared first so berries left from an earlier round cannot be dropped again.
        _activeBarries.Clear();
        _barries.Shuffle();
        // Picks i from 1 to Count - 1 and activates the first i shuffled entries. With 5 berries,
        // between 1 and 4 hang on the bush.
        for (int i = Random.Range(1, _barries.Count), j=0; j < i; j++)
        {
            // The collider stays off until this berry is dropped.
            _barries[j].InitTypeItem(type, false);
            _activeBarries.Push(_barries[j]);
        }

        for (int i = 0; i < _littleBarries.childCount; i++)
        {
            // Children without a SpriteRenderer are skipped.
            if (_littleBarries.GetChild(i).GetComponent<SpriteRenderer>())
            {
                _littleBarries.GetChild(i).GetComponent<SpriteRenderer>().sprite = _mainController.GetItemSprite(type);
                _littleBarries.GetChild(i).localRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-30, 30)));
            }  
        }
     
    }

    public void PlayLeavesFall()
    {
        LeavesFall.Play();
    }
    public void TouchBush()
    {
        AudioPlayer.Instance.Play("shaking_bush");
        PlayLeavesFall();
        transform.DOShakePosition(1f, 0.15f, 8, 90);

        // The bush still shakes when it has no berries left; only the drop is skipped.
        if (transform.childCount > 0 && _activeBarries.Count > 0)
        {
            ForestFindItem node = _activeBarries.Pop();

            node.Transform.SetParent(null);
            // The landing height is a random y within 0.15 of the bush's own position.
            _fallingPosition = Random.Range(transform.position.y - 0.15f, transform.position.y + 0.15f);

            // Distance is measured from a point 0.4 below the berry to the landing point. A berry
            // at y 1.0 landing at 0.0 with the same x gives 0.6, so the fall takes 0.6 / 1.3 ≈
            // 0.46 s.
            _distance = Vector3.Distance(new Vector3(transform.position.x, _fallingPosition, 0), new Vector3(node.transform.position.x, node.transform.position.y - 0.4f, 0));

            _moveDuration = _distance / itemMovingspeed;
            _mainController.SetColliderPosition(new Vector3(node.transform.position.x, _fallingPosition, node.transform.position.z));
            // Enabled as the berry starts falling, so from now on it takes part in 2D hits and
            // triggers.
            node.GetComponent<Collider2D>().enabled = true;
            node.Transform.DOMoveY(_fallingPosition, _moveDuration).SetEase(Ease.OutBounce);
            
            node.Transform.DORotate(new Vector3(0, 0, Random.Range(0, 360)), _moveDuration, RotateMode.Fast);
        }
    }

    public void ResetBarries()
    {
        foreach (ForestFindItem item in _barries)
        {
            item.ResetTypeItem();
        }
    }
}
