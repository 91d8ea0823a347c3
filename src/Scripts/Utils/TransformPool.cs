/*
 * Pools inactive clones of an example transform. The constructor makes count clones and returns
 * each one, which deactivates it, moves it to the pooled list and copies the example's parent and
 * local position, rotation and scale; the example itself is then deactivated. Get takes the last
 * pooled object, or clones a new one when the pool is empty and spawnLacking is set. It then
 * copies the example's sorting order, activates the object and tracks it as on scene, and Return
 * reverses this.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class TransformPool
{
    public Transform exampleObject {
        get;
        private set;
    }

    public SpriteRenderer exampleSpriteRenderer {
        get;
        private set;
    }

    public bool spawnLacking {
        get;
        private set;
    }

    public  int CountAll {
        get { return _inPool.Count + _onScene.Count; }
    }

    public  int CountLeft {
        get { return _inPool.Count; }
    }

    public  int CountScene {
        get { return _onScene.Count; }
    }

    private List<Transform> _inPool;
    private List<Transform> _onScene;

    public TransformPool (Transform exampleObject, int count, bool spawnLacking) {
        _inPool = new List<Transform>();
        _onScene = new List<Transform>();
        this.exampleObject = exampleObject;
        this.spawnLacking = spawnLacking;
        exampleSpriteRenderer = 
            this.exampleObject.GetComponent<SpriteRenderer>();

        for(int i = 0; i < count; i++) {
            GameObject newObject =
                GameObject.Instantiate(this.exampleObject.gameObject);
            // Keeps the example's name instead of Unity's clone name.
            newObject.name = exampleObject.name;
            Return(newObject.transform);
        }

        this.exampleObject.gameObject.SetActive(false);
    }

    public void SetCorrectTransform(Transform objectTransform) {
        objectTransform.SetParent(exampleObject.transform.parent);
        objectTransform.localPosition = exampleObject.localPosition;
        objectTransform.localRotation = exampleObject.localRotation;
        objectTransform.localScale = exampleObject.localScale;
    }

    public  Transform Get() {
        Transform resultObject = _inPool.GetLastAndRemove();
        // With an empty pool and spawnLacking false, the empty result is returned as is and
        // neither list changes.
        if(!resultObject && spawnLacking) {
            resultObject = GameObject.Instantiate(exampleObject);
            SetCorrectTransform(resultObject);
        }

        if(resultObject) {
            SpriteRenderer objectSpriteRenderer =
                            resultObject.GetComponent<SpriteRenderer>();
            if(objectSpriteRenderer && exampleSpriteRenderer) {
                objectSpriteRenderer.sortingOrder =
                    exampleSpriteRenderer.sortingOrder;
            }

            resultObject.gameObject.SetActive(true);
            _onScene.Add(resultObject);
            _inPool.Remove(resultObject);
        }

        return resultObject;
    }

    /// <summary>
    /// Accepts any transform, including one that did not come from this pool, and adds it to the
    /// pool list.
    /// </summary>
    public void Return(Transform transform) {
        transform.gameObject.SetActive(false);
        _onScene.Remove(transform);
        _inPool.Add(transform);
        SetCorrectTransform(transform);
    }
}
