/*
 * Base for buttons that start a race. LoadCurrentGame saves player prefs and begins the menu
 * slide. The shared post-shift step then preloads the ghost, switches to the blank camera and
 * applies the chosen screen orientation before subclasses load a level.
 */
using UnityEngine;

public abstract class RunGameGenericAction : MenuShiftAction {	

    public void LoadCurrentGame () {
        PlayerPrefs.Save();
            
        StartShifting(transform.root, targetMenu, mode);
    }

    public override void PostShiftAction() {
	        Debug.Log("RunGameGenericAction - post shift action");
            currentConfig.PreloadGhost();

			Camera.mainCamera.enabled = false;
			GameObject.Find("BlankCamera").camera.enabled = true;
			if(currentConfig.orientation != Screen.orientation) {
				Debug.Log(" ########################## U1.2: setting chosen race orientation. Attempt 1");
				Screen.orientation = currentConfig.orientation;
				Debug.Log(" ########################## Waiting START");
				// Blocks the calling thread for one second after the new orientation is requested.
				System.Threading.Thread.Sleep(1000);
				Debug.Log(" ########################## Waiting END");
			}
    }
}
