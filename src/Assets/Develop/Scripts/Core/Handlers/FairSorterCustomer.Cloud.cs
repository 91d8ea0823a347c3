using System.Collections.Generic;
using Extensions;
using UnityEngine;

public partial class FairSorterCustomer
{
    private List<Vector3> _cloudScales;

    /// <summary>Shows the thought cloud, at its full size whatever the last customer left it at.</summary>
    public void ShowCloud(float delay)
    {
        _cloudSequence.KillIfPlaying();
        _cloudSequence = _cloud.PopInCloud(ref _cloudScales, delay);
    }
}
