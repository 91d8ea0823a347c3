using System.Collections.Generic;
using Extensions;
using UnityEngine;

public partial class ForestSorterCustomer
{
    private List<Vector3> _cloudScales;

    /// <summary>Shows the thought cloud, at its full size whatever the last customer left it at.</summary>
    private void ShowCloud()
    {
        _cloudSequence.KillIfPlaying();
        _cloudSequence = _cloud.PopInCloud(ref _cloudScales);
    }
}
