/*
 * Fills one forest area with things to find. Each bush gets a berry type, and each mushroom type
 * goes into a random container whose name contains "empty". The types come from the shared
 * NewForestFindController, and ClearPart returns bushes and containers to their reset state.
 */
using System.Collections.Generic;
using System.Linq;
using OBTAVEL_Prototype;
using UnityEngine;

public class NewForestPart : MonoBehaviour
{
    [SerializeField]
    private NewForestFindController _mainController;
    [SerializeField]
    private List<Transform> _mushrooms;
    [SerializeField]
    private List<Transform> _barries;
    [SerializeField]
    private List<Bush> _bushes;
    [SerializeField]
    private List<Transform> _mushroomContainers;

    private Sprite[] _resourcesBerrySprites;
    private Stack<Transform> _bushBarries = new Stack<Transform>();

    private void Awake()
    {
        _resourcesBerrySprites = Resources.LoadAll<Sprite>("Game/ForestFindSprites/ff_objects 1");
    }

    public void ActivateObjects()
    {
        SetBarries();
        SetMushrooms();
    }

    public void SetBarries()
    {
        // Bush i receives berry type i, so the controller's berry list needs at least as many
        // entries as there are bushes.
        _bushes = _bushes.Shuffle();

        for(int i = 0; i < _bushes.Count; i++)
        {
            Bush bush = _bushes[i];
            ItemsToFind type = _mainController.GetBarriesTypes()[i];
            bush.ResetBush(type);
        }
    }

    public void SetMushrooms()
    {
        // For each mushroom type, this keeps drawing random containers until it finds one whose
        // name contains "empty", then initialises that container with the type.
        for(int j = 0; j < _mainController.GetMushroomTypes().Count; j++)
        {
            int count = 0;
            do
            {
                Transform point = _mushroomContainers[Random.Range(0, _mushroomContainers.Count)];

                if(point.name.Contains("empty"))
                {
                    point.GetComponent<ForestFindItem>().InitTypeItem(_mainController.GetMushroomTypes()[j], true);
                    count++;
                }
                else
                {
                    point = _mushroomContainers[Random.Range(0, _mushroomContainers.Count)];
                }
            }
            while(count < 1);
        }
    }    

    public void ClearPart()
    {
        foreach(var bush in _bushes)
        {
            bush.ResetBarries();
        }

        foreach(var container in _mushroomContainers)
        {
            container.GetComponent<ForestFindItem>().ResetTypeItem();
        }
    }
}
