/*
 * Advances the selected track to the next Track enum value, wrapping from the last back to the
 * first.
 */
using System;
using UnityEngine;

public class TrackAction : ClickableGenericAction {

    	public override void ExecuteAction()
        {
	    	int count = Enum.GetValues(typeof(Track)).Length;
    		currentConfig.track = (Track)(((int)currentConfig.track+1) % count);
        }
}
