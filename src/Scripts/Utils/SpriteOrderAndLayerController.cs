/*
 * Keeps the sprite sorting orders under this object inside a chosen band and lets the band be
 * moved in both editor and play mode. Awake reads the real order range from the child sprites.
 * Afterwards the serialized min, max, layer and editor layer are compared with the applied values,
 * and any difference shifts every non-ignored child's order by one delta, keeping the range width.
 * A layer step moves the band by its width, and the editor layer sets the sorting layer ID of
 * those sprites.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;

[ExecuteInEditMode]
public class SpriteOrderAndLayerController : MonoBehaviour {

	[SerializeField] private List<Transform> _ignoredParts;

    [SerializeField] private int _minSpriteOrder;
    [SerializeField] private int _maxSpriteOrder;

    [SerializeField] private int     _layer;
    [SerializeField] private int     _editorLayer;
                     private int     _currentMinSpriteOrder;
                     private int     _currentMaxSpriteOrder;
                     private int     _currentLayer;
                     private int     _currentEditorLayer;
                     /// <summary>
                     /// Width of the order range, max minus min, set by RefreshDelta.
                     /// </summary>
                     private int     _deltaOrders;
    public int layer {
        get { return _layer;  }
        set { _layer = value; CheckLayer(); }
    }

    public int minSpriteOrder { 
        get { return _minSpriteOrder;  } 
        set { _minSpriteOrder = value; CheckMinSpriteOrder(); } 
    }

    public int maxSpriteOrder { 
        get { return _maxSpriteOrder;  } 
        set { _maxSpriteOrder = value; CheckMaxSpriteOrder(); }
    }

    public int editorLayer { 
        get { return _editorLayer;  } 
        set { _editorLayer = value; CheckEditorLayer(); }
    }

    public List<Transform> ignoredParts {
        get { return _ignoredParts; }
        set { _ignoredParts = value; }
    }
    
    public int deltaOrders {
        get { return _deltaOrders; }
        private set { _deltaOrders = value; }
    }

    /// <summary>
    /// Moves the band by its width per layer step: with min 10 and max 14 the width is 4, so going
    /// from layer 0 to 2 shifts by 8, to 18..22. The applied values are updated before the property
    /// setters run, so their checks see no change and no second shift happens.
    /// </summary>
    public int ChangeLayerAndGetDelta(int newLayer) {
        int delta = _deltaOrders * (newLayer - _currentLayer);
        _currentLayer = newLayer;
        _currentMinSpriteOrder += delta;
        _currentMaxSpriteOrder += delta;

        maxSpriteOrder = _currentMaxSpriteOrder;
        minSpriteOrder = _currentMinSpriteOrder;

        return delta;
    }

    /// <summary>
    /// Moving the min moves the max by the same amount: min 10 and max 14 with a new min of 12 give
    /// delta 2 and max 16.
    /// </summary>
    public int ChangeMinOrderAndGetDelta(int newMinOrder) {
        int delta = newMinOrder - _currentMinSpriteOrder;
        _currentMinSpriteOrder = newMinOrder;
        _currentMaxSpriteOrder += delta;
        maxSpriteOrder = _currentMaxSpriteOrder;

        return delta;
    }

    public int ChangeMaxOrderAndGetDelta(int newMaxOrder) {
        int delta = newMaxOrder - _currentMaxSpriteOrder;
        _currentMaxSpriteOrder = newMaxOrder;
        _currentMinSpriteOrder += delta;
        minSpriteOrder = _currentMinSpriteOrder;

        return delta;
    }

    /// <summary>
    /// Collects the child renderers. The first one popped seeds min and max, and later ignored ones
    /// are skipped. At least one SpriteRenderer is required, because Pop on an empty stack throws.
    /// </summary>
    private int GetTransformOrdersRange(Transform parentTransform, out int min, out int max) {
        Stack<SpriteRenderer> spriteRenderers = new Stack<SpriteRenderer>();
        parentTransform
            .GetComponentsInChildrenRecursively(ref spriteRenderers);

        min = spriteRenderers.Pop().sortingOrder;
        max = min;

        while(spriteRenderers.Count != 0) {
            SpriteRenderer spriteRenderer = spriteRenderers.Pop();
            if(_ignoredParts.Contains(spriteRenderer.transform)) {
                continue;
            }

            int curOrder = spriteRenderer.sortingOrder;
            
            if(curOrder < min) {
                min = curOrder;
                continue;
            }

            if(curOrder > max) {
                max = curOrder;
            }

        }        

        return max - min;
    }    

    private void ChangeEditorLayerRecursively(Transform parentTransform, int newEditorLayer) {
        Stack<SpriteRenderer> spriteRenderers = new Stack<SpriteRenderer>();
        parentTransform
            .GetComponentsInChildrenRecursively(ref spriteRenderers);

        while(spriteRenderers.Count != 0) {
            SpriteRenderer spriteRenderer = spriteRenderers.Pop();
            if(ignoredParts.Contains(spriteRenderer.transform)) {
                continue;
            }

            spriteRenderer.sortingLayerID = newEditorLayer;
        }
        _currentEditorLayer = newEditorLayer;
    }

    /// <summary>
    /// Treats the serialized layer as already applied, so loading does not shift any order.
    /// </summary>
    public void LoadCurrentLayer() {
        _currentLayer = layer;
    }

    /// <summary>
    /// Reads the real orders and overwrites the serialized min and max, so values set in the
    /// inspector before Awake are replaced.
    /// </summary>
    public void RefreshDelta() {
        _deltaOrders = GetTransformOrdersRange(transform, out _currentMinSpriteOrder, out _currentMaxSpriteOrder);
        _minSpriteOrder = _currentMinSpriteOrder;
        _maxSpriteOrder = _currentMaxSpriteOrder;
    }

    /// <summary>
    /// Each check acts only when the serialized value differs from the applied one, and passes the
    /// resulting delta to ChangeOrderRecursively for the non-ignored parts.
    /// </summary>
    public void CheckMinSpriteOrder() {
        if(minSpriteOrder != _currentMinSpriteOrder) {
            transform
                .ChangeOrderRecursively(ChangeMinOrderAndGetDelta(minSpriteOrder), ref _ignoredParts);
        }
    }

    public void CheckMaxSpriteOrder() {
        if(maxSpriteOrder != _currentMaxSpriteOrder) {
            transform
                .ChangeOrderRecursively(ChangeMaxOrderAndGetDelta(maxSpriteOrder), ref _ignoredParts);            
        }
    }

    public void CheckLayer() {
        if(layer != _currentLayer) {
            transform
                .ChangeOrderRecursively(ChangeLayerAndGetDelta(layer), ref _ignoredParts);
        }
    }

    public void CheckEditorLayer() {
        if(editorLayer != _currentEditorLayer) {
            ChangeEditorLayerRecursively(transform, editorLayer);
        }
    }

    // Use this for initialization
	void Awake () {
        // The ignored list must exist before RefreshDelta reads it.
        if(ignoredParts == null) {
            ignoredParts = new List<Transform>();
        }

        RefreshDelta();
        LoadCurrentLayer();
    }	
}
