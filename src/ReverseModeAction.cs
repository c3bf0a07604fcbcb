/*
 * Toggle for reverse mode that shows its state by flipping its own rendered children upside down.
 */
using UnityEngine;

public class ReverseModeAction : ClickableGenericAction {
	
	/// <summary>
	/// Each enable resets reverse mode to off and restores the children's rotation, which keeps the
	/// visual in step with the flag.
	/// </summary>
	private void OnEnable() {
		Start();
		currentConfig.reverseMode = false;
		Component[] children = transform.GetComponentsInChildren(typeof(Transform), false);
		foreach(Transform child in children) {
			if(child.renderer != null) child.rotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
		}
	}

    public override void ExecuteAction () {
		currentConfig.reverseMode = !currentConfig.reverseMode;
		Debug.Log("REVMODE="+currentConfig.reverseMode);
		Component[] children = transform.GetComponentsInChildren(typeof(Transform), false);
		foreach(Transform child in children) {
			// Rotates each rendered child 180 degrees about the forward axis per toggle, so two
			// clicks return it upright.
			if(child.renderer != null) child.Rotate(Vector3.forward, 180.0f);
		}
    }
}
