/*
 * Runs a persistent countdown shown as a radial fill and a rotating arrow. StartCount counts down
 * a number of seconds. Continue resumes from the remaining _leftTime. Both raise TimeIsOverEvent
 * at zero. ShowTimer and HideTimer slide _mainObject between two anchored positions. _coroutine
 * holds the running countdown, and starting a new one stops it first.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TimeController : MonoBehaviour
{
    /// <summary>
    /// This field hides the inherited Component.transform, so transform in this class means the
    /// assigned dial RectTransform.
    /// </summary>
    [SerializeField] private RectTransform transform;
    [SerializeField] private RectTransform arrow;

    [SerializeField] private RectTransform _mainObject;

    private static TimeController _instance;
    public event Action TimeIsOverEvent;

    private static readonly string _prefabPath = "Game/Prefabs/Canvas_Timer";

    private Coroutine _coroutine;
    private float _leftTime;

    private float _startTime;
    private float _endTime;

    private float _overallTime;
    public float LeftTime
    {
        get
        {
            return _leftTime;
        }
        set
        {
            _leftTime = value;
        }
    }
    public float StartTime
    {
        get
        {
            return this._startTime;
        }
    }
    public float EndTime
    {
        get
        {
            return this._endTime;
        }
    }
    public float OverallTime
    {
        get
        {
            return this._overallTime;
        }

    }
    /// <summary>
    /// The value is the remaining fraction. Setting 0.25 gives a fill of 0.75 and an arrow at 90
    /// degrees, and setting 1 gives a fill of 0 and a full turn. The getter inverts the fill back
    /// to the value that was set.
    /// </summary>
    public float TimeToArrowAngle
    {
        get { return 1f - transform.GetComponent<Image>().fillAmount; }
        set
        {
            this.transform.GetComponent<Image>().fillAmount = 1f - value;
            this.arrow.transform.eulerAngles = new Vector3(0, 0, 360 * value);
        }
    }

    public static TimeController Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject prefab = Resources.Load<GameObject>(_prefabPath);

                GameObject obj = Instantiate(prefab);
                obj.name = "TimeController";

                _instance = obj.GetComponent<TimeController>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    private void Update()
    {
        // Pressing E zeroes the remaining time. A running countdown then ends on its next frame
        // and raises TimeIsOverEvent.
        if (Input.GetKeyDown(KeyCode.E))
        {
            this._leftTime = 0;
        }
    }

    public void DeactivateTimer()
    {
        this.gameObject.SetActive(false);
        transform.GetComponent<Image>().fillAmount = 0;
        arrow.transform.eulerAngles = Vector3.zero;
    }

    public void ActivateTimer(Vector3 startTimerPosition, bool continueTimer = false)
    {
        if (continueTimer)
        {
            this.TimeToArrowAngle = this._leftTime;
        }
        else
        {
            this.TimeToArrowAngle = 1;
        }

        this.gameObject.SetActive(true);
        this._mainObject.GetComponent<RectTransform>().anchoredPosition = startTimerPosition;
    }

    public void ShowTimer(Vector3 endTimerPosition, float activatingTime = 1)
    {
        this._mainObject.GetComponent<RectTransform>().DOAnchorPos(endTimerPosition, activatingTime);
        AudioPlayer.Instance.Play("Zvyk zaleta");
    }

    public void HideTimer(Vector3 startTimerPosition, float activatingTime = 1)
    {
        AudioPlayer.Instance.Stop("Timer");
        AudioPlayer.Instance.Play("Zvyk zaleta");
        this._mainObject.GetComponent<RectTransform>().DOAnchorPos(startTimerPosition, activatingTime);
    }

    /// <summary>
    /// The earlier coroutine is stopped so two countdowns never decrement _leftTime together.
    /// </summary>
    public void StartCount(int seconds)
    {
        if (this._coroutine != null)
        {
            StopCoroutine(this._coroutine);
        }
        AudioPlayer.Instance.Play("Timer", 0f, 0.5f, true);
        this._coroutine = StartCoroutine(this.Timer(seconds));
    }

    public void Continue()
    {
        if (this._coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        AudioPlayer.Instance.Play("Timer", 0f, 0.5f, true);
        this.gameObject.SetActive(true);
        this._coroutine = StartCoroutine(this.TimerContinue());
    }

    /// <summary>
    /// _leftTime is kept, so Continue resumes from where this stopped.
    /// </summary>
    public void StopCount()
    {
        AudioPlayer.Instance.Stop("Timer");
        if (this._coroutine != null)
        {
            StopCoroutine(this._coroutine);
        }
    }

    private IEnumerator Timer(int seconds)
    {
        this._startTime = Time.time;
        this._endTime = Time.time + seconds;
        this._leftTime = seconds;
        this._overallTime = seconds;

        // With 10 seconds and 4 elapsed, _leftTime is 6 and the dial value is 0.6. _leftTime can
        // end slightly below zero, because the last frame's delta is subtracted whole.
        while (this._leftTime > 0)
        {
            this._leftTime -= Time.deltaTime;
            this.TimeToArrowAngle = this._leftTime / this._overallTime;
            yield return null;
        }

        if (this.TimeIsOverEvent != null)
        {
            this.TimeIsOverEvent();
        }
    }

    private IEnumerator TimerContinue()
    {
        while (this._leftTime > 0)
        {
            this._leftTime -= Time.deltaTime;
            this.TimeToArrowAngle = this._leftTime / this._overallTime;
            yield return null;
        }
        // Unlike Timer, this clears all timing fields after finishing.
        this._leftTime = 0;
        this._overallTime = 0;
        this._endTime = 0;
        this._startTime = 0;
        if (this.TimeIsOverEvent != null)
        {
            this.TimeIsOverEvent();
        }
    }
}
