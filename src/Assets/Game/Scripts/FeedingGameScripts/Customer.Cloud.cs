using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public partial class Customer<EnumFood> where EnumFood : struct, IConvertible
{
    private List<Vector3> _cloudScales;

    /// <summary>Shows the thought cloud, at its full size whatever the last customer left it at.</summary>
    public void ShowCloud()
    {
        // Stops a cloud animation still running so two sequences never drive the cloud at once.
        _cloudSequence.KillIfPlaying();
        _cloudSequence = cloud.PopInCloud(ref _cloudScales);
    }
}
