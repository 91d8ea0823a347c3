/*
 * Holds a settable message string passed with an ad load failure event.
 */
using UnityEngine;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : System.EventArgs
    {
        public string Message { get; set;}  
    }
}
