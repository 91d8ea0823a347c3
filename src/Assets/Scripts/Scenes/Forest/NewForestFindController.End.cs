using UnityEngine;

public partial class NewForestFindController
{
    /// <summary>Ends the round, when all seven are found or the time is over: the finds stop, the timer goes and the pop-up shows the stars and pays a coin a find.</summary>
    private void AllElementsFoundHandler()
    {
        if (_winThisGame)
            return;

        _winThisGame = true;
        _isReadyToFind = false;
        TimeController.Instance.TimeIsOverEvent -= AllElementsFoundHandler;
        TimeController.Instance.StopCount();
        TimeController.Instance.HideTimer(new Vector3(345f, 120f, 0f), 1f);
        foreach (var collider in FindObjectsOfType<Collider2D>())
            collider.enabled = false;

        PopUpController.Instance.ShowPopUpMenu(SetStarsCount(_foundObjectsCount, _foodToFind.Count), _foundObjectsCount, 0f);
    }
}
