using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VelbeLia.Common;
using VelbeLia.Controllers;
using VelbeLia.Objects;
using VelbeLia.Settings;

namespace VelbeLia.Spawners
{
    /// <summary>
    /// CafeSorter's clients, the children of "clients_pool". On the way in it sends a client not yet served from a random door to the
    /// counter to order; back from the kitchen it puts the client whose pizza is baking (lastSpawnClient) back in its place.
    /// </summary>
    public class CafeSorterSpawner : ABasePool
    {
        [SerializeField] private List<Transform> _spawnPoints;
        [SerializeField] private Vector2 _tablePos = new Vector2(3.5f, -1.8f);

        public GameObject lastSpawnClient { get; private set; }
        public AnimalCafeSorterBehavior activeClient { get; private set; }

        private void Awake()
        {
            if (CafeSettings.isSpawnClient)
            {
                activeClient = transform.Find(CafeSettings.spawnClientName).GetComponent<AnimalCafeSorterBehavior>();
                activeClient.SetActiveObject(true);
                lastSpawnClient = activeClient.gameObject;
            }
        }

        protected override void InitStart()
        {
            foreach (Transform client in transform)
            {
                client.GetComponent<AnimalCafeSorterBehavior>().InitClient();
            }

            if (!CafeSettings.isSpawnClient)
            {
                CafeSorterController.Instance.firstClient = true;
                SpawnClient();
            }
        }

        /// <summary>A client not served yet comes in from a random door and orders.</summary>
        public void SpawnClient()
        {
            var waiting = transform.Cast<Transform>()
                .Where(client => !client.gameObject.activeSelf && !CafeSettings.lastSpawnClient.Contains(client.name)).ToList();
            var spawnPoint = _spawnPoints[Random.Range(0, _spawnPoints.Count)];

            activeClient = waiting[Random.Range(0, waiting.Count)].GetComponent<AnimalCafeSorterBehavior>();
            activeClient.SetActiveObject(true);
            activeClient.transform.position = spawnPoint.position;
            activeClient.LaunchClient(spawnPoint);
            activeClient.MoveCharToTable(_tablePos);
        }
    }
}
