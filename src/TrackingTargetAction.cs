/*
 * Toggles the shared trackingPlayer flag, which TrackingTargetDisplay shows as Player or AI.
 */
using UnityEngine;

public class TrackingTargetAction : ClickableGenericAction {
    public TrackingTargetAction () : base() {
	}
    
    public override void ExecuteAction () {
		currentConfig.trackingPlayer = !currentConfig.trackingPlayer;
	}
}
