/*
 * Sends the named event to Sparrow on Start, unless manuelTrack is set and Track is called by
 * hand; an empty name or a missing Sparrow instance sends nothing.
 */
using UnityEngine;

public class SfTrackEvent : MonoBehaviour {
    public string eventName;
    public bool manuelTrack = false;
    // Use this for initialization
    void Start ()
    {
        if (!manuelTrack)
        {
            Track();
        }
    }
    
    public void Track ()
    {
        if (eventName != null && eventName.Length > 0)
        {
            Sparrow sf = Sparrow.GetInstance ();
            if (sf != null)
            {
                sf.TrackEvent ( eventName );
            }
        }
    }
}
