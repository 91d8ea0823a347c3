/*
 * Keeps one active client for the feeding scene and drives it each frame. At start it initializes
 * every child client, sets countServedClients to 3 and spawns the first one. SpawnClient takes a
 * client from the pool, registers it as the controller's serviced client, launches it at (12.5,
 * 1.25) with a random patience rate between 0.0005 and 0.001, and walks it to the table.
 */
using UnityEngine;
using VelbeLia.Common;


public class FairFeedingSpawner : ABasePool
{
    private Vector2 _startPos;
    private float _lastSpawn;

    private FairFeedingClient _activeClient;

    public FairFeedingClient activeClient
    {
        get
        {
            return _activeClient;
        }
    }

    public int countServedClients { get; set; }

    private float _minPatienceValue = 0.0005f;
    private float _maxPatienceValue = 0.001f;          

    protected override void InitStart()
    {
        _startPos = new Vector2(12.5f, 1.25f);

        foreach (Transform clientPref in transform)
        {
            clientPref.GetComponent<FairFeedingClient>().InitClient();
        }

        countServedClients = 3;

        SpawnClient();
    }

    public void SpawnClient()
    {        
        // The cast gives null if the pool returns something that is not a FairFeedingClient, and
        // the next line would then throw.
        _activeClient = GetObjectFromPool() as FairFeedingClient;

        FairFeedingController.Instance.servicedClient = _activeClient.gameObject;
        
        _activeClient.LaunchClient(_startPos, Random.Range(_minPatienceValue, _maxPatienceValue)); 

        _activeClient.MoveCharToTable();
    }

    void Update()
    {
        if (_activeClient != null)
        {
            UpdateActiveClients();
        }
    }

    void UpdateActiveClients()
    {
        if (_activeClient.clientIsActive)
        {
            _activeClient.CharacterUpdate();
        }
    }
}
