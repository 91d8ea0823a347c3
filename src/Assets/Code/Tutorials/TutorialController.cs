/*
 * Pulses and points at objects for tutorial hints. Start loads the hand prefab and keeps a hidden
 * instance of it. MoveHand slides that hand once between two positions. ScaleTargetObject keeps
 * scaling an object back and forth while isScalingAvailable is true.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace VelbeLia.Tutorials
{
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// Awake sets this, so callers reach the most recently awakened controller.
        /// </summary>
        public static TutorialController Instance;
        public bool isScalingAvailable { get; set; }

        private GameObject _tutorialPref;
        private GameObject _tutorialHand;
        private Tween _tweenCallback;
        private bool _endOfScale;

        public GameObject tutorialHand
        {
            get
            {
                return _tutorialHand;
            }
        }


        private void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            _tutorialPref = Resources.Load("Game/Prefabs/handTutorial") as GameObject;
            _tutorialHand = Instantiate(_tutorialPref);

            _tutorialHand.SetActive(false);
        }

        void KillTween()
        {
            if(_tweenCallback.IsActive() && _tweenCallback.IsPlaying())
            {
                _tweenCallback.Kill();
            }
        }

        public IEnumerator ScaleTargetObject(GameObject targetObject, float targetScale, float startScale, float timeScale = 0.6f)
        {
            // The completion callback swaps currScale after each leg. With targetScale 1.2 and
            // startScale 1, the object goes to 1.2, back to 1, to 1.2 again, and so on.
            var currScale = targetScale;
            // Set isScalingAvailable to true before starting the coroutine, or the loop is skipped
            // and the object snaps straight to startScale. _endOfScale lets a new tween start only
            // after the last one completes. The flag and the tween are fields, so concurrent calls
            // share them.
            while (isScalingAvailable)
            {
                if (_endOfScale == false)
                {
                    _endOfScale = true;

                    _tweenCallback = targetObject.transform.DOScale(currScale, timeScale).SetEase(Ease.Linear).OnComplete
                        (() =>
                        {
                            currScale = currScale.Equals(targetScale) ? startScale : targetScale;
                            _endOfScale = false;
                        });
                }
                yield return null;
            }
            KillTween();
            _endOfScale = false;

            targetObject.transform.localScale = Vector2.one * startScale;
        }

        public void MoveHand(Vector2 fromPos, Vector2 targetPos)
        {
           // Start must have run, because _tutorialHand only exists after it instantiates the
           // prefab.
           var hand = _tutorialHand.transform.GetChild(0).transform;
            hand.GetComponent<Animator>().enabled = false;
            hand.GetComponent<SpriteRenderer>().color = Color.white;

            _tutorialHand.SetActive(true);
            _tutorialHand.transform.position = fromPos;

            // The child Animator stays paused during the 0.9 second move. On completion the hand
            // is hidden again and the Animator is turned back on.
            _tutorialHand.transform.DOMove(targetPos, 0.9f).SetEase(Ease.Linear).OnComplete(()=>
            {
                _tutorialHand.SetActive(false);
                hand.GetComponent<Animator>().enabled = true;
            });
        }
    }
}
