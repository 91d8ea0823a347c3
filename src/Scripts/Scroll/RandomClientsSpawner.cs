/*
 * Sends randomly chosen client objects along three waypoints in a loop. Each picked client walks
 * linearly from the first point to the second and then to the third, taking 3.5 seconds per leg.
 * It is then hidden with its Animator reset, and the next client is spawned. The loop continues
 * until KillTween stops the current leg.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class RandomClientsSpawner : MonoBehaviour {
    public List<Transform> _clients;
    public Transform _wayPointsHolder;

    private List<Vector2> _wayPoints;
    private Tween _tweenCallback;

	// Use this for initialization
	void Start () {
        InitWayPointsContainer();
	}

    /// <summary>
    /// At least three children are needed; they are read once, in Start, before any spawn.
    /// </summary>
    void InitWayPointsContainer() {
        _wayPoints = new List<Vector2>();
        foreach(Transform child in _wayPointsHolder) {
            _wayPoints.Add(child.position);
        }
    }

    public void SpawnRandomCharacter() {
        GameObject randomCharacter =  _clients[Random.Range(0, _clients.Count)].gameObject;
        randomCharacter.SetActive(true);
        randomCharacter.transform.position = _wayPoints[0];
        randomCharacter.GetComponent<Animator>().enabled = true;
        _tweenCallback =
            randomCharacter.transform.DOMove(_wayPoints[1], 3.5f)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                _tweenCallback = randomCharacter.transform.DOMove(_wayPoints[2], 3.5f)
                    .SetEase(Ease.Linear)
                    .OnComplete(() => {
                        randomCharacter.SetActive(false);
                        randomCharacter.GetComponent<Animator>().enabled = false;
                        randomCharacter.GetComponent<Animator>().Rebind();
                        SpawnRandomCharacter();
                    });
            });
    }

    /// <summary>
    /// Kills only the leg now running, which also ends the chain, because each later leg starts
    /// from the previous one's OnComplete.
    /// </summary>
    public void KillTween() {
        if(_tweenCallback != null && 
           _tweenCallback.IsActive() && 
           _tweenCallback.IsPlaying()) {
            _tweenCallback.Kill();
        }
    }

	void Update () {
	
	}
}
