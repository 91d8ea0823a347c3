using UnityEngine;
using VelbeLia.Common;
using VelbeLia.Controllers;
using VelbeLia.Objects;

namespace VelbeLia.Spawners
{
    /// <summary>
    /// CafeFind's clients, the children of "clients_pool": starts the round's timer, sends one client at a time from the door to the
    /// table, counts down its patience each frame, and hands it a thing that reaches it.
    /// </summary>
    public class CafeFindClientsSpawner : ABasePool
    {
        private const int ROUND_SECONDS = 90;
        private const float REACH_DISTANCE = 1.5f;

        [SerializeField] private GameObject _thingsForCloud;
        [SerializeField] private GameObject _usedThings;
        [SerializeField] private Vector2 _tablePos = new Vector2(7f, -1.25f);

        private float _minPatienceValue = 0.0005f;
        private float _maxPatienceValue = 0.001f;

        public AnimalCafeFindBehavior activeClient { get; private set; }
        public int countServedClients { get; set; }
        public bool checkThingOnce { get; set; }

        protected override void InitStart()
        {
            foreach (Transform client in transform)
            {
                client.GetComponent<AnimalCafeFindBehavior>().InitClient(_thingsForCloud, _usedThings);
            }

            TimeController.Instance.ShowTimer(new Vector3(-260f, 0f, 0f), 1f);
            TimeController.Instance.StartCount(ROUND_SECONDS);

            SpawnClient();
        }

        public void SpawnClient()
        {
            activeClient = GetObjectFromPool() as AnimalCafeFindBehavior;

            var startPos = activeClient.transform.position;
            activeClient.OnReleseClient += client =>
            {
                client.transform.position = startPos;
                client.Release();
            };

            activeClient.LaunchClient(Random.Range(_minPatienceValue, _maxPatienceValue));
            activeClient.MoveCharToTable(_tablePos);
        }

        /// <summary>The chosen client goes to the table.</summary>
        public void FadeScreenOff()
        {
            activeClient.MoveCharToTable(_tablePos);
        }

        public Vector2 ClientCurrPos()
        {
            return activeClient.transform.position;
        }

        /// <summary>A thing near the client is given to it: once a drag, and each time a tapped thing flies there.</summary>
        public void CheckThingPosition(GameObject thing)
        {
            if (checkThingOnce || Vector2.Distance(thing.transform.position, ClientCurrPos()) > REACH_DISTANCE)
                return;

            checkThingOnce = !CafeFindController.Instance.swipeOff;
            CafeFindController.Instance.thingClientReached = true;
            activeClient.CheckGivenThing(thing);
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
