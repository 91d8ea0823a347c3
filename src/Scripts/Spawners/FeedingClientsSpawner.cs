using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;
using VelbeLia.Common;
using VelbeLia.Controllers;
using VelbeLia.Objects;
using VelbeLia.Settings;

namespace VelbeLia.Spawners
{
    /// <summary>
    /// CafeFeeding's clients, the children of "clients_pool": starts the round's timer and, one at a time, sends a client in to wait at
    /// the door for the player to pick it, seats it at a random chair, counts down its patience each frame and takes it back when it
    /// has gone. countServedClients counts down the clients still to come.
    /// </summary>
    public class FeedingClientsSpawner : ABasePool
    {
        private const int ROUND_SECONDS = 120;

        [SerializeField] private GameObject _trash;
        [SerializeField] private List<GameObject> _chairs;
        [SerializeField] private Vector2 _waitingPos = new Vector2(-4f, 2.41f);

        private float _minPatienceValue = 0.0005f;
        private float _maxPatienceValue = 0.001f;
        private Tween _tweenCallback;

        public AnimalFeedingBehavior activeClient { get; private set; }
        public int countServedClients { get; set; }

        protected override void InitStart()
        {
            foreach (Transform client in transform)
            {
                client.GetComponent<AnimalFeedingBehavior>().InitClient(_trash);
            }

            countServedClients = 3;

            TimeController.Instance.ShowTimer(new Vector3(-260f, -120f, 0f), 1f);
            TimeController.Instance.StartCount(ROUND_SECONDS);

            SpawnClient();
        }

        /// <summary>The next client walks to the door and waits there to be picked.</summary>
        public void SpawnClient()
        {
            var controller = ClientsFeedingController.Instance;
            activeClient = GetObjectFromPool() as AnimalFeedingBehavior;
            var startScale = activeClient.transform.localScale;
            controller.SetActiveClient(activeClient);

            activeClient.OnConsumedProduct += controller.DisablesSelectedOrder;
            activeClient.OnReleseClient += (client, xScale, startPos) =>
            {
                client.transform.SetParent(transform);
                client.transform.localScale = new Vector3(xScale, startScale.y, startScale.z);
                client.transform.position = startPos;
                client.Release();
                controller.ClearSalver(client);
                client.SetActiveObject(false);
            };

            activeClient.LaunchClient(_chairs[Random.Range(0, _chairs.Count)], Random.Range(_minPatienceValue, _maxPatienceValue));
            activeClient.charClient.GetComponent<Collider2D>().enabled = true;
            activeClient.charClient.GetComponent<Animator>().SetTrigger("Char_move_to_target");
            _tweenCallback = activeClient.transform.DOMove(_waitingPos, 1.5f).SetEase(Ease.Linear)
                .OnComplete(() => activeClient.charClient.GetComponent<Animator>().SetTrigger("Char_idle"));

            controller.currStateCafe = AnimalCafeFeedingState.STATE_CHOICE_CLIENT;
        }

        /// <summary>Stops the picked client's walk to the door.</summary>
        public void KillTween()
        {
            _tweenCallback.KillIfPlaying();
        }

        /// <summary>The picked client goes to the bar, and is served to the end even when the time runs out.</summary>
        public void FadeScreenOff()
        {
            ClientsFeedingController.Instance.hasNextClient = true;
            activeClient.MoveCharToTable();
        }

        private void Update()
        {
            if (activeClient != null && activeClient.clientIsActive)
            {
                activeClient.CharacterUpdate();
            }
        }
    }
}
