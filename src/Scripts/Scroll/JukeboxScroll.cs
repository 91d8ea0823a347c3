/*
 * Presents the music list as a vertical wheel of sprites, with one element per sprite up to the
 * number of music clips. Only the centred element and two neighbours on each side are shown at a
 * time. Each frame, arrow keys or a drag change the target index, which asks AudioManager to play
 * that song; when not dragging, the container eases the target element toward this object's y. A
 * drag moves the container, then rebuilds the visible window around whichever element now sits
 * nearest the centre. A tap that barely moves toggles the target clip's active state, and shown
 * elements are then recoloured and locked or unlocked from AudioManager's clip state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

using Extensions;


public class JukeboxScroll : BaseSceneController {

    private Vector2 deltaDrag = Vector2.zero;
    [SerializeField] private List<Sprite>   _sprites;
    [SerializeField] private Sprite       _lockedSprite;
    [SerializeField] private Transform     _elementPrefab;

    private Transform     _elementsContainer;
    private bool        _wasDragged;
    private int         _elementsShownOnSides = 2;
    private int         _targetElementIndex;
    private float       _elementsDistance = 1.209f;
    private float       _centeringSpeed = 0.35f;

    private List<ScrollElement> _scrollElements = new List<ScrollElement>();
    private List<ScrollElement> _activeElements = new List<ScrollElement>();

    #region Structures

    /// <summary>
    /// Wraps one instantiated element: its transform, the SpriteRenderer on its first child, its
    /// own sprite and its clip. It shares the scroll's element list so it can find its own position
    /// in it.
    /// </summary>
    private class ScrollElement {
        private Color _activeColor     = Color.white;
        private Color _unactiveColor   = Color.gray;
        private JukeboxScroll               scrollParent;
        private List<ScrollElement>         scrollElements;

        public ScrollElement(JukeboxScroll scroll, 
                        List<ScrollElement> scrollElements,
                        Sprite sprite, 
                        Transform transform, 
                        AudioClip audioClip,
                        int index) 
        {

            scrollParent            = scroll;
            this.scrollElements     = scrollElements;
            this.transform          = transform;
            spriteRenderer          = transform.GetChild(0).GetComponent<SpriteRenderer>();
            spriteDisplayed         = sprite;
            this.audioClip          = audioClip;
            spriteRenderer.sprite   = sprite;
            Activate();
        }

        public  SpriteRenderer  spriteRenderer   { get; private set; }
        public  Sprite          spriteDisplayed  { get; private set; }
        public  Transform       transform        { get; private set; }
        public  AudioClip       audioClip        { get; private set; }
        /// <summary>
        /// Linear search for this element in the shared list; if it is absent the loop runs out and
        /// Count is returned, which is not a valid index.
        /// </summary>
        public  int             index            { 
            get {
                int i = 0;
                int count = scrollElements.Count;

                for(; i < count; i++) {
                    if(scrollElements[i] == this)
                        break;
                }

                return i;
            } 
        }
		
        /// <summary>
        /// Colours both the child renderer and the SpriteRenderer on the element's own transform.
        /// </summary>
        public void Activate() {
            spriteRenderer.color = _activeColor;
            transform.transform.GetComponent<SpriteRenderer>().color = _activeColor;
        }

        public void Deactivate() {
            spriteRenderer.color = _unactiveColor;
            transform.transform.GetComponent<SpriteRenderer>().color = _unactiveColor;
        }

        /// <summary>
        /// Shows the scroll's locked sprite at full colour; Unlock puts the element's own sprite
        /// back.
        /// </summary>
        public void Lock() {
            spriteRenderer.sprite = scrollParent._lockedSprite;
            spriteRenderer.color = Color.white;
        }

        public void Unlock() {
            spriteRenderer.sprite = 
                spriteDisplayed;
        }
    
    }

    #endregion Structures

    #region Properties
    public 	Sprite   lockedSprite { 
        get { return _lockedSprite; }
    }

    public bool interactible { get; set; }

    /// <summary>
    /// The setter stores the index and requests that song only when music is stopped or a different
    /// song is playing, so selecting the song already playing changes nothing. Awake and the music
    /// event write the field directly, which syncs the index without requesting playback.
    /// </summary>
    private int targetElementIndex {
        get { return _targetElementIndex; }
        set {
            if(!AudioPlayer.Instance.IsMusicPlaying() ||
               AudioManager.Instance.currentPlayingIndex != value) {
                AudioManager.Instance.PlayChosenSong(value);
                _targetElementIndex = value;
            }
        }
    }

    private ScrollElement targetScrollElement {
        get {
            return _scrollElements[targetElementIndex];
        }
    }

    private Vector3 GetDeltaRelativeToCenter(Vector3 position) {
        return position - transform.position;
    }

    /// <summary>
    /// Index in _scrollElements of the shown element with the smallest vertical distance to this
    /// object's position; x is ignored. At least one element must be shown. On a tie the one
    /// earlier in _activeElements is kept.
    /// </summary>
    private int activeClosestCenterIndex {
        get {
            ScrollElement currentClosestElement = _activeElements[0];
            Vector3 delta = GetDeltaRelativeToCenter(currentClosestElement.transform.position);
            var countActive = _activeElements.Count;
            for(int i = 1; i < countActive; i++) {
                var curDelta = GetDeltaRelativeToCenter(_activeElements[i].transform.position);
                if(Mathf.Abs(curDelta.y) < Mathf.Abs(delta.y)) {
                    currentClosestElement = _activeElements[i];
                    delta = curDelta;
                }
            }

            return currentClosestElement.index;
        }
    }
    #endregion Properties

    #region Main
    /// <summary>
    /// Makes one element per sprite and stops when the clips run out, so 6 sprites and 4 clips give
    /// 4 elements. All are parked hidden, the prefab is destroyed, and the window is built around
    /// the song currently playing.
    /// </summary>
    private void Awake() {            
        _elementsContainer = transform.Find("ChildContainer");
	
        var defaultSprite = _elementPrefab.GetComponent<SpriteRenderer>().sprite;

        var audioClips = AudioManager.Instance.GetMusicList();

        int i = 0;

        foreach(var sprite in _sprites) {
            if(i >= audioClips.Count)
                break;
            var elem = Instantiate(_elementPrefab);
            _scrollElements.Add(new ScrollElement(this, _scrollElements, sprite, elem, audioClips[i], i));
            elem.name = "Element index [" + i + "]";
            i++;
        }

        _sprites.Clear();

        foreach(var item in _scrollElements) {
            HideElement(item);
        }

        DestroyImmediate(_elementPrefab.gameObject);

        AudioManager.Instance.OnMusicChangedEvent += OnMusicChangedEventHandler;
        // Written to the field, not the property, so no song is requested here; Start goes through
        // the property.
        _targetElementIndex = AudioManager.Instance.currentPlayingIndex;
        ShowCentralElements(_targetElementIndex, transform.position);
    }

    void Start() {
        targetElementIndex = AudioManager.Instance.currentPlayingIndex;
    }
       
    /// <summary>
    /// Follows songs changed elsewhere. Writing the field avoids requesting the song again, and
    /// centring then moves to that element.
    /// </summary>
    private void OnMusicChangedEventHandler(string audioClipName) {
        _targetElementIndex = AudioManager.Instance.currentPlayingIndex;
    }
    
    void OnDestroy() {
        AudioManager.Instance.OnMusicChangedEvent -= OnMusicChangedEventHandler;    
    }

    #endregion Main

    #region ScrollMechanisms

    /// <summary>
    /// Parks an element inactive under this object, off to the side, and drops it from the shown
    /// list.
    /// </summary>
    private void HideElement(ScrollElement scrollElement) {
        scrollElement.transform.gameObject.SetActive(false);
        scrollElement.transform.SetParent(transform);
        scrollElement.transform.position = new Vector3(-_elementsDistance * 2, -_elementsDistance * 2);
        _activeElements.Remove(scrollElement);
    }

    private void ShowElement(ScrollElement scrollElement, Vector3 position) {
        scrollElement.transform.gameObject.SetActive(true);
        scrollElement.transform.SetParent(_elementsContainer);
        scrollElement.transform.position = position;
        _activeElements.Add(scrollElement);
    }

    /// <summary>
    /// Walks backward because HideElement removes from the list being walked.
    /// </summary>
    private void HideActive() {
        for(int i = _activeElements.Count - 1; i > -1; i--) {
            HideElement(_activeElements[i]);
        }
        _activeElements.Clear();
    }

    /// <summary>
    /// The active clip is shown bright. Every other clip is greyed, and it shows the locked sprite,
    /// drawn at white, when the clip is not purchased.
    /// </summary>
    private void UpdateActive() {
        foreach(var item in _activeElements) {
            if(AudioManager.Instance.IsActiveClip(item.audioClip)) {
                item.Activate();
            } else {
                item.Deactivate();
                if(AudioManager.Instance.IsClipPurchased(item.audioClip)) {
                    item.Unlock();
                } else {
                    item.Lock();
                }
            }
        }
    }

    private void TapOnElement(ScrollElement scrollElement) {
        if(AudioManager.Instance.IsActiveClip(scrollElement.audioClip)){
            AudioManager.Instance.DeactivateClip(scrollElement.audioClip);
        } else {
            AudioManager.Instance.ActivateClip(scrollElement.audioClip);
        }
    }

    /// <summary>
    /// Order matters: keys set the target first, then the container is dragged or eased, then a tap
    /// acts on the resulting target, and colours are refreshed last.
    /// </summary>
    protected override void SUpdate () {
        if(Input.GetKeyDown(KeyCode.UpArrow))
            Scroll(true);
        else if(Input.GetKeyDown(KeyCode.DownArrow))
            Scroll(false);
        
        if (mouseDrag) {
            Drag(GetMouseDeltaWorld());
        } else {
            CenterElement(targetScrollElement);
        }
        
        // A tap counts only when the pointer is released over this object's collider after moving
        // at most 0.02 world units.
        if(mouseUp && interactible && dragDeltaWorld <= 0.02f && IsTouchingColliderWorld(GetComponent<Collider2D>())) {
            TapOnElement(targetScrollElement);
        }
        UpdateActive();
    }

    /// <summary>
    /// Moves the container by 65% of the remaining vertical offset each frame: Lerp(-d, 0, 0.35) is
    /// -0.65·d, so an element 1.0 above the centre ends 0.35 above after one frame. It passes
    /// withMouse false, so it works while not interactible and leaves the target unchanged.
    /// </summary>
    void CenterElement(ScrollElement scrollElement) {
        var deltaPos = GetDeltaRelativeToCenter(scrollElement.transform.position);
        deltaPos.x = 0;
        Drag(Vector3.Lerp(-deltaPos, Vector3.zero, _centeringSpeed), false);
    }

    /// <summary>
    /// Up steps to the previous index and down to the next, using GetCyclicIndexByDelta.
    /// </summary>
    public void Scroll(bool up) {
        targetElementIndex = _scrollElements.GetCyclicIndexByDelta(targetElementIndex, up ? -1 : 1);
    }

    /// <summary>
    /// Places the central element at position, with the following indices below it and the
    /// preceding ones above it, each 1.209 units apart.
    /// </summary>
    private void ShowCentralElements(int indexCentral, Vector3 position) {
        var delta = new Vector3(0, _elementsDistance);
        ShowElement(_scrollElements[indexCentral], position);
        for(int i = 1; i < _elementsShownOnSides + 1; i++) {
            ShowElement(_scrollElements[_scrollElements.GetCyclicIndexByDelta(indexCentral,  i)], position - delta * i);
            ShowElement(_scrollElements[_scrollElements.GetCyclicIndexByDelta(indexCentral, -i)], position + delta * i);
        }
    }

    public void SelectElement(int elementIndex) {
        targetElementIndex = elementIndex;
    }        

    /// <summary>
    /// Only vertical motion is used. After the move, the offset of the element that was nearest the
    /// centre is divided by the spacing and truncated, which gives how many steps the middle moved.
    /// An element left 1.5 above gives 1, so the next index, now 0.291 above, becomes the middle.
    /// The window is then hidden and rebuilt around it, and only mouse drags change the target
    /// song.
    /// </summary>
    public void Drag(Vector3 deltaDrag, bool withMouse = true) {
        if(withMouse && !interactible)
            return;
        _wasDragged = true;
        deltaDrag.x = 0f;

        var dir = deltaDrag.y > 0f;
        var closestIndex = activeClosestCenterIndex;

        _elementsContainer.transform.position += deltaDrag;

        int delta   = (int) (GetDeltaRelativeToCenter(_scrollElements[closestIndex].transform.position).y / _elementsDistance);
        int newMiddleIndex  = _scrollElements.GetCyclicIndexByDelta(closestIndex, delta);
        var newMiddleElement = _scrollElements[newMiddleIndex];

        if(withMouse)
            targetElementIndex = newMiddleIndex;

        var newPos = _scrollElements[closestIndex].transform.position - new Vector3(0, _elementsDistance) * delta;
        HideActive();
        ShowCentralElements(newMiddleIndex, newPos);
    }
    #endregion ScrollMechanisms
}
